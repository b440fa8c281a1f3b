/*
 * Server-side link to one accepted client socket. Start begins reception on a new thread and waits
 * up to TimeOutEstablecimiento for either a connection message or a connection test; a test or
 * silence closes the link. While Conectado is false, the ProcesaMensaje override runs the
 * handshake and asks the ValidarConexion handler for the acknowledgement to send. After that it
 * answers equipment list requests, stores subscriptions and forwards equipment messages. Stop
 * closes the socket, resets the handshake events and raises Cerrado.
 */
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.CliSer.Mensajes;
using ZALREBEX.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace ZALREBEX.CliSer.Comunicacion
{
    public class EnlaceCliente : EnlaceTCP
    {
        /// <summary>
        /// Validación de nuevas conexiones de cliente
        /// </summary>
        /// <param name="sender">El propio cliente</param>
        /// <returns>MCS_AckConexion con el resultado de la validación, o null si no hay respuesta</returns>
        public delegate MCS_AckConexion ValidarConexion_del(EnlaceCliente sender);
        
        public event EventHandler Cerrado;
        public event ValidarConexion_del ValidarConexion;

        // Modificación de los códigos de equipo suscrito por el cliente
        public event EventHandler ListaEquiposCambiada;

        private List<string> mEquiposSuscritos;
        /// <summary>Números de serie de los equipos a los que el cliente está suscrito</summary>
        public List<string> NumsSerieEquiposSuscritos
        {
            get { return mEquiposSuscritos; }
            // The event fires only when a different list reference is assigned. A new list with
            // the same serial numbers still fires it, but changing the current list in place does
            // not.
            private set { if (mEquiposSuscritos != value) { mEquiposSuscritos = value; ListaEquiposCambiada?.Invoke(this, EventArgs.Empty); } }
        }

        /// <summary>Nombre del cliente definido por el cliente</summary>
        public string Nombre { get; set; }

        /// <summary>Usuario que inicializa en cliente</summary>
        public string Usuario { get; set; }

        /// <summary>Si se ha completado el protocolo de conexión</summary>
        public bool Conectado { get; private set; }

        /// <summary>EndPoint del cliente</summary>
        public System.Net.EndPoint RemoteEndPoint
        {
            get
            {
                // After Stop sets SocketEnlace to null, or once the socket is closed, the access
                // throws; the exception is swallowed and null is returned.
                try
                {
                    return SocketEnlace.RemoteEndPoint;
                }
                catch { }

                return null;
            }
        }

        /// <summary>Tiempo máximo en milisegundos de espera de los mensajes de establecimiento de conexión</summary>
        public const int TimeOutEstablecimiento = 2000; // 2 segundos

        /// <summary>Hora de inicio de la conexión real establecida</summary>
        public DateTime HoraInicio { get; set; } = DateTime.MinValue;

        #region Variables privadas de la clase

        // Para sincronización
        private ManualResetEvent MsgConexionRecibido = new ManualResetEvent(false);
        private ManualResetEvent MsgTestRecibido = new ManualResetEvent(false);

        #endregion

        /// <summary>
        /// Crea instancia de EnlaceCliente
        /// </summary>
        /// <param name="S">Socket que conecta con el cliente</param>
        public EnlaceCliente(Socket S)
        {
            // Only stores the socket. No reception starts until Start is called.
            SocketEnlace = S;
        }

        public void Start()
        {
            Thread TareaEster = new Thread(() =>
            {
                // The endpoint text is read once, before reception starts, so the log lines below
                // can use it. It is null if the endpoint is not available.
                string RemoteEP = RemoteEndPoint?.ToString();
                IniciaRecepcion();
                // Index 0 means a connection message arrived and the thread ends without closing,
                // because ProcesaMensaje continues the handshake. Index 1 means a test arrived.
                // WaitTimeout means nothing arrived within 2000 ms.
                int Resultado = WaitHandle.WaitAny(new WaitHandle[] { MsgConexionRecibido, MsgTestRecibido }, TimeOutEstablecimiento);
                if (Resultado == 1)
                {
                    LanzaLog(NivelesLog.Info, $"Recibido mensaje prueba conexión desde {RemoteEP}");
                    Stop();
                }
                else if(Resultado == WaitHandle.WaitTimeout)
                {
                    LanzaLog(NivelesLog.Warning,
                        $"Intento de conexión desde {RemoteEP} sin envío de mensaje de establecimiento ni de prueba. Se cierra la conexión");
                    Stop();
                }
            });
            TareaEster.Start();
        }

        public override void Stop()
        {
            // Cleared before the socket is closed, so a later message is handled as not connected.
            Conectado = false;

            if (SocketEnlace != null)
            {
                try
                {
                    SocketEnlace.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException) { }
                SocketEnlace.Close();
                SocketEnlace.Dispose();
                // Nulling the socket makes repeated Stop calls skip the close.
                SocketEnlace = null;
            }
            EnvioTerminado.Reset();
            // Reset so that a later wait on it does not see a connection message from this
            // session.
            MsgConexionRecibido.Reset();
            // Raised on every Stop call, even when the socket was already closed.
            Cerrado?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Convierte la instancia EnlaceCliente en una cadena con su usuario, nombre y remote endpoint
        /// </summary>
        /// <returns>Valor de la cadena</returns>
        public override string ToString()
        {
            // This local shadows the Nombre property, so the property is reached through
            // this.Nombre.
            string Nombre;
            if (RemoteEndPoint != null)
                Nombre = Usuario + "@" + this.Nombre + "[" + RemoteEndPoint.ToString() + "]";
            else
                Nombre = Usuario + "@" + this.Nombre  + "[null]";
            return Nombre;
        }

        /// <summary>
        /// Envia la descripción de los equipos definidos a cliente
        /// </summary>
        public void EnviaListaEquipos(int Id = -1)
        {
            MCS_ResListaEquiposSrv Mensaje = new MCS_ResListaEquiposSrv();
            // Copies the current configured equipment into a new list for the message.
            Mensaje.ListaEquipos = DatosConfig.Equipos.Values.ToList();
            // Echoes the Id of the request being answered. It is -1 when the list is sent without
            // a request.
            Mensaje.Id = Id;
            Envia(Mensaje);
        }

        protected override void ProcesaMensaje(MsgCliSrv Mensaje)
        {
            try
            {
                if (!Conectado)
                {
                    if (Mensaje is MCS_TestConexion)
                    {
                        Envia(new MCS_ResTestConexion());
                        // Waits until the reply is sent before waking Start's thread, which then
                        // calls Stop and closes the socket.
                        EnvioTerminado.WaitOne();
                        MsgTestRecibido.Set();
                    }
                    else if (Mensaje is MCS_Conexion MsgConexion)
                    {
                        // Signalled before validation, so Start's wait returns index 0 and its
                        // thread does not close the link.
                        MsgConexionRecibido.Set();
                        Nombre  = MsgConexion.NombreCliente;
                        Usuario = MsgConexion.Usuario;
                        HoraInicio = MsgConexion.Inicio;
                        // Set before ValidarConexion runs, so the handler sees the client's name
                        // and user. If no handler answers, Ack stays null, nothing is sent and the
                        // link remains connected.
                        Conectado = true;
                        MCS_AckConexion Ack = null; 
                        Ack = ValidarConexion?.Invoke(this);
                        if (Ack != null)
                        {
                            Envia(Ack);
                            // The rejection must reach the client before Stop closes the socket.
                            EnvioTerminado.WaitOne();
                            if (!Ack.ConexionAceptada)
                            {
                                LanzaLog(NivelesLog.Warning,
                                    string.Format("Rechazado cliente '{0}' Usuario='{1}', Motivo={2}", Nombre, Usuario,
                                        Ack.MotivoDenegacion));
                                Stop();
                            }
                            else
                                LanzaLog(NivelesLog.Info, $"Conectado cliente '{Nombre}' Usuario='{Usuario}'");
                        }
                    }
                    else
                        LanzaLog(NivelesLog.Error, "Cliente no conectado envia mensajes!!");
                }
                else
                {
                    // Once the handshake is done, only these three message kinds are handled. For
                    // example, an MCS_Conexion arriving now is logged as not handled.
                    if (Mensaje is MCS_PetListaEquiposSrv MsgPetLista)
                        EnviaListaEquipos(MsgPetLista.Id);
                    else if (Mensaje is MCS_SuscrEquiposCli MsgListaSuscrs)
                        NumsSerieEquiposSuscritos = MsgListaSuscrs.ListaNumsSerie;
                    else if (Mensaje is MsgCliSrvEquipo MsgEquipo)
                        OnMensajeRecibido(MsgEquipo);
                    else
                        LanzaLog(NivelesLog.Error, "Mensaje de cliente no contemplado");
                }
            }
            catch (Exception ex)
            {
                // Only the message text is logged. The link stays open after the exception.
                LanzaLog(NivelesLog.Error, ex.Message);
            }
        }

        protected override void LanzaLog(NivelesLog Nivel, string Texto)
        {
            // The prefix comes from ToString, as in "user@name[endpoint]".
            Logger.Log(Nivel, $"EnlaceCliente-->{this.ToString()}-->{Texto}");
        }


    }
}
