using Lorlaren.Tools;
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Rateio da movimentação da adquirente por centro de custo.
    /// </summary>
    public sealed class AdquirenteMovimentacaoCentroCusto : ModelBase
    {
        private AdquirenteMovimentacao movimentacao;

        private CentroCusto centroCusto;

        private Decimal porcentagem;

        /// <summary>
        /// Movimentação da adquirente rateada.
        /// </summary>
        public AdquirenteMovimentacao Movimentacao
        {
            get => movimentacao;
            set
            {
                if (Equals(movimentacao, value))
                    return;

                movimentacao = value;

                // Valor reads both Movimentacao and Porcentagem, so each of their setters
                // announces Valor too. A change to Movimentacao.Valor itself is not announced
                // here.
                Lorlaren_NotifyPropertyChanged(nameof(Valor));
                Lorlaren_NotifyPropertyChanged(nameof(Movimentacao));
            }
        }

        /// <summary>
        /// Centro de custo que recebe a parte do valor.
        /// </summary>
        public CentroCusto CentroCusto
        {
            get => centroCusto;
            set
            {
                if (Equals(centroCusto, value))
                    return;

                centroCusto = value;

                Lorlaren_NotifyPropertyChanged(nameof(CentroCusto));
            }
        }

        /// <summary>
        /// Porcentagem aplicado no valor da movimentação.
        /// </summary>
        public Decimal Porcentagem
        {
            get => porcentagem;
            set
            {
                if (decimal.Equals(porcentagem, value))
                    return;

                porcentagem = value;

                Lorlaren_NotifyPropertyChanged(nameof(Valor));
                Lorlaren_NotifyPropertyChanged(nameof(Porcentagem));
            }
        }

        /// <summary>
        /// Porcentagem is divided by 100 here, so 250.00 at 40 gives 250.00 × 0.40 = 100.00.
        /// Reading this while Movimentacao is null, as right after the constructor, gives
        /// zero.
        /// </summary>
        public Decimal Valor => (Movimentacao?.Valor ?? 0M) * (Porcentagem / 100M);

        /// <summary>
        /// Contrutor de um rateio.
        /// </summary>
        public AdquirenteMovimentacaoCentroCusto()
        {
            Movimentacao = null;
            CentroCusto = null;
            Porcentagem = 0;
        }
    } 
}
