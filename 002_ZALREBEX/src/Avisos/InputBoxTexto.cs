/*
 * Asks for free text in a modal window. The caller sets Prompt and Texto, shows the window with
 * ShowDialog and reads Texto back when DialogResult is true; cancel gives false. Both properties
 * raise PropertyChanged so bound controls follow them.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace ZALREBEX.Avisos {
    /// <summary>
    /// Lógica de interacción para InputBoxTexto.xaml
    /// </summary>
    public partial class InputBoxTexto : Window, INotifyPropertyChanged {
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
        /// Texto starts as a placeholder rather than empty, so a caller who wants a blank field
        /// must set it.
        /// </summary>
        string mTexto = "(Texto)";
        public string Texto {
            get { return mTexto; }
            set {
                mTexto = value;
                NotifyPropertyChanged();
            }
        }

        public InputBoxTexto() {
            InitializeComponent();
        }

        private void BtnAceptar_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Left button only, since DragMove throws when the left button is not down.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left) {
                DragMove();
            }
        }
    }
}
