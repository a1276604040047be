/*
 * Holds a bill counter; Json.NET builds it through the private constructor, so a JSON without
 * Counter gives 1.
 */
using Newtonsoft.Json;

namespace Resto.Front.Api.KeniaFiscalService.Models
{
    internal sealed class CounterKenya
    {
        public ulong Counter { get; set; }

        [JsonConstructor]
        private CounterKenya()
        {
            Counter = 1;
        }
    }
}
