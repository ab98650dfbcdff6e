namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Classe que armazena as configurações do sistema
    /// </summary>
    public sealed class Configuracao : ModelBase
    {
        /// <summary>
        /// Versão do banco de dados
        /// </summary>
        private int versaoSistema;
        /// <summary>
        /// Configurações do financeiro
        /// </summary>
        private ConfiguracaoFinanceiro configuracaoFinanceiro;
        /// <summary>
        /// Configurações da venda
        /// </summary>
        private ConfiguracaoVenda configuracaoVenda;
        /// <summary>
        /// Configurações da devolução
        /// </summary>
        private ConfiguracaoDevolucao configuracaoDevolucao;
        /// <summary>
        /// Configurações do Dfe
        /// </summary>
        private ConfiguracaoDfe configuracaoDfe;
        /// <summary>
        /// Configurações da entrada
        /// </summary>
        private ConfiguracaoEntrada configuracaoEntrada;
        /// <summary>
        /// Configurações do estoque
        /// </summary>
        private ConfiguracaoEstoque configuracaoEstoque;
        /// <summary>
        /// Configurações do desenvolvedor
        /// </summary>
        private ConfiguracaoDesenvolvedor configuracaoDesenvolvedor;
        /// <summary>
        /// Grupo do produto máquina de tintas
        /// </summary>
        private GrupoProduto grupoProdutoMaquinaTintas;

        /// <summary>
        /// Determina se é para liberar a nota de devolução automaticamente
        /// se o usuário possuir permissão para isso.
        /// </summary>
        private bool liberacaoAutomatica;
        /// <summary>
        /// Determina se os cadastros são separados por empresa
        /// </summary>
        private bool padraoSeparadoEmpresa;


        /// <summary>
        /// Instância atual das configurações
        /// </summary>
        private static Configuracao _Current;

        /// <summary>
        /// Configurações do sistema
        /// </summary>
        public static Configuracao Current => _Current ?? (_Current = NovaInstancia());

        /// <summary>
        /// The constructor is public, so callers may also build separate instances. Only the shared
        /// Current is created on first read, and NovaInstancia always returns a new object without
        /// replacing it.
        /// </summary>
        public Configuracao()
        {
            // Nested settings are created before any value is loaded, so chained reads such as
            // ConfiguracaoVenda.ClienteConsumidor do not hit null on a fresh instance.
            ConfiguracaoVenda = new ConfiguracaoVenda();
            GrupoProdutoMaquinaTintas = new GrupoProduto();
            // Only these six entries are filled. The discounted-boleto and desdesconto accounts
            // and forms, and FormaCobrancaComissao, stay null until assigned.
            ConfiguracaoFinanceiro = new ConfiguracaoFinanceiro()
            {
                PlanoContasVenda = new PlanoConta(),
                PlanoContasCompra = new PlanoConta(),
                PlanoContasComissao = new PlanoConta(),
                PlanoContasFrete = new PlanoConta(),
                FormaCobrancaCompra = new FormaCobranca(),
                FormaCobrancaCompraFrio = new FormaCobranca()
            };

            ConfiguracaoDesenvolvedor = new ConfiguracaoDesenvolvedor();
            // The four natures of operation get empty instances here, since ConfiguracaoDfe itself
            // leaves them null.
            ConfiguracaoDfe = new ConfiguracaoDfe()
            {
                NaturezaOperacaoVenda = new NaturezaOperacao(),
                NaturezaOperacaoCompra = new NaturezaOperacao(),
                NaturezaOperacaoTransferencia = new NaturezaOperacao(),
                NaturezaOperacaoDevolucao = new NaturezaOperacao()
            };
            ConfiguracaoEntrada = new ConfiguracaoEntrada();
            // ConfiguracaoEstoque and ConfiguracaoDevolucao are not ModelBase types, so edits to
            // their values raise no notification, either on them or on this object.
            ConfiguracaoEstoque = new ConfiguracaoEstoque();
            ConfiguracaoDevolucao = new ConfiguracaoDevolucao();
        }

        /// <summary>
        /// Obtém uma nova instância das configurações
        /// </summary>
        /// <returns></returns>
        public static Configuracao NovaInstancia() => new Configuracao();

        /// <summary>
        /// Versão do banco de dados 
        /// </summary>
        public int VersaoSistema
        {
            get => versaoSistema;
            set
            {
                // This is separate from VersaoApp, which is a constant fixed in the code and never
                // notifies.
                if (versaoSistema == value)
                {
                    return;
                }

                versaoSistema = value;
                Lorlaren_NotifyPropertyChanged(nameof(VersaoSistema));
            }
        }

        /// <summary>
        /// Versão da aplicação
        /// </summary>
        public int VersaoApp => 185;

        /// <summary>
        /// Branch atual compilada
        /// </summary>
        public string CurrentBranch => "filial";

        /// <summary>
        /// Configurações do financeiro
        /// </summary>
        public ConfiguracaoFinanceiro ConfiguracaoFinanceiro
        {
            get => configuracaoFinanceiro;
            set
            {
                // Replacing a whole section notifies only that section's name. Edits made inside a
                // section notify on the section object, not on Configuracao, since nothing here
                // subscribes to them.
                if (Equals(configuracaoFinanceiro, value))
                {
                    return;
                }

                configuracaoFinanceiro = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConfiguracaoFinanceiro));
            }
        }

        /// <summary>
        /// Configurações de venda
        /// </summary>
        public ConfiguracaoVenda ConfiguracaoVenda
        {
            get => configuracaoVenda;
            set
            {
                // object.Equals treats the same instance or two nulls as no change; otherwise
                // ConfiguracaoVenda's Equals decides.
                if (Equals(configuracaoVenda, value))
                {
                    return;
                }

                configuracaoVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConfiguracaoVenda));
            }
        }

        /// <summary>
        /// Configurações da devolução
        /// </summary>
        public ConfiguracaoDevolucao ConfiguracaoDevolucao
        {
            get => configuracaoDevolucao;
            set
            {
                if (Equals(configuracaoDevolucao, value))
                {
                    return;
                }

                configuracaoDevolucao = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConfiguracaoDevolucao));
            }
        }

        /// <summary>
        /// Configurações do Dfe
        /// </summary>
        public ConfiguracaoDfe ConfiguracaoDfe
        {
            get => configuracaoDfe;
            set
            {
                if (Equals(configuracaoDfe, value))
                {
                    return;
                }

                configuracaoDfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConfiguracaoDfe));
            }
        }

        /// <summary>
        /// Configurações da entrada
        /// </summary>
        public ConfiguracaoEntrada ConfiguracaoEntrada
        {
            get => configuracaoEntrada;
            set
            {
                if (Equals(configuracaoEntrada, value))
                {
                    return;
                }

                configuracaoEntrada = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConfiguracaoEntrada));
            }
        }

        /// <summary>
        /// Configurações do estoque
        /// </summary>
        public ConfiguracaoEstoque ConfiguracaoEstoque
        {
            get => configuracaoEstoque;
            set
            {
                if (Equals(configuracaoEstoque, value))
                {
                    return;
                }

                configuracaoEstoque = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConfiguracaoEstoque));
            }
        }

        /// <summary>
        /// Configurações do desenvolvedor
        /// </summary>
        public ConfiguracaoDesenvolvedor ConfiguracaoDesenvolvedor
        {
            get => configuracaoDesenvolvedor;
            set
            {
                if (Equals(configuracaoDesenvolvedor, value))
                {
                    return;
                }

                configuracaoDesenvolvedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConfiguracaoDesenvolvedor));
            }
        }

        /// <summary>
        /// Grupo do produto máquina de tintas
        /// </summary>
        public GrupoProduto GrupoProdutoMaquinaTintas
        {
            get => grupoProdutoMaquinaTintas;
            set
            {
                if(Equals(grupoProdutoMaquinaTintas, value))
                {
                    return;
                }

                grupoProdutoMaquinaTintas = value;
                Lorlaren_NotifyPropertyChanged(nameof(GrupoProdutoMaquinaTintas));
            }
        }

        /// <summary>
        /// Determina se é para liberar a nota de devolução automaticamente
        /// se o usuário possuir permissão para isso.
        /// </summary>
        public bool AutoLiberarSeTiverPermissao
        {
            // The public name differs from the field, and the notification uses the public name.
            get => liberacaoAutomatica;
            set
            {
                if(liberacaoAutomatica == value)
                {
                    return;
                }

                liberacaoAutomatica = value;
                Lorlaren_NotifyPropertyChanged(nameof(AutoLiberarSeTiverPermissao));
            }
        }

        /// <summary>
        /// Determina se os cadastros são separados por empresa
        /// </summary>
        public bool PadraoCadastroSeparadoEmpresa
        {
            get => padraoSeparadoEmpresa;
            set
            {
                // Compared by value; the field starts false because the constructor never sets it.
                if(padraoSeparadoEmpresa == value)
                {
                    return;
                }

                padraoSeparadoEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(PadraoCadastroSeparadoEmpresa));
            }
        }
    }
}
