using ZALREBEX.Equipo.Config.UCI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALREBEX.Equipo.Config.Calendarios
{
    public class CalendarioEventos
    {
        public int Idx { get; set; }
        public string Nombre { get; set; }
        public DateTime FechaInicio { get; set; }
        public string TxtFechaInicio
        {
            get
            {
                return FechaInicio.ToString("d");
            }
        }

        public DateTime FechaFin { get; set; }
        public string TxtFechaFin
        {
            get
            {
                return FechaFin.ToString("d");
            }
        }
        public DayOfWeek PrimerDiaSemana { get; private set; }
        public bool[] DiaSemanaActivo { get; set; } = new bool[7];
        public List<Mes> Meses { get; set; } = new List<Mes>();
        public List<Dia> Dias { get; set; } = new List<Dia>();

        public CalendarioEventos(UCI_Section DefCal, DayOfWeek PrimerDiaSemana)
        {
            // Builds the calendar from a UCI "calendar" section. The options name, start_date and
            // stop_date must exist; the weekday, excluded_dates and included_dates lists are
            // optional.
            if (DefCal.Type != "calendar")
            {
                throw new Exception("La sección no es una definición de calendario");
            }
            Nombre = DefCal.Options["name"].Value;
            string s_start_date = DefCal.Options["start_date"].Value;
            string s_stop_date = DefCal.Options["stop_date"].Value;
            FechaInicio = Conversiones.FromFechaUCI(s_start_date);
            FechaFin = Conversiones.FromFechaUCI(s_stop_date);
            this.PrimerDiaSemana = PrimerDiaSemana;
            CreaCalendario();
            //Ahora tendremos que carcar los días desactivados por diferente configuración de UCI
            for (int i = 0; i < 7; i++)
            {
                // With a "weekday" list, all weekdays are cleared first so that only the listed ones
                // end up active. Without it every weekday is active, the loop below never runs and
                // no Dia is marked DesactivadoPorDiaSemana.
                DiaSemanaActivo[i] = !DefCal.Lists.ContainsKey("weekday");
            }
            if (DefCal.Lists.ContainsKey("weekday"))
            {
                UCI_List W = DefCal.Lists["weekday"];
                foreach (string s_DS in W.Values)
                {
                    switch (s_DS)
                    {
                        case "sun":
                            DiaSemanaActivo[0] = true;
                            break;
                        case "mon":
                            DiaSemanaActivo[1] = true;
                            break;
                        case "tue":
                            DiaSemanaActivo[2] = true;
                            break;
                        case "wed":
                            DiaSemanaActivo[3] = true;
                            break;
                        case "thu":
                            DiaSemanaActivo[4] = true;
                            break;
                        case "fri":
                            DiaSemanaActivo[5] = true;
                            break;
                        case "sat":
                            DiaSemanaActivo[6] = true;
                            break;
                    }
                }
                //Si no ha aparecido alguno lo desactivamos, no usamos UCI_ListGet, porque estos días no estaban en la lista
                // pero en ellos se puede insertar alerta, Y yo pretendo que estos días tengan la imagen de un color más oscuro
                // y no puedan tener alertas, por eso pongo que no están en el calendario, pero realmente lo que pasa es que son días que están activos
                // pero que tienen una restricción que viene impuesta por el calendario definido por el usuario
                for (int i = 0; i < 7; i++)
                {
                    // DiaSemanaActivo is indexed by DayOfWeek (0 = Sunday), but
                    // CambiarActivacionDiaSemana takes a position relative to PrimerDiaSemana, so
                    // the index must be converted first. With Monday as first day, Sunday (0)
                    // becomes position 6.
                    CambiarActivacionDiaSemana(PosEnSemana((DayOfWeek)i), !DiaSemanaActivo[i]);
                }

            }
            // Excluded dates are applied before included dates, so a date in both lists ends up
            // activated.
            if (DefCal.Lists.ContainsKey("excluded_dates"))
            {
                UCI_List W = DefCal.Lists["excluded_dates"];
                foreach (string s_rango in W.Values)
                {
                    ProcesaFechaORango(s_rango, false);
                }
            }
            if (DefCal.Lists.ContainsKey("included_dates"))
            {
                UCI_List W = DefCal.Lists["included_dates"];
                foreach (string s_rango in W.Values)
                {
                    ProcesaFechaORango(s_rango, true);
                }
             }

        }
        private void ProcesaFechaORango(string L, bool Activar)
        {
            if (L.Contains("/"))
            {
                //Es un rango
                string[] A = L.Split('/');
                DateTime DI = Conversiones.FromFechaUCI(A[0]);
                DateTime DF = Conversiones.FromFechaUCI(A[1]);
                // Range ends are looked up in Dias, which includes the padding days before the
                // start and after the end; an end that is not found is clamped to the edge of Dias
                // on its side, so only the overlapping part is applied.
                int PosDI = Dias.IndexOf(Dias.Find(D => D.IgualA(DI)));
                int PosDF = Dias.IndexOf(Dias.Find(D => D.IgualA(DF)));
                if (PosDI == -1) PosDI = Dias.Count > 0 && DI < Dias[0].Date ? 0 : Dias.Count;
                if (PosDF == -1) PosDF = Dias.Count > 0 && DF < Dias[0].Date ? -1 : Dias.Count - 1;
                for (int i = PosDI; i <= PosDF; i++)
                {
                    Dias[i].ActivadoPorUsuario = Activar;
                }

            }
            else
            {
                //Es un valor simple
                DateTime D = Conversiones.FromFechaUCI(L);
                Dia Temp = Dias.Find(Dia => Dia.IgualA(D));
                if (Temp != null)
                {
                    Temp.ActivadoPorUsuario = Activar;
                }
            }
        }
        public CalendarioEventos( string Nombre, DateTime Inicio, DateTime Fin, DayOfWeek PrimerDiaSemana)
        {
            this.Nombre = Nombre;
            FechaInicio = Inicio;
            FechaFin = Fin;
            this.PrimerDiaSemana = PrimerDiaSemana;
            CreaCalendario();
        }
        public CalendarioEventos(string Nombre, DayOfWeek PrimerDiaSemana)
        {
            this.Nombre = Nombre;
            DateTime Ahora = DateTime.Now;
            int Año = Ahora.Year;
            this.FechaInicio = new DateTime(Año, 1, 1);
            this.FechaFin = new DateTime(Año, 12, 31);
            this.PrimerDiaSemana = PrimerDiaSemana;
            CreaCalendario();
        }
        /// <summary>
        /// Fills Dias and Meses in date order, padding each end out to the edge of its month with
        /// days marked Incluido = false, so every month grid starts on day 1. Each Mes gets a new
        /// week counter, and a week is advanced whenever the position returns to 0.
        /// </summary>
        private void CreaCalendario()
        {
            TimeSpan In_Ba = FechaFin - FechaInicio;
            // Dates with a time part truncate here. For example, 1 Jan to 3 Jan gives 2 days + 1 =
            // 3 calendar days.
            int NumeroDiasCalendario = (int)In_Ba.TotalDays + 1; //+1 para tener en cuenta que tenemos que incluir el primer día

            int Semana = 0;
            DateTime RecFecha = FechaInicio;
            Mes Me = new Mes();
            Me.Año = RecFecha.Year;
            Me.NumeroMes = RecFecha.Month;
            Meses.Add(Me);
            //Buscaremos la fecha del día anterior para añadir al calendario
            //No será necesario ir a buscar un espacio anterior que esté en blanco, porque aunque la fecha inicio y fin
            // sean la misma esta rutina se sale un poco de la fecha de inicio
            // El DateTime(Año, Mes, 01) es para no tener en cuenta la hora del día de la fecha actual
            DateTime Anterior = new DateTime(RecFecha.Year, RecFecha.Month, 1);
            int Posenmisemana = PosEnSemana(Anterior); //0 Ó el PrimerDiaSemana
            Dia DAnt;
            // Pads from day 1 of the start month up to the start date. If the start is the 1st,
            // nothing is added.
            while (Anterior.Day != RecFecha.Day)
            {
                DAnt = new Dia(Anterior) { PosDiaSemana = Posenmisemana, SemanaMes = Semana, Incluido = false};
                Me.Dias[Semana, Posenmisemana] = DAnt;
                Dias.Add(DAnt);
                Anterior = Anterior.AddDays(1);
                Posenmisemana = PosEnSemana(Anterior);
                if (Posenmisemana == 0)
                {
                    Semana++;
                }
            }

            //Una vez añadido el día anterior seguimos con el iterativo
            RecFecha = Anterior;
            Dia D;
            for (int i = 0; i < NumeroDiasCalendario; i++)
            {
                D = new Dia(RecFecha) { PosDiaSemana = Posenmisemana, SemanaMes = Semana, Incluido = true };
                Me.Dias[Semana, Posenmisemana] = D;
                Dias.Add(D);
                // The date is not advanced after the last day, so RecFecha stays on FechaFin for
                // the trailing padding below.
                if (i < NumeroDiasCalendario-1)
                {
                    RecFecha = RecFecha.AddDays(1);
                    Posenmisemana = PosEnSemana(RecFecha);
                    if (Posenmisemana == 0)
                    {
                        Semana++;
                    }
                    if (RecFecha.Month != D.Mes)
                    {
                        //Hemos pasado a un nuevo mes así que resetearemos todo
                        //Pueden existir fechas que lleguen a ser de 7 meses empezando en Junio finalizando en diciembre,
                        //con estos cambios mantendré un calendario más ordenado
                        Semana = 0;
                        Me = new Mes(){NumeroMes = RecFecha.Month, Año = RecFecha.Year};
                        Meses.Add(Me);
                    }
                }
            }
            //Después añadimos el día siguietne para el final del calendario
            RecFecha = RecFecha.AddDays(1);
            Posenmisemana = PosEnSemana(RecFecha);
            if (Posenmisemana == 0)
            {
                Semana++;
            }
            // Trailing padding runs until the month changes. If FechaFin is the last day of its
            // month, no padding is added.
            while (RecFecha.Month == FechaFin.Month)
            {
                DAnt = new Dia(RecFecha) { PosDiaSemana= Posenmisemana, SemanaMes = Semana, Incluido = false };
                Me.Dias[Semana, Posenmisemana] = DAnt;
                Dias.Add(DAnt);
                RecFecha = RecFecha.AddDays(1);
                Posenmisemana = PosEnSemana(RecFecha);
                if (Posenmisemana == 0)
                {
                    Semana++;
                }
            }
            //Activo los días de la semana
            for (int i = 0; i < 7; i++)
            {
                // After the grid is built every weekday is active. The UCI constructor overrides
                // this afterwards.
                DiaSemanaActivo[i] = true;
            }
        }
        /// <summary>
        /// Devuelve la posición en la semana del día que se le pasa teniendo en cuenta cual es el primer día de la semana
        /// </summary>
        /// <param name="D">Día</param>
        /// <returns></returns>
        public int PosEnSemana(DateTime D)
        {
            return PosEnSemana(D.DayOfWeek);
        }
        public int PosEnSemana(DayOfWeek D)
        {
            // The result is the position relative to PrimerDiaSemana, in 0..6. For example, with
            // Monday first, Sunday gives 0 - 1 = -1, then +7 = 6.
            int posEnSemana = D - PrimerDiaSemana;
            if (posEnSemana >= 0)
            {
                return posEnSemana;
            }
            else
            {
                return posEnSemana + 7;
            }
        }
        /// <summary>
        /// Busca el día de la semana que se corresponde a la posición en que se encuentra al empezar la semana en el primer día que le indicamos
        /// </summary>
        /// <param name="PosEnSemana">Posición en la semana a buscar</param>
        /// <returns></returns>
        public DayOfWeek DiaEnPos(int PosEnSemana)
        {
            // This is the inverse of PosEnSemana. With Monday first, position 6 gives 6 + 1 = 7,
            // then -7 = 0 (Sunday).
            int q = PosEnSemana + (int)PrimerDiaSemana;
            if (q > 6)
            {
                q = q - 7;
            }
            return (DayOfWeek)q;
        }
        /// <summary>
        /// PosDiaSem is a position relative to PrimerDiaSemana, not a DayOfWeek. The change applies
        /// to every Dia in that column, padding days included.
        /// </summary>
        public void CambiarActivacionDiaSemana(int PosDiaSem, bool Desactivar)
        {
            int DiaSem = PosDiaSem + (int)PrimerDiaSemana;

            if (DiaSem > 6)
            {
                DiaSem -= 7;
            }
            DiaSemanaActivo[DiaSem] = !Desactivar;
            foreach (Dia D in Dias)
            {
                if (D.PosDiaSemana == PosDiaSem)
                {
                    D.DesactivadoPorDiaSemana = Desactivar;
                }

            }
        }
        public UCI_Section ToUCI_Section()
        {
            UCI_Section US = new UCI_Section();
            US.Type = "calendar";
            US.AñadeOpcion("name", Nombre);
            US.AñadeOpcion("start_date", Conversiones.ToFechaUCI(FechaInicio));
            US.AñadeOpcion("stop_date", Conversiones.ToFechaUCI(FechaFin));
            if (DiaSemanaActivo[0]) US.AñadeElementoLista("weekday", "sun");
            if (DiaSemanaActivo[1]) US.AñadeElementoLista("weekday", "mon");
            if (DiaSemanaActivo[2]) US.AñadeElementoLista("weekday", "tue");
            if (DiaSemanaActivo[3]) US.AñadeElementoLista("weekday", "wed");
            if (DiaSemanaActivo[4]) US.AñadeElementoLista("weekday", "thu");
            if (DiaSemanaActivo[5]) US.AñadeElementoLista("weekday", "fri");
            if (DiaSemanaActivo[6]) US.AñadeElementoLista("weekday", "sat");
            //Esta parte es más compleja, tenemos que añadir los elementos a las listas incluidas o excluidas
            int sc = -1;
            int ec;
            for (int i = 0; i < Dias.Count; i++)
            {
                if (Dias[i].Incluido && Dias[i].ActivadoPorUsuario == false && !Dias[i].DesactivadoPorDiaSemana)
                {
                    if (sc == -1)
                    {
                        sc = i;
                    }
                }
                else
                {
                    if (sc != -1)
                    {
                        //Hay que insertar la fecha o el rango
                        ec = i - 1;
                        AñadeFechaORangoALista(US, sc, ec, "excluded_dates");
                        sc = -1;
                    }
                }
            }
            if (sc != -1)
            {
                //Si al final del bucle no hemos guardado la desactivación añadimos la fecha o el rango aquí
                ec = Dias.Count - 1;
                AñadeFechaORangoALista(US, sc, ec, "excluded_dates");
            }
            sc = -1;
            //Ahora tenemos que añadir las fechas o rangos que están en included_dates
            for (int i = 0; i < Dias.Count; i++)
            {
                // Only days turned off by their weekday but switched on by the user go to
                // included_dates, because on read they are applied after the weekday mask.
                if (Dias[i].Incluido && Dias[i].ActivadoPorUsuario == true && Dias[i].DesactivadoPorDiaSemana)
                {
                    if (sc == -1)
                    {
                        sc = i;
                    }
                }
                else
                {
                    if (sc != -1)
                    {
                        //Hay que insertar la fecha o el rango
                        ec = i - 1;
                        AñadeFechaORangoALista(US, sc, ec, "included_dates");
                        sc = -1;
                    }
                }
            }
            if (sc != -1)
            {
                //Si al final del bucle no hemos guardado la desactivación añadimos la fecha o el rango aquí
                ec = Dias.Count - 1;
                AñadeFechaORangoALista(US, sc, ec, "included_dates");
            }
            return US;
        }
        /// <summary>
        /// Writes a single date when the run has one day, otherwise "start/end", which is the same
        /// format ProcesaFechaORango reads back.
        /// </summary>
        private void AñadeFechaORangoALista(UCI_Section USec, int InicioRango, int FinRango, string NombreLista)
        {
            if (InicioRango == FinRango)
            {
                USec.AñadeElementoLista(NombreLista, Conversiones.ToFechaUCI(Dias[InicioRango].Date));
            }
            else
            {
                USec.AñadeElementoLista(NombreLista, Conversiones.ToFechaUCI(Dias[InicioRango].Date) + "/" + Conversiones.ToFechaUCI(Dias[FinRango].Date));
            }
        }
    }
}
