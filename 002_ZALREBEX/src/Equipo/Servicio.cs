/*
 * Turns the service name, state text and error flag reported by a device into a typed service
 * record. The constructor maps the name to a TiposServicio, a localized display name and the
 * volume control tied to that service, then parses the state; ActualizaEstado later parses only
 * state and error, keeping the type. VoIPMulti is the one type whose state text also carries a
 * channel number, which refines the volume and display name. State strings and type names are
 * matched exactly and case-sensitively, and anything not recognised falls back to Unknown or
 * Desconocido.
 */
using System;
using Newtonsoft.Json;
using ZALREBEX.Definiciones;

namespace ZALREBEX.Equipo
{
	public class Servicio
	{
		public TiposServicio Tipo { get; set; }
		public EstadosServicio Estado { get; set; }
		/// <summary>
		/// Localized text from Properties.TextosEquipo; for VoIPMulti it includes the channel
		/// number once one has been parsed.
		/// </summary>
		public string NombreTraducido { get; private set; }
		/// <summary>
		/// NombresVolumen.Ninguno for services that have no volume control of their own, such as
		/// Supervisor, Mixer, AnalogInput, Consola, PBX, RemoteServer and RemoteClient.
		/// </summary>
		public NombresVolumen VolumenAsociado { get; private set; }
		private bool Error { get; set; }

		/// <summary>
		/// Set only for VoIPMulti, from the number that follows "Playing" in the state text.
		/// </summary>
		private int Canal { get; set; }

