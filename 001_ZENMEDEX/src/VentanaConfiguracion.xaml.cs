/*
 * Shows the application's settings in a window, lets the user change them and keeps them until a
 * restart. CargaDatos fills the controls from two stores: general and communication values come
 * from DatosConfig, and log values come from App.Settings. Aceptar runs CompruebaValidez before
 * GuardaDatos, and GuardaDatos parses the numbers it writes, so that order must be kept. After
 * saving, the window starts a new copy of the executable and shuts the current one down. Licence
 * activation copies a valid licence file into place and also takes effect only after a restart.
 */
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.Licencia;
using ZALREBEX.Log;
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ZENMEDEX
{
    /// <summary>
    /// Opciones de ZENMEDEX (según la de AldeNia): parámetros de la base de datos, licencia y log (App.Settings)
    /// </summary>
    public partial class VentanaConfiguración : Window
    {
        /// <summary>
        /// Evento para retransmisión del log de la ventana
        /// </summary>
        public OnLogEventHandler OnLog;   //Se utiliza el mismo delegado que en las clases de la biblioteca ZALREBEX

        public VentanaConfiguración()
        {
            InitializeComponent();
            // CargaDatos runs after InitializeComponent because it writes into the named controls,
            // which exist only once the XAML has loaded.
            CargaDatos();
        }

        //Carga de datos en los controles
        private void CargaDatos()
        {
            //General
            cbIdioma.SelectedIndex = DatosConfig.ParámetroString("Idioma", "") == "en" ? 1 : 0;
            chControlUsuarios.IsChecked = DatosConfig.ParámetroBool("ActivarControlUsuarios", false);
            tbPasswordAdmin.Text = DatosConfig.ParámetroString("PasswordAdmin", "");
            tbPasswordUser.Text = DatosConfig.ParámetroString("PasswordUsuario", "");

            //Comunicaciones
            tbTimeoutJsonRPC.Text = DatosConfig.ParámetroInt("JsonRPC_Timeout", 20).ToString("0");
            // The second argument is the value shown when the parameter has never been stored, for
            // example 2000 ms for the UDP driver.
            tbTimeoutDriverUDP.Text = DatosConfig.ParámetroInt("DriverUDP_Timeout", 2000).ToString("0");
            tbUdpFinderAddress.Text = DatosConfig.ParámetroString("UDPFinder_DirIpEnvío", "255.255.255.255");

            //Log
            cbActivarLog.IsChecked = App.Settings.ActivarLog;
            tbPathFicherosLog.Text = App.Settings.PathFicherosLog;
            cbNivelLog.SelectedIndex = App.Settings.NivelLog;
            tbTamañoFicheroLog.Text = App.Settings.LogMaxFileSize.ToString("0");
            tbCaducidadFicherosLog.Text = App.Settings.LogCaducidad.ToString("0");
            // Only "CSV" selects index 0; any other text, including the default "TAB", selects
            // index 1. GuardaDatos maps the index back the same way.
            cbFormatoLog.SelectedIndex = App.Settings.LogFormato == "CSV" ? 0 : 1;

            //Licencia
            bool Valida = App.Licencia.Valida;
            // With an invalid licence the licensee line stays empty and the request panel is shown
            // instead.
            lblLicenciado.Text = Valida ? "Licencia válida a nombre de " + App.Licencia.Nombre : "";
            grDatosParaLicencia.Visibility = Valida ? Visibility.Collapsed : Visibility.Visible;
            if (!Valida)
            {
                // The machine key is shown only without a valid licence, so the user can quote it
                // when requesting one.
                lblCodigoLicencia.Text = HardwareInfo.ClaveOrdenador();
            }
        }

        //Comprueba los valores escritos; devuelve el primer error o null si todos son válidos
        private string CompruebaValidez()
        {
            // Checks stop at the first failure and return only that message; for example, "5" here
            // fails at once and the later fields are not checked.
            if (!EnteroValido(tbTimeoutJsonRPC.Text, 10, 60)) return "Timeout JsonRPC: de 10 a 60 s";
            if (!EnteroValido(tbTimeoutDriverUDP.Text, 500, 30_000)) return "Timeout driver UDP: de 500 a 30000 ms";
            if (!IPAddress.TryParse(tbUdpFinderAddress.Text, out _)) return "Dirección IP de envío no válida";
            if (!EnteroValido(tbTamañoFicheroLog.Text, 10, 1000)) return "Tamaño máximo de fichero de log: de 10 a 1000";
            if (!EnteroValido(tbCaducidadFicherosLog.Text, 1, 365)) return "Caducidad de ficheros de log: de 1 a 365 días";
            // Passwords are checked only for length, so empty passwords are accepted.
            if (tbPasswordAdmin.Text.Length > 15 || tbPasswordUser.Text.Length > 15) return "Las contraseñas tienen como máximo 15 caracteres";
            return null;
        }

        private static bool EnteroValido(string Valor, int Mínimo, int Máximo)
        {
            // Both limits are inclusive: "30000" passes for the UDP timeout, while "abc", "" or
            // "30001" fail.
            return int.TryParse(Valor, out int ValorInt) && ValorInt >= Mínimo && ValorInt <= Máximo;
        }

        //Guarda datos en la base de datos y en el fichero de propiedades
        private void GuardaDatos()
        {
            //General
            DatosConfig.GuardaParámetro("Idioma", cbIdioma.SelectedIndex == 1 ? "en" : "es");
            // A checked box is stored as the text of the bool, "True" or "False".
            DatosConfig.GuardaParámetro("ActivarControlUsuarios", chControlUsuarios.IsChecked.ToString());
            DatosConfig.GuardaParámetro("PasswordAdmin", tbPasswordAdmin.Text);
            DatosConfig.GuardaParámetro("PasswordUsuario", tbPasswordUser.Text);

            //Comunicaciones
            DatosConfig.GuardaParámetro("JsonRPC_Timeout", tbTimeoutJsonRPC.Text);
            DatosConfig.GuardaParámetro("DriverUDP_Timeout", tbTimeoutDriverUDP.Text);
            DatosConfig.GuardaParámetro("UDPFinder_DirIpEnvío", tbUdpFinderAddress.Text);

            //Log
            App.Settings.ActivarLog = cbActivarLog.IsChecked == true;
            App.Settings.PathFicherosLog = tbPathFicherosLog.Text;
            App.Settings.NivelLog = cbNivelLog.SelectedIndex;
            // int.Parse relies on CompruebaValidez having accepted these texts, which
            // BtnAceptar_Click ensures before calling GuardaDatos.
            App.Settings.LogMaxFileSize = int.Parse(tbTamañoFicheroLog.Text);
            App.Settings.LogCaducidad = int.Parse(tbCaducidadFicherosLog.Text);
            App.Settings.LogFormato = cbFormatoLog.SelectedIndex == 0 ? "CSV" : "TAB";
            // The App.Settings changes above reach the properties file only through this call.
            App.Settings.Guarda();
        }

        //EVENTOS CONTROLES

        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            string Error = CompruebaValidez();
            if (Error != null)
            {
                Avisador.AvisaWarning(this, Error);
                return;
            }

            // Nothing is saved if the user declines, and the window stays open with the edited
            // values.
            if (Avisador.PreguntaBool("Los cambios se aplicarán al reiniciar la aplicación. ¿Guardar y reiniciar ahora?"))
            {
                GuardaDatos();
                LanzaOnLog(NivelesLog.Info, "Configuración guardada, se reinicia la aplicación");
                // Starts a fresh process of the same executable before shutting down, so the saved
                // settings are read at startup.
                System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnDefecto_Click(object sender, RoutedEventArgs e)
        {
            if (Avisador.PreguntaBool("Se recuperarán los valores por defecto de todos los parámetros. ¿Continuar?", false))
            {
                // Reloads the controls so they show the reverted values straight away.
                DatosConfig.RevierteTodosParámetros();
                CargaDatos();
            }
        }

        private void BtnBuscarPathLog_Click(object sender, RoutedEventArgs e)
        {
            var Buscador = new System.Windows.Forms.FolderBrowserDialog();
            Buscador.Description = "Carpeta de los ficheros de log";
            Buscador.ShowNewFolderButton = true;
            // The dialog opens on the folder currently typed in the box.
            Buscador.SelectedPath = tbPathFicherosLog.Text;

            if (System.Windows.Forms.DialogResult.OK == Buscador.ShowDialog())
            {
                tbPathFicherosLog.Text = Buscador.SelectedPath;
            }
        }

        private void BtnActivarLicencia_Click(object sender, RoutedEventArgs e)
        {
            //Buscar la ubicación del fichero de licencia
            var buscador = new Microsoft.Win32.OpenFileDialog();
            buscador.DefaultExt = "*.lic";
            buscador.Filter = "Licencia ZALREBEX (*.lic)|*.lic|Todos archivos (*.*)|*.*";

            if (buscador.ShowDialog(this) == true)
            {
                // The chosen file is checked before anything is copied, so an invalid file leaves
                // the installed licence untouched.
                Licencia l = new Licencia(buscador.FileName, "ZALREBEX_RES");
                if (l.Valida)
                {
                    // An empty configured path falls back to the fixed location under the local
                    // application data folder.
                    if (App.Settings.PathFicheroLicencia == "")
                        App.Settings.PathFicheroLicencia = Parámetros.PathFicheroLicencia;

                    // The folder is created first so the copy does not fail on a first activation.
                    // The overwrite flag replaces any earlier licence.
                    Directory.CreateDirectory(Path.GetDirectoryName(App.Settings.PathFicheroLicencia));
                    File.Copy(buscador.FileName, App.Settings.PathFicheroLicencia, true); //Copia al lugar indicado en la configuración
                    LanzaOnLog(NivelesLog.Info, "Licencia activada: " + l.Nombre);
                    Avisador.AvisaInfo(this, "Licencia válida. Se aplicará al reiniciar la aplicación.");
                }
                else
                {
                    Avisador.AvisaError(this, "La licencia no es válida para esta aplicación y este ordenador.");
                }
            }
        }

        //Se lanzan eventos con los logs de la clase
        private void LanzaOnLog(NivelesLog Nivel, string Mensaje, [CallerMemberName] string Origen = "")
        {
            // CallerMemberName fills Origen; for example, a call from BtnAceptar_Click logs
            // "BtnAceptar_Click-->Configuración guardada, se reinicia la aplicación".
            string MensajeLog = Origen == "" ? Mensaje : Origen + "-->" + Mensaje;
            // With no subscriber the message is dropped.
            OnLog?.Invoke(this, Nivel, MensajeLog);
        }
    }
}
