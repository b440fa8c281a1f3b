/*
 * Wraps a device that is reached through a server. Each command is sent as a MsgCliSrvEquipo
 * raised through EnviarMensaje, and whatever arrives back is pushed in through MensajeRecibido or
 * MensajeRecibidoAsync. EnviaAsync numbers each message, stamps the serial number and chains it
 * behind the previous send, so messages go out one at a time and in order. Requests that expect an
 * answer are parked in MensajesPendientesRespuesta until a reply with the same Id is matched or
 * the caller's wait times out. Unsolicited status, volume and IO messages update the inherited
 * state and raise its change events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.CliSer;
using ZALREBEX.CliSer.Mensajes;

namespace ZALREBEX.Equipo
{	
	public class EquipoCli:EquipoBase
	{
		public delegate void EnviarMensaje_del(EquipoCli sender, MsgCliSrvEquipo Mensaje);
		/// <summary>
		/// This event is the only way out for messages; with no handler attached nothing is
		/// registered or sent, so request methods wait the full TimeOutRespuestas and then return
		/// their failure value.
		/// </summary>
		public event EnviarMensaje_del EnviarMensaje;

		/// <summary>
		/// PropertyChanged is raised only when the value actually changes, so setting the same
		/// value again is silent.
		/// </summary>
		public bool EnServidor
		{
			get { return mEnServidor; }
			set
			{
				if (value != mEnServidor)
				{
					mEnServidor = value;
					NotifyPropertyChanged(nameof(EnServidor));
				}
			}
		}
		
		/// <summary>
		/// Wait limit passed to RespuestaRecibida.WaitAsync by every request that expects a reply;
		/// 2000 unless changed.
		/// </summary>
		public int TimeOutRespuestas { get; set; } = 2000;

		/// <summary>
		/// Requests sent with EsperarRespuesta and still awaiting a reply; shared between the
		/// sending path, the reply handler and the timeout cleanup, so every access takes a lock on
		/// it.
		/// </summary>
		readonly List<MsgCliSrv> MensajesPendientesRespuesta = new List<MsgCliSrv>();
		bool mEnServidor;

		/// <summary>
		/// Last send started, used to make each new send wait for the one before it.
		/// </summary>
		private Task TareaEnvioPendiente;
		
		/// <summary>
		/// Starts at 0 and goes up by one per message, so the first message gets Id 0, the next 1,
		/// and so on; replies are matched on this value.
		/// </summary>
		private int IdMsg;

		public EquipoCli(): base()
		{
		}

		public EquipoCli(string NumSerie, string DirIP, string Nombre, string Alias, bool Encontrado, Definiciones.IdsModelo Modelo, 
			Definiciones.ModosTrabajo Modo, string Comentario, string VersionFirmware, bool Simulado = false): base(NumSerie, DirIP, Nombre, Alias, 
			Encontrado, Modelo, Modo, Comentario, VersionFirmware, Simulado)
		{
		}

		public EquipoCli(DatosEquipoBD DefEquipoBD): base(DefEquipoBD) 
		{
		}

		/// <summary>
		/// Returns true once the send has completed, whether or not a handler was attached; the
		/// reply, if any, is awaited separately by the caller.
		/// </summary>
		async Task<bool> EnviaAsync(MsgCliSrvEquipo Mensaje)
		{
			Mensaje.Id = IdMsg++;
			Mensaje.NumSerieEquipo = this.NúmeroSerie;

			// ProcEnvioAsync runs up to its first await before the field is reassigned, so it
			// checks the task of the earlier send.
			TareaEnvioPendiente = ProcEnvioAsync(Mensaje);

			await TareaEnvioPendiente;
			
			return true;
		}

		async Task ProcEnvioAsync(MsgCliSrvEquipo Mensaje)
		{
			// Only a send still running is awaited. One that already ended, even faulted or
			// cancelled, is not awaited again, so its exception reaches only its own caller.
			if (TareaEnvioPendiente != null && 
			    !TareaEnvioPendiente.IsCompleted)
			{
				await TareaEnvioPendiente;
			}
			
			if (EnviarMensaje != null)
			{
				if (Mensaje.EsperarRespuesta)
				{
					// The message must be registered before it is raised, so that a reply arriving
					// synchronously still finds it. Replies may be handled on the thread pool
					// (MensajeRecibidoAsync), so the list is locked.
					lock (MensajesPendientesRespuesta)
					{
						MensajesPendientesRespuesta.Add(Mensaje);
					}
				}
				
				// Handlers run synchronously inside the send chain, so the next queued message
				// starts only after they return.
				EnviarMensaje(this, Mensaje);				
			}
		}

		public void MensajeRecibido(MsgCliSrvEquipo Mensaje)
		{
			// Replies only complete a pending request and never update the device state; all other
			// messages are treated as unsolicited notifications.
			if (Mensaje.EsRespuesta)
			{
				bool Encontrado = false;

				// A matched entry leaves the list, so a second reply with the same Id is reported
				// as not expected.
				lock (MensajesPendientesRespuesta)
				{
					foreach (var MsgCliSrv in MensajesPendientesRespuesta)
					{
						if (MsgCliSrv.Id == Mensaje.Id)
						{
							Encontrado = true;
							// Respuesta is stored before the release so that the waiting caller
							// always sees it once it is woken.
							MsgCliSrv.Respuesta = Mensaje;
							MsgCliSrv.RespuestaRecibida.Release();
							// Removing from a List ends any further enumeration of it, so the loop
							// must break right after; continuing would throw
							// InvalidOperationException.
							MensajesPendientesRespuesta.Remove(MsgCliSrv);
							break;
						}
					}
				}

				if (!Encontrado)
				{
					this.Log(ZALREBEX.Log.NivelesLog.Error, "Recibida respuesta no esperada", "MensajeRecibido");
				}

				return;
			}
			
			// The connection fields and stored raw state are set before the event, so handlers of
			// OnEstadoActualizado read the new values.
			if (Mensaje is MCS_Estado MsgEstado)
			{
				DirIP = MsgEstado.DirIP;
				Conectado = MsgEstado.Conectado;
				Encontrado = MsgEstado.Encontrado;
				Accesible = MsgEstado.Accesible;
				Silenciado = MsgEstado.Silenciado;
				
				UltimaRespuestaEstado = MsgEstado.Estado;
				InterpretaRespuestaEstado(MsgEstado.Estado);
				OnEstadoActualizado();
			}
			else if (Mensaje is MCS_Volumenes MsgVolumenes)
			{
				UltimaRespuestaVolumenes = MsgVolumenes.Volumenes;
				InterpretaRespuestaVolumenes(MsgVolumenes.Volumenes);
				OnVolumenesCambiados();
			}
			else if (Mensaje is MCS_EstadosIO MsgEstadosIO)
			{
				UltimaRespuestaIOs = MsgEstadosIO.EstadosIO;
				OnEstadosIoCambiados();
			}
			else
			{
				this.Log(ZALREBEX.Log.NivelesLog.Error, "Recibido mensaje no contemplado", "MensajeRecibido");
			}
		}

		/// <summary>
		/// Runs the handling on the thread pool; this is why the pending list and the reply signal
		/// are used under a lock.
		/// </summary>
		public async Task MensajeRecibidoAsync(MsgCliSrvEquipo Mensaje)
		{
			await Task.Run(() => { MensajeRecibido(Mensaje); });
		}		

		// Implementación de funciones virtuales

		// Funciones de gestión
		public override void Start()
		{
		}

		/// <summary>
		/// Command methods with no reply pass on EnviaAsync's result, which is true once the
		/// message has been raised.
		/// </summary>
		public override async Task<bool> ActivaWebPlayerAsync()
		{
			return await EnviaAsync(new MCS_ActivarWebPlayer());
		}

		public override async Task<bool> CambiaSalidaAsync(Definiciones.TiposIO Salida, bool Estado)
		{
			return await EnviaAsync(new MCS_CambiarSalida()
			{
				Salida = Salida, Estado = Estado
			});
		}

		public override async Task<bool> CambiaSalidaAsync(Definiciones.TiposIO Salida, string Accion, string Tiempo = "")
		{
			return await EnviaAsync(new MCS_CambiarSalida()
			{
				Salida = Salida,				
				Accion = Accion,
				Tiempo = Tiempo
			});
		}

		public override async Task<bool> CambiaVolumenAsync(Definiciones.NombresVolumen Vol, double Valor, bool Guardar)
		{
			return await EnviaAsync(new MCS_CambiaVolumen()
			{
				Volumen = Vol,
				Valor = Valor,
				Guardar = Guardar
			});
		}

		public override async Task<bool> EnviaEventoVirtualAsync(int NumeroEvento)
		{
			return await EnviaAsync(new MCS_EnviaEventoVirtual()
			{
				NumEvento = NumeroEvento
			});
		}

		public override async Task SolicitaRefrescoEstadoAsync(bool ForzarRecalculo = false)
		{
			await EnviaAsync(new MCS_PetEstado()
			{ 
				Recalcular = ForzarRecalculo
			});
		}

		public override async Task EnviaBorrarCalibracionLinea136XAsync()
		{
			await EnviaAsync(new MCS_BorrarCalibracionLinea());
		}

		public override async Task EnviaCalibracionLinea136XAsync()
		{
			await EnviaAsync(new MCS_CalibrarLinea());
		}

		public override async Task EnviaPruebaLinea136XAsync(int UmbralDecision = -1)
		{
			await EnviaAsync(new MCS_PruebaLinea());
		}

		public override async Task EnviaTestAltavozAsync()
		{
			await EnviaAsync(new MCS_TestAltavoz());
		}
		
		/// <summary>
		/// Example: a reply with the same Id within TimeOutRespuestas gives Rta.Hora; a reply of
		/// another type also falls through to DateTime.MinValue, but without a log entry.
		/// </summary>
		public override async Task<DateTime> GetHoraUtcAsync()
		{
			var Msg = new MCS_GetHoraUTC();
			await EnviaAsync(Msg);

			if (await Msg.RespuestaRecibida.WaitAsync(TimeOutRespuestas))
			{
				if (Msg.Respuesta is MCS_RtaHoraUTC Rta)
				{
					return Rta.Hora;
				}
			}
			else
			{
				// On timeout the entry is dropped so the list does not grow; a reply that comes
				// later is then logged as not expected.
				lock (MensajesPendientesRespuesta)
				{
					MensajesPendientesRespuesta.Remove(Msg);
				}
				this.Log(ZALREBEX.Log.NivelesLog.Error, "Sin respuesta a 'MCS_GetHoraUTC'", "GetHoraUtcAsync");
			}

			return DateTime.MinValue;
		}

		public override async Task<bool> LeeEstadoIOAsync(Definiciones.TiposIO IO, bool EstadoAnterior)
		{
			var Msg = new MCS_LeeEstadoIO()
			{
				IO = IO, EstadoAnterior = EstadoAnterior
			};

			await EnviaAsync(Msg);

			if (await Msg.RespuestaRecibida.WaitAsync(TimeOutRespuestas))
			{
				if (Msg.Respuesta is MCS_RtaEstadoIO Rta)
				{
					return Rta.Estado;
				}
			}
			else
			{
				lock (MensajesPendientesRespuesta)
				{
					MensajesPendientesRespuesta.Remove(Msg);
				}
				this.Log(ZALREBEX.Log.NivelesLog.Error, "Sin respuesta a 'MCS_LeeEstadoIO'", "LeeEstadoIOAsync");
			}

			// False is returned both for a real false state and for a timeout, so callers cannot
			// tell the two apart.
			return false;
		}
		
		public override async Task<bool> ReiniciarEquipoAsync()
		{
			// Función no soportada en este caso
			return false;
		}

		public override async Task PararServicioAsync(string Servicio)
		{
			await EnviaAsync(new MCS_PararServicio()
			{
				Servicio = Servicio,
			});
		}

		public override async Task ReiniciarServicioAsync(string Servicio)
		{
			await EnviaAsync(new MCS_ReiniciarServicio()
			{
				Servicio = Servicio,
			});
		}

		public override async Task ReproduceFicheroAsync(string NombreFichero, int Prioridad)
		{
			await EnviaAsync(new MCS_ReproducirFichero()
			{
				NombreFichero = NombreFichero, Prioridad = Prioridad
			});
		}

		public override async Task ReproduceSecuenciaMensajesAsync(Definiciones.SecuenciaAviso Secuencia)
		{
			await EnviaAsync(new MCS_ReproducirSecuencia()
			{
				Secuencia = Secuencia
			});
		}

		public override async Task ReproduceEmisoraAsync(string Direccion)
		{
			await EnviaAsync(new MCS_ReproducirEmisora()
			{
				Direccion = Direccion
			});
		}
		
		public override async Task PararAudioAsync(string Servicio)
		{
			await EnviaAsync(new MCS_PararAudio()
			{
				Servicio = Servicio
			});
		}

		public override async Task<bool> SetDateAsync(DateTime NuevaHoraUTC)
		{
			return await EnviaAsync(new MCS_SetDate()
			{
				NuevaHoraUTC = NuevaHoraUTC
			});
		}

		public override async Task<string> UrlManualUsuarioAsync()
		{
			var Msg = new MCS_GetUrlManualUsuario();
			await EnviaAsync(Msg);

			if (await Msg.RespuestaRecibida.WaitAsync(TimeOutRespuestas))
			{
				if (Msg.Respuesta is MCS_RtaUrlManualUsuario Rta)
				{
					return Rta.UrlManualUsuario;
				}
			}
			else
			{
				lock (MensajesPendientesRespuesta)
				{
					MensajesPendientesRespuesta.Remove(Msg);
				}
				this.Log(ZALREBEX.Log.NivelesLog.Error, "Sin respuesta a 'MCS_GetUrlManualUsuario'", "UrlManualUsuarioAsync");
			}
			
			// An empty string stands for no answer or an answer of the wrong type.
			return "";
		}

		public override async Task<string> ZonasEncontradasAsync()
		{
			// Función no válida en este caso
			return "";
		}

		public override async Task<string> BuscaZonasConsolaAsync()
		{
			// Función no válida en este caso
			return "";
		}

		public override async Task<string> LeeZonasConsolaAsync()
		{
			// Función no válida en este caso
			return "";
		}


		/// <summary>
		/// Only forgets pending requests; callers already waiting stay blocked until their own
		/// timeout and then get their failure value.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			MensajesPendientesRespuesta.Clear();
		}
	}
}
