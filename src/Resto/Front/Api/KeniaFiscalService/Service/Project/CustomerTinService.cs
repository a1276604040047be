/*
 * Lets an operator attach, change or remove a customer tax PIN and name on an order, kept as one
 * JSON external-data record under a single key. AddCustomerTIN reads the stored record and, if it
 * has data, asks whether to change it. It then runs the entry loop in SetExternalData, which calls
 * SetCustomerPin, then SetCustomerName, then asks for confirmation. Cancelling clears the record
 * and deletes the stored data. Confirming saves it, unless both fields are empty, in which case
 * the stored data is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.KeniaFiscalService.Enums;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Helpers;
using Resto.Front.Api.KeniaFiscalService.Interfaces;
using Resto.Front.Api.KeniaFiscalService.Models;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.KeniaFiscalService.Service.Project
{
    internal sealed class CustomerTinService : ICustomerTinService
    {
        private readonly ILog _log;        
        /// <summary>
        /// Characters a PIN may start with, compared case-insensitively. Built once from settings
        /// in the constructor.
        /// </summary>
        private readonly IEnumerable<char> _allowedPinPrefixes;

        /// <summary>
        /// Minimum count of characters that must follow the prefix character.
        /// </summary>
        private const int _minPinCodeLength = 1;
        /// <summary>
        /// Used both as the keyboard input limit and as the minimum length CheckMaxLength accepts.
        /// </summary>
        private const int _maxPinCodeLength = 11;
        /// <summary>
        /// Index of the prefix character within the PIN.
        /// </summary>
        private const int _pinPrefix = 0;
        
        public CustomerTinService(IPluginContextWrapper pluginContext, ISettingsService settings)
        {
            _log = pluginContext.Log;
            _allowedPinPrefixes = InitAllowedPinPrefixes(pluginContext.Log, settings);
        }

        public void AddCustomerTIN(IOrder order, IOperationService os, IViewManager vm)
        {
            _log.StartMethod();

            var externalData = GetExternalData(order);
            // Starts as Yes so an order with no stored PIN or name skips the change prompt and
            // goes straight to data entry.
            var resultButton = MenuButtonType.Yes;

            if (!string.IsNullOrEmpty(externalData.CustomerPin) || !string.IsNullOrEmpty(externalData.CustomerName))
            {
                resultButton = vm.ShowYesNoCancelPopup("Customer TIN",
                    "Need to change data?\n Custom pin is :" + externalData.CustomerPin + "\n CustomName is: " +
                    externalData.CustomerName).GetButtonType();

                _log.DebugInfo("resultButton is", resultButton);
            }

            // Cancel wipes the stored record, while No leaves it untouched.
            if (resultButton == MenuButtonType.CancelBeUser)
            {
                CancelExternalData(order, os, externalData);
                _log.FinishMethod();
                return;
            }

            if (resultButton == MenuButtonType.No)
            {
                _log.FinishMethod();
                return;
            }

            // A false result means the operator cancelled during entry, and CancelExternalData has
            // already deleted the stored data.
            if (!SetExternalData(order, os, vm, externalData))
            {
                _log.FinishMethod();
                return;
            }

            // Both fields left empty means there is nothing to keep, so the stored data is removed
            // instead of saving an empty record.
            if (string.IsNullOrEmpty(externalData.CustomerName) && string.IsNullOrEmpty(externalData.CustomerPin))
            {
                CancelExternalData(order, os, externalData);
                _log.FinishMethod();
                return;
            }

            // The order is fetched again by id, and the record is written to it as JSON with the
            // default credentials.
            os.AddOrderExternalData(
                GlobalConst.ExtOrdKey,
                new ExternalDataItem(PluginHelpers.ToJson(externalData), true),
                os.GetOrderById(order.Id),
                os.GetDefaultCredentials());       
            _log.FinishMethod();
        }

        private bool SetExternalData(IOrder order, IOperationService os, IViewManager vm, KenyaFiscalServiceExternalData externalData)
        {
            _log.StartMethod();

            // Repeats entry while the operator answers No, offering the previous values as
            // keyboard defaults so they can be corrected rather than retyped. Any answer other
            // than No or CancelBeUser counts as confirmation.
            while (true)
            {
                SetCustomerPin(vm, externalData);
                SetCustomerName(vm, externalData);

                var result =
                    vm.ShowYesNoCancelPopup("Customer TIN", "Is the data entered correctly?\n Custom pin is : " +
                                                            externalData.CustomerPin + "\n CustomName is: " +
                                                            externalData.CustomerName).GetButtonType();

                if (result == MenuButtonType.CancelBeUser)
                {
                    CancelExternalData(order, os, externalData);
                    _log.FinishMethod("cancelled, resultButton is", result);
                    return false;
                }

                if (result != MenuButtonType.No)
                    break;

                _log.FinishMethod("data incorrect, resultButton is", result);
            }

            _log.FinishMethod("return true, externalData is", externalData);
            return true;
        }

        private void SetCustomerName(IViewManager vm, KenyaFiscalServiceExternalData externalData)
        {
            _log.StartMethod();

            // An empty name is accepted and leaves the name blank. A name containing any digit,
            // such as "John2", shows an error and prompts again, while "John" is accepted.
            while (true)
            {
                externalData.CustomerName =
                    vm.ShowKeyboard("Enter Customer name :", externalData.CustomerName, false, 50);

                if (string.IsNullOrEmpty(externalData.CustomerName))
                    break;

                if (!externalData.CustomerName.Any(char.IsDigit))
                    break;

                _log.DebugWarn("In Customer Name letters only.");
                vm.ShowErrorPopup("In Customer Name letters only!");
            }

            _log.FinishMethod();
        }

        private void SetCustomerPin(IViewManager vm, KenyaFiscalServiceExternalData externalData)
        {
            // Loops until the PIN is empty or passes every check. The prefix check runs first
            // because it reads the first character, which the emptiness check guarantees exists.
            while (true)
            {
                externalData.CustomerPin =
                    vm.ShowKeyboard("Enter Customer TIN :", externalData.CustomerPin, false,
                        _maxPinCodeLength);

                if (string.IsNullOrEmpty(externalData.CustomerPin))
                    break;

                if (!IsPinPrefixAllowed(externalData.CustomerPin))
                {
                    var message = "All Customer TIN should start with letters " + string.Join(",", _allowedPinPrefixes);
                    _log.DebugError(message);
                    vm.ShowErrorPopup(message);
                    continue;
                }
                
                if (!CheckMaxLength(externalData.CustomerPin, vm))
                    continue;

                // Takes everything after the prefix character. For an 11-character PIN
                // "A123456789Z", Substring(1, 10) yields 10 characters, which meets the minimum of
                // 1.
                if (externalData.CustomerPin.Substring(_pinPrefix + 1, externalData.CustomerPin.Length - 1).Length >=
                    _minPinCodeLength)
                    break;

                vm.ShowErrorPopup("The PIN is too short.");
            }
        }

        private bool CheckMaxLength(string str, IViewManager vm)
        {
            _log.StartMethod();

            // Any PIN shorter than the limit is rejected. With a limit of 11, "A12345" (6
            // characters) shows the error and returns false, which makes SetCustomerPin prompt
            // again.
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

            // Only the first character is checked. With allowed prefixes 'A' and 'P', both
            // "p12..." and "P12..." pass. str must be non-empty.
            var isPinPrefixAllowed = _allowedPinPrefixes.Any(x => char.ToUpperInvariant(x) == char.ToUpperInvariant(str[0]));

            _log.FinishMethod(nameof(isPinPrefixAllowed), isPinPrefixAllowed);

            return isPinPrefixAllowed;
        }
        
        private KenyaFiscalServiceExternalData GetExternalData(IOrder order)
        {
            try
            {
                var externalDataJson = order.TryGetOrderExternalDataByKey(GlobalConst.ExtOrdKey);

                var externalData = externalDataJson == null
                    ? null
                    : PluginHelpers.FromJson<KenyaFiscalServiceExternalData>(externalDataJson);
                // Covers a missing key and JSON that deserializes to null. Both yield a fresh
                // record with empty strings, so later concatenations and emptiness checks have
                // values to work with.
                if (externalData == null)
                {
                    externalData = new KenyaFiscalServiceExternalData();
                    externalData.CustomerName = string.Empty;
                    externalData.CustomerPin = string.Empty;
                }

                return externalData;
            }
            catch (Exception ex)
            {
                // A read or parse failure is logged and treated the same as having no stored data.
                _log.DebugError(ex);
                return new KenyaFiscalServiceExternalData
                {
                    CustomerName = string.Empty,
                    CustomerPin = string.Empty
                };
            }
        }

        private void CancelExternalData(IOrder order, IOperationService os, KenyaFiscalServiceExternalData externalData)
        {
            _log.DebugInfo("Cancelled by user");
            // Clears the in-memory record as well as deleting the stored copy below.
            externalData.CustomerPin = string.Empty;
            externalData.CustomerName = string.Empty;
            os.DeleteOrderExternalData(GlobalConst.ExtOrdKey,
                os.GetOrderById(order.Id),
                os.GetDefaultCredentials());
        }

        private static IEnumerable<char> InitAllowedPinPrefixes(ILog log, ISettingsService settings)
        {
            // The setting's content is joined into one string and split into characters, and each
            // character becomes an allowed first character of a PIN.
            var allowedPinPrefixes = string.Concat(settings.AllowedPinPrefixes).ToCharArray();

            log.FinishMethod("allowedPinPrefixes is", allowedPinPrefixes);
            return allowedPinPrefixes;
        }
    }
}
