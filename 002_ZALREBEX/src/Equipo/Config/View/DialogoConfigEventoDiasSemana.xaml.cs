/*
 * Shows a dialog with seven weekday toggles for an event, listed from the current culture's first
 * day of the week. Selections are exchanged as Sunday-based arrays of seven booleans through
 * DiasSeleccionadosEnEvento and DiasSeleccionadosEnCalendario, which translate between that order
 * and the display order. Every change raised by any toggle sets DatosCambiados. Window_Closing
 * uses that flag to ask before discarding, and Cancelado records how the window was left.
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
    /// Lógica de interacción para DialogoConfigEventoDiasSemana.xaml
    /// </summary>
    public partial class DialogoConfigEventoDiasSemana : Window, INotifyPropertyChanged
    {
        #region Datos públicos
        public string Titulo => String.Format(Properties.DialogoConfigEvento.TituloEditorDiasSemana, NombreEvento);

        private string mNombreEvento = "";
        public string NombreEvento
        {
            get { return mNombreEvento; }
            set {
                if (mNombreEvento != value)
                {
                    mNombreEvento = value;
                    NotifyPropertyChanged("NombreEvento");
                    NotifyPropertyChanged("Titulo");
                }
            }
        }
        /// <summary>
        /// Conjunto de 7 selectores de días de la semana
        /// </summary>
        public ObservableCollection<DiaSemEvento> DiasSemEvento { get; } = new ObservableCollection<DiaSemEvento>();

        /// <summary>
        /// Indica qué días de la semana aplica el evento 
        /// </summary>
        public bool[] DiasSeleccionadosEnEvento
        {
            get
            {
                // Rebuilds a Sunday-based array from the display order: row i is the weekday i
                // places after the culture's first day. With Monday first, row 0 goes to index 1
                // and row 6 wraps from 7 to 0.
                bool[] Result = new bool[7];
                DayOfWeek PrimerDiaSemana = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                for (Int32 i = 0; i < 7; i++)
                {
                    Int32 Indice = (int)PrimerDiaSemana + i;
                    if (Indice > 6)
                    {
                        Indice -= 7;
                    }
                    Result[Indice] = DiasSemEvento[i].SeleccionadoEnEvento;
                }
                // All seven selected is returned as all false, the same form the setter turns back
                // into all selected, so an array going through the dialog unchanged keeps its
                // encoding.
                bool TodosInhabilidatos = Result.All(d => d);
                if (TodosInhabilidatos)
                {
                    for (Int32 i = 0; i < 7; i++)
                    {
                        Result[i] = false;
                    }
                }
                return Result;
            }
            set
            {
                // Arrays that are null or not of length 7 are ignored, but DatosCambiados is still
                // reset below.
                if (value != null && value.Length == 7)
                {
                    bool AlgunoHabilitadoEnEvento = value.Any(d => d);
                    if (AlgunoHabilitadoEnEvento)
                    {
                        DayOfWeek PrimerDiaSemana = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                        for (Int32 i = 0; i < 7; i++)
                        {
                            // Inverse of the getter's mapping: with Monday first, Sunday (i = 0)
                            // gives -1, wrapped to 6, the last row.
                            Int32 Indice = i - (int)PrimerDiaSemana;
                            if (Indice < 0)
                            {
                                Indice += 7;
                            }
                            DiasSemEvento[Indice].SeleccionadoEnEvento = value[i];
                        }
                    }
                    else
                    {
                        // An all-false array is shown as every row selected.
                        foreach (DiaSemEvento DiaMarcar in DiasSemEvento)
                        {
                            DiaMarcar.SeleccionadoEnEvento = true;
                        }
                    }
                }
                // Needed because each assignment above raises the row's PropertyChanged, which
                // sets DatosCambiados through the constructor's subscription; loading data must
                // not count as a user change.
                DatosCambiados = false;
            }
        }

        /// <summary>
        /// Write-only. It marks which rows the calendar allows, using the same Sunday-based mapping
        /// as DiasSeleccionadosEnEvento. A false entry raises the row's PropertyChanged, which sets
        /// DatosCambiados, and only the DiasSeleccionadosEnEvento setter clears that flag. The
        /// order in which the two are assigned therefore affects whether closing asks for
        /// confirmation.
        /// </summary>
        public bool[] DiasSeleccionadosEnCalendario
        {
            set
            {
                if (value != null && value.Length == 7)
                {
                    DayOfWeek PrimerDiaSemana = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                    for (Int32 i = 0; i < 7; i++)
                    {
                        Int32 Indice = i - (int)PrimerDiaSemana;
                        if (Indice < 0)
                        {
                            Indice += 7;
                        }
                        DiasSemEvento[Indice].SeleccionadoEnCalendario = value[i];
                    }
                }
            }
        }
        #region Classes
        public class DiaSemEvento: INotifyPropertyChanged
        {
            string mNombre;
            public string Nombre
            {
                get
                {
                    return mNombre;
                }

                set
                {
                    if (mNombre != value)
                    {
                        mNombre = value;
                        NotifyPropertyChanged("Nombre");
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

            /// <summary>
            /// Starts true, so every row counts as allowed by the calendar until
            /// DiasSeleccionadosEnCalendario says otherwise.
            /// </summary>
            bool mSeleccionadoEnCalendario = true;
            public bool SeleccionadoEnCalendario
            {
                get
                {
                    return mSeleccionadoEnCalendario;
                }
                set
                {
                    if (mSeleccionadoEnCalendario != value)
                    {
                        mSeleccionadoEnCalendario = value;
                        NotifyPropertyChanged("SeleccionadoEnCalendario");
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
        #endregion

        #endregion
        #region Datos privados
        /// <summary>
        /// Nombres completos de los días de la semana
        /// en el idioma de la aplicación, empezando por el domingo
        /// </summary>
        String[] NombresDias = new string[] {   Properties.Calendario.Domingo,
                                                Properties.Calendario.Lunes,
                                                Properties.Calendario.Martes,
                                                Properties.Calendario.Miercoles,
                                                Properties.Calendario.Jueves,
                                                Properties.Calendario.Viernes,
                                                Properties.Calendario.Sabado};
        #endregion
        #region Constructor

        /// <summary>
        /// Construye la interfase
        /// </summary>
        public DialogoConfigEventoDiasSemana()
        {
            InitializeComponent();

            DayOfWeek PrimerDiaSemana = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            #region Construir el conjunto de 7 selectores de días
            for (int i = 0; i < 7; i++)
            {
                // Row i shows the weekday i places after the culture's first day, with a colon
                // appended to its name; the subscription makes any later change to a row mark the
                // dialog as changed.
                Int32 Indice = (int)PrimerDiaSemana + i;
                if (Indice >= 7)
                {
                    Indice -= 7;
                }
                DiaSemEvento Dia = new DiaSemEvento
                {
                    Nombre = NombresDias[Indice] + ":",
                };
                Dia.PropertyChanged += DiaSemEvento_PropertyChanged;
                DiasSemEvento.Add(Dia);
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
        /// Reacts to changes of any property, not only SeleccionadoEnEvento.
        /// </summary>
        private void DiaSemEvento_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DatosCambiados = true;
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
        #endregion

        #region Eventos

        bool? mCancelado = null;
        /// <summary>
        /// Null until decided; false after accepting or after closing without changes, true after
        /// the user confirms discarding changes.
        /// </summary>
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
            // Leaves Cancelado null so Window_Closing decides the outcome.
            this.Cancelado = null;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelar and the window's own close button reach this check; Aceptar sets Cancelado
            // to false first and skips it.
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
                        // Declining stops the close and keeps Cancelado null, so the next attempt
                        // asks again.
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
            // Toggles as a group: all rows selected clears every row, anything else selects every
            // row. DatosCambiados is not set here directly but through each row's PropertyChanged
            // when its value actually changes.
            if (DiasSemEvento.All(x => x.SeleccionadoEnEvento))
            {
                foreach (DiaSemEvento DiaEvento in DiasSemEvento)
                {
                    DiaEvento.SeleccionadoEnEvento = false;
                }
            }
            else
            {
                foreach (DiaSemEvento DiaEvento in DiasSemEvento)
                {
                    DiaEvento.SeleccionadoEnEvento = true;
                }
            }
        }
        #endregion
    }
}
