/*
 * Manages one networked device: it picks a communication driver, connects to the device and polls
 * its state on a timer. Start calls AsignaDriver, which chooses UDP or JSON-RPC over HTTP from the
 * firmware version and a forced-HTTP flag. Start then sets the refresh interval for that protocol
 * and calls IniciaConexionAsync. That method pings the device, connects, switches to HTTP if UDP
 * does not connect, runs a first check and starts the timer. Every timer tick and every explicit
 * refresh goes through ConsultaEstadoAsync, which a ManualResetEvent gate keeps to one run at a
 * time. Most of the other public methods pass commands to the current driver and return a neutral
 * value when no driver is assigned.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZALREBEX.Equipo.Drivers;
using ZALREBEX.Definiciones;
using ZALREBEX.Log;
using System.Timers;
using System.Threading;
using ZALREBEX.Properties;
using ZALREBEX.AccesoDatosConfig;


namespace ZALREBEX.Equipo
    {
    public class EquipoIP:EquipoBase, System.ComponentModel.INotifyPropertyChanged
        {

        #region Implementación IDisposable

        /// <summary>
        /// Stops and disposes the poll timer, disconnects and drops the driver, and disposes the
        /// check gate. The disposed flag turns any later call into a no-op.
        /// </summary>
        protected override void Dispose(bool disposing)
            {
            if (!disposed)
                { // solo se limpia una vez
                if (disposing)
                    {//liberar aquí recursos administrados (p.e. variables)
                    if (TimerConsultaEstado!=null)
                        { 
                        TimerConsultaEstado.Stop();
                        TimerConsultaEstado.Dispose();
                        }
                    if (DriverEquipo!=null)
                        {
                        DriverEquipo.Desconecta();
                        DriverEquipo = null;
                        }
                    if (PermisoComprobarEstado!=null)
                        { PermisoComprobarEstado.Dispose(); }
                    }
                disposed = true;
                }
            }
        #endregion


        /// <summary>
        /// Driver timeout in milliseconds. AsignaDriver overwrites it from configuration, and
        /// ConsultaEstadoAsync also uses it as the longest wait for a check already in progress.
        /// </summary>
        int mmilisegundosTimeoutDriver = 5000;
        /// <summary>
        /// Poll interval in milliseconds. Start sets it for the chosen protocol, and the
        /// UDP-to-HTTP fallback in IniciaConexionAsync sets it again.
        /// </summary>
        int mTiempoRefrescoEstado = 5000;
        /// <summary>
        /// When true, each state check also polls the IOs, but only on models that have them.
        /// </summary>
        bool mPedirInputs = false;

        /// <summary>
        /// The setter pushes the new value into the current driver, so a change takes effect at
        /// once. AsignaDriver sets it through this property right after it builds each driver.
        /// </summary>
        public int MilisegundosTimeoutDriver
            {
            get { return mmilisegundosTimeoutDriver; }
            set
                {
                mmilisegundosTimeoutDriver = value;
                if (DriverEquipo!=null)
                    { DriverEquipo.MiliSegundosTimeout = mmilisegundosTimeoutDriver; }
                }
            }

        /// <summary>
        /// Set only by AsignaDriver. Start reads it to pick the refresh interval, and
        /// IniciaConexionAsync reads it to decide whether to fall back from UDP.
        /// </summary>
        public ProtocolosComunicacion Protocolo { get; private set; }

        /// <summary>
        /// A change notification is raised only when the value actually differs.
        /// </summary>
        public int TiempoRefrescoEstado
            {
            get { return mTiempoRefrescoEstado; }
            private set
                {
                if (mTiempoRefrescoEstado!=value)
                    {
                    mTiempoRefrescoEstado = value;
                    NotifyPropertyChanged("TiempoRefrescoEstado");
                    }
                }
            }

        /// <summary>
        /// Timer interval used while the device is unreachable, so reconnect attempts run every
        /// 30000 ms instead of at the normal refresh rate.
        /// </summary>
        public int TiempoReconexion { get; private set; } = 30000;

        public bool PedirInputs
            {
            get { return mPedirInputs; }
            set { mPedirInputs = value; }
            }

        /// <summary>
        /// Null until AsignaDriver runs and again after Dispose, so the forwarding methods check it
        /// before every call.
        /// </summary>
        IDriverEquipoIP DriverEquipo;


        /// <summary>
        /// Created in IniciaConexionAsync. CompruebaAccesibilidad and ConsultaEstadoAsync change
        /// its interval or restart it.
        /// </summary>
        System.Timers.Timer TimerConsultaEstado;
        /// <summary>
        /// Gate for state checks: signalled means no check is running. ConsultaEstadoAsync resets
        /// it while it works and sets it again in finally, and the timer handler skips a tick while
        /// it is reset.
        /// </summary>
        readonly ManualResetEvent PermisoComprobarEstado = new ManualResetEvent(true);

        /// <summary>
        /// Raised at the end of every state check made while the driver reports it is connected,
        /// whether or not anything changed.
        /// </summary>
        public event EventHandler FinComprobacionEstado;

        #region Constructores
        /// <summary>
        /// The constructors only pass their data to the base class; no driver or timer exists until
        /// Start is called.
        /// </summary>
        public EquipoIP() : base()
            {
            }

        public EquipoIP(string NumSerie, string DirIP, string Nombre, string Alias, bool Encontrado, IdsModelo Modelo, ModosTrabajo Modo,
            string Comentario,  string VersionFirmware, bool Simulado = false):
            base(NumSerie, DirIP, Nombre, Alias, Encontrado, Modelo, Modo, Comentario, VersionFirmware,Simulado)
            {
            }

        public EquipoIP(DatosEquipoBD DefEquipoBD):base(DefEquipoBD)
            {
            }
        #endregion

        /// <summary>
        /// Replaces the driver. The old driver's handlers are detached before it is disconnected,
        /// so late events from it never reach this device.
        /// </summary>
        void AsignaDriver()
            {
            if (DriverEquipo!=null)
                {
                DriverEquipo.OnConectado -= Driver_Onconectado;
                DriverEquipo.OnFalloConexión -= Driver_OnFalloConexión;
                DriverEquipo.OnLog -= Driver_OnLog;
                DriverEquipo.OnDesconectado -= Driver_OnDesconectado;
                DriverEquipo.Desconecta();
                DriverEquipo = null;
                }

            // JSON-RPC is used when the firmware is older than the model's minimum version for
            // UDP, or when an earlier UDP failure set ConexionHttpForzada.
            if (VersionFirmware < VersiónFirmwareEquipo.VersionMinimaProtocoloUDP(Modelo.IdModelo) ||
                ConexionHttpForzada)
                {
                ZALREBEX.Log.Logger.Log(NivelesLog.InfraLowDebug, string.Format("Asignado driver Http/JsonRPC. VersionFirware={0}, ConexionHTTPForzada={1}", VersionFirmware, ConexionHttpForzada));
                Protocolo = ProtocolosComunicacion.JsonRPC;
                DriverEquipo = new ClienteJsonRPC(Nombre, DirIP, "admin", Password);
                // The JSON-RPC timeout is configured in seconds: the default of 20 becomes 20000
                // ms. The UDP value below is read directly in milliseconds.
                MilisegundosTimeoutDriver = DatosConfig.ParámetroInt("JsonRPC_Timeout", 20) * 1000;
                }
            else
                {
                ZALREBEX.Log.Logger.Log(NivelesLog.InfraLowDebug, string.Format("Asignado driver UDP. VersionFirware={0}", VersionFirmware));
                Protocolo = ProtocolosComunicacion.UDP;
                DriverEquipo = new DriverUDP(Nombre, DirIP);
                MilisegundosTimeoutDriver = DatosConfig.ParámetroInt("DriverUDP_Timeout", 1000);
                }
            // Handlers are attached only to the newly built driver, so each driver has exactly one
            // set of subscriptions.
            DriverEquipo.OnConectado += Driver_Onconectado;
            DriverEquipo.OnFalloConexión += Driver_OnFalloConexión;
            DriverEquipo.OnLog += Driver_OnLog;
            DriverEquipo.OnDesconectado += Driver_OnDesconectado;

            }


        /// <summary>
        /// AsignaDriver must run first because it sets Protocolo, which the switch reads. The UDP
        /// keys hold milliseconds, while the JSON keys hold seconds multiplied by 1000; for
        /// example, 20 becomes 20000 ms.
        /// </summary>
        public override void Start()
            {
            AsignaDriver();
            bool Continúa = true;

            switch (Protocolo)
                {
                case ProtocolosComunicacion.UDP:
                    TiempoRefrescoEstado = AccesoDatosConfig.DatosConfig.ParámetroInt("TiempoRefrescoEstadoUDP", 1000);
                    break;
                case ProtocolosComunicacion.JsonRPC:
                    TiempoRefrescoEstado = AccesoDatosConfig.DatosConfig.ParámetroInt("TiempoRefrescoEstado", 20) * 1000;
                    break;
                case ProtocolosComunicacion.SimuladoJSON:
                    TiempoRefrescoEstado = AccesoDatosConfig.DatosConfig.ParámetroInt("TiempoRefrescoEstado", 20) * 1000;
                    break;
                case ProtocolosComunicacion.SimuladoUDP:
                    TiempoRefrescoEstado = AccesoDatosConfig.DatosConfig.ParámetroInt("TiempoRefrescoEstadoUDP", 500);
                    break;
                // An unknown protocol is logged and the connection is skipped entirely, so no
                // timer is created.
                default:
                    this.Log(NivelesLog.Error, string.Format("Procolo {0} no contemplado en Start()", Protocolo), "Start");
                    Continúa = false;
                    break;
                }

            if (Continúa)
                {
                // With firmware older than VersionMinima the device only shows the invalid-version
                // text: it never connects and never polls.
                if (VersionFirmware>=VersionMinima)
                    {
                    // Not awaited, so Start returns while the connection carries on in the
                    // background.
                    IniciaConexionAsync();
                    }
                else
                    {
                    TextoEstado = ZALREBEX.Properties.TextosEquipo.txtEstadoVersionInvalida;
                    //Si hay algún problema con la VersiónFirmware, nos salimos
                    this.Log(NivelesLog.Warning, string.Format("Versión de firmware ({0}) inválida. Se requiere al menos la {1}",VersionFirmware,VersionMinima), "Start");
                    }
                }
            }

        public async override Task<bool> CambiaSalidaAsync(TiposIO Salida, bool Estado)
            {
            if (DriverEquipo == null)
                { return false; }

            // The enum member's name is the output identifier the driver expects.
            var NombreSalida = System.Enum.GetName(typeof(TiposIO), Salida);

            return await DriverEquipo.CambiaSalidaAsync(NombreSalida, Estado);
            
        }

        public async override Task<bool> CambiaSalidaAsync(TiposIO Salida, string Accion, string Tiempo = "")
            {
            if (DriverEquipo == null)
                { return false; }
            var NombreSalida = System.Enum.GetName(typeof(TiposIO), Salida);

            return await DriverEquipo.CambiaSalidaAsync(NombreSalida, Accion, Tiempo);
            }

        /// <summary>
        /// EstadoAnterior is handed to the driver unchanged. The result is false when no driver
        /// exists.
        /// </summary>
        public async override Task<bool> LeeEstadoIOAsync(TiposIO IO, bool EstadoAnterior)
            {
            var NombreIO = System.Enum.GetName(typeof(TiposIO), IO);
            if (DriverEquipo == null)
                {
                return false;
                }
            return await DriverEquipo.LeeIOAsync(NombreIO, EstadoAnterior);
            }

        /// <summary>
        /// Consulta el estado de todas las entradas/salidas
        /// </summary>
        /// <returns></returns>
        async Task<bool> ConsultaIOsAsync()
            {
            // Returns true even when nothing changed. False means only that no driver exists.
            if (DriverEquipo == null)
                { return false; }

            string resultado = await DriverEquipo.ConsultaIOsAsync();
            
            // "NOCAMBIOS" is the driver's marker for an unchanged reply. Only other replies are
            // stored and raise the IO-changed notification.
            if (resultado!="NOCAMBIOS")
                {
                UltimaRespuestaIOs = resultado;
                OnEstadosIoCambiados();
                }
            return true;
            }

        public async override Task<bool> EnviaEventoVirtualAsync(int NumeroEvento)
            {
            if (DriverEquipo == null)
                { return false; }
            return await DriverEquipo.EnviaEventoVirtualAsync(NumeroEvento);
            }

        /// <summary>
        /// Returns the driver's result and logs success or failure either way.
        /// </summary>
        public async override Task<bool> ActivaWebPlayerAsync()
            {
            if (DriverEquipo == null)
                { return false; }

            var res = await DriverEquipo.ActivaWebPlayerAsync();
            if (!res)
                { this.Log(NivelesLog.Error, "No ha sido posible activar el webplayer", ""); }
            else
                { this.Log(NivelesLog.Info, "Webplayer (re)activado", ""); }

            return res;
            }

        public async override Task<string> UrlManualUsuarioAsync()
            {
            // An empty string stands for "no answer" when no driver is assigned; the same holds
            // for the zone queries below.
            if (DriverEquipo == null)
                { return ""; }

            return await DriverEquipo.UrlManualUsuarioAsync();
            }

        public async override Task<string> ZonasEncontradasAsync()
            {
            if (DriverEquipo == null)
                { return ""; }

            return await DriverEquipo.ZonasEncontradasAsync();
            }

        public async override Task<string> BuscaZonasConsolaAsync()
            {
            if (DriverEquipo == null)
                { return ""; }

            return await DriverEquipo.BuscaZonasConsolaAsync();
            }

        public async override Task<string> LeeZonasConsolaAsync()
            {
            if (DriverEquipo == null)
                { return ""; }

            return await DriverEquipo.LeeZonasConsolaAsync();
            }

        public async override Task EnviaTestAltavozAsync()
            {
            if (DriverEquipo == null)
                { return; }
            await DriverEquipo.EnviaTestAsync();
            }

        /// <summary>
        /// The default of -1 is passed straight to the driver, which decides what it means.
        /// </summary>
        public async override Task EnviaPruebaLinea136XAsync(int UmbralDecision = -1)
            {
            if (DriverEquipo == null)
                { return; }
            await DriverEquipo.TestLineaAltavoces163XAsync(UmbralDecision);
            }

        public async override Task EnviaCalibracionLinea136XAsync()
            {
            if (DriverEquipo == null)
                { return; }
            await DriverEquipo.CalibrarMedidaLinea136XAsync();
            }

        public async override Task EnviaBorrarCalibracionLinea136XAsync()
            {
            if (DriverEquipo == null)
                { return; }
            await DriverEquipo.BorrarCalibracionMedidaLinea136XAsync();
            }
        public async override Task ReproduceFicheroAsync(string NombreFichero, int Prioridad)
            {
            if (DriverEquipo == null)
                { return; }
            await DriverEquipo.ReproduceMensajeAsync(NombreFichero,Prioridad);
            }


        public async override Task ReproduceSecuenciaMensajesAsync(SecuenciaAviso Secuencia)
            {
            if (DriverEquipo == null)
                { return; }

            await DriverEquipo.ReproduceSecuenciaAsync(Secuencia);
            }

        public async override Task ReproduceEmisoraAsync(string Direccion)
            {
            if (DriverEquipo == null)
                { return; }

            await DriverEquipo.ReproduceEmisoraAsync(Direccion);
            }

        public async override Task PararAudioAsync(string Servicio)
            {
            if (DriverEquipo == null)
                { return; }

            await DriverEquipo.PararAudioAsync(Servicio);
            }


        public async override Task<DateTime> GetHoraUtcAsync()
            {
            // DateTime.MinValue is returned in place of a time when no driver exists.
            if (DriverEquipo == null)
                { return DateTime.MinValue; }

            return await DriverEquipo.GetDateUTCAsync();
            }

        public async override Task<bool> SetDateAsync(DateTime NuevaHoraUTC)
            {
            if (DriverEquipo == null)
                { return false; }

            return await DriverEquipo.SetDateUTCAsync(NuevaHoraUTC);
            }

        /// <summary>
        /// Returns false when no driver exists or when the volume has no name mapping; the mapping
        /// failure is also logged.
        /// </summary>
        public async override Task<bool> CambiaVolumenAsync(NombresVolumen Vol, double Valor, bool Guardar)
            {
            bool Ok = false;
            string NombreVolumen = null;

            if (DriverEquipo == null)
                { return false; }

            NombreVolumen = Conversiones.NombreVolumenToString(Vol);

            if (NombreVolumen!=null)
                {
                // For the general volume, Valor is a percentage of VolumenGeneralMaximo and is
                // rounded to the nearest integer. Other volumes are sent as given and truncated.
                if (Vol==NombresVolumen.General)
                    {
                    float MaxVolGeneral = VolumenGeneralMaximo;
                    // Adding 0.5 before the int cast rounds the value. Example: Valor 50 with a
                    // maximum of 80 gives 50*80/100+0.5 = 40.5, sent as 40; Valor 33 gives
                    // 26.4+0.5 = 26.9, sent as 26.
                    float ValorMaximo = (float)Valor * MaxVolGeneral / 100f + 0.5f;
                    Ok = await DriverEquipo.CambiaVolumenAsync(NombreVolumen, (int)ValorMaximo, Guardar);
                    }
                else
                    { Ok = await DriverEquipo.CambiaVolumenAsync(NombreVolumen, (int)Valor, Guardar); }
                }
            else { this.Log(NivelesLog.Error, string.Format("Intento de cambio de volumen no contemplado: {0}", Vol), "CambiaVolumenAsync"); }

            return Ok;
            }


        /// <summary>
        /// Exceptions are logged here and not rethrown, so a failed volume read does not end the
        /// state check that called it.
        /// </summary>
        async Task ConsultaVolumenesAsync()
            {
            try
                {
                if (DriverEquipo == null)
                    { return; }
                string CadenaRespuesta = await DriverEquipo.ConsultaVolumenesAsync();
                // Same "NOCAMBIOS" marker as for the IOs. A changed reply is stored, parsed and
                // announced.
                if (CadenaRespuesta!="NOCAMBIOS")
                    {
                    UltimaRespuestaVolumenes = CadenaRespuesta;
                    InterpretaRespuestaVolumenes(UltimaRespuestaVolumenes);
                    OnVolumenesCambiados();
                    }
                }
            catch (Exception ex)
                {
                this.Log(NivelesLog.Error, "ConsultaVolumenesAsync(): Excepción " + ex.Message, "ConsultaVolumenesAsync");
                }
            }

        /// <summary>
        /// Returns the driver's result and logs whether the restart was accepted.
        /// </summary>
        public async override Task<bool> ReiniciarEquipoAsync()
            {
            var res = await DriverEquipo.ReiniciaEquipoAsync();
            if (!res)
                { this.Log(NivelesLog.Error, "No ha sido posible reiniciar el equipo", ""); }
            else
                { this.Log(NivelesLog.Info, "Equipo reiniciado", ""); }

            return res;
            }


        public async override Task ReiniciarServicioAsync(string Servicio)
            {
            await DriverEquipo.ReiniciaServicioAsync(Servicio);
            }

        public async override Task PararServicioAsync(string Servicio)
            {
            await DriverEquipo.ParaServicioAsync(Servicio);
            }


        /// <summary>
        /// Uses the same gated check as the timer. ForzarRecalculo clears the cached replies, so
        /// the next reply counts as a change.
        /// </summary>
        public async override Task SolicitaRefrescoEstadoAsync(bool ForzarRecalculo = false)
            {
            await ConsultaEstadoAsync(ForzarRecalculo);
            }


        /// <summary>
        /// The timer must exist before CompruebaAccesibilidadAsync runs, because
        /// CompruebaAccesibilidad sets its interval. The timer is started at the end in every case,
        /// so an unreachable device is retried on the reconnect interval.
        /// </summary>
        async Task IniciaConexionAsync()
            {
            if (DriverEquipo == null)
                { return; }
            TextoEstado = TextosEquipo.txtEstadoConectando;
            this.Log(NivelesLog.Debug, "Iniciando", "IniciaConexionAsync");
            TimerConsultaEstado = new System.Timers.Timer();
            TimerConsultaEstado.Elapsed += TimerConsultaEstado_Elapsed;
            TimerConsultaEstado.Interval = TiempoRefrescoEstado;
            await CompruebaAccesibilidadAsync();
            if (Accesible)
                {
                // Clearing the cached state makes the first reply count as a change.
                UltimaRespuestaEstado = "";
                await DriverEquipo.ConectaAsync();
                // If UDP does not report a connection, HTTP is forced. AsignaDriver then detaches
                // and disconnects the UDP driver and builds a JSON-RPC one, and the interval is
                // recomputed in seconds like Start's JSON branch.
                if (!Conectado && Protocolo == ProtocolosComunicacion.UDP)
                    {
                    this.Log(NivelesLog.Info, "Comunicación por UDP fallida. Se intenta por Http", "IniciaConexionAsync");
                    ConexionHttpForzada = true;
                    AsignaDriver();//Cambia la asignación
                    TiempoRefrescoEstado = AccesoDatosConfig.DatosConfig.ParámetroInt("TiempoRefrescoEstado", 20) * 1000;
                    TimerConsultaEstado.Interval = TiempoRefrescoEstado;
                    await DriverEquipo.ConectaAsync();
                    }
                // The first check runs at once instead of waiting one full timer interval.
                await ConsultaEstadoAsync(false);
                }
            else { TextoEstado = TextosEquipo.txtEstadoErrorConexión; }

            TimerConsultaEstado.Start();

            }

        /// <summary>
        /// Runs synchronously and blocks for the pings. The stored address is tried first unless it
        /// is empty or 0.0.0.0. If that fails on a real device, the device name is pinged and the
        /// reply's address is adopted.
        /// </summary>
        void CompruebaAccesibilidad()
            {
            bool Res = false;

            if (!string.IsNullOrEmpty(DirIP) && DirIP != "0.0.0.0")
                { Res = CompruebaDireccionIP(DirIP); }
            if (!Simulado && !Res)//Si ya tengo la IP, no lo intento de nuevo, pero si no Ping real, puede que no funcione la IP anterior
                {
                var Resp = UtilidadesIP.RespuestaAPing(Nombre);
                // In effect only a Success reply passes; the TimedOut test adds nothing to that.
                if (Resp != null && Resp.Status != System.Net.NetworkInformation.IPStatus.TimedOut && Resp.Status == System.Net.NetworkInformation.IPStatus.Success)
                    {
                    DirIP = Resp.Address.ToString();
                    Res = true;
                    // The driver is rebuilt because each driver is constructed with DirIP, and the
                    // address may have just changed.
                    AsignaDriver();
                    }
                else { this.Log(NivelesLog.Error, "No es posible acceder al equipo por el nombre " + Nombre, "CompruebaAccesibilidad"); }
                }
            Accesible = Res;
            this.Log(NivelesLog.Debug, string.Format("Comprobada accesibilidad={0}", Res), "CompruebaAccesibilidad");
            // Sets the pace of the next ticks: 30000 ms between attempts while unreachable, the
            // refresh interval once reachable.
            if (!Res) { TimerConsultaEstado.Interval = TiempoReconexion; }
            else { TimerConsultaEstado.Interval = TiempoRefrescoEstado; }


            }

        async Task CompruebaAccesibilidadAsync()
            {
            //Ahora la ponemos ansíncrona para no pillar chungo con la interfaz
            await Task.Run(() => CompruebaAccesibilidad());
            }

        /// <summary>
        /// The parameter hides the DirIP property. Only a Success ping reply counts as valid.
        /// </summary>
        bool CompruebaDireccionIP(string DirIP)
            {//Comprueba si la IP que se guardó como última es válida
            bool Res = false;
            var Resp = UtilidadesIP.RespuestaAPing(DirIP);
            if (Resp != null && Resp.Status == System.Net.NetworkInformation.IPStatus.Success)
                { Res = true; }

            return (Res);
            }


        /// <summary>
        /// Función llamada por el temporizador
        /// </summary>
        private async void TimerConsultaEstado_Elapsed(object sender, ElapsedEventArgs e)
            {
            // While the device is restarting, ticks are ignored.
            if (Reiniciando) { return; }
            // WaitOne(0) tests the gate without blocking. If a check is running, the tick is
            // dropped instead of queued behind it.
            if (!PermisoComprobarEstado.WaitOne(0)) { return; }
            // The try/catch keeps exceptions from escaping this async void handler, where nothing
            // could observe them.
            try
                {
                await ConsultaEstadoAsync();
                }
            catch (Exception ex)
                {
                this.Log(NivelesLog.Error, "Error inesperado: " + ex.Message, "TimerConsultaEstado_Elapsed");
                }
            }

        async Task ConsultaEstadoAsync(bool ForzarRecalculo = false)
            {
            #region Comprobación estado
            bool CambiosEstado = false;
            // Waits up to the driver timeout for any check already in progress. If the wait runs
            // out, this call returns without touching state, so overlapping checks never run the
            // driver at the same time. The wait runs off the caller's thread: the check in progress
            // may need that thread (the UI's) to finish.
            if (!await Task.Run(() => PermisoComprobarEstado.WaitOne(MilisegundosTimeoutDriver)))
                {
                this.Log(NivelesLog.Debug, "TimeOut esperando PermisoComprobarEstado", "ConsultaEstadoAsync");
                return;
                }

            // Closing the gate marks a check in progress. The finally block reopens it on every
            // exit path, including the early returns below.
            PermisoComprobarEstado.Reset();
            try
                {
                if (ForzarRecalculo)
                    {
                    UltimaRespuestaEstado = "";
                    UltimaRespuestaIOs = "";
                    UltimaRespuestaVolumenes = "";
                    }

                // Stop then Start restarts the countdown, so an explicit refresh pushes the next
                // tick a full interval into the future.
                if (TimerConsultaEstado != null)
                    {
                    TimerConsultaEstado.Stop();
                    TimerConsultaEstado.Start();
                    }

                if (DriverEquipo == null)
                    { return; }
                //Comprobamos si tenemos comunicación con el equipo
                if (DriverEquipo.Conectado == true)
                    {
                    this.Log(NivelesLog.LowDebug, "Inicio comprobación estado", "ConsultaEstadoAsync");

                    if (DriverEquipo == null)
                        { return; }
                    string Res = await DriverEquipo.ConsultaEstadoAsync();

                    //comprobamos si hubo algún problema
                    if (Res!=null && Res.Contains("serialnumber:") && ValorRespuesta(Res,"serialnumber") != NúmeroSerie )
                        {
                        //Si el serialnumber es distinto lo volvemos a buscar
                        DirIP = null;
                        // A different serial number means another device answered at this address.
                        // Clearing DirIP makes the next reconnect attempt skip the stored address
                        // and ping by name.
                        DriverEquipo.Desconecta();
                        return;
                        }

                    if (!string.IsNullOrEmpty(Res))
                        {
                        //Actualizamos
                        if (string.IsNullOrEmpty(UltimaRespuestaEstado) || Res != UltimaRespuestaEstado)
                            {//Es la primera respuesta o hay cambios
                            // A reply counts as a change when it is the first one or differs from
                            // the last. Identical replies are neither parsed again nor announced.
                            CambiosEstado = true;
                            UltimaRespuestaEstado = Res;
                            this.Log(NivelesLog.InfraLowDebug, "Estado leído:" + Res, "ConsultaEstadoAsync");

                            //Interpretamos la respuesta
                            if (!string.IsNullOrEmpty(Res) && Res != "nil")
                                {
                                // A literal "nil" reply is stored but treated as no answer: it is
                                // logged and not parsed.
                                Conectado = true;
                                InterpretaRespuestaEstado(Res);
                                }
                            else { this.Log(NivelesLog.Error, "No hay respuesta del equipo", "ConsultaEstadoAsync"); }

                            }

                        }

                    // In client or server mode, mute comes from "zone:ON" or "zone:OFF" in the
                    // state text. Otherwise the ZONE IO is read, with the inverse of the current
                    // mute as its previous state; for example, when muted, false is passed.
                    // Volumes are polled on every check in these modes.
                    if (Modo == ModosTrabajo.Cliente || Modo == ModosTrabajo.Servidor)
                        {
                        bool SilenciadoAnterior = Silenciado;
                        if (Res != null && Res.Contains("zone:ON"))
                            { Silenciado = false; }
                        else if (Res != null && Res.Contains("zone:OFF"))
                            { Silenciado = true; }
                        else
                            {//Hay que preguntar
                            bool EstadoZone = await LeeEstadoIOAsync(TiposIO.ZONE, !Silenciado);
                            Silenciado = !EstadoZone;
                            }
                        // A mute change alone is enough to raise the state-updated event, even
                        // when the state text is unchanged.
                        if (Silenciado != SilenciadoAnterior)
                            { CambiosEstado = true; }

                        //Pedimos los datos de los volúmenes
                        await ConsultaVolumenesAsync();
                        }

                    //Leemos los estados de los relés IO
                    if (Modelo.TieneIOs && PedirInputs)
                        {
                        // Polled only on models with IOs and only when PedirInputs is set.
                        await ConsultaIOsAsync();
                        }

                    this.Log(NivelesLog.LowDebug, "Fin comprobación estado", "ConsultaEstadoAsync");
                    // The end-of-check event is always raised here, but state-updated is raised
                    // only when the reply or the mute state changed.
                    OnFinComprobacionEstado();
                    if (CambiosEstado) { OnEstadoActualizado(); }
                    }
                else//Si no hay respuesta lo intentamos reconectar
                    {
                    // Reconnect path. CompruebaAccesibilidad runs synchronously here, may rebuild
                    // the driver with a new address and resets the timer interval.
                    TextoEstado = TextosEquipo.txtEstadoConectando;

                    this.Log(NivelesLog.Debug, "Intentando reconexión", "ConsultaEstadoAsync");

                    CompruebaAccesibilidad();
                    


                    if (Accesible && DriverEquipo != null)
                        {
                        // After reconnecting, this returns without reading state, so the next tick
                        // does the first read. The end-of-check event is not raised on this path.
                        await DriverEquipo.ConectaAsync();
                        return;
                        }
                    else
                        {
                        this.Log(NivelesLog.InfraLowDebug, "Equipo inaccesible", "ConsultaEstadoAsync");
                        TextoEstado = TextosEquipo.txtEstadoErrorConexión;
                        }

                    }
                }
            catch (Exception ex)
                {
                // Unexpected errors are logged only, and the finally block still reopens the gate
                // so later checks can run.
                this.Log(NivelesLog.Error, "Excepción inesperada: " + ex.Message, "ConsultaEstadoAsync");
                }
            finally
                {
                PermisoComprobarEstado.Set();
                }
            #endregion


            }

        void OnFinComprobacionEstado()
            {
            // The null-conditional call makes having no subscribers harmless.
            FinComprobacionEstado?.Invoke(this, EventArgs.Empty);
            }
        #region Eventos driver

        /// <summary>
        /// Marks the device reachable and connected and starts the timer if it exists, so polling
        /// resumes after a reconnect.
        /// </summary>
        private void Driver_Onconectado(object Sender, EventArgs e)
            {
            this.Log(NivelesLog.Debug, "Conectado", "Driver_Onconectado");
            TextoEstado = TextosEquipo.txtEstadoConectado;
            Accesible = true;
            Conectado = true;
            if (TimerConsultaEstado != null) { TimerConsultaEstado.Start(); }

            }

        /// <summary>
        /// Clearing Conectado sends the next state check down the reconnect path.
        /// </summary>
        private void Driver_OnFalloConexión(object Sender, EventArgs e)
            {
            this.Log(NivelesLog.Debug, "Desconectado", "Driver_OnFalloConexión");

            TextoEstado = TextosEquipo.txtEstadoDesconectado;
            Conectado = false;
            Configurador.DesconectaClienteConfig();
            }

        private void Driver_OnDesconectado(object sender, EventArgs e)
            {
            }

        /// <summary>
        /// Driver messages are logged at the driver's own level, with a prefix that marks where
        /// they came from.
        /// </summary>
        void Driver_OnLog(object Sender, NivelesLog Nivel, string Mensaje)
            {
            this.Log(Nivel, "Driver->" + Mensaje, "Driver_OnLog");
            }
        #endregion

    }
}