		/// <summary>
		/// strEstado must not be null when Nombre is "VoIPMulti", since StartsWith is called on it;
		/// for the other types a null state simply gives Unknown.
		/// </summary>
		public Servicio(string Nombre, string strEstado, string ConError)
		{
			string strEstadoLimpio = strEstado;
			VolumenAsociado = NombresVolumen.Ninguno;

			// Ponemos el tipo de servicio
			Tipo = TipoFromString(Nombre);
			switch (Tipo)
			{
				case TiposServicio.Supervisor:
					NombreTraducido = Properties.TextosEquipo.SrvSupervisor;
					break;

				case TiposServicio.Mixer:
					NombreTraducido = Properties.TextosEquipo.SrvMixer;
					break;

				case TiposServicio.Player:
					NombreTraducido = Properties.TextosEquipo.SrvPlayer;
					VolumenAsociado = NombresVolumen.Player;
					break;

				case TiposServicio.AudiolinkClient:
					NombreTraducido = Properties.TextosEquipo.SrvAudioLinkClient;
					VolumenAsociado = NombresVolumen.AudioLinkclient;
					break;

				case TiposServicio.VoIPSIP:
					NombreTraducido = Properties.TextosEquipo.SrvVoIPSIP;
					VolumenAsociado = NombresVolumen.VoIPSIP;
					break;

				case TiposServicio.VoIPMulti:
					// SrvVoIPMulti is a format string with one placeholder; "?" is shown until a
					// channel number is known.
					NombreTraducido = string.Format(Properties.TextosEquipo.SrvVoIPMulti ,"?");
					if (strEstado.StartsWith("Playing"))
					{
						strEstadoLimpio = "Playing";
						int Cnl = -1;
						// "Playing" is 7 characters, so Substring(8) skips the separator at index
						// 7; for "Playing 3" the length is 9, the rest is "3" and Canal becomes 3,
						// while a bare "Playing" keeps the "?" name.
						if (strEstado.Length > 8 && int.TryParse(strEstado.Substring(8), out Cnl))
						{
							Canal = Cnl;

							// A channel outside 1 to 10, for example "Playing 12", still sets
							// Canal and the name but leaves VolumenAsociado at Ninguno.
							switch (Canal)
							{
								case 1: VolumenAsociado = NombresVolumen.VoIPMulti1;
									break;

								case 2: VolumenAsociado = NombresVolumen.VoIPMulti2;
									break;

								case 3: VolumenAsociado = NombresVolumen.VoIPMulti3;
									break;

								case 4: VolumenAsociado = NombresVolumen.VoIPMulti4;
									break;

								case 5: VolumenAsociado = NombresVolumen.VoIPMulti5;
									break;

								case 6: VolumenAsociado = NombresVolumen.VoIPMulti6;
									break;

								case 7: VolumenAsociado = NombresVolumen.VoIPMulti7;
									break;
								
								case 8: VolumenAsociado = NombresVolumen.VoIPMulti8;
									break;
								
								case 9: VolumenAsociado = NombresVolumen.VoIPMulti9;
									break;
								
								case 10: VolumenAsociado = NombresVolumen.VoIPMulti10;
									break;
							}

							NombreTraducido = string.Format(Properties.TextosEquipo.SrvVoIPMulti, Canal.ToString());
						}
					}
					else
					{
						strEstadoLimpio = strEstado;
					}
					break;

				case TiposServicio.Airplay:
					NombreTraducido = Properties.TextosEquipo.SrvAirPlay;
					VolumenAsociado = NombresVolumen.Airplay;
					break;

				case TiposServicio.Scheduler:
					NombreTraducido = Properties.TextosEquipo.SrvScheduler;
					VolumenAsociado = NombresVolumen.Scheduler;
					break;

				case TiposServicio.AnalogInput:
					NombreTraducido = Properties.TextosEquipo.SrvAnalogInput;
					break;

				case TiposServicio.Consola:
					NombreTraducido = Properties.TextosEquipo.SrvConsola;
					break;

				case TiposServicio.PBX:
					NombreTraducido = Properties.TextosEquipo.SrvPBX;
					break;

				case TiposServicio.Paging:
					NombreTraducido = Properties.TextosEquipo.SrvPaging;
					VolumenAsociado = NombresVolumen.Paging;
					break;

				case TiposServicio.Icecast:
					NombreTraducido = Properties.TextosEquipo.SrvIcecast;
					VolumenAsociado = NombresVolumen.Icecast; 
					break;

				case TiposServicio.Bluetooth:
					NombreTraducido = Properties.TextosEquipo.SrvBluetooth;
					VolumenAsociado = NombresVolumen.Bluetooth;
					break;
				
				case TiposServicio.RemoteServer:
					NombreTraducido = Properties.TextosEquipo.SrvServidorMandos; 
					break;

				case TiposServicio.RemoteClient:
					NombreTraducido = Properties.TextosEquipo.SrvRemoteClient;
					break;

				// Also catches any TiposServicio value without its own case, so the type and name
				// stay consistent.
				default:
					Tipo = TiposServicio.Desconocido;
					NombreTraducido = Properties.TextosEquipo.SrvDesconocido;
					break;
			}

			// Ponemos el estado del servicio
			switch(strEstadoLimpio)
			{
				case "not running":
					Estado = EstadosServicio.NotRunning;
					break;

				case "not available":
					Estado = EstadosServicio.NotAvailable;
					break;

				case "Error":
					Estado = EstadosServicio.Error;
					break;

				case "Not initialized":
					Estado = EstadosServicio.NotInitialized;
					break;

				case "Initialized":
					Estado = EstadosServicio.Initialized;
					break;

				case "Playing":
					Estado = EstadosServicio.Playing;
					break;

				case "Pause":
					Estado = EstadosServicio.Pause;
					break;

				case "Stop":
					Estado = EstadosServicio.Stop;
					break;

				case "Waiting":
					Estado = EstadosServicio.Waiting;
					break;

				case "Receiving":
					Estado = EstadosServicio.Receiving;
					break;

				case "Fading out":
					Estado = EstadosServicio.FadingOut;
					break;

				case "Fading in":
					Estado = EstadosServicio.FadingIn;
					break;

				case "Incoming call":
					Estado = EstadosServicio.IncomingCall;
					break;

				case "Sending answer":
					Estado = EstadosServicio.SendingAnswer;
					break;

				case "Talking":
					Estado = EstadosServicio.Talking;
					break;
				
				default:
					Estado = EstadosServicio.Unknown;
					break;
			}
			
			// Guardamos si tiene error
			Error = ConError == "1";
		}

