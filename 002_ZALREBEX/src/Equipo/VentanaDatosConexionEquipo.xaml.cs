/*
 * Identifies a device, either by model and serial number or by IP address, and stores the result
 * in DatosEquipo. The accept button picks the lookup from the selected tab. The tag path checks
 * the inputs and turns the serial into hex. It asks a UDP finder and checks the firmware version,
 * and can fall back to a record built by hand if the user agrees. The IP path pings the address,
 * then tries SSH config files and falls back to JSON-RPC plus the device's web page over HTTP.
 * Both paths share DatosEquipo and the wait cursor, and close the window when done.
 */
using ZALREBEX.BusquedaEquipos;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo.Config;
using ZALREBEX.Equipo.Config.UCI;
using Conversiones = ZALREBEX.Definiciones.Conversiones;
using ZALREBEX.Equipo.Drivers;
using ZALREBEX.Equipo.SSH_SCP;
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ZALREBEX.Equipo
{
    /// <summary>
    /// Lógica de interacción para VentanaDatosConexionEquipo.xaml
    /// </summary>
    public partial class VentanaDatosConexionEquipo : Window
    {
        /// <summary>
        /// Has a private setter, so only this window's lookup methods assign it. It stays null when
        /// the tag lookup finds nothing usable and the user declines the fallback.
        /// </summary>
        public DatosEquipoUdpFinder DatosEquipo { get; private set; }

        public VentanaDatosConexionEquipo()
        {
            InitializeComponent();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            // The tab decides the lookup. The IP lookup's Task is discarded, so the handler
            // returns at once while the async work continues on the UI context.
            if (tiPorEtiqueta.IsSelected) BuscaPorEtiqueta();
            else _ = BuscaPorIpAsync();                
        }

        private void BuscaPorEtiqueta()
        {
            // Both checks below always run, so the user sees a separate error for a bad model and
            // for a bad serial before the method gives up.
            bool SalirYNo = false;
            string NumSerie = "";

            //Comprueba entrada de datos
            if (DefModelos.StringToIdModelo(tbModelo.Text) == IdsModelo.Mod_Desconocido)
            {
                Avisos.Avisador.AvisaError(Properties.TextosVentanaDatosConexionEquipo.msgErrorModelo, false);
                SalirYNo = true;
            }

            int NumeroSerieInt = 0;
            // The decimal serial is written as four uppercase hex digits after the "30" prefix,
            // e.g. 42 gives "30002A" and 4660 gives "301234".
            if (String.IsNullOrEmpty(tbNumSerie.Text) || !int.TryParse(tbNumSerie.Text, out NumeroSerieInt))
            {
                Avisos.Avisador.AvisaError(Properties.TextosVentanaDatosConexionEquipo.msgErrorNumSerie, false);
                SalirYNo = true;
            }
            else NumSerie = "30" + NumeroSerieInt.ToString("X4");

            //Procesado y salida             
            if (!SalirYNo)
            {
                try
                {
                    var MyFinder = new BusquedaEquipos.UDPFinder();
                    // The finder's timeouts and send address come from the configuration, with -1
                    // and "" as defaults when the keys are absent.
                    MyFinder.TiempoEsperaQueryAll = AccesoDatosConfig.DatosConfig.ParámetroInt("UDPFinder_TiempoEsperaQueryAll", -1);
                    MyFinder.TimeOutGetNetConfig = AccesoDatosConfig.DatosConfig.ParámetroInt("UDPFinder_TiempoEsperaQueryAll", -1);
                    MyFinder.DirIpEnvío= AccesoDatosConfig.DatosConfig.ParámetroString("UDPFinder_DirIpEnvío", "");            

                    //Escucha de respuesta y dispara evento con efecto
                    Mouse.OverrideCursor = Cursors.Wait;
                    // The query runs synchronously on the UI thread, which is why the wait cursor
                    // is set beforehand. A null result means no device answered for this serial.
                    var Datos = MyFinder.ConsultaEquipo(NumSerie);
                    MyFinder.Dispose();
                    // The wait cursor is restored here, and in the catch below if the lookup throws.
                    Mouse.OverrideCursor = null;

                    if (Datos != null)
                    {
                        // A device that answers but has firmware too old for the Lite application
                        // is rejected. The warning shows the model's minimum version, and
                        // DatosEquipo stays null.
                        if (VersiónFirmwareEquipo.VersiónVálida(Datos.VersiónFirmware, Datos.Modelo, Definiciones.TiposAplicacion.Lite)) DatosEquipo = Datos;
                        else Avisos.Avisador.AvisaWarning(string.Format(Properties.TextosVentanaDatosConexionEquipo.msgErrorVersionFirmware, VersiónFirmwareEquipo.VersiónMínimaPorModelo(Datos.Modelo, Definiciones.TiposAplicacion.Lite).ToString()));
                    }
                    else
                    {
                        LanzaOnLog(Log.NivelesLog.Warning, "No se ha podido localizar por UDPfinder el equipo con nº de serie " + NumSerie);
                        // The fallback record is built only if the user agrees. It has no IP or
                        // mode, and takes the model's minimum firmware version.
                        if (Avisos.Avisador.PreguntaBool(string.Format(Properties.TextosVentanaDatosConexionEquipo.msgErrorEquipoNoEncontrado, NumSerie), false))
                        {
                            //Crea DatosEquipo de forma manual
                            DatosEquipo = new DatosEquipoUdpFinder();

                            // The name uses the decimal serial padded to four digits, e.g. 42
                            // gives "NORVEZA-<model>-0042", while NúmeroSerie keeps the hex form.
                            int n = 0; 
                            int.TryParse(tbNumSerie.Text, out n);
                            DatosEquipo.Nombre = "NORVEZA-" + tbModelo.Text + "-" + n.ToString("0000");
                            DatosEquipo.NúmeroSerie = NumSerie;
                            DatosEquipo.Modelo=DefModelos.StringToIdModelo(tbModelo.Text);
                            DatosEquipo.VersiónFirmware = VersiónFirmwareEquipo.VersiónMínimaPorModelo(DatosEquipo.Modelo, Definiciones.TiposAplicacion.Lite);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Mouse.OverrideCursor = null;
                    LanzaOnLog(Log.NivelesLog.Error, "Excepción inesperada: " + ex.Message);
                }

                // DatosEquipo stays null after an exception, a rejected firmware or a declined
                // fallback. The window then closes without setting DialogResult.
                if (DatosEquipo != null) this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>        
        /// Busca el equipo por su dirección IP
        /// </summary>
        private async Task BuscaPorIpAsync()
        { 
            //Test de entrada de datos
            if (!String.IsNullOrEmpty(Validacion.ValidaDirIP(tbDirIP.Text)))
            {
                // The validator returns an empty string for a valid address and a message
                // otherwise. On error nothing else runs and the window stays open.
                Avisos.Avisador.AvisaError(this, String.Format(Properties.TextosVentanaDatosConexionEquipo.ErrIpNoValida, tbDirIP.Text));
                return;
            }

            //Proceso.
            Mouse.OverrideCursor = Cursors.Wait;

            // The progress window is shown without blocking so the awaited lookups can proceed. It
            // is closed before each return below.
            var Ap = new Avisos.AvisadorProgeso();
            Ap.VentanaPadre = this;
            Ap.MuestraSinEspera();
            Ap.CambiaTexto(Properties.TextosVentanaDatosConexionEquipo.txtIntentandoConectar);

            //Hace ping para comprobar que existe respuesta
            var Respuesta = UtilidadesIP.RespuestaAPing(tbDirIP.Text);
            // A null reply is handled the same as a failed ping status, with no SSH or HTTP
            // attempt made.
            if ( (Respuesta == null) || (Respuesta.Status != IPStatus.Success) )
            {
                Ap.Close();
                Mouse.OverrideCursor = null;
                Avisos.Avisador.AvisaError(this, String.Format(Properties.TextosVentanaDatosConexionEquipo.txtNoRespuestaPing, tbDirIP.Text));                
                return;
            }

            //Primero intenta por SSH
            bool Ok= await ConsultaDatosPorSshAsync(Ap).ConfigureAwait(true);
            // HTTP is tried only when the SSH lookup returned false. A partial record left by SSH
            // is then replaced if HTTP gets far enough to create its own.
            if (!Ok)  Ok = await ConsultaDatosPorHttpAsync(Ap).ConfigureAwait(true);

            //Si falla la IP devolverá un error
            if (!Ok)
            {
                Ap.Close();
                Mouse.OverrideCursor = null;
                Avisos.Avisador.AvisaError(this, Properties.TextosVentanaDatosConexionEquipo.txtErrorPorIP);
            }
            else
            {
                Ap.Close();
                Mouse.OverrideCursor = null;
                Avisos.Avisador.AvisaInfo(this, Properties.TextosVentanaDatosConexionEquipo.txtOkPorIP);
            }

            Mouse.OverrideCursor = null;
            Ap.Close();
            // Only a successful lookup closes the dialog with a true result.
            this.DialogResult = Ok;
            this.Close();
        }

        private async Task<bool> ConsultaDatosPorSshAsync(Avisos.AvisadorProgeso Ap)
        {
            // Correcto starts true and becomes false at the first missing file or empty value.
            // Every later step is guarded by it, so the reads stop at the first failure.
            bool Correcto = true;
            using (var Cli = new ClienteSshSftp())
            {
                // If the connection fails, the method returns false without reading any file.
                await Cli.ConectaAsync(tbDirIP.Text, false).ConfigureAwait(true);

                if (Cli.Conectado)
                {
                    Ap.CambiaTexto(Properties.TextosVentanaDatosConexionEquipo.txtConectandoSSH);

                    //Lee ficheros descargados de la estructura uci.conf
                    UCI_ConfigFile MyFichero;
                    string Texto;

                    //Lee /etc/config/system                    
                    MyFichero = await Cli.DescargaFicheroConfigAsync("/etc/config/system").ConfigureAwait(true);
                    if (MyFichero != null)
                    {
                        // The record is created as soon as this file loads. A later failed step
                        // therefore leaves a partly filled DatosEquipo behind.
                        DatosEquipo = new DatosEquipoUdpFinder();
                        DatosEquipo.Nombre = MyFichero.GetValorOpcion("system", "hostname");
                        DatosEquipo.NúmeroSerie = MyFichero.GetValorOpcion("system", "serialnumber");

                        // Both hostname and serialnumber must be non-empty for the lookup to
                        // continue.
                        if ((String.IsNullOrEmpty(DatosEquipo.Nombre)) || (String.IsNullOrEmpty(DatosEquipo.NúmeroSerie))) Correcto = false;

                    }
                    else Correcto = false;

                    //Lee /etc/config/supervisor
                    if (Correcto)
                    {
                        MyFichero = await Cli.DescargaFicheroConfigAsync("/etc/config/supervisor").ConfigureAwait(true);
                        // The working mode is read from the "mode" option of the "services"
                        // section.
                        if (MyFichero != null) DatosEquipo.Modo = Conversiones.ParseModoTrabajo(MyFichero.GetValorOpcion("services", "mode"));
                        else Correcto = false;
                    }

                    //Lee '/etc/fw_version'                    
                    if (Correcto)
                    {
                        Texto = await Cli.DecargaFicheroTextoAsync("/etc/fw_version").ConfigureAwait(true);
                        if (!String.IsNullOrEmpty(Texto))
                        {
                            // The version is everything after the first 'S', e.g. text "AS1.4"
                            // yields "1.4". Text without an 'S' fails the lookup.
                            int P = Texto.IndexOf('S');
                            if (P != -1) DatosEquipo.VersiónFirmware = new VersiónFirmwareEquipo(Texto.Substring(P + 1));
                            else Correcto = false;
                        }
                        else Correcto = false;
                    }

                    //Lee /usr/share/norveza/egiref                    
                    if (Correcto)
                    {
                        Texto = await Cli.DecargaFicheroTextoAsync("/usr/share/norveza/egiref").ConfigureAwait(true);
                        if (!String.IsNullOrEmpty(Texto))
                        {
                            // The file's text is mapped to a model ID. An unknown model fails the
                            // SSH lookup even though all the files were read.
                            DatosEquipo.Modelo = DefModelos.StringToIdModelo(Texto);
                            if (DatosEquipo.Modelo == IdsModelo.Mod_Desconocido)
                                Correcto = false;
                        }
                        else Correcto = false;
                    }

                    //Anota la IP
                    if (Correcto) DatosEquipo.DirIP = tbDirIP.Text;
                }
                else Correcto = false;
            }
            return Correcto;
        }        

        private async Task<bool> ConsultaDatosPorHttpAsync(Avisos.AvisadorProgeso Ap)
        {
            // Any exception in the steps below, including connection or parse errors, is caught
            // and turned into a false result.
            bool Correcto = true;

            try
            {

                Ap.CambiaTexto(Properties.TextosVentanaDatosConexionEquipo.txtConectandoHTTP);

                var Driver = new ClienteJsonRPC("", tbDirIP.Text, "root", SEC2.P2b());
                await Driver.ConectaAsync().ConfigureAwait(true);
                // A failed connection sets Correcto to false, so the web page step below is
                // skipped.
                if (Driver.Conectado == true)
                {
                    var myEstado=await Driver.ConsultaEstadoAsync().ConfigureAwait(true);
                    DatosEquipo = new DatosEquipoUdpFinder();
                    DatosEquipo.DirIP = tbDirIP.Text;
                    // The status string is split into "key:value" entries separated by ';', e.g.
                    // "model:X;mode:Y;name:Z". Only the model, mode and name keys are used, and
                    // other entries are ignored. A recognised key without ':' makes Dato[1] throw,
                    // which the catch turns into false.
                    foreach (var Partes in myEstado.Split(';'))
                    {
                        var Dato= Partes.Split(':');
                        if (Dato[0] == "model") DatosEquipo.Modelo = DefModelos.StringToIdModelo(Dato[1]);
                        if (Dato[0] == "mode") DatosEquipo.Modo= Conversiones.ParseModoTrabajo(Dato[1]);
                        if (Dato[0] == "name") DatosEquipo.Nombre = Dato[1];
                    }                    
                }
                else Correcto = false;

                //Descarga el nº de serie y la versión de firmare de la web
                if (Correcto)
                {
                    // Serial number and firmware version are not in the status string, so they are
                    // scraped from this page of the device's web server. An empty page fails the
                    // lookup.
                    var PagHTML = await AccesoWebServer.LeePaginaWebAsync(tbDirIP.Text, "/cgi-bin/luci//norveza/system/index").ConfigureAwait(true);
                    if (!String.IsNullOrEmpty(PagHTML))
                    {                        
                        DatosEquipo.NúmeroSerie = AccesoWebServer.ExtraeNumeroSerie(PagHTML);
                        DatosEquipo.VersiónFirmware = new VersiónFirmwareEquipo(AccesoWebServer.ExtraeVersionFirmware(PagHTML));
                    }
                    else Correcto = false;
                }
            }
            catch (Exception) { Correcto = false; }

            return Correcto;
        }        

        /// <summary>
        /// No permite el uso del espacio
        /// </summary>        
        private void TbNumSerie_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked at the key level as well as in PreviewTextInput below.
            if (e.Key == Key.Space) e.Handled = true;
        }

        /// <summary>
        /// Solo permite el uso de números (incluido el PREVIEW)
        /// </summary>        
        private void TbNumSerie_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            //No permite el espacio
            if (e.Text == " ") e.Handled = true;
            // This is a substring test on the digit list, so a single typed digit passes and any
            // other character is discarded before it reaches the box.
            if ("0123456789".IndexOf(e.Text) == -1) e.Handled = true;
        }

        #region "Log"
        /// <summary>
        /// Lanza un evento de Log
        /// </summary>
        /// <param name="Nivel">Nivel del Reporte</param>
        /// <param name="Mensaje">Parte del mensaje que depende de los parámetros de la clase</param>
        /// <param name="Caller">Nombre del método que llama (normalmente se rellena automáticamente)</param>        
        private void LanzaOnLog(Log.NivelesLog Nivel, string Mensaje, [CallerMemberName] string Caller = "")
        {
            string Mens = "";
            // The caller's name is put before the message, e.g. "BuscaPorEtiqueta-->" followed by
            // the text passed in.
            if (!String.IsNullOrEmpty(Caller)) Mens = Caller + "-->";
            Mens += Mensaje;
            Log.Logger.Log(this, Nivel, Mens);
        }
        #endregion
    }
}
