/*
 * Json.NET converter that writes a nullable date as an eight-digit year-month-day string with no
 * separators, and a missing value as JSON null; reading ignores the input and always returns null.
 */
using Newtonsoft.Json;
using System;

namespace Resto.Front.Api.KeniaFiscalService.Helpers
{
    internal sealed class StringKeniaDateConverter : JsonConverter<DateTime?>
    {
        public override void WriteJson(JsonWriter writer, DateTime? value, JsonSerializer serializer)
        {
            if (value!=null)
                writer.WriteValue(value.Value.ToString("yyyyMMdd"));
            else
            {
                writer.WriteNull();
            }
        }

        public override DateTime? ReadJson(JsonReader reader, Type objectType, DateTime? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return null;
        }
    }
}
