// Stand-in for the front's plug-in API: the data types this plug-in reads. See the README.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;

namespace Resto.Front.Api.Data.Device.Tasks
{
    /// <summary>The cheque the front is about to print; Json.NET round-trips it.</summary>
    public class ChequeTask
    {
        public Guid Id { get; set; }
        public Guid OrderId { get; set; }
        public int OrderNumber { get; set; }
        public bool IsRefund { get; set; }
        public bool IsCancellation { get; set; }
        public DateTime OperationTime { get; set; }
        public decimal CashPayment { get; set; }
        public decimal CreditSum { get; set; }
        public List<CardPayment> CardPayments { get; set; } = new List<CardPayment>();
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public List<Guid> PrepaymentIds { get; set; }
    }

    public class ChequeSale
    {
        public Guid ProductId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Price { get; set; }
        public decimal? Sum { get; set; }
        public decimal? Discount { get; set; }
        public decimal? DiscountSum { get; set; }
        public MeasuringUnit MeasuringUnit { get; set; }
    }

    public class Ffd11CorrectionTask
    {
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public class CardPayment
    {
        public decimal Sum { get; set; }
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public class MeasuringUnit
    {
        public string Code { get; set; }
    }

    public interface IProduct
    {
        Taxes.ITaxCategory TaxCategory { get; }
    }
}

namespace Resto.Front.Api.Data.Taxes
{
    public interface ITaxCategory
    {
        string Name { get; }
        decimal VatPercent { get; }
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
    }

    public class CashRegisterChequeExtensions
    {
    }

    /// <summary>What the processor adds to the cheque: documents printed after it.</summary>
    public class BeforeDoChequeActionResult
    {
        public List<Document> AfterCheque { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device.Results
{
    public class PostResult
    {
    }
}

namespace Resto.Front.Api.Data.Print
{
    public class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        string TryGetOrderExternalDataByKey(string key);
    }
}

namespace Resto.Front.Api.Data.Common
{
    public class ExternalDataItem
    {
        public ExternalDataItem(string value, bool doCopyOnPrecheck)
        {
            Value = value;
            DoCopyOnPrecheck = doCopyOnPrecheck;
        }

        public string Value { get; }
        public bool DoCopyOnPrecheck { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    /// <summary>
    /// IUser is empty in this stub, while the front's user type exposes members such as the user's
    /// name.
    /// </summary>
    public interface IUser
    {
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.View
{
    /// <summary>Only here because the plug-in's cheque processor imports this namespace.</summary>
    internal static class NamespaceMarker
    {
    }
}
