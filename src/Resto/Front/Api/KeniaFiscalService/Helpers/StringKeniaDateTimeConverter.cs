/*
 * Json.NET converter for nullable DateTime that reads strings in any of several day-first or
 * year-first formats and writes one compact format. Defaults come from public static fields, which
 * are copied into instance fields when each converter is created; the second constructor overrides
 * them per instance.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Resto.Front.Api.KeniaFiscalService.Helpers
{
    public class StringKeniaDateTimeConverter : JsonConverter<DateTime?>
    {
        /// <summary>
        /// ParseExact must match one of these formats against the whole string, so the date-only
        /// and date-time variants are listed separately.
        /// </summary>
        public static string[] DefaultInputFormats = new string[]
        {
            "yyyyMMdd",
            "yyyy/MM/dd",
            "dd/MM/yyyy",
            "dd-MM-yyyy",
            "yyyyMMddHHmmss",
            "yyyy/MM/dd HH:mm:ss",
            "dd/MM/yyyy HH:mm:ss",
            "dd-MM-yyyy HH:mm:ss",
        };
        public static string DefaultOutputFormat = "yyyyMMddHHmmss";

        public static bool DefaultEvaluateEmptyStringAsNull = true;

        private string[] _inputFormats = DefaultInputFormats;
        private string _outputFormat = DefaultOutputFormat;

        private bool _evaluateEmptyStringAsNull = DefaultEvaluateEmptyStringAsNull;

        public StringKeniaDateTimeConverter()
        {
        }

        /// <summary>
        /// Null format arguments keep the defaults, while evaluateEmptyStringAsNull always replaces
        /// the default flag.
        /// </summary>
        public StringKeniaDateTimeConverter(string[] inputFormats, string outputFormat, bool evaluateEmptyStringAsNull = true)
        {
            if (inputFormats != null)
                _inputFormats = inputFormats;
            if (outputFormat != null)
                _outputFormat = outputFormat;

            _evaluateEmptyStringAsNull = evaluateEmptyStringAsNull;
        }

        public override void WriteJson(JsonWriter writer, DateTime? value, JsonSerializer serializer)
        {
            if (value != null)
                writer.WriteValue(value.Value.ToString(_outputFormat));
            else
                writer.WriteNull();
        }

        public override DateTime? ReadJson(JsonReader reader, Type objectType, DateTime? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var value = reader.Value?.ToString();

            try
            {
                // Empty or missing input becomes null only for a nullable target. With the flag
                // off, an empty string falls through to ParseExact and fails.
                if (string.IsNullOrEmpty(value) && Nullable.GetUnderlyingType(objectType) != null)
                {
                    if (value == null || _evaluateEmptyStringAsNull)
                        return null;
                }

                return DateTime.ParseExact(value, _inputFormats, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            catch (Exception)
            {
                // Every failure to parse, including null input for a non-nullable target, is
                // raised as NotSupportedException listing the accepted formats; the inner
                // exception is not kept.
                throw new NotSupportedException(
                    $"ERROR: Input value '{value}' is not parseable using the following supported formats: {string.Join(",", _inputFormats)}");
            }
        }
    }
}
