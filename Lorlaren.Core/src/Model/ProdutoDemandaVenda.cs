using System;

namespace Lorlaren.Core.Model {
    /// <summary>
    /// Plain data holder without change notification, unlike the ModelBase models. Under the
    /// inclusive day count, a product sold on a single day has PeriodicidadeVenda 1, and sales on
    /// days 1 and 10 give 10.
    /// </summary>
    [Serializable]
    /// <summary>
    /// Resumo de vendas normais utilizado para calcular a periodicidade de venda de cada produto.
    /// </summary>
    public sealed class ProdutoDemandaVenda {
        /// <summary>
        /// Identificador do produto.
        /// </summary>
        public long IdProduto { get; set; }

        /// <summary>
        /// Quantidade total vendida no calendário aproveitável.
        /// </summary>
        public decimal QuantidadeVendida { get; set; }

        /// <summary>
        /// Quantidade de dias inclusive entre a primeira e a última venda do produto.
        /// </summary>
        public int PeriodicidadeVenda { get; set; }

        /// <summary>
        /// Data e hora da primeira venda considerada.
        /// </summary>
        public DateTimeOffset PrimeiraVenda { get; set; }

        /// <summary>
        /// Data e hora da última venda considerada.
        /// </summary>
        public DateTimeOffset UltimaVenda { get; set; }

        /// <summary>
        /// Cria uma instância vazia de ProdutoDemandaVenda.
        /// </summary>
        public ProdutoDemandaVenda() { }
    }
}
