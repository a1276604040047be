using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.KeniaFiscalService.Interfaces;
using Resto.Front.Api.KeniaFiscalService.Properties;

namespace Resto.Front.Api.KeniaFiscalService.Service.Project
{
    /// <inheritdoc />
    internal sealed class SettingsService : ISettingsService
    {
        /// <inheritdoc />
        public string Endpoint => Settings.Default.Endpoint;

        /// <inheritdoc />
        public string DeviceSerialNumber => Settings.Default.DeviceSerialNumber;

        /// <inheritdoc />
        public string Tin => Settings.Default.Tin;

        /// <inheritdoc />
        public string BranchId => Settings.Default.BranchId;

        /// <inheritdoc />
        public string CmcKey => Settings.Default.CMCKEY;

        /// <inheritdoc />
        public bool DebugMode => Settings.Default.DebugMode;

        /// <inheritdoc />
        public string DefaultVat => Settings.Default.DefaultVat;

        /// <inheritdoc />
        public string RegistrantId => Settings.Default.RegistrantId;

        /// <inheritdoc />
        public string RegistrantName => Settings.Default.RegistrantName;

        /// <inheritdoc />
        public string ModifierId => Settings.Default.ModifierId;

        /// <inheritdoc />
        public string ModifierName => Settings.Default.ModifierName;

        /// <inheritdoc />
        public string SurchargePrefixName => Settings.Default.SurchargePrefixName;

        /// <inheritdoc />
        public IEnumerable<string> AllowedPinPrefixes => Settings.Default.AllowedPinPrefixes?.Cast<string>() ?? System.Array.Empty<string>();

        /// <inheritdoc />
        public string QrCodeUrl => Settings.Default.QrCodeURL;
    }
}
