/*
 * Exposes the plug-in's settings as get-only properties, so consumers cannot change them through
 * this interface. All of them are strings except the debug flag and the sequence of allowed PIN
 * prefixes.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.KeniaFiscalService.Interfaces
{
    /// <summary>
    ///     Настройки плагина
    /// </summary>
    internal interface ISettingsService
    {
        string Endpoint { get; }

        string DeviceSerialNumber { get; }

        string Tin { get; }

        string BranchId { get; }

        string CmcKey { get; }

        bool DebugMode { get; }

        string DefaultVat { get; }

        string RegistrantId { get; }

        string RegistrantName { get; }

        string ModifierId { get; }

        string ModifierName { get; }

        string SurchargePrefixName { get; }

        IEnumerable<string> AllowedPinPrefixes { get; }

        string QrCodeUrl { get; }
    }
}
