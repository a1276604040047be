/*
 * Turns a cheque task into a sales save request. ResolvePaymentType picks a single payment code,
 * and GetExternalData reads the customer name and PIN stored on the order as JSON under the
 * plugin's external-data key. BuildRequest combines both with settings, the bill counter and one
 * line per sold item. It resolves the configured default tax category first, then builds the item
 * list, then sums item taxes into per-letter buckets and totals, and sums the request total from
 * the items last. A missing or ambiguous default tax category, or an item code longer than ten
 * characters, aborts with an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Helpers;
using Resto.Front.Api.KeniaFiscalService.Interfaces;
using Resto.Front.Api.KeniaFiscalService.Models;

namespace Resto.Front.Api.KeniaFiscalService.Service.Project
{
    /// <inheritdoc />
    internal class FactoryBuildRequest : IFactoryBuildRequest
    {
        private readonly IPluginContextWrapper _pluginContextWrapper;

        private readonly ISettingsService _settings;

        /// <summary>
        /// Supplies the invoice number, read once per request through Counter.
        /// </summary>
        private readonly IBillCounter _billCounter;

        private readonly ILog _log;

        /// <inheritdoc />
        public FactoryBuildRequest(
            IPluginContextWrapper pluginContext,
            IBillCounter billCounter,
            ISettingsService settingsService)
        {
            _pluginContextWrapper = pluginContext;
            _settings = settingsService;
            _billCounter = billCounter;
            _log = pluginContext.Log;
        }

        /// <inheritdoc />
        public EnumPaymentTypeCode? ResolvePaymentType(ChequeTask chequeTask)
        {
            // Card payments may be null and then count as zero. A code is returned only when
            // exactly one of cash, card and credit is positive and the other two are zero. Mixed
            // tenders, such as 50 cash plus 20 card, and an all-zero cheque both give null.
            var sumCards = chequeTask.CardPayments?.Sum(x => x.Sum) ?? 0;
            if (chequeTask.CashPayment > 0 && sumCards == 0 && chequeTask.CreditSum == 0) return EnumPaymentTypeCode.Cash;
            if (chequeTask.CashPayment == 0 && sumCards > 0 && chequeTask.CreditSum == 0) return EnumPaymentTypeCode.Card;
            if (chequeTask.CashPayment == 0 && sumCards == 0 && chequeTask.CreditSum > 0) return EnumPaymentTypeCode.Credit;
            return null;
        }

        /// <inheritdoc />
        public KenyaFiscalServiceExternalData GetExternalData(Guid orderId)
        {
            // Any exception while reading or parsing the order data is logged and treated as no
            // customer data. The request then carries no customer name or PIN.
            try
            {
                var externalData = _pluginContextWrapper.Operation.GetOrderById(orderId).TryGetOrderExternalDataByKey(GlobalConst.ExtOrdKey);
                // A missing entry yields null without any attempt to parse.
                return externalData is null ? null : externalData.FromJson<KenyaFiscalServiceExternalData>();
            }
            catch (Exception ex)
            {
                _log.DebugError(ex);
                return null;
            }
        }

        /// <inheritdoc />
        public TrnsSalesSaveWrReq BuildRequest(
            ChequeTask chequeTask,
            EnumPaymentTypeCode? paymentTypeCode,
            KenyaFiscalServiceExternalData externalData)
        {
            _log.StartMethod();
            // Refunds and cancellations are both sent as refund receipts with the refund reason
            // code; every other cheque is a sale with no reason code.
            var isVoid = chequeTask.IsRefund || chequeTask.IsCancellation;
            // The order number fills both the original invoice number and, below, the receipt
            // report number. The confirmation and sale dates both take the cheque's operation
            // time.
            var request = new TrnsSalesSaveWrReq
            {
                CustNm = externalData?.CustomerName,
                CustTin = externalData?.CustomerPin,
                InvcNo = _billCounter.Counter,
                OrgInvcNo = chequeTask.OrderNumber,
                RcptTyCd = isVoid ? EnumRecieptCodeType.Refund : EnumRecieptCodeType.Sales,
                RfdRsnCd = isVoid ? EnumCreditNoteReasonCode.Refund : null,
                PmtTyCd = paymentTypeCode,
                SalesSttsCd = EnumInvoiceStatusCode.Approved,
                CfmDt = chequeTask.OperationTime,
                SalesDt = chequeTask.OperationTime,
                StockRlsDt = null,
                CnclReqDt = null,
                CnclDt = null,
                RfdDt = null
            };

            request.RegrId = _settings.RegistrantId;
            request.RegrNm = _settings.RegistrantName;
            request.ModrId = _settings.ModifierId;
            request.ModrNm = _settings.ModifierName;
            request.Receipt = new TrnsSalesSaveWrReqReceipt { RptNo = chequeTask.OrderNumber };

            // The default category is resolved before any item is built, so a misconfigured
            // default fails the whole request even when every product has its own category.
            var defaultTaxCategory = GetDefaultTaxCategory();
            var itemList = BuildItemList(chequeTask, defaultTaxCategory);
            request.ItemList = itemList;
            request.TotItemCnt = itemList.Count;
            // Taxes are aggregated from the finished item list, so the per-letter figures cover
            // only the lines actually sent and leave out skipped zero-sum items.
            AggregateTaxes(request, itemList);

            // The total is the sum of tax-inclusive line totals. It also counts lines whose tax
            // type is outside A to E, which get no tax bucket.
            request.TotAmt = itemList.Sum(x => x.TotAmt);

            _log.FinishMethod();
            return request;
        }

        private ITaxCategory GetDefaultTaxCategory()
        {
            // Matching is by exact, case-sensitive equality with the DefaultVat setting; a null
            // category list is treated as empty.
            var categories = _pluginContextWrapper.Operation.GetTaxCategories()?
                .Where(x => x.Name.Equals(_settings.DefaultVat))
                .ToList();
            if (categories == null)
            {
                categories = new List<ITaxCategory>();
            }

            // Zero matches and several matches both throw, so the configured name must identify
            // exactly one category.
            if (categories.Count != 1)
            {
                _log.DebugError("Default VAT category count is not 1. Please check Tax categories in Talrodex Office...");
                throw new Exception("Default VAT category count is not 1. Please check Tax categories in Talrodex Office...");
            }

            return categories[0];
        }

        private List<TrnsSalesSaveWrReqItemList> BuildItemList(ChequeTask chequeTask, ITaxCategory defaultTaxCategory)
        {
            var result = new List<TrnsSalesSaveWrReqItemList>();
            short counter = 1;
            foreach (var item in chequeTask.Sales)
            {
                // This check runs before the zero-sum filter, so even an item that would be
                // skipped aborts the whole request with OperationCanceledException if its code
                // exceeds ten characters.
                if (item.Code.Length > 10)
                {
                    _log.DebugError($"'{item.Name}' code length must be between 1 and 10. Current: {item.Code}.");
                    throw new OperationCanceledException($"'{item.Name}' code length must be between 1 and 10. Current: {item.Code}.");
                }

                // Items with a null or non-positive sum are dropped without advancing counter, so
                // ItemSeq runs 1, 2, 3 over the lines actually sent.
                if ((item.Sum ?? 0) <= 0) continue;

                // Falls back to unit code U when the item has no measuring unit or its code is
                // empty.
                var measurement = string.IsNullOrEmpty(item.MeasuringUnit?.Code) ? "U" : item.MeasuringUnit.Code;
                var packagingUnitEn = EnumPackagingUnitCode.Net;

                var packagingUnit = packagingUnitEn.GetEnumMemberValue();
                // The counter is zero-padded to seven digits, so with unit U the third line sent
                // ends in U0000003.
                var itemCode = $"KE2{packagingUnit}{measurement}{counter:0000000}";
                var taxCategory = defaultTaxCategory;
                var product = _pluginContextWrapper.Operation.TryGetProductById(item.ProductId);
                // A product's own tax category overrides the default. The default applies when the
                // product is not found or has no category.
                if (product?.TaxCategory is { } productTaxCategory)
                {
                    taxCategory = productTaxCategory;
                }

                var taxDatum = taxCategory.GetVatDatum();
                _log.DebugInfo($"Tax: {taxDatum.vatType} / CommonTax: {taxDatum.taxRate} / TouristTax: {taxDatum.surchargeTaxRate}");

                var itemSum = PluginHelpers.SumWithoutSurcharge(item.Sum ?? 0, taxDatum);
                // Removes the tax rate, given in percent, from the line sum. With itemSum 116 and
                // rate 16: 116 / 1.16 = 100.00, so taxAmount below is 16.00 and the taxable amount
                // is again 100.00.
                var itemSumNoTax = decimal.Round(itemSum / (1 + taxDatum.taxRate / 100), 2);

                // Price and discount pass through the same SumWithoutSurcharge call as the sum, so
                // all line amounts share one base.
                decimal itemPrice = PluginHelpers.SumWithoutSurcharge(item.Price ?? 0, taxDatum);
                decimal itemDiscount = PluginHelpers.SumWithoutSurcharge(item.DiscountSum ?? 0, taxDatum);

                _log.DebugInfo($"{item.Name} sum: {item.Sum} / newSum: {itemSum}");

                // TaxblAmt therefore equals itemSumNoTax, and TaxAmt plus TaxblAmt adds back to
                // itemSum, which is also the line total.
                var taxAmount = itemSum - itemSumNoTax;
                var taxRoundSum = decimal.Round(itemSum - taxAmount, 2);
                result.Add(new TrnsSalesSaveWrReqItemList
                {
                    ItemSeq = counter,
                    ItemCd = itemCode,
                    ItemClsCd = item.Code,
                    ItemNm = item.Name,
                    Bcd = item.Code,
                    PkgUnitCd = packagingUnitEn,
                    Pkg = item.Amount ?? 0,
                    QtyUnitCd = measurement,
                    Qty = item.Amount ?? 0,
                    Prc = itemPrice,
                    SplyAmt = itemSum,
                    DcRt = item.Discount ?? 0,
                    DcAmt = itemDiscount,
                    TaxTyCd = taxDatum.vatType,
                    TaxPercent = taxDatum.taxRate,
                    TaxblAmt = taxRoundSum,
                    TaxAmt = taxAmount,
                    TotAmt = itemSum,
                });
                counter++;
            }

            return result;
        }

        private static void AggregateTaxes(TrnsSalesSaveWrReq request, List<TrnsSalesSaveWrReqItemList> itemList)
        {
            foreach (var item in itemList)
            {
                // Each tax type letter A to E has its own bucket. A line with any other letter
                // adds to no tax total.
                switch (item.TaxTyCd)
                {
                    case "A":
                        // The rate is overwritten by every line of that letter, so the last line's
                        // percent is kept, while the amounts accumulate.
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
                }
            }

            // These totals come from the five buckets rather than the item list, so they agree
            // with the per-letter figures.
            request.TotTaxblAmt = request.TaxblAmtA + request.TaxblAmtB + request.TaxblAmtC + request.TaxblAmtD + request.TaxblAmtE;
            request.TotTaxAmt = request.TaxAmtA + request.TaxAmtB + request.TaxAmtC + request.TaxAmtD + request.TaxAmtE;
        }
    }
}
