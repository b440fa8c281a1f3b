/*
 * Edits the list of stations stored as "station" sections of the icecast UCI file. Assigning
 * FicheroUCI turns each such section into a Radio. Reading it back after any change drops every
 * station section, adds one per Radio in list order and leaves other sections alone, then marks
 * the file changed. Adding, editing and clearing stations all go through commands, and each
 * accepted edit sets DatosCambiados.
 */
using System.Collections.ObjectModel;
using System.Linq;

using ZALREBEX.Avisos;
using ZALREBEX.Commands;
using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.Equipo.Config.View;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// ViewModel del diálogo del servicio de radio por Internet: la lista de emisoras (secciones "station"
    /// del fichero icecast)
    /// </summary>
    public class DialogoConfigIcecastViewModel : DialogoConfigServicioBaseViewModel
    {
        public override string NombreFicheroUCI { get; } = "icecast";
        public override string LogId { get; } = "DiagCfgIcecast";

        public ObservableCollection<Radio> Radios { get; private set; } = new ObservableCollection<Radio>();
        public Radio RadioSeleccionada { get; set; }

        public DialogoConfigIcecastViewModel() { }
        public DialogoConfigIcecastViewModel(DialogoConfigEquipoViewModel VMPadre) : base(VMPadre) { }

        /// <summary>
        /// El fichero con las secciones de emisora rehechas desde la lista
        /// </summary>
        public override UCI_ConfigFile FicheroUCI
        {
            get
            {
                UCI_ConfigFile Fichero = base.FicheroUCI;
                // Runs on every read while DatosCambiados is true; a repeat read removes and
                // re-adds the same stations, so they do not pile up.
                if (Fichero != null && DatosCambiados)
                {
                    Fichero.Sections.RemoveAll(s => s.Type == "station");
                    foreach (Radio R in Radios)
                        Fichero.AñadeSeccion(R.ToUCI_Section());
                    Fichero.SetDatosCambiados();
                }
                return Fichero;
            }
            internal set
            {
                base.FicheroUCI = value;
                // Expects a non-null file; the Radio list is replaced rather than refilled, hence
                // the notification.
                Radios = new ObservableCollection<Radio>(value.Sections.Where(s => s.Type == "station").Select(s => new Radio(s)));
                NotifyPropertyChanged(nameof(Radios));
            }
        }

        public RelayCommand CmdNuevaRadio => mCmdNuevaRadio ?? (mCmdNuevaRadio = new RelayCommand(o =>
        {
            Radio R = new Radio("", "http://");
            if (EditaRadio(R))
                Radios.Add(R);
        }));
        private RelayCommand mCmdNuevaRadio;

        /// <summary>
        /// Enabled only while a station is selected.
        /// </summary>
        public RelayCommand CmdEditarRadio => mCmdEditarRadio ?? (mCmdEditarRadio = new RelayCommand(o => EditaRadio(RadioSeleccionada), o => RadioSeleccionada != null));
        private RelayCommand mCmdEditarRadio;

        /// <summary>
        /// Borra toda la lista de emisoras, tras confirmarlo
        /// </summary>
        public RelayCommand CmdBorrarRadios => mCmdBorrarRadios ?? (mCmdBorrarRadios = new RelayCommand(o =>
        {
            // Enabled only while the list has stations; the list is emptied and marked changed
            // only after the user confirms.
            if (Avisador.PreguntaBool(Properties.DialogoConfigIcecast.msgBorrarEmisoras, true, View))
            {
                Radios.Clear();
                DatosCambiados = true;
            }
        }, o => Radios.Count > 0));
        private RelayCommand mCmdBorrarRadios;

        private bool EditaRadio(Radio R)
        {
            DialogoConfigRadioViewModel VM = new DialogoConfigRadioViewModel(R);
            new DialogoConfigRadio { Owner = View, Title = Properties.DialogoConfigIcecast.Titulo, DataContext = VM }.ShowDialog();
            if (VM.DatosGuardados)
                DatosCambiados = true;
            // True only when the station dialog was accepted.
            return VM.DatosGuardados;
        }
    }
}
