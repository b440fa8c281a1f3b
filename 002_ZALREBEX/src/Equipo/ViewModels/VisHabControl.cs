/*
 * Holds visible and enabled flags for a bound WPF control, notifying only on real changes, and
 * derives a Visibility value from the visible flag.
 */
namespace ZALREBEX.Equipo.ViewModels {
    public class VisHabControl : NotifyPropertyChangedBase {
        bool mVisible;
        bool mHabilitado;
        public bool Visible {
            get { return mVisible; }
            set { if (mVisible != value) {
                    mVisible = value;
                    NotifyPropertyChanged("Visible");
                    // Visibilidad is computed from Visible and has no setter, so its change is
                    // announced here.
                    NotifyPropertyChanged("Visibilidad");
                }
            }
        }

        public bool Habilitado {
            get { return mHabilitado; }
            set { if (mHabilitado != value) {
                    mHabilitado = value;
                    NotifyPropertyChanged("Habilitado");
                }
            }
        }

        public System.Windows.Visibility  Visibilidad {
            // False maps to Collapsed, so the control gives up its layout space.
            get { if (Visible == false)
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
        }

        public VisHabControl() {
            Visible = true;
            Habilitado = true;
        }
    }
}
