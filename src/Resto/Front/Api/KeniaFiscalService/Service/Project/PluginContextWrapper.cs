using Resto.Front.Api.KeniaFiscalService.Interfaces;

namespace Resto.Front.Api.KeniaFiscalService.Service.Project
{
    /// <summary>
    ///     Класс - обертка для <see cref="PluginContext" />
    /// </summary>
    internal sealed class PluginContextWrapper : IPluginContextWrapper
    {
        /// <inheritdoc />
        public ILog Log => PluginContext.Log;

        /// <inheritdoc />
        public IOperationService Operation => PluginContext.Operations;

        /// <inheritdoc />
        public IPluginIntegrationService Integration => PluginContext.Integration;
    }
}
