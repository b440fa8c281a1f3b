/*
 * Shows and edits the application's settings in a WPF window. CargaDatos fills the controls from
 * DatosConfig parameters and App.Settings, and every control change handler funnels into
 * DatosCambiados, which re-runs CompruebaValidez and enables Aceptar only when every field passes.
 * Aceptar validates again, asks for confirmation, writes every value back through GuardaDatos and
 * restarts the process. The enabled state of Aceptar doubles as the pending-changes flag that
 * Cancelar checks. A licence panel shows either the licensed name or the machine key with a mail
 * link, and it lets a .lic file be validated and copied to the configured licence path.
 */
#pragma warning disable IDE1006 // Estilos de nombres

using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.Licencia;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using ZALREBEX.Log;

namespace AldeNia
{
    public partial class VentanaConfiguración : Window
    {
        /// <summary>
        /// Evento para retransmisión del log de la biblioteca
        /// </summary>
        public OnLogEventHandler OnLog;   //Se utiliza el mismo delegado que en las clases de la biblioteca ZALREBEX

        /// <summary>
        /// Constructor
        /// </summary>        
        public VentanaConfiguración()
        {
            // InitializeComponent must run first because it creates the named controls that
            // CargaDatos writes into.
            InitializeComponent();

            CargaDatos();

            // Filling the controls can fire their change handlers, which set btnAceptar.IsEnabled
            // from validation. Disabling it after CargaDatos makes the window open with no pending
            // changes, so Cancelar closes without asking.
            btnAceptar.IsEnabled = false;   //Deshabilitar el botón grande Aceptar, deja cambios si el evento Changed término con error
            tviGeneral.IsSelected = true;
            trOpciones.Focus();
        }

