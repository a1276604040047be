/*
 * Extension methods on ILog that add where a log line came from, using caller-info parameters
 * filled in at each call site. Every message takes the form "(File: name, line N), Function::
 * member :: content" and is passed to the log's Info, Warn or Error method. Attached objects are
 * serialized as compact JSON with enum names instead of numbers. StartMethod and FinishMethod can
 * mask every property whose name contains "password".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Resto.Front.Api.KeniaFiscalService.Extensions
{
    internal static class PluginLog
    {
        /// <summary>
        /// Shared by all serialization here: ignoring reference loops keeps cyclic object graphs
        /// from throwing, Formatting.None keeps the output on one line, and StringEnumConverter
        /// writes enum names.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.None,
            Converters = { new StringEnumConverter() }
        };

        private const string StartFunction = "Start";
        private const string FinishFunction = "Finish";

        public static void StartMethod(this ILog log, string text = "", object data = null,
            bool ignorePassword = false, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                Message(StartFunction, text, data, ignorePassword), log.Info);
        }

        public static void FinishMethod(this ILog log, string text = "", object data = null, 
            bool ignorePassword = false, [CallerMemberName] string functionName = "", [CallerLineNumber] long lineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                Message(FinishFunction, text, data, ignorePassword), log.Info);
        }

        /// <summary>
        /// Does not mask passwords. With null data, the content is just the text followed by ":".
        /// </summary>
        public static void DebugInfo(this ILog log, string text = "", object data = null, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), text + ":" + Serialize(data), log.Info);
        }

        public static void DebugWarn(this ILog log, string text = "", object data = null, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), text + ":" + Serialize(data), log.Warn);
        }

        /// <summary>
        /// Reads ex.Message first, so ex must not be null. When there is no inner exception, its
        /// line is left empty.
        /// </summary>
        public static void DebugError(this ILog log, string text, Exception ex, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), 
                                 text + ": ERROR: " + ex.Message
                                 + Environment.NewLine + ex.InnerException?.Message
                                 + Environment.NewLine + " StackTrace: " + ex?.StackTrace, log.Error);
        }

        public static void DebugError(this ILog log, Exception ex, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                "ERROR: " + ex.Message
                + Environment.NewLine + ex.InnerException?.Message
                + Environment.NewLine + " StackTrace: " + ex?.StackTrace, log.Error);
        }

        /// <summary>
        /// Chosen when the second argument is not an Exception, or when only a text is given,
        /// because the Exception overload above has no default for ex.
        /// </summary>
        public static void DebugError(this ILog log, string errorText = "", object data = null, [CallerMemberName] string functionName = "",
            [CallerLineNumber] long lineNumber = 0, [CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), "ERROR: " + errorText + ":" + Serialize(data), log.Error);
        }

        /// <summary>
        /// Returns "" for null data. Otherwise it returns a newline followed by one-line JSON, so
        /// the JSON starts on its own line in the log.
        /// </summary>
        private static string Serialize(object data, bool ignorePassword = false)
        {
            if (data == null)
                return string.Empty;

            if (ignorePassword)
            {
                // Every property whose name holds "password" is logged as "***".
                var token = JToken.FromObject(data, JsonSerializer.Create(SerializerSettings));
                // ToList takes a snapshot of the matches before any value is changed, because
                // assigning while walking Descendants would alter the tree being enumerated. A
                // primitive token is not a JContainer and yields an empty list. Example:
                // {"User":"a","UserPassword":"x"} becomes {"User":"a","UserPassword":"***"}.
                foreach (var property in (token as JContainer)?.Descendants().OfType<JProperty>()
                             .Where(x => x.Name.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0).ToList() ?? new List<JProperty>())
                    property.Value = "***";
                // Serializes the masked token instead of the original object, so the "***" values
                // reach the output.
                data = token;
            }

            return "\n" + JsonConvert.SerializeObject(data, SerializerSettings);
        }

        private static void LogMessage(string baseMessage, string content, Action<string> logMethod)
        {
            // Nothing is logged when logMethod is null.
            logMethod?.Invoke(baseMessage + " :: " + content);
        }

        private static string BaseMessage(string functionName, long lineNumber, string filename)
        {
            // Path.GetFileName keeps only the file name from the full caller path.
            return $"(File: {Path.GetFileName(filename)}, line {lineNumber}), Function:: {functionName}";
        }

        /// <summary>
        /// With null data, the result ends in ": " with nothing after it. Otherwise the data part
        /// starts with the runtime type's full name.
        /// </summary>
        private static string Message(string function, string text, object data, bool ignorePassword = false)
        {
            var dataString = string.Empty;
            if (data != null)
                dataString = $"{data.GetType()} is:{Serialize(data, ignorePassword)}";
            return $"{function}:: {text}: {dataString}";
        }
    }
}
