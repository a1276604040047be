namespace Resto.Front.Api.KeniaFiscalService.Interfaces
{
    /// <summary>
    ///     Счетчик номеров чеков
    /// </summary>
    internal interface IBillCounter
    {
        ulong Counter { get; set; }

        void Save();
    }
}
