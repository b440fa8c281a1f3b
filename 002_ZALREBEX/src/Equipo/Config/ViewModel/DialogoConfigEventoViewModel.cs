/*
 * Backs the dialog that edits one scheduler event by working on TmpEvento, a fresh Evento that
 * Inicializa builds from a UCI section. VMPadre must be set before Inicializa, because its
 * calendar list is what links the copy to its calendar by name. Inicializa must also run before
 * any setter or command, since all of them dereference TmpEvento. Combo lists come from enums, the
 * device model and the device's configurator. The text summaries are refreshed by hand after each
 * sub-dialog for week days, month days or hours closes, and a test command lists the next
 * activations the copy would produce.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using ZALREBEX.Commands;
using ZALREBEX.Equipo.Config.Calendarios;
using ZALREBEX.Equipo.Config.Eventos;
using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.Equipo.Config.View;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// ViewModel del diálogo de edición de un evento del programador. Se edita una copia (TmpEvento) que el
    /// programador toma si el diálogo se acepta (DatosGuardados).
    /// </summary>
    public class DialogoConfigEventoViewModel : DialogoConfigBaseViewModel
    {
        public override string LogId { get; } = "DiagCfgEvento";

        /// <summary>
        /// El programador de eventos que abre el diálogo; da la lista de calendarios
        /// </summary>
        public DialogoConfigProgramadorEventosViewModel VMPadre { get; set; }

        /// <summary>
        /// Set only by Inicializa; while it is null, EntradasPosibles and SalidasPosibles are empty
        /// and the message file lists are null.
        /// </summary>
        public EquipoBase Equipo { get; private set; }

        /// <summary>
        /// Copia del evento que se edita
        /// </summary>
        public Eventos.Evento TmpEvento { get; private set; }

        /// <summary>
        /// Null while VMPadre is unset; otherwise it is the parent's own collection, so both
        /// dialogs see the same calendars.
        /// </summary>
        public ObservableCollection<CalendarioEventos> Calendarios => VMPadre?.Calendarios;

        public CalendarioEventos Calendario
        {
            get => TmpEvento?.Calendario;
            set
            {
                // The object and its name are written together so the name, which Inicializa
                // matches on, stays in step; assigning null clears both, and the setter throws
                // before Inicializa.
                TmpEvento.Calendario = value;
                TmpEvento.NombreCalendario = value?.Nombre;
                NotifyPropertyChanged(nameof(Calendario));
            }
        }

        /// <summary>
        /// Posición de la lógica de activación en la lista de EnumeradorLogicasActivacion
        /// </summary>
        public int IdxLogicaActivacion
        {
            // The enum value is used directly as the list index, so the two agree only while
            // LogicasActivacion's values run 0, 1, 2… in list order; before Inicializa the index
            // is 0.
            get => TmpEvento != null ? (int)TmpEvento.LogicaActivacion : 0;
            set
            {
                TmpEvento.LogicaActivacion = (LogicasActivacion)value;
                NotifyPropertyChanged(nameof(IdxLogicaActivacion));
            }
        }

        /// <summary>
        /// Keeps only definitions whose ModelosAplicables contains the device's model id; a new
        /// list is built on every read.
        /// </summary>
        public List<DefIO> EntradasPosibles => Eventos.Evento.EntradasPosibles.Where(e => Equipo != null && e.ModelosAplicables.Contains(Equipo.Modelo.IdModelo)).ToList();
        public List<DefIO> SalidasPosibles => Eventos.Evento.SalidasPosibles.Where(s => Equipo != null && s.ModelosAplicables.Contains(Equipo.Modelo.IdModelo)).ToList();
        /// <summary>
        /// Static arrays of enum values for the dialog's combo boxes.
        /// </summary>
        public static Array CondicionesActivacion => Enum.GetValues(typeof(CondicionesActivación));
        public static Array CondicionesDesactivacion => Enum.GetValues(typeof(CondicionesDesactivación));
        public static Array UbicacionesSalida => Enum.GetValues(typeof(Eventos.UbicacionesSalida));
        public static Array EstadosSalida => Enum.GetValues(typeof(Eventos.EstadosSalida));
        public static Array AccionesPlaylist => Enum.GetValues(typeof(Eventos.AccionesPlaylist));
        public static Array AccionesRadio => Enum.GetValues(typeof(Eventos.AccionesRadio));
        /// <summary>
        /// A leading null, then the current year and the next nine: in year Y the list is null, Y …
        /// Y+9, eleven entries, and it moves with the clock.
        /// </summary>
        public static List<int?> Años => new int?[] { null }.Concat(Enumerable.Range(DateTime.Now.Year, 10).Select(a => (int?)a)).ToList();
        /// <summary>
        /// Null first, then months 1 to 12, thirteen entries in all.
        /// </summary>
        public static List<int?> Meses => new int?[] { null }.Concat(Enumerable.Range(1, 12).Select(m => (int?)m)).ToList();
        public List<string> FicherosMensaje => Equipo?.Configurador.FicherosMensaje;
        public List<string> FicherosDinDon => Equipo?.Configurador.FicherosDinDon;

        /// <summary>
        /// With no hours it shows the resource text for no hours; otherwise each hour is formatted
        /// HH:mm and joined, so two hours give "08:00, 20:30".
        /// </summary>
        public string TextoHoras => TmpEvento == null || TmpEvento.HorasActivación.Count == 0 ? Properties.DialogoConfigEvento.txtSinHoras
            : string.Join(", ", TmpEvento.HorasActivación.Select(h => h.ToString("HH:mm")));
        public string TextoDiasMes => TmpEvento == null ? "" : string.Join(", ", TmpEvento.DiasMes);
        /// <summary>
        /// Index 0 of DiasSemana is paired with the culture's first abbreviated day name, which in
        /// .NET is Sunday; with indexes 1 and 3 set, an English culture shows "Mon, Wed".
        /// </summary>
        public string TextoDiasSemana => TmpEvento == null ? "" : string.Join(", ", Enumerable.Range(0, 7).Where(i => TmpEvento.DiasSemana[i])
            .Select(i => System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[i]));

        #region Prueba de activación
        /// <summary>
        /// The test window starts today and spans up to 366 days and at most 50 activations, all
        /// passed unchanged to SimulaActivaciones.
        /// </summary>
        public DateTime FechaInicioPrueba { get; set; } = DateTime.Today;
        public int MaxDiasPrueba { get; set; } = 366;
        public int MaxNumActivaciones { get; set; } = 50;
        private List<string> mResultadosPrueba = new List<string> { Properties.DialogoConfigEvento.txtResultadoPruebaSinIniciar };
        public List<string> ResultadosPrueba
        {
            get => mResultadosPrueba;
            // The list is replaced rather than changed in place, and the notification makes the
            // view reload it.
            private set { mResultadosPrueba = value; NotifyPropertyChanged(nameof(ResultadosPrueba)); }
        }

        /// <summary>
        /// Calcula cuándo se activaría el evento (Evento.SimulaActivaciones)
        /// </summary>
        public RelayCommand CmdIniciarPrueba => mCmdIniciarPrueba ?? (mCmdIniciarPrueba = new RelayCommand(o =>
        {
            List<DateTime> Activaciones = TmpEvento.SimulaActivaciones(FechaInicioPrueba, MaxDiasPrueba, MaxNumActivaciones);
            // A null or empty result becomes a single "empty" message line; otherwise each
            // activation becomes one line that starts with the culture's short day name.
            ResultadosPrueba = (Activaciones == null || Activaciones.Count == 0) ? new List<string> { Properties.DialogoConfigEvento.txtResultadoPruebaVacio }
                : Activaciones.Select(a => a.ToString("ddd dd/MM/yyyy HH:mm")).ToList();
        }));
        private RelayCommand mCmdIniciarPrueba;
        #endregion

        #region Editores de días y horas
        public RelayCommand CmdEditarDiasSemana => mCmdEditarDiasSemana ?? (mCmdEditarDiasSemana = new RelayCommand(o =>
        {
            DialogoConfigEventoDiasSemana Dialogo = new DialogoConfigEventoDiasSemana { Owner = View, NombreEvento = TmpEvento.Nombre };
            // The dialog gets the calendar's active days only when a calendar is linked, alongside
            // the event's own days.
            if (TmpEvento.Calendario != null)
                Dialogo.DiasSeleccionadosEnCalendario = TmpEvento.Calendario.DiaSemanaActivo;
            Dialogo.DiasSeleccionadosEnEvento = TmpEvento.DiasSemana;
            Dialogo.ShowDialog();
            // Days are copied back only when the dialog was neither cancelled nor left unchanged;
            // the summary is refreshed either way.
            if (Dialogo.Cancelado == false && Dialogo.DatosCambiados)
                TmpEvento.DiasSemana = Dialogo.DiasSeleccionadosEnEvento;
            NotifyPropertyChanged(nameof(TextoDiasSemana));
        }));
        private RelayCommand mCmdEditarDiasSemana;

        public RelayCommand CmdEditarDiasMes => mCmdEditarDiasMes ?? (mCmdEditarDiasMes = new RelayCommand(o =>
        {
            DialogoConfigEventoDiasMes Dialogo = new DialogoConfigEventoDiasMes(TmpEvento) { Owner = View, NombreEvento = TmpEvento.Nombre };
            Dialogo.ShowDialog();
            // The list is rebuilt from the dialog's week grid: cells with no day number are
            // skipped and the selected numbers are taken in grid order, so ticking 1 and 15 gives
            // [1, 15].
            if (Dialogo.Cancelado == false && Dialogo.DatosCambiados)
                TmpEvento.DiasMes = Dialogo.Semanas.SelectMany(s => s.Dias).Where(d => d.NumDia.HasValue && d.SeleccionadoEnEvento).Select(d => d.NumDia.Value).ToList();
            NotifyPropertyChanged(nameof(TextoDiasMes));
        }));
        private RelayCommand mCmdEditarDiasMes;

        public RelayCommand CmdEditarHoras => mCmdEditarHoras ?? (mCmdEditarHoras = new RelayCommand(o =>
        {
            DialogoConfigEventoHorasViewModel VM = new DialogoConfigEventoHorasViewModel(TmpEvento);
            DialogoConfigEventoHoras Dialogo = new DialogoConfigEventoHoras { Owner = View, DataContext = VM };
            Dialogo.ShowDialog();
            // The hours dialog works on this same TmpEvento object; when it was accepted, this
            // dialog is marked changed as well.
            if (VM.DatosGuardados)
                DatosCambiados = true;
            NotifyPropertyChanged(nameof(TextoHoras));
        }));
        private RelayCommand mCmdEditarHoras;
        #endregion

        /// <summary>
        /// Crea la copia del evento a partir de su sección y la enlaza con su calendario
        /// </summary>
        public void Inicializa(EquipoBase Equipo, UCI_Section DefEvento, bool Nuevo)
        {
            this.Equipo = Equipo;
            // The copy is parsed from the section using the device's model id and mode.
            TmpEvento = new Eventos.Evento(Equipo.Modelo.IdModelo, Equipo.Modo, DefEvento);
            // Matched by name; when no calendar has that name, the link is set to null.
            if (Calendarios != null && !string.IsNullOrEmpty(TmpEvento.NombreCalendario))
                TmpEvento.Calendario = Calendarios.FirstOrDefault(c => c.Nombre == TmpEvento.NombreCalendario);
            // Subscribed after the calendar link, so linking does not count as a change, while
            // every later edit to the copy does.
            TmpEvento.PropertyChanged += (s, e) => DatosCambiados = true;
            // A new event starts as changed and an existing one as unchanged.
            DatosCambiados = Nuevo;
            Inicializado = true;
            // The empty name tells bindings that every property may have changed.
            NotifyPropertyChanged("");
        }
    }
}
