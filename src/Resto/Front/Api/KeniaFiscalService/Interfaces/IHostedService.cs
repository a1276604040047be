namespace Resto.Front.Api.KeniaFiscalService.Interfaces
{
    /// <summary>
    ///     Сервис, который контейнер запускает и останавливает
    /// </summary>
    internal interface IHostedService
    {
        void Start();

        void Stop();
    }
}
