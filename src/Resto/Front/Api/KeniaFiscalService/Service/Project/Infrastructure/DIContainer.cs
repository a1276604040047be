/*
 * Builds the plugin's service provider from an order-table context and calls StartHost on it
 * straight after building. All services are registered as singletons, plus Subscription as a
 * hosted service. Dispose reverses this with StopHost and then disposes the provider. Each step
 * has its own try block, so a failure while stopping is only logged and disposal still runs.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api.Devices;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Interfaces;
using Resto.Front.Api.KeniaFiscalService.Service.ChequeTaskProcessors;
using Resto.Front.Api.KeniaFiscalService.Service.Storages;
using Resto.Front.Api.KeniaFiscalService.Service.Project.Validators;
using Resto.Front.Api.KeniaFiscalService.Sql;

namespace Resto.Front.Api.KeniaFiscalService.Service.Project.Infrastructure
{
    /// <summary>
    ///     Контейнер зависимостей плагина
    /// </summary>
    internal class DIContainer : IDisposable
    {
        /// <summary>
        ///     Коллекция сервисов
        /// </summary>
        internal readonly ServiceProvider Services;

        /// <summary>
        /// Taken from the static plugin context rather than the container, so logging in Dispose
        /// does not depend on the provider.
        /// </summary>
        private readonly ILog _log = PluginContext.Log;

        /// <summary>
        ///     Конструктор сервис провайдера
        /// </summary>
        /// <param name="orderContext">  Контекст таблицы заказов </param>
        internal DIContainer(KeniaPluginOrderContext orderContext)
        {
            var services = new ServiceCollection();
            RegisterServices(services, orderContext);
            Services = services.BuildServiceProvider();
            Services.StartHost();
        }

        /// <summary>
        ///     Регистрация сервисов
        /// </summary>
        /// <param name="services">       Коллекция сервисов </param>
        /// <param name="orderContext">  Контекст таблицы заказов</param>
        private void RegisterServices(IServiceCollection services, KeniaPluginOrderContext orderContext)
        {
            services.AddSingleton<IChequeTaskProcessor, KeniaChequeTaskProcessor>();
            services.AddSingleton<IPluginContextWrapper, PluginContextWrapper>();
            services.AddSingleton<IFactoryBuildRequest, FactoryBuildRequest>();
            services.AddSingleton<ICustomerTinService, CustomerTinService>();
            services.AddSingleton<ISettingsService, SettingsService>();
            services.AddSingleton<IBillCounter, BillCounterKenya>();
            services.AddSingleton<IValidator, Validator>();
            services.AddSingleton<IStorage, Storage>();
            services.AddHostedService<Subscription>();
            services.AddSingleton<IWorker, Worker>();
            // The order context is registered as an existing instance. The provider does not
            // dispose instances it did not create, so the caller keeps ownership of its lifetime.
            services.AddSingleton(orderContext);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            try
            {
                Services.StopHost();
            }
            catch (Exception ex)
            {
                _log.DebugError(ex);
            }

            try
            {
                // Disposing the provider disposes the singletons it created itself.
                Services.Dispose();
            }
            catch (Exception ex)
            {
                _log.DebugError(ex);
            }
        }
    }
}
