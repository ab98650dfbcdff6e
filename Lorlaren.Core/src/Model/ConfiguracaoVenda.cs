namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Configurações das vendas
    /// </summary>
    public sealed class ConfiguracaoVenda : ModelBase
    {
        /// <summary>
        /// Cliente padrão de consumidor final
        /// </summary>
        private Pessoa clienteConsumidor;
        /// <summary>
        /// Forma de cobrança padrão
        /// </summary>
        private FormaCobranca formaCobrancaVenda;
        /// <summary>
        /// Condição de pagamento padrão
        /// </summary>
        private CondicaoPagamento condicaoPagamentoVenda;
        /// <summary>
        /// Tipo padrão de venda
        /// </summary>
        private TipoVenda tipoPadraoVenda;
        /// <summary>
        /// Casas decimais das quantidades na venda
        /// </summary>
        private int casasDecimaisQuantidade;
        /// <summary>
        /// Casas decimais dos valores monetários na venda
        /// </summary>
        private int casasDecimaisMonetario;
        /// <summary>
        /// Determina se é para informar o lote ao realizar a venda
        /// </summary>
        private bool definirLoteNaVenda;
        /// <summary>
        /// Determina se é para exibir dados de exportação dfe no relatório de listagem de venda
        /// </summary>
        private bool exibeDfeNaListagemDeVenda;
        /// <summary>
        /// Determina se é para bloquear o uso do prazo quando o cliente for consumidor.
        /// </summary>
        private bool bloqueiaPrazoConsumidor;
        /// <summary>
        /// indica se é para considerar desconto em acréscimo, ao diminuri o valor da venda
        /// e vice-versa
        /// </summary>
        private bool aplicrarDescontoAoReduzirValor;

        /// <summary>
        /// Cliente padrão de consumidor final
        /// </summary>
        public Pessoa ClienteConsumidor
        {
            get => clienteConsumidor;
            set
            {
                // object.Equals treats two nulls or the same reference as equal and otherwise
                // defers to the type's own Equals. An instance that compares equal is discarded,
                // the stored one stays, and no change is raised.
                if (Equals(clienteConsumidor, value))
                {
                    return;
                }

                clienteConsumidor = value;
                Lorlaren_NotifyPropertyChanged(nameof(ClienteConsumidor));
            }
        }

        /// <summary>
        /// Forma de cobrança padrão
        /// </summary>
        public FormaCobranca FormaCobrancaVenda
        {
            get => formaCobrancaVenda;
            set
            {
                if (Equals(formaCobrancaVenda, value))
                {
                    return;
                }

                formaCobrancaVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(FormaCobrancaVenda));
            }
        }

        /// <summary>
        /// Condição de pagamento padrão
        /// </summary>
        public CondicaoPagamento CondicaoPagamentoVenda
        {
            get => condicaoPagamentoVenda;
            set
            {
                if (Equals(condicaoPagamentoVenda, value))
                {
                    return;
                }

                condicaoPagamentoVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(CondicaoPagamentoVenda));
            }
        }

        /// <summary>
        /// Tipo padrão de venda
        /// </summary>
        public TipoVenda TipoPadraoVenda
        {
            get => tipoPadraoVenda;
            set
            {
                // Enum values are compared directly, so reassigning the current type raises
                // nothing.
                if (tipoPadraoVenda == value)
                {
                    return;
                }

                tipoPadraoVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(TipoPadraoVenda));
            }
        }

        /// <summary>
        /// Casas decimais das quantidades na venda
        /// </summary>
        public int CasasDecimaisQuantidade
        {
            get => casasDecimaisQuantidade;
            set
            {
                // Writing the same count raises nothing, so listeners see each real change only
                // once.
                if (casasDecimaisQuantidade == value)
                {
                    return;
                }

                casasDecimaisQuantidade = value;
                Lorlaren_NotifyPropertyChanged(nameof(CasasDecimaisQuantidade));
            }
        }

        /// <summary>
        /// Casas decimais dos valores monetários na venda
        /// </summary>
        public int CasasDecimaisMonetario
        {
            get => casasDecimaisMonetario;
            set
            {
                if (casasDecimaisMonetario == value)
                {
                    return;
                }

                casasDecimaisMonetario = value;
                Lorlaren_NotifyPropertyChanged(nameof(CasasDecimaisMonetario));
            }
        }

        /// <summary>
        /// Determina se é para informar o lote ao realizar uma venda
        /// </summary>
        public bool IsDefinirLoteNaVenda
        {
            get => definirLoteNaVenda;
            set
            {
                // Booleans notify only when they actually flip, so a repeated write raises
                // nothing.
                if(definirLoteNaVenda == value)
                {
                    return;
                }

                definirLoteNaVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsDefinirLoteNaVenda));
            }
        }

        /// <summary>
        /// Determina se é para exibir dados de exportação dfe no relatório de listagem de venda
        /// </summary>
        public bool IsExibeDfeNaListagemDeVenda
        {
            get => exibeDfeNaListagemDeVenda;
            set
            {
                if(exibeDfeNaListagemDeVenda == value)
                {
                    return;
                }

                exibeDfeNaListagemDeVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsExibeDfeNaListagemDeVenda));
            }
        }

        /// <summary>
        /// Determina se é para bloquear o uso do prazo quando o cliente for consumidor.
        /// </summary>
        public bool IsBloqueiaPrazoConsumidor
        {
            get => bloqueiaPrazoConsumidor;
            set
            {
                if(bloqueiaPrazoConsumidor == value)
                {
                    return;
                }

                bloqueiaPrazoConsumidor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsBloqueiaPrazoConsumidor));
            }
        }

        /// <summary>
        /// Indica se é para considerar desconto em acréscimo, ao diminuri o valor da venda
        /// e vice-versa
        /// </summary>
        public bool IsAplicarDescontoAoReduzirValor
        {
            get => aplicrarDescontoAoReduzirValor;
            set
            {
                if(aplicrarDescontoAoReduzirValor == value)
                {
                    return;
                }

                aplicrarDescontoAoReduzirValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsAplicarDescontoAoReduzirValor));
            }
        }

        private TipoProduto? tipoProdutoPadrao;

        /// <summary>
        /// Determina o tipo de produto padrão.
        /// </summary>
        public TipoProduto? TipoProdutoPadrao 
        {
            get => tipoProdutoPadrao;
            set
            {
                // Equality on a nullable enum treats null against null as equal and skips the
                // notification. Null against any type counts as a change.
                if(tipoProdutoPadrao == value)
                {
                    return;
                }

                tipoProdutoPadrao = value;
                Lorlaren_NotifyPropertyChanged(nameof(TipoProdutoPadrao));
            }
        }

        private Obra obraPadrao;

        public Obra ObraPadrao
        {
            get => obraPadrao;
            set
            {
                // Same rule as the other reference settings: null to null, or an Obra equal under
                // its own Equals, keeps the stored instance and raises nothing.
                if(Equals(obraPadrao, value))
                {
                    return;
                }

                obraPadrao = value;
                Lorlaren_NotifyPropertyChanged(nameof(ObraPadrao));
            }
        }


        /// <summary>
        /// These are the defaults for a fresh configuration. Each goes through its setter, so any
        /// value that differs from the field's default raises a change.
        /// </summary>
        public ConfiguracaoVenda()
        {
            // Empty instances are used rather than null, so these defaults are not null right
            // after construction.
            ClienteConsumidor = new Pessoa();
            FormaCobrancaVenda = new FormaCobranca();
            CondicaoPagamentoVenda = new CondicaoPagamento();
            // Zero equals the field's default, so this assignment raises no notification, and the
            // same holds for the null assignment below.
            CasasDecimaisQuantidade = 0;
            // Unlike the quantity count, 2 differs from the field default of 0, so this assignment
            // does notify.
            CasasDecimaisMonetario = 2;
            // This notifies only if Orcamento is not the enum's zero value.
            TipoPadraoVenda = TipoVenda.Orcamento;
            TipoProdutoPadrao = null;
            ObraPadrao = new Obra();
        }
    }
}
