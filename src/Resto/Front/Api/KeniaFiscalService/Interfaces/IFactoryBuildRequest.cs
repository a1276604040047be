/*
 * Declares the three steps of building a sales request from a cheque: choosing the payment code,
 * which may be null, fetching the order's external data, and assembling the request from the
 * cheque and both results.
 */
using System;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Models;

namespace Resto.Front.Api.KeniaFiscalService.Interfaces
{
    /// <summary>
    ///     Сборка запроса продажи
    /// </summary>
    internal interface IFactoryBuildRequest
    {
        EnumPaymentTypeCode? ResolvePaymentType(ChequeTask chequeTask);

        KenyaFiscalServiceExternalData GetExternalData(Guid orderId);

        TrnsSalesSaveWrReq BuildRequest(ChequeTask chequeTask, EnumPaymentTypeCode? paymentTypeCode, KenyaFiscalServiceExternalData externalData);
    }
}
