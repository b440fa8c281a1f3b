using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ZALREBEX.Definiciones;
using ZALREBEX.Log;
using ZALREBEX.NTP;

namespace ZALREBEX.Equipo.Drivers
{
    
    /// <summary>
    /// Clase para la gestión de la conexión con equipos mediante JsonRPC
    /// </summary>
    public class ClienteJsonRPC : IDriverEquipoIP
    {

        // Campos
        private readonly string Nombre;
        private readonly string DirIP;
        private readonly string NúmeroSerie;
        private HttpClient Cliente;
        private string ClaveSeguridad;
        private string UriDestino;
        private Task<HttpResponseMessage> TareaEnvíoPendiente;
        /// <summary>
        /// The default is 20000 ms, which is 20 s. It applies to each individual post, not to a
        /// whole send that re-authenticates and retries.
        /// </summary>
        private int mMilisegundosTimeout = 20000;
        private AutoResetEvent FinIntentoConexion = new AutoResetEvent(false);

        // Propiedades
        /// <summary>
        /// Determina si hay un envío en curso de orden o petición al driver
        /// </summary>
        public bool Enviando { get; private set; }

        /// <summary>
        /// Determina si hay un intento de conexión en curso
        /// </summary>
        public bool Conectando { get; private set; }

        /// <summary>
        /// Determina si se puede realizar la conexión
        /// Es una propiedad de uso interno del controlador
        /// </summary>
        public bool ConexionPosible { get; private set; }

        /// <summary>
        /// Determina si se está conectado al equipo
        /// </summary>
        public bool? Conectado { get; private set; } = false;

        /// <summary>
        /// Usuario del equipo conectado
        /// </summary>
        public string Usuario { get; set; }

        /// <summary>
        /// Contraseña del usuario
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Tiempo de espera máxima para realizar la conexión atendiendo a la
        /// entrega de la autentificación por el equipo
        /// </summary>
        public int MiliSegundosTimeout
        {
            get { return mMilisegundosTimeout; }
            set
            {
                // The timeout is fixed while connected or connecting. Change it only after
                // Desconecta or before the first Conecta.
                if (Conectado == true || Conectando)
                {
                    throw new Exception("No se puede cambiar la propiedad MilisegundosTimeout si el cliente está conectado o intentando conectar");
                }
                mMilisegundosTimeout = value;
                LanzaOnLog(NivelesLog.InfraLowDebug, $"MilisegundosTimeOut={value}");
            }
        }

        // Eventos
        /// <summary>
        /// Evento lanzado al producirse una nueva conexión con el equipo
        /// </summary>
        public event EventHandler OnConectado;

        /// <summary>
        /// Evento lanzado al desconectarse el equipo
        /// </summary>
        public event EventHandler OnDesconectado;

        /// <summary>
        /// Evento lanzado al fallar la conexión con el equipo
        /// </summary>
        public event EventHandler OnFalloConexión;

        /// <summary>
        /// Evento lanzado al recibir comunicación del controlador
        /// para que se cree un registro en el log
        /// Si no hay ninguna función gestora, esta función no se ejecutará 
        /// y por tanto no se realizará ninguna acción ni habrá ningún
        /// registro en el log
        /// </summary>
        public event OnLogEventHandler OnLog = (a, b, c) => { };

        /// <summary>
        /// Constructor no static. Se pueden crear, por tanto, instancias múltiples de la clase
        /// </summary>
        /// <param name="Nombre">Nombre del equipo remoto</param>
        /// <param name="DirIP">Dirección IP del equipo remoto (también vale el FQDN)</param>
        /// <param name="Usuario">Usuario con el que realizar la conexión</param>
        /// <param name="Password">Contraseña del usuario para la conexión</param>
        public ClienteJsonRPC(string Nombre, string DirIP, string Usuario, string Password)
        {
            Logger.Log(NivelesLog.InfraLowDebug, "Entro en ClienteJsonRPC ");
            this.Nombre = Nombre;
            this.NúmeroSerie = NúmeroSerie;
            this.Usuario = Usuario;
            this.Password = Password;
            this.DirIP = DirIP;
            CreaClienteHttp();
        }

        // Funciones Públicas

        /// <summary>
        /// Crea el objeto Cliente en caso de que no esté accesible
        /// </summary>
        private void CreaClienteHttp()
        {
            Logger.Log(NivelesLog.InfraLowDebug, $"Entro en CreaClienteHttp: Cliente={Cliente}");
            // This is a no-op while a client exists. Desconecta and the error path first set
            // Cliente to null so that this call builds a new one.
            if (Cliente == null)
            {
                Cliente = new HttpClient();
                // Ajustes básicos del cliente
                ConexionPosible = true;
                // DirIP takes precedence over Nombre, and either one may be an IP address or a
                // host name. Only plain http on the default port is built here. A host that is not
                // valid in a URI makes the Uri constructor throw.
                if (!string.IsNullOrEmpty(DirIP))
                {
                    Cliente.BaseAddress = new Uri($"http://{DirIP}");
                }
                else if (!string.IsNullOrEmpty(Nombre))
                {
                    Cliente.BaseAddress = new Uri($"http://{Nombre}");
                }
                else
                {
                    // With neither DirIP nor Nombre there is no BaseAddress. ConexionPosible stays
                    // false, and Conecta and ConectaAsync then return without doing anything.
                    ConexionPosible = false;
                }
                Logger.Log(NivelesLog.InfraLowDebug, $"ConexionPosible={ConexionPosible}");
                if (ConexionPosible) {
                    Cliente.DefaultRequestHeaders.Accept.Clear();
                    Cliente.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    Cliente.DefaultRequestHeaders.Expect.Clear();
                }
            }
        }


