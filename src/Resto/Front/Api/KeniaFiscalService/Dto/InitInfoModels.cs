/*
 * Request and response shapes for an initialization call. The request takes its three identifiers
 * from application settings when it is created. The response nests its payload as data.info, and
 * most of its fields are kept as the raw strings the service returns.
 */
using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.KeniaFiscalService.Dto
{
    [Serializable]
    public sealed class InitInfoReq
    {
        [JsonProperty("tin")]
        public string Tin { get; set; } = Properties.Settings.Default.Tin;

        [JsonProperty("bhfId")]
        public string BhfId { get; set; } = Properties.Settings.Default.BranchId;

        [JsonProperty("dvcSrlNo")]
        public string DeviceSerialNumber { get; set; } = Properties.Settings.Default.DeviceSerialNumber;
    }

    [Serializable]
    public sealed class InitInfoRes : ARes<InitInfoResData>
    {
        /// <summary>
        /// Narrows the inherited Data to this payload type and repeats the "data" key mapping.
        /// </summary>
        [JsonProperty("data")]
        public override InitInfoResData Data { get; set; }
    }

    public sealed class InitInfoResData
    {
        [JsonProperty("info")]
        public InitInfoResDataInfo Info { get; set; }
    }

    public sealed class InitInfoResDataInfo
    {
        [JsonProperty("bhfId")]
        public string BranchOfficeId { get; set; }
        [JsonProperty("bhfNm")]
        public string BranchOfficeName { get; set; }
        /// <summary>
        /// Kept as a string, so the date text is not parsed.
        /// </summary>
        [JsonProperty("bhfOpenDt")]
        public string BranchDateCreated { get; set; }
        [JsonProperty("bsnsActv")]
        public string BussinessActivity { get; set; }
        /// <summary>
        /// Typed as object, so Json.NET accepts any JSON value here without converting it; the same
        /// applies to MrcNo, ControlUnitId and SignKey.
        /// </summary>
        [JsonProperty("cmcKey")]
        public object CommunicationKey { get; set; }
        [JsonProperty("dstrtNm")]
        public string SubCountryName { get; set; }
        [JsonProperty("dvcId")]
        public string DeviceId { get; set; }
        [JsonProperty("hqYn")]
        public string HeadQuarter { get; set; }
        [JsonProperty("intrlKey")]
        public string InternalKey { get; set; }
        /// <summary>
        /// Not nullable, so a JSON null for this key makes deserialization throw. A missing key
        /// leaves the value at 0.
        /// </summary>
        [JsonProperty("lastPchsInvcNo")]
        public long LastPurchaseInvoiceNumber { get; set; }
        [JsonProperty("lastSaleRcptNo")]
        public long LastSaleInvoiceNumber { get; set; }
        [JsonProperty("locDesc")]
        public string LocationDescription { get; set; }
        [JsonProperty("mgrEmail")]
        public string ManageEmail { get; set; }
        [JsonProperty("mgrNm")]
        public string ManageName { get; set; }
        [JsonProperty("mgrTelNo")]
        public string ManageContactNumber { get; set; }
        [JsonProperty("mrcNo")]
        public object MrcNo { get; set; }
        [JsonProperty("prvncNm")]
        public string CountyName { get; set; }
        [JsonProperty("sctrNm")]
        public string TaxLocalityName { get; set; }
        [JsonProperty("sdcId")]
        public object ControlUnitId { get; set; }
        [JsonProperty("signKey")]
        public object SignKey { get; set; }
        [JsonProperty("taxprNm")]
        public string TaxpayerName { get; set; }
        [JsonProperty("tin")]
        public string Tin { get; set; }
    }
}
