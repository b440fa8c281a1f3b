/*
 * Opens a device's web configuration page after probing TCP port 80. If the port is reachable, the
 * page is shown in the inherited browser. Otherwise the user gets an error notice and the window
 * closes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ZALREBEX.Avisos;
using ZALREBEX.Log;
using P = ZALREBEX.Properties;

namespace ZALREBEX.Equipo
{
	public class VentanaWebConfig : VentanaWebBrowser
	{
		public void Abre(string DirIp, string AliasEquipo, string NombreEquipo, string PasswordAdmin)
		{
			using (TcpClient client = new TcpClient())
			{
				try
				{
					// Connect blocks until it succeeds or throws. Any exception, including an
					// unresolvable host, sets Abierto to false.
					client.Connect(DirIp, 80);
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
				TituloVentana = string.Format(P.TextosVentanaWebConfig.TituloVentana, (AliasEquipo + " - [" + NombreEquipo + "]"));
				if (Abierto)
				{ 
					string URL;
					if (IPAddress.TryParse(DirIp, out IPAddress IP4))
						URL = "http://" + DirIp;
					else
						URL = "http://" + NombreEquipo;

					Browser.Navigate(URL);
					this.Show();
					LanzaOnLog(NivelesLog.Info, "Web abierta");
				}
				else
				{
					Avisador.AvisaError(String.Format(P.TextosVentanaWebConfig.msErrorAcceso, (AliasEquipo + " - [" + NombreEquipo + "]")), false);
					Close();
				}
			}
			catch (Exception e)
			{
				LanzaOnLog(NivelesLog.Error, $"Excepción: '{e.Message}'");
			}
		}
	}
}
