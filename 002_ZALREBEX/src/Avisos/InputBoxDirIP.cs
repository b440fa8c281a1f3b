/*
 * Asks for an IPv4 address in a modal window and checks it through IDataErrorInfo. Each validation
 * of DirIP runs the pattern again and updates DirIPValida, which other controls can follow. An
 * empty field gives no error text but still counts as invalid. The result comes back through DirIP
 * and DialogResult, which is true for accept and false for cancel.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZALREBEX.Avisos {
    /// <summary>
    /// Lógica de interacción para InputBoxDirIP.xaml
    /// </summary>
    public partial class InputBoxDirIP : Window, INotifyPropertyChanged, IDataErrorInfo {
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

        string mDirIP = "";
        public string DirIP {
            get { return mDirIP; }
            set {
                mDirIP = value;
                NotifyPropertyChanged();
            }
        }

        bool mDirIPValida = false;
        public bool DirIPValida {
            get { return mDirIPValida; }
            set {
                if (mDirIPValida != value) {
                    mDirIPValida = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// There is no object-level error; all checking is done per property in the indexer.
        /// </summary>
        public string Error { get { return ""; } }

        public string this[string NombrePropiedad] {
            get {
                if (NombrePropiedad == "DirIP") {
                    if (!string.IsNullOrEmpty(this.DirIP)) {
                        System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(this.DirIP, @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
                        DirIPValida = m.Success;
                        if (m.Success) {
                            return "";
                        } else {
                            return Properties.TextosGenerales.msgErrorDirIP;
                        }
                    } else {
                        // Empty input gives no message but still sets DirIPValida to false.
                        DirIPValida = false;
                        return "";
                    }
                } else
                    return "";
            }
        }


        public InputBoxDirIP() {
            InitializeComponent();
            // Makes tbTexto the window's logical focus, so typing can begin without a click.
            FocusManager.SetFocusedElement(this, tbTexto);
        }

        private void BtnAceptar_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e) {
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
