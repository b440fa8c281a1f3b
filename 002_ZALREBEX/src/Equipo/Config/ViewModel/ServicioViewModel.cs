/*
 * Wraps one named service for a settings screen. The constructor maps the service key to a
 * localized display label, and turns off deactivation for the mixer. Activado raises change
 * notification only on a real change. Visible is derived from whether a configure command has been
 * assigned or the service may be deactivated.
 */
using ZALREBEX.Commands;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    public class ServicioViewModel : BaseViewModel
    {

        public string Nombre { get; private set; }
        private bool mActivado = false;
        public bool Activado
        {
            get { return mActivado; }
            set
            {
                // Assigning the current value again raises no PropertyChanged event.
                if (mActivado != value)
                {
                    mActivado = value;
                    NotifyPropertyChanged("Activado");
                }
            }
        }
        public string NombreEnPantalla { get; private set; }

        public RelayCommand ComandoConfigurar { get; set; } = null;

        /// <summary>
        /// A null command means the service has no configuration action.
        /// </summary>
        public bool Configurable { get { return ComandoConfigurar != null; } }

        /// <summary>
        /// Example: "mixer" with no command gives false || false, so it is hidden. Any other key
        /// stays visible even without a command, because Desactivable defaults to true.
        /// </summary>
        public bool Visible { get { return Configurable || Desactivable; } }

        public ServicioViewModel(string Nombre)
        {
            this.Nombre = Nombre;
            // Keys match case-sensitively. An unknown key gets the placeholder label and remains
            // deactivatable.
            switch(Nombre)
            {
                // This is the only key that clears Desactivable.
                case "mixer":       NombreEnPantalla = Properties.TextosEquipo.SrvMixer; Desactivable = false; break;
                case "analogInput": NombreEnPantalla = Properties.TextosEquipo.SrvAnalogInput; break;
                case "player":      NombreEnPantalla = Properties.TextosEquipo.SrvPlayer; break;
                case "airplay":     NombreEnPantalla = Properties.TextosEquipo.SrvAirPlay; break;
                case "VoIPSIP":     NombreEnPantalla = Properties.TextosEquipo.SrvVoIPSIP; break;
                case "VoIPMulti": NombreEnPantalla = Properties.TextosEquipo.SrvVoIPMultiGeneral; break;
                case "audiolinkClient": NombreEnPantalla = Properties.TextosEquipo.SrvAudioLinkClient; break;
                case "paging":      NombreEnPantalla = Properties.TextosEquipo.SrvPaging; break;
                case "scheduler":   NombreEnPantalla = Properties.TextosEquipo.SrvScheduler; break;
                case "icecast":     NombreEnPantalla = Properties.TextosEquipo.SrvIcecast; break;
                case "bluetooth":   NombreEnPantalla = Properties.TextosEquipo.SrvBluetooth; break;
                case "remote_server": NombreEnPantalla = Properties.TextosEquipo.SrvServidorMandos; break;
                default: NombreEnPantalla = "¿?"; break;
            }
        }

        /// <summary>
        /// The initializer runs before the constructor body, so the mixer case's false overrides
        /// this true.
        /// </summary>
        public bool Desactivable { get; private set; } = true;       // Por defecto pueden desactivarse

        public override string LogId { get; } = "ServicioViewModel";
    }
}
