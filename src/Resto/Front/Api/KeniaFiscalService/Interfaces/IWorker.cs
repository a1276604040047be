/*
 * Talks to the fiscal service asynchronously, either fetching init info or saving a sale; its
 * owner must dispose it.
 */
using System;
using System.Threading.Tasks;
using Resto.Front.Api.KeniaFiscalService.Dto;

namespace Resto.Front.Api.KeniaFiscalService.Interfaces
{
    /// <summary>
    ///     Обмен с фискальным сервисом
    /// </summary>
    internal interface IWorker : IDisposable
    {
        Task<InitInfoRes> SelectInitInfo();

        Task<TrnsSalesSaveWrRes> SaveSaleAsync(TrnsSalesSaveWrReq request);
    }
}
