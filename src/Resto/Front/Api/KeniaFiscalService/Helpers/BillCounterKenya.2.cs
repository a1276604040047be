/*
 * Keeps one counter object per process. It is read lazily from counter.json in the plugin
 * data-storage directory on first access, and written back only when Save is called.
 */
using Newtonsoft.Json;
using System.IO;

namespace Resto.Front.Api.KeniaFiscalService.Helpers
{
    public class BillCounterKenya
    {
        private static BillCounterKenya _instance;

        private static string configPath => Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "counter.json");

        public static BillCounterKenya INSTANCE
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BillCounterKenya();

                    if (File.Exists(configPath))
                        try
                        {
                            // If reading or parsing fails, _instance is reset to null before the
                            // exception is rethrown, so the next access tries the file again
                            // instead of keeping the default object.
                            _instance = JsonConvert.DeserializeObject<BillCounterKenya>(File.ReadAllText(configPath));
                        }
                        catch { _instance = null; throw; }
                }

                return _instance;
            }
        }

        public ulong Counter { get; set; }

        public void Save()
        {
            File.WriteAllText(configPath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// Json.NET calls this constructor and then fills properties from the file, so a file
        /// without a Counter value gives 1, as a missing file does.
        /// </summary>
        [JsonConstructor]
        private BillCounterKenya()
        {
            Counter = 1;
        }
    }
}
