/*
 * A WPF dialog that asks for an access level and a matching key, then closes with DialogResult
 * true on Accept or false on Exit. Choosing a level, through the combo box or the NivelAcceso
 * setter, stores that level's key in Password. Each text or level change re-checks the typed text
 * against Password to enable Accept. When PedirClave is false, activation hides the credential
 * controls and the dialog accepts itself after three seconds.
 */
using ZALREBEX.Definiciones;
using Microsoft.VisualStudio.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace AldeNia
{
    /// <summary>
    /// Lógica de interacción para VentanaAcceso.xaml
    /// </summary>
    public partial class VentanaAcceso : Window, INotifyPropertyChanged
    {
        #region Propiedades 
            public string ClaveAccesoAdmin { get; set; } = "1234";
            public string ClaveAccesoUser { get; set; } = "1234";

            /// <summary>
            /// Index 0 is Administrador and 1 is Usuario; any other index, such as -1 with nothing
            /// selected, reads as Desconocido.
            /// </summary>
            public NivelesAcceso NivelAcceso
            {
                get => cbNivelAcceso.SelectedIndex == 0 ? NivelesAcceso.Admin :
                       cbNivelAcceso.SelectedIndex == 1 ? NivelesAcceso.Usuario : NivelesAcceso.Desconocido;
                set
                {
                    // Any value other than Admin, Desconocido included, selects index 1 and the
                    // user key.
                    if (value == NivelesAcceso.Admin)
                    {
                        cbNivelAcceso.SelectedIndex = 0;
                        Password = ClaveAccesoAdmin;
                    }
                    else
                    {
                        cbNivelAcceso.SelectedIndex = 1;
                        Password = ClaveAccesoUser;
                    }
                }
            }

            private bool mPedirClave = true;
            public bool PedirClave
            {
                get => mPedirClave;
                set
                {
                    // Raises PropertyChanged only on a real change, so setting the same value
                    // again notifies nobody.
                    if (value != mPedirClave)
                    {
                        mPedirClave = value;
                        NotifyPropertyChanged();
                    }
                }

            }
        #endregion

        #region Propiedades privadas
            /// <summary>
            /// Holds the key that the typed text must match. ClaveAccesoAdmin and ClaveAccesoUser
            /// are copied here only when a level is chosen, so editing them afterwards has no
            /// effect until the level is chosen again.
            /// </summary>
            private string Password = "1234";
        #endregion

        #region Constructor
            public VentanaAcceso()
            {
                InitializeComponent();
            }
        #endregion

        #region Funciones de eventos de interfaz
            private void TbPassword_TextChanged(object sender, TextChangedEventArgs e)
            {
                // An exact, case-sensitive match is required, so empty text enables Accept only if
                // Password is empty too.
                btnAceptar.IsEnabled = tbPassword.Text == Password;
                lblErrorPassword.Visibility = btnAceptar.IsEnabled ? Visibility.Hidden : Visibility.Visible;
            }

            private void BtnSalir_Click(object sender, RoutedEventArgs e)
            {
                DialogResult = false;
                this.Close();
            }

            private void BtnAceptar_Click(object sender, RoutedEventArgs e)
            {
                DialogResult = true;
                Close();
            }

            private void Window_Activated(object sender, EventArgs e)
            {
                // This runs on every activation, not just the first, so each activation with
                // PedirClave false starts another delayed close.
                if (!PedirClave)
                {
                    CuadroCredenciales.Visibility = Visibility.Hidden;
                    btnAceptar.Visibility = Visibility.Hidden;
                    btnSalir.Visibility = Visibility.Hidden;
                    _ = CierreAutoAsync();
                }
                else
                    _ = tbPassword.Focus();

            }

            private async Task CierreAutoAsync()
            {
                // The await resumes on the UI thread, so DialogResult and Close run there. Setting
                // DialogResult requires the window to have been opened with ShowDialog.
                await Task.Delay(3000);
                DialogResult = true;
                this.Close();
            }

            /// <summary>
            /// CallerMemberName supplies the calling property's name, so the PedirClave setter
            /// raises "PedirClave".
            /// </summary>
            private void NotifyPropertyChanged([CallerMemberName] string Propiedad = "") =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Propiedad));

        #endregion

        private void CbNivelAcceso_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against selection events raised while the XAML loads, before the other
            // controls exist.
            if (IsInitialized)
            {
                switch (cbNivelAcceso.SelectedIndex)
                {
                    case 0:
                        NivelAcceso = NivelesAcceso.Admin;
                        Password = ClaveAccesoAdmin;
                        break;
                    case 1:
                        NivelAcceso = NivelesAcceso.Usuario;
                        Password = ClaveAccesoUser;
                        break;
                    default: break;
                }
                btnAceptar.IsEnabled = tbPassword.Text == Password;
                lblErrorPassword.Visibility = btnAceptar.IsEnabled ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
