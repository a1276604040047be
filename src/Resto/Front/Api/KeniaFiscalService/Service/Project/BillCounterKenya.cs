using Resto.Front.Api.KeniaFiscalService.Interfaces;
using Newtonsoft.Json;
using System.IO;
using Resto.Front.Api.KeniaFiscalService.Models;


namespace Resto.Front.Api.KeniaFiscalService.Service.Project
{
    internal sealed class BillCounterKenya : IBillCounter
    {
        private readonly string _configPath;

        public ulong Counter { get; set; }

        public BillCounterKenya(IPluginContextWrapper pluginContext)
        {
            _configPath = Path.Combine(pluginContext.Integration.GetDataStorageDirectoryPath(), "counter.json");
            // Starts at 1 when the file is missing, unreadable or deserializes to null. Read
            // errors are swallowed.
            Counter     = 1;
            if (!File.Exists(_configPath))
                return;
            try
            {
                var counterKenya = JsonConvert.DeserializeObject<CounterKenya>(File.ReadAllText(_configPath));
                if (counterKenya != null)
                    Counter = counterKenya.Counter;
            }
            catch
            {
            }
        }

        public void Save()
        {
            // Overwrites the whole file. Only the public Counter property is written, not the
            // private path.
            File.WriteAllText(_configPath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