        //Carga de datos que caben en los controles
        private void CargaDatos()
        {
            //General            
            string Idioma = DatosConfig.ParámetroString("Idioma", "");
            // Any stored value other than "en", including the empty default, selects index 0.
            // GuardaDatos maps it back the same way: index 1 becomes "en" and anything else
            // becomes "es".
            switch (Idioma)
            {
                case "en":
                    cbIdioma.SelectedIndex = 1;
                    break;

                case "es":
                default:
                    cbIdioma.SelectedIndex = 0;
                    break;
            }

            chControlUsuarios.IsChecked = DatosConfig.ParámetroBool("ActivarControlUsuarios", false);           

            //Comunicaciones
            tbTiempoRefrescoEstadoUDP.Text = DatosConfig.ParámetroInt("TiempoRefrescoEstadoUDP", 1000).ToString("0");
            // The "0" format writes the integer with no group separators, so EnteroValido can
            // parse the text back with int.TryParse.
            tbTiempoRefrescoEstado.Text = DatosConfig.ParámetroInt("TiempoRefrescoEstado", 20).ToString("0");

            //Comunicaciones Avanzada
            tbTiempoRetardoRecarga.Text = DatosConfig.ParámetroInt("TiempoEsperaRecargaTrasCambiosRed", 20).ToString("0");
            tbTiempoValidarVol.Text = DatosConfig.ParámetroInt("VolTiempoValidación", 10).ToString("0");
            tbTiempoSalvarVolumen.Text = DatosConfig.ParámetroInt("VolTiempoConfirmación", 120).ToString("0");           
            tbTimeoutJsonRPC.Text = DatosConfig.ParámetroInt("JsonRPC_Timeout", 20).ToString("0");
            cbAvisarCambiosAcceso.IsChecked = DatosConfig.ParámetroBool("AvisarCambioDatos", false);
            cbBuscarEquipos.IsChecked = DatosConfig.ParámetroBool("BuscarEquiposAlArrancar", true);
            cbBuscarPorZeroConf.IsChecked = DatosConfig.ParámetroBool("BuscarPorZeroConf", true);
            cbBuscarPorUDPFinder.IsChecked = DatosConfig.ParámetroBool("BuscarPorUDPFinder", true);
           

            tbZeroConfEspera.Text = DatosConfig.ParámetroInt("ZeroConf_TiempoEspera", 2).ToString("0");
            tbZeroConfReintentos.Text = DatosConfig.ParámetroInt("ZeroConf_Reintentos", 1).ToString("0");
            tbZeroConfTimReintento.Text = DatosConfig.ParámetroInt("ZeroConf_TiempoReintentos", 2).ToString("0");

            // Integer division truncates. A stored 2000 shows as 2, but 2500 also shows as 2 and
            // is saved back as 2000, because GuardaDatos reverses this by appending "000" to the
            // text.
            tbUdpFinderEspera.Text = (DatosConfig.ParámetroInt("UDPFinder_TiempoEsperaQueryAll", 2000) / 1000).ToString("0"); //Ojo el parámetro se guarda en milisegundos pero se muestra en segundos           
            tbUdpFinderAddress.Text = DatosConfig.ParámetroString("UDPFinder_DirIpEnvío", "255.255.255.255");

            //Log
            cbActivarLog.IsChecked = App.Settings.ActivarLog;
            tbPathFicherosLog.Text = App.Settings.PathFicherosLog;
            // NivelLog is used directly as the combo index, so its range has to match the order of
            // the combo's items.
            cbNivelLog.SelectedIndex = App.Settings.NivelLog;
            tbTamañoFicheroLog.Text = App.Settings.LogMaxFileSize.ToString("0");
            tbCaducidadFicherosLog.Text = App.Settings.LogCaducidad.ToString("0");
            // "CSV" selects index 0, while "TAB" and any unknown value select index 1. GuardaDatos
            // maps index 0 back to "CSV" and anything else to "TAB".
            switch (App.Settings.LogFormato)
            {
                case "CSV":
                    cbFormatoLog.SelectedIndex = 0;
                    break;

                case "TAB":
                default:
                    cbFormatoLog.SelectedIndex = 1;
                    break;
            }

            //Avanzado
            tbPasswordAdmin.Text = ZALREBEX.AccesoDatosConfig.DatosConfig.ParámetroString("PasswordAdmin", "");
            tbPasswordUser.Text = ZALREBEX.AccesoDatosConfig.DatosConfig.ParámetroString("PasswordUsuario", "");

            //Licencia
            if (App.Licencia.Valida)
            {
                // The licensed name is inserted into a localized format string, and the request
                // panel is hidden.
                lblLicenciado.Text = string.Format(Properties.TextosVentanaConfiguración.txtLicenciaValida, App.Licencia.Nombre);
                lblLicenciado.Visibility = Visibility.Visible;
                grDatosParaLicencia.Visibility = Visibility.Collapsed;
            }
            else
            {
                lblLicenciado.Visibility = Visibility.Collapsed;
                grDatosParaLicencia.Visibility = Visibility.Visible;
                // The machine key is shown here so the user can include it when requesting a
                // licence. The mail link handler adds the same key to the message body.
                lblCodigoLicencia.Text = HardwareInfo.ClaveOrdenador();

                // The inlines are cleared first because CargaDatos runs again from
                // BtnDefecto_Click. Without clearing, the text and the link would be appended a
                // second time.
                this.txtLicenciaNoValida.Inlines.Clear();
                this.txtLicenciaNoValida.Inlines.Add(Properties.TextosVentanaConfiguración.txtLivenciaNoValidaParte1);
                Hyperlink hl = new Hyperlink(new Run("licenses@vendor.example"));
                hl.NavigateUri = new Uri("mailto:licenses@vendor.example");
                // Navigation is handled in code, which composes the mail with its subject and body
                // instead of opening the bare NavigateUri.
                hl.RequestNavigate += HyperlinkCorreoLicencia_RequestNavigate;
                this.txtLicenciaNoValida.Inlines.Add(hl);
                this.txtLicenciaNoValida.Inlines.Add(Properties.TextosVentanaConfiguración.txtLivenciaNoValidaParte2);
            }
        }


