namespace Resto.Front.Api.KeniaFiscalService.Enums
{
    /// <summary>
    ///     Кнопка, нажатая во всплывающем окне
    /// </summary>
    internal enum MenuButtonType
    {
        Yes,
        No,
        CancelBeUser
    }
}
