using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using ZALREBEX.Commands;
using ZALREBEX.Equipo.Config.Calendarios;
using ZALREBEX.Equipo.Config.UCI;
using ZALREBEX.ViewModel;

namespace ZALREBEX.Equipo.Config.ViewModel
{
    /// <summary>
    /// ViewModel del diálogo de edición de un calendario: nombre, fechas, días de la semana activos y
    /// activación o desactivación de días sueltos
    /// </summary>
    public class DialogoConfigCalendarioViewModel : DialogoConfigBaseViewModel, IDataErrorInfo
    {
        public override string LogId { get; } = "DiagCfgCalendario";

        /// <summary>
        /// Sección UCI del calendario: la de entrada y, tras guardar, la editada
        /// </summary>
        public UCI_Section DefCalUCI { get; set; }

        /// <summary>
        /// El calendario que se edita
        /// </summary>
        public CalendarioEventos Cal { get; private set; }

        /// <summary>
        /// True cuando se ha aceptado el diálogo y DefCalUCI y Cal tienen el calendario editado
        /// </summary>
        public bool? GuardarDatos { get; private set; }

        public DayOfWeek PrimerDiaSemana { get; } = Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

        /// <summary>
        /// Un día de la semana en el orden de la cultura, con su activación en el calendario
        /// </summary>
        public class DiaSemanaViewModel : NotifyPropertyChangedBase
        {
            private readonly DialogoConfigCalendarioViewModel Padre;
            public int Pos { get; }
            public string Nombre { get; }
            public bool Activo
            {
                get => Padre.Cal.DiaSemanaActivo[(int)Padre.Cal.DiaEnPos(Pos)];
                set
                {
                    Padre.Cal.CambiarActivacionDiaSemana(Pos, !value);
                    Padre.DatosCambiados = true;
                    NotifyPropertyChanged(nameof(Activo));
                }
            }
            public DiaSemanaViewModel(DialogoConfigCalendarioViewModel Padre, int Pos, string Nombre)
            {
                this.Padre = Padre;
                this.Pos = Pos;
                this.Nombre = Nombre;
            }
        }

        /// <summary>
        /// Un mes para mostrar: título y semanas de 7 casillas (null donde no hay día)
        /// </summary>
        public class MesViewModel
        {
            public string Titulo { get; set; }
            public List<List<Dia>> Semanas { get; } = new List<List<Dia>>();
        }

        public List<DiaSemanaViewModel> DiasSemana { get; private set; }
        public List<string> CabeceraDias { get; private set; }
        public List<MesViewModel> Meses { get; private set; }

        public string Nombre
        {
            get => Cal?.Nombre;
            set
            {
                if (Cal != null && Cal.Nombre != value)
                {
                    Cal.Nombre = value;
                    DatosCambiados = true;
                    NotifyPropertyChanged(nameof(Nombre));
                }
            }
        }

        private DateTime? mFechaInicio;
        public DateTime? FechaInicio
        {
            get => mFechaInicio;
            set { mFechaInicio = value; CambiaFechas(); }
        }

        private DateTime? mFechaFin;
        public DateTime? FechaFin
        {
            get => mFechaFin;
            set { mFechaFin = value; CambiaFechas(); }
        }

        /// <summary>
        /// Activa o desactiva un día suelto (el parámetro es el Dia)
        /// </summary>
        public RelayCommand CmdCambiarDia
        {
            get
            {
                if (mCmdCambiarDia == null)
                {
                    mCmdCambiarDia = new RelayCommand(o =>
                    {
                        if (o is Dia D && D.Incluido)
                        {
                            D.ActivadoPorUsuario = !D.Activado;
                            DatosCambiados = true;
                        }
                    });
                }
                return mCmdCambiarDia;
            }
        }
        private RelayCommand mCmdCambiarDia;