        //Evento cuando cambia algoen cualquier control, puede ser llamado con tipo de parámetro u objeto que dispara el cambio
        private bool CompruebaValidez(object sender = null)
        {
            // Starts true and is ANDed with each result. The bool &= operator does not
            // short-circuit, so every check runs and every error label's tooltip is refreshed even
            // after an earlier field has failed.
            bool Correcto = true;

            //Cuando el parámetro es null, comprueba todos, si es un objeto del tipo esperado comprueba sólo las coincidencias en Name

            //Comunicaciones
            if (sender == null || ((TextBox)sender).Name == tbTiempoRefrescoEstadoUDP.Name)
            {
                // A non-null sender is cast to TextBox, so passing any other control type would
                // throw. DatosCambiados and BtnAceptar_Click call this with no argument, so every
                // field is checked each time.
                Correcto &= EnteroValido(tbTiempoRefrescoEstadoUDP.Text, 1000, 30_000, lblErrorTiempoRefrecoEstadoUDP);
            }

            if (sender == null || ((TextBox)sender).Name == tbTiempoRefrescoEstado.Name)
            {
                // For example, "45" passes the 5–60 range, while "4", "61", "" or "abc" set the
                // error tooltip and make the whole result false.
                Correcto &= EnteroValido(tbTiempoRefrescoEstado.Text, 5, 60, lblErrorTiempoRefrecoEstado);
            }

            //Comunicaciones Avanzado
            if (sender == null || ((TextBox)sender).Name == tbTiempoValidarVol.Name)
            {
                Correcto &= EnteroValido(tbTiempoValidarVol.Text, 10, 120, lblErrorTiempoValidarVol);
            }

            if (sender == null || ((TextBox)sender).Name == tbTiempoRetardoRecarga.Name)
            {
                Correcto &= EnteroValido(tbTiempoRetardoRecarga.Text, 10, 120, lblErrorTiempoRetardoRecarga);
            }

            if (sender == null || ((TextBox)sender).Name == tbTiempoSalvarVolumen.Name)
            {
                Correcto &= EnteroValido(tbTiempoSalvarVolumen.Text, 60, 300, lblErrorTiempoSalvarVolumen);
            }

            if (sender == null || ((TextBox)sender).Name == tbTimeoutJsonRPC.Name)
            {
                Correcto &= EnteroValido(tbTimeoutJsonRPC.Text, 10, 60, lblErrorTimeoutJsonRPC);
            }

            if (sender == null || ((TextBox)sender).Name == tbZeroConfEspera.Name)
            {
                Correcto &= EnteroValido(tbZeroConfEspera.Text, 1, 10, lblErrorZeroConfEspera);
            }

            if (sender == null || ((TextBox)sender).Name == tbZeroConfReintentos.Name)
            {
                Correcto &= EnteroValido(tbZeroConfReintentos.Text, 1, 3, lblErrorZeroConfReintentos);
            }

            if (sender == null || ((TextBox)sender).Name == tbZeroConfTimReintento.Name)
            {
                Correcto &= EnteroValido(tbZeroConfTimReintento.Text, 1, 5, lblErrorZeroConfTimReintento);
            }

            if (sender == null || ((TextBox)sender).Name == tbUdpFinderEspera.Name)
            {
                Correcto &= EnteroValido(tbUdpFinderEspera.Text, 1, 10, lblErrorUdpFinderEspera);
            }

            if (sender == null || ((TextBox)sender).Name == tbUdpFinderAddress.Name)
            {
                // The UDP target address is checked by pattern rather than by number range.
                Correcto &= DirIpValida(tbUdpFinderAddress.Text, lblErrorUdpFinderAddress);
            }

            //Log
            if (sender == null || ((TextBox)sender).Name == tbTamañoFicheroLog.Name)
            {
                // The log file size is allowed from 10 to 1000, and GuardaDatos stores the parsed
                // value as is.
                Correcto &= EnteroValido(tbTamañoFicheroLog.Text, 10, 1000, lblErrorTamañoFicheroLog);
            }

            if (sender == null || ((TextBox)sender).Name == tbCaducidadFicherosLog.Name)
            {
                Correcto &= EnteroValido(tbCaducidadFicherosLog.Text, 1, 365, lblErrorCaducidadFicherosLog);
            }

            //Avanzado
            if (sender == null || ((TextBox)sender).Name == tbPasswordAdmin.Name)
            {
                // Both passwords must be 1–15 characters long, so an empty password fails
                // validation.
                Correcto &= LongitudTextoValida(tbPasswordAdmin.Text, 15, lblErrorPasswordAdmin);
            }

            if (sender == null || ((TextBox)sender).Name == tbPasswordUser.Name)
            {
                Correcto &= LongitudTextoValida(tbPasswordUser.Text, 15, lblErrorPasswordUser);
            }

            return Correcto;
        }


