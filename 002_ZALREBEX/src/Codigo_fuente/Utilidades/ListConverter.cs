/*
 * Newtonsoft.Json converter that reads a List<string> from one comma-separated string and trims
 * each item; writing a value through it throws NotSupportedException.
 */
using System;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ZALREBEX.Codigo_fuente.Utilidades
{
    public class ListConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.Equals(typeof(List<string>));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string value = (string)reader.Value;
            // " a, b ,c" gives a, b and c; an empty string gives one empty item, and a JSON null
            // gives a null list.
            return value is null ? null : new List<string>(value.Split(',').Select(s => s.Trim()));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
