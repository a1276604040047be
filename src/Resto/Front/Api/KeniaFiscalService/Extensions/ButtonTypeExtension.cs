/*
 * Converts the nullable answer of a yes/no/cancel popup into MenuButtonType: null becomes
 * CancelBeUser, true becomes Yes and false becomes No.
 */
using Resto.Front.Api.KeniaFiscalService.Enums;


namespace Resto.Front.Api.KeniaFiscalService.Extensions
{
    internal static class ButtonTypeExtension
    {
        internal static MenuButtonType GetButtonType(this bool? resultButton)
        {
            if (resultButton == null) return MenuButtonType.CancelBeUser;
            return resultButton switch
            {
                false => MenuButtonType.No,
                true => MenuButtonType.Yes
            };
        }
    }
}
