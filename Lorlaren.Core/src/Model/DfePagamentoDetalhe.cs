/*
 * Holds one payment detail entry of a Dfe as a change-notifying model. Each property setter
 * compares the new value with the stored one and returns early when they are equal; otherwise it
 * stores the value and raises Lorlaren_NotifyPropertyChanged from ModelBase. DfePagamento has no
 * field of its own and is read through the attached Dfe, so the Dfe setter also announces it.
 */
namespace Lorlaren.Core.Model
{
    public sealed class DfePagamentoDetalhe : ModelBase
    {
        private long id;
        private Dfe dfe;
        private DfeIndicadorPagamentoDetalhePagamento tipoPagamento;
        private DfeFormaPagamento formaPagamento;
        private decimal valorPagamento;
        private DfePagamentoDetalheCartao dadosCartao;

        #region Propriedades

        /// <summary>
        /// Retorna o ID do detalhe do pagamento da NF-e
        /// </summary>
        public long Id
        {
            get => id;
            set
            {
                if (id == value) return;
                id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        public Dfe Dfe
        {
            get => dfe;
            set
            {
                if (Equals(dfe, value)) return;
                dfe = value;
                // DfePagamento is derived from Dfe and has no setter, so its change is announced
                // here, before Dfe's own notification.
                Lorlaren_NotifyPropertyChanged(nameof(DfePagamento));
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        public DfeIndicadorPagamentoDetalhePagamento TipoPagamento
        {
            get => tipoPagamento;
            set
            {
                if (tipoPagamento == value) return;
                tipoPagamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(TipoPagamento));
            }
        }

        public DfeFormaPagamento FormaPagamento
        {
            get => formaPagamento;
            set
            {
                if (formaPagamento == value) return;
                formaPagamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(FormaPagamento));
            }
        }

        public decimal ValorPagamento
        {
            get => valorPagamento;
            set
            {
                // decimal.Equals compares numeric value, not scale, so replacing 10m with 10.00m
                // is skipped and the stored value keeps scale 0.
                if (decimal.Equals(valorPagamento, value)) return;
                valorPagamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorPagamento));
            }
        }

        public DfePagamentoDetalheCartao DadosCartao
        {
            get => dadosCartao;
            set
            {
                if (Equals(dadosCartao, value)) return;
                dadosCartao = value;
                Lorlaren_NotifyPropertyChanged(nameof(DadosCartao));
            }
        }

        #endregion

        #region Propriedades auxiliares
        /// <summary>
        /// Null while no Dfe is attached.
        /// </summary>
        public Core.Model.DfePagamento DfePagamento => Dfe?.DadosPagamento;
        #endregion
        #region Construtor
        public DfePagamentoDetalhe()
        {
            // Id and Dfe already hold these values in the fresh fields, so these two assignments
            // stop at the equality guard and raise nothing. DadosCartao starts as a new non-null
            // instance, so a freshly built detail has card data even before any card payment is
            // chosen.
            Id = 0;
            Dfe = null;

            TipoPagamento = DfeIndicadorPagamentoDetalhePagamento.Prazo;
            FormaPagamento = DfeFormaPagamento.Outro;
            ValorPagamento = 0m;

            DadosCartao = new DfePagamentoDetalheCartao();
        }
        #endregion
    }
}
