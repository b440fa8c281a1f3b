/*
 * Shows a dialog that lays out one month of an event as a grid of seven-column weeks, so the user
 * can toggle which day numbers the event uses. The constructor reads the event's month, year,
 * selected days and calendar. From them it builds the heading, the weekday headers ordered from
 * the current culture's first day of the week, and one DiaMesEvento per cell. Toggles from the
 * command or the mark-all button set DatosCambiados. Window_Closing uses that flag to decide
 * whether to ask before discarding, and Cancelado records how the window was left.
 */
using ZALREBEX.Avisos;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZALREBEX.Equipo.Config.View
{
    /// <summary>
    /// Lógica de interacción para DialogoConfigEventoDiasMes.xaml
    /// </summary>
    public partial class DialogoConfigEventoDiasMes : Window, INotifyPropertyChanged
    {
        #region Datos público
        public string Titulo
        {
            get
            {
                // The resource string is used as a format with NombreEvento as its argument and is
                // rebuilt on every read, which is why NombreEvento's setter also raises the change
                // for Titulo.
                return String.Format(Properties.DialogoConfigEvento.TituloEditorDiasMes, NombreEvento);
            }
        }

        string mNombreEvento = "";
        public string NombreEvento
        {
            get
            {
                return mNombreEvento;
            }
            set
            {
                if (mNombreEvento != value)
                {
                    mNombreEvento = value;
                    NotifyPropertyChanged("NombreEvento");
                    NotifyPropertyChanged("Titulo");
                }
            }
        }

        bool mMostrarDiasSemana = false;
        /// <summary>
        /// The constructor sets this to true only when both month and year are known, the same case
        /// in which HeadersDias is filled; otherwise the header row keeps its seven null names.
        /// </summary>
        public bool MostrarDiasSemana
        {
            get
            {
                return mMostrarDiasSemana;
            }
            set
            {
                if (mMostrarDiasSemana != value)
                {
                    mMostrarDiasSemana = value;
                    NotifyPropertyChanged("MostrarDiasSemana");
                }
            }
        }
        /// <summary>
        /// Semanas del mes, cada una con 7 días
        /// </summary>
        public ObservableCollection<SemanaEvento> Semanas { get; } = new ObservableCollection<SemanaEvento>();

        /// <summary>
        /// Encabezadas de los días de la semana
        /// para los números de los días
        /// </summary>
        public ObservableCollection<String> HeadersDias { get; } = new ObservableCollection<string>(new string[7]);

        #region Classes
        /// <summary>
        /// One cell of the month grid. NumDia stays null for the padding cells before day 1 and
        /// after the last day, and the mark-all button skips those cells.
        /// </summary>
        public class DiaMesEvento : INotifyPropertyChanged
        {
            int? mNumDia = null;
            public int? NumDia
            {
                get
                {
                    return mNumDia;
                }

                set
                {
                    if (mNumDia != value)
                    {
                        mNumDia = value;
                        NotifyPropertyChanged("NumDia");
                    }
                }
            }

            bool mSeleccionadoEnEvento = false;
            public bool SeleccionadoEnEvento
            {
                get
                {
                    return mSeleccionadoEnEvento;
                }

                set
                {
                    if (mSeleccionadoEnEvento != value)
                    {
                        mSeleccionadoEnEvento = value;
                        NotifyPropertyChanged("SeleccionadoEnEvento");
                    }
                }
            }

            bool mInhabilitadoEnCalendario = false;
            /// <summary>
            /// Derived from the calendar's weekday activity or, when a matching calendar day
            /// exists, from that day's own flags; it never changes SeleccionadoEnEvento.
            /// </summary>
            public bool InhabilitadoEnCalendario
            {
                get
                {
                    return mInhabilitadoEnCalendario;
                }
                set
                {
                    if (mInhabilitadoEnCalendario != value)
                    {
                        mInhabilitadoEnCalendario = value;
                        NotifyPropertyChanged("InhabilitadoEnCalendario");
                    }
                }
            }

            #region INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            #endregion
        }

        public class SemanaEvento
        {
            /// <summary>
            /// Starts as seven null slots so the constructor can assign by index; after
            /// construction every slot holds its own DiaMesEvento, so Dias[column] is never null.
            /// </summary>
            public ObservableCollection<DiaMesEvento> Dias { get; } = new ObservableCollection<DiaMesEvento>(new DiaMesEvento[] { null, null, null, null, null, null, null });

            public SemanaEvento()
            {
                for (int i = 0; i < 7; i++)
                {
                    Dias[i] = new DiaMesEvento();
                }
            }
        }
        #endregion
        #endregion
        #region Constructor
        /// <summary>
        /// Indexed by the numeric DayOfWeek value, Sunday being 0, so header columns are first
        /// rotated by the culture's first day before reading from this array.
        /// </summary>
        private string[] AbreviaturasDias = new string[] { ZALREBEX.Properties.Calendario.Abrev2Domingo,
                                                        ZALREBEX.Properties.Calendario.Abrev2Lunes,
                                                        ZALREBEX.Properties.Calendario.Abrev2Martes,
                                                        ZALREBEX.Properties.Calendario.Abrev2Miercoles,
                                                        ZALREBEX.Properties.Calendario.Abrev2Jueves,
                                                        ZALREBEX.Properties.Calendario.Abrev2Viernes,
                                                        ZALREBEX.Properties.Calendario.Abrev2Sabado };

        /// <summary>
        /// Construye la interfase
        /// </summary>
        public DialogoConfigEventoDiasMes(Eventos.Evento Evento)
        {
            InitializeComponent();

            // The check runs after InitializeComponent, so the window's components already exist
            // when the exception is thrown.
            if (Evento == null)
            {
                throw new Exception("El evento no puede ser nulo");
            }

            // Every column position below is an offset from this day; for example with Monday
            // first, column 0 is Monday and column 6 is Sunday.
            DayOfWeek PrimerDiaSemana = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

            #region Datos generales
            //mes y año
            int Mes = -1;
            int Año = -1;
            // The month comes from the event or, failing that, from a calendar holding exactly one
            // month; otherwise it stays -1, meaning unknown.
            if (Evento.Mes.HasValue)
            {
                Mes = Evento.Mes.Value;
            }
            else if (Evento.Calendario != null && Evento.Calendario.Meses.Count == 1)
            {
                Mes = Evento.Calendario.Meses[0].NumeroMes;
            }
            // The year is only looked up when the month is known, so Año is -1 whenever Mes is -1.
            // An event without its own year takes the year of the calendar month with the same
            // number, and only when exactly one such month exists.
            if (Mes != -1)
            {
                if (Evento.Año.HasValue)
                {
                    Año = Evento.Año.Value;
                }
                else if (Evento.Calendario != null && Evento.Calendario.Meses.Where(m => m.NumeroMes == Mes).Count() == 1)
                {
                    ZALREBEX.Equipo.Config.Calendarios.Mes mesCal = Evento.Calendario.Meses.Where(m => m.NumeroMes == Mes).FirstOrDefault();
                    if (mesCal != null)
                    {
                        Año = mesCal.Año;
                    }
                }
            }
            // Any value outside 1 to 12, including -1, leaves an empty heading, which
            // MostrarEncabezamiento then reports as hidden.
            switch (Mes)
            {
                case 1:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes1;
                    break;
                case 2:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes2;
                    break;
                case 3:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes3;
                    break;
                case 4:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes4;
                    break;
                case 5:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes5;
                    break;
                case 6:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes6;
                    break;
                case 7:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes7;
                    break;
                case 8:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes8;
                    break;
                case 9:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes9;
                    break;
                case 10:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes10;
                    break;
                case 11:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes11;
                    break;
                case 12:
                    Encabezamiento = ZALREBEX.Properties.Calendario.Mes12;
                    break;
                default:
                    Encabezamiento = "";
                    break;
            }
            // The year is appended after a hyphen only when it is known, and it can only be known
            // together with a month.
            if (Año != -1)
            {
                Encabezamiento += "-" + Año.ToString();
            }

            if (Mes != -1 && Año != -1)
            {
                for (Int32 i = 0; i < 7; i++)
                {
                    // Rotates to a Sunday-based index so header i names the weekday i places after
                    // the culture's first day; with Monday (1) first, i = 6 gives 7, wrapped to 0,
                    // Sunday.
                    Int32 Indice = (int)PrimerDiaSemana + i;
                    if (Indice > 6)
                    {
                        Indice -= 7;
                    }

                    HeadersDias[i] = AbreviaturasDias[Indice];
                }
                MostrarDiasSemana = true;
            }
            #endregion
            #region configurar días seleccionados
            Int32 SemanaActualDelMes = 0;

            Int32 DiaSemanaActualDelMes = 0;
            Int32 DiasEnMes = 0;
            if (Mes != -1 && Año != -1)
            {
                // Column of day 1 is its weekday minus the first weekday, wrapped into 0..6. With
                // Monday first and a month starting on Sunday, 0 - 1 = -1 becomes 6, so day 1 sits
                // in the last column.
                DiaSemanaActualDelMes = (int)new DateTime(Año, Mes, 1).DayOfWeek - (int)PrimerDiaSemana;
                if (DiaSemanaActualDelMes < 0)
                {
                    DiaSemanaActualDelMes += 7;
                }
                DiasEnMes = DateTime.DaysInMonth(Año, Mes);
            }
            else if (Mes != -1)
            {
                // Without a year, the day count uses the current year's length for that month,
                // except February, which always gets 29 so day 29 is offered.
                if (Mes != 2)
                {
                    DiasEnMes = DateTime.DaysInMonth(DateTime.Now.Year, Mes);
                }
                else
                {
                    DiasEnMes = 29;
                }
            }
            else
            {
                // With no month at all, 31 days are laid out starting in column 0, so in this case
                // and in the month-without-year case columns do not follow real weekdays.
                DiasEnMes = 31;
            }
            Semanas.Add(new SemanaEvento());
            for (Int32 Dia = 1; Dia <= DiasEnMes; Dia++)
            {
                DiaMesEvento DiaActual = Semanas[SemanaActualDelMes].Dias[DiaSemanaActualDelMes];
                DiaActual.NumDia = Dia;
                // A null or empty DiasMes, or a day absent from it, leaves the cell unselected.
                if (Evento.DiasMes != null && Evento.DiasMes.Count > 0 && Evento.DiasMes.Contains(Dia))
                {
                    DiaActual.SeleccionadoEnEvento = true;
                }
                #region Calendario
                if (Evento.Calendario != null)
                {
                    // Turns the column back into a Sunday-based index for DiaSemanaActivo; when
                    // month or year is unknown, column 0 is treated as the culture's first day.
                    Int32 DiaSem = DiaSemanaActualDelMes + (int)PrimerDiaSemana;
                    if (DiaSem > 6)
                    {
                        DiaSem -= 7;
                    }
                    DiaActual.InhabilitadoEnCalendario = !Evento.Calendario.DiaSemanaActivo[DiaSem];
                    // A day entry from the calendar is only searched when the exact year and month
                    // are known.
                    if (Mes != -1 && Año != -1)
                    {
                        ZALREBEX.Equipo.Config.Calendarios.Dia diaCalendario = Evento.Calendario.Dias.Where(d => d.Año == Año && d.Mes == Mes && d.DiaMes == Dia).FirstOrDefault();
                        if (diaCalendario != null)
                        {
                            // A specific calendar day overrides the weekday rule: it is disabled
                            // when not included, or when not activated unless ActivadoPorUsuario
                            // is exactly true, a null counting as not activated by the user.
                            DiaActual.InhabilitadoEnCalendario = !diaCalendario.Incluido || (!diaCalendario.Activado && diaCalendario.ActivadoPorUsuario != true);
                        }
                    }
                }
                #endregion
                // After column 6 the next day wraps to column 0 of a newly added week; when the
                // last day lands in column 6 this still appends a week whose cells all keep a null
                // NumDia.
                DiaSemanaActualDelMes++;
                if (DiaSemanaActualDelMes == 7)
                {
                    DiaSemanaActualDelMes = 0;
                    SemanaActualDelMes++;
                    Semanas.Add(new SemanaEvento());
                }
            }
            #endregion
        }
        #endregion
        #region Eventos

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Sets DatosCambiados on any property change raised by the sender, whatever the property.
        /// </summary>
        private void DiaSemEvento_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DatosCambiados = true;
        }
        /// <summary>
        /// Cambia el estado activado en el evento
        /// a un día en específico y actualiza el estado
        /// del día
        /// </summary>
        public Commands.RelayCommand CmdCambiarHabilitacionDia
        {
            get
            {
                if (mCmdCambiarHabilitacionDia == null)
                {
                    // Created on first read and reused afterwards. The command parameter is cast
                    // directly, so it must be the DiaMesEvento of the clicked cell. The toggle
                    // does not look at InhabilitadoEnCalendario, so days disabled by the calendar
                    // can still be selected.
                    mCmdCambiarHabilitacionDia = new Commands.RelayCommand(o =>
                    {
                        DiaMesEvento Dia = (DiaMesEvento)o;
                        Dia.SeleccionadoEnEvento = !Dia.SeleccionadoEnEvento;
                        DatosCambiados = true;
                    });
                }

                return mCmdCambiarHabilitacionDia;
            }
        }
        Commands.RelayCommand mCmdCambiarHabilitacionDia = null;
        string mEncabezamiento = null;
        public string Encabezamiento
        {
            get
            {
                return mEncabezamiento;
            }
            // Only the constructor sets the heading; each change also raises MostrarEncabezamiento
            // because that value is derived from it.
            private set
            {
                if (mEncabezamiento != value)
                {
                    mEncabezamiento = value;
                    NotifyPropertyChanged("Encabezamiento");
                    NotifyPropertyChanged("MostrarEncabezamiento");
                }
            }
        }
        /// <summary>
        /// True only when a heading was built, that is when the month is 1 to 12.
        /// </summary>
        public bool MostrarEncabezamiento
        {
            get
            {
                return !String.IsNullOrEmpty(Encabezamiento);
            }
        }

        bool mDatosCambiados = false;
        public bool DatosCambiados
        {
            get
            {
                return mDatosCambiados;
            }
            set
            {
                if (mDatosCambiados != value)
                {
                    mDatosCambiados = value;
                    NotifyPropertyChanged("DatosCambiados");
                }
            }
        }

        /// <summary>
        /// Null while no outcome is decided, false after accepting or after closing with no
        /// changes, and true after the user confirms discarding changes.
        /// </summary>
        bool? mCancelado = null;
        public bool? Cancelado
        {
            get
            {
                return mCancelado;
            }

            set
            {
                if (mCancelado != value)
                {
                    mCancelado = value;
                    NotifyPropertyChanged("Cancelado");
                }
            }
        }
        private void btnAceptar_Click(object sender, RoutedEventArgs e)
        {
            this.Cancelado = false;
            this.Close();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Leaves Cancelado null so Window_Closing decides the outcome, including asking for
            // confirmation when data changed.
            this.Cancelado = null;
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closes done through Aceptar skip this block because Cancelado is already false;
            // Cancelar and the window's own close button reach it.
            if (this.Cancelado == null)
            {
                if (DatosCambiados)
                {
                    if (Avisador.PreguntaBool(Properties.TextosGenerales.msgConfirmacionCerrar, true, this))
                    {
                        this.Cancelado = true;
                    }
                    else
                    {
                        // If the user declines, the close is stopped and Cancelado stays null, so
                        // the next close attempt asks again.
                        e.Cancel = true;
                    }
                }
                else
                {
                    this.Cancelado = false;
                }
            }
        }

        private void btnMarcarTodos_Click(object sender, RoutedEventArgs e)
        {
            #region contar seleccionados
            bool AlgunoNoSeleccionado = true;
            foreach (SemanaEvento Sem in Semanas)
            {
                // The flag stays true only while every cell in every week is unselected.
                AlgunoNoSeleccionado &= Sem.Dias.All(d => !d.SeleccionadoEnEvento);
            }
            #endregion
            // So the button selects every numbered day when none is selected, and clears all
            // selections when at least one is; padding cells with a null NumDia are never touched.
            if (AlgunoNoSeleccionado)
            {
                #region Seleccionar los que no lo estan
                foreach (SemanaEvento Sem in Semanas)
                {
                    foreach (DiaMesEvento Dia in Sem.Dias)
                    {
                        if (Dia.NumDia != null)
                        {
                            Dia.SeleccionadoEnEvento = true;
                        }
                    }
                }
                #endregion
            }
            else
            {
                #region Limpiar la selección
                foreach (SemanaEvento Sem in Semanas)
                {
                    foreach (DiaMesEvento Dia in Sem.Dias)
                    {
                        if (Dia.NumDia != null)
                        {
                            Dia.SeleccionadoEnEvento = false;
                        }
                    }
                }
                #endregion
            }
            // Set unconditionally, since either branch changes at least one numbered cell.
            DatosCambiados = true;
        }
        #endregion
    }
}
