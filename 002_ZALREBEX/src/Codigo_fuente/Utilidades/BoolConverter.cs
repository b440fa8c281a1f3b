/*
 * Newtonsoft.Json converter that reads a bool as true only when the token's text is exactly 1, so
 * 1 or "1" give true, while 0, true or "yes" give false because a JSON true prints as True;
 * writing a value through it throws NotSupportedException.
 */
using Newtonsoft.Json;
using System;


namespace ZALREBEX.Codigo_fuente.Utilidades
{
    public class BoolConverter : JsonConverter
{
        public override bool CanConvert(Type objectType)
        {
            return objectType.Equals(typeof(bool));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return reader.Value.ToString() == "1";
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
