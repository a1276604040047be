using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Licensing;

namespace FrontHost
{
    /// <summary>
    /// Does the front's part in starting the plug-in: finds the plug-in class in the built plug-in
    /// assembly, asks the licence server for its module, and constructs it only when licensed.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var assemblyPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resto.Front.Api.KeniaFiscalService.dll");
            var pluginType = Assembly.LoadFrom(assemblyPath).GetTypes()
                .Single(t => typeof(IFrontPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            var moduleId = pluginType.GetCustomAttribute<PluginLicenseModuleIdAttribute>().ProgramModuleId;
            Console.WriteLine($"Plug-in {pluginType.FullName}, licence module {moduleId}");

            if (!LicenseServer.IsModuleLicensed(moduleId))
            {
                Console.WriteLine($"The licence for module {moduleId} is refused: the plug-in is not started.");
                return;
            }

            PluginContext.Use(new StandInFront(Path.Combine(Path.GetTempPath(), "KeniaFiscalService")));
            using ((IFrontPlugin)Activator.CreateInstance(pluginType))
            {
                Console.WriteLine("The plug-in is running; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
