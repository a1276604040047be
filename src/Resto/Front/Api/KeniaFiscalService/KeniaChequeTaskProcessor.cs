/*
 * Before a cash register prints a cheque, turns the cheque task into a sales-save request for a
 * fiscal service. It sends the request through the worker unless the order context already holds a
 * response for this order, then attaches a receipt block built from the service's reply. The order
 * context is shared state: the before-hook creates the order's record if missing and stores the
 * response, and the after-hook updates its document data once the device has acted. A shared bill
 * counter supplies the invoice number and advances only after a fresh send. Any failure in the
 * before-hook reaches the caller as an OperationCanceledException carrying only the original
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Helpers;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Helpers;
using Resto.Front.Api.KeniaFiscalService.Models;
using Resto.Front.Api.KeniaFiscalService.Properties;
using Resto.Front.Api.KeniaFiscalService.Sql;
using Resto.Front.Api.Serialization;
using Resto.Front.Api.UI;
using static Resto.Front.Api.KeniaFiscalService.Helpers.PluginHelpers;

namespace Resto.Front.Api.KeniaFiscalService
{
    /// <summary>
    /// Hooks into cheque actions of the front API; the fiscal work happens before the device
    /// prints, and the stored state is refreshed after it.
    /// </summary>
    public sealed class KeniaChequeTaskProcessor : APluginTaskProcessor, IDisposable
    {
        private readonly ILog _log = PluginContext.Log;

        /// <summary>
        /// Sends the built request; its asynchronous result is waited on synchronously in
        /// BeforeDoChequeAction.
        /// </summary>
        private readonly Worker worker;
        /// <summary>
        /// Holds the sale and refund records per order, including any stored fiscal response, so
        /// that a repeated cheque reprints instead of resending.
        /// </summary>
        private readonly KeniaPluginOrderContext orderContext;

        public KeniaChequeTaskProcessor(Worker _worker, KeniaPluginOrderContext _orderContext)
        {
            worker = _worker;
            orderContext = _orderContext;
        }

        /// <summary>
        /// Runs after the device action and hands the task to the order context; the post result is
        /// not inspected, so document data is updated whatever the device returned.
        /// </summary>
        public override void AfterDoChequeAction(ChequeTask chequeTask, Data.Device.Results.PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
            orderContext.UpdateOrderDocumentData(chequeTask);
        }

        public override BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            _log.StartMethod();

            var result = new BeforeDoChequeActionResult();

            try
            {
                // A payment type is set only when exactly one of cash, card or credit is positive
                // and the other two are zero. A mixed payment, such as cash 500 with card 200,
                // leaves it null, and the request is sent with no payment type.
                EnumPaymentTypeCode? paymentTypeCode = null;

                // A null card payment list counts as a card sum of zero.
                var paymentSum = chequeTask.CardPayments?.Sum(x => x.Sum) ?? decimal.Zero;
                if (chequeTask.CashPayment > decimal.Zero && paymentSum == decimal.Zero && chequeTask.CreditSum == decimal.Zero)
                    paymentTypeCode = EnumPaymentTypeCode.Cash;
                else if (chequeTask.CashPayment == decimal.Zero && paymentSum > decimal.Zero && chequeTask.CreditSum == decimal.Zero)
                    paymentTypeCode = EnumPaymentTypeCode.Card;
                else if (chequeTask.CashPayment == decimal.Zero && paymentSum == decimal.Zero && chequeTask.CreditSum > decimal.Zero)
                    paymentTypeCode = EnumPaymentTypeCode.Credit;

                _log.DebugInfo("paymentTypeCode is", paymentTypeCode);

                // Failure to read or parse the order's external data is logged. The sale is then
                // reported and printed without customer name or PIN.
                KenyaFiscalServiceExternalData _externalData = null;
                try
                {
                    // The order is read again by its id so that its stored external data, which
                    // holds the customer name and PIN, can be deserialized.
                    _externalData = PluginContext.Operations.GetOrderById(chequeTask.OrderId)
                        .TryGetOrderExternalDataByKey(PluginHelpers.ExtOrdKey)?.FromJson<KenyaFiscalServiceExternalData>();

                    _log.DebugInfo("KenyaFiscalServiceExternalData exist.", Settings.Default.DebugMode);
                    _log.DebugInfo("_externalData is", _externalData);
                }
                catch (Exception ex) { _log.DebugError(ex); }

                // InvcNo takes the counter's current value without advancing it. Refunds and
                // cancellations both use the refund receipt type and the refund reason code, while
                // sales leave the reason null.
                var request = new TrnsSalesSaveWrReq
                {
                    CustNm = _externalData?.CustomerName ?? null,
                    CustTin = _externalData?.CustomerPin ?? null,
                    InvcNo = BillCounterKenya.INSTANCE.Counter,
                    OrgInvcNo = chequeTask.OrderNumber,
                    RcptTyCd = (chequeTask.IsRefund || chequeTask.IsCancellation) ? EnumRecieptCodeType.Refund : EnumRecieptCodeType.Sale,
                    PmtTyCd = paymentTypeCode,
                    SalesSttsCd = EnumInvoiceStatusCode.Approved,

                    CfmDt = chequeTask.OperationTime,
                    SalesDt = chequeTask.OperationTime,
                    StockRlsDt = null,
                    CnclReqDt = null,
                    CnclDt = null,
                    RfdDt = null,
                    RfdRsnCd = !chequeTask.IsCancellation && !chequeTask.IsRefund ? null : (EnumCreditNoteReasonCode?)EnumCreditNoteReasonCode.Refund,

                    RegrId = Settings.Default.RegistrantId,
                    RegrNm = Settings.Default.RegistrantName,
                    ModrId = Settings.Default.ModifierId,
                    ModrNm = Settings.Default.ModifierName,

                    Receipt = new TrnsSalesSaveWrReqReceipt
                    {
                        RptNo = chequeTask.OrderNumber,
                    }
                };

                List<TrnsSalesSaveWrReqItemList> itemLists = new List<TrnsSalesSaveWrReqItemList>();
                // Serves both as ItemSeq and as the seven-digit suffix of ItemCd. It advances only
                // when a line is added, so the numbering has no gaps when lines are skipped.
                short index = 1;

                // Categories are matched by exact name against the DefaultVat setting, and a null
                // list is treated as empty. Exactly one match is required: both no match and
                // several matches throw.
                var taxCategories = PluginContext.Operations.GetTaxCategories()?.Where(x => x.Name.Equals(Settings.Default.DefaultVat)).ToList();
                if (taxCategories == null)
                    taxCategories = new List<ITaxCategory>();
                if (taxCategories == null || taxCategories.Count != 1)
                {
                    _log.DebugError($"Default VAT category is more than 1. Please check Tax categories in Syrve Office...");
                    throw new Exception($"Default VAT category is more than 1. Please check Tax categories in Syrve Office...");
                }
                // Fallback category, used only for lines whose product is not found or has no tax
                // category.
                ITaxCategory defaultTaxCategory = taxCategories[0];

                foreach (ChequeSale chequeSale in chequeTask.Sales)
                {
                    // A code longer than 10 characters cancels the whole cheque, because the same
                    // code is sent as both ItemClsCd and Bcd.
                    if (chequeSale.Code.Length > 10)
                    {
                        _log.DebugError($"'{chequeSale.Name}' code lenght must be between 1 and 10.Current {chequeSale.Code}.");
                        throw new OperationCanceledException($"'{chequeSale.Name}' code lenght must be between 1 and 10.Current {chequeSale.Code}.");
                    }

                    // Lines whose sum is zero, negative or null are left out of the request and do
                    // not advance the index.
                    if (chequeSale.Sum > decimal.Zero)
                    {
                        var measuringUnitCode = chequeSale.MeasuringUnit?.Code;
                        // A missing or empty unit code falls back to "U".
                        if (String.IsNullOrEmpty(measuringUnitCode))
                            measuringUnitCode = "U";

                        var pkgUnitCd = EnumPackagingUnitCode.Net;
                        // With index 3 and unit code "kg", the code is "KE2", then the packaging
                        // enum's member value, then "kg", then "0000003".
                        var itemCd = $"KE2{pkgUnitCd.GetEnumMemberValue()}{measuringUnitCode}{index:0000000}";

                        var taxCategory = defaultTaxCategory;

                        IProduct product = PluginContext.Operations.TryGetProductById(chequeSale.ProductId);
                        if (product != null && product.TaxCategory != null)
                            taxCategory = product.TaxCategory;

                        (string Tax, decimal VatPercent, decimal TouristPercent) = PluginHelpers.GetVatDatum(taxCategory);
                        _log.DebugInfo($"Tax : {Tax} / CommonTax : {VatPercent} / TouristTax : {TouristPercent}");

                        // The line sum has the surcharge removed by SumWithoutSurcharge, and this
                        // adjusted value becomes the gross amount reported for the line.
                        var sum = PluginHelpers.SumWithoutSurcharge(chequeSale.Sum.GetValueOrDefault(decimal.Zero), (Tax, VatPercent, TouristPercent));
                        _log.DebugInfo($"{chequeSale} sum : {chequeSale.Sum} / newSum : {sum}");

                        // Net of VAT, rounded to 2 places: a sum of 116 at 16 percent gives 116 /
                        // 1.16 = 100.00, so TaxAmt is 16.00.
                        var sum_ = decimal.Round(sum / ((decimal.One + (VatPercent / 100))), 2);

                        // Price and discount get the same surcharge removal as the sum, using the
                        // same tax data.
                        decimal price = PluginHelpers.SumWithoutSurcharge((chequeSale.Price).GetValueOrDefault(decimal.Zero), (Tax, VatPercent, TouristPercent));
                        decimal discountSum = PluginHelpers.SumWithoutSurcharge((chequeSale.DiscountSum).GetValueOrDefault(decimal.Zero), (Tax, VatPercent, TouristPercent));

                        // SplyAmt, TaxblAmt and TotAmt all carry the same gross sum, and Pkg and
                        // Qty both carry the line amount.
                        TrnsSalesSaveWrReqItemList itemList = new TrnsSalesSaveWrReqItemList
                        {
                            ItemSeq = index,
                            ItemCd = itemCd,
                            ItemClsCd = chequeSale.Code,
                            ItemNm = chequeSale.Name,
                            Bcd = chequeSale.Code,
                            PkgUnitCd = pkgUnitCd,
                            Pkg = chequeSale.Amount.GetValueOrDefault(decimal.Zero),
                            QtyUnitCd = measuringUnitCode,
                            Qty = chequeSale.Amount.GetValueOrDefault(decimal.Zero),
                            Prc = price,
                            SplyAmt = sum,
                            DcRt = chequeSale.Discount.GetValueOrDefault(decimal.Zero),
                            DcAmt = discountSum,
                            TaxTyCd = Tax,
                            TaxPercent = VatPercent,

                            TaxblAmt = sum,
                            TaxAmt = sum - sum_,
                            TotAmt = sum,

                        };
                        itemLists.Add(itemList);

                        index++;
                    }
                }
                request.ItemList = itemLists;
                request.TotItemCnt = itemLists.Count;

                // Each type's rate is overwritten by the last item of that type, while the amounts
                // accumulate. Items with a type outside A to E stay in ItemList but add nothing to
                // any bucket.
                itemLists.ForEach(item =>
                {
                    switch (item.TaxTyCd)
                    {
                        case "A":
                            request.TaxRtA = item.TaxPercent;
                            request.TaxAmtA += item.TaxAmt;
                            request.TaxblAmtA += item.TaxblAmt;
                            break;
                        case "B":
                            request.TaxRtB = item.TaxPercent;
                            request.TaxAmtB += item.TaxAmt;
                            request.TaxblAmtB += item.TaxblAmt;
                            break;
                        case "C":
                            request.TaxRtC = item.TaxPercent;
                            request.TaxAmtC += item.TaxAmt;
                            request.TaxblAmtC += item.TaxblAmt;
                            break;
                        case "D":
                            request.TaxRtD = item.TaxPercent;
                            request.TaxAmtD += item.TaxAmt;
                            request.TaxblAmtD += item.TaxblAmt;
                            break;
                        case "E":
                            request.TaxRtE = item.TaxPercent;
                            request.TaxAmtE += item.TaxAmt;
                            request.TaxblAmtE += item.TaxblAmt;
                            break;
                        default:
                            break;
                    }
                });

                // The tax totals are the sums of the five buckets, but TotAmt comes from the
                // task's ResultSum and not from the item totals.
                request.TotTaxblAmt = request.TaxblAmtA + request.TaxblAmtB + request.TaxblAmtC + request.TaxblAmtD + request.TaxblAmtE;
                request.TotTaxAmt = request.TaxAmtA + request.TaxAmtB + request.TaxAmtC + request.TaxAmtD + request.TaxAmtE;
                request.TotAmt = chequeTask.ResultSum;

                // The refund or the sale record is chosen to match the task type. A stored
                // response on it means this order was already reported.
                OrderContext order = (chequeTask.IsRefund || chequeTask.IsCancellation) ? orderContext.GetRefundOrderById(chequeTask.OrderId) : orderContext.GetSaleOrderById(chequeTask.OrderId);
                var responseData = (TrnsSalesSaveWrResData)null;
                if (order?.Response == null)
                {
                    // The record is created before sending so that UpdateOrderResponseData has
                    // somewhere to store the reply.
                    if (order == null)
                        orderContext.CreateOrder(chequeTask);

                    // Blocks on the asynchronous call until the service answers.
                    var response = worker.SaveSaleAsync(request).Result;
                    // Only result codes "000" and "924" are accepted. A null response or any other
                    // code throws, which cancels the cheque and leaves the counter unchanged.
                    if (response == null || (!response.ResultCode.Equals("000") && !response.ResultCode.Equals("924")))
                    {
                        _log.DebugInfo($"Error from FiscalService\nError code : {response?.ResultCode ?? "-1"}\nError message:\n{response?.ResultMessage ?? "No answer"}");
                        throw new Exception($"Error from FiscalService\nError code : {response?.ResultCode ?? "-1"}\nError message:\n{response?.ResultMessage ?? "No answer"}");
                    }
                    // The reply is stored before printing, so a failure later in this method still
                    // lets a retry reprint without sending again.
                    orderContext.UpdateOrderResponseData(chequeTask, response.Data);
                    responseData = response.Data;
                }
                else
                {
                    // Reuses the stored response and tells the user the order was already sent; no
                    // request goes out.
                    _log.DebugWarn($"Order #{chequeTask.OrderNumber} was sent early. Just printing...");
                    PluginContext.Operations.AddWarningMessage(PluginHelpers.PluginName, $"Order #{chequeTask.OrderNumber} was sent early. Just printing...");

                    responseData = order.Response;
                }

                // Receipt markup under an f0 root, opened and closed by line separators; the
                // children print in the order they are added.
                XElement cheque = new XElement("f0", new XElement("line"));

                cheque.Add(new XElement("center", "SCU Information"));
                // Date and time both come from the same response timestamp, formatted separately.
                var pairDateTime = new XElement("pair", new XAttribute("left", $"Date : {responseData.VscuRcptPbctDate:yyyy/MM/dd}"), new XAttribute("right", $"Time : {responseData.VscuRcptPbctDate:HH:mm:ss}"));
                cheque.Add(pairDateTime);

                var pairSCUID = new XElement("pair", new XAttribute("left", $"SCU ID:"), new XAttribute("right", responseData.MrcNo));
                cheque.Add(pairSCUID);

                var pairCUINVOICENO = new XElement("pair", new XAttribute("left", $"CU INVOICE NO.:"), new XAttribute("right", $"{responseData.SdcId}/{responseData.RcptNo}"));
                cheque.Add(pairCUINVOICENO);

                // Internal data and signature are broken up by SplitIntoChunks(4) and joined with
                // hyphens; a null value prints an empty string after the label.
                var center1 = new XElement("center", "Internal Data:", new XElement("np"), String.Join("-", responseData?.IntrlData?.SplitIntoChunks(4) ?? Array.Empty<string>()));
                cheque.Add(center1);

                var center2 = new XElement("center", "Receipt signature:", new XElement("np"), String.Join("-", responseData?.RcptSign?.SplitIntoChunks(4) ?? Array.Empty<string>()));
                cheque.Add(center2);

                // The QR content is the QR URL setting, the TIN, the branch id and the receipt
                // signature, joined with no separators.
                var qrCode = Settings.Default.QrCodeURL
                        + Settings.Default.Tin
                        + Settings.Default.BranchId
                        + responseData.RcptSign;


                // Customer rows appear only when the external data was read and the field is
                // non-empty; both are placed above the QR code.
                if (!String.IsNullOrEmpty(_externalData?.CustomerName))
                {
                    var customerName = new XElement("pair", new XAttribute("left", $"Customer name:"), new XAttribute("right", _externalData?.CustomerName));
                    cheque.Add(customerName);
                }

                if (!String.IsNullOrEmpty(_externalData?.CustomerPin))
                {
                    var customerPin = new XElement("pair", new XAttribute("left", $"Customer pin:"), new XAttribute("right", _externalData?.CustomerPin));
                    cheque.Add(customerPin);
                }

                _log.DebugInfo("qrCode is", qrCode);
                var center3 = new XElement("center", new XElement("qrcode", new XAttribute("size", "normal"), new XAttribute("correction", "high"), qrCode));
                cheque.Add(center3);

                cheque.Add(new XElement("line"));

                // The block prints after the cheque itself, and it is the only document added to
                // the result.
                result.AfterCheque = new List<Document>
                {
                    new Document
                    {
                        Markup = cheque,
                    },
                };

                // The counter advances only after a sale was sent, its response is in hand and the
                // receipt markup is built. A reprint from the stored response, or any failure above,
                // leaves it unchanged, so the next attempt reuses the same InvcNo.
                if (order?.Response == null)
                {
                    BillCounterKenya.INSTANCE.Counter++;
                    BillCounterKenya.INSTANCE.Save();
                }
            }
            catch (Exception exception)
            {
                // Every exception, including the OperationCanceledException thrown for long codes,
                // is wrapped again here, and only its message is kept.
                throw new OperationCanceledException(exception.Message);
            }

            _log.FinishMethod("result is", result);
            return result;
        }

        /// <summary>
        /// Has nothing to release; the worker and order context are not disposed here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
