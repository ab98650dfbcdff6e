namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Configurações para a validação de devolução de venda
    /// </summary>
    public sealed class ConfiguracaoDevolucao
    {
        /// <summary>
        /// Plain auto-property outside ModelBase, so setting it notifies no listener.
        /// </summary>
        public int MaximoDias { get; set; }

        public ConfiguracaoDevolucao()
        {
            MaximoDias = 0;
        }
    }
}
