/*
 * Converts between text and typed values for UCI configuration: dates in yyyy-MM-dd form, and
 * assignment of a text to an int, DateTime or enum property found by reflection. Text that does
 * not parse gives back an error message. A missing or read-only property, or an unsupported type,
 * throws instead.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace ZALREBEX.Equipo.Config.UCI
{
    public static class Conversiones
    {
        /// <summary>
        /// El formato de fecha UCI es año-mes-dia yyyy-MM-dd
        /// </summary>
        public const string FormatoFechaUCI = "yyyy-MM-dd";

        /// <summary>
        /// The TryParseExact result is ignored. On text that does not match, or on null, the out
        /// value stays default, so DateTime.MinValue is returned.
        /// </summary>
        public static DateTime FromFechaUCI(string Fecha)
        {
            DateTime FechaConvertida;
            DateTime.TryParseExact(Fecha, FormatoFechaUCI, CultureInfo.InvariantCulture, DateTimeStyles.None, out FechaConvertida);
            return FechaConvertida;
        }

        /// <summary>
        /// Only the date part is written, so any time of day is lost.
        /// </summary>
        public static string ToFechaUCI(DateTime Fecha)
        {
            return Fecha.ToString(FormatoFechaUCI);
        }

        /// <summary>
        /// Asigna un valor de texto a una propiedad de cualquier objeto comprobando que es apto el dato
        /// Devuelve vacío si no hay error y el texto del error si lo hay
        /// </summary>
        /// <param name="Objeto"></param>
        /// <param name="NombrePropiedad"></param>
        /// <param name="ValorTexto"></param>
        public static string AsignaPropiedad(object Objeto, string NombrePropiedad, string ValorTexto, string FormatoDateTime = "")
        {
            if (string.IsNullOrEmpty(NombrePropiedad))
            {
                throw new Exception("El nombre de la propiedad está vacío");
            }

            // The lookup is by exact, case-sensitive name among public properties. A null Objeto
            // throws here.
            PropertyInfo Propiedad = Objeto.GetType().GetProperty(NombrePropiedad);
            if (Propiedad == null)
            {
                throw new Exception("La propiedad '" + NombrePropiedad + "' no existe en el objeto");
            }
            if (!Propiedad.CanWrite)
            {
                throw new Exception("La propiedad '" + NombrePropiedad + "' es de sólo lectura");
            }

            Type TipoDatoReal;
            // For Nullable<T>, T chooses the parser and empty text sets the property to null. For
            // other types, empty text leaves the property unchanged.
            if (Propiedad.PropertyType.IsGenericType && (Propiedad.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)))
            {
                TipoDatoReal = Propiedad.PropertyType.GetGenericArguments()[0];
                if (string.IsNullOrEmpty(ValorTexto))
                {
                    Propiedad.SetValue(Objeto, null);
                    return "";
                }
            }
            else
            {
                TipoDatoReal = Propiedad.PropertyType;
            }

            if (string.IsNullOrEmpty(ValorTexto))
            {
                return "";
            }
            // Only int, DateTime and enum types are handled. Any other type throws even if the
            // text is valid.
            if (TipoDatoReal == typeof(int))
            {
                if (int.TryParse(ValorTexto, out int Entero))
                {
                    Propiedad.SetValue(Objeto, Entero);
                }
                else
                {
                    return "El valor '" + ValorTexto + "' no es un entero válido";
                }
            }
            else if (TipoDatoReal == typeof(DateTime))
            {
                // The caller must pass the format for DateTime properties. Parsing uses the
                // invariant culture, and FormatoFechaUCI fits a date-only value.
                if (DateTime.TryParseExact(ValorTexto, FormatoDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime DateTimeConvertida))
                {
                    Propiedad.SetValue(Objeto, DateTimeConvertida);
                }
                else
                {
                    return "El valor '" + ValorTexto + "' no es un dato de fecha/hora válido para el formato especificado";
                }
            }
            else if (TipoDatoReal.IsEnum)
            {
                try
                {
                    // Enum.Parse is case-sensitive and also accepts numeric text, so "3" is set
                    // even if no member has that value. Any exception becomes the returned
                    // message.
                    Propiedad.SetValue(Objeto, Enum.Parse(TipoDatoReal, ValorTexto));
                }
                catch
                {
                    return "El valor '" + ValorTexto + "' no está contemplado en el Enum '" + TipoDatoReal.Name + "'";
                }
            }
            else
            {
                throw new Exception("Propiedad de tipo " + TipoDatoReal.ToString() + " no contemplado");
            }
            // Success returns "", the same as the empty-text early return, so the caller cannot
            // tell whether a value was assigned.
            return "";
        }

    }
}
