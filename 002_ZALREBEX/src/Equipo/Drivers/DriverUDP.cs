using ZALREBEX.Definiciones;
using ZALREBEX.Log;
using ZALREBEX.NTP;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZALREBEX.Equipo.Drivers
{
	/// <summary>
	/// Implementa el protocolo de comunicación con los equipos vía UDP, cliente.
	/// </summary>
	public class DriverUDP : IDriverEquipoIP {
		private const string ServicioGeneral = "general";
		private const string ServicioMixer = "mixer";
		private const string ServicioScheduler = "scheduler";
		private const string ServicioIcecast = "icecast";
		public const int PuertoAPI = 12010;

		private ConexionUDPAsync Conexion;
		private UdpClient listenerDevices;

		/// <summary>
		/// Nombre que lo identifica
		/// </summary>
		public string Nombre { get; set; }
		/// <summary>
		/// Dirección IP del equipo a conectar
		/// </summary>
		public string DirIP { get; set; }

		/// <summary>
		/// Indica si el cliente está conectado
		/// </summary>
		public bool? Conectado {
			get { return mConectado; }
			// Events fire only when the value changes. Both false and null raise OnFalloConexión
			// and then OnDesconectado. Because the initial value is false, a first report of false
			// raises nothing.
			private set {
				if (mConectado != value) {
					mConectado = value;
					if (value == true) OnConectado?.Invoke(this, EventArgs.Empty);
					else { OnFalloConexión?.Invoke(this, EventArgs.Empty); OnDesconectado?.Invoke(this, EventArgs.Empty); }
				}
			}
		}
		private bool? mConectado = false;
		/// <summary>
		/// Indica si se está enviando una comando al emisor
		/// </summary>
		public bool Enviando { get; private set; }
		/// <summary>
		/// Indica si se esta intentado conectar / reconectar
		/// </summary>
		public bool Conectando { get; private set; }
		/// <summary>
		/// Indica si los datos son correctos y es posible intentar la conexión
		/// </summary>
		public bool ConexionPosible { get; private set; }
		/// <summary>
		/// Evento llamado cuando TRUE/OFF.
		/// </summary>
		public event EventHandler OnConectado;
		/// <summary>
		/// Evento llamado cuando FALSE/OFF.
		/// </summary>
		public event EventHandler OnDesconectado;
		/// <summary>
		/// Evento llamado cuando FALSE/ERROR.
		/// </summary>
		public event EventHandler OnFalloConexión;
		/// <summary>
		/// Envento que traspasa los logs al exterior
		/// </summary>
		public event OnLogEventHandler OnLog;
		/// <summary>
		/// Contraseña que se envía para el login en el emisor
		/// </summary>
		public string Password { get; set; } = "";
		/// <summary>
		/// Timeout (ms) que se supone que usará el cliente desde que se envía un mensaje hasta que la respuesta tiene que estar aquí. Si se supera se cierra la conexión.
		/// </summary>
		public int MiliSegundosTimeout {
			get { return mMiliSegundosTimeout; }
			set { mMiliSegundosTimeout = value; if (Conexion != null) Conexion.MilisegundosTimeout = value; }
		}
		private int mMiliSegundosTimeout = 1500;
		/// <summary>
		/// Máximo de mensajes que espera que no reciban respuesta hasta que cierra el socket y la conexión.
		/// </summary>
		public int MaxMensajesNoRespondidos { get; set; } = 3;

		string RtaConsultaVolumenesAnterior = "";
		string RtaConsulaIOsAnterior = "";

		// ********************************************
		// ******			Conexion				******		
		// ********************************************

		/// <summary>
		/// Crea una instancia del controlador de equipo por UDP
		/// </summary>
		/// <param name="Nombre">Nombre del equipo a conectar</param>
		/// <param name="DirIP">Dirección IP del equipo a conectar</param>
		public DriverUDP(string Nombre, string DirIP) {
			this.Nombre = Nombre;
			this.DirIP = DirIP;
			string conexion ="";

			ConexionPosible = true;
			// DirIP takes precedence over Nombre. If both are empty, Conexion stays null and every
			// connect call does nothing.
			if (!string.IsNullOrEmpty(this.DirIP)) conexion = DirIP;
			else if (!string.IsNullOrEmpty(this.Nombre)) conexion = Nombre;
			else ConexionPosible = false;

			if (ConexionPosible) {
				Conexion = new ConexionUDPAsync(conexion, PuertoAPI);
				// Timeout and retry limits are copied here. A later MiliSegundosTimeout also reaches
				// the connection; MaxMensajesNoRespondidos does not.
				Conexion.MilisegundosTimeout = MiliSegundosTimeout;
				Conexion.MaxMensajesNoRespondidos = MaxMensajesNoRespondidos;
				Conexion.OnConectado += Conexion_CambioConectado;
				Conexion.OnFalloConexión += Conexion_CambioConectado;
				Conexion.OnDesconectado += Conexion_CambioConectado;
			}
		}

		private void Conexion_CambioConectado(object sender, EventArgs e) {
			Conectado = Conexion.Conectado;
		}

		/// <summary>
		/// Conecta de forma asyncrona a la central.
		/// Una vez conectado entra en escucha de mensajes y llama a ProcesoConectado()
		/// </summary>
		/// <returns></returns>
		public async Task ConectaAsync() {
			if (ConexionPosible) {
				try {
					await Conexion.ConectaAsync();
					await ConsultaEstadoAsync();	// obligatorio tras conectar pues al hacerlo no pasa por login, que etsaba en el cierre de sesion del server y del cliente.
				} catch (Exception ex) { Logger.Log(NivelesLog.Error, "Excepción conectando driver UDP: " + ex.Message); }
			}
		}

		/// <summary>
		/// Conecta de forma síncrona a la central. 
		/// Una vez conectado entra en escucha de mensajes y llama a ProcesoConectado()
		/// </summary>
		public void Conecta() {
			if (ConexionPosible) {
				try {
					Conexion.Conecta();
					// Wait() blocks the calling thread. A failure arrives wrapped in an
					// AggregateException, so the logged message is that wrapper's.
					ConsultaEstadoAsync().Wait();
				} catch (Exception ex) { Logger.Log(NivelesLog.Error, "Excepción conectando driver UDP: " + ex.Message); }
			}
		}

		/// <summary>
		/// Desconecta la conexión con la central de matriz.
		/// </summary>
		public async Task CierraAsync() {
			// The close runs on a thread-pool thread so the caller is not blocked.
			await Task.Run(() => Cierra());
		}

		/// <summary>
		/// Desconecta la conexión con la central de matriz.
		/// </summary>
		public void Cierra() {
			Conexion.Cierra();
		}

		/// <summary>
		/// Desconecta la conexión con la central de matriz.
		/// </summary>
		public void Desconecta() {
			Cierra();
		}

		/// <summary>
		/// Monta un mensaje con el formato requerido por el API
		/// </summary>
		private string Mensaje(string ServicioDestino, string Comando, params string[] Parametros) {
			// Parameters are joined with ';' even when empty.
			// Mensaje("mixer","volume","M","50","") gives "mixer;volume;M;50;".
			if (Parametros == null || Parametros.Length == 0) return ServicioDestino + ";" + Comando;
			else return ServicioDestino + ";" + Comando + ";" + string.Join(";", Parametros);
		}

		/// <summary>
		/// Obtiene todos los estados disponibles del equipo
		/// </summary>
		public async Task<string> ConsultaEstadoAsync() {
			string mensaje = Mensaje(ServicioGeneral, "status");
			return await Conexion.RespuestaAsync(mensaje);
		}

		/// <summary>
		/// Inicia / reinicia la reproducción WEBPLAYER para categoría general
		/// </summary>
		public async Task<bool> ActivaWebPlayerAsync() {
			string mensaje = Mensaje(ServicioGeneral, "webplayer_start");
			string rta = await Conexion.RespuestaAsync(mensaje);
			return rta == "webplayer started" || rta == "webplayer already started";
		}

		/// <summary>
		/// Reproduce o para un audio de salida
		/// </summary>
		/// <param name="NombreSalida">Salida deseada</param>
		/// <param name="Activa">Reproducir o parar</param>
		/// <returns></returns>
		public async Task<bool> CambiaSalidaAsync(string NombreSalida, bool Activa) {
			string activo = Activa ? "ON" : "OFF";
			// The name "ZONE" is routed to the mixer service as zone_on rather than to general
			// output.
			if (NombreSalida == "ZONE") {
				// Success means any non-empty reply; its content is not checked.
				return !string.IsNullOrEmpty(await Conexion.RespuestaAsync(Mensaje(ServicioMixer, "zone_on", activo)));
			} else {
				return !string.IsNullOrEmpty(await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "output", NombreSalida, activo)));
			}
		}

		/// <summary>
		/// Reproduce o para un audio de salida con toggle
		/// </summary>
		/// <param name="NombreSalida">Salida deseada</param>
		/// <param name="Estado">Estado TOGGLE / ON / OFF</param>
		/// <param name="TiempoToggle">Tiempo que se activará en aviso TOGGLE</param>
		/// <returns></returns>
		public async Task<bool> CambiaSalidaAsync(string NombreSalida, string Estado, string TiempoToggle) {
			string Respuesta;
			if (string.IsNullOrEmpty(TiempoToggle)) Respuesta = await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "output", NombreSalida, Estado));
			else Respuesta = await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "output", NombreSalida, Estado, TiempoToggle));
			return !string.IsNullOrEmpty(Respuesta);
		}

		/// <summary>
		/// Modifica el volumen de un mixer
		/// </summary>
		/// <param name="ControlVolumen">Mixer a modificar</param>
		/// <param name="ValorVolumen">Volumen entre 0 y 100</param>
		/// <param name="Salvar">Indica si almacenar en el emisor el cambio o asumir que la aplicación se encargará de ello</param>
		/// <returns>Correcto/Incorrecto</returns>
		public async Task<bool> CambiaVolumenAsync(string ControlVolumen, int ValorVolumen, bool Salvar) {
			// When not saving, the message ends with an empty field, as in "mixer;volume;M;50;".
			string salvar = (Salvar) ? "save" : "";
			return !string.IsNullOrEmpty(await Conexion.RespuestaAsync(Mensaje(ServicioMixer, "volume", ControlVolumen, ValorVolumen.ToString(), salvar)));
		}

		/// <summary>
		/// Obtiene el estado de las IOs de HR10 o HR20 para conocer las entradas de avisería y el relé
		/// </summary>
		/// <returns>Null o string de estados</returns>
		public async Task<string> ConsultaIOsAsync() {
			string rta = await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "get_all_inputs"));
			// Returns "NOCAMBIOS" when the reply equals the previous one. Because the stored value
			// starts as "", an empty first reply also yields "NOCAMBIOS".
			if (RtaConsulaIOsAnterior != rta) {
				RtaConsulaIOsAnterior = rta;
				return rta;
			} else return "NOCAMBIOS";
		}

		/// <summary>
		/// Obtiene todos los estados de los controles de volumen del emisor
		/// </summary>
		/// <returns>Null o string de controles volumen</returns>
		public async Task<string> ConsultaVolumenesAsync() {
			string rta = await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "get_all_volumes"));
			// An empty reply that differs from the previous one is returned as null, and the empty
			// value is stored for the next comparison.
			if (RtaConsultaVolumenesAnterior != rta) {
				RtaConsultaVolumenesAnterior = rta;
				return string.IsNullOrEmpty(rta) ? null : rta;
			} else return "NOCAMBIOS";
		}

		/// <summary>
		/// Lee el estado de una entrada.
		/// </summary>
		/// <param name="NombreIO">Nombre de la entrada a leer, ej. "INPUT_1"</param>
		/// <param name="EstadoAnterior">Estado anterior que devolverá si falla la lectura</param>
		/// <returns>Estado actual de la entrrada</returns>
		public async Task<bool> LeeIOAsync(string NombreIO, bool EstadoAnterior) {
			string rta = await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "input", NombreIO));
			// A failed read keeps EstadoAnterior. Any non-empty reply other than "ON" counts as
			// off.
			return string.IsNullOrEmpty(rta) ? EstadoAnterior : rta == "ON";
		}

		/// <summary>
		/// Envía la orden para reiniciar el equipo en modo RASPBIAN
		/// </summary>
		/// <returns>CIERTO la acción se ha solicitado correctamente</returns>
		public async Task<bool> ReiniciaEquipoAsync() {
			// The two empty parameters make the message "general;reboot;;". Only the exact reply
			// "restarting..." counts as success.
			string rta = await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "reboot","",""));
			if (string.IsNullOrEmpty(rta) || rta != "restarting...") return false;
			return true;
		}

		/// <summary>
		/// Envía la orden para reiniciar el servicio indicado
		/// </summary>
		public async Task ReiniciaServicioAsync(string Servicio) {
			await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "restart", Servicio));
		}

		/// <summary>
		/// Envía la orden para Parar el servicio indicado
		/// </summary>
		public async Task ParaServicioAsync(string Servicio) {
			await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "stop", Servicio));
		}

		/// <summary>
		/// Envía la orden de iniciar el servicio indicado
		/// </summary>
		public async Task IniciaServicioAsync(string Servicio) {
			await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "start", Servicio));
		}

		// ********************************************
		// ****** Servicio SCHEDULER de reproducción ******		
		// ********************************************

		/// <summary>
		/// Reproduce un fichero de audio con la prioridad indicada
		/// </summary>
		/// <param name="NombreFichero">Fichero en la carpeta ANUNCIOS del emisor</param>
		/// <param name="Prioridad">Valor de prioridad</param>
		public async Task ReproduceMensajeAsync(string NombreFichero, int Prioridad) {
			await Conexion.RespuestaAsync(Mensaje(ServicioScheduler, "message_play", NombreFichero, Prioridad.ToString()));
		}

		/// <summary>
		/// Reproduce una secuencia con din e dons
		/// </summary>
		/// <param name="Secuencia">Datos de la Secuencia</param>
		public async Task ReproduceSecuenciaAsync(SecuenciaAviso Secuencia) {
			// A wait of zero is sent as an empty field rather than "0".
			await Conexion.RespuestaAsync(Mensaje(ServicioScheduler, "message_seq", Secuencia.DinDonInicial, Secuencia.Mensaje1, 
				Secuencia.Espera1 == 0 ? "" : Secuencia.Espera1.ToString(), Secuencia.Mensaje2, Secuencia.Espera2 == 0 ? "" : Secuencia.Espera2.ToString(),
				Secuencia.Mensaje3, Secuencia.Espera3 == 0 ? "" : Secuencia.Espera3.ToString(), 
				Secuencia.Mensaje4, Secuencia.DinDonFinal, Secuencia.Prioridad.ToString()));
		}

		// ********************************************
		// ****** Servicio ICECAST de reproducción *****		
		// ********************************************

		/// <summary>
		/// Reproduce una emisora externa via URL.
		/// </summary>
		/// <param name="Direccion">URL de la emisora</param>
		public async Task ReproduceEmisoraAsync(string Direccion) {
			// Joining "play_uri;" with the URL produces the same wire format as passing the URL as
			// a parameter: "icecast;play_uri;<url>".
			await Conexion.RespuestaAsync(Mensaje(ServicioIcecast, "play_uri;" + Direccion));
		}

		// ********************************************
		// ******	Reproductores varios			*****		
		// ********************************************

		/// <summary>
		/// Para la reproducción en el servicio indicado
		/// </summary>
		public async Task PararAudioAsync(string Servicio) {
			await Conexion.RespuestaAsync(Mensaje(Servicio, "stop"));
		}

		/// <summary>
		/// OBtiene la URL de la Wiki con el manual del usuario
		/// </summary>
		/// <returns></returns>
		public async Task<string> UrlManualUsuarioAsync() {
			return await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "get_manual"));
		}

		/// <summary>
		/// Escanea la red buscando otros emisores 
		/// </summary>
		/// <returns>Zonas encontradas</returns>
		public async Task<string> ZonasEncontradasAsync() {
			List<string> ZonasEncontradas = await FindAndReturnDevicesAsync();
			string rta = "";
			// Each address is followed by "\n". An empty string means no unit answered.
			foreach (string ip in ZonasEncontradas) {
				rta += ip + "\n";
			}
			return rta;
		}

		/// <summary>
		/// Obtiene la lista de zonas del receptor de consola directamente.
		/// </summary>
		/// <returns>Zonas que devuelve el receptor de consola</returns>
		public async Task<string> BuscaZonasConsolaAsync() {
			return await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "get_paging_zones"));
		}

		/// <summary>
		/// Obtiene la lista de zonas que el emisor tiene guardada del receptor consola
		/// </summary>
		/// <returns>Zonas guardadas en el receptor consola</returns>
		public async Task<string> LeeZonasConsolaAsync() {
			return await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "read_paging_zones"));
		}

		/// <summary>
		/// Reliza un test del sistema. Fuentes de audio
		/// </summary>
		/// <returns></returns>
		public async Task EnviaTestAsync() {
			await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "test"));
			// The method returns only after a fixed 5 s, whatever the reply and however soon it
			// arrives.
			await Task.Delay(5000);
		}

		/// <summary>
		/// Reliza un test del sistema. Impedancia de línea
		/// </summary>
		/// <returns></returns>
		public async Task TestLineaAltavoces163XAsync(int UmbralTemporal=-1) {
			// -1 means no threshold, and the plain "test" command is sent.
			if (UmbralTemporal==-1)
				await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "test"));
			else
				await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "test", UmbralTemporal.ToString()));
			await Task.Delay(5000);
		}

		/// <summary>
		/// Obtiene la hora del equipo
		/// </summary>
		/// <returns></returns>
		public async Task<DateTime> GetDateUTCAsync() {
			// "-R -u" asks the unit for its date in RFC 2822 format expressed in UTC.
			return RFC2822DateTime.ParseRfc2822Date(await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "get_set_date", "-R -u")));
		}

		/// <summary>
		/// Modifica la hora del equipo
		/// </summary>
		/// <param name="HoraUTC"></param>
		/// <returns></returns>
		public async Task<bool> SetDateUTCAsync(DateTime HoraUTC) {
			// The unit's clock is set in its own local time. Its current UTC offset is read from
			// the RFC 2822 reply of "-R" and added to the requested UTC time.
			TimeSpan DifHoraUTCLocal = RFC2822DateTime.OffsetFromRfc2822Date(await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "get_set_date", "-R")));
			DateTime HoraLocal = HoraUTC + DifHoraUTCLocal;
			// Fields are not zero-padded, so 9:05:00 is sent as 9:5:0, wrapped in single quotes as
			// one argument.
			string DateTimeString = string.Format("'{0}-{1}-{2} {3}:{4}:{5}'", HoraLocal.Year, HoraLocal.Month, HoraLocal.Day, HoraLocal.Hour, HoraLocal.Minute, HoraLocal.Second);
			return !string.IsNullOrEmpty(await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "get_set_date", "-s " + DateTimeString)));
		}

		/// <summary>
		/// Calibra la medida de impedancia de línea en la 136X
		/// </summary>
		/// <returns></returns>
		public async Task<string> CalibrarMedidaLinea136XAsync() {
			string Res = await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "calibrate"));
			// The calibration reply is returned only after a fixed 5 s wait.
			await Task.Delay(5000);
			return Res;
		}

		/// <summary>
		/// Borrar la calibración del test de línea en la 136X
		/// </summary>
		/// <returns></returns>
		public async Task<string> BorrarCalibracionMedidaLinea136XAsync() {
			string Res = await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "calibration_delete"));
			// The reply is returned only after a fixed 2 s wait.
			await Task.Delay(2000);
			return Res;
		}

		/// <summary>
		/// Envia un evento virtual al equipo
		/// </summary>
		/// <param name="NumeroEvento">Evento 1 a 8</param>
		/// <returns>Correcto / Incorrecto</returns>
		public async Task<bool> EnviaEventoVirtualAsync(int NumeroEvento) {
			// Numbers outside 1..8 return false without sending anything. 3 sends
			// "general;output;EVENT_3".
			if (NumeroEvento < 1 || NumeroEvento > 8) return false;
			return !string.IsNullOrEmpty(await Conexion.RespuestaAsync(Mensaje(ServicioGeneral, "output", string.Format("EVENT_{0}",NumeroEvento))));
		}





		/// <summary>
		/// Envía una petición en broadcast para buscar otras Zonas que reciban mensajes UDP en el puerto 12010, que es el receptor
		/// </summary>
		/// <returns></returns>
		public async Task<List<string>> FindAndReturnDevicesAsync() {
			List<string> foundDevices = new List<string>();

			//listener loop to collect 'answers' from devices listening to the search 
			ListenForDevicesAsync(55017, foundDevices);   // puerto de envío. Las zonas responderán a él.

			//send message to discover devices using UDP - manual
			EnviaPorTodasInterfaces("ipc_remote:find_server", 54017);    // puerto recepción de eventos. Las zonas recibirán en él.
			await Task.Delay(2000);

			// Closing the socket ends the pending ReceiveAsync with an exception, which the
			// listener catches. Only replies received within the 2000 ms window are returned, and
			// they are not de-duplicated.
			if (listenerDevices != null) listenerDevices.Close();

			return foundDevices;
		}

		/// <summary>
		/// Escucha en puerto 55017 para localizar dispositivos remotos con la App ZALREBEX
		/// </summary>
		public async Task ListenForDevicesAsync(int listenPort, List<string> foundDevices) {
			// This socket is stored in a field so that FindAndReturnDevicesAsync can close it to
			// stop the loop. Two overlapping searches would share this field.
			listenerDevices = new UdpClient(listenPort);
			try {
				while (true) {
                    var result = await listenerDevices.ReceiveAsync();
					// A reply of the form "ipc_remote:ServerData;<ip>;<port>" is reduced to
					// "<ip>". A reply without the prefix is kept up to its first ';'.
					string IPremota = Encoding.ASCII.GetString(result.Buffer).Replace("ipc_remote:ServerData;","");

                    // quitamos lo que pueda venir del puerto para   dejar solo la IP
                    var pos = IPremota.IndexOf(";"); // busca final de la IP
					if (pos >= 0) {
						IPremota = IPremota.Substring(0, pos);
					}
					foundDevices.Add(IPremota);
				}
			} catch (SocketException e) {
				Console.WriteLine(e);
			} catch (Exception ex) {
				Console.WriteLine(ex.ToString());
			}
		}


		/// <summary>
		/// Envía Mensaje por todos los adaptadores de red con comunicación.
		/// </summary>
		private void EnviaPorTodasInterfaces(string Mensaje, int Puerto) {
			// Recorre todos los adaptadores
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces()) {
				// Adapters that are down, lack multicast support or have no IPv4 properties are
				// skipped, and so is the loopback adapter further down.
				if (ni.OperationalStatus == OperationalStatus.Up && ni.SupportsMulticast && ni.GetIPProperties().GetIPv4Properties() != null) {
					int index = ni.GetIPProperties().GetIPv4Properties().Index;
					if (NetworkInterface.LoopbackInterfaceIndex != index) {
						foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses) {
							// IPv4.
							if (ip.Address.AddressFamily == AddressFamily.InterNetwork) {
								// Binding to each local IPv4 address with port 0 makes the limited
								// broadcast leave through that address's adapter, so every
								// attached network receives the search.
								using (UdpClient ucs = new UdpClient(new IPEndPoint(ip.Address, 0))) {
									// ENVIA
									ucs.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

									ucs.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);
									IPEndPoint target = new IPEndPoint(IPAddress.Parse("255.255.255.255"), Puerto);

									byte[] bufer = Encoding.ASCII.GetBytes(Mensaje);
									ucs.Send(bufer, bufer.Length, target);
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Implementación de IDisposable para liberación manual
		/// </summary>
		protected bool disposed { get; set; }
		/// <summary>
		/// Destructor fichero
		/// </summary>
		~DriverUDP() {
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(false);
		}
		/// <summary>
		/// Destructor clase
		/// </summary>
		public void Dispose() {
			// Dispose of unmanaged resources.
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Destructor de recursos
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			// Only an explicit Dispose closes the connection. The finalizer path just sets the
			// flag.
			if (!this.disposed) {
				// If disposing equals true, dispose all managed
				// and unmanaged resources.
				if (disposing) {
					// Call the appropriate methods to clean up
					// unmanaged resources here.
					// If disposing is false, 
					// only the following code is executed.
					Cierra();
				}
				// Indicate that the instance has been disposed.
				disposed = true;
			}
		}


	}
}
