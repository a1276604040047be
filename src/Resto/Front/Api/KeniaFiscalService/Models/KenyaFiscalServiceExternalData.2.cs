/*
 * Customer name and PIN, stored as JSON in an order's external data.
 */
namespace Resto.Front.Api.KeniaFiscalService.Models;

internal class KenyaFiscalServiceExternalData
{
    public string CustomerName { get; set; }
    public string CustomerPin { get; set; }
}
