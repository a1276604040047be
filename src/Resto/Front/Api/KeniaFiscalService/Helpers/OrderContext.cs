/*
 * Groups an order's id, its cheque task, the fiscal service's save response and a print document
 * into one mutable holder.
 */
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.KeniaFiscalService.Dto;

namespace Resto.Front.Api.KeniaFiscalService.Helpers
{
    public sealed class OrderContext
    {
        public int Id { get; set; }
        public ChequeTask ChequeTask { get; set; }
        public TrnsSalesSaveWrResData Response { get; set; }
        public Document Document { get; set; }
       
    }
}
