/*
 * Sends text orders to one UDP peer and pairs each with its reply through a numeric id prefix.
 * Conecta opens a connected UdpClient and starts a background thread that loops on blocking
 * receives from that same client. RespuestaAsync numbers each order, chains it behind the previous
 * send and waits on a semaphore that the thread releases when a reply with the expected id
 * arrives. A matching reply sets Conectado true, and MaxMensajesNoRespondidos consecutive timeouts
 * set it false.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZALREBEX.Equipo.Drivers {
	public class ConexionUDP {
		private bool? mConectado;
		private UdpClient Sender;
		private UdpClient Receiver;
		private bool FinTareaRecepción;
		private Thread TareaRecepción;
		private string Respuesta;
		private IPEndPoint RemoteEP;
		private int MensajesNoRespondidos;
		private Task<string> TareaEnvioPendiente;

		public string URI { get; set; }
		public int Puerto {get; private set;}
		public int MilisegundosTimeout { get; set; } = 2000;
		/// <summary>
		/// Events fire only when the value changes. Any move to false or to null raises
		/// OnFalloConexión and then OnDesconectado, so the reset to null in Conecta raises both
		/// when the flag held a value before.
		/// </summary>
		public bool? Conectado {
			get { return mConectado; }
			private set {
				if (mConectado != value) {
					mConectado = value;
					if (mConectado == true) {
						OnConectado?.Invoke(this, EventArgs.Empty);
					}
					else {
						OnFalloConexión?.Invoke(this, EventArgs.Empty);
						OnDesconectado?.Invoke(this, EventArgs.Empty);
					}
				}
			}
		}
		public int MaxMensajesNoRespondidos { get; set; } = 4;
		public bool ConexionPosible {
			get;
			private set;
		}
		private int IdComando;
		private string IdEsperada;
		public event EventHandler OnConectado;
		public event EventHandler OnDesconectado;
		public event EventHandler OnFalloConexión;

		private SemaphoreSlim EsperandoRespuesta = new SemaphoreSlim(0, 1);

		/// <summary>
		/// Without a URI, ConexionPosible stays false and Conecta does nothing.
		/// </summary>
		public ConexionUDP(string URI,int Puerto) {
			this.URI = URI;
			this.Puerto = Puerto;
			if (!string.IsNullOrEmpty(this.URI)) {
				this.ConexionPosible = true;
			}
		}
		public async Task ConectaAsync() {
			await System.Threading.Tasks.Task.Run(() => { this.Conecta(); });
		}
		public void Conecta() {
			if (ConexionPosible) {
				try {
					// Null marks the state as undecided until the first matching reply. Errors in
					// the steps below are swallowed and leave it null.
					Conectado = null;
					if (Sender != null) {
						Sender.Dispose();
					}
					Sender = new UdpClient(URI, Puerto);
					RemoteEP = (IPEndPoint)Sender.Client.RemoteEndPoint;
					if (TareaRecepción != null) {
						FinTareaRecepción = true;
						TareaRecepción.Abort();
						TareaRecepción = null;
					}
					if (Receiver != null) {
						Receiver.Dispose();
						Receiver = null;
					}
					FinTareaRecepción = false;
					TareaRecepción = new Thread(ProcesoRecepciónDatos);
					TareaRecepción.Start();
				}
				catch (Exception) {
				}
			}
		}
		public async Task CierraAsync() {
			await System.Threading.Tasks.Task.Run(() => { this.Cierra(); });
		}
		public void Cierra() {
			FinTareaRecepción = true;
			if (TareaRecepción != null) {
				TareaRecepción.Abort();
			}
			if (Receiver != null) {
				Receiver.Close();
			}
			if (Sender != null) {
				Sender.Close();
			}
		}
		public void Desconecta() {
		}
		#region Destructor
		protected bool disposed { get; set; }

		~ConexionUDP() {
			this.Dispose(false);
		}
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Only an explicit Dispose closes the sockets. The finalizer path just marks the object
		/// disposed.
		/// </summary>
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
			// The test reads the value before the increment, so ids run 1, 2, … 9999, 10000 and
			// then 0. At 10000 the test is true, and the value becomes 10001 before being reset.
			if (IdComando++ > 9999) {
				IdComando = 0;
			}
			// ProcEnvioEsperaAsync runs up to its first await before this assignment. Inside it,
			// TareaEnvioPendiente still holds the previous order's task, which it awaits first.
			TareaEnvioPendiente = ProcEnvioEsperaAsync(IdComando, Orden);
			return await TareaEnvioPendiente;
		}
		private async Task<string> ProcEnvioEsperaAsync(int Id, string Orden) {
			if (TareaEnvioPendiente != null) {
				if (TareaEnvioPendiente.Status != TaskStatus.RanToCompletion) { await TareaEnvioPendiente; }
			}
			try {
				// Id 7 gives "0007", so the datagram reads "0007;" followed by the order.
				IdEsperada = Id.ToString("0000");
				byte[] DatosEnvio = Encoding.ASCII.GetBytes(IdEsperada + ";" + Orden);
				if (Sender != null) {
					await Sender.SendAsync(DatosEnvio, DatosEnvio.Length);
				}
				// A release from the receive thread returns the stored reply. A timeout returns ""
				// and counts as unanswered.
				if (await EsperandoRespuesta.WaitAsync(MilisegundosTimeout)) {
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
		private void ProcesoRecepciónDatos() {
			while (!FinTareaRecepción) {
				try {
					if (Receiver == null) {
						// Uses the sender's socket, so replies addressed to the port the request
						// left from arrive here.
						Receiver = Sender;
					}
					byte[] Datos = Receiver.Receive(ref RemoteEP);
					// Splits on the first ';' only, so the reply text may itself contain ';'.
					string[] RespuestaID = Encoding.ASCII.GetString(Datos, 0, Datos.Length).Split(new char[] { ';' }, 2);
					// The semaphore's maximum is 1, and releasing only at count 0 avoids
					// SemaphoreFullException. Only a matching id sets Respuesta and wakes the
					// waiter.
					if (EsperandoRespuesta.CurrentCount == 0) {
						if (RespuestaID[0] == IdEsperada) {
							this.Conectado = true;
							this.Respuesta = RespuestaID[1];
							EsperandoRespuesta.Release();
						}
					}
				}
				catch (SocketException excepcion) {
					// These codes are ignored and the loop keeps receiving. Any other code is
					// logged.
					switch (excepcion.ErrorCode) {
						case 10054://Un host remoto ha obligado a cerrar una conexión existente
						case 995://Operación de E/S anulada debido a la salida o por una solicitud del subproceso
						case 10004://Llamada bloqueada interrumpida por WSACancelBlockingCall()
						case 10060://Excepción WSAETIMEDOUT
							break;
						default:
							ZALREBEX.Log.Logger.Log(ZALREBEX.Log.NivelesLog.Error, "SocketException inesperada: " + excepcion.ToString());
							break;
					}
				}
				catch (ObjectDisposedException) {
					// A disposed client or an aborted thread ends the loop.
					FinTareaRecepción = true;
				}
				catch (ThreadAbortException) {
					FinTareaRecepción = true;
				}
				catch (Exception excepcion) {
					ZALREBEX.Log.Logger.Log(ZALREBEX.Log.NivelesLog.Error, "Excepción inesperada: " + excepcion.ToString());
				}
			}
		}
		private void OnMensajeNoRespondido() {
			MensajesNoRespondidos++;
			// With the default of 4, the fourth consecutive timeout sets Conectado false. One
			// answered order resets the count.
			if (MensajesNoRespondidos >= MaxMensajesNoRespondidos) {
				this.Conectado = false;
			}
		}
		private void OnMensajeRespondido() {
			MensajesNoRespondidos = 0;
			this.Conectado = true;
		}
	}
}
