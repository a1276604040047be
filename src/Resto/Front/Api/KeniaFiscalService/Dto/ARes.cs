/*
 * Generic base for service responses that maps resultCd, resultMsg and resultDt to typed
 * properties. Subclasses override Data to fix the payload type.
 */
using System;
using Newtonsoft.Json;
using Resto.Front.Api.KeniaFiscalService.Helpers;

namespace Resto.Front.Api.KeniaFiscalService.Dto
{
    public abstract class ARes<T>
    {
        [JsonProperty("resultCd")]
        public string ResultCode { get; set; }

        [JsonProperty("resultMsg")]
        public string ResultMessage { get; set; }

        [JsonProperty("resultDt")]
        [JsonConverter(typeof(StringKeniaDateTimeConverter))]
        public DateTime? ResultDate { get; set; }

        [JsonProperty("data")]
        public abstract T Data { get; set; }
    }
}