        /// <summary>
        /// Crea el calendario a partir de DefCalUCI
        /// </summary>
        /// <param name="Nuevo">Si es un calendario nuevo se considera cambiado desde el principio</param>
        public void Inicializa(bool Nuevo)
        {
            Cal = new CalendarioEventos(DefCalUCI, PrimerDiaSemana);
            mFechaInicio = Cal.FechaInicio;
            mFechaFin = Cal.FechaFin;
            string[] Abrev = { Properties.Calendario.Abrev2Domingo, Properties.Calendario.Abrev2Lunes, Properties.Calendario.Abrev2Martes,
                Properties.Calendario.Abrev2Miercoles, Properties.Calendario.Abrev2Jueves, Properties.Calendario.Abrev2Viernes, Properties.Calendario.Abrev2Sabado };
            string[] Nombres = { Properties.Calendario.Domingo, Properties.Calendario.Lunes, Properties.Calendario.Martes,
                Properties.Calendario.Miercoles, Properties.Calendario.Jueves, Properties.Calendario.Viernes, Properties.Calendario.Sabado };
            CabeceraDias = Enumerable.Range(0, 7).Select(p => Abrev[(int)Cal.DiaEnPos(p)]).ToList();
            DiasSemana = Enumerable.Range(0, 7).Select(p => new DiaSemanaViewModel(this, p, Nombres[(int)Cal.DiaEnPos(p)])).ToList();
            ConstruyeMeses();
            DatosCambiados = Nuevo;
            Inicializado = true;
        }

        /// <summary>
        /// Rehace el calendario con las fechas nuevas, conservando los días de la semana y los días sueltos que sigan dentro
        /// </summary>
        private void CambiaFechas()
        {
            if (Cal != null && FechaInicio != null && FechaFin != null && FechaFin.Value.Date >= FechaInicio.Value.Date)
            {
                CalendarioEventos Nuevo = new CalendarioEventos(Cal.Nombre, FechaInicio.Value.Date, FechaFin.Value.Date, PrimerDiaSemana);
                for (int i = 0; i < 7; i++)
                    Nuevo.CambiarActivacionDiaSemana(Nuevo.PosEnSemana((DayOfWeek)i), !Cal.DiaSemanaActivo[i]);
                foreach (Dia D in Cal.Dias.Where(d => d.Incluido && d.ActivadoPorUsuario.HasValue))
                {
                    Dia N = Nuevo.Dias.Find(n => n.Incluido && n.IgualA(D.Date));
                    if (N != null)
                        N.ActivadoPorUsuario = D.ActivadoPorUsuario;
                }
                Cal = Nuevo;
                ConstruyeMeses();
                DatosCambiados = true;
            }
            NotifyPropertyChanged("");
        }

        private void ConstruyeMeses()
        {
            Meses = new List<MesViewModel>();
            foreach (Mes M in Cal.Meses)
            {
                MesViewModel MV = new MesViewModel { Titulo = Properties.Calendario.ResourceManager.GetString("Mes" + M.NumeroMes, Properties.Calendario.Culture) + " " + M.Año };
                for (int s = 0; s < 6; s++)
                {
                    List<Dia> Semana = Enumerable.Range(0, 7).Select(d => M.Dias[s, d]).ToList();
                    if (Semana.Any(d => d != null))
                        MV.Semanas.Add(Semana);
                }
                Meses.Add(MV);
            }
        }

        public override void GuardaDatos()
        {
            DefCalUCI = Cal.ToUCI_Section();
            GuardarDatos = true;
        }

        public string Error { get; private set; }

        public string this[string NombrePropiedad]
        {
            get
            {
                string Res = Validacion.ValidaLongitudTexto(Nombre, 50, true);
                if (string.IsNullOrEmpty(Nombre))
                    Res = Properties.Calendario.errNombreVacío;
                else if (!string.IsNullOrEmpty(Res))
                    Res = Properties.Calendario.errDemasiadoLargo;
                else if (FechaInicio == null || FechaFin == null)
                    Res = Properties.Calendario.errFechasVacias;
                else if (FechaFin.Value.Date < FechaInicio.Value.Date)
                    Res = Properties.Calendario.errFechasInvertidas;
                Error = Res;
                HayErroresEnDialogo = !string.IsNullOrEmpty(Res);
                return Res;
            }
        }
    }
}
