using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Holds accounts, charge forms and limits for finance postings, and every setter stores and
    /// notifies only on a real change. There is no constructor, so every account and charge form
    /// starts null, DiasComissao zero and GeraBaixasSeparadas false.
    /// </summary>
    public sealed class ConfiguracaoFinanceiro : ModelBase
    {
        /// <summary>
        /// Plano de contas das operações de venda.
        /// </summary>
        private PlanoConta planoContasVenda;

        /// <summary>
        /// Plano de contas das operações de compra.
        /// </summary>
        private PlanoConta planoContasCompra;

        /// <summary>
        /// Plano de contas das comissões.
        /// </summary>
        private PlanoConta planoContasComissao;

        /// <summary>
        /// Plano de contas do frete.
        /// </summary>
        private PlanoConta planoContasFrete;

        /// <summary>
        /// Plano de contas dos boletos descontados.
        /// </summary>
        private PlanoConta planoContasBoletoDescontado;

        /// <summary>
        /// Forma de cobrança das operações de compra
        /// </summary>
        private FormaCobranca formaCobrancaCompra;

        /// <summary>
        /// Forma de cobrança das operações de compra de produtos frios
        /// </summary>
        private FormaCobranca formaCobrancaCompraFrio;

        /// <summary>
        /// Forma de cobrança das operações de compra de comissões
        /// </summary>
        private FormaCobranca formaCobrancaComissao;

        /// <summary>
        /// Dias usado para calcular
        /// o vencimento da comissão
        /// </summary>
        private int diasComissao;

        /// <summary>
        /// Stored as given; the setter places no bounds on it.
        /// </summary>
        private decimal porcentagemMaximaDesconto;

        /// <summary>
        /// Plano de contas que será utilizado nos lançamentos de desdesconto
        /// </summary>
        private PlanoConta planoContasDesdescontoBoleto;

        /// <summary>
        /// Forma de cobrança padrão para o lançamento de desdesconto
        /// </summary>
        private FormaCobranca formaCobrancaDesdescontoBoleto;

        /// <summary>
        /// Informa se é para gerar as baixas separadas
        /// no boleto
        /// </summary>
        private bool geraBaixasSeparadas;

        /// <summary>
        /// Plano de contas das operações de venda.
        /// </summary>
        public PlanoConta PlanoContasVenda
        {
            get => planoContasVenda;
            set
            {
                // object.Equals treats the same reference or two nulls as no change; otherwise
                // PlanoConta's own Equals decides, and an equal instance is dropped in favour of
                // the stored one.
                if (Equals(planoContasVenda, value))
                {
                    return;
                }

                planoContasVenda = value;
                Lorlaren_NotifyPropertyChanged(nameof(PlanoContasVenda));
            }
        }

        /// <summary>
        /// Plano de contas das operações de compra.
        /// </summary>
        public PlanoConta PlanoContasCompra
        {
            get => planoContasCompra;
            set
            {
                if (Equals(planoContasCompra, value))
                {
                    return;
                }

                planoContasCompra = value;
                Lorlaren_NotifyPropertyChanged(nameof(PlanoContasCompra));
            }
        }

        /// <summary>
        /// Plano de contas das comissões.
        /// </summary>
        public PlanoConta PlanoContasComissao
        {
            get => planoContasComissao;
            set
            {
                if (Equals(planoContasComissao, value))
                {
                    return;
                }

                planoContasComissao = value;
                Lorlaren_NotifyPropertyChanged(nameof(PlanoContasComissao));
            }
        }

        /// <summary>
        /// Plano de contas do frete.
        /// </summary>
        public PlanoConta PlanoContasFrete
        {
            get => planoContasFrete;
            set
            {
                if (Equals(planoContasFrete, value))
                {
                    return;
                }

                planoContasFrete = value;
                Lorlaren_NotifyPropertyChanged(nameof(PlanoContasFrete));
            }
        }

        /// <summary>
        /// Plano de contas dos boletos descontados.
        /// </summary>
        public PlanoConta PlanoContasBoletoDescontado
        {
            get => planoContasBoletoDescontado;
            set
            {
                if (Equals(planoContasBoletoDescontado, value))
                {
                    return;
                }

                planoContasBoletoDescontado = value;
                Lorlaren_NotifyPropertyChanged(nameof(PlanoContasBoletoDescontado));
            }
        }

        /// <summary>
        /// Forma de cobrança das operações de compra
        /// </summary>
        public FormaCobranca FormaCobrancaCompra
        {
            get => formaCobrancaCompra;
            set
            {
                // Same equality rule as the account properties, applied through FormaCobranca's
                // Equals.
                if (Equals(formaCobrancaCompra, value))
                {
                    return;
                }

                formaCobrancaCompra = value;
                Lorlaren_NotifyPropertyChanged(nameof(FormaCobrancaCompra));
            }
        }

        /// <summary>
        /// Forma de cobrança das operações de compra de produtos frios
        /// </summary>
        public FormaCobranca FormaCobrancaCompraFrio
        {
            get => formaCobrancaCompraFrio;
            set
            {
                if (Equals(formaCobrancaCompraFrio, value))
                {
                    return;
                }

                formaCobrancaCompraFrio = value;
                Lorlaren_NotifyPropertyChanged(nameof(FormaCobrancaCompraFrio));
            }
        }

        /// <summary>
        /// Forma de cobrança das operações de compra de comissões
        /// </summary>
        public FormaCobranca FormaCobrancaComissao
        {
            get => formaCobrancaComissao;
            set
            {
                if (Equals(formaCobrancaComissao, value))
                {
                    return;
                }

                formaCobrancaComissao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FormaCobrancaComissao));
            }
        }

        /// <summary>
        /// Dias usado para calcular
        /// o vencimento da comissão
        /// </summary>
        public int DiasComissao
        {
            get => diasComissao;
            set
            {
                // Any int is accepted, including zero and negatives, and an unchanged count raises
                // nothing.
                if (diasComissao == value)
                {
                    return;
                }

                diasComissao = value;
                Lorlaren_NotifyPropertyChanged(nameof(DiasComissao));
            }
        }
        public decimal PorcentagemMaximaDesconto
        {
            get => porcentagemMaximaDesconto;
            set
            {
                // decimal.Equals compares numerically and ignores scale. Setting 10.00 over a
                // stored 10.0 counts as no change, so the old scale is kept and nothing is raised.
                if(decimal.Equals(porcentagemMaximaDesconto, value))
                {
                    return;
                }

                porcentagemMaximaDesconto = value;
                // Unlike the other properties here, the notified name comes from nameof, so it
                // follows the property if renamed.
                Lorlaren_NotifyPropertyChanged(nameof(PorcentagemMaximaDesconto));
            }
        }

        /// <summary>
        /// Plano de contas que será utilizado nos lançamentos de desdesconto
        /// </summary>
        public PlanoConta PlanoContasDesdescontoBoleto
        {
            get => planoContasDesdescontoBoleto;
            set
            {
                if(Equals(planoContasDesdescontoBoleto, value))
                {
                    return;
                }

                planoContasDesdescontoBoleto = value;
                Lorlaren_NotifyPropertyChanged(nameof(PlanoContasDesdescontoBoleto));
            }
        }

        /// <summary>
        /// Forma de cobrança padrão para o lançamento de desdesconto
        /// </summary>
        public FormaCobranca FormaCobrancaDesdescontoBoleto
        {
            get => formaCobrancaDesdescontoBoleto;
            set
            {
                if(Equals(formaCobrancaDesdescontoBoleto, value))
                {
                    return;
                }

                formaCobrancaDesdescontoBoleto = value;
                Lorlaren_NotifyPropertyChanged(nameof(FormaCobrancaDesdescontoBoleto));
            }
        }

        /// <summary>
        /// Informa se é para gerar as baixas separadas
        /// no boleto
        /// </summary>
        public bool GeraBaixasSeparadas
        {
            get => geraBaixasSeparadas;
            set
            {
                // This flips only on a real change, so repeating the current value raises nothing.
                if(geraBaixasSeparadas == value)
                {
                    return;
                }

                geraBaixasSeparadas = value;
                Lorlaren_NotifyPropertyChanged(nameof(GeraBaixasSeparadas));
            }
        }
    }
}
