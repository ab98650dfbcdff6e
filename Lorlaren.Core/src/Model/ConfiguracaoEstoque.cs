namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Configurações do estoque
    /// </summary>
    public sealed class ConfiguracaoEstoque
    {
        /// <summary>
        /// Determina se é para bloquear o estoque negativo
        /// </summary>
        public bool BloquearEstoqueNegativo { get; set; }
    }
}
