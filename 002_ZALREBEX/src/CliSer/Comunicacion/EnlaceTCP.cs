using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZALREBEX.CliSer.Comunicacion
{
    /// <summary>
    /// Base for a TCP link carrying UTF-8 XML messages, each ending in the EndOfTransmission byte.
    /// Subclasses supply Stop, ProcesaMensaje and LanzaLog.
    /// </summary>
    public abstract class EnlaceTCP: IDisposable
    {

	    /// <summary>
	    /// Evento lanzado cuando ha llegado un mensaje desde el servidor
	    /// </summary>
        public event EventHandler<Mensajes.MsgCliSrv> MensajeRecibido;

	    /// <summary>
	    /// Evento lanzado cuando no se ha podido establecer la conexión del socket
	    /// </summary>
        public event EventHandler FalloConexion;

	    /// <summary>
	    /// Evento lanzado cuando la otra parte cierra la conexión TCP
	    /// </summary>
        public event EventHandler ConexionCerrada;

	    /// <summary>
	    /// Instancia del socket que se usará
	    /// </summary>
        protected Socket SocketEnlace; 

	    /// <summary>
	    /// Buffer de recepción
	    /// </summary>
        protected byte[] Buffer = new byte[BufferSize];

	    /// <summary>
	    /// String que contendrá todos los carácteres recibidos hasta que llegue el fin de transmisión
	    /// </summary>
        protected StringBuilder SbDatosRecibidos = new StringBuilder();

	    /// <summary>
	    /// Decodificador que conserva los bytes de un carácter partido entre dos recepciones
	    /// </summary>
        private readonly Decoder DecodificadorRecepcion = Encoding.UTF8.GetDecoder();

	    /// <summary>
	    /// Wait handle para que no nos envíen nada más hasta que no hayamos enviado el anterior
	    /// </summary>
        protected ManualResetEvent EnvioTerminado = new ManualResetEvent(false);

        /// <summary>
        /// Messages longer than this arrive over several receives and build up in SbDatosRecibidos.
        /// </summary>
        protected const int BufferSize = 10000;

	    protected const int TimeOutConexion = 1000;

		public abstract void Stop();

        protected void OnMensajeRecibido(Mensajes.MsgCliSrv Mensaje)
        {
            MensajeRecibido?.Invoke(this, Mensaje);
        }

        protected void OnFalloConexion()
        {
            FalloConexion?.Invoke(this, EventArgs.Empty);
        }

        protected void OnConexionCerrada()
        {
            ConexionCerrada?.Invoke(this, EventArgs.Empty);
        }

	    /// <summary>
	    /// Envia un mensaje por el socket conexión
	    /// </summary>
	    /// <param name="Mensaje"></param>
        public void Envia(Mensajes.MsgCliSrv Mensaje)
        {
            try
            {
		        // The handle is reset here and set again only in SendCallback after EndSend. If
		        // BeginSend throws, it stays reset.
		        EnvioTerminado.Reset();

                //Transforma el mensaje en xml para enviarlo (luego en la otra parte se vuelve a deserializar)
                string sMensXml = Mensajes.MsgCliSrv.ToXml(Mensaje);

				//Envía definitivamente el mensaje
                byte[] byteData = Encoding.UTF8.GetBytes(sMensXml);
                SocketEnlace.BeginSend(byteData, 0, byteData.Length, 0, SendCallback, null);

            }
			catch (SocketException) { }
		    catch (Exception exc)
            {
                Log.Logger.Log(this, exc, "Envia");
            }
        }

	    /// <summary>
	    /// Solo es necesario llamar en la instancia Cliente después de haber creado el EnlaceTCP para que comience a recibir peticiones
	    /// </summary>
		protected void IniciaRecepcion()
	    {
		    try
		    {
			    // Call this once only. Each ReceiveCallback starts the next receive itself, and a
			    // second pending receive would share Buffer.
			    SocketEnlace.BeginReceive(Buffer, 0, BufferSize, 0, ReceiveCallback, null);
		    }
		    catch (Exception exc)
		    {
			    LanzaLog(Log.NivelesLog.Error, "IniciaRecepcion()-->Excepción:" + exc.ToString());
		    }
	    }

		private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
	            int iNuevosDatosRecibidos = SocketEnlace.EndReceive(ar);
	            // A read of zero bytes means the other side closed the connection.
	            if (iNuevosDatosRecibidos > 0)
	            {
		            //Añade el nuevo string recibido al anterior que se contenga en el StringBuilder
		            int iIni = 0;
		            int iIndiceFinTrans = -1;
		            bool bEstamosEnAlgo = true;

		            //Un servicio CliSer podría enviar varios mensajes "enganchados" antes de que el byte End of Transmission hubiera
		            //llegado, de ahí que sea necesario este bucle para buscarlos a todos y escindirlos
		            while (bEstamosEnAlgo)
		            {
			            // Searches only the bytes from this receive, from iIni onward. With 100
			            // bytes and the marker at 40, bytes 0..39 form a message and the next
			            // search covers 41..99, a count of 59.
			            iIndiceFinTrans = Array.IndexOf(Buffer, Mensajes.MsgCliSrv.EndOfTransmission, iIni, iNuevosDatosRecibidos - iIni);
		                if (iIndiceFinTrans != -1)
		                {
			                 // The marker byte is left out of the decoded text. The shared decoder
			                 // holds back a multi-byte character split across two receives, so it
			                 // is rebuilt on the next call.
			                 SbDatosRecibidos.Append(DecodificaRecibido(iIni, iIndiceFinTrans - iIni));

			                //Compruebo el mensaje recibido, creo el objeto mensaje y lo lanzo en un evento
			                Mensajes.MsgCliSrv Mensaje = Mensajes.MsgCliSrv.FromXml(SbDatosRecibidos.ToString()); //Me cepillo además el carácter final ascii==3
			                if (Mensaje != null)
			                {
				                //Procesa el mensaje
				                ProcesaMensaje(Mensaje);
			                }
			                else
			                {
				                Log.Logger.Log(Log.NivelesLog.Error,"Recibido mensaje erroneo");
			                }

							//Lacomunicación es todo o nada, no pueden faltar bytes
							//Inicializa el contenido para recibir el próximo trozo de información
							SbDatosRecibidos.Clear();
							// If the marker is the last byte received, the loop ends. Otherwise
							// scanning resumes right after it for further messages in the same
							// read.
							if (iIndiceFinTrans < iNuevosDatosRecibidos - 1)
							{
								iIni = iIndiceFinTrans + 1;
							}
							else
							{
								//Si está al final de los datos leídos acaba el bucle
								bEstamosEnAlgo = false;
							}
						}
		                else
		                {
			                //No ha llegado el end of transmission
			                SbDatosRecibidos.Append(DecodificaRecibido(iIni, iNuevosDatosRecibidos-iIni));
							// Text without a marker stays in SbDatosRecibidos until a later
							// receive brings the rest.
							bEstamosEnAlgo = false;
						}
		            }
					//Empieza a recibir de nuevo
					SocketEnlace.BeginReceive(Buffer, 0, BufferSize, 0, ReceiveCallback, null);
                }
                else
                {
	                OnConexionCerrada();
	                this.Stop();
	                LanzaLog(Log.NivelesLog.Debug,"Socket cerrado");
                }

            }
			catch (SocketException) { OnFalloConexion(); this.Stop(); }
			catch (Exception exc)
            {
               LanzaLog(Log.NivelesLog.Error, "ReceiveCallBack-->Excepción:" + exc.ToString());
            }
        }

	    protected abstract void ProcesaMensaje(Mensajes.MsgCliSrv Mensaje);

	    private string DecodificaRecibido(int iIni, int iLongitud)
	    {
		    // The array size comes from the decoder's current state. GetChars then keeps any
		    // incomplete trailing bytes for the next call.
		    char[] aChars = new char[DecodificadorRecepcion.GetCharCount(Buffer, iIni, iLongitud)];
		    int iChars = DecodificadorRecepcion.GetChars(Buffer, iIni, iLongitud, aChars, 0);
		    return new string(aChars, 0, iChars);
	    }

	    private void SendCallback(IAsyncResult ar)
        {
            try
            {
	            SocketEnlace.EndSend(ar);
                EnvioTerminado.Set();
            }
            catch (Exception exc)
            {
                LanzaLog(Log.NivelesLog.Error, string.Format("SendCallback-->{0}",exc));
            }
        }

	    protected abstract void LanzaLog(Log.NivelesLog Nivel, string Texto);

		#region IDisposable Support
		private bool disposedValue = false; // Para detectar llamadas redundantes

		/// <summary>
		/// Stop runs before the socket is disposed. Later calls do nothing because of
		/// disposedValue.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					this.Stop();
					if (this.SocketEnlace != null) { SocketEnlace.Dispose(); }
					if (this.EnvioTerminado != null) { EnvioTerminado.Dispose(); }
					if (this.Buffer != null) { Buffer = null; }
				}

				disposedValue = true;
			}
		}
		public void Dispose()
		{
			// No cambie este código. Coloque el código de limpieza en Dispose (bool disponiendo).
			Dispose(true);
			GC.SuppressFinalize(this);
		}


		#endregion
	}
}
