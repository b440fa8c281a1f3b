using System;
using System.Threading.Tasks;
using Renci.SshNet;
using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.Log;

namespace ZALREBEX.Equipo.SSH_SCP
{
    /// <summary>
    /// Cliente SFTP para leer ficheros de un equipo con el usuario root del equipo
    /// </summary>
    public class ClienteSshSftp : IDisposable
    {
        private SftpClient Cliente;
        private bool RegistrarComandos;

        public bool Conectado => Cliente != null && Cliente.IsConnected;

        /// <param name="RegistrarComandos">true para dejar en el log cada fichero leído</param>
        public async Task ConectaAsync(string DirIP, bool RegistrarComandos)
        {
            this.RegistrarComandos = RegistrarComandos;
            try
            {
                Cliente = new SftpClient(new PasswordConnectionInfo(DirIP, "root", SEC2.P2b()));
                await Cliente.ConnectAsync(default).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Log(NivelesLog.Error, "ClienteSshSftp[" + DirIP + "]->No se puede conectar: " + ex.Message);
            }
        }

        /// <summary>
        /// Devuelve el texto del fichero remoto, o null si no se puede leer
        /// </summary>
        public async Task<string> DecargaFicheroTextoAsync(string Fichero)
        {
            try
            {
                string Texto = await Task.Run(() => Cliente.ReadAllText(Fichero)).ConfigureAwait(false);
                if (RegistrarComandos)
                {
                    Logger.Log(NivelesLog.Debug, "ClienteSshSftp->Leído " + Fichero + ": " + Texto);
                }
                return Texto;
            }
            catch (Exception ex)
            {
                Logger.Log(NivelesLog.Error, "ClienteSshSftp->Error leyendo " + Fichero + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Lee un fichero UCI del equipo (p.e. /etc/config/system), o null si no se puede leer
        /// </summary>
        public async Task<UCI_ConfigFile> DescargaFicheroConfigAsync(string Fichero)
        {
            string Texto = await DecargaFicheroTextoAsync(Fichero).ConfigureAwait(false);
            return Texto == null ? null : new UCI_ConfigFile(Texto, Fichero);
        }

        public void Dispose()
        {
            Cliente?.Dispose();
            Cliente = null;
        }
    }
}
