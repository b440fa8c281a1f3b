using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.Equipo.SSH_SCP;
using ZALREBEX.Log;
using ZALREBEX.NTP;

namespace ZALREBEX.Equipo.Config
{
    /// <summary>
    /// Lee y escribe por SSH la configuración UCI (/etc/config/...) de un equipo, su hora y sus servicios OpenWrt
    /// </summary>
    public class ConfigEquipo
    {
        #region Propiedades
        public const string CarpetaConfig = "/etc/config/";
        // Carpetas del equipo con los ficheros de sonido
        public const string CarpetaDinDon = "/usr/share/norveza/dindon/";
        public const string CarpetaMensajes = "/usr/share/norveza/anuncios/";

        private readonly EquipoBase Equipo;
        private ClienteSshScp Cliente;

        public List<UCI_ConfigFile> FicherosConfig { get; } = new List<UCI_ConfigFile>();
        public bool ConfigLeida { get; private set; }
        public List<string> ErroresConfiguración { get; } = new List<string>();
        public List<string> FicherosDinDon { get; } = new List<string>();
        public List<string> FicherosMensaje { get; } = new List<string>();
        #endregion

        public ConfigEquipo(EquipoBase Equipo)
        {
            this.Equipo = Equipo;
        }

        #region Conexión
        public async Task<bool> ConectaClienteConfigAsync()
        {
            if (Cliente != null && Cliente.Conectado)
            {
                return true;
            }
            DesconectaClienteConfig();
            Cliente = new ClienteSshScp(Equipo.DirIP, false);
            await Cliente.ConectaAsync().ConfigureAwait(false);
            return Cliente.Conectado;
        }

        public void DesconectaClienteConfig()
        {
            Cliente?.Dispose();
            Cliente = null;
        }

