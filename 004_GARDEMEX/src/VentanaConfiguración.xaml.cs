using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Win32;
using ZALREBEX;
using ZALREBEX.Avisos;
using ZALREBEX.Log;
using GARDEMEX.Properties;
using ZALREBEX.Licencia;
using System.Windows.Documents;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace GARDEMEX
{
    /// <summary>
    /// Ventana de configuración de la aplicación.
    /// </summary>
    public partial class VentanaConfiguración : Window
    {

        /// <summary>
        /// Construye una nueva instancia de la clase <see cref="VentanaConfiguración"/>
        /// </summary>
        public VentanaConfiguración()
        {
            // Setting SelectedIndex in CargaDatos fires cbIdioma_SelectionChanged, which can
            // enable Aceptar, so Aceptar is disabled only after the data has been loaded.
            InitializeComponent();

            // Datos a formulario
            CargaDatos();

            // Desactiva aceptar
            btnAceptar.IsEnabled = false;

            // Enfoca la ventana
            tviGeneral.IsSelected = true;
            // tviGeneral is selected first so the General panel, which binds its visibility to
            // that item's IsSelected, is the one shown when the window opens.
            trOpciones.Focus();
        }


        #region Métodos privados

        /// <summary>
        /// Carga los datos de la configuración en el formulario.
        /// </summary>
        private void CargaDatos()
        {
            // Opciones generales
            switch (App.Settings.Idioma)
            {
                // Any language code other than "en", including an empty or unknown one, falls
                // through to the Spanish entry at index 0.
                case "es":
                default:
                    cbIdioma.SelectedIndex = 0;
                    break;
                // The indexes here must match the item order in the cbIdioma ComboBox and the
                // mapping in GuardaDatos, or a saved language will reload as the other one.
                case "en":
                    cbIdioma.SelectedIndex = 1;
                    break;
            }

            // Licencia
            if (App.Licencia.Valida)
            {
                // The licence holder's name fills the first placeholder of the localized text.
                lblLicenciado.Text = string.Format(TextosVentanaConfiguración.txtLicenciaValida, App.Licencia.Nombre);
                lblLicenciado.Visibility = Visibility.Visible;
                grDatosParaLicencia.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Without a valid licence the panel shows this machine's key, so the user can send
                // it in to request a licence file.
                lblLicenciado.Visibility = Visibility.Collapsed;
                grDatosParaLicencia.Visibility = Visibility.Visible;

                // Saca la clave del ordenador
                lblCodigoLicencia.Text = ZALREBEX.Licencia.HardwareInfo.ClaveOrdenador();

                // Correo licencias tipo string
                txtLicenciaNoValida.Inlines.Clear();
                // The XAML already declares this paragraph with its own link and handler, and
                // Inlines is cleared first so the localized text and the link are not shown twice.
                txtLicenciaNoValida.Inlines.Add(TextosVentanaConfiguración.txtLivenciaNoValidaParte1);

                Hyperlink Hlk = new Hyperlink(new Run("licenses@vendor.example"));
                Hlk.NavigateUri = new Uri("mailto:licenses@vendor.example");
                // The handler opens the mail client itself, with a subject and a body, instead of
                // relying on NavigateUri.
                Hlk.RequestNavigate += HyperlinkCorreoLicencia_RequestNavigate;
                txtLicenciaNoValida.Inlines.Add(Hlk);

                txtLicenciaNoValida.Inlines.Add(TextosVentanaConfiguración.txtLivenciaNoValidaParte2);
            }
        }


        /// <summary>
        /// Valida la longitud de un texto de una caja de texto.
        /// </summary>
        private bool LongitudTextoValida(string Valor, int MaxLong, Label LabelError)
        {
            // Muy al principio no valida durante la construccion de la visual
            if (!IsInitialized)
                return true;

            // Null and empty values are rejected, so a length limit of zero always fails.
            if (!string.IsNullOrEmpty(Valor) && Valor.Length <= MaxLong)
            {
                LabelError.ToolTip = "";
                return true;
            }
            else
            {
                // An empty ToolTip means no error, and a non-empty one carries the message, so the
                // label doubles as the error indicator.
                LabelError.ToolTip = string.Format(TextosVentanaConfiguración.msgErrorLongTexto, MaxLong.ToString());
                return false;
            }
        }


        /// <summary>
        /// Valida un entero de una caja de texto con límites
        /// </summary>
        private bool EnteroValido(string Valor, int Mínimo, int Máximo, Label LabelError)
        {
            // Muy al principio no valida durante la construccion de la visual
            if (!IsInitialized)
                return true;

            // Both limits are inclusive. For example, with limits 1 and 60, "60" is accepted and
            // "61" or "abc" is rejected.
            if (!string.IsNullOrEmpty(Valor) && int.TryParse(Valor, out int Ent) && Ent >= Mínimo && Ent <= Máximo)
            {
                LabelError.ToolTip = "";
                return true;
            }
            else
            {
                LabelError.ToolTip = string.Format(TextosVentanaConfiguración.msgErrorEntero, Mínimo.ToString(), Máximo.ToString());
                return false;
            }
        }


        /// <summary>
        /// Valida la dirección IP de los campos IP del formulario.
        /// </summary>
        private bool DirIpValida(string Valor, Label LabelError)
        {
            // Muy al principio no valida durante la construccion de la visual
            if (!IsInitialized)
                return true;

            // Válidos cuatro grupos de números de 0 a 255 separados por puntos
            string Gir = @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}" + @"(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
            if (Regex.Match(Valor, Gir).Success)
            {
                LabelError.ToolTip = "";
                return true;
            }
            else
            {
                LabelError.ToolTip = TextosVentanaConfiguración.msgErrorDirIP;
                return false;
            }
        }


        /// <summary>
        /// Guarda los cambios del formulario.
        /// </summary>
        private void GuardaDatos()
        {
            // Opciones generales
            string Id = "es";
            // Any index other than 1, including -1 when nothing is selected, saves Spanish.
            switch (cbIdioma.SelectedIndex)
            {
                case 0:
                    Id = "es";
                    break;
                case 1:
                    Id = "en";
                    break;
            }
            App.Settings.Idioma = Id;

            // Guarda propiedades
            App.Settings.Guarda();
        }

        /// <summary>
        /// Reinicia la aplicación
        /// </summary>
        private void ReiniciaAplicacion()
        {
            // Reiniciando must be saved before the new process starts, so that its single-instance
            // check in App.OnStartup ignores this process, which is still running.
            App.Settings.Reiniciando = true;
            App.Settings.Guarda();
            // The new process is started before Shutdown, so for a short time two instances run at
            // once.
            Process.Start(System.Windows.Application.ResourceAssembly.Location);
            System.Windows.Application.Current.Shutdown();
        }

        #endregion


        #region Eventos

        /// <summary>
        /// Acepta los cambios realizados
        /// </summary>
        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // Reinicia aplicación ¿estás seguro?
            if (Avisador.PreguntaBool(TextosVentanaConfiguración.msgConfirmaciónConReinicio, true))
            {
                // The settings are saved before the restart, because the new process reads them
                // from disk at startup.
                GuardaDatos();
                ReiniciaAplicacion();
            }
        }


        /// <summary>
        /// Cierra la ventana sin guardar nada.
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Si se han realizado cambios
            if (btnAceptar.IsEnabled)
            {
                // ¿Estás seguro?
                if (Avisador.PreguntaBool(TextosVentanaConfiguración.msgConfirmarSalida, false))
                {
                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }


        /// <summary>
        /// Carga los datos por defecto
        /// </summary>
        private void BtnDefecto_Click(object sender, RoutedEventArgs e)
        {
            // Reinicia aplicación ¿estás seguro?
            if (Avisador.PreguntaBool(TextosVentanaConfiguración.msgConfirmaciónDefecto))
            {
                // These values are written to disk immediately, not when Aceptar is pressed, so
                // Cancelar does not undo them.
                App.Settings.UltimoIDTarjeta = "";
                App.Settings.UltimoIDAdaptador = "";
                App.Settings.UltimaDireccionAdv = "239.192.0.1:5004";
                App.Settings.Guarda();
                // Enabling Aceptar makes Cancelar ask for confirmation and lets the user restart
                // to apply the reset.
                btnAceptar.IsEnabled = true;
            }
        }


        /// <summary>
        /// Idioma cambiado
        /// </summary>
        private void cbIdioma_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el control de usuario requerido
        /// </summary>
        private void ChControlUsuarios_Changed(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Se ha cambiado el tiempo de refresco del estado
        /// </summary>
        private void TbTiempoRefrescoEstado_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void CbBuscarEquipos_Click(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el tiempo entre validaciones de volumen
        /// </summary>
        private void TbTiempoValidarVol_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el tiempo que se temporiza para salvar el volumen
        /// </summary>
        private void TbTiempoSalvarVolumen_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el tiempo máximo de espera JSON-RPC
        /// </summary>
        private void TbTimeoutJsonRPC_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia la opción avisar cambios de acceso.
        /// </summary>
        private void CbAvisarCambiosAcceso_Click(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia la opción para buscar por ZeroConf.
        /// </summary>
        private void CbBuscarPorZeroConf_Click(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el tiempo de espera Zeroconf
        /// </summary>
        private void TbZeroConfEspera_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el número de reintentos Zeroconf
        /// </summary>
        private void TbZeroConfReintentos_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el tiempo entre reintentos Zeroconf
        /// </summary>
        private void TbZeroConfTimReintento_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia la opción para buscar por UDP Finder.
        /// </summary>
        private void CbBuscarPorUDPFinder_Click(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el tiempo de espera para encontrar equipos por UDP Finder.
        /// </summary>
        private void TbUdpFinderEspera_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia la dirección UPD Finder
        /// </summary>
        private void TbUdpFinderAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia la opción activar log de aplicación..
        /// </summary>
        private void CbActivarLog_Click(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el nível de log de aplicación.
        /// </summary>
        private void CbNivelLog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el tamaño del fichero de logs de la aplicación.
        /// </summary>
        private void TbTamañoFicheroLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el periodo de Logs para quitar ó mover logs antiguos.
        /// </summary>
        private void TbCaducidadFicherosLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia el formato de separación de ficheros de log.
        /// </summary>
        private void CbFormatoLog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia la contraseña de administrador.
        /// </summary>
        private void TbPasswordAdmin_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Cambia la contraseña de usuario.
        /// </summary>
        private void TbPasswordUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }


        /// <summary>
        /// Notifica que los datos han cambiado
        /// </summary>
        private void DatosCambiados()
        {
            // Muy al principio no activa aceptar durante la construccion de la visual
            if (!IsInitialized)
                return;

            // Any edit enables Aceptar, which BtnCancelar_Click then treats as "there are unsaved
            // changes". Nothing disables it again afterwards.
            btnAceptar.IsEnabled = true;
        }


        /// <summary>
        /// Enlace para el correo de licencia.
        /// </summary>
        private void HyperlinkCorreoLicencia_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Estructura del mensaje para solicitar una licencia
                string aux = @"Solicitud de licencia para la aplicación 1810-ZALREBEX_Lite%0D" +
                             @"%0D" +
                             "Nombre: (Escriba el nombre que desea que aparezca en la licencia)" +
                             @"%0D" +
                             "Clave:  " + HardwareInfo.ClaveOrdenador();

                // Montamos la ruta del mailto con el asunto y el cuerpo del mensaje
                Process Correo = new Process();
                // The body lines are joined with "%0D" as a URL-encoded carriage return, while the
                // spaces in the subject and body are left unencoded for the shell to pass to the
                // mail client.
                Correo.StartInfo.FileName = "mailto:licenses@vendor.example?subject=1810-ZALREBEX_Lite solicitud licencia&body=" + aux;

                // Iniciamos el programa para que abra el mailto:// 
                Correo.Start();
            }
            catch (Exception Exc)
            {
                // A failure to open the mail client is only reported to OnLog subscribers. Nothing
                // is shown to the user.
                LanzaOnLog(NivelesLog.Error, "Excepcion: " + Exc.Message);
            }
        }


        /// <summary>
        /// Carga una licencia.
        /// </summary>
        private void BtnActivarLicencia_Click(object sender, RoutedEventArgs e)
        {
            // Configura el diálogo de abrir ficheros
            var openFileDialog = new OpenFileDialog();
            openFileDialog.DefaultExt = "*.lic";
            openFileDialog.Filter = "Licencia ZALREBEX (*.lic)|*.lic|Todos archivos (*.*)|*.*";

            // Selección del fichero de la licencia
            if (openFileDialog.ShowDialog(this) == true)
            {
                // Comprueba la licencia
                Licencia nueva = new Licencia(openFileDialog.FileName, "GARDEMEX");
                // The file is checked by building a Licencia from it before it is copied, so an
                // invalid file never replaces the stored one.
                if(nueva.Valida)
                {
                    // Configura el fichero de la licencia
                    if (App.Settings.PathFicheroLicencia == "")
                        App.Settings.PathFicheroLicencia = App.Settings.PathDatos + @"Licencia\ZALREBEX_License.lic";

                    // Si no existe la carpeta de licencias, la crea.
                    if (!Directory.Exists(Path.GetDirectoryName(App.Settings.PathFicheroLicencia)))
                        Directory.CreateDirectory(Path.GetDirectoryName(App.Settings.PathFicheroLicencia));
                    
                    // Copia la licencia recién cargada.
                    File.Copy(openFileDialog.FileName, App.Settings.PathFicheroLicencia, true);                    

                    // The running App.Licencia is not rebuilt here. Aceptar is enabled so that the
                    // restart loads the newly copied licence.
                    DatosCambiados();
                    Avisador.AvisaInfo(this, TextosVentanaConfiguración.msgLicenciaValida);
                }
                else
                {
                    Avisador.AvisaError(this, TextosVentanaConfiguración.msgLicenciaNoValida);
                }
            }
        }


        #endregion

        #region OnLog - LanzaOnLog

        /// <summary>
        /// Delegado de los log de la aplicación.
        /// </summary>
        public OnLogEventHandler OnLog;

        /// <summary>
        /// Lanza el envento de aviso Log.
        /// </summary>
        /// <param name="Nivel">Nivel del an log.</param>
        /// <param name="Mensaje">Mensaje del log.</param>
        /// <param name="Origen">Origen del log.</param>
        private void LanzaOnLog(NivelesLog Nivel, string Mensaje, [CallerMemberName] string Origen = "")
        {
            // CallerMemberName fills Origen with the calling method's name, so a call from the
            // mail link handler gives "HyperlinkCorreoLicencia_RequestNavigate-->Excepcion: ...".
            string Aux = (Origen == "" ? Mensaje : Origen + "-->" + Mensaje);
            OnLog?.Invoke(this, Nivel, Aux);
        }

        #endregion


    }
}
