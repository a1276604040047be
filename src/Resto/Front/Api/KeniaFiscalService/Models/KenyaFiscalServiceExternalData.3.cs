/*
 * Holds the customer name and TIN that are stored as JSON on an order.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.KeniaFiscalService.Models
{
    class KenyaFiscalServiceExternalData
    {
        public string CustomerName { get; set; }
        public string CustomerPin { get; set; }
    }
}
