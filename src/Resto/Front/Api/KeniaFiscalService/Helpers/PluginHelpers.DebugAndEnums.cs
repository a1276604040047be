/*
 * Holds shared plugin constants and two extension helpers: a JSON debug logger that writes only
 * when asked, and a reader of EnumMember attribute values. ExtOrdKey is the key under which order
 * external data is stored.
 */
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
    internal static partial class PluginHelpers
    {
        public static string PluginName = "Kenya Fiscal Serivce";
        public static string VersionDB = "001";
        public static string ExtOrdKey = "KenyaFiscalServiceData";

        /// <summary>
        /// Does nothing unless debug is true. Otherwise it serializes data with ToJson and prefixes
        /// it with the caller's member name, file name and line, which the compiler fills in
        /// through the Caller attributes.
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
        /// Finds the enum field whose name matches ToString and returns its EnumMember Value.
        /// Returns null when the field has no such attribute, or when ToString yields a combined
        /// flags name that matches no field.
        /// </summary>
        public static string GetEnumMemberValue<T>(this T value)
            where T : Enum
        {
            var memInfo = typeof(T).GetTypeInfo().DeclaredMembers.SingleOrDefault(x => x.Name == value.ToString());
            return memInfo == null
                ? null
                : memInfo.GetCustomAttribute<EnumMemberAttribute>(inherit: false)?.Value;
        }
    }
}
