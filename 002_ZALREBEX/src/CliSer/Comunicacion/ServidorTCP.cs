using ZALREBEX.CliSer.Mensajes;
using ZALREBEX.Log;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace ZALREBEX.CliSer.Comunicacion
{
    /// <summary>
    /// A single TCP server per process. It accepts connections, validates clients, sends keepalives
    /// and routes equipment messages to subscribed clients.
    /// </summary>
    public static class ServidorTCP
    {
        #region Delegados de cambio de lista, evento e instancia background

        public static event PropertyChangedEventHandler PropertyChanged;

        private static void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The sender is null because the class is static.
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        // Para cambio de lista de clientes suscritos
        public delegate void EventoCliente(EnlaceCliente C);

        public static event EventHandler NumClientesCambiado;
        public static event EventHandler IniciadoCambiado;
        public static event EventoCliente ListaSuscritosCambiada;
        public static event EventoClienteMsg MensajeEquipoClienteRecibido;

        /// <summary>Ha ocurrido un evento relacionado con un mensaje recibido por cliente</summary>
        /// <param name="C">Cliente que ha recibido el mensaje</param>
        /// <param name="Msg">Mensaje recibido</param>
        public delegate void EventoClienteMsg(EnlaceCliente C, MsgCliSrv Msg);

        #endregion

        #region Variables privadas

        /// <summary>Contiene las conexiones actuales de los clientes</summary>
        public static Collection<EnlaceCliente> ListaClientes { get; private set; }

        /// <summary>
        /// Número actual de clientes conectados con el servidor
        /// </summary>
        public static int NumClientesConectados =>
            ListaClientes != null ? ListaClientes.Count : 0;

        private static bool mIniciado;

        /// <summary>
        /// Si el hilo de escucha de conexiones está arrancado
        /// </summary>
        public static bool Iniciado
        {
            get => mIniciado;
            private set
            {
                // IniciadoCambiado fires only on an actual change.
                if (mIniciado != value)
                {
                    mIniciado = value;
                    IniciadoCambiado?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Elementos de sincronización

        // Sincronización
        // Hilo del servidor
        private static Thread TareaEsperaConexiones;

        // Nueva conexión
        private static ManualResetEvent NuevaConexion = new ManualResetEvent(false);

        // Cierre
        private static bool Cerrando = false;

        // Keep alive
        private static Timer TimerKeepAlive = new Timer();

        #endregion

        /// <summary>
        /// Puerto TCP de escucha del servidor
        /// </summary>
        public static int PuertoEscucha { get; set; } = 32000;

        /// <summary>
        /// Dirección IP del adaptador de red donde el servidor acepta los mensajes. Sólo es válida una
        /// </summary>
        public static IPAddress DirIPLocal { get; set; } = IPAddress.Loopback;

        /// <summary>
        /// Número máximo de conexiones permitidas
        /// </summary>
        public static int MaxClientes { get; set; } = -1;

        /// <summary>Si se activa el keepalive periódico</summary>
        public static bool ActivarKeepAlive { get; set; } = true;

        /// <summary>Periodo del mensaje keepalive en segundos</summary>
        public static int PeriodoKeepAlive { get; set; } = 10;

        private static object ListaClientes_Lock = new object();

        static ServidorTCP()
        {
            ListaClientes = new Collection<EnlaceCliente>();
        }

        /// <summary>
        /// Comienzo de la labor del servidor. Crea un socket en la dirección y puerto especificados.
        /// Comienza un hilo donde espera nuevas conexiones de clientes en el socket
        /// </summary>
        public static void Start()
        {
            // Calling Start while already started does nothing.
            if (!Iniciado)
            {
                // Espera a que el hilo de escucha anterior haya terminado, como mucho un segundo: su
                // último log puede esperar al hilo que llama a Start
                TareaEsperaConexiones?.Join(1000);
                // Cerrando is cleared before the new thread starts. Otherwise its loop would exit
                // at once.
                Cerrando = false;
               // Arranca el hilo de escucha del servidor TCP/IP
                TareaEsperaConexiones = new Thread(ProcedimientoEsperaNuevasConexiones);
                TareaEsperaConexiones.Start();

                if (ActivarKeepAlive)
                {
                    // The period is in seconds and Interval is in milliseconds: 10 s gives 10 000
                    // ms.
                    TimerKeepAlive.Interval = PeriodoKeepAlive*1000; // En segundos
                    TimerKeepAlive.Elapsed -= TimerKeepAlive_Elapsed; // Por si acaso está el anterior, que lo quita
                    TimerKeepAlive.Elapsed += TimerKeepAlive_Elapsed;
                    TimerKeepAlive.Start();
                }

                // Iniciado is set only after the listening thread and timer are running.
                Iniciado = true;
            }
        }

        /// <summary>
        /// Termina el hilo de escucha del servidor y cierra todas las conexiones con los clientes existentes
        /// </summary>
        public static void Stop()
        {

            if (Iniciado)
            {
                // Cierra el servidor
                Cerrando = true;
                // This wakes the listening loop blocked on NuevaConexion. The loop sees Cerrando
                // and exits.
                NuevaConexion.Set();
                // Detiene keepalive
                TimerKeepAlive.Stop();
                TimerKeepAlive.Elapsed -= TimerKeepAlive_Elapsed;
                Iniciado = false;
            }
        }

        public static void DistribuyeMensajeEquipo(MsgCliSrvEquipo Mensaje)
        {
            // Cliente_Cerrado and the validation also take this lock. Changing the Collection
            // during the foreach would throw.
            lock (ListaClientes_Lock)
            {
                foreach (EnlaceCliente C in ListaClientes)
                {
                    // A null list means the client has not subscribed yet. Only clients subscribed
                    // to the message's serial number receive it.
                    if (C.NumsSerieEquiposSuscritos != null && C.NumsSerieEquiposSuscritos.Contains(Mensaje.NumSerieEquipo))
                        C.Envia(Mensaje);
                }
            }
        }

        /// <summary>Espera la llegada de nuevas conexiones de clientes</summary>
        private static void ProcedimientoEsperaNuevasConexiones()
        {
            LanzaLog(NivelesLog.Info, "Servidor TCP esperando");
            try
            {
                // Crea el TCP listener con los pararámetros proporcionados
                IPEndPoint anyEP = new IPEndPoint(DirIPLocal, PuertoEscucha);

                // Asigno el socket al adaptador correspondiente
                Socket Escucha = new Socket(DirIPLocal.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                Escucha.Bind(anyEP);

                // 100 peticiones en cola
                Escucha.Listen(100);

                while (!Cerrando)
                {
                    // Reset comes before BeginAccept, so the Set from this accept's callback is
                    // not lost. Only one accept is pending at a time.
                    NuevaConexion.Reset();
                    // El socket de escucha llega como AsyncState a la llamada de completación
                    Escucha.BeginAccept(AcceptCallback, Escucha);
                    NuevaConexion.WaitOne();
                }

                if (Escucha != null)
                    Escucha.Dispose();
                LanzaLog(NivelesLog.Info, "Servidor TCP cerrado");
            }
            catch (Exception e)
            {
                LanzaLog(NivelesLog.Error, $"ProcedimientoEscucha-->Excepción:'{e}'");
            }
        }

        /// <summary>
        /// Función de callback para el evento BeginAccept.
        /// Recibe una nueva conexión de cliente
        /// </summary>
        /// <param name="Ar">Resultado asíncrono cuyo AsyncState es el socket de escucha</param>
        public static void AcceptCallback(IAsyncResult Ar)
        {
            try
            {
                // Anota la llegada de la nueva conexión
                NuevaConexion.Set();

                // Crea la instancia del cliente con el socket recibido
                var C = new EnlaceCliente(((Socket) Ar.AsyncState).EndAccept(Ar));

                // Y hace los engarces de eventos necesarios
                C.Cerrado += Cliente_Cerrado;
                // The client is not added to ListaClientes here. Only Cliente_OnValidarConexion
                // adds it, once accepted.
                C.ValidarConexion += Cliente_OnValidarConexion;
                C.ListaEquiposCambiada += Cliente_ListaEquiposCambiada;
                C.MensajeRecibido += Cliente_MensajeRecibido;
                C.Start();
            }
            catch (Exception exc)
            {
                LanzaLog(NivelesLog.Error, exc.Message);
            }
        }

        // Atiende el evento periódico del keepalive
        private static void TimerKeepAlive_Tick(object sender, EventArgs e)
        {
            foreach (EnlaceCliente C in ListaClientes)
            {
                // Envía el mensaje keepalive a todos los clientes
                C.Envia(new MCS_KeepAlive());
            }
        }

        // Atiende el evento periódico del keepalive
        private static void TimerKeepAlive_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Mantiene el lock en la lista de clientes
                lock (ListaClientes_Lock)
                {
                    foreach (EnlaceCliente C in ListaClientes)
                    {
                        // Envía el mensaje keepalive a todos los clientes
                        C.Envia(new MCS_KeepAlive());
                    }
                }
            }
            catch (Exception exc)
            {
                LanzaLog(NivelesLog.Error, exc.Message);
            }

        }

        /// <summary>
        /// Controlador de evento Cerrado (la conexión se ha cerrado) de cada EnlanceCliente
        /// </summary>
        /// <param name="sender">El _EnlaceCliente en cuestión</param>
        /// <param name="e">No utilizado</param>
        private static void Cliente_Cerrado(object sender, EventArgs e)
        {
            lock (ListaClientes_Lock)
            {
                // Cerrado is also raised for clients that were never added (test, timeout,
                // rejection). Remove then finds nothing, but the change notification is still
                // raised.
                EnlaceCliente C = sender as EnlaceCliente;
                // Desengancho el evento
                C.Cerrado -= Cliente_Cerrado;
                // Y sale de la lista
                ListaClientes.Remove(C);

                InformaListaClientesCambiada();
            }
        }

        /// <summary>
        /// Establece los criterios de aceptación/rechazo de las nuevas conexiones
        /// </summary>
        /// <param name="Cliente">EnlaceCliente que intenta la conexión</param>
        /// <returns>MCS_AckConexion con el resultado de la validación</returns>
        private static MCS_AckConexion Cliente_OnValidarConexion(EnlaceCliente Cliente)
        {
            MCS_AckConexion Ack = new MCS_AckConexion();
            lock (ListaClientes_Lock)
            {
                // MaxClientes of zero or less, -1 by default, means no limit.
                if (MaxClientes > 0)
                {
                    // The count check and the Add below happen under the same lock, so two
                    // concurrent validations cannot both pass at the same count.
                    if (ListaClientes.Count == MaxClientes)
                    {
                        Ack.ConexionAceptada = false;
                        Ack.MotivoDenegacion = MCS_AckConexion.MotivosDenegacion.LimiteAlcanzado;

                        LanzaLog(NivelesLog.Warning, $"Intento de conexión que rebasa el máximo: Cliente {Cliente}");
                        return Ack;
                    }
                }

                // Antes de meterlo en la lista valido el mensaje de establecimiento
                if (string.IsNullOrEmpty(Cliente.Nombre) || string.IsNullOrEmpty(Cliente.Usuario))
                {
                    Ack.ConexionAceptada = false;
                    Ack.MotivoDenegacion = MCS_AckConexion.MotivosDenegacion.ClienteOUsuarioVacios;

                    LanzaLog(NivelesLog.Error, $"Intento de conexión de cliente sin nombre o usuario: Cliente {Cliente}");
                    return Ack;
                }
                else
                {
                    Ack.ConexionAceptada = true;
                    Ack.MotivoDenegacion = MCS_AckConexion.MotivosDenegacion.Ninguno;

                    ListaClientes.Add(Cliente);
                    InformaListaClientesCambiada();

                    LanzaLog(NivelesLog.Info, $"Cliente {Cliente} conectado");
                    return Ack;
                }
            }
        }

        private static void Cliente_ListaEquiposCambiada(object sender, EventArgs e)
        {
            ListaSuscritosCambiada?.Invoke(sender as EnlaceCliente);
        }

        private static void Cliente_MensajeRecibido(object sender, MsgCliSrv Msg)
        {
            MensajeEquipoClienteRecibido?.Invoke(sender as EnlaceCliente, Msg);
        }

        private static void InformaListaClientesCambiada()
        {
            NumClientesCambiado?.Invoke(null, EventArgs.Empty);
            // The name must match the ListaClientes property for bound views to refresh.
            NotifyPropertyChanged("ListaClientes");
        }

        private static void LanzaLog(NivelesLog Nivel, string Mensaje)
        {
            Logger.Log(Nivel, "ServidorTCP-->" + Mensaje);
        }

    }
}
