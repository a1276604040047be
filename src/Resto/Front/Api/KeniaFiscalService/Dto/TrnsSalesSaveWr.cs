/*
 * Request and response shapes for saving a sales transaction. The request holds invoice header
 * data, five parallel tax bands A–E with their totals, an optional receipt block and a list of
 * item lines. Tin, BhfId, SalesTyCd and PrchrAcptcYn are public fields, which Json.NET serializes
 * alongside the properties. Tin and BhfId default from application settings when the request is
 * constructed. The response carries the receipt numbers, signature data and a timestamp returned
 * for the saved invoice.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Resto.Front.Api.KeniaFiscalService.Helpers;

namespace Resto.Front.Api.KeniaFiscalService.Dto
{
    [Serializable]
    public sealed class TrnsSalesSaveWrReq
    {
        [JsonProperty("tin")]
        public string Tin = Properties.Settings.Default.Tin;

        [JsonProperty("bhfId")]
        public string BhfId = Properties.Settings.Default.BranchId;

        /// <summary>
        /// NullValueHandling.Ignore drops the key from the JSON when the value is null, instead of
        /// writing null.
        /// </summary>
        [JsonProperty("trdInvcNo", NullValueHandling = NullValueHandling.Ignore)]
        public string TrdInvcNo { get; set; }

        [JsonProperty("invcNo")]
        public ulong InvcNo { get; set; }

        /// <summary>
        /// Not nullable, so it is always serialized, as 0 when unset.
        /// </summary>
        [JsonProperty("orgInvcNo")]
        public long OrgInvcNo { get; set; }

        [JsonProperty("custTin", NullValueHandling = NullValueHandling.Ignore)]
        public string CustTin { get; set; }

        [JsonProperty("custNm", NullValueHandling = NullValueHandling.Ignore)]
        public string CustNm { get; set; }

        [JsonProperty("salesTyCd")]
        public string SalesTyCd = "N";

        [JsonProperty("rcptTyCd", ItemConverterType = typeof(StringEnumConverter))]
        public EnumRecieptCodeType RcptTyCd { get; set; }

        [JsonProperty("pmtTyCd", ItemConverterType = typeof(StringEnumConverter), NullValueHandling = NullValueHandling.Ignore)]
        public EnumPaymentTypeCode? PmtTyCd { get; set; }

        [JsonProperty("salesSttsCd", ItemConverterType = typeof(StringEnumConverter))]
        public EnumInvoiceStatusCode SalesSttsCd { get; set; }

        /// <summary>
        /// Uses a different converter from SalesDt below, so the two dates can be written in
        /// different text forms.
        /// </summary>
        [JsonProperty("cfmDt")]
        [JsonConverter(typeof(StringKeniaDateTimeConverter))]
        public DateTime CfmDt { get; set; }

        [JsonProperty("salesDt")]
        [JsonConverter(typeof(StringKeniaDateConverter))]
        public DateTime SalesDt { get; set; }

        /// <summary>
        /// The nullable date fields from here through CnclDt and RfdDt are omitted entirely when
        /// unset, rather than sent through the converter as null.
        /// </summary>
        [JsonProperty("stockRlsDt", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringKeniaDateTimeConverter))]
        public DateTime? StockRlsDt { get; set; }

        [JsonProperty("cnclReqDt", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringKeniaDateTimeConverter))]
        public DateTime? CnclReqDt { get; set; }

        [JsonProperty("cnclDt", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringKeniaDateTimeConverter))]
        public DateTime? CnclDt { get; set; }

        [JsonProperty("rfdDt", NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringKeniaDateTimeConverter))]
        public DateTime? RfdDt { get; set; }

        [JsonProperty("rfdRsnCd", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(StringEnumConverter))]
        public EnumCreditNoteReasonCode? RfdRsnCd { get; set; }

        /// <summary>
        /// The per-band amounts, rates and totals are all plain settable values; nothing in these
        /// classes computes them or checks them against each other.
        /// </summary>
        [JsonProperty("totItemCnt")]
        public long TotItemCnt { get; set; }

        [JsonProperty("taxblAmtA")]
        public decimal TaxblAmtA { get; set; }

        [JsonProperty("taxblAmtB")]
        public decimal TaxblAmtB { get; set; }

        [JsonProperty("taxblAmtC")]
        public decimal TaxblAmtC { get; set; }

        [JsonProperty("taxblAmtD")]
        public decimal TaxblAmtD { get; set; }

        [JsonProperty("taxblAmtE")]
        public decimal TaxblAmtE { get; set; }

        [JsonProperty("taxRtA")]
        public decimal TaxRtA { get; set; }

        [JsonProperty("taxRtB")]
        public decimal TaxRtB { get; set; }

        [JsonProperty("taxRtC")]
        public decimal TaxRtC { get; set; }

        [JsonProperty("taxRtD")]
        public decimal TaxRtD { get; set; }

        [JsonProperty("taxRtE")]
        public decimal TaxRtE { get; set; }

        [JsonProperty("taxAmtA")]
        public decimal TaxAmtA { get; set; }

        [JsonProperty("taxAmtB")]
        public decimal TaxAmtB { get; set; }

        [JsonProperty("taxAmtC")]
        public decimal TaxAmtC { get; set; }

        [JsonProperty("taxAmtD")]
        public decimal TaxAmtD { get; set; }

        [JsonProperty("taxAmtE")]
        public decimal TaxAmtE { get; set; }

        [JsonProperty("totTaxblAmt")]
        public decimal TotTaxblAmt { get; set; }

        [JsonProperty("totTaxAmt")]
        public decimal TotTaxAmt { get; set; }

        [JsonProperty("totAmt")]
        public decimal TotAmt { get; set; }

        [JsonProperty("remark", NullValueHandling = NullValueHandling.Ignore)]
        public string Remark { get; set; }

        [JsonProperty("regrId")]
        public string RegrId { get; set; }

        [JsonProperty("regrNm")]
        public string RegrNm { get; set; }

        [JsonProperty("modrId")]
        public string ModrId { get; set; }

        [JsonProperty("modrNm")]
        public string ModrNm { get; set; }

        [JsonProperty("prchrAcptcYn", NullValueHandling = NullValueHandling.Ignore, ItemConverterType = typeof(StringEnumConverter))]
        public EnumPurchaseAccept PrchrAcptcYn = EnumPurchaseAccept.No;

        /// <summary>
        /// Sent as JSON null when unset, since this property has no null-handling override.
        /// </summary>
        [JsonProperty("receipt")]
        public TrnsSalesSaveWrReqReceipt Receipt { get; set; }

        [JsonProperty("itemList")]
        public List<TrnsSalesSaveWrReqItemList> ItemList { get; set; }
    }

    /// <summary>
    /// One invoice line. ItemSeq orders the lines, and the tax fields repeat the band scheme of the
    /// header for a single item.
    /// </summary>
    public class TrnsSalesSaveWrReqItemList
    {
        [JsonProperty("itemSeq")]
        public short ItemSeq { get; set; }

        [JsonProperty("itemCd")]
        public string ItemCd { get; set; }

        [JsonProperty("itemClsCd")]
        public string ItemClsCd { get; set; }

        [JsonProperty("itemNm")]
        public string ItemNm { get; set; }

        [JsonProperty("bcd")]
        public string Bcd { get; set; }

        [JsonProperty("pkgUnitCd", ItemConverterType = typeof(StringEnumConverter))]
        public EnumPackagingUnitCode PkgUnitCd { get; set; }

        [JsonProperty("pkg")]
        public decimal Pkg { get; set; }

        [JsonProperty("qtyUnitCd")]
        public string QtyUnitCd { get; set; }

        [JsonProperty("qty")]
        public decimal Qty { get; set; }

        [JsonProperty("prc")]
        public decimal Prc { get; set; }

        [JsonProperty("splyAmt")]
        public decimal SplyAmt { get; set; }

        [JsonProperty("dcRt")]
        public decimal DcRt { get; set; }

        [JsonProperty("dcAmt")]
        public decimal DcAmt { get; set; }

        /// <summary>
        /// The optional fields from here through IsrcAmt are left out of the JSON when null, so a
        /// line without them carries none of these keys.
        /// </summary>
        [JsonProperty("isrccCd", NullValueHandling = NullValueHandling.Ignore)]
        public string IsrCcCd { get; set; }

        [JsonProperty("isrccNm", NullValueHandling = NullValueHandling.Ignore)]
        public string IsrccNm { get; set; }

        [JsonProperty("isrcRt", NullValueHandling = NullValueHandling.Ignore)]
        public short? IsrcRt { get; set; }

        [JsonProperty("isrcAmt", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? IsrcAmt { get; set; }

        [JsonProperty("taxTyCd")]
        public string TaxTyCd { get; set; }
        
        /// <summary>
        /// Kept out of the JSON, so it can hold a local value without being sent.
        /// </summary>
        [JsonIgnore]
        public decimal TaxPercent { get; set; }

        [JsonProperty("taxblAmt")]
        public decimal TaxblAmt { get; set; }

        [JsonProperty("taxAmt")]
        public decimal TaxAmt { get; set; }

        [JsonProperty("totAmt")]
        public decimal TotAmt { get; set; }
    }

    /// <summary>
    /// Printed-receipt details. The optional texts are omitted when null, while RptNo and
    /// PrchrAcptcYn are always written.
    /// </summary>
    public class TrnsSalesSaveWrReqReceipt
    {
        [JsonProperty("custTin", NullValueHandling = NullValueHandling.Ignore)]
        public string CustTin { get; set; }

        [JsonProperty("custMblNo", NullValueHandling = NullValueHandling.Ignore)]
        public string CustMblNo { get; set; }

        [JsonProperty("rptNo")]
        public int RptNo { get; set; }

        [JsonProperty("trdeNm", NullValueHandling = NullValueHandling.Ignore)]
        public string TrdeNm { get; set; }

        [JsonProperty("adrs", NullValueHandling = NullValueHandling.Ignore)]
        public string Adrs { get; set; }

        [JsonProperty("topMsg", NullValueHandling = NullValueHandling.Ignore)]
        public string TopMsg { get; set; }

        [JsonProperty("btmMsg", NullValueHandling = NullValueHandling.Ignore)]
        public string BtmMsg { get; set; }

        [JsonProperty("prchrAcptcYn")]
        public EnumPurchaseAccept PrchrAcptcYn = EnumPurchaseAccept.No;
    }

    [Serializable]
    public sealed class TrnsSalesSaveWrRes : ARes<TrnsSalesSaveWrResData>
    {
        [JsonProperty("data")]
        public override TrnsSalesSaveWrResData Data { get; set; }
    }

    public sealed class TrnsSalesSaveWrResData
    {
        [JsonProperty("rcptNo")]
        public int RcptNo { get; set; }

        [JsonProperty("intrlData")]
        public string IntrlData { get; set; }

        [JsonProperty("rcptSign")]
        public string RcptSign { get; set; }

        [JsonProperty("totRcptNo")]
        public int TotRcptNo { get; set; }

        /// <summary>
        /// Not nullable, so the response must contain this key with a value the converter can read,
        /// or the property keeps DateTime.MinValue.
        /// </summary>
        [JsonProperty("vsdcRcptPbctDate")]
        [JsonConverter(typeof(StringKeniaDateTimeConverter))]
        public DateTime VscuRcptPbctDate { get; set; }

        [JsonProperty("sdcId")]
        public string SdcId { get; set; }

        [JsonProperty("mrcNo")]
        public string MrcNo { get; set; }
    }

}
