/*
 * Lets a cashier attach a customer TIN and name to an order and keeps them as JSON external data
 * under PluginHelpers.ExtOrdKey. AddCustomerTIN reads any stored values first. If some exist, it
 * asks whether to change them: Cancel erases them, and No leaves them untouched. Otherwise the PIN
 * and name prompts repeat until the cashier confirms the data. One KenyaFiscalServiceExternalData
 * object is shared by all these helpers, which edit it in place. The order's external data is
 * written only at the end, or deleted on cancel or when both fields end up empty.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.KeniaFiscalService.Enums;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Models;
using Resto.Front.Api.UI;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Extensions;
using static Resto.Front.Api.Extensions.OperationServiceExtensions;


namespace Resto.Front.Api.KeniaFiscalService.Helpers
{
    internal class ButtonToPluginsMenu
    {
        private static readonly ILog _log = PluginContext.Log;
        /// <summary>
        /// _minPinCodeLength is compared with the PIN after its first character is dropped.
        /// _maxPinCodeLength is both the keyboard limit and the length that CheckMaxLength
        /// requires.
        /// </summary>
        private const int _minPinCodeLength = 1;
        private const int _maxPinCodeLength = 11;
        /// <summary>
        /// Index of the PIN character that must match one of the allowed prefixes.
        /// </summary>
        private const int _pinPrefix = 0;

        /// <summary>
        /// Read from settings once, when the class is first used, so a settings change takes effect
        /// only after a restart.
        /// </summary>
        private static readonly IEnumerable<char> _allowedPinPrefixes = GetAllowedPinPrefixes();

        public void AddCustomerTIN(IOrder order, IOperationService os, IViewManager vm)
        {
            _log.StartMethod();

            var externalData = GetKenyaFiscalServiceExternalData(order);
            // Defaults to Yes so that, when nothing is stored yet, the change question is skipped
            // and entry starts at once.
            var resultButton = MenuButtonType.Yes;

            if (!string.IsNullOrEmpty(externalData.CustomerPin) || !string.IsNullOrEmpty(externalData.CustomerName))
            {
                resultButton = vm.ShowYesNoCancelPopup("Customer TIN", $"Need to change data?\n Custom pin is :{externalData.CustomerPin}\n CustomName is: {externalData.CustomerName}").GetButtonType();
                _log.DebugInfo("resultButton is", resultButton);
            }

            if (resultButton == MenuButtonType.CancelBeUser)
            {
                CancelOrderExternalData(order, os, externalData);
                _log.FinishMethod();

                return;
            }

            if (resultButton == MenuButtonType.No)
            {
                _log.FinishMethod();

                return;
            }

            // Returns false only when the cashier cancels the confirmation.
            // CancelOrderExternalData has already run by then, so nothing remains to undo here.
            if (!SetKenyaFiscalServiceExternalData(order, os, vm, externalData))
            {
                _log.FinishMethod();

                return;
            }

            // Emptying both keyboard inputs counts as a removal: the stored item is deleted rather
            // than saved with empty values.
            if (string.IsNullOrEmpty(externalData.CustomerName) && string.IsNullOrEmpty(externalData.CustomerPin))
            {
                CancelOrderExternalData(order, os, externalData);
                _log.FinishMethod();

                return;
            }

            os.AddOrderExternalData(
                key: PluginHelpers.ExtOrdKey,
                item: new Data.Common.ExternalDataItem(PluginHelpers.ToJson(externalData), true),
                order: os.GetOrderById(order.Id),
                credentials: os.GetDefaultCredentials()
            );

            _log.FinishMethod();
        }

        private bool SetKenyaFiscalServiceExternalData(IOrder order, IOperationService os, IViewManager vm, KenyaFiscalServiceExternalData externalData)
        {
            _log.StartMethod();

            // Each time the cashier answers No, both prompts run again. They are prefilled with
            // the values just typed, because the keyboard receives the current field values.
            while (true)
            {
                SetCustomerPin(vm, externalData);
                SetCustomerName(vm, externalData);

                var resultButton = vm.ShowYesNoCancelPopup("Customer TIN", $"Is the data entered correctly?\n Custom pin is : {externalData.CustomerPin}\n CustomName is: {externalData.CustomerName}").GetButtonType();

                if (resultButton == MenuButtonType.CancelBeUser)
                {
                    CancelOrderExternalData(order, os, externalData);
                    _log.FinishMethod("The customer clicked cancel: resultButton is", resultButton);

                    return false;
                }

                // Yes leaves the loop with the data confirmed, while No goes round again.
                if (resultButton != MenuButtonType.No)
                    break;

                _log.FinishMethod("The client clicked that the data was entered incorrectly : resultButton is", resultButton);
            }

            _log.FinishMethod("return true, externalData is", externalData);

            return true;
        }

        private void SetCustomerName(IViewManager vm, KenyaFiscalServiceExternalData externalData)
        {
            _log.StartMethod();

            // An empty name is accepted and ends the loop. A name with any digit in it triggers an
            // error popup and the prompt opens again.
            while (true)
            {
                externalData.CustomerName = vm.ShowKeyboard("Enter Customer name :", externalData.CustomerName, false, 50);

                if (string.IsNullOrEmpty(externalData.CustomerName))
                    break;

                if (externalData.CustomerName.Any(char.IsDigit))
                {
                    _log.DebugWarn("In Customer Name letters only.");

                    vm.ShowErrorPopup("In Customer Name letters only!");
                }
                else
                {
                    break;
                }
            }

            _log.FinishMethod();
        }

        private void SetCustomerPin(IViewManager vm, KenyaFiscalServiceExternalData externalData)
        {
            // Checks run in this order: an empty PIN is accepted; the first character must be an
            // allowed prefix, ignoring case; the length must reach _maxPinCodeLength; and the part
            // after the first character must have at least _minPinCodeLength characters. With the
            // default prefixes A and P, "p123456789X" (11 characters) is accepted, and "A12" is
            // rejected as too short.
            while (true)
            {
                externalData.CustomerPin = vm.ShowKeyboard("Enter Customer TIN :", externalData.CustomerPin, false, _maxPinCodeLength);

                if (string.IsNullOrEmpty(externalData.CustomerPin))
                    break;

                if (!IsPinPrefixAllowed(externalData.CustomerPin))
                {
                    _log.DebugError("All Customer TIN should start with letters " + string.Join(",", _allowedPinPrefixes));

                    vm.ShowErrorPopup("All Customer TIN should start with letters " + string.Join(",", _allowedPinPrefixes));

                    continue;
                }

                if (!CheckMaxLength(externalData.CustomerPin, vm))
                    continue;

                if (externalData.CustomerPin.Substring(1, externalData.CustomerPin.Length - 1).Length < _minPinCodeLength)
                {
                    vm.ShowErrorPopup("The PIN is too short.");

                    continue;
                }

                break;
            }
        }

        /// <summary>
        /// Despite its name, this rejects strings shorter than _maxPinCodeLength: it shows a popup
        /// and returns false.
        /// </summary>
        private bool CheckMaxLength(string str, IViewManager vm)
        {
            _log.StartMethod();

            if (str.Length < _maxPinCodeLength)
            {
                _log.DebugError("The PIN is too short.");

                vm.ShowErrorPopup("The PIN is too short.");

                return false;
            }

            _log.FinishMethod();

            return true;
        }

        private bool IsPinPrefixAllowed(string str)
        {
            _log.StartMethod("PIN is", str);

            // str is never empty here, because SetCustomerPin returns earlier on empty input, so
            // index 0 exists.
            var isPinPrefixAllowed = _allowedPinPrefixes.Any(x => char.ToUpperInvariant(x) == char.ToUpperInvariant(str[_pinPrefix]));

            _log.FinishMethod("isPinPrefixAllowed", isPinPrefixAllowed);

            return isPinPrefixAllowed;
        }

        private KenyaFiscalServiceExternalData GetKenyaFiscalServiceExternalData(IOrder order)
        {
            try
            {
                // A missing item gives null through the ?. chain. Unparsable JSON also gives null,
                // since FromJson logs the error and swallows it. In both cases a fresh object with
                // empty strings takes its place.
                var externalData = order.TryGetOrderExternalDataByKey(PluginHelpers.ExtOrdKey)?.FromJson<KenyaFiscalServiceExternalData>();

                if (externalData == null)
                {
                    externalData = new KenyaFiscalServiceExternalData
                    {
                        CustomerName = string.Empty,
                        CustomerPin = string.Empty,
                    };
                }

                return externalData;
            }
            catch (System.Exception ex)
            {
                _log.DebugError(ex);

                // Any other exception is logged and likewise replaced by empty data, so callers
                // never receive null.
                return new KenyaFiscalServiceExternalData
                {
                    CustomerName = string.Empty,
                    CustomerPin = string.Empty,
                };
            }
        }

        /// <summary>
        /// Clears the shared object so the caller sees empty fields, then removes the stored item
        /// from the current copy of the order.
        /// </summary>
        private void CancelOrderExternalData(IOrder order, IOperationService os, KenyaFiscalServiceExternalData externalData)
        {
            _log.DebugInfo("Cancel be user");

            externalData.CustomerPin = string.Empty;
            externalData.CustomerName = string.Empty;

            os.DeleteOrderExternalData(
                key: PluginHelpers.ExtOrdKey,
                order: os.GetOrderById(order.Id),
                credentials: os.GetDefaultCredentials()
            );
        }

        private static IEnumerable<char> GetAllowedPinPrefixes()
        {
            _log.StartMethod();

            // All entries of the setting are joined and split into single characters. ["A","P"]
            // gives A and P, and an entry "AB" adds both A and B. A null setting gives no
            // prefixes, and then only an empty PIN passes.
            var allowedPinPrefixes = string.Concat(Properties.Settings.Default.AllowedPinPrefixes?.Cast<string>() ?? new string[] { }).ToCharArray();

            _log.FinishMethod("allowedPinPrefixes is", allowedPinPrefixes);

            return allowedPinPrefixes;
        }
    }
}
