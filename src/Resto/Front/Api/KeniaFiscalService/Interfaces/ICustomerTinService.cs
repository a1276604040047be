using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.KeniaFiscalService.Interfaces
{
    /// <summary>
    ///     Ввод PIN и имени покупателя в заказе
    /// </summary>
    internal interface ICustomerTinService
    {
        void AddCustomerTIN(IOrder order, IOperationService os, IViewManager vm);
    }
}
