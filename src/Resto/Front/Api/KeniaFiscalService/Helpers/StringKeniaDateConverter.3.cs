/*
 * Holds two Json.NET converters for nullable DateTime values written as compact strings, and a
 * holder for the objects tied to one fiscalised order. The full converter writes one output format
 * and reads any of several input formats with the invariant culture. The date-only converter
 * writes yyyyMMdd and gives null on every read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Data.SqlTypes;
using System.Globalization;

namespace Resto.Front.Api.KeniaFiscalService.Helpers
{
    public class StringKeniaDateTimeConverter : Newtonsoft.Json.JsonConverter<DateTime?>
    {
        /// <summary>
        /// Shared static defaults. Instances made with the parameterless constructor point at this
        /// same array.
        /// </summary>
        public static string[] DefaultInputFormats =
        {
            "yyyyMMdd",
            "yyyy/MM/dd",
            "dd/MM/yyyy",
            "dd-MM-yyyy",
            "yyyyMMddHHmmss",
            "yyyy/MM/dd HH:mm:ss",
            "dd/MM/yyyy HH:mm:ss",
            "dd-MM-yyyy HH:mm:ss"
        };

        public static string DefaultOutputFormat = "yyyyMMddHHmmss"; 
        public static bool DefaultEvaluateEmptyStringAsNull = true; 
        string[] _inputFormats = DefaultInputFormats;
        string _outputFormat = DefaultOutputFormat;
        bool _evaluateEmptyStringAsNull = DefaultEvaluateEmptyStringAsNull;

        public StringKeniaDateTimeConverter()
        {
        }

        /// <summary>
        /// A null inputFormats or outputFormat keeps the static default.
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
            if (value.HasValue)
                writer.WriteValue((value.Value.ToString(_outputFormat)));
            else
                writer.WriteNull();
        }

        public override DateTime? ReadJson(JsonReader reader, Type objectType, DateTime? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var input = reader.Value?.ToString();
          
            try
            {
                // Parsing runs for non-empty input, or when the target type is not nullable, or
                // for an empty string when empty-as-null is off. Null or empty input for DateTime?
                // with the flag on returns null.
                if (!string.IsNullOrEmpty(input) || Nullable.GetUnderlyingType(objectType) == null
                    || (input != null && !_evaluateEmptyStringAsNull))
                    return DateTime.ParseExact(input,
                        _inputFormats,
                        CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            catch (Exception)
            {
                // Any parse failure is reported as NotSupportedException listing every accepted
                // format, and the original exception is not attached.
                throw new NotSupportedException(string.Format("ERROR: Input value '{0}' is not parseable using the following supported formats: {1}", input, String.Join(",", _inputFormats)));
            }

            return null;
        }
    }

    public class StringKeniaDateConverter : Newtonsoft.Json.JsonConverter<DateTime?>
    {
        public override void WriteJson(JsonWriter writer, DateTime? value, JsonSerializer serializer)
        {
            if (value.HasValue)
                writer.WriteValue((value.Value.ToString("yyyyMMdd")));
            else
                writer.WriteNull();
        }

        public override DateTime? ReadJson(JsonReader reader, Type objectType, DateTime? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Always returns null whatever the input, so this converter is useful only for
            // writing.
            return null;
        }
    }

    /// <summary>
    /// Groups an order id with its cheque task, service response and print document.
    /// </summary>
    public sealed class OrderContext
    {
        public Int32 Id { get; set; }
        public Data.Device.Tasks.ChequeTask ChequeTask { get; set; }
        public KeniaFiscalService.Dto.TrnsSalesSaveWrResData Response { get; set; }
        public Data.Print.Document Document { get; set; }
    }
}
