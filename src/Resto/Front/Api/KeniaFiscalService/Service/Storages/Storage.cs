using System;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Helpers;
using Resto.Front.Api.KeniaFiscalService.Interfaces;
using Resto.Front.Api.KeniaFiscalService.Sql;

namespace Resto.Front.Api.KeniaFiscalService.Service.Storages
{
    /// <summary>
    /// Pass-through to the order context. Each call inherits its locking and its "Database Error."
    /// exceptions.
    /// </summary>
    internal sealed class Storage : IStorage
    {
        private KeniaPluginOrderContext sqliteContext;

        public Storage(KeniaPluginOrderContext orderContext)
        {
            sqliteContext = orderContext;
        }

        public OrderContext GetSaleOrderById(Guid orderId)
        {
            return sqliteContext.GetSaleOrderById(orderId);
        }

        public OrderContext GetRefundOrderById(Guid orderId)
        {
            return sqliteContext.GetRefundOrderById(orderId);
        }

        public void CreateOrder(ChequeTask chequeTask)
        {
            sqliteContext.CreateOrder(chequeTask);
        }

        public void UpdateOrderResponseData(ChequeTask chequeTask, TrnsSalesSaveWrResData response)
        {
            sqliteContext.UpdateOrderResponseData(chequeTask, response);
        }
        public void UpdateOrderDocumentData(ChequeTask chequeTask)
        {
            sqliteContext.UpdateOrderDocumentData(chequeTask);
        }
    }
}
