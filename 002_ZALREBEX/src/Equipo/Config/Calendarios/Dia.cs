using System;

namespace ZALREBEX.Equipo.Config.Calendarios
{
    /// <summary>
    /// Un día del calendario de eventos, con su posición en la rejilla del mes y su estado de activación
    /// </summary>
    public class Dia : NotifyPropertyChangedBase
    {
        public DateTime Date { get; }
        public int Año => Date.Year;
        public int Mes => Date.Month;
        public int DiaMes => Date.Day;
        /// <summary>
        /// Columna en la semana, relativa al primer día de la semana del calendario
        /// </summary>
        public int PosDiaSemana { get; set; }
        /// <summary>
        /// Fila (semana) dentro del mes
        /// </summary>
        public int SemanaMes { get; set; }
        /// <summary>
        /// False en los días de relleno antes del inicio o después del fin del calendario
        /// </summary>
        public bool Incluido { get; set; }

        private bool? mActivadoPorUsuario;
        /// <summary>
        /// Activación impuesta por el usuario (included_dates/excluded_dates); null si no la hay
        /// </summary>
        public bool? ActivadoPorUsuario
        {
            get => mActivadoPorUsuario;
            set
            {
                if (mActivadoPorUsuario != value)
                {
                    mActivadoPorUsuario = value;
                    NotifyPropertyChanged(nameof(ActivadoPorUsuario));
                    NotifyPropertyChanged(nameof(Activado));
                }
            }
        }

        private bool mDesactivadoPorDiaSemana;
        public bool DesactivadoPorDiaSemana
        {
            get => mDesactivadoPorDiaSemana;
            set
            {
                if (mDesactivadoPorDiaSemana != value)
                {
                    mDesactivadoPorDiaSemana = value;
                    NotifyPropertyChanged(nameof(DesactivadoPorDiaSemana));
                    NotifyPropertyChanged(nameof(Activado));
                }
            }
        }

        /// <summary>
        /// La decisión del usuario prevalece; sin ella manda el día de la semana
        /// </summary>
        public bool Activado => ActivadoPorUsuario ?? !DesactivadoPorDiaSemana;

        public Dia(DateTime Fecha)
        {
            Date = Fecha.Date;
        }

        /// <summary>
        /// Compara sólo la fecha, sin la hora
        /// </summary>
        public bool IgualA(DateTime Fecha)
        {
            return Date == Fecha.Date;
        }
    }
}
