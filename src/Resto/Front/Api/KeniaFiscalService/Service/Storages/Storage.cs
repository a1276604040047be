/*
 * Implements IStorage by handing each call unchanged to the KeniaPluginOrderContext given to the
 * constructor and adds no logic of its own. Lookups therefore return null when no row matches, and
 * any failure arrives as that context's generic "Database Error." exception.
 */
using System;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Helpers;
using Resto.Front.Api.KeniaFiscalService.Interfaces;
using Resto.Front.Api.KeniaFiscalService.Sql;

namespace Resto.Front.Api.KeniaFiscalService.Service.Storages
{
    internal sealed class Storage : IStorage
    {
        private KeniaPluginOrderContext _orderContext;

        public Storage(KeniaPluginOrderContext orderContext)
        {
            _orderContext = orderContext;
        }

        public OrderContext GetSaleOrderById(Guid orderId)
        {
            return _orderContext.GetSaleOrderById(orderId);
        }

        public OrderContext GetRefundOrderById(Guid orderId)
        {
            return _orderContext.GetRefundOrderById(orderId);
        }

        /// <summary>
        /// CreateOrder has to run before either update method for the same cheque task, because
        /// both updates throw when no matching row exists.
        /// </summary>
        public void CreateOrder(ChequeTask chequeTask)
        {
            _orderContext.CreateOrder(chequeTask);
        }

        public void UpdateOrderResponseData(ChequeTask chequeTask, TrnsSalesSaveWrResData response)
        {
            _orderContext.UpdateOrderResponseData(chequeTask, response);
        }
        public void UpdateOrderDocumentData(ChequeTask chequeTask)
        {
            _orderContext.UpdateOrderDocumentData(chequeTask);
        }
    }
}
