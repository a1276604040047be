/*
 * Stores cheques per order and finds sale and refund records separately by order id. A record is
 * created from a cheque task and later given the service's response data and the document data
 * through the two update methods.
 */
using System;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Helpers;

namespace Resto.Front.Api.KeniaFiscalService.Interfaces
{
    /// <summary>
    ///     Хранилище отправленных заказов
    /// </summary>
    internal interface IStorage
    {
        OrderContext GetSaleOrderById(Guid orderId);

        OrderContext GetRefundOrderById(Guid orderId);

        void CreateOrder(ChequeTask chequeTask);

        void UpdateOrderResponseData(ChequeTask chequeTask, TrnsSalesSaveWrResData response);

        void UpdateOrderDocumentData(ChequeTask chequeTask);
    }
}
