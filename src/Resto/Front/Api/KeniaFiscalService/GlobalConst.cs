using System;

namespace Resto.Front.Api.KeniaFiscalService
{
    /// <summary>
    ///     Класс, хранящий константы плагина
    /// </summary>
    internal static class GlobalConst
    {
        /// <summary>
        ///     Название плагина
        /// </summary>
        internal const string PluginName = "Kenya Fiscal Service";

        /// <summary>
        ///     Версия структуры файла настроек плагина
        /// </summary>
        internal const string VersionDB = "001";

        /// <summary>
        ///     Ключ внешних данных заказа
        /// </summary>
        internal const string ExtOrdKey = "KenyaFiscalServiceData";

        /// <summary>
        ///     Время ожидания ответа
        /// </summary>
        internal static readonly TimeSpan TimeOutMessage = TimeSpan.FromSeconds(30);
    }
}
