/*
 * Newtonsoft.Json converter that reads DateTime values only from strings in the exact yyyy-MM-dd
 * HH:mm:ss pattern; writing a value through it throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using Newtonsoft.Json;

namespace ZALREBEX.Codigo_fuente.Utilidades
{
    public class DateTimeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.Equals(typeof(DateTime));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {

            try
            {
                // A string in any other pattern is traced and read as default(DateTime), which is
                // DateTime.MinValue; other exceptions, such as a non-string token failing the
                // cast, propagate to the caller.
                return DateTime.ParseExact((string)reader.Value, "yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
            }
            catch(FormatException)
            {
                System.Diagnostics.Trace.WriteLine("Cannot parse date.");
                return new DateTime();
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