        /// <summary>
        /// Realiza la conexión con el equipo
        /// </summary>
        public void Conecta()
        {
            Logger.Log(NivelesLog.InfraLowDebug, $"Entro en Conecta. ConexionPosible={ConexionPosible} Conectando={Conectando} Conectado={Conectado}");
            // All three conditions must hold. A null Conectado also blocks the attempt, because
            // null == false is false.
            if (ConexionPosible && !Conectando && (Conectado == false))
            {
                Logger.Log(NivelesLog.InfraLowDebug, "Llamo a AutentificaSesión");
                if (AutentificaSesión())
                {
                    Conectando = false;
                    // OnConectado is raised only on the transition from disconnected to connected.
                    if (Conectado == false)
                    {
                        Conectado = true;
                        Logger.Log(NivelesLog.InfraLowDebug, "Salgo de Conecta() -> Conectado");
                        OnConectado?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    Conectando = false;
                    if (Conectado == true)
                    {
                        Conectado = false;
                        Logger.Log(NivelesLog.InfraLowDebug, "Salgo de Conecta() -> No conectado");
                        OnFalloConexión(this, EventArgs.Empty);
                    }
                }
            }
        }



        /// <summary>
        /// Realiza la conexión con el equipo
        /// </summary>
        public async Task ConectaAsync()
        {
            Logger.Log(NivelesLog.InfraLowDebug, $"Entro en ConectaAsync. ConexionPosible={ConexionPosible} Conectando={Conectando} Conectado={Conectado}");
            // This applies the same guard as Conecta. The session key is requested with an awaited
            // post instead of a blocking one.
            if (ConexionPosible && !Conectando && (Conectado == false))
            {
                Logger.Log(NivelesLog.InfraLowDebug, "Llamo a AutentificaSesiónAsync");
                if (await AutentificaSesiónAsync())
                {
                    Conectando = false;
                    if (Conectado == false)
                    {
                        Conectado = true;
                        Logger.Log(NivelesLog.InfraLowDebug, "Salgo de ConectaAsync() -> Conectado");
                        OnConectado?.Invoke(this, EventArgs.Empty);
                    }
                }
                else
                {
                    Conectando = false;
                    if (Conectado == true)
                    {
                        Conectado = false;
                        Logger.Log(NivelesLog.InfraLowDebug, "Salgo de ConectaAsync() -> No conectado");
                        OnFalloConexión(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Fuerza la desconexión con el equipo
        /// </summary>
        public void Desconecta()
        {
            // The client is disposed and rebuilt, so a later Conecta can post again.
            // ClaveSeguridad and UriDestino are not cleared here; the next successful
            // authentication overwrites them.
            Conectado = false;
            if (Cliente != null)
            {
                Cliente?.Dispose();
                Cliente = null;
                CreaClienteHttp();
            }
            // This is raised on every call, even when the client was already disconnected.
            OnDesconectado?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Obtiene del equipo remoto la clave de autentificación de la sesión
        /// </summary>
        /// <returns>true si se ha obtenido la clave de autentificación</returns>
        private bool AutentificaSesión()
        {
            Logger.Log(NivelesLog.InfraLowDebug, "Entro en AutentificaSesión()");
            // Until authentication succeeds, UriDestino points at the login endpoint. If
            // authentication fails, it keeps this value, so any later send posts to the login path
            // until a successful login replaces it.
            UriDestino = "/cgi-bin/luci/rpc/auth";
            Task<HttpResponseMessage> respuesta;
            HttpResponseMessage Rta = null;
            bool Recibido = false;
            ProcObtenerAutorización ObtenerAutorización = new ProcObtenerAutorización(Usuario, Password);
            LanzaOnLog(NivelesLog.LowDebug, "Obteniendo autentificación...");
            try
            {
                if (Cliente != null)
                {
                    // The timeout applies to this single post. A value changed through
                    // MiliSegundosTimeout is used from the next attempt onwards.
                    CancellationTokenSource Cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(MiliSegundosTimeout));
                    respuesta = Cliente.PostAsJsonAsync(UriDestino, ObtenerAutorización, Cts.Token);
                    // Result blocks the calling thread until the post completes or the token
                    // cancels it. The Async variant below does the same work without blocking.
                    Rta = respuesta.Result;
                    if (Rta.StatusCode == HttpStatusCode.OK)
                    {
                        Recibido = true;
                    }
                    else
                    {
                        LanzaOnLog(NivelesLog.Error, $"Respuesta HTTP inesperada: {Rta.StatusCode}");
                    }
                }
                else
                {
                    LanzaOnLog(NivelesLog.InfraLowDebug, "Cliente HTTP no instanciado!!");
                    Recibido = false;
                    CreaClienteHttp();
                }
            }
            catch (WebException x)
            {
                // ToString("X") prints the 32-bit two's complement of a negative HResult, so an
                // HResult of -1 appears as 0xFFFFFFFF.
                LanzaOnLog(NivelesLog.Warning, "Excepción Web:-->0x" + x.HResult.ToString("X"));
            }
            catch (HttpRequestException x)
            {
                LanzaOnLog(NivelesLog.Warning, "Excepción HTTP:-->0x" + x.HResult.ToString("X"));
            }
            catch (Exception x)
            {
                // Only this HResult is logged at Debug level as a timeout. Every other non-HTTP
                // exception is logged as a Warning.
                if (x.HResult == -2146233029)
                {
                    LanzaOnLog(NivelesLog.Debug, "TimeOut esperando respuesta HTTP");
                }
                else if (x.HResult == -2146232798)
                {
                    LanzaOnLog(NivelesLog.Warning, "No se puede acceder al objeto Cliente");
                    Cliente.CancelPendingRequests();
                    Cliente.Dispose();
                    Cliente = null;
                    CreaClienteHttp();
                }
                else
                {
                    LanzaOnLog(NivelesLog.Warning, "Excepción:-->" + x.Message);
                }
            }
            if (Recibido)
            {
                // A reply with status OK but no result field leaves ClaveSeguridad null, and that
                // case is handled as a failed login.
                ResultClaveSesion ClaveSesion = Rta.Content.ReadAsAsync<ResultClaveSesion>().Result;
                ClaveSeguridad = ClaveSesion.result;
                // A null key is a failed login. The client is marked disconnected and both the
                // disconnection and failure events are raised before returning false.
                if (ClaveSeguridad != null)
                {
                    // The session key travels in the query string. Every later procedure is posted
                    // to this address until the next authentication overwrites it.
                    UriDestino = $"/cgi-bin/luci/rpc/egi?auth={ClaveSeguridad}";
                    LanzaOnLog(NivelesLog.Debug, "Autentificación obtenida correctamente");
                    return true;
                }
                else
                {
                    Conectado = false;
                    LanzaOnLog(NivelesLog.Error, "El equipo no ha devuelto la clave de autentificación");
                    OnDesconectado?.Invoke(this, EventArgs.Empty);
                    OnFalloConexión?.Invoke(this, EventArgs.Empty);
                    return false;
                }
            }
            else
            {
                Conectado = false;
                LanzaOnLog(NivelesLog.Error, "No se puede obtener la autentifcación");
                OnDesconectado?.Invoke(this, EventArgs.Empty);
                OnFalloConexión?.Invoke(this, EventArgs.Empty);
                return false;
            }
        }
        private async Task<bool> AutentificaSesiónAsync()
        {
            Logger.Log(NivelesLog.InfraLowDebug, "Entro en AutentificaSesiónAsync()");
            UriDestino = "/cgi-bin/luci/rpc/auth";
            HttpResponseMessage Rta = null;
            bool Recibido = false;
            ProcObtenerAutorización ObtenerAutorización = new ProcObtenerAutorización(Usuario, Password);
            LanzaOnLog(NivelesLog.LowDebug, "Obteniendo autentificación...");
            try
            {
                if (Cliente != null)
                {
                    CancellationTokenSource Cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(MiliSegundosTimeout));
                    Rta = await Cliente.PostAsJsonAsync(UriDestino, ObtenerAutorización, Cts.Token);
                    if (Rta.StatusCode == HttpStatusCode.OK)
                    {
                        Recibido = true;
                    }
                    else
                    {
                        LanzaOnLog(NivelesLog.Error, $"Respuesta HTTP inesperada: {Rta.StatusCode}");
                    }
                }
                else
                {
                    LanzaOnLog(NivelesLog.InfraLowDebug, "Cliente HTTP no instanciado!!");
                    Recibido = false;
                    CreaClienteHttp();
                }
            }
            catch (WebException x)
            {
                LanzaOnLog(NivelesLog.Warning, "Excepción Web:-->0x" + x.HResult.ToString("X"));
            }
            catch (HttpRequestException x)
            {
                LanzaOnLog(NivelesLog.Warning, "Excepción HTTP:-->0x" + x.HResult.ToString("X"));
            }
            catch (Exception x)
            {
                if (x.HResult == -2146233029)
                {
                    LanzaOnLog(NivelesLog.Debug, "TimeOut esperando respuesta HTTP");
                }
                else if (x.HResult == -2146232798)
                {
                    LanzaOnLog(NivelesLog.Warning, "No se puede acceder al objeto Cliente");
                    Cliente.CancelPendingRequests();
                    Cliente.Dispose();
                    Cliente = null;
                    CreaClienteHttp();
                }
                else
                {
                    LanzaOnLog(NivelesLog.Warning, "Excepción:-->" + x.Message);
                }
            }
            if (Recibido)
            {
                ResultClaveSesion ClaveSesion = await Rta.Content.ReadAsAsync<ResultClaveSesion>();
                ClaveSeguridad = ClaveSesion.result;
                if (ClaveSeguridad != null)
                {
                    UriDestino = $"/cgi-bin/luci/rpc/egi?auth={ClaveSeguridad}";
                    LanzaOnLog(NivelesLog.Debug, "Autentificación obtenida correctamente");
                    return true;
                }
                else
                {
                    Conectado = false;
                    LanzaOnLog(NivelesLog.Error, "El equipo no ha devuelto la clave de autentificación");
                    OnDesconectado?.Invoke(this, EventArgs.Empty);
                    OnFalloConexión?.Invoke(this, EventArgs.Empty);
                    return false;
                }
            }
            else
            {
                Conectado = false;
                LanzaOnLog(NivelesLog.Error, "No se puede obtener la autentifcación");
                OnDesconectado?.Invoke(this, EventArgs.Empty);
                OnFalloConexión?.Invoke(this, EventArgs.Empty);
                return false;
            }
        }

        /// <summary>
        /// Envía una orden al equipo remoto y obtiene su respuesta
        /// Se usa internamente por las funciones de envío de datos
        /// al equipo remoto
        /// </summary>
        /// <param name="Proc">Procedimiento a enviar al equipo remoto</param>
        /// <returns></returns>
        private async Task<HttpResponseMessage> RespuestaAProcedimientoAsync(Procedimiento Proc)
        {
            // TareaEnvioProcedimientoAsync runs synchronously up to its first await, so when it
            // reads TareaEnvíoPendiente it still sees the previous send. The field is only
            // overwritten after the call returns. This chains every new send behind the one before
            // it, so only one post at a time reaches the device, in call order.
            TareaEnvíoPendiente = TareaEnvioProcedimientoAsync(Proc);
            return await TareaEnvíoPendiente;
        }

        private async Task<HttpResponseMessage> TareaEnvioProcedimientoAsync(Procedimiento Proc)
        {
            // Waits for the previous send before posting. On the first send the field is null and
            // the post goes out at once. The previous task catches its own exceptions and returns
            // null on failure, so a failed earlier send does not stop this one.
            if (TareaEnvíoPendiente != null)
                await TareaEnvíoPendiente;
            HttpResponseMessage Rta = null;
            bool Recibido = false;
            bool Terminado = false;
            LanzaOnLog(NivelesLog.InfraLowDebug, "Enviando orden " + Proc.method);
            try
            {
                while (!Terminado)
                {
                    CancellationTokenSource Cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(MiliSegundosTimeout));
                    Rta = await Cliente.PostAsJsonAsync(UriDestino, Proc, Cts.Token);
                    if (!Cts.IsCancellationRequested)
                    {
                        LanzaOnLog(NivelesLog.Debug, "Recibido HttpStatusCode=" + Rta.StatusCode.ToString());
                        switch (Rta.StatusCode)
                        {
                            case HttpStatusCode.OK:
                                Recibido = true;
                                Terminado = true;
                                break;
                            // A Forbidden status is treated as an expired session key. The same
                            // Proc is posted again after re-authenticating, keeping its id, and it
                            // goes to the new UriDestino that carries the fresh key.
                            case HttpStatusCode.Forbidden:
                                LanzaOnLog(NivelesLog.LowDebug, $"La sesión HTTP ha expirado. Se reintenta la conexión");
                                Recibido = false;
                                // Conectado must be set to false before calling ConectaAsync,
                                // because ConectaAsync does nothing unless Conectado is exactly
                                // false.
                                Conectado = false;
                                // If re-authentication fails, AutentificaSesiónAsync raises
                                // OnDesconectado and OnFalloConexión. The loop then ends with
                                // Recibido false, and both events are raised once more below.
                                await ConectaAsync();
                                if (Conectado == true)
                                {
                                    Terminado = false;
                                }
                                else
                                {
                                    Terminado = true;
                                }

                                break;
                            default:
                                Recibido = false;
                                Terminado = true;
                                LanzaOnLog(NivelesLog.Warning, $"Respuesta HTTP inesperada: {Rta.StatusCode}");
                                break;
                        }
                    }
                }
            }
            catch (WebException x)
            {
                LanzaOnLog(NivelesLog.Warning, "Excepción Web: 0x" + x.HResult.ToString("X") + " - " + x.Message);
            }
            catch (HttpRequestException x)
            {
                LanzaOnLog(NivelesLog.Warning, "Excepción HTTP 0x" + x.HResult.ToString("X") + " - " + x.Message);
            }
            catch (Exception x)
            {
                if (x.HResult == -2146233029)
                {
                    LanzaOnLog(NivelesLog.Debug, "TimeOut esperando respuesta HTTP");
                }
                else
                {
                    LanzaOnLog(NivelesLog.Warning, "Excepción 0x" + x.HResult.ToString("X") + " - " + x.Message);
                }
            }
            // A null return is the only failure signal to callers. Timeouts, exceptions, non-OK
            // statuses and failed re-authentication all end here, and each one marks the client
            // disconnected.
            if (Recibido)
            {
                return Rta;
            }
            else
            {
                Conectado = false;
                LanzaOnLog(NivelesLog.Info, "No se puede conectar con el equipo");
                OnDesconectado?.Invoke(this, EventArgs.Empty);
                OnFalloConexión?.Invoke(this, EventArgs.Empty);
                return null;
            }
        }


        /// <summary>
        /// Activa o desactiva la salida indicada como primer parámetro
        /// </summary>
        /// <param name="NombreSalida">Nombre de la salida a activar o desactivar</param>
        /// <param name="Activa">true para activar, false para desactivar</param>
        /// <returns>true si se ha podido cambiar la salida</returns>
        public async Task<bool> CambiaSalidaAsync(string NombreSalida, bool Activa)
        {
            if (Conectado == true)
            {
                LanzaOnLog(NivelesLog.LowDebug, $"Enviada orden cambio estado salida {NombreSalida} a {Activa}");
                // true is sent as "ON" and false as "OFF".
                return await RespuestaAProcedimientoAsync(new ProcCambiarSalida(NombreSalida, Activa ? "ON" : "OFF")) != null;
            }
            else
            {
                ErrorNoConectado();
                return false;
            }
        }

        /// <summary>
        /// Cambia el estado de la salida indicada
        /// </summary>
        /// <param name="NombreSalida">Nombre de la salida a cambiar</param>
        /// <param name="Estado">on, off, toggle</param>
        /// <param name="TiempoToggle">Tiempo en milisegundos que deberá durar el nuevo estado de la salida si se indicó 'toggle'</param>
        /// <returns></returns>
        public async Task<bool> CambiaSalidaAsync(string NombreSalida, string Estado, string TiempoToggle = "")
        {
            if (Conectado == true)
            {
                LanzaOnLog(NivelesLog.LowDebug, $"Enviada orden cambio salida {NombreSalida} a {Estado} ");
                return await RespuestaAProcedimientoAsync(new ProcCambiarSalida(NombreSalida, Estado, TiempoToggle)) != null;
            }
            else
            {
                ErrorNoConectado();
                return false;
            }
        }

        /// <summary>
        /// Obtiene si una entrada de Inputs está activada o desactivada
        /// </summary>
        /// <param name="NombreIO">Nombre de la entrada</param>
        /// <param name="EstadoAnterior">Estado anterior (esta función lo devuelve si no se puede obtener el nuevo estado)</param>
        /// <returns>Estado del IO. Devuelve el parámetro EstadoAnterior si no se puede determinar el estado actual</returns>
        public async Task<bool> LeeIOAsync(string NombreIO, bool EstadoAnterior)
        {
            if (Conectado == true)
            {
                LanzaOnLog(NivelesLog.LowDebug, $"Enviada orden lectura estado I/O {NombreIO} ");
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcLecturaIO(NombreIO));
                if (Rta != null)
                {
                    Respuesta Resultado = await Rta.Content.ReadAsAsync<Respuesta>();
                    // Only the exact text "ON" counts as active. Any other result, including
                    // lower-case "on", gives false.
                    return Resultado.result == "ON";
                }
                else
                {
                    // When the send fails, the caller's previous state is returned, so a failure
                    // cannot be told apart from an unchanged input.
                    return EstadoAnterior;
                }
            }
            else
            {
                ErrorNoConectado();
                return EstadoAnterior;
            }
        }

        /// <summary>
        /// Envía un evento remoto al equipo
        /// </summary>
        /// <param name="NumeroEvento">Número de evento virtual a mostrar</param>
        /// <returns></returns>
        public async Task<bool> EnviaEventoVirtualAsync(int NumeroEvento)
        {
            if (Conectado == true)
            {
                LanzaOnLog(NivelesLog.LowDebug, $"Enviado evento remoto {NumeroEvento}");
                return await RespuestaAProcedimientoAsync(new ProcEventoRemoto(NumeroEvento)) != null;
            }
            else
            {
                ErrorNoConectado();
                return false;
            }
        }

        /// <summary>
        /// Reinicia un servicio del equipo
        /// </summary>
        /// <param name="Servicio">Nommbre del servicio a reiniciar</param>
        /// <returns></returns>
        public async Task ReiniciaServicioAsync(string Servicio)
        {
            if (Conectado == true)
            {
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcRestart(Servicio));
                // The log entry is written whatever the outcome of the send, and the reply is not
                // checked.
                LanzaOnLog(NivelesLog.LowDebug, "Enviada orden reinicio servicio " + Servicio + " ");
            }
            else
            {
                ErrorNoConectado();
            }
        }

        /// <summary>
        /// Para un servicio del equipo
        /// </summary>
        /// <param name="Servicio">Nommbre del servicio a parar</param>
        /// <returns></returns>
        public async Task ParaServicioAsync(string Servicio)
        {
            if (Conectado == true)
            {
                await RespuestaAProcedimientoAsync(new ProcParar(Servicio));
                LanzaOnLog(NivelesLog.LowDebug, "Enviada orden parar servicio " + Servicio + " ");
            }
            else
            {
                ErrorNoConectado();
            }
        }

        /// <summary>
        /// Inicia un servicio del equipo
        /// </summary>
        /// <param name="Servicio">Nommbre del servicio a iniciar</param>
        /// <returns></returns>
        public async Task IniciaServicioAsync(string Servicio)
        {
            if (Conectado == true)
            {
                await RespuestaAProcedimientoAsync(new ProcIniciar(Servicio));
                LanzaOnLog(NivelesLog.LowDebug, "Enviada orden iniciar servicio " + Servicio + " ");
            }
            else
            {
                ErrorNoConectado();
            }
        }

        /// <summary>
        /// Reinicia el equipo
        /// </summary>
        /// <returns>true si ha sido posible enviarle la orden</returns>
        public async Task<bool> ReiniciaEquipoAsync()
        {
            if (Conectado == true)
            {
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcReboot());
                LanzaOnLog(NivelesLog.LowDebug, "Enviada orden reboot");
                // Success means only that the device answered with OK. The reply content is not
                // read.
                return Rta != null;
            }
            else
            {
                ErrorNoConectado();
                return false;
            }
        }

        /// <summary>
        /// Reproduce un mensaje en el equipo con la prioridad indicada
        /// </summary>
        /// <param name="NombreFichero">Nombre del fichero que se debe reproducir</param>
        /// <param name="Prioridad">Prioridad que debe tener la reproducción</param>
        /// <returns></returns>
        public async Task ReproduceMensajeAsync(string NombreFichero, int Prioridad)
        {
            if (Conectado == true)
            {
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcPlayMensaje(NombreFichero, Prioridad));
                LanzaOnLog(NivelesLog.LowDebug, "Enviada orden reproducción mensaje pregrabado: " + NombreFichero + " con prioridad " + Prioridad.ToString() + " ");
            }
            else
            {
                ErrorNoConectado();
            }
        }

