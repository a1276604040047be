/*
 * Hooks into the host's cheque printing to register each sale, refund or cancellation with a
 * fiscal service and print the fiscal details. Before a cheque, BeforeDoChequeAction resolves the
 * payment type, loads customer data and builds a request through the request factory.
 * GetOrSendFiscalData then either reuses a stored response or sends the request through the worker
 * and stores the result. BuildReceipt turns the response into a markup section printed after the
 * cheque. The bill counter is incremented and saved only after a real send. After the cheque,
 * AfterDoChequeAction updates the stored order's document data, and every other hook does nothing.
 */
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Devices;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Helpers;
using Resto.Front.Api.KeniaFiscalService.Interfaces;
using Resto.Front.Api.KeniaFiscalService.Models;
using Resto.Front.Api.KeniaFiscalService.Service;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Resto.Front.Api.KeniaFiscalService.Service.ChequeTaskProcessors
{
    internal sealed class KeniaChequeTaskProcessor : IChequeTaskProcessor
    {
        private readonly IFactoryBuildRequest _factoryBuildRequest;
        private readonly IPluginContextWrapper _pluginContextWrapper;
        private readonly IWorker _worker;
        private readonly IStorage _storage;
        private readonly ISettingsService _settings;
        private readonly IBillCounter _billCounter;
        private readonly ILog _log;

        /// <summary>
        /// Runs whatever the PostResult says, passing the whole cheque task to storage so the
        /// stored order's document data is refreshed.
        /// </summary>
        public void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager)
        {
            _storage.UpdateOrderDocumentData(chequeTask);
        }
        /// <summary>
        /// Any exception from these steps, including a fiscal service error, is rethrown as an
        /// OperationCanceledException that keeps only the original message, not the inner
        /// exception.
        /// </summary>
        public BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            _log.StartMethod();
            var retVal = new BeforeDoChequeActionResult();
            try
            {
                var paymentTypeCode = _factoryBuildRequest.ResolvePaymentType(chequeTask);
                _log.DebugInfo("paymentTypeCode is", paymentTypeCode);
                var externalData =
                    _factoryBuildRequest.GetExternalData(chequeTask.OrderId);
                _log.DebugInfo("externalData is", externalData);
                var request = _factoryBuildRequest.BuildRequest(chequeTask, paymentTypeCode, externalData);
                // sent comes back true only when the request went to the service during this call;
                // a reused stored response leaves it false.
                var response = GetOrSendFiscalData(chequeTask, request, out var sent);
                // The fiscal section goes into AfterCheque, so it prints after the cheque body;
                // its invoice number comes from the request, not from the service's reply.
                retVal.AfterCheque = new List<Document>(1)
                {
                    BuildReceipt(response,externalData, request.InvcNo)
                };
                // Reached only when fetching the reply and building the receipt did not throw; a
                // cached reprint sends nothing and leaves the counter. Saved at once so the count
                // persists.
                if (sent)
                {
                    _billCounter.Counter++;
                    _billCounter.Save();
                }
            }
            catch (Exception exception)
            {
                throw new OperationCanceledException(exception.Message);
            }
            _log.FinishMethod("result is", retVal);
            return retVal;
        }
      


        /// <summary>
        /// Every collaborator comes from the caller, and the log is read from the plugin context
        /// wrapper, so that wrapper cannot be null here.
        /// </summary>
        public KeniaChequeTaskProcessor(IPluginContextWrapper pluginContext, IWorker worker,
            IStorage storage, ISettingsService settings, IBillCounter billCounter, IFactoryBuildRequest factoryBuildRequest)
        {
            _factoryBuildRequest = factoryBuildRequest;
            _pluginContextWrapper = pluginContext;
            _worker = worker;
            _storage = storage;
            _settings = settings;
            _billCounter = billCounter;
            _log = pluginContext.Log;
        }
        public bool IsPrimary => false;

        /// <summary>
        /// Gets the fiscal data. If it's new doc - send it to the service
        /// </summary>
        private TrnsSalesSaveWrResData GetOrSendFiscalData(ChequeTask chequeTask, TrnsSalesSaveWrReq request, out bool sent)
        {
            _log.StartMethod();
            sent = false;
            // Refunds and cancellations are looked up through the refund order store and all other
            // cheques through the sale order store, both by order id.
            var storedOrder = chequeTask.IsRefund || chequeTask.IsCancellation
                ? _storage.GetRefundOrderById(chequeTask.OrderId)
                : _storage.GetSaleOrderById(chequeTask.OrderId);

            if (storedOrder?.Response != null)
            {
                // The stored response is reused only when the stored cheque task has a prepayment
                // list that exists and is empty; a missing task or list maps to -1, so in those
                // cases and with any prepayments the request is sent again.
                if ((storedOrder.ChequeTask?.PrepaymentIds?.Count ?? -1) == 0)
                {
                    _log.DebugWarn($"Order #{chequeTask.OrderNumber} was sent early. Just printing...");
                    _pluginContextWrapper.Operation.AddWarningMessage(GlobalConst.PluginName,
                        $"Order #{chequeTask.OrderNumber} was sent early. Just printing...");
                    _log.FinishMethod("cached");
                    return storedOrder.Response;
                }
            }
            // A first attempt records the order before sending; an order that is found with no
            // response, or with prepayments, is sent again without being created a second time.
            if (storedOrder is null)
            {
               _storage.CreateOrder(chequeTask);
            }
            // Blocks on the asynchronous call through Result, so a fault inside it arrives as an
            // AggregateException and is handled by BeforeDoChequeAction's catch.
            TrnsSalesSaveWrRes result = _worker.SaveSaleAsync(request).Result;
            // Result codes "000" and "924" both count as success; a null reply is reported with
            // code -1 and the message "No answer".
            if (result is null || !result.ResultCode.Equals("000") && !result.ResultCode.Equals("924"))
            {
                var errorDescription = $"Error from FiscalService\nError code: {result?.ResultCode ?? "-1"}\nMessage: {result?.ResultMessage ?? "No answer"}";
                _log.DebugError(errorDescription);
                throw new Exception(errorDescription);
            }
            // Saving the response data against the order is what a later call for the same order
            // finds as storedOrder.Response.
            _storage.UpdateOrderResponseData(chequeTask, result.Data);
            sent = true;
            _log.FinishMethod();
            return result.Data;
        }

        /// <summary>
        /// Builds the receipt section with the fiscal data
        /// </summary>
        private Document BuildReceipt(TrnsSalesSaveWrResData data, KenyaFiscalServiceExternalData externalData, ulong invcNo)
        {
            _log.StartMethod();

            // Builds the section as an XML tree of the host's print markup elements, opened and
            // closed by a line element.
            var root = new XElement("f0", new XElement("line"));

            root.Add(new XElement("center", "SCU Information"));
            // Date and time both come from the same response timestamp, formatted separately into
            // the left and right columns.
            root.Add(new XElement("pair",
                new XAttribute("left", string.Format("Date : {0:yyyy/MM/dd}", data.VscuRcptPbctDate)),
                new XAttribute("right", string.Format("Time : {0:HH:mm:ss}", data.VscuRcptPbctDate))));
            root.Add(new XElement("pair",
                new XAttribute("left", "SCU ID:"),
                new XAttribute("right", data.MrcNo)));
            // The invoice shows the service's SdcId and the request's invoice number joined by a
            // slash, e.g. SdcId "X" and number 42 give "X/42".
            root.Add(new XElement("pair",
                new XAttribute("left", "CU INVOICE NO.:"),
                new XAttribute("right", string.Format("{0}/{1}", data.SdcId, invcNo))));
            // Long values print in 4-character groups joined by dashes: "ABCDEFGHIJ" prints as
            // ABCD-EFGH-IJ, and a null value prints nothing after the label.
            root.Add(new XElement("center", "Internal Data:", new XElement("np"),
                string.Join("-", data?.IntrlData?.SplitIntoChunks(4) ?? Array.Empty<string>())));
            root.Add(new XElement("center", "Receipt signature:", new XElement("np"),
                string.Join("-", data?.RcptSign?.SplitIntoChunks(4) ?? Array.Empty<string>())));

            // Customer lines appear only when external data exists and that field is non-empty,
            // each checked on its own.
            if (!string.IsNullOrEmpty(externalData?.CustomerName))
            {
                root.Add(new XElement("pair",
                    new XAttribute("left", "Customer name:"),
                    new XAttribute("right", externalData.CustomerName)));
            }

            if (!string.IsNullOrEmpty(externalData?.CustomerPin))
            {
                root.Add(new XElement("pair",
                    new XAttribute("left", "Customer pin:"),
                    new XAttribute("right", externalData.CustomerPin)));
            }

            // The QR payload is the configured URL followed directly by TIN, branch id and receipt
            // signature, with no separators added between them.
            var qrCode = $"{_settings.QrCodeUrl}{_settings.Tin}{_settings.BranchId}{data.RcptSign}";
            _log.DebugInfo("qrCode is", qrCode);

            root.Add(new XElement("center",
                new XElement("qrcode",
                    new XAttribute("size", "normal"),
                    new XAttribute("correction", "high"),
                    qrCode)));

            root.Add(new XElement("line"));


            _log.FinishMethod();
            return new Document()
            {
                Markup = root
            };
        }
      
        /// <summary>
        /// The remaining hooks do nothing, and the correction hook returns an empty result, so only
        /// regular cheques reach the fiscal service.
        /// </summary>
        public void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager)
        {
        }

        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
        }

        public BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager)
        {
            return new BeforeDoChequeActionResult();
        }

        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
        }
    }
}
