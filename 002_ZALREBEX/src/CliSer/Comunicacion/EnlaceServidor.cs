using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

using ZALREBEX.Log;
using ZALREBEX.CliSer.Mensajes;

namespace ZALREBEX.CliSer.Comunicacion
{
    /// <summary>
    /// Client-side link to the server. Start connects, sends MCS_Conexion and waits for
    /// MCS_AckConexion. A periodic MCS_KeepAlive from the server keeps the link alive.
    /// </summary>
    public class EnlaceServidor : EnlaceTCP
    {
        #region Propiedades y delegados

        // Conexión con servidor
        public event EventHandler ConexionAceptada;
        public event EventHandler<MCS_AckConexion> ConexionRechazada;
        private void OnConexionAceptada()
        {
            ConexionAceptada?.Invoke(this, EventArgs.Empty);
        }

        private void OnConexionRechazada(MCS_AckConexion Msg)
        {
            ConexionRechazada?.Invoke(this, Msg);
        }

        /// <summary>Nombre del cliente definido por el cliente</summary>
        public string Nombre { get; set; } = "(Desconocido)";

        /// <summary>Usuario que inicializa el cliente</summary>
        public string Usuario { get; set; } = "(Desconocido)";

        /// <summary>Si se ha completado el protocolo de conexión</summary>
        public bool Conectado { get; set; }

        #endregion

        /// <summary>
        /// Nombre de host o dirección IP del servidor TCP
        /// </summary>
        public string UrlServidor { get; set; } = "127.0.0.1";
        /// <summary>
        /// Puerto TCP de escucha del servidor
        /// </summary>
        public int PuertoServidor { get; set; } = 32000;

        /// <summary>Tiempo de chequeo de keepalive</summary>
        public int TimeoutKeepAlive { get; set; } = 30;

        #region Elementos de sincronización de instancias o eventos

        // Sincronización
        private ManualResetEvent EnlaceTcpEstablecido = new ManualResetEvent(false);
        private ManualResetEvent EstablecimientoConexionTerminado = new ManualResetEvent(false);
        private ManualResetEvent TestConexionTerminado = new ManualResetEvent(false);

        // Keep alive
        private Timer TimKeepAlive = new Timer();

        #endregion

        /// <summary>
        /// Constructor por defecto, no establece conexión
        /// </summary>
        public EnlaceServidor() { }

        /// <summary>
        /// Crea una instancia de EnlaceServidor pero no conectada. Hay que llamar explícitaente a Start()
        /// </summary>
        /// <param name="UrlServidor"></param>
        /// <param name="PuertoServidor"></param>
        public EnlaceServidor(string UrlServidor, int PuertoServidor)
        {
            this.UrlServidor = UrlServidor;
            this.PuertoServidor = PuertoServidor;
        }

