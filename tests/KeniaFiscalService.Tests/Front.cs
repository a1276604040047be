using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KeniaFiscalService.Tests
{
    /// <summary>Sets up the stand-in front as the front does before it constructs the plug-in.</summary>
    internal static class Front
    {
        /// <summary>One folder for the whole run: the plug-in keeps its database context for the process.</summary>
        internal static readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "kenya-fiscal-" + Guid.NewGuid().ToString("N"));

        internal static string CounterFile => Path.Combine(DataDirectory, "counter.json");

        /// <summary>The next invoice number, as the plug-in saved it.</summary>
        internal static ulong SavedCounter => JObject.Parse(File.ReadAllText(CounterFile))["Counter"].Value<ulong>();

        internal static StandInFront Create(params string[] taxCategoryNames)
        {
            var front = new StandInFront(DataDirectory);
            foreach (var name in taxCategoryNames)
                front.TaxCategories.Add(new TaxCategory { Name = name, VatPercent = 16m });
            PluginContext.Use(front);
            return front;
        }
    }
}