        public async Task ReproduceSecuenciaAsync(SecuenciaAviso Secuencia)
        {
        }

        /// <summary>
        /// Inicia la reproducción de una emisora web
        /// </summary>
        /// <param name="Direccion">La dirección de la emisora</param>
        /// <returns></returns>
        public async Task ReproduceEmisoraAsync(string Direccion)
        {
            if (Conectado == true)
            {
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcPlayEmisora(Direccion));
                LanzaOnLog(NivelesLog.LowDebug, "Enviada orden reproducción emisora: " + Direccion);
            }
            else
            {
                ErrorNoConectado();
            }
        }

        /// <summary>
        /// Para la reproducción de audio
        /// </summary>
        /// <param name="Servicio">Servicio que se liberará de la reproducción de audio</param>
        /// <returns></returns>
        public async Task PararAudioAsync(string Servicio)
        {
            if (Conectado == true)
            {
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcParar(Servicio));
                LanzaOnLog(NivelesLog.LowDebug, "Enviada orden parar servicio " + Servicio + " ");
            }
            else
            {
                ErrorNoConectado();
            }
        }

        /// <summary>
        /// Cambia el volumen indicado
        /// </summary>
        /// <param name="ControlVolumen">Nombre de la salida a modificar (Main, Tones, etc.)</param>
        /// <param name="ValorVolumen">Valor en tanto por ciento del volumen de la salida</param>
        /// <param name="Salvar">true si se debe almacenar en el archivo de configuración el nuevo valor</param>
        /// <returns></returns>
        public async Task<bool> CambiaVolumenAsync(string ControlVolumen, int ValorVolumen, bool Salvar)
        {
            if (Conectado == true)
            {
                LanzaOnLog(NivelesLog.LowDebug, $"Enviada orden cambio volumen: {ControlVolumen}={ValorVolumen}% Salvar={Salvar}");
                return await RespuestaAProcedimientoAsync(new ProcCambioVolumen(ControlVolumen, ValorVolumen, Salvar)) != null;
            }
            else
            {
                ErrorNoConectado();
                return false;
            }
        }

        /// <summary>
        /// Obtiene los valores de todos los volúmenes de salida ("GENVOL=50;...", el result de la respuesta JSON)
        /// </summary>
        /// <returns></returns>
        public async Task<string> ConsultaVolumenesAsync()
        {
            if (Conectado == true)
            {
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcConsultaVolumenes());
                if (Rta != null)
                {
                    Respuesta ValoresComp = await Rta.Content.ReadAsAsync<Respuesta>();
                    return ValoresComp.result;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                ErrorNoConectado();
                return null;
            }
        }

        /// <summary>
        /// Obtiene los valores de todas las entradas digitales del equipo
        /// </summary>
        /// <returns></returns>
        public async Task<string> ConsultaIOsAsync()
        {
            if (Conectado == true)
            {
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcConsultaEntradas());
                if (Rta != null)
                {
                    Respuesta Resultado = await Rta.Content.ReadAsAsync<Respuesta>();
                    return Resultado.result;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                ErrorNoConectado();
                return null;
            }
        }

        /// <summary>
        /// Obtiene información del estado del equipo en JSON
        /// </summary>
        /// <returns></returns>
        public async Task<string> ConsultaEstadoAsync()
        {
            if (Conectado == true)
            {
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcConsultaEstado());
                if (Rta != null)
                {
                    Respuesta ResultadoEnString = await Rta.Content.ReadAsAsync<Respuesta>();
                    return ResultadoEnString.result;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                ErrorNoConectado();
                return null;
            }
        }

        /// <summary>
        /// Solicita al equipo que active el WebPlayer
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ActivaWebPlayerAsync()
        {
            if (Conectado == true)
            {
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcActivarWebPlayer());
                if (Rta != null)
                {
                    Respuesta ResultadoEnString = await Rta.Content.ReadAsAsync<Respuesta>();
                    // Both "started" and "already started" count as success. Any other text, or a
                    // missing result, gives false.
                    return (ResultadoEnString != null) && (ResultadoEnString.result != null) && ((ResultadoEnString.result == "webplayer started") || (ResultadoEnString.result == "webplayer already started")) ;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                ErrorNoConectado();
                return false;
            }
        }

        /// <summary>
        /// Recupera la dirección URL del manual de usuario del equipo
        /// </summary>
        /// <returns></returns>
        public async Task<string> UrlManualUsuarioAsync()
        {
            if (Conectado == true)
            {
                var Rta = await RespuestaAProcedimientoAsync(new ProcConsultarUrlManualUsuario());
                if (Rta != null)
                {
                    Respuesta UrlManual = await Rta.Content.ReadAsAsync<Respuesta>();
                    // On failure this method returns an empty string, not null.
                    // ConsultaVolumenesAsync, ConsultaIOsAsync and ConsultaEstadoAsync return null
                    // instead, so callers must check for the right value.
                    return (UrlManual != null) && (UrlManual.result != null) ? UrlManual.result : "";
                }
                else
                {
                    return "";
                }
            }
            else
            {
                ErrorNoConectado();
                return "";
            }
        }

        /// <summary>
        /// Busca zonas de paging en la red local
        /// </summary>
        /// <returns></returns>
        public async Task<string> ZonasEncontradasAsync()
        {
            if (Conectado == true)
            {
                var Rta = await RespuestaAProcedimientoAsync(new ProcConsultarZonasEncontradas());
                if (Rta != null)
                {
                    Respuesta Result = await Rta.Content.ReadAsAsync<Respuesta>();
                    if ((Result != null) && (Result.result != null))
                    {
                        return Result.result;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                ErrorNoConectado();
                return "";
            }
        }

        /// <summary>
        /// Busca zonas de paging en la red local con los valores instantáneos y permanentes de los relés
        /// </summary>
        /// <returns></returns>
        public async Task<string> BuscaZonasConsolaAsync()
        {
            if (Conectado == true)
            {
                var Rta = await RespuestaAProcedimientoAsync(new ProcBuscaZonasConsola());
                if (Rta != null)
                {
                    Respuesta Result = await Rta.Content.ReadAsAsync<Respuesta>();
                    if ((Result != null) && (Result.result != null))
                    {
                        return Result.result;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                ErrorNoConectado();
                return "";
            }
        }

        /// <summary>
        /// Recupera los valores de los zonas de paging encontradas
        /// </summary>
        /// <returns></returns>
        public async Task<string> LeeZonasConsolaAsync()
        {
            if (Conectado == true)
            {
                var Rta = await RespuestaAProcedimientoAsync(new ProcLeeZonasConsola());
                if (Rta != null)
                {
                    Respuesta Result = await Rta.Content.ReadAsAsync<Respuesta>();
                    if ((Result != null) && (Result.result != null))
                    {
                        return Result.result;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                ErrorNoConectado();
                return "";
            }
        }

        /// <summary>
        /// Envía el comando en el equipo para generar entradas en LOG aleatorias
        /// </summary>
        public async Task EnviaTestAsync()
        {
            if (Conectado == true)
            {
                await RespuestaAProcedimientoAsync(new ProcEnviarTest());
                LanzaOnLog(NivelesLog.LowDebug, "Enviada orden de test ");
            }
            else
            {
                ErrorNoConectado();
            }
        }

        /// <summary>
        /// Envía el comando en el equipo para el test de tensión-corriente la línea de altavoces
        /// </summary>
        public async Task TestLineaAltavoces163XAsync(int UmbralTemporal = -1)
        {
            if (Conectado == true)
            {
                // -1 is the marker for sending the test with no parameters. Any other value,
                // including other negatives, is sent as the single parameter.
                if (UmbralTemporal == -1)
                {
                    // This uses the same method name, "test", as EnviaTestAsync. The two differ
                    // only in the optional threshold parameter.
                    var Rta = await RespuestaAProcedimientoAsync(new ProcEnviarTestLinea136X());
                }
                else
                {
                    var Rta = await RespuestaAProcedimientoAsync(new ProcEnviarTestLinea136X(UmbralTemporal));
                }

                LanzaOnLog(NivelesLog.LowDebug, "Enviada orden de test ");
            }
            else
            {
                ErrorNoConectado();
            }
        }

        /// <summary>
        /// Obtiene la fecha y hora en UTC del dispositivo
        /// </summary>
        /// <returns></returns>
        public async Task<DateTime> GetDateUTCAsync()
        {
            if (Conectado == true)
            {
                // "-R -u" is passed as one string element, not as two separate parameters.
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcGetSetDate("-R -u"));
                if (Rta != null)
                {
                    Respuesta Resultado = await Rta.Content.ReadAsAsync<Respuesta>();
                    if ((Resultado != null) && (Resultado.result != null))
                    {
                        // A failed read is reported as DateTime.MinValue, not as an exception.
                        return RFC2822DateTime.ParseRfc2822Date(Resultado.result);
                    }
                    else
                    {
                        return DateTime.MinValue;
                    }
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
            else
            {
                ErrorNoConectado();
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Actualiza la hora y fecha del equipo de forma que quede lo más acorde posible a la
        /// hora y fecha pasada como parámetro
        /// </summary>
        /// <param name="HoraUTC">Hora y fecha UTC para establecer en el equipo remoto</param>
        /// <returns></returns>
        public async Task<bool> SetDateUTCAsync(DateTime HoraUTC)
        {
            if (Conectado == true)
            {
                // This send only reads the current device time in order to learn its zone offset.
                // The actual change is a second, separate send below, and it is ordered after this
                // one by the send chain.
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcGetSetDate("-R"));
                if (Rta != null)
                {
                    Respuesta Resultado = await Rta.Content.ReadAsAsync<Respuesta>();
                    if ((Resultado != null) && (Resultado.result != null))
                    {
                        // The device time is read without -u, so the offset of its RFC 2822 string
                        // is the device's local zone. Adding that offset to the requested UTC
                        // gives the local wall time that is sent with -s. For example, with an
                        // offset of two hours, a UTC time of 10:00:00 is sent as 12:0:0.
                        TimeSpan Desfase = RFC2822DateTime.OffsetFromRfc2822Date(Resultado.result);
                        DateTime Deseada = HoraUTC + Desfase;
                        // Fields are written without zero padding, so month 3 and minute 5 appear
                        // as 3 and 5, not 03 and 05. The value is wrapped in single quotes so that
                        // it travels as one argument, even though it contains a space.
                        string Hora = $"'{Deseada.Year}-{Deseada.Month}-{Deseada.Day} {Deseada.Hour}:{Deseada.Minute}:{Deseada.Second}'";
                        Rta = await RespuestaAProcedimientoAsync(new ProcGetSetDate("-s " + Hora));
                        if (Rta != null)
                        {
                            Resultado = await Rta.Content.ReadAsAsync<Respuesta>();
                            // Any non-null result counts as success. The content of the reply is
                            // not inspected.
                            return (Resultado != null) && (Resultado.result != null);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                ErrorNoConectado();
                return false;
            }
        }

        public async Task<string> CalibrarMedidaLinea136XAsync()
        {
            if (Conectado == true)
            {
                LanzaOnLog(NivelesLog.LowDebug, $"Enviada orden de calibración de medida de línea 136X");
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcCalibrarMedidaLinea136X());
                if (Rta != null)
                {
                    // An empty string covers both a failed send and a reply without a result.
                    Respuesta Resultado = await Rta.Content.ReadAsAsync<Respuesta>();
                    if ((Resultado != null) && (Resultado.result != null))
                    {
                        return Resultado.result;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                ErrorNoConectado();
                return "";
            }
        }


        public async Task<string> BorrarCalibracionMedidaLinea136XAsync()
        {
            if (Conectado == true)
            {
                LanzaOnLog(NivelesLog.LowDebug, $"Enviada orden de borrado datos calibración de medida de línea 136X");
                HttpResponseMessage Rta = await RespuestaAProcedimientoAsync(new ProcBorrarCalibracionMedidaLinea136X());
                if (Rta != null)
                {
                    // As with calibration, a failed send and a missing result both give an empty
                    // string.
                    Respuesta Resultado = await Rta.Content.ReadAsAsync<Respuesta>();
                    if ((Resultado != null) && (Resultado.result != null))
                    {
                        return Resultado.result;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            else
            {
                ErrorNoConectado();
                return "";
            }
        }

        // Funciones Privadas
        #region Funciones privadas
        /// <summary>
        /// Clase básica para el envío de datos
        /// </summary>
        private abstract class JsonIDSend
        {
            public static ushort StaticId;
            public ushort id;
            /// <summary>
            /// Every request and reply object carries jsonrpc = "2.0".
            /// </summary>
            public string jsonrpc = "2.0";

            // Constructor
            public JsonIDSend()
            {
                // StaticId is static and shared by every instance in the process, across all
                // clients and all request types. As a ushort it wraps from 65535 back to 0.
                // ResultClaveSesion also derives from this class, so each deserialised login reply
                // consumes an id as well.
                id = StaticId++;
            }
        }

        /// <summary>
        /// Clase básica para la recepción de datos
        /// </summary>
        private abstract class JsonIDReceive
        {
            public ushort id;
            public string jsonrpc = "2.0";
        }
        /// <summary>
        /// Clase básica para el envío de procedimientos en el client-server básico de los equipos
        /// </summary>
        private abstract class Procedimiento : JsonIDSend
        {
            public string method;
            /// <summary>
            /// The @ only escapes the C# keyword. The field's name is params, as the JSON-RPC
            /// request requires.
            /// </summary>
            public string[] @params;
        }

        /// <summary>
        /// Clase básica para la comunicación con equipos por comandos IPC al SO
        /// IPC = InterProcess Comunication
        /// </summary>
        private abstract class ProcComandoIPC : Procedimiento
        {
            public ProcComandoIPC(string Modulo, string Función, string[] Datos)
            {
                // The module, the function and every data item are joined with '-' into the first
                // element, and the second element is always empty. For example,
                // ProcPlayMensaje("aviso.mp3", 3) gives params[0] =
                // "scheduler-message_play-aviso.mp3-3". ProcCambioVolumen("Main", 50, false) gives
                // "mixer-volume-Main-50-", with a trailing dash from the empty save flag.
                @params = new string[] { $"{Modulo}-{Función}", "" };
                for (int i = 0; i < Datos.Length; i++)
                {
                    @params[0] += "-" + Datos[i];
                }
                // Every IPC command goes through the single "ipc_command" method. The command
                // itself is selected by the first parameter.
                method = "ipc_command";
            }
        }

        /// <summary>
        /// Clase para obtener la autentificación con el equipo remoto
        /// </summary>
        private class ProcObtenerAutorización : Procedimiento
        {
            public ProcObtenerAutorización(string Usuario, string Password)
            {
                // Login sends the user and password as the two parameters of the "login" method.
                @params = new string[] { Usuario, Password };
                method = "login";
            }
        }

        /// <summary>
        /// Clase para recibir la clave de autentificación del equipo remoto
        /// </summary>
        private class ResultClaveSesion : JsonIDSend
        {
            // Propiedades
            public string result;
        }

        /// <summary>
        /// Clase para forzar una salida en el equipo remoto
        /// </summary>
        private class ProcCambiarSalida : Procedimiento
        {
            // Constructor
            public ProcCambiarSalida(string NombreSalida, string Estado, string TiempoToggle = "")
            {
                // A null or empty TiempoToggle sends two parameters. Any other value is sent as a
                // third parameter after the state.
                if (string.IsNullOrEmpty(TiempoToggle))
                {
                    @params = new string[] { NombreSalida, Estado };
                }
                else
                {
                    @params = new string[] { NombreSalida, Estado, TiempoToggle };
                }
                method = "output";
            }
        }

        /// <summary>
        /// Clase para leer una entrada (I/O) en el equipo remoto
        /// </summary>
        private class ProcLecturaIO : Procedimiento
        {
            // Constructor
            public ProcLecturaIO(string NombreSalida)
            {
                @params = new string[] { NombreSalida };
                method = "input";
            }
        }

        /// <summary>
        /// Clase para reiniciar un servicio en el equipo remoto
        /// </summary>
        private class ProcRestart : Procedimiento
        {
            // Constructor
            public ProcRestart(string Servicio)
            {
                @params = new string[] { Servicio };
                method = "restart";
            }
        }

        /// <summary>
        /// Clase para parar un servicio en el equipo remoto
        /// </summary>
        private class ProcParar : Procedimiento
        {
            // Constructor
            public ProcParar(string Servicio)
            {
                @params = new string[] { Servicio };
                method = "stop";
            }
        }

        /// <summary>
        /// Clase para iniciar un servicio en el equipo remoto
        /// </summary>
        private class ProcIniciar : Procedimiento
        {
            // Constructor
            public ProcIniciar(string Servicio)
            {
                @params = new string[] { Servicio };
                method = "start";
            }
        }


        /// <summary>
        /// Clase procedimeinto para reiniciar el equipo
        /// </summary>
        private class ProcReboot : Procedimiento
        {
            public ProcReboot()
            {
                // Reboot always sends two empty parameters.
                @params = new string[] { "", "" };
                method = "reboot";
            }
        }

        /// <summary>
        /// Clase para forzar la reproducción de un mensaje
        /// </summary>
        private class ProcPlayMensaje : ProcComandoIPC
        {
            /// <summary>
            /// Constructor para forzar la reproducción de un mensaje pregrabado
            /// </summary>
            /// <param name="NombreFichero">Nombre del mensaje</param>
            /// <param name="Prioridad">Prioridad de la reproducción</param>
            public ProcPlayMensaje(string NombreFichero, int Prioridad) : base("scheduler", "message_play", new string[] { NombreFichero, Prioridad.ToString() })
            {

            }
        }

        private class ProcCambioVolumen : ProcComandoIPC
        {
            /// <summary>
            /// When Salvar is false, the empty third item still adds a separator, so the command
            /// ends with '-'.
            /// </summary>
            public ProcCambioVolumen(string ControlVolumen, int ValorVolumen, bool Salvar) : base("mixer", "volume", new string[] { ControlVolumen, ValorVolumen.ToString(), Salvar ? "save" : "" })
            {
            }
        }


        /// <summary>
        /// Clase para solicitar el estado del equipo remoto
        /// </summary>
        private class ProcConsultaEstado : Procedimiento
        {
            public ProcConsultaEstado()
            {
                method = "status";
            }
        }

        /// <summary>
        /// Clase para solicitar todos los volúmenes del equipo remoto
        /// </summary>
        private class ProcConsultaVolumenes : Procedimiento
        {
            public ProcConsultaVolumenes()
            {
                method = "get_all_volumes";
            }
        }

        /// <summary>
        /// Clase para solicitar un volumen del  equipo remoto
        /// </summary>
        private class ProcConsultaVolumen : Procedimiento
        {
            public ProcConsultaVolumen(NombresVolumen VolumenAConsultar)
            {
                method = "get_volume";
                // The enum member name is sent as the volume name.
                @params = new string[] { VolumenAConsultar.ToString() };
            }
        }

        /// <summary>
        /// Clase para solicitar todos los Input del equipo remoto
        /// </summary>
        private class ProcConsultaEntradas : Procedimiento
        {
            public ProcConsultaEntradas()
            {
                method = "get_all_inputs";
            }
        }

        /// <summary>
        /// Clase para solicitar al equipo que active el WebPlayer
        /// </summary>
        private class ProcActivarWebPlayer : Procedimiento
        {
            public ProcActivarWebPlayer()
            {
                method = "webplayer_start";
            }
        }

        /// <summary>
        /// Solicita la dirección URL del manual de usuario
        /// </summary>
        private class ProcConsultarUrlManualUsuario : Procedimiento
        {
            public ProcConsultarUrlManualUsuario()
            {
                method = "get_manual";
            }
        }

        /// <summary>
        /// Solicita las zonas de paging existentes en la red local
        /// </summary>
        private class ProcConsultarZonasEncontradas : Procedimiento
        {
            public ProcConsultarZonasEncontradas()
            {
                method = "find_remote_zones";
            }
        }

        private class ProcBuscaZonasConsola : Procedimiento
        {
            public ProcBuscaZonasConsola()
            {
                method = "get_paging_zones";
            }
        }

        private class ProcLeeZonasConsola : Procedimiento
        {
            public ProcLeeZonasConsola()
            {
                method = "read_paging_zones";
            }
        }


        /// <summary>
        /// Clase para enviar la orden de test al equipo remoto
        /// </summary>
        private class ProcEnviarTest : Procedimiento
        {
            public ProcEnviarTest()
            {
                method = "test";
            }
        }

        private class ProcEnviarTestLinea136X : Procedimiento
        {
            public ProcEnviarTestLinea136X()
            {
                method = "test";
            }
            public ProcEnviarTestLinea136X(int UmbralTemporal)
            {
                method = "test";
                @params = new string[] { UmbralTemporal.ToString() };
            }
        }

        /// <summary>
        /// Clase para forzar un cambio de fecha y hora al equipo remoto
        /// </summary>
        private class ProcGetSetDate : Procedimiento
        {
            public ProcGetSetDate(string Parametros)
            {
                method = "get_set_date";
                @params = new string[] { Parametros };
            }
        }


        /// <summary>
        /// Clase para forzar la calibración de medida linea 136X al equipo remoto
        /// </summary>
        private class ProcCalibrarMedidaLinea136X : Procedimiento
        {
            public ProcCalibrarMedidaLinea136X()
            {
                method = "calibrate";
            }

        }

        /// <summary>
        /// Clase para borrar la calibración de medida linea 136X al equipo remoto
        /// </summary>
        private class ProcBorrarCalibracionMedidaLinea136X : Procedimiento
        {
            public ProcBorrarCalibracionMedidaLinea136X()
            {
                method = "calibration_delete";
            }

        }

        /// <summary>
        /// Clase para enviar un evento virtual por RPC al equipo
        /// </summary>
        private class ProcEventoRemoto : Procedimiento
        {
            public ProcEventoRemoto(int NumeroEvento)
            {
                // The event number becomes a single output name, so 7 is sent as "EVENT_7". No
                // state element follows, unlike ProcCambiarSalida.
                @params = new string[] { $"EVENT_{NumeroEvento}" };
                method = "output";
            }
        }

        /// <summary>
        /// Clase para forzar la reproducción de la emisora
        /// </summary>
        private class ProcPlayEmisora : ProcComandoIPC
        {
            /// <summary>
            /// Constructor para forzar el inicio de reproducción
            /// </summary>
            /// <param name="DireccionEmisora">Dirección de la emisora a reproducir</param>
            public ProcPlayEmisora(string DireccionEmisora) : base("icecast", "play_uri", new string[] { DireccionEmisora })
            {
            }
        }

        /// <summary>
        /// Clase para leer la respuesta a un procedimiento de una sola línea del equipo remoto
        /// </summary>
        private class Respuesta : JsonIDReceive
        {
            /// <summary>
            /// The reply id is stored, but nothing shown compares it with the id that was sent.
            /// </summary>
            public string result;
        }

        /// <summary>
        /// Clase para leer la respuesta de un solo parámetro del equipo remoto
        /// </summary>
        private class RespuestaConParametros : JsonIDReceive
        {
            /// <summary>
            /// Datos que recibirá para las posteriores búsquedas
            /// </summary>
            public string result;

            private string[] Pars;

            /// <summary>
            /// Separador de pares de parámetros en la cadena recibida
            /// </summary>
            public char SeparadorParametros { get; set; } = ';';

            /// <summary>
            /// Separador de pares parámetros=valor en la cadena recibida.
            /// Este debe ser por lógica diferente que el separador de parámetros
            /// </summary>
            public char SeparadorValores { get; set; } = '=';

            /// <summary>
            /// Propiedad con el resultado en formato diccionario (key, value)
            /// </summary>
            public Dictionary<string, string> Parámetros { get; private set; } = new Dictionary<string, string>();

            /// <summary>
            /// Esta función ha de ser llamada tras recibir la respuesta y antes de acceder
            /// a cualquiera de sus datos
            /// </summary>
            public void InterpretaRespuesta()
            {
                // A null result leaves Parámetros empty instead of throwing.
                if (result != null)
                {
                    Pars = result.Split(SeparadorParametros);
                    foreach (string Parámetro in Pars)
                    {
                        string[] ValoresSeparados = Parámetro.Split(SeparadorValores);
                        if (ValoresSeparados.Length == 2)
                        {
                            // Dictionary.Add throws on a repeated key, so call InterpretaRespuesta
                            // only once per reply, on a result that has no duplicate names. For
                            // example, "GENVOL=50;X=;A;a=b=c;" gives GENVOL -> "50" and X -> "".
                            // The entries "A", "a=b=c" and the trailing empty piece do not split
                            // into exactly two parts and are skipped.
                            Parámetros.Add(ValoresSeparados[0], ValoresSeparados[1]);
                        }
                    }
                }
            }
        }

        private void ErrorNoConectado([CallerMemberName] string Caller = "")
        {
            // This always logs the same fixed warning text, whichever command was attempted.
            OnLog?.Invoke(this, NivelesLog.Warning, "Intentando enviar orden con cliente desconectado");
        }

        /// <summary>
        /// Función helper para el posteo de mensajes en el Log
        /// </summary>
        /// <param name="Nivel">Nivel del mensaje a registrar</param>
        /// <param name="Mensaje">Mensaje a registrar</param>
        /// <param name="Caller">Función desde la que se realiza la llamada, suministrada
        /// de forma automática por el lenguaje</param>
        private void LanzaOnLog(NivelesLog Nivel, string Mensaje, [CallerMemberName] string Caller = "")
        {
            // Each message is prefixed with the calling member's name. A call from
            // AutentificaSesión logs "AutentificaSesión->Obteniendo autentificación...". OnLog
            // starts with an empty handler, and the null check covers the case where every handler
            // has been removed.
            OnLog?.Invoke(this, Nivel, Caller + "->" + Mensaje);
        }

        #endregion

    }
}
