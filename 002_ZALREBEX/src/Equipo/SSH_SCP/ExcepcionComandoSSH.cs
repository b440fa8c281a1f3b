/*
 * Exception that carries the ResultadoComando of a failed SSH command so a catcher can inspect it;
 * the base message stays at its default.
 */
using System;
using Renci.SshNet;
using Renci.SshNet.Common;
using P = ZALREBEX.Properties;


namespace ZALREBEX.Equipo.SSH_SCP
{
	public class ExcepcionComandoSSH : System.Exception
	{
		public ResultadoComando Resultado { get; private set; }

		public ExcepcionComandoSSH(ResultadoComando R)
		{
			Resultado = R;
		}
	}
}
