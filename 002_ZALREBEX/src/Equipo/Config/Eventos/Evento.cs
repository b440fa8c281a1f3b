/*
 * Holds one programmed event of a device configuration and converts it to and from a UCI section
 * of type "sequence". The constructor turns option values and lists into typed properties, and
 * ToUCI_Section writes them back under the same keys, keeping only the groups that fit the
 * activation logic and the event type. Each property setter raises PropertyChanged only when the
 * value really changes, and two setters also fill dependent defaults. SimulaActivaciones steps
 * forward one day at a time, applies the calendar, year, month, weekday and day-of-month filters,
 * and lists upcoming activation instants. Two static catalogs supply the DefIO objects that stored
 * input and output codes are resolved against.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ZALREBEX.Definiciones;
using ZALREBEX.Equipo.Config.Calendarios;
using ZALREBEX.Equipo.Config.UCI;
using Conversiones = ZALREBEX.Equipo.Config.UCI.Conversiones;

namespace ZALREBEX.Equipo.Config.Eventos {
    /// <summary>
    /// An instance made with the parameterless constructor keeps the field initial values below: an
    /// enabled MESSAGE event with OR logic, a CLOSE start trigger, an OPEN stop trigger, a LOCAL
    /// output in state ON for 2 units, and START_PLAYLIST and START_STATION actions.
    /// </summary>
    public class Evento: INotifyPropertyChanged {
        #region Nested Types
        /// <summary>
        /// Sets the length of Mensajes (4) and of Esperas (one fewer, 3), and bounds the write
        /// loops in ToUCI_Section. The constructor reads message_1 to message_4 and the three waits
        /// by explicit keys, so changing this value also means changing those reads.
        /// </summary>
        public const int NumMaxMensajes = 4;

        #endregion ################################################################################

        #region Variables   
        private bool mEnabled = true;
        private TiposEvento mTipo = TiposEvento.MESSAGE;
        /// <summary>
        /// Holds -1 for every type other than MESSAGE, because the constructor sets it that way.
        /// The Tipo setter raises a negative value to 0 when the type switches to MESSAGE.
        /// </summary>
        private int mPrioridadMensaje;
        private LogicasActivacion mLogicaActivacion = LogicasActivacion.OR;
        private DefIO mEntradaActivación;
        /// <summary>
        /// Starts as CLOSE here. The LogicaActivacion setter only fills in OPEN when it finds this
        /// value null.
        /// </summary>
        private CondicionesActivación? mCondiciónActivación = CondicionesActivación.CLOSE;
        private CondicionesActivación? mCondiciónActivaciónAND;
        private int? mIdxCalendario;
        /// <summary>
        /// The calendar name is the only calendar data read from or written to the section. The
        /// Calendario object below is never set from the section, yet it is what SimulaActivaciones
        /// filters on.
        /// </summary>
        private string mNombreCalendario;
        private CalendarioEventos mCalendario;
        private int? mAño;
        private int? mMes;
        /// <summary>
        /// Days of the month on which the event may fire, such as 5 or 20. An empty list means no
        /// day-of-month filter, and each day is written back as two digits, so 5 becomes "05".
        /// </summary>
        private List<int> mDiasMes = new List<int>();
        /// <summary>
        /// Index 0 is Sunday through index 6, Saturday, which matches the numeric value of
        /// DayOfWeek, so SimulaActivaciones can index it with (int)Fecha.DayOfWeek. If every entry
        /// is false, every weekday is allowed.
        /// </summary>
        private bool[] mDiasSemana = new bool[7];
        /// <summary>
        /// Only the hour and minute of each entry are used. The date part comes from the time-only
        /// parse in the constructor and is discarded both when simulating and when writing "HH:mm".
        /// </summary>
        private List<DateTime> mHorasActivación = new List<DateTime>();
        private int? mIntervaloRepetición;
        private int? mNúmeroRepeticiones;
        private DateTime? mHoraFin;
        private DefIO mEntradaDesactivación;
        private CondicionesDesactivación? mCondiciónDesactivación = CondicionesDesactivación.OPEN;
        private string mDinDonInicial;

        /// <summary>
        /// Entry i is stored under key message_{i+1}, so index 0 maps to message_1.
        /// </summary>
        private string[] mMensajes = new string[NumMaxMensajes];
        /// <summary>
        /// Entry i is stored under message_{i+1}_wait, so only messages 1 to 3 carry a wait value.
        /// Zero or negative values are not written back.
        /// </summary>
        private int[] mEsperas = new int[NumMaxMensajes - 1];
        private string mDinDonFinal;
        /// <summary>
        /// Entry i stands for zone number i+1 in the zone_out list. For example, reading "3" sets
        /// index 2, and writing index 2 emits "3".
        /// </summary>
        private bool[] mSalidasActivasTipoMensaje = new bool[8];

        private UbicacionesSalida? mUbicaciónSalida = UbicacionesSalida.LOCAL;
        private DefIO mSalidaLocal;
        private string mModeloEquipoRemoto;
        private string mUrlEquipoRemoto;
        private string mPasswordEquipoRemoto = "1234";
        private DefIO mSalidaEquipoRemoto;
        private EstadosSalida? mEstadoSalida = EstadosSalida.ON;
        /// <summary>
        /// Written back only when greater than zero. The constructor reads it for every event type,
        /// not just OUTPUT.
        /// </summary>
        private int mTiempoEstadoSalida = 2;

        private AccionesPlaylist? mAcciónPlayList = AccionesPlaylist.START_PLAYLIST;
        private string mPlayList;
        private AccionesRadio? mAcciónRadio = AccionesRadio.START_STATION;
        private string mEstacion;
        private string mComando;
        #endregion ################################################################################

        #region Constructores
        /// <summary>
        /// Keeps every field default, and Modelo and ModoTrabajo stay at their enum defaults.
        /// </summary>
        public Evento() { }
        /// <summary>
        /// Modelo and ModoTrabajo are always assigned. Every other value is read from DefEvento
        /// only when it is a "sequence" section. Stored codes are resolved through EntradasPosibles
        /// and SalidasPosibles using First, which throws InvalidOperationException when a non-empty
        /// code matches no catalog entry.
        /// </summary>
        public Evento(IdsModelo Modelo, ModosTrabajo ModoTrabajo, UCI_Section DefEvento) {
            this.Modelo = Modelo;
            this.ModoTrabajo = ModoTrabajo;
            // When DefEvento is null or of another section type, the object keeps its field
            // defaults, so a mismatched section produces a default MESSAGE event rather than an
            // error.
            if (DefEvento != null && DefEvento.Type=="sequence") {
                Nombre = DefEvento.GetValorOpcion("name");
                // Any value other than the exact text "0" leaves the event enabled, so "1", "true"
                // or an empty value all count as enabled.
                Enabled = DefEvento.GetValorOpcion("enabled") != "0";
                string tipo = DefEvento.GetValorOpcion("type");
                // Tipo is set before the priority is read, because the priority branch below
                // depends on the chosen type. The field already starts as MESSAGE, so reading
                // "MESSAGE" does not run the setter body.
                switch (tipo) {
                    case "MESSAGE": { Tipo = TiposEvento.MESSAGE; } break;
                    case "OUTPUT": { Tipo = TiposEvento.OUTPUT; } break;
                    case "PLAYLIST": { Tipo = TiposEvento.PLAYLIST; } break;
                    case "I_RADIO": { Tipo = TiposEvento.I_RADIO; } break;
                    case "COMMAND": {
                        string cmd = DefEvento.GetValorOpcion("command");
                        // Both command subtypes are saved as "COMMAND" together with their command
                        // text. On reload the subtype is worked out again from that text: for
                        // example, "mixer-volume 40" becomes COMMAND_VOLUMEN, and any other
                        // command becomes COMMAND_OTRO.
                        if (!string.IsNullOrEmpty(cmd) && cmd.StartsWith("mixer-volume")) { Tipo = TiposEvento.COMMAND_VOLUMEN; }
                        else { Tipo = TiposEvento.COMMAND_OTRO; }
                    } break;
                    default: { Tipo = TiposEvento.Desconocido; } break;
                }
                // Only MESSAGE events carry a priority. Every other type gets -1, which the Tipo
                // setter later lifts to 0 if the type is changed to MESSAGE.
                if (Tipo == TiposEvento.MESSAGE) { Conversiones.AsignaPropiedad(this, nameof(PrioridadMensaje), DefEvento.GetValorOpcion("priority"), ""); }
                else { PrioridadMensaje = -1; }

                // The logic is assigned before the triggers, so any default its setter puts into a
                // null trigger is then replaced by the value read from the section.
                Conversiones.AsignaPropiedad(this, nameof(LogicaActivacion), DefEvento.GetValorOpcion("start_logic"), "");
                // The input is matched by its stored Codigo, such as "RELAY_IN" or "9", against
                // the static catalog, so the property ends up referencing a shared catalog object.
                if (!string.IsNullOrEmpty(DefEvento.GetValorOpcion("start_input"))) { EntradaActivación = EntradasPosibles.First(D => DefEvento.GetValorOpcion("start_input") == D.Codigo); }
                Conversiones.AsignaPropiedad(this, nameof(CondiciónActivación), DefEvento.GetValorOpcion("start_trigger"), "");
                Conversiones.AsignaPropiedad(this, nameof(CondiciónActivaciónAND), DefEvento.GetValorOpcion("start_trigger_and"), "");

                NombreCalendario = DefEvento.GetValorOpcion("calendar_name");
                // Year and month filters are nullable. The last argument of AsignaPropiedad is
                // empty for these plain values and is "HH:mm" only for HoraFin.
                Conversiones.AsignaPropiedad(this, nameof(Año), DefEvento.GetValorOpcion("start_year"), "");
                Conversiones.AsignaPropiedad(this, nameof(Mes), DefEvento.GetValorOpcion("start_month"), "");
                // Unrecognised weekday names are skipped. Repeated names just set the same flag
                // again.
                foreach (string dia in DefEvento.GetList("start_weekday")) {
                    switch (dia) {
                        case "sun": { DiasSemana[0] = true; } break;
                        case "mon": { DiasSemana[1] = true; } break;
                        case "tue": { DiasSemana[2] = true; } break;
                        case "wed": { DiasSemana[3] = true; } break;
                        case "thu": { DiasSemana[4] = true; } break;
                        case "fri": { DiasSemana[5] = true; } break;
                        case "sat": { DiasSemana[6] = true; } break;
                    }
                }
                // Entries that are not integers are dropped. No range check applies, and repeated
                // numbers are added more than once.
                foreach (string num in DefEvento.GetList("start_day")) {
                    if (int.TryParse(num, out int dia)) { DiasMes.Add(dia); }
                }
                // Only exact "HH:mm" strings are accepted. Any other entry is silently skipped, so
                // the list can end up shorter than the source.
                foreach (string  strhora in DefEvento.GetList("start_time")) {
                    if (DateTime.TryParseExact(strhora, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime hora)) {
                        HorasActivación.Add(hora);
                    }
                }
                Conversiones.AsignaPropiedad(this, nameof(IntervaloRepetición), DefEvento.GetValorOpcion("repeat_minutes"), "");
                Conversiones.AsignaPropiedad(this, nameof(NúmeroRepeticiones), DefEvento.GetValorOpcion("repeat_times"), "");
                // HoraFin is parsed with the same "HH:mm" pattern that ToUCI_Section uses to write
                // it.
                Conversiones.AsignaPropiedad(this, nameof(HoraFin), DefEvento.GetValorOpcion("stop_time"), "HH:mm");
                // The stop trigger is read only when a stop input code is present. Without one,
                // CondiciónDesactivación keeps its OPEN default.
                if (!string.IsNullOrEmpty(DefEvento.GetValorOpcion("stop_input"))) {
                    EntradaDesactivación = EntradasPosibles.First(D => DefEvento.GetValorOpcion("stop_input") == D.Codigo);
                    if (EntradaDesactivación!=null) {
                        Conversiones.AsignaPropiedad(this, nameof(CondiciónDesactivación), DefEvento.GetValorOpcion("stop_trigger"), "");
                    }
                }

                // Message fields are read for every event type, and ToUCI_Section writes them back
                // for every type whenever they are non-empty.
                DinDonInicial = DefEvento.GetValorOpcion("message_dindon");
                Mensajes[0] = DefEvento.GetValorOpcion("message_1");
                Mensajes[1] = DefEvento.GetValorOpcion("message_2");
                Mensajes[2] = DefEvento.GetValorOpcion("message_3");
                Mensajes[3] = DefEvento.GetValorOpcion("message_4");
                // A missing or non-numeric wait leaves the existing value, which is 0 for a new
                // array, and ToUCI_Section then omits it.
                if (int.TryParse(DefEvento.GetValorOpcion("message_1_wait"), out int dato)) { Esperas[0] = dato; }
                if (int.TryParse(DefEvento.GetValorOpcion("message_2_wait"), out dato)) { Esperas[1] = dato; }
                if (int.TryParse(DefEvento.GetValorOpcion("message_3_wait"), out dato)) { Esperas[2] = dato; }
                DinDonFinal = DefEvento.GetValorOpcion("message_dindon_stop");

                // Only zones 1 to 8 are accepted. For example, "0", "9" or "x" are ignored, and
                // "8" sets index 7.
                foreach (string num in DefEvento.GetList("zone_out")) {
                    if (int.TryParse(num, out dato) && dato > 0 && dato < 9) { SalidasActivasTipoMensaje[dato - 1] = true; }
                }
                Conversiones.AsignaPropiedad(this, nameof(UbicaciónSalida), DefEvento.GetValorOpcion("output_local"), "");
                if (!string.IsNullOrEmpty(DefEvento.GetValorOpcion("output_relayout"))) {
                    // The local relay output is looked up in SalidasPosibles by Codigo, such as
                    // "RELAY_OUT" or "1".
                    SalidaLocal = SalidasPosibles.First(S => S.Codigo == DefEvento.GetValorOpcion("output_relayout"));
                }

                ModeloEquipoRemoto = DefEvento.GetValorOpcion("remote_type");
                UrlEquipoRemoto = DefEvento.GetValorOpcion("remote_slave");
                PasswordEquipoRemoto = DefEvento.GetValorOpcion("remote_password");
                // Both keys resolve into the same property. When a section holds both, the
                // remote_output_1113 value read next replaces the 1111 one.
                if (!string.IsNullOrEmpty(DefEvento.GetValorOpcion("remote_output_1111"))) { SalidaEquipoRemoto = SalidasPosibles.First(S => S.Codigo == DefEvento.GetValorOpcion("remote_output_1111")); }
                if (!string.IsNullOrEmpty(DefEvento.GetValorOpcion("remote_output_1113"))) { SalidaEquipoRemoto = SalidasPosibles.First(S => S.Codigo == DefEvento.GetValorOpcion("remote_output_1113")); }

                // The relay state is taken from the section only for OUTPUT events. For other
                // types it stays at its ON default.
                if (Tipo == TiposEvento.OUTPUT) { Conversiones.AsignaPropiedad(this, nameof(EstadoSalida), DefEvento.GetValorOpcion("output_relay_state"), ""); }
                Conversiones.AsignaPropiedad(this, nameof(TiempoEstadoSalida), DefEvento.GetValorOpcion("output_relay_time"), "");

                // Playlist, radio and command values are read whatever the type, but ToUCI_Section
                // writes each group only for its matching type.
                Conversiones.AsignaPropiedad(this, nameof(AcciónPlayList), DefEvento.GetValorOpcion("playlist_action"), "");
                PlayList = DefEvento.GetValorOpcion("playlist_file");

                Conversiones.AsignaPropiedad(this, nameof(AcciónRadio), DefEvento.GetValorOpcion("icecast_action"), "");
                Estacion = DefEvento.GetValorOpcion("station");

                Comando = DefEvento.GetValorOpcion("command");
            }
        }

        /// <summary>
        /// Plain auto-properties that do not raise PropertyChanged, unlike every property below.
        /// </summary>
        public IdsModelo Modelo { get; set; }
        public ModosTrabajo ModoTrabajo { get; set; }

        #endregion ################################################################################

        #region Eventos PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged; //Evento que lanza la notificación de una propiedad cambiada.
        /// <summary>
        /// CallerMemberName fills in the name of the calling property setter. Setters call this
        /// only after a value changes, and arrays and lists are compared by reference, so editing
        /// an element in place (for example DiasSemana[2] = true) raises no notification.
        /// </summary>
        protected virtual void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }
        #endregion ################################################################################

        #region Propiedades
        public string Nombre {
            get { return mNombre; }
            set { if (mNombre != value) { mNombre = value; NotifyPropertyChanged(); } }
        }
        private string mNombre;
        public bool Enabled {
            get { return mEnabled; }
            set { if (mEnabled != value) { mEnabled = value; NotifyPropertyChanged(); } }
        }
        public TiposEvento Tipo {
            get { return mTipo; }
            set { 
                if (mTipo != value) {
                    // A negative priority is raised to 0 before the type changes, so a MESSAGE
                    // event never keeps the -1 given to other types.
                    if (value == TiposEvento.MESSAGE && PrioridadMensaje < 0) { PrioridadMensaje = 0; }
                    mTipo = value; 
                    NotifyPropertyChanged(); 
                }
            }
        }
        public int PrioridadMensaje {
            get { return mPrioridadMensaje; }
            set { if (mPrioridadMensaje != value) { mPrioridadMensaje = value; NotifyPropertyChanged(); } }
        }

        public LogicasActivacion LogicaActivacion {
            get { return mLogicaActivacion; }
            set { 
                if (mLogicaActivacion != value) { 
                    mLogicaActivacion = value;
                    // Switching to AND gives the second trigger an OPENED default if it had none,
                    // and switching to OR gives the main trigger OPEN if it had none. These nested
                    // setters raise their own notifications before this property's notification.
                    if (value == LogicasActivacion.AND) {
                        if (!CondiciónActivaciónAND.HasValue) { CondiciónActivaciónAND = CondicionesActivación.OPENED; }
                    }
                    if (value == LogicasActivacion.OR) {
                        if (!CondiciónActivación.HasValue) { CondiciónActivación = CondicionesActivación.OPEN; }
                    }
                    NotifyPropertyChanged(); 
                }
            }
        }
        public DefIO EntradaActivación {
            get { return mEntradaActivación; }
            set { if (mEntradaActivación != value) { mEntradaActivación = value; NotifyPropertyChanged(); } }
        }
        public CondicionesActivación? CondiciónActivación {
            get { return mCondiciónActivación; }
            set { if (mCondiciónActivación != value) { mCondiciónActivación = value; NotifyPropertyChanged(); } }
        }
        /// <summary>
        /// Used only when LogicaActivacion is AND, both in ToUCI_Section and in the setter default
        /// above.
        /// </summary>
        public CondicionesActivación? CondiciónActivaciónAND {
            get { return mCondiciónActivaciónAND; }
            set { if (mCondiciónActivaciónAND != value) { mCondiciónActivaciónAND = value; NotifyPropertyChanged(); } }
        }

        public int? IdxCalendario {
            get { return mIdxCalendario; }
            set { if (mIdxCalendario != value) { mIdxCalendario = value; NotifyPropertyChanged(); } }
        }
        public string NombreCalendario {
            get { return mNombreCalendario; }
            set { if (mNombreCalendario != value) { mNombreCalendario = value; NotifyPropertyChanged(); } }
        }
        /// <summary>
        /// Not filled by the constructor. Until a caller assigns it, SimulaActivaciones applies no
        /// calendar filter, even when NombreCalendario is set.
        /// </summary>
        public CalendarioEventos Calendario {
            get { return mCalendario; }
            set { if (mCalendario != value) { mCalendario = value; NotifyPropertyChanged(); } }
        }
        public int? Año {
            get { return mAño; }
            set { if (mAño != value) { mAño = value; NotifyPropertyChanged(); } }
        }
        public int? Mes {
            get { return mMes; }
            set { if (mMes != value) { mMes = value; NotifyPropertyChanged(); } }
        }
        /// <summary>
        /// Replacing the list notifies listeners, but Add or Remove on the current list does not.
        /// </summary>
        public List<int> DiasMes {
            get { return mDiasMes; }
            set { if (mDiasMes != value) { mDiasMes = value; NotifyPropertyChanged(); } }
        }
        public bool[] DiasSemana {
            get { return mDiasSemana; }
            set { if (mDiasSemana != value) { mDiasSemana = value; NotifyPropertyChanged(); } }
        }
        public List<DateTime> HorasActivación {
            get { return mHorasActivación; }
            set { if (mHorasActivación != value) { mHorasActivación = value; NotifyPropertyChanged(); } }
        }
        public int? IntervaloRepetición {
            get { return mIntervaloRepetición; }
            set { if (mIntervaloRepetición != value) { mIntervaloRepetición = value; NotifyPropertyChanged(); } }
        }
        public int? NúmeroRepeticiones {
            get { return mNúmeroRepeticiones; }
            set { if (mNúmeroRepeticiones != value) { mNúmeroRepeticiones = value; NotifyPropertyChanged(); } }
        }
        /// <summary>
        /// A null value or DateTime.MinValue means there is no stop time, and ToUCI_Section omits
        /// the key in both cases.
        /// </summary>
        public DateTime? HoraFin {
            get { return mHoraFin; }
            set { if (mHoraFin != value) { mHoraFin = value; NotifyPropertyChanged(); } }
        }
        public DefIO EntradaDesactivación {
            get { return mEntradaDesactivación; }
            set { if (mEntradaDesactivación != value) { mEntradaDesactivación = value; NotifyPropertyChanged(); } }
        }
        public CondicionesDesactivación? CondiciónDesactivación {
            get { return mCondiciónDesactivación; }
            set { if (mCondiciónDesactivación != value) { mCondiciónDesactivación = value; NotifyPropertyChanged(); } }
        }
        public string DinDonInicial {
            get { return mDinDonInicial; }
            set { if (mDinDonInicial != value) { mDinDonInicial = value; NotifyPropertyChanged(); } }
        }
        /// <summary>
        /// Keep the length at NumMaxMensajes, because ToUCI_Section indexes up to NumMaxMensajes-1
        /// without checking.
        /// </summary>
        public string[] Mensajes {
            get { return mMensajes; }
            set { if (mMensajes != value) { mMensajes = value; NotifyPropertyChanged(); } }
        }
        public int[] Esperas {
            get { return mEsperas; }
            set { if (mEsperas != value) { mEsperas = value; NotifyPropertyChanged(); } }
        }
        public string DinDonFinal {
            get { return mDinDonFinal; }
            set { if (mDinDonFinal != value) { mDinDonFinal = value; NotifyPropertyChanged(); } }
        }
        /// <summary>
        /// Keep the length at 8, because ToUCI_Section loops over indices 0 to 7.
        /// </summary>
        public bool[] SalidasActivasTipoMensaje{
            get { return mSalidasActivasTipoMensaje; }
            set { if (mSalidasActivasTipoMensaje != value) { mSalidasActivasTipoMensaje = value; NotifyPropertyChanged(); } }
        }
        public UbicacionesSalida? UbicaciónSalida {
            get { return mUbicaciónSalida; }
            set { if (mUbicaciónSalida != value) { mUbicaciónSalida = value; NotifyPropertyChanged(); } }
        }
        public DefIO SalidaLocal {
            get { return mSalidaLocal; }
            set { if (mSalidaLocal != value) { mSalidaLocal = value; NotifyPropertyChanged(); } }
        }
        public string ModeloEquipoRemoto {
            get { return mModeloEquipoRemoto; }
            set { if (mModeloEquipoRemoto != value) { mModeloEquipoRemoto = value; NotifyPropertyChanged(); } }
        }
        public string UrlEquipoRemoto {
            get { return mUrlEquipoRemoto; }
            set { if (mUrlEquipoRemoto != value) { mUrlEquipoRemoto = value; NotifyPropertyChanged(); } }
        }
        public string PasswordEquipoRemoto {
            get { return mPasswordEquipoRemoto; }
            set { if (mPasswordEquipoRemoto != value) {mPasswordEquipoRemoto = value; NotifyPropertyChanged(); } }
        }
        /// <summary>
        /// Which key this is saved under depends on ModeloEquipoRemoto when the section is written.
        /// </summary>
        public DefIO SalidaEquipoRemoto {
            get { return mSalidaEquipoRemoto; }
            set { if (mSalidaEquipoRemoto != value) { mSalidaEquipoRemoto = value; NotifyPropertyChanged(); } }
        }
        public EstadosSalida? EstadoSalida {
            get { return mEstadoSalida; }
            set { if (mEstadoSalida != value) { mEstadoSalida = value; NotifyPropertyChanged(); } }
        }
        public int TiempoEstadoSalida {
            get { return mTiempoEstadoSalida; }
            set { if (mTiempoEstadoSalida != value) { mTiempoEstadoSalida = value; NotifyPropertyChanged(); } }
        }
        public AccionesPlaylist? AcciónPlayList {
            get { return mAcciónPlayList; }
            set { if (mAcciónPlayList != value) { mAcciónPlayList = value; NotifyPropertyChanged(); } }
        }
        public string PlayList {
            get { return mPlayList; }
            set { if (mPlayList != value) { mPlayList = value; NotifyPropertyChanged(); } }
        }
        public AccionesRadio? AcciónRadio {
            get { return mAcciónRadio; }
            set { if (mAcciónRadio != value) { mAcciónRadio = value; NotifyPropertyChanged(); } }
        }
        public string Estacion {
            get { return mEstacion; }
            set { if (mEstacion != value) { mEstacion = value; NotifyPropertyChanged(); } }
        }
        public string Comando {
            get { return mComando; }
            set { if (mComando != value) { mComando = value; NotifyPropertyChanged(); } }
        }
        #endregion ################################################################################

        #region Funciones
        /// <summary>
        /// Builds a new section each time, using the same keys the constructor reads, so a parse
        /// followed by a write keeps the recognised options. Empty strings, null values and
        /// all-false flag arrays are omitted rather than written as empty options.
        /// </summary>
        public UCI_Section ToUCI_Section() {
            UCI_Section SecEvento = new UCI_Section() { Type = "sequence" };
            SecEvento.AñadeOpcion("name", Nombre);
            SecEvento.AñadeOpcion("enabled", Enabled ? "1" : "0");
            // Desconocido falls into the default case and is written as "MESSAGE". Its priority is
            // not written, because the check below requires Tipo to be MESSAGE.
            switch (Tipo) { 
                case TiposEvento.MESSAGE: { SecEvento.AñadeOpcion("type", "MESSAGE"); } break;
                case TiposEvento.OUTPUT: { SecEvento.AñadeOpcion("type", "OUTPUT"); } break;
                case TiposEvento.PLAYLIST: { SecEvento.AñadeOpcion("type", "PLAYLIST"); } break;
                case TiposEvento.I_RADIO: { SecEvento.AñadeOpcion("type", "I_RADIO"); } break;
                case TiposEvento.COMMAND_VOLUMEN: { SecEvento.AñadeOpcion("type", "COMMAND"); } break;
                case TiposEvento.COMMAND_OTRO: { SecEvento.AñadeOpcion("type", "COMMAND"); } break;
                default: { SecEvento.AñadeOpcion("type", "MESSAGE"); } break;
            }
            if (Tipo==TiposEvento.MESSAGE) { SecEvento.AñadeOpcion("priority",PrioridadMensaje.ToString()); }

            // The logic is always written as the enum name. ONLY_TIME drops the input and trigger
            // keys, and ONLY_INPUT drops the calendar and date keys.
            SecEvento.AñadeOpcion("start_logic", LogicaActivacion.ToString());
            if (LogicaActivacion != LogicasActivacion.ONLY_TIME) {
                if (EntradaActivación != null) { SecEvento.AñadeOpcion("start_input", EntradaActivación.Codigo); }
                if (CondiciónActivación != null) { SecEvento.AñadeOpcion("start_trigger", CondiciónActivación.ToString()); }
                // The second trigger is written only for AND logic, even if a value is left over
                // from an earlier switch to AND.
                if (LogicaActivacion == LogicasActivacion.AND && CondiciónActivaciónAND != null) {
                    SecEvento.AñadeOpcion("start_trigger_and", CondiciónActivaciónAND.ToString());
                }
            }
            if (LogicaActivacion!=LogicasActivacion.ONLY_INPUT) {
                if (!string.IsNullOrEmpty(NombreCalendario)) { SecEvento.AñadeOpcion("calendar_name", NombreCalendario); }
                if (Año.HasValue) { SecEvento.AñadeOpcion("start_year", Año.ToString()); }
                // The month is padded to two digits, so 3 is written as "03".
                if (Mes.HasValue) { SecEvento.AñadeOpcion("start_month", $"{Mes:00}"); }
                if (DiasSemana.Any(d=>d)) {
                    string[] ssDias = new string[] {"sun","mon","tue","wed","thu","fri","sat" };
                    // The list is registered in Lists under its name before any element is added
                    // to it, and only when at least one weekday flag is set.
                    SecEvento.Lists.Add("start_weekday", new UCI_List() { Name = "start_weekday" });
                    for (int i = 0; i < 7; i++) {
                        // Days are written from Sunday to Saturday in index order. For example,
                        // flags at indices 1 and 5 emit "mon" then "fri".
                        if (DiasSemana[i]) { SecEvento.AñadeElementoLista("start_weekday", ssDias[i]); }
                    }
                }
                if (DiasMes!=null && DiasMes.Count>0) {
                    SecEvento.Lists.Add("start_day", new UCI_List() {Name="start_day"});
                    foreach (int dia in DiasMes) { SecEvento.AñadeElementoLista("start_day", $"{dia:00}"); }
                }
                if (HorasActivación!=null && HorasActivación.Count>0) {
                    SecEvento.Lists.Add("start_time", new UCI_List() { Name = "start_time" });
                    // Only the hour and minute are written. For example, an entry at 7:05 is
                    // written as "07:05".
                    foreach (DateTime hora in HorasActivación) { SecEvento.AñadeElementoLista("start_time", $"{hora:HH:mm}"); } 
                }
            }
            if (IntervaloRepetición != null) { SecEvento.AñadeOpcion("repeat_minutes",IntervaloRepetición.ToString()); }
            if (NúmeroRepeticiones!=null) { SecEvento.AñadeOpcion("repeat_times", NúmeroRepeticiones.ToString()); }
            if (HoraFin!=null && HoraFin!=DateTime.MinValue) { SecEvento.AñadeOpcion("stop_time", $"{HoraFin.Value:HH:mm}"); }
            // The stop trigger is written only together with a stop input, which mirrors how the
            // constructor reads it.
            if (EntradaDesactivación !=null) {
                SecEvento.AñadeOpcion("stop_input", EntradaDesactivación.Codigo);
                if (CondiciónDesactivación.HasValue) { SecEvento.AñadeOpcion("stop_trigger", CondiciónDesactivación.ToString()); }
            }

            if (!string.IsNullOrEmpty(DinDonInicial)) { SecEvento.AñadeOpcion("message_dindon", DinDonInicial); }
            // Empty message slots are skipped, so message_1 and message_3 can appear without
            // message_2. Their positions still match the array indices.
            for (int i = 0; i < NumMaxMensajes; i++) { if (!string.IsNullOrEmpty(Mensajes[i])) { SecEvento.AñadeOpcion($"message_{i+1}", Mensajes[i]); } }
            for (int i = 0; i < NumMaxMensajes-1; i++) { if (Esperas[i]>0) { SecEvento.AñadeOpcion($"message_{i+1}_wait", Esperas[i].ToString()); } }
            if (!string.IsNullOrEmpty(DinDonFinal)) { SecEvento.AñadeOpcion("message_dindon_stop", DinDonFinal); }
            // Zones are written as 1-based numbers. For example, flags at indices 0 and 3 give the
            // list "1", "4".
            if (SalidasActivasTipoMensaje.Any(s=>s)) {
                SecEvento.Lists.Add("zone_out", new UCI_List() { Name = "zone_out" });
                for (int i = 0; i < 8; i++) { if (SalidasActivasTipoMensaje[i]) { SecEvento.AñadeElementoLista("zone_out",$"{i+1}"); } }
            }

            // Local and remote output settings are written only for OUTPUT events, even though the
            // constructor reads most of them for every type.
            if (Tipo==TiposEvento.OUTPUT) { 
                if (UbicaciónSalida.HasValue) { SecEvento.AñadeOpcion("output_local", UbicaciónSalida.ToString()); }
                if (SalidaLocal!=null) { SecEvento.AñadeOpcion("output_relayout", SalidaLocal.Codigo); }

                if (!string.IsNullOrEmpty(ModeloEquipoRemoto)) { SecEvento.AñadeOpcion("remote_type", ModeloEquipoRemoto); }
                if (!string.IsNullOrEmpty(UrlEquipoRemoto)) { SecEvento.AñadeOpcion("remote_slave", UrlEquipoRemoto); }
                if (!string.IsNullOrEmpty(PasswordEquipoRemoto)) { SecEvento.AñadeOpcion("remote_password", PasswordEquipoRemoto); }
                if (SalidaEquipoRemoto!=null) {
                    // The remote model text decides the key: exactly "1113" writes
                    // remote_output_1113, and any other value, including empty, writes
                    // remote_output_1111.
                    if (ModeloEquipoRemoto == "1113") { SecEvento.AñadeOpcion("remote_output_1113", SalidaEquipoRemoto.Codigo); }
                    else { SecEvento.AñadeOpcion("remote_output_1111", SalidaEquipoRemoto.Codigo); }
                }
                if (EstadoSalida.HasValue) { SecEvento.AñadeOpcion("output_relay_state",EstadoSalida.ToString()); }
                if (TiempoEstadoSalida > 0) { SecEvento.AñadeOpcion("output_relay_time", TiempoEstadoSalida.ToString()); }
            }
            
            // Each action group is written only for its matching type. Values set on other types
            // stay in memory but are not saved.
            if (Tipo == TiposEvento.PLAYLIST) {
                if (AcciónPlayList.HasValue) { SecEvento.AñadeOpcion("playlist_action", AcciónPlayList.ToString()); }
                if (!string.IsNullOrEmpty(PlayList)) { SecEvento.AñadeOpcion("playlist_file", PlayList); }
            }
            if (Tipo == TiposEvento.I_RADIO) {
                if (AcciónRadio.HasValue) { SecEvento.AñadeOpcion("icecast_action", AcciónRadio.ToString()); }
                if (!string.IsNullOrEmpty(Estacion)) { SecEvento.AñadeOpcion("station", Estacion); }
            }
            // Both command subtypes write the same key. The subtype is found again from the
            // command text when the section is read back.
            if (Tipo == TiposEvento.COMMAND_VOLUMEN || Tipo==TiposEvento.COMMAND_OTRO) {
                if (!string.IsNullOrEmpty(Comando)) { SecEvento.AñadeOpcion("command", Comando); }
            }
            return SecEvento;
        }

        /// <summary>
        /// Compares names without regard to case by upper-casing both sides, so "relay_out" finds
        /// RELAY_OUT. NombreSalida must not be null. Returns null when there is no match.
        /// </summary>
        public static DefIO GetDefinicionSalida(string NombreSalida) { return SalidasPosibles.FirstOrDefault(s => s.Nombre.ToUpper() == NombreSalida.ToUpper()); }
        /// <summary>
        /// Exact comparison on NombreTraducido. Returns null when no output matches.
        /// </summary>
        public static DefIO GetDefinicionSalidaPorNombreTraducido(string NombreTraducido) { return SalidasPosibles.FirstOrDefault(s => s.NombreTraducido== NombreTraducido); }

        /// <summary>Calcula las próximas horas de activación del Evento.</summary>
        /// <param name="InicioSimulacion">Punto de partida de la simulación.</param>
        /// <param name="MaxDiasSimulacion">Número máximo de días a simular.</param>
        /// <param name="MaxActivaciones">Número máximo de activaciones a calcular.</param>
        /// <returns>Lista con los instantes en los que se activaría el Evento</returns>
        public List<DateTime> SimulaActivaciones(DateTime InicioSimulacion, int MaxDiasSimulacion, int MaxActivaciones) {
            // Stays null when no simulated day passes the filters, so callers get null rather than
            // an empty list.
            List<DateTime> activaciones = null;
            int nActivaciones = 0;
            int nDias = 0;
            DateTime Fecha = InicioSimulacion;

            // Sorts the stored list in place, changing the object's own order. This makes each
            // day's instants come out in time order, so the earliest ones are kept when the limit
            // cuts a day short.
            if (HorasActivación != null) { HorasActivación.Sort(); }

            // Only the date part of InicioSimulacion is used. On the first day, configured hours
            // earlier than its time of day are still produced.
            do { 
                
                #region Comprueba el acceso por calendario
                bool Accede = true;

                if (Calendario != null) {
                    // A calendar day counts only if it is Incluido and matches year, month and
                    // day, and then its Activado flag decides. A date with no matching entry is
                    // rejected.
                    Dia diaCal = Calendario.Dias.FirstOrDefault(d => d.Incluido && d.Año == Fecha.Year && d.Mes == Fecha.Month && d.DiaMes == Fecha.Day);
                    if (diaCal!=null) {
                        Accede = diaCal.Activado;
                    }
                    else { Accede = false; }
                }
                if (Accede) {
                    // Each filter below runs only while the date is still accepted, so the first
                    // failing filter settles the result for that day.
                    if (Año.HasValue) {
                        if (Año != Fecha.Year) { Accede = false; }
                    }
                }
                if (Accede) {
                    if (Mes.HasValue) {
                        if (Mes != Fecha.Month) { Accede = false; }
                    }
                }
                if (Accede && DiasSemana!=null) {
                    // Weekday filtering applies only when at least one flag is set. For example,
                    // with flags for mon and fri, a Wednesday is rejected and a Friday passes.
                    if (!DiasSemana.All(x=> !x)) {
                        if (!DiasSemana[(int)Fecha.DayOfWeek]) { Accede = false; }
                    }
                }
                // An empty day list means any day of the month is accepted.
                if (Accede && DiasMes != null && DiasMes.Count > 0) {
                    if (!DiasMes.Contains(Fecha.Day)) { Accede = false; }
                }
                #endregion
                if (Accede) {
                    if (activaciones == null) { activaciones = new List<DateTime>();  }
                    if (HorasActivación != null && HorasActivación.Count > 0) {
                        // The break leaves only this loop, and the outer loop then stops on the
                        // count. For example, with hours 08:00 and 13:00, a limit of 3 and two
                        // accepted days, the result is day1 08:00, day1 13:00, day2 08:00.
                        foreach (DateTime hora in HorasActivación) { 
                            activaciones.Add(new DateTime(Fecha.Year,Fecha.Month,Fecha.Day,hora.Hour,hora.Minute,0));
                            nActivaciones++;
                            if (nActivaciones == MaxActivaciones) { break; }
                        }
                    }
                    else {
                        // With no configured hours, the first accepted day is filled with one
                        // instant per minute from midnight until the limit. For example, a limit
                        // of 5 gives 00:00 to 00:04, and a limit above 1440 runs past midnight
                        // into the next date.
                        DateTime Proximo = new DateTime(Fecha.Year, Fecha.Month, Fecha.Day, 0, 0, 0);
                        while (nActivaciones < MaxActivaciones) {
                            activaciones.Add(Proximo);
                            Proximo = Proximo.AddMinutes(1);
                            nActivaciones++;
                        }
                    }
                }
                
                // Pasa el día siguiente
                if (nActivaciones < MaxActivaciones) {
                    // The date advances only when more activations are needed. nDias counts the
                    // days examined, so MaxDiasSimulacion 1 checks the start date alone.
                    Fecha = Fecha.AddDays(1);
                    nDias++;
                }
            } while (nActivaciones < MaxActivaciones && nDias < MaxDiasSimulacion);
          
            // The list may hold fewer than MaxActivaciones entries when the day limit ends the
            // search first.
            return activaciones;
        }
        #endregion ################################################################################

        #region Listas Globales
        /// <summary>
        /// Static and shared by every Evento. Codigo is the text stored in the section, so IN_1 to
        /// IN_8 use "1" to "8" and the virtual EVENT_n entries use n+8, giving "9" to "16".
        /// </summary>
        public static List<DefIO> EntradasPosibles { get; } = new List<DefIO>() { 
            new DefIO() { Nombre = "RELAY_IN", EsVirtual = false,Codigo="RELAY_IN", ModelosAplicables = {IdsModelo.Mod_1111,IdsModelo.Mod_1113, IdsModelo.Mod_1601, IdsModelo.Mod_10205, IdsModelo.Mod_136X, IdsModelo.Mod_10206 } },
            new DefIO() { Nombre = "PIN_IN", EsVirtual = false,Codigo="PIN_IN", ModelosAplicables = {IdsModelo.Mod_1111, IdsModelo.Mod_1113, IdsModelo.Mod_10205, IdsModelo.Mod_136X, IdsModelo.Mod_10206 } },
            new DefIO() { Nombre = "IN_1", EsVirtual = false,Codigo="1", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "IN_2", EsVirtual = false,Codigo="2", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "IN_3", EsVirtual = false,Codigo="3", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "IN_4", EsVirtual = false,Codigo="4", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "IN_5", EsVirtual = false,Codigo="5", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "IN_6", EsVirtual = false,Codigo="6", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "IN_7", EsVirtual = false,Codigo="7", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "IN_8", EsVirtual = false,Codigo="8", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "EVENT_1", EsVirtual = true,Codigo="9", ModelosAplicables = DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_2", EsVirtual = true,Codigo="10", ModelosAplicables = DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_3", EsVirtual = true,Codigo="11", ModelosAplicables = DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_4", EsVirtual = true,Codigo="12", ModelosAplicables = DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_5", EsVirtual = true,Codigo="13", ModelosAplicables = DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_6", EsVirtual = true,Codigo="14", ModelosAplicables = DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_7", EsVirtual = true,Codigo="15", ModelosAplicables = DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_8", EsVirtual = true,Codigo="16", ModelosAplicables = DefModelos.ConProgramador }
        };

        /// <summary>
        /// Outputs follow the same coding as the inputs, and EVENT_1 to EVENT_8 share codes "9" to
        /// "16" with the input catalog. The two catalogs hold separate objects, so an input and an
        /// output with the same code are different references.
        /// </summary>
        public static List<DefIO> SalidasPosibles { get; } = new List<DefIO>() {
            new DefIO() { Nombre = "RELAY_OUT", EsVirtual = false, Codigo = "RELAY_OUT",ModelosAplicables=DefModelos.ConProgramador},
            new DefIO() { Nombre = "ZONE", EsVirtual = false, Codigo = "ZONE",ModelosAplicables=DefModelos.ConProgramador},
            new DefIO() { Nombre = "OUT_1", EsVirtual = false, Codigo = "1", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "OUT_2", EsVirtual = false, Codigo = "2", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "OUT_3", EsVirtual = false, Codigo = "3", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "OUT_4", EsVirtual = false, Codigo = "4", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "OUT_5", EsVirtual = false, Codigo = "5", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "OUT_6", EsVirtual = false, Codigo = "6", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "OUT_7", EsVirtual = false, Codigo = "7", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "OUT_8", EsVirtual = false, Codigo = "8", ModelosAplicables = {IdsModelo.Mod_1113 } },
            new DefIO() { Nombre = "EVENT_1", EsVirtual = true, Codigo = "9", ModelosAplicables = DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_2", EsVirtual = true, Codigo = "10",ModelosAplicables=DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_3", EsVirtual = true, Codigo = "11",ModelosAplicables=DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_4", EsVirtual = true, Codigo = "12",ModelosAplicables=DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_5", EsVirtual = true, Codigo = "13",ModelosAplicables=DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_6", EsVirtual = true, Codigo = "14",ModelosAplicables=DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_7", EsVirtual = true, Codigo = "15",ModelosAplicables=DefModelos.ConProgramador },
            new DefIO() { Nombre = "EVENT_8", EsVirtual = true, Codigo = "16",ModelosAplicables=DefModelos.ConProgramador }
        };
        #endregion ################################################################################

    }
}