        /// <summary>
        /// Ejecuta un comando en el equipo (conectando si hace falta). Null si no hay conexión o falla
        /// </summary>
        private async Task<ResultadoComando> EjecutaAsync(string Comando)
        {
            try
            {
                if (await ConectaClienteConfigAsync().ConfigureAwait(false))
                {
                    return await Cliente.EjecutaComandoAsync(Comando).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(NivelesLog.Error, "ConfigEquipo" + Equipo.LogId + "->" + Comando + ": " + ex.Message);
            }
            return null;
        }

        private async Task<List<string>> ListaFicherosAsync(string Carpeta)
        {
            var R = await EjecutaAsync("ls -1 " + Carpeta).ConfigureAwait(false);
            return R == null || R.CodigoRetorno != 0 ? new List<string>() : R.Respuesta.Split('\n').Select(s => s.Trim()).Where(s => s != "").ToList();
        }
        #endregion

        #region Ficheros de configuración
        /// <summary>
        /// Lee todos los ficheros de /etc/config. Los errores de formato quedan en ErroresConfiguración
        /// </summary>
        /// <param name="Desconectar">true para cerrar la conexión al terminar</param>
        /// <param name="LeerFicherosSonido">true para leer también las listas de din-dones y mensajes</param>
        public async Task LeeConfiguraciónAsync(bool Desconectar, bool LeerFicherosSonido)
        {
            ConfigLeida = false;
            ErroresConfiguración.Clear();
            if (!await ConectaClienteConfigAsync().ConfigureAwait(false))
            {
                ErroresConfiguración.Add("No hay conexión SSH con " + Equipo.DirIP);
                return;
            }
            var Leídos = new List<UCI_ConfigFile>();
            foreach (string Nombre in await ListaFicherosAsync(CarpetaConfig).ConfigureAwait(false))
            {
                string Texto = await Cliente.DescargaFicheroComoTextoAsync(CarpetaConfig + Nombre).ConfigureAwait(false);
                if (Texto == null)
                {
                    ErroresConfiguración.Add(Nombre + ": no se puede leer");
                    continue;
                }
                try
                {
                    var Fichero = new UCI_ConfigFile(Texto, CarpetaConfig + Nombre);
                    if (Texto.Trim() != "")
                    {
                        ErroresConfiguración.AddRange(Fichero.Errores.Select(e => Nombre + ": " + e));
                    }
                    Leídos.Add(Fichero);
                }
                catch (Exception ex)
                {
                    ErroresConfiguración.Add(Nombre + ": " + ex.Message);
                }
            }
            FicherosConfig.Clear();
            FicherosConfig.AddRange(Leídos);
            if (LeerFicherosSonido)
            {
                FicherosDinDon.Clear();
                FicherosDinDon.AddRange(await ListaFicherosAsync(CarpetaDinDon).ConfigureAwait(false));
                FicherosMensaje.Clear();
                FicherosMensaje.AddRange(await ListaFicherosAsync(CarpetaMensajes).ConfigureAwait(false));
            }
            ConfigLeida = FicherosConfig.Count > 0;
            if (Desconectar)
            {
                DesconectaClienteConfig();
            }
        }

        /// <summary>
        /// Escribe el fichero en su Path del equipo
        /// </summary>
        /// <param name="ActualizaCopiaLeída">true para que la copia guardada sustituya a la leída en FicherosConfig</param>
        public async Task<bool> GuardaConfigAsync(UCI_ConfigFile Fichero, bool ActualizaCopiaLeída)
        {
            if (!await ConectaClienteConfigAsync().ConfigureAwait(false) || !await Cliente.SubeTextoComoFicheroAsync(Fichero.ToString(), Fichero.Path).ConfigureAwait(false))
            {
                return false;
            }
            if (ActualizaCopiaLeída)
            {
                FicherosConfig.RemoveAll(f => f.Path == Fichero.Path);
                FicherosConfig.Add(Fichero.Clone() as UCI_ConfigFile);
            }
            return true;
        }

        /// <summary>
        /// Servicios que hay que reiniciar tras cambiar el fichero de configuración, según el ucitrack leído del equipo:
        /// el "init" de la sección del mismo tipo y cada uno de sus "affects"
        /// </summary>
        public List<string> ServiciosAfectados(string NombreFichero)
        {
            var Servicios = new List<string>();
            UCI_Section Seccion = FicherosConfig.FirstOrDefault(f => f.Path == CarpetaConfig + "ucitrack")?.GetSeccion(NombreFichero);
            if (Seccion != null)
            {
                string Init = Seccion.GetValorOpcion("init");
                if (Init != "")
                {
                    Servicios.Add(Init);
                }
                Servicios.AddRange(Seccion.GetList("affects").Where(s => !Servicios.Contains(s)));
            }
            return Servicios;
        }
        #endregion

        #region Hora y servicios
        /// <summary>
        /// Hora UTC del equipo ('date -R -u'), o DateTime.MinValue si no se puede leer
        /// </summary>
        public async Task<DateTime> GetDateTimeUTCAsync()
        {
            var R = await EjecutaAsync("date -R -u").ConfigureAwait(false);
            return R == null ? DateTime.MinValue : RFC2822DateTime.ParseRfc2822Date(R.Respuesta);
        }

        public async Task<bool> SetDateTimeUTCAsync(DateTime HoraUTC)
        {
            var R = await EjecutaAsync("date -u -s '" + HoraUTC.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'").ConfigureAwait(false);
            return R != null && R.CodigoRetorno == 0;
        }

        /// <summary>
        /// Comprueba desde el equipo si el servidor NTP contesta
        /// </summary>
        public async Task<bool> CheckNTPDateAsync(string Servidor)
        {
            var R = await EjecutaAsync("ntpd -n -q -p " + Servidor).ConfigureAwait(false);
            return R != null && R.CodigoRetorno == 0;
        }

        public async Task<bool> ConsultaServicioOpenWrtHabilitadoAsync(string Servicio)
        {
            var R = await EjecutaAsync("/etc/init.d/" + Servicio + " enabled").ConfigureAwait(false);
            return R != null && R.CodigoRetorno == 0;
        }

        /// <summary>
        /// Habilita y arranca, o deshabilita y para, un servicio OpenWrt
        /// </summary>
        public async Task<bool> CambiaHabilitacionServicioOpenWrtAsync(string Servicio, bool Habilitar)
        {
            var R = await EjecutaAsync("/etc/init.d/" + Servicio + (Habilitar ? " enable && /etc/init.d/" + Servicio + " start" : " disable && /etc/init.d/" + Servicio + " stop")).ConfigureAwait(false);
            return R != null && R.CodigoRetorno == 0;
        }
        #endregion
    }
}
