/// <summary>
/// Holds two internal string constants recording the Fody and Costura versions, and has no other
/// members.
/// </summary>
internal class RestoFrontApiKeniaFiscalService_ProcessedByFody
{
    internal const string FodyVersion = "6.8.2.0";
    internal const string Costura = "6.0.0";
}
