using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using ZALREBEX.AccesoDatosConfig;
using ZALREBEX.Avisos;
using ZALREBEX.Commands;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.Equipo.Config.View;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// ViewModel del diálogo general de configuración de un equipo: datos generales, hora y NTP (en la base),
    /// y la lista de servicios, que se pueden activar o desactivar y abren el diálogo de configuración de cada uno.
    /// </summary>
    public class DialogoConfigEquipoViewModel : DialogoConfigEquipoBaseViewModel
    {
        public override ModosTrabajo ModoTrabajo => Equipo != null ? Equipo.Modo : ModosTrabajo.Desconocido;

        public override string LogId => "DiagCfgEquipo";

        /// <summary>
        /// Servicios que puede tener un equipo, con el fichero UCI que los configura
        /// </summary>
        private static readonly Dictionary<string, string> FicherosServicios = new Dictionary<string, string>
        {
            { "mixer", "mixer" }, { "analogInput", "analogInput" }, { "player", "player" }, { "airplay", "shairport_sync" },
            { "VoIPSIP", "VoIPSIP" }, { "VoIPMulti", "VoIPMulti" }, { "audiolinkClient", "audiolinkClient" }, { "paging", "paging" },
            { "scheduler", "scheduler" }, { "icecast", "icecast" }, { "bluetooth", "bluetooth" }, { "remote_server", "remote_server" },
        };

        public ObservableCollection<ServicioViewModel> Servicios { get; } = new ObservableCollection<ServicioViewModel>();

        /// <summary>
        /// Estado de habilitación leído del equipo, para enviar sólo los cambios
        /// </summary>
        private readonly Dictionary<string, bool> ServiciosActivadosInicial = new Dictionary<string, bool>();

        public DialogoConfigEquipoViewModel() : base() { }

        /// <summary>
        /// Supervisión de línea: sólo el modelo 136X trae en su estado el de la línea
        /// </summary>
        public bool TieneLinea136X => Equipo != null && Equipo.Modelo.IdModelo == IdsModelo.Mod_136X;
        public RelayCommand CmdCalibrarLinea136X => new RelayCommand(o => { _ = Equipo.EnviaCalibracionLinea136XAsync(); });
        public RelayCommand CmdBorrarCalibracionLinea136X => new RelayCommand(o => { _ = Equipo.EnviaBorrarCalibracionLinea136XAsync(); });
        public RelayCommand CmdTestLinea136X => new RelayCommand(o => { _ = Equipo.EnviaPruebaLinea136XAsync(); });

        public override async Task CargaDatosAsync()
        {
            await base.CargaDatosAsync();
            await CargaServiciosAsync();
        }

        internal override async Task RecargaConfigAsync()
        {
            await base.RecargaConfigAsync();
            // Si el usuario no quiso perder sus cambios no se ha recargado nada
            if (!DatosCambiados)
                await CargaServiciosAsync();
        }

        /// <summary>
        /// Una fila por servicio que el equipo tiene (en su estado o en sus ficheros de configuración)
        /// </summary>
        private async Task CargaServiciosAsync()
        {
            Servicios.Clear();
            ServiciosActivadosInicial.Clear();
            if (Equipo == null || !Equipo.Configurador.ConfigLeida)
                return;
            foreach (var Srv in FicherosServicios)
            {
                if (Equipo.Servicios.ContainsKey(Servicio.TipoFromString(Srv.Key)) || GetFicheroServicio(Srv.Value) != null)
                {
                    bool Activado = await Equipo.Configurador.ConsultaServicioOpenWrtHabilitadoAsync(Srv.Key);
                    ServiciosActivadosInicial[Srv.Key] = Activado;
                    ServicioViewModel S = new ServicioViewModel(Srv.Key) { Activado = Activado, ComandoConfigurar = ComandoConfigurar(Srv.Key) };
                    S.PropertyChanged += (s, e) => DatosCambiados = true;
                    if (S.Visible)
                        Servicios.Add(S);
                }
            }
        }

        private UCI_ConfigFile GetFicheroServicio(string NombreFichero)
        {
            return FicherosConfigTemporales.FirstOrDefault(f => Path.GetFileName(f.Path) == NombreFichero);
        }

        /// <summary>
        /// El comando que abre el diálogo del servicio, o null si el servicio no tiene diálogo
        /// </summary>
        private RelayCommand ComandoConfigurar(string Servicio)
        {
            switch (Servicio)
            {
                case "paging": return new RelayCommand(o => ConfiguraServicio(new DialogoConfigPagingViewModel(this), new DialogoConfigPaging()));
                case "scheduler": return new RelayCommand(o => ConfiguraServicio(new DialogoConfigProgramadorEventosViewModel(this), new DialogoConfigProgramadorEventos()));
                case "icecast": return new RelayCommand(o => ConfiguraServicio(new DialogoConfigIcecastViewModel(this), new DialogoConfigIcecast()));
                default: return null;
            }
        }

        /// <summary>
        /// Abre el diálogo de un servicio sobre una copia de su fichero; si se acepta con cambios la copia
        /// sustituye al fichero temporal y se enviará al guardar
        /// </summary>
        internal void ConfiguraServicio(DialogoConfigServicioBaseViewModel VM, Window Dialogo)
        {
            UCI_ConfigFile Fichero = GetFicheroServicio(VM.NombreFicheroUCI);
            VM.FicheroUCI = Fichero != null ? (UCI_ConfigFile)Fichero.Clone() : new UCI_ConfigFile("", ConfigEquipo.CarpetaConfig + VM.NombreFicheroUCI);
            Dialogo.Owner = View;
            Dialogo.Title = DatosConfig.TituloDialogos;
            Dialogo.DataContext = VM;
            Dialogo.ShowDialog();
            if (VM.DatosGuardados && VM.DatosCambiados)
            {
                UCI_ConfigFile Nuevo = VM.FicheroUCI;
                Nuevo.SetDatosCambiados();
                if (Fichero != null)
                    FicherosConfigTemporales[FicherosConfigTemporales.IndexOf(Fichero)] = Nuevo;
                else
                    FicherosConfigTemporales.Add(Nuevo);
                DatosCambiados = true;
            }
        }

        internal override bool ValidaDatosIniciales()
        {
            return true;
        }

        internal override bool ActualizaTrasImportacion()
        {
            mServidoresNTP = null;
            NotifyPropertyChanged("");
            return true;
        }

        /// <summary>
        /// Se lanza sin esperar: el diálogo se cierra mientras se envían los datos
        /// </summary>
        public override void GuardaDatos()
        {
            _ = GuardaConfiguracionEnEquipoAsync();
        }

        /// <summary>
        /// Envía al equipo la habilitación de servicios y NTP cambiada y cada fichero modificado, y reinicia
        /// los servicios afectados por ellos
        /// </summary>
        public async Task<bool> GuardaConfiguracionEnEquipoAsync()
        {
            AvisadorProgeso Espera = new AvisadorProgeso(DatosConfig.TituloDialogos, Properties.TextosEquipoConfig.msgEnviandoConfig, -1);
            _ = Espera.MuestraAsync();
            Mouse.OverrideCursor = Cursors.Wait;
            bool Ok = true;
            List<string> ServiciosAfectados = new List<string>();
            TiempoEsperaTrasCambiosConfig = 0;

            await ActualizaEstadoClienteNTPAsync();
            foreach (ServicioViewModel S in Servicios.Where(s => ServiciosActivadosInicial[s.Nombre] != s.Activado))
            {
                await Equipo.Configurador.CambiaHabilitacionServicioOpenWrtAsync(S.Nombre, S.Activado);
                ServiciosActivadosInicial[S.Nombre] = S.Activado;
            }
            foreach (UCI_ConfigFile F in FicherosConfigTemporales.Where(f => f.DatosCambiados))
            {
                if (!await Equipo.Configurador.GuardaConfigAsync(F, true))
                    Ok = false;
                string Nombre = Path.GetFileName(F.Path);
                foreach (string ServAfect in Equipo.Configurador.ServiciosAfectados(Nombre == "shairport_sync" ? "airplay" : Nombre))
                {
                    if (!ServiciosAfectados.Contains(ServAfect))
                        ServiciosAfectados.Add(ServAfect);
                }
            }
            if (Ok)
            {
                foreach (string s in ServiciosAfectados)
                {
                    await Equipo.ReiniciarServicioAsync(s);
                    TiempoEsperaTrasCambiosConfig = 15;
                }
            }
            Mouse.OverrideCursor = null;
            Espera.Close();
            if (!Ok)
                Avisador.AvisaError(Properties.TextosEquipoConfig.errEnviandoConfig, false);
            if (TiempoEsperaTrasCambiosConfig != 0)
                LanzaOnConfiguraciónEnviada();
            return Ok;
        }
    }
}