		/// <summary>
		/// Tipo and, outside VoIPMulti, NombreTraducido and VolumenAsociado are kept from
		/// construction; only the state and error flag are refreshed.
		/// </summary>
		public void ActualizaEstado(string strEstado, string ConError)
		{
			string strEstadoLimpio = strEstado;

			if (Tipo == TiposServicio.VoIPMulti)
			{
				if (strEstado.StartsWith("Playing"))
				{
					strEstadoLimpio = "Playing";
					int Cnl = -1;
					// Same parsing as in the constructor: "Playing 5" selects channel 5 and
					// VoIPMulti5, while "Playing" alone leaves the previous channel values in
					// place.
					if (strEstado.Length > 8 && int.TryParse(strEstado.Substring(8), out Cnl))
					{
						Canal = Cnl;

						switch (Canal)
						{
							case 1: VolumenAsociado = NombresVolumen.VoIPMulti1;
								break;

							case 2: VolumenAsociado = NombresVolumen.VoIPMulti2;
								break;

							case 3: VolumenAsociado = NombresVolumen.VoIPMulti3;
								break;

							case 4: VolumenAsociado = NombresVolumen.VoIPMulti4;
								break;

							case 5: VolumenAsociado = NombresVolumen.VoIPMulti5;
								break;

							case 6: VolumenAsociado = NombresVolumen.VoIPMulti6;
								break;

							case 7: VolumenAsociado = NombresVolumen.VoIPMulti7;
								break;
								
							case 8: VolumenAsociado = NombresVolumen.VoIPMulti8;
								break;
								
							case 9: VolumenAsociado = NombresVolumen.VoIPMulti9;
								break;
								
							case 10: VolumenAsociado = NombresVolumen.VoIPMulti10;
								break;
						}

						NombreTraducido = string.Format(Properties.TextosEquipo.SrvVoIPMulti, Canal.ToString());
					}
				}
				else
				{
					strEstadoLimpio = strEstado;
				}
			}

			// Ponemos el estado del servicio
			switch(strEstadoLimpio)
			{
				case "not running":
					Estado = EstadosServicio.NotRunning;
					break;

				case "not available":
					Estado = EstadosServicio.NotAvailable;
					break;

				case "Error":
					Estado = EstadosServicio.Error;
					break;

				case "Not initialized":
					Estado = EstadosServicio.NotInitialized;
					break;

				case "Initialized":
					Estado = EstadosServicio.Initialized;
					break;

				case "Playing":
					Estado = EstadosServicio.Playing;
					break;

				case "Pause":
					Estado = EstadosServicio.Pause;
					break;

				case "Stop":
					Estado = EstadosServicio.Stop;
					break;

				case "Waiting":
					Estado = EstadosServicio.Waiting;
					break;

				case "Receiving":
					Estado = EstadosServicio.Receiving;
					break;

				case "Fading out":
					Estado = EstadosServicio.FadingOut;
					break;

				case "Fading in":
					Estado = EstadosServicio.FadingIn;
					break;

				case "Incoming call":
					Estado = EstadosServicio.IncomingCall;
					break;

				case "Sending answer":
					Estado = EstadosServicio.SendingAnswer;
					break;

				case "Talking":
					Estado = EstadosServicio.Talking;
					break;
				
				default:
					Estado = EstadosServicio.Unknown;
					break;
			}
			
			// Guardamos si tiene error
			Error = ConError == "1";
		}

		/// <summary>
		/// Device names use mixed casing and some differ from the enum, such as "ipconsole" for
		/// Consola and "remoteconfig" for RemoteClient; a different casing, for example "Mixer",
		/// gives Desconocido.
		/// </summary>
		public static TiposServicio TipoFromString(string strTipo)
		{
			switch(strTipo)
			{
				case "supervisor":
					return TiposServicio.Supervisor;

				case "mixer":
					return TiposServicio.Mixer;

				case "player":
					return TiposServicio.Player;

				case "audiolinkClient":
					return TiposServicio.AudiolinkClient;

				case "VoIPSIP":
					return TiposServicio.VoIPSIP;

				case "VoIPMulti":
					return TiposServicio.VoIPMulti;

				case "airplay":
					return TiposServicio.Airplay;

				case "scheduler":
					return TiposServicio.Scheduler;

				case "analogInput":
					return TiposServicio.AnalogInput;

				case "ipconsole":
					return TiposServicio.Consola;

				case "pbx":
					return TiposServicio.PBX;

				case "paging":
					return TiposServicio.Paging;

				case "icecast":
					return TiposServicio.Icecast;

				case "bluetooth":
					return TiposServicio.Bluetooth;

				case "remote_server":
					return TiposServicio.RemoteServer;

				case "remoteconfig":
					return TiposServicio.RemoteClient;

				// A null name also lands here, since a switch on a null string matches no case.
				default:
					return TiposServicio.Desconocido;
			}
		}
	}
}
