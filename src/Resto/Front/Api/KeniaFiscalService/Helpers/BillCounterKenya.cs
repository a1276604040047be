/*
 * Keeps one ulong counter that persists as indented JSON in counter.json under the plugin's data
 * storage directory. INSTANCE reads the file once and caches the result in a static field. Callers
 * change Counter on that shared object and must call Save to write it back.
 */
using System.IO;
using Newtonsoft.Json;

namespace Resto.Front.Api.KeniaFiscalService.Helpers
{
    public class BillCounterKenya
    {
        public ulong Counter { get; set; }
        private static BillCounterKenya _instance;

        /// <summary>
        /// The path is rebuilt on every access, so it always follows the directory the integration
        /// currently reports.
        /// </summary>
        private static string configPath =>
            Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "counter.json");
        
        /// <summary>
        /// Loaded lazily on first access. A missing counter.json leaves a fresh instance whose
        /// Counter starts at 1; an unreadable one throws at each access.
        /// </summary>
        public static BillCounterKenya INSTANCE
        {
            get
            {
                if (_instance == null)
                {
                    // The instance is assigned before the file check, so a missing file still
                    // leaves a cached object for later accesses.
                    _instance = new BillCounterKenya();

                    if (!File.Exists(configPath))
                        return _instance;

                    try
                    {
                        _instance = JsonConvert.DeserializeObject<BillCounterKenya>(File.ReadAllText(configPath));
                    }
                    catch
                    {
                        // The cache is cleared before rethrowing, so the next access reads the
                        // file again.
                        _instance = null;
                        throw;
                    }
                }

                return _instance;
            }
        }


        public void Save()
        {
            // Overwrites the whole file with the current state, including Counter.
            File.WriteAllText(configPath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        [JsonConstructor]
        private BillCounterKenya()
        {
            // Json.NET calls this constructor before it fills in properties, so a Counter present
            // in the file replaces this 1.
            Counter = 1;
        }
    }
}
