using System;
using System.Globalization;

namespace ZALREBEX.NTP
{
    /// <summary>
    /// Interpreta la fecha que da el equipo con 'date -R' (RFC 2822), p.e. "Tue, 05 Mar 2024 14:03:09 +0100"
    /// </summary>
    public static class RFC2822DateTime
    {
        /// <summary>
        /// Devuelve la fecha en UTC, o DateTime.MinValue si el texto no es una fecha RFC 2822
        /// </summary>
        public static DateTime ParseRfc2822Date(string Fecha)
        {
            DateTimeOffset Valor;
            if (Interpreta(Fecha, out Valor))
            {
                return Valor.UtcDateTime;
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Diferencia de la hora local del equipo respecto a UTC ("+0100" da 1 h), o cero si el texto no es válido
        /// </summary>
        public static TimeSpan OffsetFromRfc2822Date(string Fecha)
        {
            DateTimeOffset Valor;
            return Interpreta(Fecha, out Valor) ? Valor.Offset : TimeSpan.Zero;
        }

        static bool Interpreta(string Fecha, out DateTimeOffset Valor)
        {
            Valor = DateTimeOffset.MinValue;
            if (string.IsNullOrWhiteSpace(Fecha))
            {
                return false;
            }
            string Texto = Fecha.Trim();
            // El día de la semana es opcional
            int Coma = Texto.IndexOf(',');
            if (Coma >= 0)
            {
                Texto = Texto.Substring(Coma + 1).Trim();
            }
            // Zonas con nombre (GMT, UT, UTC, Z) equivalen a +0000
            foreach (string Zona in new[] { " GMT", " UTC", " UT", " Z" })
            {
                if (Texto.EndsWith(Zona))
                {
                    Texto = Texto.Substring(0, Texto.Length - Zona.Length) + " +0000";
                }
            }
            return DateTimeOffset.TryParseExact(Texto, new[] { "d MMM yyyy HH:mm:ss zzzz", "d MMM yyyy HH:mm zzzz" }, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out Valor);
        }
    }
}