        //Método genérico que valida una cadena de texto, mostrando un aviso si no es valida
        private bool LongitudTextoValida(string Valor, int MaxLong, Label LabelError)
        {
            //No se puede lanzar un aviso mientras se inicializa la ventana y los textbox
            if (!IsInitialized)
                return true;

            // Null or empty is rejected as well as anything longer than MaxLong. With MaxLong 15,
            // a 5-character text passes, "" fails and a 16-character text fails.
            if (!string.IsNullOrEmpty(Valor) && Valor.Length <= MaxLong)
            {
                // Clearing the tooltip removes the previous error message, so the label only
                // reflects the current value.
                LabelError.ToolTip = "";
                return true;
            }
            else
            {
                LabelError.ToolTip = string.Format(Properties.TextosVentanaConfiguración.msgErrorLongTexto, MaxLong.ToString());
                return false;
            }
        }

        //Métoco genérico que valida un entero, mostrando un aviso si no es valido
        private bool EnteroValido(string Valor, int Mínimo, int Máximo, Label LabelError)
        {
            //No se puede lanzar un aviso mientras se inicializa la ventana y los textbox
            if (!IsInitialized)
                return true;

            // All conditions must hold, and both bounds are inclusive. With 1..365, "1" and "365"
            // pass while "0" and "366" fail. TryParse also rejects text outside the int range,
            // such as "99999999999", before the range test.
            if (!string.IsNullOrEmpty(Valor) && int.TryParse(Valor, out int ValorInt) && ValorInt >= Mínimo && ValorInt <= Máximo)
            {
                LabelError.ToolTip = "";
                return true;
            }
            else
            {
                // The error text is built from the localized template with the minimum and maximum
                // filled in.
                LabelError.ToolTip = string.Format(Properties.TextosVentanaConfiguración.msgErrorEntero, Mínimo.ToString(), Máximo.ToString());
                return false;
            }
        }

        //Métoco genérico que valida una DirIP, mostrando un aviso si no es valido
        private bool DirIpValida(string Valor, Label LabelError)
        {
            //No se puede lanzar un aviso mientras se inicializa la ventana y los textbox
            if (!IsInitialized)
                return true;

            string pattern = @"^((25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$";
            Match m = Regex.Match(Valor, pattern);
            if (m.Success)
            {
                LabelError.ToolTip = "";
                return true;
            }
            else
            {
                LabelError.ToolTip = Properties.TextosVentanaConfiguración.msgErrorDirIP;
                return false;
            }
        }

