using System;
using Lorlaren.Tools;
using PropertyChanged;

namespace Lorlaren.Core.Model
{
    [AddINotifyPropertyChangedInterface]
    public sealed class ItemSugestaoCompra : ModelBase
    {
        #region Constructors

        public ItemSugestaoCompra()
        {
            Produto = new Produto();
            QuantidadeCompra = decimal.Zero;
            QuantidadeVendida = decimal.Zero;
            PeriodicidadeVenda = 0;
            PrimeiraVenda = null;
            UltimaVenda = null;
            // Default horizon of 30 days for DemandaPrevistaProxy.
            DiasCobertura = 30;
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
        /// Periodicidade da venda.<br/>
        /// 0 = Todas as vendas realizadas, desconsiderando a quantidade de dias total entre as vendas.<br/>
        /// 1 = Apenas os que estão vendendo no presente.<br/>
        /// 2 = Apenas os que deveriam comprar novamente.
        /// </summary>
        public int PeriodicidadeVenda { get; set; }

        /// <summary>
        /// Data da primeira venda.
        /// </summary>
        public DateTimeOffset? PrimeiraVenda { get; set; }

        /// <summary>
        /// Última venda realizada (para saber qual o último dia que será considerado a venda realizada).
        /// </summary>
        public DateTimeOffset? UltimaVenda { get; set; }

        public int DiasCobertura { get; set; }

        /// <summary>
        /// In days, how long ago did we start (first) selling it?
        /// </summary>
        public int DiasHistoricoProxy
        {
            get
            {
                if (!PrimeiraVenda.HasValue)
                {
                    return 0;
                }

                // Rounds up and is at least 1, so a first sale earlier today counts as one day and
                // the daily average never divides by zero. Example: 2.3 days gives 3. A future
                // date also gives 1.
                return Math.Max(1, (int)Math.Ceiling((DateTimeOffset.Now - PrimeiraVenda.Value).TotalDays));
            }
        }

        /// <summary>
        /// A média de venda, em unidades, de cada dia desde que começamos a vendê-lo.
        /// </summary>
        public decimal MediaVendaDiariaProxy
        {
            get
            {
                // With no first sale, the average is zero rather than a division.
                if (DiasHistoricoProxy == 0)
                {
                    return decimal.Zero;
                }

                return Math.Round(QuantidadeVendida / DiasHistoricoProxy, 4);
            }
        }

        /// <summary>
        /// Quanto estimamos que vamos vender nos próximos <see cref="DiasCobertura"/> dias?
        /// </summary>
        public decimal DemandaPrevistaProxy
        {
            get
            {
                // Example: 0.5 units a day over the default 30 days gives 15.
                return Math.Round(MediaVendaDiariaProxy * DiasCobertura, 4);
            }
        }

        /// <summary>
        /// Quantos devemos comprar agora, para garantir a quantidade alvo para os próximos <see cref="DiasCobertura"/> dias.
        /// </summary>
        public decimal SugestaoCompraProxy
        {
            get
            {
                // Clamped at zero, so stock above the forecast never suggests a negative purchase.
                // Example: demand 15 and balance 6 give 9. A balance of 20 gives 0.
                return Math.Max(0M, Math.Round(DemandaPrevistaProxy - Produto.EstoqueSaldo, 4));
            }
        }

        /// <summary>
        /// The amounts of days since we did our last sale, this means that the longer this number is, the colder is the sale.
        /// </summary>
        public int DiasSemVenderProxy
        {
            get
            {
                if (!UltimaVenda.HasValue)
                {
                    return 0;
                }

                // Rounds down, so a sale earlier today gives 0. Future dates are clamped to 0. A
                // missing last sale also gives 0, so those cases look the same.
                return Math.Max(0, (int)Math.Floor((DateTimeOffset.Now - UltimaVenda.Value).TotalDays));
            }
        }

        #endregion Properties
    }
}
