/*
 * Registers services as IHostedService singletons and starts or stops all of them through the
 * provider. GetServices returns them in registration order, so StopHost stops them in the same
 * order they were started, not reversed. With no catch, one service that throws skips every
 * service after it.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api.KeniaFiscalService.Interfaces;

namespace Resto.Front.Api.KeniaFiscalService.Extensions
{
    /// <summary>
    ///     Регистрация, запуск и остановка <see cref="IHostedService" />
    /// </summary>
    internal static class HostedServiceExtension
    {
        internal static IServiceCollection AddHostedService<T>(this IServiceCollection services)
            where T : class, IHostedService
        {
            return services.AddSingleton<IHostedService, T>();
        }

        internal static void StartHost(this IServiceProvider services)
        {
            foreach (var service in services.GetServices<IHostedService>())
                service.Start();
        }

        internal static void StopHost(this IServiceProvider services)
        {
            foreach (var service in services.GetServices<IHostedService>())
                service.Stop();
        }
    }
}
