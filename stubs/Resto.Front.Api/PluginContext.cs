// Stand-in for the front's plug-in API (the front is a host program that cannot run here):
// only the types and members this plug-in calls. See the README.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>The plug-in's view of the front; the example or a test sets it up with <see cref="Use" />.</summary>
    public static class PluginContext
    {
        private static StandInFront _front;

        public static void Use(StandInFront front) => _front = front;

        public static ILog Log => _front;
        public static IOperationService Operations => _front;
        public static IPluginIntegrationService Integration => _front;

        public static void Shutdown() => _front.IsShutDown = true;
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IPluginIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    public interface IOperationService
    {
        void AddNotificationMessage(string message, string title, TimeSpan timeout);
        void AddWarningMessage(string message, string title, TimeSpan timeout);
        /// <summary>The two-argument form, as the plug-in calls it: the title comes first.</summary>
        void AddWarningMessage(string title, string message);
        void AddErrorMessage(string message, string title, TimeSpan timeout);
        IReadOnlyList<ITaxCategory> GetTaxCategories();
        IProduct TryGetProductById(Guid productId);
        IOrder GetOrderById(Guid orderId);
        bool IsAllCafeSessionsClosed();
        ICredentials GetDefaultCredentials();
        void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, ICredentials credentials);
        void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback);
        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback);
    }
}