        //Guarda datos en las clases correspondientes
        private void GuardaDatos()
        {
            //General    
            string Idioma = "es";
            // This is the inverse of the mapping in CargaDatos: only index 1 produces "en".
            if (cbIdioma.SelectedIndex == 1)
            {
                Idioma = "en";
            }
            DatosConfig.GuardaParámetro("Idioma", Idioma);
            // IsChecked is a bool?, so ToString gives "True" or "False", or an empty string when
            // the value is null.
            DatosConfig.GuardaParámetro("ActivarControlUsuarios", chControlUsuarios.IsChecked.ToString());            

            //Comunicaciones          
            DatosConfig.GuardaParámetro("TiempoRefrescoEstadoUDP", tbTiempoRefrescoEstadoUDP.Text);
            // Texts are stored exactly as typed. This relies on BtnAceptar_Click having validated
            // every field before calling GuardaDatos.
            DatosConfig.GuardaParámetro("TiempoRefrescoEstado", tbTiempoRefrescoEstado.Text);

            //Comunicaciones Avanzada
            DatosConfig.GuardaParámetro("BuscarEquiposAlArrancar", cbBuscarEquipos.IsChecked.ToString());
            DatosConfig.GuardaParámetro("VolTiempoValidación", tbTiempoValidarVol.Text);
            DatosConfig.GuardaParámetro("TiempoEsperaRecargaTrasCambiosRed", tbTiempoRetardoRecarga.Text);
            DatosConfig.GuardaParámetro("VolTiempoConfirmación", tbTiempoSalvarVolumen.Text);
            DatosConfig.GuardaParámetro("JsonRPC_Timeout", tbTimeoutJsonRPC.Text);
            DatosConfig.GuardaParámetro("AvisarCambioDatos", cbAvisarCambiosAcceso.IsChecked.ToString());

            DatosConfig.GuardaParámetro("BuscarPorZeroConf", cbBuscarPorZeroConf.IsChecked.ToString());
            DatosConfig.GuardaParámetro("ZeroConf_TiempoEspera", tbZeroConfEspera.Text);
            DatosConfig.GuardaParámetro("ZeroConf_Reintentos", tbZeroConfReintentos.Text);
            DatosConfig.GuardaParámetro("ZeroConf_TiempoReintentos", tbZeroConfTimReintento.Text);

            DatosConfig.GuardaParámetro("BuscarPorUDPFinder", cbBuscarPorUDPFinder.IsChecked.ToString());
            // The seconds text gets "000" appended, so "2" becomes "2000". Validation limits the
            // text to 1..10, so the stored value is 1000..10000.
            DatosConfig.GuardaParámetro("UDPFinder_TiempoEsperaQueryAll", tbUdpFinderEspera.Text + "000"); //Ojo el parámetro se guarda en milisegundos pero se muestra en segundos
            DatosConfig.GuardaParámetro("UDPFinder_DirIpEnvío", tbUdpFinderAddress.Text);


            //Log
            App.Settings.ActivarLog = cbActivarLog.IsChecked == true;
            App.Settings.PathFicherosLog = tbPathFicherosLog.Text;
            App.Settings.NivelLog = cbNivelLog.SelectedIndex;
            // A failed parse leaves the out value at 0, which would then be saved. This method is
            // only reached after validation, which guarantees 10..1000 here and 1..365 for the
            // expiry.
            int.TryParse(tbTamañoFicheroLog.Text, out int Tamaño);
            App.Settings.LogMaxFileSize = Tamaño;
            int.TryParse(tbCaducidadFicherosLog.Text, out int Caducidad);
            App.Settings.LogCaducidad = Caducidad;
            switch (cbFormatoLog.SelectedIndex)
            {
                case 0:
                    App.Settings.LogFormato = "CSV";
                    break;
                case 1:
                default:
                    App.Settings.LogFormato = "TAB";
                    break;
            }
            // App.Settings.Guarda is called once, after all log settings have been assigned. The
            // passwords below go through DatosConfig instead and are written after it.
            App.Settings.Guarda();

            //Avanzado
            DatosConfig.GuardaParámetro("PasswordAdmin", tbPasswordAdmin.Text);
            DatosConfig.GuardaParámetro("PasswordUsuario", tbPasswordUser.Text);
        }

