/*
 * Acts as the plugin entry point. The constructor registers the SQL Server Compact provider,
 * passes keniaContext by ref to KeniaPluginOrderContext.CreateDB, and sets TLS 1.2 for outgoing
 * connections. It then requires exactly one tax category matching the configured default VAT name
 * before registering a KeniaChequeTaskProcessor and two buttons. The context, the Worker and each
 * registration handle go into one CompositeDisposable, so Dispose releases them together. Failures
 * inside the try are logged and the plugin shuts itself down; the provider and CreateDB steps run
 * before the try, so their exceptions leave the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Disposables;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Helpers;
using Resto.Front.Api.KeniaFiscalService.Sql;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.KeniaFiscalService
{
    [PluginLicenseModuleId(21016318)]
    public class FiscalService : IFrontPlugin, IDisposable
    {
        /// <summary>
        /// Filled through CreateDB's ref parameter, shared with the cheque task processor and
        /// released with the subscriptions.
        /// </summary>
        KeniaPluginOrderContext keniaContext;
        /// <summary>
        /// Holds only what was added before any failure, and Dispose releases exactly that.
        /// </summary>
        private readonly CompositeDisposable subscribtions = new CompositeDisposable();
        private readonly ButtonToPluginsMenu _buttonToPluginsMenu = new ButtonToPluginsMenu();
        /// <summary>
        /// The same instance serves both the cheque task processor and the initialization button.
        /// </summary>
        private readonly Worker worker = new Worker();
        public FiscalService()
        {
            // Runs before CreateDB so the provider row is already in the configuration when the
            // context is set up.
            SQLCompact.SQL40.Initialize();
            
            KeniaPluginOrderContext.CreateDB(null, Properties.Settings.Default.DebugMode, ref keniaContext);
            
            // This setting applies process-wide to ServicePointManager-based connections, not only
            // to this plugin's.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                
                // A null result becomes an empty list, which then fails the count check; Equals
                // makes the name match exact and case-sensitive.
                var taxCats = PluginContext.Operations.GetTaxCategories()
                    ?.Where(x => x.Name.Equals(Properties.Settings.Default.DefaultVat))
                    .ToList() ?? new List<Api.Data.Taxes.ITaxCategory>();
                PluginContext.Log.DebugInfo("taxCats is", taxCats);
                
                // Zero matches and two or more matches both throw here, and the general catch
                // below logs and shuts down.
                if (taxCats is null || taxCats.Count() != 1)
                {
                    throw new Exception("Default VAT category is more than 1. Please check Tax categories in Syrve Office...");
                }
                
                
                
                var taskProcessor = new KeniaChequeTaskProcessor(worker, keniaContext );
                subscribtions.Add(keniaContext);
                subscribtions.Add(worker);
                subscribtions.Add(PluginContext.Operations.RegisterChequeTaskProcessor(taskProcessor));
                subscribtions.Add(PluginContext.Operations.AddButtonToPluginsMenu(
                    PluginHelpers.PluginName + " initialization", AddButtonToPluginsMenu));
                
                // The lambda unpacks the three tuple items into AddCustomerTIN.
                subscribtions.Add(PluginContext.Operations.AddButtonToOrderEditScreen("Add Customer PIN and Name",
                    x =>  { _buttonToPluginsMenu.AddCustomerTIN(x.Item1, x.Item2, x.Item3); return; }));
            }
            catch (LicenseRestrictionException ex)
            {
                PluginContext.Log.DebugError(ex);
                PluginContext.Shutdown();
            }
            catch (PaymentSystemRegistrationException ex)
            {
               
                PluginContext.Log.ErrorFormat(
                    "FiscalService cheque task processor was not registered Reason: {0}", ex.Message);

                PluginContext.Shutdown();
            }
            catch (Exception ex)
            {
                PluginContext.Log.ErrorFormat(
                    "FiscalService cheque task processor exception Reason: {0}", ex.Message);
                PluginContext.Shutdown();
            }
        }
        /// <summary>
        /// .Result blocks the calling thread until SelectInitInfo finishes, and a faulted task
        /// surfaces as AggregateException.
        /// </summary>
        void AddButtonToPluginsMenu((IViewManager viewManager, IReceiptPrinter) obj)
        {
            obj.viewManager.ChangeProgressBarMessage("Receive data from Kenya Fiscal Service");
            var data = worker.SelectInitInfo().Result;
            var message=$"ResultCode : {data.ResultCode}\nMessage : {data.ResultMessage}\nResponse date : {data.ResultDate}";
            // With code "000" only a trailing newline is added; other codes show the same text
            // without it.
            if (data.ResultCode.Equals("000"))
            {
                message += "\n";
            }
            obj.viewManager.ShowClosePopup(PluginHelpers.PluginName + " initialization", message);
        }
        /// <summary>
        /// Does nothing if the field is null; CompositeDisposable ignores repeated Dispose calls.
        /// </summary>
        public void Dispose() => subscribtions?.Dispose();
       
    }
}
