/*
 * Gives the enums for the tax authority's sales interface. The StringEnumConverter on each type
 * makes Json.NET write and read the EnumMember code string instead of the number, and reading a
 * code that is not listed throws. Four of the six types have a single member, so each of them can
 * carry only that one code.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Resto.Front.Api.KeniaFiscalService.Dto
{
    /// <summary>
    /// Codes of the Kenyan tax authority's sales interface. Each value goes to JSON as its
    /// EnumMember code.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EnumPaymentTypeCode
    {
        [EnumMember(Value = "01")] Cash,
        [EnumMember(Value = "02")] Credit,
        /// <summary>
        /// Card is 2 as an integer, so a cast to int does not give its code 05.
        /// </summary>
        [EnumMember(Value = "05")] Card
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EnumRecieptCodeType
    {
        [EnumMember(Value = "S")] Sales,
        [EnumMember(Value = "R")] Refund
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EnumInvoiceStatusCode
    {
        [EnumMember(Value = "02")] Approved
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EnumCreditNoteReasonCode
    {
        [EnumMember(Value = "06")] Refund
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EnumPackagingUnitCode
    {
        [EnumMember(Value = "NT")] Net
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EnumPurchaseAccept
    {
        [EnumMember(Value = "N")] No
    }
}
