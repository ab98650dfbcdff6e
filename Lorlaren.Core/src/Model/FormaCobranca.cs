namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Modela as formas de cobrança utilizadas pelo sistema.
    /// </summary>
    public sealed class FormaCobranca : ModelBase
    {
        /// <summary>
        /// Ints, enums and flags compare with plain equality, so assigning the current value raises
        /// nothing.
        /// </summary>
        private int _Id;
        /// <summary>
        /// Id da forma de cobrança.
        /// </summary>
        public int Id
        {
            get => _Id;
            set
            {
                if (_Id == value)
                    return;

                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private AtivoInativo _Status;
        /// <summary>
        /// Status da forma de cobrança.
        /// </summary>
        public AtivoInativo Status
        {
            get => _Status;
            set
            {
                if (_Status == value)
                    return;

                _Status = value;
                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        private string _Nome;
        /// <summary>
        /// Nome da forma de cobrança.
        /// </summary>
        public string Nome
        {
            get => _Nome;
            set
            {
                // The comparison is ordinal. A change in case alone counts as a change, and null
                // differs from empty.
                if (string.Equals(_Nome, value, System.StringComparison.Ordinal))
                    return;

                _Nome = value;
                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        private DfeFormaPagamento _FormaFiscal;
        /// <summary>
        /// Forma fiscal da forma de cobrança.
        /// </summary>
        public DfeFormaPagamento FormaFiscal
        {
            get => _FormaFiscal;
            set
            {
                if (_FormaFiscal == value)
                    return;

                _FormaFiscal = value;
                Lorlaren_NotifyPropertyChanged(nameof(FormaFiscal));
            }
        }

        private bool _ExibirNaVenda;
        /// <summary>
        /// Se a forma será exibida na venda.
        /// </summary>
        public bool ExibirNaVenda
        {
            get => _ExibirNaVenda;
            set
            {
                if (_ExibirNaVenda == value)
                    return;

                _ExibirNaVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(ExibirNaVenda));
            }
        }

        /// <summary>
        /// The flags are stored independently. Nothing in this class links IsAVista, LiberaComissao
        /// or the discount permissions.
        /// </summary>
        private bool _LiberaComissao;
        /// <summary>
        /// Se libera comissão
        /// </summary>
        public bool LiberaComissao
        {
            get => _LiberaComissao;
            set
            {
                if (_LiberaComissao == value)
                    return;

                _LiberaComissao = value;
                Lorlaren_NotifyPropertyChanged(nameof(LiberaComissao));
            }
        }

        private bool _IsAVista;
        /// <summary>
        /// Se a forma é a vista
        /// </summary>
        public bool IsAVista
        {
            get => _IsAVista;
            set
            {
                if (_IsAVista == value)
                    return;

                _IsAVista = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsAVista));
            }
        }

        private bool _PermiteDescontoVenda;
        /// <summary>
        /// Se a forma permite descontos na venda
        /// </summary>
        public bool PermiteDescontoVenda
        {
            get => _PermiteDescontoVenda;
            set
            {
                if (_PermiteDescontoVenda == value)
                    return;

                _PermiteDescontoVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteDescontoVenda));
            }
        }

        private bool _PermiteDescontoFinanceiro;
        /// <summary>
        /// Se a forma permite descontos financeiros.
        /// </summary>
        public bool PermiteDescontoFinanceiro
        {
            get => _PermiteDescontoFinanceiro;
            set
            {
                if (_PermiteDescontoFinanceiro == value)
                    return;

                _PermiteDescontoFinanceiro = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteDescontoFinanceiro));
            }
        }

        /// <summary>
        /// Inicializará os dados da classe 'FormaCobranca'.
        /// </summary>
        public FormaCobranca()
        {
            // Values equal to the field defaults (0, false) return early and raise nothing. Nome
            // set to empty always notifies because the field starts null.
            Id = 0;
            // A new form starts active with FormaFiscal Dinheiro, hidden from sales, with no
            // commission and no discounts allowed.
            Status = AtivoInativo.Ativo;
            Nome = string.Empty;
            FormaFiscal = DfeFormaPagamento.Dinheiro;
            ExibirNaVenda = false;
            LiberaComissao = false;
            IsAVista = false;
            PermiteDescontoVenda = false;
            PermiteDescontoFinanceiro = false;
        }
    }
}
