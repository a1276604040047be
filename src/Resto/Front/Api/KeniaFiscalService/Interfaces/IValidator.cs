namespace Resto.Front.Api.KeniaFiscalService.Interfaces
{
    /// <summary>
    ///     Проверка настроек плагина
    /// </summary>
    internal interface IValidator
    {
        bool IsValidConfig(out string error);
    }
}
