using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Renci.SshNet;
using ZALREBEX.Log;

namespace ZALREBEX.Equipo.SSH_SCP
{
    /// <summary>
    /// Cliente SSH (comandos) y SCP (ficheros) contra un equipo, con el usuario root del equipo
    /// </summary>
    public class ClienteSshScp : IDisposable
    {
        private readonly string DirIP;
        private readonly bool RegistrarComandos;
        private SshClient ClienteSsh;
        private ScpClient ClienteScp;

        public bool Conectado => ClienteSsh != null && ClienteSsh.IsConnected && ClienteScp != null && ClienteScp.IsConnected;

        /// <param name="DirIP">Dirección del equipo</param>
        /// <param name="RegistrarComandos">true para dejar en el log cada comando y su respuesta</param>
        public ClienteSshScp(string DirIP, bool RegistrarComandos)
        {
            this.DirIP = DirIP;
            this.RegistrarComandos = RegistrarComandos;
        }

        /// <summary>
        /// Abre las conexiones SSH y SCP. Si falla, Conectado queda a false y se deja en el log
        /// </summary>
        public async Task ConectaAsync()
        {
            try
            {
                // La clave de root es la de la librería protegida SEC2
                ConnectionInfo Info = new PasswordConnectionInfo(DirIP, "root", SEC2.P2b());
                ClienteSsh = new SshClient(Info);
                ClienteScp = new ScpClient(Info);
                await ClienteSsh.ConnectAsync(default).ConfigureAwait(false);
                await ClienteScp.ConnectAsync(default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Log(NivelesLog.Error, "ClienteSshScp[" + DirIP + "]->No se puede conectar: " + ex.Message);
            }
        }

        public async Task<ResultadoComando> EjecutaComandoAsync(string Comando)
        {
            using (SshCommand Cmd = ClienteSsh.CreateCommand(Comando))
            {
                // Un comando que no termina (p.e. ntpd contra un servidor mudo) se cancela al minuto
                await Cmd.ExecuteAsync(new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(60)).Token).ConfigureAwait(false);
                var Resultado = new ResultadoComando { Comando = Comando, CodigoRetorno = Cmd.ExitStatus ?? -1, Respuesta = Cmd.Result, Error = Cmd.Error };
                if (RegistrarComandos)
                {
                    Logger.Log(NivelesLog.Debug, "ClienteSshScp[" + DirIP + "]->" + Comando + " => " + Resultado.CodigoRetorno + ": " + Resultado.Respuesta + Resultado.Error);
                }
                return Resultado;
            }
        }

        /// <summary>
        /// Devuelve el contenido del fichero remoto, o null si no se puede leer
        /// </summary>
        public async Task<string> DescargaFicheroComoTextoAsync(string Fichero)
        {
            try
            {
                using (var Datos = new MemoryStream())
                {
                    await Task.Run(() => ClienteScp.Download(Fichero, Datos)).ConfigureAwait(false);
                    return Encoding.UTF8.GetString(Datos.ToArray());
                }
            }
            catch (Exception ex)
            {
                Logger.Log(NivelesLog.Error, "ClienteSshScp[" + DirIP + "]->Error descargando " + Fichero + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Escribe Texto en el fichero remoto. Devuelve false si no se puede
        /// </summary>
        public async Task<bool> SubeTextoComoFicheroAsync(string Texto, string Fichero)
        {
            try
            {
                using (var Datos = new MemoryStream(Encoding.UTF8.GetBytes(Texto)))
                {
                    await Task.Run(() => ClienteScp.Upload(Datos, Fichero)).ConfigureAwait(false);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(NivelesLog.Error, "ClienteSshScp[" + DirIP + "]->Error subiendo " + Fichero + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sube el contenido de Datos al fichero remoto. Si no puede, lanza la excepción
        /// </summary>
        public async Task SubeFicheroAsync(Stream Datos, string Fichero)
        {
            await Task.Run(() => ClienteScp.Upload(Datos, Fichero)).ConfigureAwait(false);
        }

        public void Dispose()
        {
            ClienteScp?.Dispose();
            ClienteSsh?.Dispose();
            ClienteScp = null;
            ClienteSsh = null;
        }
    }
}