        private void ReiniciaAplicacion()
        {
            // Launches a new instance from the assembly's file location and then shuts down this
            // one. The new process is started before the current one has finished shutting down.
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }


        //EVENTOS CONTROLES 

        private void BtnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // Validates every field again, because Aceptar can be enabled after BtnDefecto_Click
            // without a full validation pass.
            if (!CompruebaValidez())
            {
                Avisador.AvisaWarning(this, ZALREBEX.Properties.TextosVentanaConfigRed.msgErrorDatos);
                return;
            }

            // If the user declines, nothing is saved and the window stays open with its edits.
            if (Avisador.PreguntaBool(Properties.TextosVentanaConfiguración.msgConfirmaciónConReinicio))
            {
                GuardaDatos();
                ReiniciaAplicacion();
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // btnAceptar.IsEnabled is only true after a change that validated, or after defaults
            // were restored, so it serves as the unsaved-changes flag that decides whether to ask
            // before closing.
            if (btnAceptar.IsEnabled)
            {
                if (Avisador.PreguntaBool(Properties.TextosVentanaConfiguración.msgConfirmarSalida, false))
                    Close();
            }
            else
                Close();
        }

        private void BtnDefecto_Click(object sender, RoutedEventArgs e)
        {
            if (Avisador.PreguntaBool(Properties.TextosVentanaConfiguración.msgConfirmaciónDefecto, false))
            {
                // Stored parameters are reverted and the controls reloaded. Aceptar is then
                // enabled unconditionally so the defaults can be applied with a restart.
                DatosConfig.RevierteTodosParámetros();
                CargaDatos();
                btnAceptar.IsEnabled = true;
            }
        }

        //Eventos Combos

        private void cbIdioma_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each control handler below only forwards to DatosCambiados. The sender is not passed
            // on, so every change re-validates the whole form.
            DatosCambiados();
        }

        //Eventos CheckBox

        private void ChControlUsuarios_Changed(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }

        //Eventos TextBox

        private void TbTiempoRefrescoEstadoUDP_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbTiempoRefrescoEstado_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void CbBuscarEquipos_Click(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbTiempoValidarVol_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbTiempoSalvarVolumen_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbTimeoutJsonRPC_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void CbAvisarCambiosAcceso_Click(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }

        private void CbBuscarPorZeroConf_Click(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbZeroConfEspera_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbZeroConfReintentos_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbZeroConfTimReintento_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void CbBuscarPorUDPFinder_Click(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbUdpFinderEspera_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbUdpFinderAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void CbActivarLog_Click(object sender, RoutedEventArgs e)
        {
            DatosCambiados();
        }

        private void BtnBuscarPathLog_Click(object sender, RoutedEventArgs e)
        {
            // The folder dialog opens at the current log path. Only an OK result updates the text
            // and re-evaluates Aceptar, so cancelling leaves everything unchanged.
            var Buscador = new System.Windows.Forms.FolderBrowserDialog();
            Buscador.Description = Properties.TextosVentanaConfiguración.txtDialgoPathLog;
            Buscador.ShowNewFolderButton = true;
            Buscador.SelectedPath = tbPathFicherosLog.Text;

            if (System.Windows.Forms.DialogResult.OK == Buscador.ShowDialog())
            {
                tbPathFicherosLog.Text = Buscador.SelectedPath;
                DatosCambiados();
            }
        }

        private void CbNivelLog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbTamañoFicheroLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbCaducidadFicherosLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void CbFormatoLog_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbPasswordAdmin_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        private void TbPasswordUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            DatosCambiados();
        }

        // FIN EVENTOS CONTROLES 

        //Método común que se llama desde cualquier cambio en cualquier control
        private void DatosCambiados()
        {
            // Skips the work until the window is initialized, because change handlers can fire
            // while InitializeComponent is still assigning the controls this method uses.
            if (IsInitialized)
                btnAceptar.IsEnabled = CompruebaValidez();
        }

        //Evento generico para abrir los enlaces de la ventana
        private void HyperlinkCorreoLicencia_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // %0D is a URL-encoded carriage return, which puts a blank line after the first
                // line and a line break between the name and key lines of the mail body.
                string Asunto = "Solicitud de licencia para la aplicación 1810-AldeNia" + "%0D%0D" +
                    "Nombre: (Escriba el nombre que desea que aparezca en la licencia)%0D" +
                    "Clave:  " + HardwareInfo.ClaveOrdenador();
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = "mailto:licenses@vendor.example?subject=1810-AldeNia solicitud licencia&body=" + Asunto;
                // Starting a mailto URI hands it to the system's default mail handler. Any
                // failure, such as having no handler registered, is caught below and logged
                // instead of propagating.
                p.Start();
            }
            catch (Exception ex)
            {
                // LanzaOnLog prefixes this method's name, so the relayed message reads like
                // "HyperlinkCorreoLicencia_RequestNavigate-->Excepcion: ...".
                LanzaOnLog(NivelesLog.Error, "Excepcion: " + ex.Message);
            }
        }

