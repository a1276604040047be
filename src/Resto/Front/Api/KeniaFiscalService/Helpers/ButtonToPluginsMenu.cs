/*
 * Walks the user through attaching a customer name and TIN to an order, stored as JSON external
 * data under PluginHelpers.ExtOrdKey. AddCustomerTIN loads any stored model and, when either field
 * is set, asks whether to change it. SetKenyaFiscalServiceExternalData then runs the PIN and name
 * keyboards until the entry is confirmed or cancelled. Cancel on either popup deletes the stored
 * entry, and a confirmed entry with both fields empty is deleted too; otherwise the model is
 * serialized and written back. One model object is passed to each helper and filled in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.KeniaFiscalService.Extensions;
using Resto.Front.Api.KeniaFiscalService.Properties;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.KeniaFiscalService.Helpers;

internal class ButtonToPluginsMenu
{
    #region Property

    /// <summary>
    /// Keyboard input is capped at _maxPinCodeLength, and CheckMaxLength also requires at least
    /// that many characters, so an accepted PIN has exactly 11.
    /// </summary>
    private const int _minPinCodeLength = 1;
    private const int _maxPinCodeLength = 11;
    /// <summary>
    /// Index of the PIN character that is checked against the allowed prefixes.
    /// </summary>
    private const int _pinPrefix = 0;

    private static readonly ILog _log = PluginContext.Log;

    /// <summary>
    /// Read from Settings once, when the type initializes; setting changes made later are not seen.
    /// </summary>
    private static readonly IEnumerable<char> _allowedPinPrefixes =
        GetAllowedPinPrefixes();

    #endregion

    #region Public And Internal Method

    public void AddCustomerTIN(IOrder order, IOperationService os, IViewManager vm)
    {
        _log.StartMethod();

        var externalData = GetKenyaFiscalServiceExternalData(order);
        // Defaults to Yes, so an order with no stored data goes straight to entry without the
        // change prompt.
        var resultButton = Enums.MenuButtonType.Yes;

        if (!string.IsNullOrEmpty(externalData.CustomerPin) || !string.IsNullOrEmpty(externalData.CustomerName))
        {
            resultButton = vm.ShowYesNoCancelPopup(
                "Customer TIN", 
                $"Need to change data?\n Custom pin is :{externalData.CustomerPin}\n CustomName is: {externalData.CustomerName}"
            ).GetButtonType();
            
            _log.DebugInfo("resultButton is", resultButton);
        }
        
        if (resultButton == Enums.MenuButtonType.CancelBeUser)
        {
            CancelOrderExternalData(order, os, externalData);
            _log.FinishMethod();
            return;
        }

        if (resultButton == Enums.MenuButtonType.No)
        {
            _log.FinishMethod();
            return;
        }

        if (!SetKenyaFiscalServiceExternalData(order, os, vm, externalData))
        {
            _log.FinishMethod();
            return;
        }
        
        // Reached only after confirmation; with both fields empty there is nothing to keep, so the
        // stored entry is removed instead of an empty model being saved.
        if (string.IsNullOrEmpty(externalData.CustomerName) && string.IsNullOrEmpty(externalData.CustomerPin))
        {
            CancelOrderExternalData(order, os, externalData);
            _log.FinishMethod();
            return;
        }

        // The order is fetched again by id before writing, and the stored item is marked
        // doCopyOnPrecheck.
        os.AddOrderExternalData(PluginHelpers.ExtOrdKey,
            new Resto.Front.Api.Data.Common.ExternalDataItem(PluginHelpers.ToJson(externalData), doCopyOnPrecheck: true),
            os.GetOrderById(order.Id),
            os.GetDefaultCredentials());
        
        _log.FinishMethod();
    }

    #endregion

    #region Private Methode

    private bool SetKenyaFiscalServiceExternalData(
        IOrder order,
        IOperationService os,
        IViewManager vm,
        Models.KenyaFiscalServiceExternalData externalData)
    {
        _log.StartMethod();

        // A No answer at the confirmation repeats both keyboards, pre-filled with the values just
        // entered.
        while (true)
        {
            SetCustomerPin(vm, externalData);
            SetCustomerName(vm, externalData);

            var resultButton = vm.ShowYesNoCancelPopup("Customer TIN", $"Is the data entered correctly?\n Custom pin is : {externalData.CustomerPin}\n CustomName is: {externalData.CustomerName}").GetButtonType();

            if (resultButton == Enums.MenuButtonType.CancelBeUser)
            {
                CancelOrderExternalData(order, os, externalData);
                _log.FinishMethod("The customer clicked cancel: resultButton is", resultButton);
                return false;
            }

            if (resultButton == Enums.MenuButtonType.Yes)
                break;

            _log.FinishMethod("The client clicked that the data was entered incorrectly : resultButton is", resultButton);
        }

        _log.FinishMethod("return true, externalData is", externalData);
        return true;
    }

    private void SetCustomerName(IViewManager vm, Models.KenyaFiscalServiceExternalData externalData)
    {
        _log.StartMethod();

        // An empty name is accepted; a non-empty name containing any digit shows an error and
        // reopens the keyboard with the rejected text.
        while (true)
        {
            externalData.CustomerName =
                vm.ShowKeyboard("Enter Customer name :", externalData.CustomerName);

            if (string.IsNullOrEmpty(externalData.CustomerName))
                break;

            if (externalData.CustomerName.Any(char.IsDigit))
            {
                _log.DebugWarn("In Customer Name letters only.");
                vm.ShowErrorPopup("In Customer Name letters only!");
            }
            else
                break;
        }
        
        _log.FinishMethod();
    }

    private void SetCustomerPin(IViewManager vm, Models.KenyaFiscalServiceExternalData externalData)
    {
        // Loops until the PIN is empty or passes the prefix check and then the length checks. Each
        // failure shows an error and reopens the keyboard pre-filled with the rejected value.
        while (true)
        {
            externalData.CustomerPin = vm.ShowKeyboard(
                caption: "Enter Customer TIN :",
                contents: externalData.CustomerPin,
                maxLength: _maxPinCodeLength
            );
            if (string.IsNullOrEmpty(externalData.CustomerPin))
                break;

            if (!IsPinPrefixAllowed(externalData.CustomerPin))
            {
                _log.DebugError("All Customer TIN should start with letters " + string.Join<char>(",", _allowedPinPrefixes));
                vm.ShowErrorPopup("All Customer TIN should start with letters " + string.Join<char>(",", _allowedPinPrefixes));
                continue;
            }

            if (!CheckMaxLength(externalData.CustomerPin, vm)) continue;

            // Counts only the characters after the first one; for example 'A1' leaves one, which
            // meets _minPinCodeLength.
            if (externalData.CustomerPin.Substring(1, externalData.CustomerPin.Length - 1).Length < _minPinCodeLength)
            {
                vm.ShowErrorPopup("The PIN is too short.");
            }
            else
                break;
        }
    }

    /// <summary>
    /// Passes only strings at least _maxPinCodeLength long: 'A12345' (6 characters) fails, while
    /// 'A1234567890' (11) passes.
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

    /// <summary>
    /// Compares the first character case-insensitively, so 'a…' matches an allowed 'A'. The caller
    /// has already ruled out empty strings, which the indexer needs.
    /// </summary>
    private bool IsPinPrefixAllowed(string str)
    {
        _log.StartMethod("PIN is",str);

        var isPinPrefixAllowed = _allowedPinPrefixes.Any(x => char.ToUpperInvariant(x) == char.ToUpperInvariant(str[_pinPrefix]));

        _log.FinishMethod("isPinPrefixAllowed", isPinPrefixAllowed);
        return isPinPrefixAllowed;
    }

    /// <summary>
    /// Missing external data and JSON that fails to parse both yield a model with an empty name and
    /// PIN, so callers never receive null.
    /// </summary>
    private Models.KenyaFiscalServiceExternalData GetKenyaFiscalServiceExternalData(IOrder order)
    {
        try
        {
            var externalData =
                order.TryGetOrderExternalDataByKey(PluginHelpers.ExtOrdKey)?
                    .FromJson<Models.KenyaFiscalServiceExternalData>() ?? new Models.KenyaFiscalServiceExternalData
                { CustomerName = string.Empty, CustomerPin = string.Empty };
            return externalData;
        }
        catch (Exception ex)
        {
            _log.DebugError(ex);
            return new Models.KenyaFiscalServiceExternalData
                { CustomerName = string.Empty, CustomerPin = string.Empty };
        }
    }

    /// <summary>
    /// Clears the passed model in place and deletes the order's entry under ExtOrdKey.
    /// </summary>
    private void CancelOrderExternalData(IOrder order, IOperationService os, Models.KenyaFiscalServiceExternalData externalData)
    {
        _log.DebugInfo("Cancel be user");

        externalData.CustomerPin = string.Empty;
        externalData.CustomerName = string.Empty;

        os.DeleteOrderExternalData(PluginHelpers.ExtOrdKey,
            os.GetOrderById(order.Id),
            os.GetDefaultCredentials());
    }
    
    /// <summary>
    /// Joins every configured string and splits the result into characters: entries 'A' and 'P'
    /// give A and P, and a single entry 'AP' gives the same. A missing setting gives none, so every
    /// non-empty PIN then fails the prefix check.
    /// </summary>
    private static IEnumerable<char> GetAllowedPinPrefixes()
    {
        _log.StartMethod();

        var allowedPinPrefixes = string.Concat(Settings.Default.AllowedPinPrefixes?.Cast<string>() ?? Array.Empty<string>())
            .ToCharArray();
        
        _log.FinishMethod("allowedPinPrefixes is",allowedPinPrefixes);
        return allowedPinPrefixes;
    }

    #endregion
}
