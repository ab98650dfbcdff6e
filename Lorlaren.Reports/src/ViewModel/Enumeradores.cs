namespace Lorlaren.Reports.ViewModel
{
    public static class Enumeradores
    {
        /// <summary>
        /// Report ids the report screens key by name; each value is the report's access level
        /// (NivelAcessoBll).
        /// </summary>
        public enum AcaoRelatorio_ViewModel
        {
            RelatorioProdutoListaSimples = 9002
        }
    }
}
