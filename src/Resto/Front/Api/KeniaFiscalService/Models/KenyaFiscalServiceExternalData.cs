/*
 * Carries the optional customer name and PIN that BuildReceipt adds to the fiscal receipt when
 * they are non-empty.
 */
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.KeniaFiscalService.Dto;

namespace Resto.Front.Api.KeniaFiscalService.Models
{
    internal class KenyaFiscalServiceExternalData
    {
        public string CustomerName { get; set; }
        public string CustomerPin { get; set; }
    }
}
