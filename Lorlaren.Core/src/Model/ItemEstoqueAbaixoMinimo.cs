using System;
using Lorlaren.Tools;
using PropertyChanged;

namespace Lorlaren.Core.Model
{
    [AddINotifyPropertyChangedInterface]
    public sealed class ItemEstoqueAbaixoMinimo : ModelBase
    {
        #region Constructors

        public ItemEstoqueAbaixoMinimo()
        {
            // Produto starts as a non-null instance because SugestaoCompraProxy reads its stock
            // fields without a null check.
            Produto = new Produto();
            QuantidadeCompra = decimal.Zero;
            Meses = 1M;
            PeriodicidadeVenda = 0;
            QuantidadeVendida = 0;
        }

        #endregion Constructors

        #region Properties

        public Produto Produto { get; set; }
        
        public decimal QuantidadeCompra { get; set; }
        
        /// <summary>
        /// Quantidade vendida no período definido.
        /// </summary>
        public decimal QuantidadeVendida { get; set; }

        /// <summary>
        /// Quantidade de meses para filtrar as vendas.
        /// </summary>
        public decimal Meses { get; set; }

        /// <summary>
        /// Periodicidade da venda.<br/>
        /// 0 = Todas as vendas realizadas, desconsiderando a quantidade de dias total entre as vendas.<br/>
        /// 1 = Apenas os que estão vendendo no presente.<br/>
        /// 2 = Apenas os que deveriam comprar novamente.
        /// </summary>
        public int PeriodicidadeVenda { get; set; }

        /// <summary>
        /// Média mensal de venda.
        /// </summary>
        public decimal MediaVendaProxy
        {
            get
            {
                // Meses starts at 1 because a Meses of 0 makes the decimal division throw
                // DivideByZeroException. Example: 12 sold over 3 months gives 4.0000.
                return Math.Round(QuantidadeVendida / Meses, 4);
            }
        }

        /// <summary>
        /// Sugestão de quantidade de compra.
        /// </summary>
        public decimal SugestaoCompraProxy
        {
            get
            {
                // The target is the larger of EstoqueMinimo and the monthly average, minus the
                // current balance. Example: minimum 5, average 8 and balance 3 give 5. The result
                // is not floored at zero.
                if (Produto.EstoqueMinimo < (MediaVendaProxy))
                {
                    return Math.Round((MediaVendaProxy) - Produto.EstoqueSaldo, 4);
                }
                else
                {
                    return Math.Round(Produto.EstoqueMinimo - Produto.EstoqueSaldo, 4);
                }
            }
        }

        #endregion Properties
    }
}
