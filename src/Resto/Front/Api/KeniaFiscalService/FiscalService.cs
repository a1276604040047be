/*
 * Plugin entry point: the constructor sets up the plugin's shared synchronization context,
 * registers the SQL Server Compact provider, creates the order database context, forces TLS 1.2
 * and builds the dependency container. It then resolves the validator and checks the
 * configuration. Any failure in these steps shows an error notification, is logged and shuts the
 * plugin down. The container is kept in a disposable collection, so Dispose releases it together
 * with anything else added there.
 */
using System;
using System.Net;
using System.Threading;
using Resto.Front.Api;
using System.Reactive.Disposables;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Properties;
using Resto.Front.Api.KeniaFiscalService.Sql;
using Resto.Front.Api.KeniaFiscalService.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api.KeniaFiscalService.Service.Project;
using Resto.Front.Api.KeniaFiscalService.Service.Project.Infrastructure;
using SQLCompact;

namespace Resto.Front.Api.KeniaFiscalService
{
    [PluginLicenseModuleId(ProgramModuleId: 21016318)]
    public class FiscalService: IFrontPlugin
    {
        /// <summary>
        /// Static and internal, so other plugin code can reach the context installed here.
        /// </summary>
        internal static readonly SynchronizationContext _mainSynchronizationContext = new SynchronizationContext();

        /// <summary>
        /// Holds the DI container once it is added, so Dispose tears it down.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private readonly IValidator _validator;

        /// <summary>
        /// Конструктор
        /// </summary>
        public FiscalService()
        {
            PluginLog.StartMethod(PluginContext.Log);

            try
            {
                // Installed first, so the rest of the constructor runs with this context as
                // current.
                SynchronizationContext.SetSynchronizationContext(_mainSynchronizationContext);

                // Registers the provider before the database context is created on the next lines.
                SQL40.Initialize();

                // Starts as null and is filled by CreateDB through the ref argument.
                KeniaPluginOrderContext dbContext = null;
                KeniaPluginOrderContext.CreateDB(null, Settings.Default.DebugMode, ref dbContext);

                // Process-wide setting, so later HTTPS connections in the process, including the
                // Worker's HttpClient, use TLS 1.2.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                var container = new DIContainer(dbContext);
                _validator = container.Services.GetRequiredService<IValidator>();
                _subscriptions.Add(container);

                // A failed check throws PluginSettingsException, which matches neither specific
                // catch and lands in the general one: error message, log and shutdown.
                if (!_validator.IsValidConfig(out string error))
                {
                    throw new PluginSettingsException(error);
                }

                PluginContext.Operations.AddNotificationMessage("Plugin Kenya Fiscal Service started successfully", GlobalConst.PluginName, GlobalConst.TimeOutMessage);

                PluginLog.FinishMethod(PluginContext.Log, "Plugin Kenya Fiscal Service started successfully");
            }
            catch (LicenseRestrictionException ex)
            {
                // Every catch branch shows the same notification, logs the exception and shuts the
                // plugin down; they differ only in the log text.
                PluginContext.Operations.AddErrorMessage("Plugin Kenya Fiscal Service failed to start", GlobalConst.PluginName, GlobalConst.TimeOutMessage);
                PluginLog.DebugError(PluginContext.Log, ex);
                PluginContext.Shutdown();
            }
            catch (PaymentSystemRegistrationException ex)
            {
                PluginContext.Operations.AddErrorMessage("Plugin Kenya Fiscal Service failed to start", GlobalConst.PluginName, GlobalConst.TimeOutMessage);
                PluginLog.DebugError(PluginContext.Log, "Cheque task processor was not registered", ex);
                PluginContext.Shutdown();
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage("Plugin Kenya Fiscal Service failed to start", GlobalConst.PluginName, GlobalConst.TimeOutMessage);
                PluginLog.DebugError(PluginContext.Log, ex);
                PluginContext.Shutdown();
            }
        }

        /// <summary>
        /// Освобождение ресурсов
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Errors during disposal are logged and swallowed, so Dispose does not throw.
                _subscriptions.Dispose();
            }
            catch (Exception exception)
            {
                PluginLog.DebugError(PluginContext.Log, exception);
            }
        }
    }
}
