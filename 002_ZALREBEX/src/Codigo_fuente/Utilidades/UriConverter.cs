/*
 * Newtonsoft.Json converter that reads Uri values from strings; writing a value through it throws
 * NotSupportedException.
 */
using System;
using Newtonsoft.Json;

namespace ZALREBEX.Codigo_fuente.Utilidades
{
   
    public class UriConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.Equals(typeof(Uri));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                // The string constructor accepts only absolute URIs, so a relative or malformed
                // value throws UriFormatException, is traced and is read as null; a JSON null
                // instead throws ArgumentNullException, which propagates.
                return new Uri((string)reader.Value);
            }
            catch (UriFormatException)
            {
                System.Diagnostics.Trace.WriteLine("Cannot parse URI.");
                return null;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
