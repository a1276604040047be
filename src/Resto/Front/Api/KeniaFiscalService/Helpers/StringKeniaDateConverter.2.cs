/*
 * Json.NET converter that writes a nullable DateTime as a yyyyMMdd string and writes null as JSON
 * null.
 */
using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.KeniaFiscalService.Helpers
{
    /// <example> https://stackoverflow.com/questions/42642660/how-to-parse-yyyymmdd-while-deserializing-json-string-in-c-sharp </example>
    
    public class StringKeniaDateConverter : JsonConverter<DateTime?>
    {
        public override void WriteJson(JsonWriter writer, DateTime? value, JsonSerializer serializer)
        {
            if (value != null)
                writer.WriteValue(((DateTime?)value).Value.ToString("yyyyMMdd"));
            else
                writer.WriteNull();
        }

        /// <summary>
        /// Reading ignores the token and always returns null, so properties using this converter
        /// come back null after deserialization.
        /// </summary>
        public override DateTime? ReadJson(JsonReader reader, Type objectType, DateTime? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return null;
        }
    }
}