        private void BtnActivarLicencia_Click(object sender, RoutedEventArgs e)
        {
            //Buscar la ubicación del ficehro de licencia
            var buscador = new Microsoft.Win32.OpenFileDialog();
            buscador.DefaultExt = "*.lic";
            buscador.Filter = "Licencia ZALREBEX (*.lic)|*.lic|Todos archivos (*.*)|*.*";

            if (buscador.ShowDialog(this) == true)
            {
                // The selected file is checked against the application name before anything is
                // copied. An invalid file leaves the configured licence untouched and only shows
                // an error.
                Licencia l = new Licencia(buscador.FileName, "AldeNia");
                if (l.Valida)
                {
                    // An empty configured path gets a default under PathDatos. The two strings are
                    // concatenated directly, so PathDatos needs a trailing separator.
                    if (App.Settings.PathFicheroLicencia == "")
                        App.Settings.PathFicheroLicencia = App.Settings.PathDatos + "Licencia\\ZALREBEX_License.lic";

                    // The target folder is created first so that File.Copy does not fail with
                    // DirectoryNotFoundException.
                    if (!Directory.Exists(Path.GetDirectoryName(App.Settings.PathFicheroLicencia)))
                        Directory.CreateDirectory(Path.GetDirectoryName(App.Settings.PathFicheroLicencia));

                    // The overwrite flag set to true replaces any licence file already at that
                    // path.
                    File.Copy(buscador.FileName, App.Settings.PathFicheroLicencia, true); //Copia al lugar indicado en la configuración

                    // Re-validates the form and sets Aceptar from the result.
                    DatosCambiados();   //Actualiza la ventana
                    Avisador.AvisaInfo(this, Properties.TextosVentanaConfiguración.msgLicenciaValida);
                }
                else
                    Avisador.AvisaError(this, Properties.TextosVentanaConfiguración.msgLicenciaNoValida);
            }
        }

        // Métodos comunicación con Main por Log     

        //Se lanzan eventos con los logs de la clase
        private void LanzaOnLog(ZALREBEX.Log.NivelesLog Nivel, string Mensaje, [CallerMemberName] string Origen = "")
        {

            // CallerMemberName fills Origen with the calling method's name. A call from
            // BtnActivarLicencia_Click with "x" yields "BtnActivarLicencia_Click-->x", and an
            // explicit empty Origen leaves the message bare.
            string MensajeLog = Origen == "" ? Mensaje : Origen + "-->" + Mensaje;
            // The null-conditional call drops the message when nothing is subscribed to OnLog.
            OnLog?.Invoke(this, Nivel, MensajeLog);
        }
    }
}
#pragma warning restore IDE1006 // Estilos de nombres
