/*
 * Asks a yes/no question in a modal window and reports the answer through DialogResult: true for
 * the yes button and false for the no button. The button captions come from the resource texts by
 * default and can be replaced. DefectoBotonSi and DefectoBotonNo mark which button is the default,
 * and their setters keep them from being true together. The question icon is kept as a
 * System.Drawing icon and reaches WPF through Imagen, which is rebuilt on each read and raised
 * whenever Icono changes.
 */
using System.Net.Sockets;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZALREBEX.Avisos {
    /// <summary>
    /// Lógica de interacción para InputBoxBool.xaml
    /// </summary>
    public partial class InputBoxBool : Window, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string Propiedad = "") {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));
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
        /// Captions start from the shared resource texts, so each new window shows those yes/no
        /// labels until a caller overrides them.
        /// </summary>
        string mTextoBotónSi = Properties.TextosGenerales.btnSi;
        string mTextoBotónNo = Properties.TextosGenerales.btnNo;
        public string TextoBotónSi {
            get { return mTextoBotónSi; }
            set {
                if (mTextoBotónSi != value) {
                    mTextoBotónSi = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public string TextoBotónNo {
            get { return mTextoBotónNo; }
            set {
                if (mTextoBotónNo != value) {
                    mTextoBotónNo = value;
                    NotifyPropertyChanged();
                }
            }
        }

        bool mDefectoBotonSi = false;
        bool mDefectoBotonNo = false;

        public bool DefectoBotonSi {
            get { return mDefectoBotonSi; }
            set {
                if (mDefectoBotonSi != value) {
                    mDefectoBotonSi = value;
                    // Turning this flag on forces the other one off through its setter; turning it
                    // off leaves the other alone. Example: with Si true, setting No to true sets
                    // No and then Si to false. The recursion stops there because the inner setter
                    // only reacts to true.
                    if (mDefectoBotonSi)
                        DefectoBotonNo = false;
                    NotifyPropertyChanged();
                }
            }
        }

        public bool DefectoBotonNo {
            get { return mDefectoBotonNo; }
            set {
                if (mDefectoBotonNo != value) {
                    mDefectoBotonNo = value;
                    if (mDefectoBotonNo)
                        DefectoBotonSi = false;
                    NotifyPropertyChanged();
                }
            }
        }

        System.Drawing.Icon mIcono = System.Drawing.SystemIcons.Question;
        /// <summary>
        /// Each read turns the current icon handle into a new BitmapSource, so nothing is cached
        /// between reads.
        /// </summary>
        public System.Windows.Media.ImageSource Imagen { get { return Imaging.CreateBitmapSourceFromHIcon(mIcono.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions()); } }

        public System.Drawing.Icon Icono {
            get { return mIcono; }
            set {
                if (mIcono != value) {
                    mIcono = value;
                    NotifyPropertyChanged();
                    // Imagen is derived from mIcono, so its change must also be raised by hand.
                    NotifyPropertyChanged("Imagen");
                }
            }
        }

        public InputBoxBool() {
            InitializeComponent();
        }

        private void BtnSi_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left) {
                DragMove();
            }
        }
    }
}
