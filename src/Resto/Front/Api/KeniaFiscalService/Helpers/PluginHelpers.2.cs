using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Properties;

namespace Resto.Front.Api.KeniaFiscalService.Helpers
{
    internal static class PluginHelpers
    {
        public static string PluginName = "Kenya Fiscal Serivce";
        public static string VersionDB = "001";
        public static string ExtOrdKey = "KenyaFiscalServiceData";

        /// <summary>
        /// One character, a literal '+', then up to three digits with an optional '.' or ','
        /// fraction. For example, "B+2" gives owner "B" and "2".
        /// </summary>
        private static string pattern = @"^(.)\+(\d{1,3}[\.\,]?\d{0,2}?)$";

        /// <summary>
        /// chunkSize must be positive. The last chunk may be shorter: "abcde" in chunks of 2 gives
        /// "ab", "cd", "e".
        /// </summary>
        public static IEnumerable<string> SplitX(this string str, int chunkSize)
        {
            for (var i = 0; i < str.Length; i += chunkSize)
                yield return str.Substring(i, Math.Min(chunkSize, str.Length - i));
        }
        
        /// <summary>
        /// Strips the additional tax from a gross amount. For example, 118 with rates (16, 2) gives
        /// 118 / 118 * 116 = 116.00.
        /// </summary>
        internal static decimal NewResultSum(decimal resultSum, (string, decimal, decimal) taxData)
        {
            return Math.Round(resultSum / (100 + taxData.Item2 + taxData.Item3) * (100 + taxData.Item2), 2);
        }
        
        /// <summary>
        /// VatPercent is treated as the combined rate. For example, name "B+2" with VatPercent 18
        /// returns ("B", 16, 2).
        /// </summary>
        public static (string, decimal, decimal) GetVatDatum(ITaxCategory taxCategory)
        {
            var vatOwner = Settings.Default.DefaultVat;
            var tax = taxCategory.VatPercent;
            var addTax = 0m;

            var match = Regex.Match(taxCategory.Name, pattern, RegexOptions.Compiled);

            if (match.Groups.Count < 1)
                throw new Exception("No matches to convert ");

            vatOwner = match.Groups[1].Value;

            // Only whole numbers parse, so "2.5" gives an additional tax of 0.
            addTax =
                !int.TryParse(match.Groups[2].Value, out int _addTax)
                ? addTax
                : _addTax;

            return (vatOwner, tax - addTax, addTax);
        }
        
        /// <summary>
        /// A null binary or invalid JSON returns null. Errors are logged, not thrown.
        /// </summary>
        public static T FromJsonBinary<T>(this Binary data) where T : class
        {
            T rawData = default;

            try
            {
                if (data != null)
                {
                    rawData = Encoding.UTF8.GetString(data.ToArray()).FromJson<T>();
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("FromJsonBinary :: " + ex.Message, ex);
            }

            return rawData;
        }

        public static byte[] ToJsonBinary(this object obj)
        {
            return Encoding.UTF8.GetBytes(obj.ToJson());
        }

        /// <summary>
        /// ClassName receives the caller's member name. Data is serialized only when debug is true.
        /// </summary>
        public static void Debug(this ILog log, object data, bool debug, [CallerMemberName] string ClassName = "", [CallerLineNumber] long LineNumber = 0, [CallerFilePath] string filename = "")
        {
            if (debug)
            {
                var jsonData = data.ToJson();
                log.Debug($"{ClassName} (file:{Path.GetFileName(filename)} , line {LineNumber}) ::\n{jsonData}", debug);
            }
        }
        
        /// <summary>
        /// Written at Info level with a "(DEBUG)" prefix.
        /// </summary>
        public static void Debug(this ILog log, string text, bool debug)
        {
            if (debug)
                log.Info("(DEBUG) " + text);
        }

        /// <summary>
        /// Returns an empty string if serialization fails. Reference loops are skipped.
        /// </summary>
        internal static string ToJson(this object obj)
        {
            var rawData = string.Empty;

            try
            {
                rawData = JsonConvert.SerializeObject(obj, UploaderExtension.SerializerSettings);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("ToJson :: " + ex.Message, ex);
            }

            return rawData;
        }

        /// <summary>
        /// Returns null when the value is not a single declared member or has no EnumMember
        /// attribute.
        /// </summary>
        public static string GetEnumMemberValue<T>(this T value)
            where T : Enum
        {
            var memInfo = typeof(T).GetTypeInfo().DeclaredMembers.SingleOrDefault(x => x.Name == value.ToString());
            return memInfo == null
                ? null
                : memInfo.GetCustomAttribute<EnumMemberAttribute>(inherit: false)?.Value;
        }

        /// <summary>
        /// Returns null on invalid or null input after logging, so callers must handle null.
        /// </summary>
        internal static T FromJson<T>(this string str) where T : class
        {
            var dataValue = default(T);

            try
            {
                dataValue = JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("ToJson :: " + ex.Message, ex);
            }

            return dataValue;
        }
    }
}