        /// <summary>
        /// Método de inicialización de la conexión con el servidor. Establece la conexión con el servidor y
        /// envía el mensaje de conexión con los datos del cliente
        /// <para>Si la conexión se ha realizado y el mensaje ha sido aceptado, lanza el evento ConexionAceptada.</para>
        /// <para>En caso contrario, cierra la conexión y lanza el evento ConexionRechazada</para>
        /// </summary>
        /// <param name="Test">Si test es true, simplemente prueba que el servidor conecta y acepta los mensajes de test, 
        /// sin realizar el proceso completo de conexión</param>
        /// <returns>True si la conexión se ha establecido correctamente, False si falla</returns>
        public bool Start(bool Test = false)
        {
            bool Resultado = false;

            try
            {
                // Sólo me quedo con la primera entrada
                IPAddress DireccionServidor = Dns.GetHostAddresses(UrlServidor)[0];
                IPEndPoint IpepServidor = new IPEndPoint(DireccionServidor, PuertoServidor);

                SocketEnlace = new Socket(DireccionServidor.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                // Keep alive
                TimKeepAlive.Interval = TimeoutKeepAlive*TimeOutConexion;
                // The handler is removed before being added, so repeated Start calls leave exactly
                // one subscription.
                TimKeepAlive.Elapsed -= TimKeepAlive_Elapsed;
                TimKeepAlive.Elapsed += TimKeepAlive_Elapsed;

                // ConnectCallback sets EnlaceTcpEstablecido only on success. A failed connect
                // therefore shows up as a timeout below.
                SocketEnlace.BeginConnect(IpepServidor, ConnectCallback, SocketEnlace);

                if (EnlaceTcpEstablecido.WaitOne(TimeOutConexion))
                {
                    if (!Test)
                    {
                        // El acuse de una conexión anterior rechazada no vale para esta
                        EstablecimientoConexionTerminado.Reset();

                        // Envío del mensaje de conexión
                        MCS_Conexion Msg = new MCS_Conexion();
                        Msg.Inicio = DateTime.Now;
                        Msg.NombreCliente = Nombre;
                        Msg.Usuario = Usuario;
                        Envia(Msg);

                        // A esperar el acuse de la conexión
                        IniciaRecepcion();

                        // Arranque del keepalive
                        TimKeepAlive.Start();

                        // ProcesaMensaje sets this event for both an accepted and a rejected ack.
                        // Resultado then takes Conectado, which is false after a rejection.
                        if (!EstablecimientoConexionTerminado.WaitOne(TimeOutConexion))
                        {
                            OnFalloConexion();
                            LanzaLog(NivelesLog.Error,
                                $"No se puede establecer la conexión con el servidor en {UrlServidor}:{PuertoServidor}. El servidor no ha aceptado la conexión");
                            Stop();
                        }
                        else
                            Resultado = Conectado;
                    }
                    else
                    {
                        // Modo test de conexión, envía MCS_test y espera respuesta.
                        MCS_TestConexion Msg = new MCS_TestConexion();
                        Envia(Msg);

                        // A esperar el acuse de la conexión
                        IniciaRecepcion();

                        // Resultado is true only if MCS_ResTestConexion arrives in time. The
                        // keepalive timer is never started in test mode.
                        if (TestConexionTerminado.WaitOne(TimeOutConexion))
                            Resultado = true;
                    }
                }
                else
                {
                    OnFalloConexion();
                    LanzaLog(NivelesLog.Error,
                        $"No se puede establecer la conexión con el servidor en {UrlServidor}:{PuertoServidor}. La conexión TCP ha fallado");
                }
            }
            catch (Exception e)
            {
                // DNS and socket errors end up here, and Start returns false.
                LanzaLog(NivelesLog.Error, $"Start-->Excepción:{e.ToString()}");
            }

            return Resultado;
        }

        /// <summary>
        /// A missing keepalive is handled the same as a lost connection.
        /// </summary>
        private void TimKeepAlive_Elapsed(object sender, ElapsedEventArgs e)
        {
            OnFalloConexion();
            Stop();
        }

        /// <summary>
        /// Termina la comunicación de forma forzada
        /// </summary>
        public override void Stop()
        {
            // The timer is stopped first, so it cannot fire again during teardown.
            TimKeepAlive.Stop();
            if (SocketEnlace != null)
            {
                try
                {
                    SocketEnlace.Shutdown(SocketShutdown.Both);
                }
                catch { }
                SocketEnlace.Close();
                SocketEnlace.Dispose();
                Conectado = false;
                // These events are reset so the next Start waits for fresh signals rather than
                // ones left by this connection.
                EnlaceTcpEstablecido.Reset();
                EstablecimientoConexionTerminado.Reset();
                EnvioTerminado.Reset();
            }
        }

        /// <summary>
        /// This runs on an I/O thread. On failure the event is never set and Start gives up after
        /// TimeOutConexion.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                SocketEnlace.EndConnect(ar);
                LanzaLog(NivelesLog.Info, $"Conectado con servidor en {SocketEnlace.RemoteEndPoint.ToString()}");
                EnlaceTcpEstablecido.Set();
            }
            catch (Exception e)
            {
                LanzaLog(NivelesLog.Error, $"ConnectCallBack-->Excepción:{e.ToString()}");
            }
        }

        protected override void ProcesaMensaje(MsgCliSrv Mensaje)
        {
            // Keepalives only restart the timer and are not passed on to subscribers.
            if (Mensaje is MCS_KeepAlive)
            {
                TimKeepAlive.Stop();
                TimKeepAlive.Start();
                return;
            }

            if (Mensaje is MCS_AckConexion MsgConexion)
            {
                // Conectado is assigned before EstablecimientoConexionTerminado is set, so Start
                // reads the final value when its wait returns.
                Conectado = MsgConexion.ConexionAceptada;
                if (!Conectado)
                {
                    LanzaLog(NivelesLog.Error,
                        $"Conexión rechazada por el servidor. Motivo={MsgConexion.MotivoDenegacion}");
                    // Conexión a servidor rechazada
                    OnFalloConexion();
                    OnConexionRechazada(MsgConexion);
                    Stop();
                }
                else
                    OnConexionAceptada();
                // On rejection Stop has already run, so Start wakes to a closed link with
                // Conectado false.
                EstablecimientoConexionTerminado.Set();
            }
            else if (Mensaje is MCS_ResTestConexion)
                TestConexionTerminado.Set();
            else if (Mensaje != null)
                OnMensajeRecibido(Mensaje);
        }

        protected override void LanzaLog(NivelesLog Nivel, string Texto)
        {
            Logger.Log(Nivel, $"EnlaceServidor-->{Texto}");
        }
    }
}
