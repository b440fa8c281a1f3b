/*
 * Sends id-prefixed text orders to one UDP peer over a connected datagram socket and matches each
 * reply by that id, with no dedicated receive thread. Conecta resolves the host and connects the
 * socket. RespuestaAsync numbers each order under a lock and chains it behind the previous one.
 * ProcEnvioEsperaAsync sends it, and EsperaRespuestaAsync issues receives on the same socket.
 * ReceiveCallback completes each receive, stores the text and releases a semaphore. Replies with
 * another id are skipped, and MaxMensajesNoRespondidos consecutive timeouts call Cierra, which
 * drops the sockets and sets Conectado false until Conecta runs again.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZALREBEX.Equipo.Drivers {
	public class ConexionUDPAsync {
		private bool? mConectado;
		private Socket Sender;
		private Socket Receiver;

		private bool Cerrando;
		private string Respuesta;
		private IPEndPoint RemoteEP;
		private IPEndPoint ReceiverEP;
		private int MensajesNoRespondidos;
		private IPAddress DirIp;
		private bool Conectando;
		private string MensajeRecibido;
		private Task<string> TareaEnvioPendiente;

		public string URI { get; set; }
		public int Puerto { get; private set; }
		public int MilisegundosTimeout { get; set; } = 1500;
		public bool? Conectado {
			get { return mConectado; }
			private set {
				if (mConectado != value) {
					mConectado = value;
					if (mConectado == true) {
						OnConectado?.Invoke(this, EventArgs.Empty);
					} else {
						OnFalloConexión?.Invoke(this, EventArgs.Empty);
						OnDesconectado?.Invoke(this, EventArgs.Empty);
					}
				}
			}
		}
		public int MaxMensajesNoRespondidos { get; set; } = 2;
		public bool ConexionPosible {
			get;
			private set;
		}
		private int IdComando;
		private string IdEsperada;
		public event EventHandler OnConectado;
		public event EventHandler OnDesconectado;
		public event EventHandler OnFalloConexión;

		/// <summary>
		/// Holds at most one release. ReceiveCallback signals through it, and EsperaRespuestaAsync
		/// waits on it with the timeout.
		/// </summary>
		private SemaphoreSlim DatosRecibidos = new SemaphoreSlim(0, 1);
		private ManualResetEvent EnvioTerminado = new ManualResetEvent(false);
		/// <summary>
		/// Each received datagram is decoded from this shared buffer, up to 1024 bytes.
		/// </summary>
		private byte[] BufferRecepcion = new byte[1024];
		private object ReceiveLock = new object();
		private readonly object EnvioLock = new object();

		public ConexionUDPAsync(string URI, int Puerto) {
			this.URI = URI;
			this.Puerto = Puerto;
			if (!string.IsNullOrEmpty(this.URI)) {
				ConexionPosible = true;
			}
		}
		public async Task ConectaAsync() {
			await System.Threading.Tasks.Task.Run(() => { Conecta(); });
		}
		public void Conecta() {
			// Conectando keeps a concurrent call from rebuilding the socket while a connect is
			// under way. Errors are swallowed and leave Conectado null.
			if (ConexionPosible && !Conectando) {
				Conectando = true;
				try {
					Cerrando = false;
					Conectado = null;
					if (Sender != null) {
						Sender.Dispose();
					}
					// Only the first address returned by DNS is used.
					DirIp = Dns.GetHostAddresses(URI)[0];
					RemoteEP = new IPEndPoint(DirIp, Puerto);
					// Port 0 makes this an any-port template for ReceiveFrom. Each receive copies
					// it into a local, because the call overwrites the endpoint with the sender's.
					ReceiverEP = new IPEndPoint(RemoteEP.Address, 0);
					Sender = new Socket(DirIp.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
					// A datagram connect only fixes the peer, so it is done at once (Mono never
					// completes BeginConnect on a datagram socket).
					Sender.Connect(RemoteEP);
				}
				catch (Exception) {
				}
				Conectando = false;
			}
		}
		public async Task CierraAsync() {
			await System.Threading.Tasks.Task.Run(() => { Cierra(); });
		}
		public void Cierra() {
			Cerrando = true;
			if (Receiver != null) {
				Receiver.Close();
				Receiver.Dispose();
				Receiver = null;
			}
			if (Sender != null) {
				Sender.Close();
				Sender.Dispose();
				Sender = null;
			}
			// A change to false raises OnFalloConexión and OnDesconectado. A repeated call raises
			// nothing, since the value is unchanged.
			Conectado = false;
		}
		public void Desconecta() {
			Cierra();
		}
		/// <summary>
		/// EnvioTerminado is set whether or not EndSend succeeded.
		/// </summary>
		private void SendCallback(IAsyncResult ar) {
			// The send ends on the socket that began it, which Cierra or Conecta may have closed
			// or replaced meanwhile.
			try {
                    ((Socket)ar.AsyncState).EndSend(ar);
				}
			catch (ObjectDisposedException) { }
			  EnvioTerminado.Set();
		}

		#region Destructor
		protected bool disposed { get; set; }

		~ConexionUDPAsync() {
			this.Dispose(false);
		}
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing) {
			if (!this.disposed) {
				if (disposing) {
					Cierra();
				}
			}
			this.disposed = true;
		}
		#endregion
		public async Task<string> RespuestaAsync(string Orden) {
			Task<string> Tarea;
			// The status timer and the callers send from different threads: each order is chained
			// behind the previous one under the lock, and awaits its own task.
			lock (EnvioLock) {
				// The old value is tested, so ids run 1 … 9999, 10000, then 0.
				if (IdComando++ > 9999) {
					IdComando = 0;
				}
				Tarea = TareaEnvioPendiente = ProcEnvioEsperaAsync(IdComando, Orden);
			}
			return await Tarea;
		}
		private async Task<string> ProcEnvioEsperaAsync(int Id, string Orden) {
			// The assignment in RespuestaAsync has not happened yet, so this is the previous
			// order's task.
			if (TareaEnvioPendiente != null) {
				if (TareaEnvioPendiente.Status != TaskStatus.RanToCompletion) { await TareaEnvioPendiente; }
			}
			try {
				IdEsperada = Id.ToString("0000");
				byte[] DatosEnvio = Encoding.UTF8.GetBytes(IdEsperada + ";" + Orden);
				// BeginSend is not awaited, and the reply wait starts at once. With no socket,
				// nothing is sent and EsperaRespuestaAsync returns false immediately, which counts
				// as unanswered.
				if (Sender != null) {
					Sender.BeginSend(DatosEnvio, 0, DatosEnvio.Length, SocketFlags.None, SendCallback, Sender);
				}
				if (await EsperaRespuestaAsync()) {
					this.OnMensajeRespondido();
					return Respuesta;
				}
				this.OnMensajeNoRespondido();
				return "";
			}
			catch (Exception excepción) {
				ZALREBEX.Log.Logger.Log(this, excepción, "ProcEnvioEsperaAsync");
				return "";
			}
		}
		private async Task<bool> EsperaRespuestaAsync() {
			try {
				// The replies come back to the sender's own port, and a connected datagram socket
				// gets them itself (a second socket bound there with ReuseAddress does not), so
				// the current sender is the receiver.
				Receiver = Sender;
				bool Terminado = false;
				while (!Terminado) {
					EndPoint RemoteEP = ReceiverEP;
					if (Receiver == null) { break; }
					Receiver.BeginReceiveFrom(BufferRecepcion, 0, BufferRecepcion.Length, SocketFlags.None, ref RemoteEP, ReceiveCallback, null);
					// Every new receive gets a fresh full timeout. A run of replies with other ids
					// can therefore stretch the wait beyond MilisegundosTimeout.
					if ( !await DatosRecibidos.WaitAsync(MilisegundosTimeout)) {
						return false;
					}
					try {
						// An empty or zero-byte datagram is not treated as a reply, and the loop
						// issues another receive.
						if (!string.IsNullOrEmpty(MensajeRecibido)) {
							string[] RespuestaID = MensajeRecibido.Split(new char[] { ';' }, 2);
							if (RespuestaID[0] == IdEsperada) {
								this.Conectado = true;
								this.Respuesta = RespuestaID[1];
								Terminado = true;
								return true;
							}
							else {
								Terminado = false;
							}
						}
					}
					catch (Exception) {
						// A parse error closes the socket, for example a matching id with no ';',
						// which leaves no second part. The next pass finds Receiver null and
						// returns false.
						CierraReceiver();
					}
				}
			}
			catch (Exception excepcion) {
				CierraReceiver();
				ZALREBEX.Log.Logger.Log(ZALREBEX.Log.NivelesLog.Error, "Excepción inesperada: " + excepcion.ToString());
			}
			return false;
		}
		private void CierraReceiver() {
			if (Receiver != null) {
				Receiver.Close();
				Receiver.Dispose();
				if (Sender == Receiver) { Sender = null; }	// el mismo socket: cerrado, no se vuelve a enviar por él
				Receiver = null;
			}
		}
		private void ReceiveCallback(IAsyncResult ar) {
			try {
				lock (ReceiveLock) {
					// When the socket has been cleared, the semaphore is still released. The
					// waiter then reads whatever MensajeRecibido held before.
					if (Receiver != null) {
						EndPoint RemoteEP = ReceiverEP;
						int Bytes = Receiver.EndReceiveFrom(ar, ref RemoteEP);
						if (Bytes > 0) {
							MensajeRecibido = Encoding.UTF8.GetString(BufferRecepcion, 0, Bytes);
						}
						else {
							MensajeRecibido = null;
						}
					}
					// Releasing only at count 0 keeps the semaphore within its maximum of 1.
					if (DatosRecibidos.CurrentCount == 0) { DatosRecibidos.Release(); }
				}
			}
			catch (ObjectDisposedException) { }
			catch (Exception ex) {
				this.Log(ZALREBEX.Log.NivelesLog.Error, "Excepción no esperada en ReceiveCallback(): " + ex.Message);
			}
		}
		private void OnMensajeNoRespondido() {
			MensajesNoRespondidos++;
			// With the default of 2, two consecutive timeouts close the connection. The counter is
			// reset only by an answered order, not by Cierra or Conecta, so after a reconnect a
			// single further timeout closes it again.
			if (MensajesNoRespondidos >= MaxMensajesNoRespondidos) {
				Cierra();
			}
		}
		private void OnMensajeRespondido() {
			MensajesNoRespondidos = 0;
			this.Conectado = true;
		}
		private void Log(ZALREBEX.Log.NivelesLog Nivel, string Mensaje) {
			// Prefixes each message with the device URI.
			string Texto = "Equipo[" + URI + "]-->ConexionUDP-->" + Mensaje;
			ZALREBEX.Log.Logger.Log(Nivel, Texto);
		}
	}
}
