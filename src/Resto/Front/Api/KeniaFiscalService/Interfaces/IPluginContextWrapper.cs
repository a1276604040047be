/*
 * Groups the front's log, operation and integration services behind one interface that callers
 * receive as an instance.
 */
namespace Resto.Front.Api.KeniaFiscalService.Interfaces
{
    /// <summary>
    ///     Обертка для <see cref="PluginContext" />
    /// </summary>
    internal interface IPluginContextWrapper
    {
        ILog Log { get; }

        IOperationService Operation { get; }

        /// <summary>
        /// Integration supplies the plug-in's data storage directory path.
        /// </summary>
        IPluginIntegrationService Integration { get; }
    }
}
