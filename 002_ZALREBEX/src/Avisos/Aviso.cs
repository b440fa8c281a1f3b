/*
 * Shows a modal notice with a message and an optional system icon; the notice closes with an
 * accept button and can be dragged by its body. Prompt, Tipo and Icono raise PropertyChanged so
 * bound controls refresh. Setting Tipo is what fills Icono, by turning the matching System.Drawing
 * system icon into a WPF ImageSource. A caller sets Prompt and Tipo, shows the window with
 * ShowDialog and reads DialogResult.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;

namespace ZALREBEX.Avisos {
    /// <summary>
    /// Lógica de interacción para Aviso.xaml
    /// </summary>
    public partial class Aviso : Window, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// arguments.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string Propiedad = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
        }

        public enum TiposAviso {
            Desconocido = 0,
            Ayuda = 1,
            Info = 2,
            Error = 3,
            Warning = 4
        }

        string mPrompt = "(Prompt)";

        public string Prompt {
            get { return mPrompt; }
            set {
                mPrompt = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as Desconocido (0), so assigning Desconocido to a new window changes nothing and
        /// leaves Icono null.
        /// </summary>
        TiposAviso mtipo;

        public TiposAviso Tipo {
            get { return mtipo; }
            set {
                if (mtipo != value) {
                    mtipo = value;
                    System.Drawing.Icon ico = null;
                    switch (mtipo) {
                        case TiposAviso.Error:
                            ico = System.Drawing.SystemIcons.Error;
                            break;
                        case TiposAviso.Info:
                            ico = System.Drawing.SystemIcons.Information;
                            break;
                        case TiposAviso.Warning:
                            ico = System.Drawing.SystemIcons.Warning;
                            break;
                        case TiposAviso.Ayuda:
                            ico = System.Drawing.SystemIcons.Question;
                            break;
                        default:
                            break;
                    }
                    // Desconocido, or any value outside the enum, leaves ico null and clears
                    // Icono. Any other value has its native icon handle converted into a
                    // BitmapSource at the icon's own size.
                    Icono = ico == null ? null : Imaging.CreateBitmapSourceFromHIcon(ico.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                    NotifyPropertyChanged();
                }
            }
        }

        ImageSource mIcono;

        public ImageSource Icono {
            get { return mIcono; }
            set {
                if (mIcono != value) {
                    mIcono = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public Aviso(bool Redimensionar = false) {
            InitializeComponent();
            if (Redimensionar)
                ResizeMode = ResizeMode.CanResizeWithGrip;
            else
                ResizeMode = ResizeMode.NoResize;

        }

        private void BtnAceptar_Click(object sender, RoutedEventArgs e) {
            // Assigning DialogResult is valid only for a window opened with ShowDialog; WPF throws
            // otherwise.
            this.DialogResult = true;
            this.Close();
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // DragMove throws unless the left button is down, so other buttons are ignored.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left) {
                DragMove();
            }
        }
    }
}
