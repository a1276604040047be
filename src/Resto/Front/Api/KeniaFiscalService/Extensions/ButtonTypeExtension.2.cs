/*
 * Turns the nullable result of a yes/no/cancel popup into a MenuButtonType: null becomes
 * CancelBeUser, false becomes No, and true becomes Yes.
 */
using Resto.Front.Api.KeniaFiscalService.Enums;

namespace Resto.Front.Api.KeniaFiscalService.Extensions
{
    internal static class ButtonTypeExtension
    {
        internal static MenuButtonType GetButtonType(this bool? resultButton)
        {
            if (resultButton == null)
                return MenuButtonType.CancelBeUser;

            if (resultButton == false)
                return MenuButtonType.No;

            return MenuButtonType.Yes;
        }
    }
}
