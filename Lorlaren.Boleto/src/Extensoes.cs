namespace Lorlaren.Boleto
{
    /// <summary>
    /// The text formatting BoletoApiBll writes as format.FormatWith(args).
    /// </summary>
    internal static class Extensoes
    {
        internal static string FormatWith(this string formato, params object[] valores) => string.Format(formato, valores);
    }
}
