using System;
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
            // Starts at 1 when the file is missing. A file that cannot be read or holds no counter
            // throws, so the numbers already issued are never started over.
            Counter     = 1;
            if (!File.Exists(_configPath))
                return;
            try
            {
                var counterKenya = JsonConvert.DeserializeObject<CounterKenya>(File.ReadAllText(_configPath));
                Counter = counterKenya?.Counter ?? throw new InvalidDataException("The file holds no counter.");
            }
            catch (Exception e)
            {
                throw new InvalidDataException($"The bill counter {_configPath} cannot be read: {e.Message}", e);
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
