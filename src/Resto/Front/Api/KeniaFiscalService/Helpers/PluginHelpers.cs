/*
 * Shared extension helpers for splitting strings into fixed-size chunks, deriving a VAT type and
 * surcharge from a tax category name, and taking the surcharge out of a sum. They also convert
 * objects to and from JSON text or UTF-8 bytes, and write log lines only when a debug flag is set.
 * The JSON helpers do not throw: each catches its exception, logs it through PluginContext.Log and
 * returns null or an empty string. FromJsonBinary decodes UTF-8 bytes and passes the text to
 * FromJson, and ToJsonBinary encodes ToJson's output.
 */
using System.Data.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Resto.Front.Api.KeniaFiscalService.Helpers
{

    internal static partial class PluginHelpers
    {
        /// <summary>
        /// Matches exactly one character, a plus, one to three digits, then an optional dot or
        /// comma and up to two more digits; group 1 becomes the VAT type and group 2 the surcharge
        /// rate.
        /// </summary>
        private static readonly string _pattern = "^(.)\\+(\\d{1,3}[\\.\\,]?\\d{0,2}?)$";

        /// <summary>
        /// Ignoring reference loops lets object graphs with back references serialize instead of
        /// failing; the looping reference is left out of the output.
        /// </summary>
        private static readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings()
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        /// <summary>
        /// Yields lazily, and the last chunk may be shorter: "ABCDEFGHIJ" with size 4 gives ABCD,
        /// EFGH and IJ, while an empty string yields nothing.
        /// </summary>
        public static IEnumerable<string> SplitIntoChunks(this string str, int chunkSize)
        {
            for (int i = 0; i < str.Length; i += chunkSize)
                yield return str.Substring(i, Math.Min(chunkSize, str.Length - i));
        }
        internal static decimal SumWithoutSurcharge(decimal resultSum, (string vatType, decimal taxRate, decimal surchargeTaxRate) taxData)
        {
            // Removes the surcharge's share: sum 118, tax rate 16, surcharge 2 gives 118 / 118 *
            // 116 = 116.00.
            return Math.Round(resultSum / (100 + taxData.taxRate + taxData.surchargeTaxRate) * (100 + taxData.taxRate), 2);
        }
        

        /// <summary>
        /// Takes the rate from VatPercent and the VAT type and surcharge from the category name
        /// matched against _pattern, then returns the type, the rate without the surcharge, and the
        /// surcharge.
        /// </summary>
        public static (string vatType, decimal taxRate, decimal surchargeTaxRate) GetVatDatum(this ITaxCategory taxCategory)
        {
            decimal surchargeTaxRate = 0;
            decimal taxRate = taxCategory.VatPercent;
            string vatType = Properties.Settings.Default.DefaultVat;

            Match match = Regex.Match(taxCategory.Name, _pattern, RegexOptions.Compiled);
            if (match.Groups.Count <1)
            {
                 throw new Exception("No matches to convert ");
            }

            // A non-matching name, such as the default category "B", keeps the configured default
            // VAT type, and the surcharge stays 0.
            if (match.Success)
                vatType = match.Groups[1].Value;
            // A decimal part may use either separator, so "2.5" and "2,5" both give 2.5.
            if (decimal.TryParse(match.Groups[2].Value.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var surcharge))
            {
                surchargeTaxRate = surcharge;
            }
                 
           

            // The tax rate excludes the surcharge: VatPercent 18 and name "B+2" give ("B", 16, 2).
            return (vatType, taxRate - surchargeTaxRate, surchargeTaxRate);
        }


        /// <summary>
        /// Null data gives null; otherwise the bytes are read as UTF-8 text and handed to FromJson,
        /// and any exception on the way is logged and also results in null.
        /// </summary>
        public static T FromJsonBinary<T>(this Binary data) where T : class
        {

            T retval = null;
            try
            {
                if (data != null)
                {
                    retval = Encoding.UTF8.GetString(data.ToArray()).FromJson<T>();
                }

            }
            catch (Exception e)
            {
                PluginContext.Log.Error("FromJsonBinary :: " + e.Message, e);
            }
            return retval;
        }

        /// <summary>
        /// A failed serialization in ToJson yields an empty string, so this then returns an empty
        /// byte array instead of throwing.
        /// </summary>
        public static byte[] ToJsonBinary(this object obj)
        {
            return Encoding.UTF8.GetBytes(obj.ToJson());
        }

        /// <summary>
        /// Errors are logged and an empty string is returned, so a failure shows up as empty
        /// output, not as an exception.
        /// </summary>
        internal static string ToJson(this object obj)
        {
            string retVal = string.Empty;


            try
            {
                retVal = JsonConvert.SerializeObject(obj, _serializerSettings);

            }
            catch (Exception e)
            {
                PluginContext.Log.Error("ToJson :: " + e.Message, e);
            }

            return retVal;
        }

        /// <summary>
        /// Deserializes with Json.NET's default settings, not _serializerSettings; invalid JSON is
        /// logged and gives null.
        /// </summary>
        internal static T FromJson<T>(this string str) where T : class
        {
            T retval = null;
            try
            {
                retval = JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("FromJson :: " + e.Message, e);
            }
            return retval;
        }
      
        /// <summary>
        /// Debug log info should correspond to Settings - Debug value.
        /// </summary>
        public static void Debug(this ILog log, string text, bool debug)
        {
            // With debug false nothing is written; otherwise the text is logged at Info level with
            // a "(DEBUG) " prefix.
            if (debug)
                log.Info("(DEBUG) " + text);
        }
    }
}
