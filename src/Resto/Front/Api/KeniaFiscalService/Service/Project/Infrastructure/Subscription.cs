/*
 * Connects the plugin's services to the front while the host runs. Start registers the cheque task
 * processor and adds two buttons. The plugins-menu button fetches initialization info from the
 * worker and shows it in a popup. The order-edit-screen button hands off to the customer PIN
 * service. Every registration returns a disposable kept in one composite, which Stop disposes to
 * remove them all.
 */
using System.Reactive.Disposables;
using Resto.Front.Api.Devices;
using Resto.Front.Api.KeniaFiscalService.Interfaces;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.KeniaFiscalService.Service.Project.Infrastructure
{
    /// <summary>
    ///     Класс для подписки на события Talrodex 
    /// </summary>
    internal sealed class Subscription : IHostedService
    {
        private IPluginContextWrapper _pluginContext;

        private IChequeTaskProcessor _chequeTaskProcessor;

        private IWorker _worker;

        private ICustomerTinService _customerTinService;

        /// <summary>
        /// Once Stop has disposed this composite, any later Add is disposed at once, so calling
        /// Start after Stop does not leave registrations in place.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;

        /// <summary>
        ///     Конструктор
        /// </summary>
        public Subscription(
            IPluginContextWrapper pluginContext,
            IChequeTaskProcessor chequeTaskProcessor,
            IWorker worker, 
            ICustomerTinService customerTinService)
        {
            _pluginContext = pluginContext;
            _chequeTaskProcessor = chequeTaskProcessor;
            _worker = worker;
            _customerTinService = customerTinService;

            _subscriptions = new CompositeDisposable();
        }

        /// <inheritdoc />
        public void Start()
        {
            Subscribe();
        }

        /// <inheritdoc />
        public void Stop()
        {
            Unsubscribe();
        }
        
        private void Subscribe()
        {
            _subscriptions.Add(_pluginContext.Operation.RegisterChequeTaskProcessor(_chequeTaskProcessor));
            _subscriptions.Add(_pluginContext.Operation.AddButtonToPluginsMenu(
                "Kenya Fiscal Service initialization",
                args =>
                {
                    args.Item1.ChangeProgressBarMessage("Receive data from Kenya Fiscal Service");

                    // Waits synchronously for the worker's result inside the button handler. The
                    // popup then shows its result code, message and date.
                    var model = _worker.SelectInitInfo().Result;
                    var textMsg =
                        $"ResultCode : {model.ResultCode}" +
                        $"\nMessage : {model.ResultMessage}" +
                        $"\nResponse date : {model.ResultDate}";

                    args.Item1.ShowClosePopup("Kenya Fiscal Service initialization", textMsg);
                }));

            _subscriptions.Add(_pluginContext.Operation.AddButtonToOrderEditScreen(
                "Add Customer PIN and Name",
                args =>
                {
                    // Passes the handler's three arguments on unchanged.
                    _customerTinService.AddCustomerTIN(args.Item1, args.Item2, args.Item3);
                }));
        }

        private void Unsubscribe()
        {
            _subscriptions.Dispose();
        }
    }
}
