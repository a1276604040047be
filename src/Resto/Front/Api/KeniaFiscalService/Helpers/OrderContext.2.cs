/*
 * Mutable container that groups an order id with a ChequeTask, a TrnsSalesSaveWrResData response
 * and a print Document; it has no behaviour of its own.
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
