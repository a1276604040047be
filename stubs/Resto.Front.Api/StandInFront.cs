// Stand-in for the front itself: a working in-memory front behind the plug-in API, set up by the
// example or a test. It keeps what the plug-in asks for and records what it does. See the README.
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
    public sealed class StandInFront : IOperationService, IPluginIntegrationService, ILog, ICredentials
    {
        private readonly string _dataStorageDirectory;

        public StandInFront(string dataStorageDirectory)
        {
            _dataStorageDirectory = dataStorageDirectory;
        }

        public List<ITaxCategory> TaxCategories { get; } = new List<ITaxCategory>();
        public Dictionary<Guid, IProduct> Products { get; } = new Dictionary<Guid, IProduct>();
        public Dictionary<Guid, Order> Orders { get; } = new Dictionary<Guid, Order>();
        public bool AllCafeSessionsClosed { get; set; } = true;

        /// <summary>Messages shown to the cashier, as "kind: title: message".</summary>
        public List<string> Messages { get; } = new List<string>();
        public List<string> LogLines { get; } = new List<string>();
        public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();
        public Dictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>> PluginsMenuButtons { get; } = new Dictionary<string, Action<(IViewManager vm, IReceiptPrinter printer)>>();
        public Dictionary<string, Action<(IOrder order, IOperationService os, IViewManager vm)>> OrderEditScreenButtons { get; } = new Dictionary<string, Action<(IOrder order, IOperationService os, IViewManager vm)>>();
        public bool IsShutDown { get; set; }

        public string GetDataStorageDirectoryPath() => _dataStorageDirectory;

        public void Info(string message) => LogLines.Add("INFO " + message);
        public void Warn(string message) => LogLines.Add("WARN " + message);
        public void Error(string message) => LogLines.Add("ERROR " + message);
        public void Error(string message, Exception exception) => LogLines.Add("ERROR " + message + " " + exception);

        /// <summary>
        /// The timeout is ignored and the message is only appended to Messages, whereas the front
        /// shows it to the cashier for that time.
        /// </summary>
        public void AddNotificationMessage(string message, string title, TimeSpan timeout) => Messages.Add($"notification: {title}: {message}");
        public void AddWarningMessage(string message, string title, TimeSpan timeout) => AddWarningMessage(title, message);
        public void AddWarningMessage(string title, string message) => Messages.Add($"warning: {title}: {message}");
        public void AddErrorMessage(string message, string title, TimeSpan timeout) => Messages.Add($"error: {title}: {message}");

        public IReadOnlyList<ITaxCategory> GetTaxCategories() => TaxCategories;
        public IProduct TryGetProductById(Guid productId) => Products.TryGetValue(productId, out var product) ? product : null;
        public IOrder GetOrderById(Guid orderId) => Orders[orderId];
        public bool IsAllCafeSessionsClosed() => AllCafeSessionsClosed;
        public ICredentials GetDefaultCredentials() => this;

        /// <summary>
        /// The credentials and the item's DoCopyOnPrecheck flag are ignored here and only the value
        /// is kept, while the front honours the flag.
        /// </summary>
        public void AddOrderExternalData(string key, ExternalDataItem item, IOrder order, ICredentials credentials) => Orders[order.Id].ExternalData[key] = item.Value;
        public void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials) => Orders[order.Id].ExternalData.Remove(key);

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor)
        {
            ChequeTaskProcessors.Add(processor);
            return new Registration(() => ChequeTaskProcessors.Remove(processor));
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager vm, IReceiptPrinter printer)> callback)
        {
            PluginsMenuButtons.Add(caption, callback);
            return new Registration(() => PluginsMenuButtons.Remove(caption));
        }

        public IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService os, IViewManager vm)> callback)
        {
            OrderEditScreenButtons.Add(caption, callback);
            return new Registration(() => OrderEditScreenButtons.Remove(caption));
        }

        private sealed class Registration : IDisposable
        {
            private Action _remove;

            public Registration(Action remove) => _remove = remove;

            public void Dispose()
            {
                _remove?.Invoke();
                _remove = null;
            }
        }
    }

    public sealed class TaxCategory : ITaxCategory
    {
        public string Name { get; set; }
        public decimal VatPercent { get; set; }
    }

    public sealed class Product : IProduct
    {
        public ITaxCategory TaxCategory { get; set; }
    }

    public sealed class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Dictionary<string, string> ExternalData { get; } = new Dictionary<string, string>();

        public string TryGetOrderExternalDataByKey(string key) => ExternalData.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>The cashier: answers popups and keyboards from a script, and records what was shown.</summary>
    public sealed class ScriptedViewManager : IViewManager
    {
        private readonly Queue<object> _answers;

        /// <param name="answers">In order: a bool? for each Yes/No/Cancel popup (null is Cancel), a string for each keyboard.</param>
        public ScriptedViewManager(params object[] answers)
        {
            _answers = new Queue<object>(answers);
        }

        /// <summary>What the plug-in showed, in order.</summary>
        public List<string> Shown { get; } = new List<string>();
        public int UnusedAnswers => _answers.Count;

        public void ChangeProgressBarMessage(string message) => Shown.Add("progress: " + message);
        public void ShowClosePopup(string title, string message) => Shown.Add($"popup: {title}: {message}");
        public void ShowErrorPopup(string message) => Shown.Add("error: " + message);

        public bool? ShowYesNoCancelPopup(string title, string message)
        {
            Shown.Add($"question: {title}: {message}");
            return (bool?)_answers.Dequeue();
        }

        /// <summary>
        /// Contents, isMultiline and maxLength are ignored, so the scripted string comes back as it
        /// is, even when it is longer than maxLength, which the front's keyboard would not accept.
        /// </summary>
        public string ShowKeyboard(string caption, string contents, bool isMultiline, int maxLength)
        {
            Shown.Add("keyboard: " + caption);
            return (string)_answers.Dequeue();
        }
    }
}
