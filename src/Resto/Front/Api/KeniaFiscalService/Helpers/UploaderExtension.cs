/*
 * Supplies Json.NET settings that skip reference loops instead of throwing; each read of the
 * property builds a new settings object.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.KeniaFiscalService.Helpers
{
    public static class UploaderExtension
    {
        public static JsonSerializerSettings SerializerSettings =>
            new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
    }
}
