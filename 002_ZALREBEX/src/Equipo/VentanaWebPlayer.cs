/*
 * Opens a device's web player on port 8080, first probing that port with a TCP connection. If it
 * is reachable, the player page is shown in the inherited browser. Otherwise the user is warned
 * and the window closes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ZALREBEX.Avisos;
using ZALREBEX.Log;
using P = ZALREBEX.Properties;

namespace ZALREBEX.Equipo
{
	public class VentanaWebPlayer : VentanaWebBrowser
	{
		public VentanaWebPlayer()
		{
			InitializeComponent();
			HideScriptErrors(Browser, true);
		}

		public void Abre(string DirIp, string AliasEquipo, string NombreEquipo)
		{
			using (TcpClient client = new TcpClient())
			{
				try
				{
					// Any exception from Connect, such as a refused or unresolvable host, sets
					// Abierto to false.
					client.Connect(DirIp, 8080);
					Abierto = true;
					client.Close();
				}
				catch (Exception)
				{
					Abierto = false;
				}
			}

			try
			{
				TituloVentana = string.Format(P.TextosVentanaWebPlayer.TituloVentana, (AliasEquipo + " - [" + NombreEquipo + "]"));
				if (Abierto)
				{
					string URL;
					if (IPAddress.TryParse(DirIp, out IPAddress IP4))
						URL = "http://" + DirIp + ":8080";
					else
						URL = "http://" + NombreEquipo + ":8080";

					Browser.Navigate(URL);
					this.Show();
					LanzaOnLog(NivelesLog.Info, "WebPlayer abierto");

				}
				else
				{
					Avisador.AvisaError(String.Format(P.TextosVentanaWebPlayer.msErrorAcceso, (AliasEquipo + " - [" + NombreEquipo + "]")), false);
					Close();
				}
			}
			catch (Exception e)
			{
				// Exceptions from titling, navigating or showing are only logged here.
				LanzaOnLog(NivelesLog.Error, $"Excepción: '{e.Message}'");
			}
		}
	}
}
