/*
 * Provides shared helpers: JSON conversion that logs failures and returns an empty string or null
 * instead of throwing, splitting of a tax category into VAT letter, base rate and surcharge,
 * string chunking, EnumMember lookup and conditional debug logging. The order external data key
 * and plugin identifiers are also kept here.
 */
using Resto.Front.Api.Data.Taxes;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;

namespace Resto.Front.Api.KeniaFiscalService.Helpers
{
    internal static class PluginHelpers
    {
        public static string PluginName = "Kenya Fiscal Serivce";
        public static string VersionDB = "001";
        public static string ExtOrdKey = "KenyaFiscalServiceData";
        /// <summary>
        /// Yields chunks lazily. "abcdefg" with size 3 gives "abc", "def" and "g", and an empty
        /// string yields nothing.
        /// </summary>
        public static IEnumerable<string> SplitIntoChunks(this string str, int chunkSize)
        {
            for (int i = 0; i < str.Length; i += chunkSize)
                yield return str.Substring(i, Math.Min(chunkSize, str.Length - i));
        }
        /// <summary>
        /// Removes the surcharge share from a gross sum. With 124, a TaxRate of 16 and a
        /// SurchargeTaxRate of 8, it computes 124 / 124 * 116 = 116.00, rounded to two decimals
        /// with the default to-even midpoint rule.
        /// </summary>
        internal static decimal SumWithoutSurcharge(decimal resultSum, (string VatType, decimal TaxRate, decimal SurchargeTaxRate) taxData) => decimal.Round((resultSum / (100 + taxData.TaxRate + taxData.SurchargeTaxRate)) * (100 + taxData.TaxRate), 2);

        /// <summary>
        /// Matches one character, a '+', then 1–3 digits, optionally followed by a '.' or ',' and
        /// up to two more digits. "A+2" captures "A" and "2".
        /// </summary>
        private static string pattern = @"^(.)\+(\d{1,3}[\.\,]?\d{0,2}?)$";

        /// <summary>
        /// VatPercent is treated as the total rate including any surcharge. A name of "A+2" with
        /// VatPercent 18 gives ("A", 16, 2).
        /// </summary>
        public static (string VatType, decimal TaxRate, decimal SurchargeTaxRate) GetVatDatum(ITaxCategory taxCategory)
        {
            var VatType = Properties.Settings.Default.DefaultVat;
            var TaxRate = taxCategory.VatPercent;
            var SurchargeTaxRate = 0m;

            var regex = Regex.Match(taxCategory.Name, pattern, RegexOptions.Compiled);

            if (regex.Groups.Count < 1)
                throw new Exception("No matches to convert ");

            // регулярка; a name that does not match keeps the configured default VAT type
            if (regex.Success)
                VatType = regex.Groups[1].Value;

            // When the name does not match, group 2 is empty and TryParse fails, so the surcharge
            // stays 0 and the result is (DefaultVat, VatPercent, 0).
            if (decimal.TryParse(regex.Groups[2].Value.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var result))
            {
                SurchargeTaxRate = result;
            }

            return (VatType, TaxRate - SurchargeTaxRate, SurchargeTaxRate);
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 and delegates to FromJson. Null data or any failure returns
        /// null.
        /// </summary>
        public static T FromJsonBinary<T>(this Binary data) where T : class
        {
            var obj = default(T);

            try
            {
                if (data != null)
                    obj = FromJson<T>(Encoding.UTF8.GetString(data.ToArray()));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"FromJsonBinary :: {ex.Message}", ex);
            }

            return obj;
        }

        public static byte[] ToJsonBinary(this object obj)
        {
            return Encoding.UTF8.GetBytes(ToJson(obj));
        }

        /// <summary>
        /// Does nothing unless debug is true. The caller's member name, file name and line number
        /// are filled in by the compiler attributes.
        /// </summary>
        public static void Debug(this ILog log, object data, bool debug, [CallerMemberName] String ClassName = "", [CallerLineNumber] Int64 LineNumber = 0, [CallerFilePath] String filename = "")
        {
            if (debug)
            {
                string text = ToJson(data);
                log.Debug($"{ClassName} (file:{Path.GetFileName(filename)} , line {LineNumber}) ::\n{text}", debug);
            }
        }

        /// <summary>
        /// Writes through Info with a "(DEBUG) " prefix, and only when debug is true.
        /// </summary>
        public static void Debug(this ILog log, string text, bool debug)
        {
            if (debug)
            {
                log.Info($"(DEBUG) {text}");
            }
        }

        /// <summary>
        /// Reference loops are skipped rather than raising. Any other serialization error is
        /// logged, and an empty string is returned.
        /// </summary>
        internal static string ToJson(this object obj)
        {
            string result = string.Empty;
            try
            {
                result = Newtonsoft.Json.JsonConvert.SerializeObject(obj, UploaderExtension.SerializerSettings);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"ToJson :: {ex.Message}", ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the EnumMember Value of the matching declared member. It returns null when that
        /// member has no such attribute or when ToString gives a name that no single declared
        /// member has.
        /// </summary>
        public static string GetEnumMemberValue<T>(this T value) where T : Enum

        {
            var enumMember = typeof(T).GetTypeInfo()
                                 .DeclaredMembers
                                    .SingleOrDefault(x => x.Name == value.ToString());

            return enumMember == null ? null : enumMember
                                                  .GetCustomAttribute<EnumMemberAttribute>(false)
                                                  ?.Value;
        }

        /// <summary>
        /// Deserialization errors are logged and swallowed, and null is returned.
        /// </summary>
        internal static T FromJson<T>(this string str) where T : class
        {
            var obj = default(T);

            try
            {
                obj = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"ToJson :: {ex.Message}", ex);
            }

            return obj;
        }
    }
    public static class UploaderExtension
    {
        /// <summary>
        /// Builds a new settings object on each access, so a caller that changes it does not affect
        /// others.
        /// </summary>
        public static Newtonsoft.Json.JsonSerializerSettings SerializerSettings
        {
            get
            {
                return new Newtonsoft.Json.JsonSerializerSettings()
                {
                    ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore,
                };
            }
        }
    }
}
