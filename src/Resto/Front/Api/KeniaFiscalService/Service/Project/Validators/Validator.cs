/*
 * Checks the plugin configuration by looking up tax categories whose name exactly equals the
 * DefaultVat setting; a null category list is treated as empty.
 */
using System.Linq;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Interfaces;

namespace Resto.Front.Api.KeniaFiscalService.Service.Project.Validators
{
    /// <inheritdoc />
    internal sealed class Validator : IValidator
    {
        private IPluginContextWrapper _pluginContext;

        private ISettingsService _settings;

        private readonly ILog _log;

        /// <inheritdoc />
        public Validator(IPluginContextWrapper pluginContext, ISettingsService settings)
        {
            _pluginContext = pluginContext;
            _settings = settings;
            _log = _pluginContext.Log;
        }

        /// <inheritdoc />
        public bool IsValidConfig(out string error)
        {
            _log.StartMethod();
            var categories = _pluginContext.Operation.GetTaxCategories()?
                .Where(x => x.Name.Equals(_settings.DefaultVat))
                .ToList();
            if (categories == null)
            {
                categories = new System.Collections.Generic.List<Data.Taxes.ITaxCategory>();
            }

            // Zero or several matches both fail. The method then returns false with an error
            // message instead of throwing, unlike the same lookup done while building a request.
            // On success the error is an empty string.
            if (categories.Count != 1)
            {
                error = "Default VAT category is more than 1. Please check Tax categories in Talrodex Office...";
                _log.FinishMethod("invalid", error);
                return false;
            }

            error = string.Empty;
            _log.FinishMethod();
            return true;
        }
    }
}
