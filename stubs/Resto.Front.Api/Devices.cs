// Stand-in for the front's plug-in API: the cheque processor and the view the front hands to
// the plug-in's buttons. See the README.
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Devices
{
    public interface IChequeTaskProcessor
    {
        BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);

        void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ChangeProgressBarMessage(string message);
        void ShowClosePopup(string title, string message);
        void ShowErrorPopup(string message);
        /// <summary>Yes is true, No false, Cancel null.</summary>
        bool? ShowYesNoCancelPopup(string title, string message);
        string ShowKeyboard(string caption, string contents, bool isMultiline, int maxLength);
    }

    public interface IReceiptPrinter
    {
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class ViewManagerExtensions
    {
        public static string ShowKeyboard(this IViewManager viewManager, string caption, string contents = "", int maxLength = int.MaxValue)
            => viewManager.ShowKeyboard(caption, contents, false, maxLength);
    }
}
