/*
 * Models one line of a sale as an object whose stored quantities, costs and prices feed read-only
 * computed properties. Those computed properties cover active and cancelled quantity, order
 * (encomenda) and delivery balances, unit cost, promotional and multi-quantity pricing, interest,
 * totals, profit and margin. Each stored setter returns early when the value is unchanged.
 * Otherwise it stores the value and calls Lorlaren_NotifyPropertyChanged for the computed
 * properties that read it, then for itself. Computed properties keep no state and are evaluated
 * again on every read. One constructor fills defaults through the setters; the other copies
 * another item property by property.
 */
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// A new computed property must have its name added to the notification list of every setter
    /// whose field it reads, directly or through another computed property. Without that, listeners
    /// keep a stale value after the input changes. The lists below follow this rule; for example,
    /// CustoUnitario does not read Quantidade, so Quantidade's setter does not announce it.
    /// </summary>
    public sealed class VendaItem : ModelBase
    {
        #region Propriedades
        private Int64 id;
        public Int64 Id
        {
            get => this.id;
            set
            {
                // Plain value comparison on Int64, so assigning the same id again produces no
                // notification.
                if (this.id == value) return;
                this.id = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        private Venda venda;
        public Venda Venda
        {
            get => this.venda;
            set
            {
                // The static object.Equals is true when both are null and otherwise calls the
                // first argument's Equals. If Venda overrides Equals, a different instance that
                // compares equal is ignored and raises no notification.
                if (Equals(this.venda, value)) return;
                this.venda = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Venda));
            }
        }

        private Produto produto;
        public Produto Produto
        {
            get => this.produto;
            set
            {
                // Same static Equals guard as Venda, so replacing the product with an equal
                // instance is a no-op.
                if (Equals(this.produto, value)) return;
                this.produto = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }

        private Deposito deposito;
        public Deposito Deposito
        {
            get => this.deposito;
            set
            {
                // Deposito accepts null, which the default constructor relies on; switching from
                // null to an instance counts as a change.
                if (Equals(this.deposito, value)) return;
                this.deposito = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Deposito));
            }
        }

        private string lote;
        public string Lote
        {
            get => this.lote;
            set
            {
                // Ordinal comparison is case-sensitive and treats null and string.Empty as
                // different, so changing between them or only in letter case stores the value and
                // notifies.
                if (string.Equals(this.lote, value, StringComparison.Ordinal)) return;
                this.lote = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Lote));
            }
        }

        private UnidadeMedida unidadeMedida;
        public UnidadeMedida UnidadeMedida
        {
            get => this.unidadeMedida;
            set
            {
                if (Equals(this.unidadeMedida, value)) return;
                this.unidadeMedida = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(UnidadeMedida));
            }
        }

        private string ambiente;
        public string Ambiente
        {
            get => this.ambiente;
            set
            {
                if (string.Equals(this.ambiente, value, StringComparison.Ordinal)) return;
                this.ambiente = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Ambiente));
            }
        }


        private decimal quantidade;
        public decimal Quantidade
        {
            get => this.quantidade;
            set
            {
                // Quantidade is read by almost every computed value, directly or through
                // QuantidadeAtiva, Total, TotalUnitario and CustoTotal. Its setter therefore
                // announces all of them before announcing Quantidade itself.
                if (decimal.Equals(this.quantidade, value)) return;
                this.quantidade = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeAtiva));
                this.Lorlaren_NotifyPropertyChanged(nameof(Cancelado));
                this.Lorlaren_NotifyPropertyChanged(nameof(EncomendaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEncomendaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoQuantidadeReservada));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEncomendaComprar));
                this.Lorlaren_NotifyPropertyChanged(nameof(EncomendaComprada));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoCompradoPendenteEntrada));
                this.Lorlaren_NotifyPropertyChanged(nameof(EntregaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEntregaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalAtivo));
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoTotal));
                this.Lorlaren_NotifyPropertyChanged(nameof(Lucro));
                this.Lorlaren_NotifyPropertyChanged(nameof(Margem));
                // ValorVendaCadastro reads Quantidade through the multi-quantity price rule, so a
                // quantity change can move the catalogue price, the base price and the price with
                // interest.
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaCadastro));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaBase));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorComJuros));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalPuro));
                this.Lorlaren_NotifyPropertyChanged(nameof(Total));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalUnitario));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalCancelado));
                this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeEmbalagem));
                this.Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }

        private decimal quantidadeCancelada;
        public decimal QuantidadeCancelada
        {
            get => this.quantidadeCancelada;
            set
            {
                if (decimal.Equals(this.quantidadeCancelada, value)) return;
                this.quantidadeCancelada = value;
                // QuantidadeCancelada reaches other values only through QuantidadeAtiva and
                // TotalCancelado. Cost, price, Total and Lucro use the full Quantidade, so they
                // are not announced here.
                this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeAtiva));
                this.Lorlaren_NotifyPropertyChanged(nameof(Cancelado));
                this.Lorlaren_NotifyPropertyChanged(nameof(EncomendaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEncomendaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoQuantidadeReservada));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEncomendaComprar));
                this.Lorlaren_NotifyPropertyChanged(nameof(EncomendaComprada));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoCompradoPendenteEntrada));
                this.Lorlaren_NotifyPropertyChanged(nameof(EntregaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEntregaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalAtivo));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalCancelado));
                this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeCancelada));
            }
        }

        /// <summary>
        /// No clamping is applied. Quantidade 10 with QuantidadeCancelada 2 gives 8, and a
        /// cancelled amount larger than the quantity gives a negative result.
        /// </summary>
        public decimal QuantidadeAtiva => this.Quantidade - this.QuantidadeCancelada;

        /// <summary>
        /// This is true whenever nothing remains active, including a new item whose Quantidade is
        /// still 0. A default-constructed item therefore reads as cancelled until a quantity is
        /// set.
        /// </summary>
        public bool Cancelado => this.QuantidadeAtiva <= 0.0M;

        private bool isRetirada;
        public bool IsRetirada
        {
            get => this.isRetirada;
            set
            {
                // Retirada is not read by any computed property here, so only its own name is
                // announced.
                if (this.isRetirada == value) return;
                this.isRetirada = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(IsRetirada));
            }
        }

        private bool encomenda;
        public bool Encomenda
        {
            get => this.encomenda;
            set
            {
                if (this.encomenda == value) return;
                this.encomenda = value;
                // Toggling Encomenda turns the order balances on or off. Cancelado and the
                // delivery values do not read it, so they are not in this list.
                this.Lorlaren_NotifyPropertyChanged(nameof(EncomendaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEncomendaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoQuantidadeReservada));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEncomendaComprar));
                this.Lorlaren_NotifyPropertyChanged(nameof(EncomendaComprada));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoCompradoPendenteEntrada));
                this.Lorlaren_NotifyPropertyChanged(nameof(Encomenda));
            }
        }

        private bool encomendaIgnorada;
        public bool EncomendaIgnorada
        {
            get => this.encomendaIgnorada;
            set
            {
                // EncomendaIgnorada feeds no computed property in this class.
                if (this.encomendaIgnorada == value) return;
                this.encomendaIgnorada = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(EncomendaIgnorada));
            }
        }

        private decimal quantidadeEncomendaAtendido;
        public decimal QuantidadeEncomendaAtendido
        {
            get => this.quantidadeEncomendaAtendido;
            set
            {
                if (decimal.Equals(this.quantidadeEncomendaAtendido, value)) return;
                this.quantidadeEncomendaAtendido = value;
                // The received quantity affects both the pending order balance and the
                // purchased-but-not-received balance. It also affects the reserved balance, which
                // subtracts the pending order balance.
                this.Lorlaren_NotifyPropertyChanged(nameof(EncomendaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEncomendaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoQuantidadeReservada));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEncomendaComprar));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoCompradoPendenteEntrada));
                this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeEncomendaAtendido));
            }
        }

        private decimal quantidadeEncomendaComprado;
        public decimal QuantidadeEncomendaComprado
        {
            get => this.quantidadeEncomendaComprado;
            set
            {
                if (decimal.Equals(this.quantidadeEncomendaComprado, value)) return;
                this.quantidadeEncomendaComprado = value;
                // EncomendaPendente is not announced because it does not read the purchased
                // quantity. SaldoEncomendaComprar is announced because it does.
                this.Lorlaren_NotifyPropertyChanged(nameof(EncomendaComprada));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEncomendaComprar));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoCompradoPendenteEntrada));
                this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeEncomendaComprado));
            }
        }

        /// <summary>
        /// Pending means an active order whose received quantity is below the active quantity. With
        /// active 8 and received 3, 3 &gt;= 8 is false, so it is pending. With received 8 it is no
        /// longer pending.
        /// </summary>
        public bool EncomendaPendente => this.Encomenda && !(this.Cancelado) && !(this.QuantidadeEncomendaAtendido >= this.QuantidadeAtiva);

        /// <summary>
        /// True once the purchased quantity reaches the active quantity. Purchased 5 against active
        /// 8 gives false, while purchased 8 or more gives true.
        /// </summary>
        public bool EncomendaComprada => this.Encomenda && !(this.Cancelado) && !(this.QuantidadeEncomendaComprado < this.QuantidadeAtiva);

        /// <summary>
        /// This is zero unless the order is pending, and positive otherwise because pending implies
        /// received &lt; active. Example: active 8 minus received 3 gives 5.
        /// </summary>
        public decimal SaldoEncomendaPendente => !this.EncomendaPendente ? 0.0M : this.QuantidadeAtiva - this.QuantidadeEncomendaAtendido;

        /// <summary>
        /// This is gated on EncomendaPendente, not on EncomendaComprada. Active 8 with purchased 5
        /// gives 3. Once received reaches 8 the result is 0 however much was purchased. Purchased
        /// above active while still pending gives a negative value, for example 8 - 9 = -1.
        /// </summary>
        public decimal SaldoEncomendaComprar => !this.EncomendaPendente ? 0.0M : this.QuantidadeAtiva - this.QuantidadeEncomendaComprado;

        /// <summary>
        /// Only Encomenda and Cancelado gate this, not the pending state. Purchased 5 and received
        /// 3 give 2. It becomes negative if more was received than purchased.
        /// </summary>
        public decimal SaldoCompradoPendenteEntrada => !this.Encomenda || this.Cancelado ? 0.0M : this.QuantidadeEncomendaComprado - this.QuantidadeEncomendaAtendido;

        private DateTimeOffset? dataHoraUltimaEntrega;
        public DateTimeOffset? DataHoraUltimaEntrega
        {
            get => this.dataHoraUltimaEntrega;
            set
            {
                DateTimeOffset? nullable1 = this.dataHoraUltimaEntrega;
                DateTimeOffset? nullable2 = value;
                // The early return happens when both values are null, or both have values that
                // compare equal. DateTimeOffset equality compares the instant, so the same moment
                // written with a different offset does not count as a change.
                if ((nullable1.HasValue == nullable2.HasValue ? (nullable1.HasValue ? (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() ? 1 : 0) : 1) : 0) != 0) return;
                this.dataHoraUltimaEntrega = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(DataHoraUltimaEntrega));
            }
        }

        private decimal quantidadeEntregue;
        public decimal QuantidadeEntregue
        {
            get => this.quantidadeEntregue;
            set
            {
                if (decimal.Equals(this.quantidadeEntregue, value)) return;
                this.quantidadeEntregue = value;
                // The delivered quantity feeds only the delivery balances and the reserved
                // balance, which subtracts the order balance from the delivery balance.
                this.Lorlaren_NotifyPropertyChanged(nameof(EntregaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoEntregaPendente));
                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoQuantidadeReservada));
                this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeEntregue));
            }
        }

        private decimal quantidadeDevolvida;
        public decimal QuantidadeDevolvida
        {
            get => this.quantidadeDevolvida;
            set
            {
                if (decimal.Equals(this.quantidadeDevolvida, value)) return;
                this.quantidadeDevolvida = value;
                // The returned quantity is not read by any computed property here; in particular
                // it does not reduce QuantidadeAtiva or the delivery balances.
                this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeDevolvida));
            }
        }

        /// <summary>
        /// Unlike the order flags, this does not check Encomenda, so every non-cancelled line with
        /// undelivered quantity is pending. Active 8 with delivered 1 is pending.
        /// </summary>
        public bool EntregaPendente => !(this.Cancelado) && !(this.QuantidadeEntregue >= this.QuantidadeAtiva);

        /// <summary>
        /// This is zero unless delivery is pending, so it stays positive when nonzero. Active 8
        /// minus delivered 1 gives 7.
        /// </summary>
        public decimal SaldoEntregaPendente => !this.EntregaPendente ? 0.0M : this.QuantidadeAtiva - this.QuantidadeEntregue;

        /// <summary>
        /// The delivery balance minus the order balance. With delivery balance 7 and order balance
        /// 5 the result is 2. When Encomenda is false it equals SaldoEntregaPendente. It goes
        /// negative when the order balance exceeds the delivery balance.
        /// </summary>
        public decimal SaldoQuantidadeReservada => this.SaldoEntregaPendente - this.SaldoEncomendaPendente;

        private decimal custoCadastro;
        public decimal CustoCadastro
        {
            get => this.custoCadastro;
            set
            {
                if (decimal.Equals(this.custoCadastro, value)) return;
                this.custoCadastro = value;
                // All four cost inputs feed CustoUnitario, and through it CustoTotal, Lucro and
                // Margem. Their setters therefore share the same list.
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoUnitario));
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoTotal));
                this.Lorlaren_NotifyPropertyChanged(nameof(Lucro));
                this.Lorlaren_NotifyPropertyChanged(nameof(Margem));
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoCadastro));
            }
        }

        private decimal custoMedio;
        public decimal CustoMedio
        {
            get => this.custoMedio;
            set
            {
                if (decimal.Equals(this.custoMedio, value)) return;
                this.custoMedio = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoUnitario));
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoTotal));
                this.Lorlaren_NotifyPropertyChanged(nameof(Lucro));
                this.Lorlaren_NotifyPropertyChanged(nameof(Margem));
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoMedio));
            }
        }

        private decimal custoEncomenda;
        public decimal CustoEncomenda
        {
            get => this.custoEncomenda;
            set
            {
                if (decimal.Equals(this.custoEncomenda, value)) return;
                this.custoEncomenda = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoUnitario));
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoTotal));
                this.Lorlaren_NotifyPropertyChanged(nameof(Lucro));
                this.Lorlaren_NotifyPropertyChanged(nameof(Margem));
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoEncomenda));
            }
        }

        private decimal custoFrete;
        public decimal CustoFrete
        {
            get => this.custoFrete;
            set
            {
                if (decimal.Equals(this.custoFrete, value)) return;
                this.custoFrete = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoUnitario));
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoTotal));
                this.Lorlaren_NotifyPropertyChanged(nameof(Lucro));
                this.Lorlaren_NotifyPropertyChanged(nameof(Margem));
                this.Lorlaren_NotifyPropertyChanged(nameof(CustoFrete));
            }
        }

        /// <summary>
        /// The first positive source wins. An order cost above 0 gives order cost plus CustoFrete;
        /// otherwise a positive average cost is used; otherwise the catalogue cost. Example: order
        /// cost 5 and freight 1 give 6. CustoFrete is only added in the order-cost branch, so it
        /// has no effect when CustoEncomenda is 0.
        /// </summary>
        public decimal CustoUnitario => !(this.CustoEncomenda > 0.0M) ? (!(this.CustoMedio > 0.0M) ? this.CustoCadastro : this.CustoMedio) : this.CustoEncomenda + this.CustoFrete;

        /// <summary>
        /// This multiplies by the full Quantidade, including any cancelled part. Unit cost 6 with
        /// Quantidade 10 gives 60.
        /// </summary>
        public decimal CustoTotal => this.CustoUnitario * this.Quantidade;

        private decimal multiploEmbalagemCadastro;
        public decimal MultiploEmbalagemCadastro
        {
            get => this.multiploEmbalagemCadastro;
            set
            {
                if (decimal.Equals(this.multiploEmbalagemCadastro, value)) return;
                this.multiploEmbalagemCadastro = value;
                // The package multiple feeds only QuantidadeEmbalagem.
                this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeEmbalagem));
                this.Lorlaren_NotifyPropertyChanged(nameof(MultiploEmbalagemCadastro));
            }
        }

        private bool usarValorMultiploDesconto;
        public bool UsarValorMultiploDesconto
        {
            get => this.usarValorMultiploDesconto;
            set
            {
                if (this.usarValorMultiploDesconto == value) return;
                this.usarValorMultiploDesconto = value;
                // Price inputs announce the three price properties but not Total or the other
                // totals, because those read ValorUnitario instead of these prices.
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaCadastro));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaBase));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorComJuros));
                this.Lorlaren_NotifyPropertyChanged(nameof(UsarValorMultiploDesconto));
            }
        }

        private decimal cadastroValorVendaPadrao;
        public decimal CadastroValorVendaPadrao
        {
            get => this.cadastroValorVendaPadrao;
            set
            {
                if (decimal.Equals(this.cadastroValorVendaPadrao, value)) return;
                this.cadastroValorVendaPadrao = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaCadastro));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaBase));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorComJuros));
                this.Lorlaren_NotifyPropertyChanged(nameof(CadastroValorVendaPadrao));
            }
        }

        private decimal cadastroMultiploDescontoQuantidade;
        public decimal CadastroMultiploDescontoQuantidade
        {
            get => this.cadastroMultiploDescontoQuantidade;
            set
            {
                if (decimal.Equals(this.cadastroMultiploDescontoQuantidade, value)) return;
                this.cadastroMultiploDescontoQuantidade = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaCadastro));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaBase));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorComJuros));
                this.Lorlaren_NotifyPropertyChanged(nameof(CadastroMultiploDescontoQuantidade));
            }
        }

        private decimal cadastroMultiploDescontoValorVenda;
        public decimal CadastroMultiploDescontoValorVenda
        {
            get => this.cadastroMultiploDescontoValorVenda;
            set
            {
                if (decimal.Equals(this.cadastroMultiploDescontoValorVenda, value)) return;
                this.cadastroMultiploDescontoValorVenda = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaCadastro));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaBase));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorComJuros));
                this.Lorlaren_NotifyPropertyChanged(nameof(CadastroMultiploDescontoValorVenda));
            }
        }

        public decimal ValorVendaCadastro
        {
            get
            {
                // A promotion overrides everything. ValorPromocao is returned before the
                // multi-quantity rule is considered.
                if (this.EmPromocao)
                    return this.ValorPromocao;
                // The multi-quantity price applies only when enabled, the multiple is nonzero and
                // it does not exceed Quantidade. With a positive multiple this keeps Quantidade
                // nonzero for the division. The remainder Quantidade % multiple is charged at
                // CadastroValorVendaPadrao and the rest at CadastroMultiploDescontoValorVenda,
                // then averaged. Example: Quantidade 4, multiple 3, standard 10, multiple price 8
                // gives (1*10 + 3*8)/4 = 8.5 before Funcoes.Arredondar with 2. Quantidade 2 with
                // multiple 3 falls back to 10.
                return this.UsarValorMultiploDesconto && !(this.CadastroMultiploDescontoQuantidade == 0.0M) && !(this.CadastroMultiploDescontoQuantidade > this.Quantidade) ? Funcoes.Arredondar((this.Quantidade % this.CadastroMultiploDescontoQuantidade * this.CadastroValorVendaPadrao + (this.Quantidade - this.Quantidade % this.CadastroMultiploDescontoQuantidade) * this.CadastroMultiploDescontoValorVenda) / this.Quantidade, 2) : this.CadastroValorVendaPadrao;
            }
        }

        private bool emPromocao;
        public bool EmPromocao
        {
            get => this.emPromocao;
            set
            {
                if (this.emPromocao == value) return;
                this.emPromocao = value;
                // The promotion switch changes the catalogue price path, so all three price
                // properties are announced.
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaCadastro));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaBase));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorComJuros));
                this.Lorlaren_NotifyPropertyChanged(nameof(EmPromocao));
            }
        }

        private decimal valorPromocao;
        public decimal ValorPromocao
        {
            get => this.valorPromocao;
            set
            {
                if (decimal.Equals(this.valorPromocao, value)) return;
                this.valorPromocao = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaCadastro));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorVendaBase));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorComJuros));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorPromocao));
            }
        }

        /// <summary>
        /// When EmPromocao is true, ValorVendaCadastro already returns ValorPromocao, so both
        /// branches yield the same value in that case.
        /// </summary>
        public decimal ValorVendaBase => !this.EmPromocao ? this.ValorVendaCadastro : this.ValorPromocao;

        private decimal aliquotaJurosCondicao;
        public decimal AliquotaJurosCondicao
        {
            get => this.aliquotaJurosCondicao;
            set
            {
                if (decimal.Equals(this.aliquotaJurosCondicao, value)) return;
                this.aliquotaJurosCondicao = value;
                // The interest rate is read only by ValorComJuros.
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorComJuros));
                this.Lorlaren_NotifyPropertyChanged(nameof(AliquotaJurosCondicao));
            }
        }

        /// <summary>
        /// The rate is a percentage applied to the base price. Base 100 with rate 2.5 gives 100 *
        /// 1.025 = 102.5, passed to Funcoes.Arredondar with 2. A rate of 0 leaves the base price as
        /// is, apart from that call.
        /// </summary>
        public decimal ValorComJuros => Funcoes.Arredondar(this.ValorVendaBase * (1.0M + this.AliquotaJurosCondicao / 100.0M), 2);

        private decimal valorUnitario;
        public decimal ValorUnitario
        {
            get => this.valorUnitario;
            set
            {
                if (decimal.Equals(this.valorUnitario, value)) return;
                this.valorUnitario = value;
                // Every total, plus Lucro and Margem, reads the unit value. Setting the price
                // inputs above leaves these totals unchanged until ValorUnitario itself is
                // assigned.
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalPuro));
                this.Lorlaren_NotifyPropertyChanged(nameof(Total));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalUnitario));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalAtivo));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalCancelado));
                this.Lorlaren_NotifyPropertyChanged(nameof(Lucro));
                this.Lorlaren_NotifyPropertyChanged(nameof(Margem));
                this.Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario));
            }
        }

        private decimal desconto;
        public decimal Desconto
        {
            get => this.desconto;
            set
            {
                if (decimal.Equals(this.desconto, value)) return;
                this.desconto = value;
                // TotalPuro ignores the discount, so it is not announced here.
                this.Lorlaren_NotifyPropertyChanged(nameof(Total));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalUnitario));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalAtivo));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalCancelado));
                this.Lorlaren_NotifyPropertyChanged(nameof(Lucro));
                this.Lorlaren_NotifyPropertyChanged(nameof(Margem));
                this.Lorlaren_NotifyPropertyChanged(nameof(Desconto));
            }
        }

        private decimal frete;
        public decimal Frete
        {
            get => this.frete;
            set
            {
                if (decimal.Equals(this.frete, value)) return;
                this.frete = value;
                // FreteEAcrescimo is listed here and in Acrescimo's setter because it sums the two
                // fields; Total adds them separately.
                this.Lorlaren_NotifyPropertyChanged(nameof(FreteEAcrescimo));
                this.Lorlaren_NotifyPropertyChanged(nameof(Total));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalUnitario));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalAtivo));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalCancelado));
                this.Lorlaren_NotifyPropertyChanged(nameof(Lucro));
                this.Lorlaren_NotifyPropertyChanged(nameof(Margem));
                this.Lorlaren_NotifyPropertyChanged(nameof(Frete));
            }
        }

        private decimal acrescimo;
        public decimal Acrescimo
        {
            get => this.acrescimo;
            set
            {
                if (decimal.Equals(this.acrescimo, value)) return;
                this.acrescimo = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FreteEAcrescimo));
                this.Lorlaren_NotifyPropertyChanged(nameof(Total));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalUnitario));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalAtivo));
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalCancelado));
                this.Lorlaren_NotifyPropertyChanged(nameof(Lucro));
                this.Lorlaren_NotifyPropertyChanged(nameof(Margem));
                this.Lorlaren_NotifyPropertyChanged(nameof(Acrescimo));
            }
        }

        private decimal produtoComissao;
        public decimal ProdutoComissao
        {
            get => this.produtoComissao;
            set
            {
                // The commission is stored only; no computed property here reads it.
                if (decimal.Equals(this.produtoComissao, value)) return;
                this.produtoComissao = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(ProdutoComissao));
            }
        }

        private string observacaoCompra;
        public string ObservacaoCompra
        {
            get => this.observacaoCompra;
            set
            {
                if (string.Equals(this.observacaoCompra, value, StringComparison.Ordinal)) return;
                this.observacaoCompra = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(ObservacaoCompra));
            }
        }

        private string observacaoEntrega;
        public string ObservacaoEntrega
        {
            get => this.observacaoEntrega;
            set
            {
                if (string.Equals(this.observacaoEntrega, value, StringComparison.Ordinal)) return;
                this.observacaoEntrega = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(ObservacaoEntrega));
            }
        }

        private bool isTinta;
        public bool IsTinta
        {
            get => this.isTinta;
            set
            {
                // IsTinta and BaseTinta are independent fields; nothing here requires BaseTinta to
                // be set when IsTinta is true.
                if (this.isTinta == value) return;
                this.isTinta = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(IsTinta));
            }
        }

        private Produto baseTinta;
        public Produto BaseTinta
        {
            get => this.baseTinta;
            set
            {
                if (Equals(this.baseTinta, value)) return;
                this.baseTinta = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(BaseTinta));
            }
        }

        /// <summary>
        /// A combined figure for display or reporting; Total reads Frete and Acrescimo directly
        /// rather than this property.
        /// </summary>
        public decimal FreteEAcrescimo => this.Frete + this.Acrescimo;

        /// <summary>
        /// Unit value times the full quantity, with no freight, surcharge or discount.
        /// ValorUnitario 10 times Quantidade 3 gives 30.
        /// </summary>
        public decimal TotalPuro => Funcoes.Arredondar(this.ValorUnitario * this.Quantidade, 2);

        /// <summary>
        /// Freight and surcharge are added and the discount subtracted once for the whole line, not
        /// per unit. 10*3 + 2 + 1 - 3 gives 30.
        /// </summary>
        public decimal Total => Funcoes.Arredondar(this.ValorUnitario * this.Quantidade + this.Frete + this.Acrescimo - this.Desconto, 2);

        /// <summary>
        /// The zero-quantity guard returns 0 instead of dividing by zero. Otherwise Total is
        /// divided by the full Quantidade and passed through Funcoes.Arredondar, with the result
        /// passed through it again. Total 30 over Quantidade 3 gives 10.
        /// </summary>
        public decimal TotalUnitario => Funcoes.Arredondar(this.Quantidade == 0.0M ? 0.0M : Funcoes.Arredondar(this.Total / this.Quantidade, 2), 2);

        /// <summary>
        /// Built from the per-unit total rather than from Total. With QuantidadeCancelada 1 out of
        /// 3 and TotalUnitario 10, active quantity 2 gives 20.
        /// </summary>
        public decimal TotalAtivo => Funcoes.Arredondar(this.QuantidadeAtiva * this.TotalUnitario, 2);

        /// <summary>
        /// The cancelled share uses the same per-unit total. With 1 cancelled and TotalUnitario 10
        /// this gives 10, so in that example TotalAtivo plus TotalCancelado equals Total.
        /// </summary>
        public decimal TotalCancelado => Funcoes.Arredondar(this.QuantidadeCancelada * this.TotalUnitario, 2);

        /// <summary>
        /// Not passed through Funcoes.Arredondar. Total 30 minus CustoTotal 24 gives 6.
        /// </summary>
        public decimal Lucro => this.Total - this.CustoTotal;

        /// <summary>
        /// Profit as a percentage of cost, not of sale value. Lucro 6 over cost 24 gives 25. Zero
        /// cost yields 0 instead of dividing by zero.
        /// </summary>
        public decimal Margem => !(this.CustoTotal == 0.0M) ? this.Lucro / this.CustoTotal * 100.0M : 0.0M;

        /// <summary>
        /// The number of packages. Quantidade 12 with multiple 6 gives 2, and 7 with multiple 2
        /// gives 3.5. A zero or negative multiple yields 0.
        /// </summary>
        public decimal QuantidadeEmbalagem => !(this.MultiploEmbalagemCadastro > 0.0M) ? 0.0M : this.Quantidade / this.MultiploEmbalagemCadastro;
        #endregion
        /// <summary>
        /// Each assignment goes through its setter. Values equal to the field defaults (0, false,
        /// null) return early without notifying. Other values, such as new instances, string.Empty,
        /// true and 1, are stored and announce their dependents. EncomendaIgnorada is not assigned
        /// here and stays false.
        /// </summary>
        public VendaItem()
        {
            this.Id = 0;
            this.Venda = new Venda();
            this.Produto = new Produto();
            this.Deposito = null;
            this.Lote = string.Empty;
            this.UnidadeMedida = new UnidadeMedida();
            this.Ambiente = string.Empty;
            this.Quantidade = 0.0M;
            this.QuantidadeCancelada = 0.0M;
            this.IsRetirada = false;
            this.Encomenda = false;
            this.QuantidadeEncomendaAtendido = 0.0M;
            this.QuantidadeEncomendaComprado = 0.0M;
            // An empty DateTimeOffset? is null, the same as the field default, so this assignment
            // stores nothing.
            this.DataHoraUltimaEntrega = new DateTimeOffset?();
            this.QuantidadeEntregue = 0.0M;
            this.QuantidadeDevolvida = 0.0M;
            this.CustoCadastro = 0.0M;
            this.CustoMedio = 0.0M;
            this.CustoEncomenda = 0.0M;
            this.CustoFrete = 0.0M;
            // Enabling the multi-quantity rule has no effect yet.
            // CadastroMultiploDescontoQuantidade is 0 below, so ValorVendaCadastro falls back to
            // the standard price.
            this.UsarValorMultiploDesconto = true;
            this.CadastroValorVendaPadrao = 0.0M;
            this.CadastroMultiploDescontoQuantidade = 0.0M;
            this.CadastroMultiploDescontoValorVenda = 0.0M;
            // A multiple of 1 makes QuantidadeEmbalagem equal Quantidade until a catalogue value
            // is loaded.
            this.MultiploEmbalagemCadastro = 1.0M;
            this.EmPromocao = false;
            this.ValorPromocao = 0.0M;
            this.AliquotaJurosCondicao = 0.0M;
            this.ValorUnitario = 0.0M;
            this.Desconto = 0.0M;
            this.Frete = 0.0M;
            this.Acrescimo = 0.0M;
            this.ProdutoComissao = 0.0M;
            this.ObservacaoCompra = string.Empty;
            this.ObservacaoEntrega = string.Empty;
            this.IsTinta = false;
            this.BaseTinta = null;
        }

        /// <summary>
        /// Item is dereferenced without a check, so passing null throws NullReferenceException.
        /// Produto, Deposito and BaseTinta accept null, so they are reference types, and this copy
        /// ends up pointing at the same objects as item. Every value goes through its setter, and
        /// the final state does not depend on the assignment order because derived values are
        /// computed on read.
        /// </summary>
        public VendaItem(VendaItem item)
        {
            this.Id = item.Id;
            this.Venda = item.Venda;
            this.Produto = item.Produto;
            this.Deposito = item.Deposito;
            this.Lote = item.Lote;
            this.UnidadeMedida = item.UnidadeMedida;
            this.Ambiente = item.Ambiente;
            this.Quantidade = item.Quantidade;
            this.QuantidadeCancelada = item.QuantidadeCancelada;
            this.IsRetirada = item.IsRetirada;
            this.Encomenda = item.Encomenda;
            // Unlike the default constructor, this copies EncomendaIgnorada, so a copied item
            // keeps that flag.
            this.EncomendaIgnorada = item.EncomendaIgnorada;
            this.QuantidadeEncomendaAtendido = item.QuantidadeEncomendaAtendido;
            this.QuantidadeEncomendaComprado = item.QuantidadeEncomendaComprado;
            this.DataHoraUltimaEntrega = item.DataHoraUltimaEntrega;
            this.QuantidadeEntregue = item.QuantidadeEntregue;
            this.QuantidadeDevolvida = item.QuantidadeDevolvida;
            this.CustoCadastro = item.CustoCadastro;
            this.CustoMedio = item.CustoMedio;
            this.UsarValorMultiploDesconto = item.UsarValorMultiploDesconto;
            this.CadastroValorVendaPadrao = item.CadastroValorVendaPadrao;
            this.CadastroMultiploDescontoQuantidade = item.CadastroMultiploDescontoQuantidade;
            this.CadastroMultiploDescontoValorVenda = item.CadastroMultiploDescontoValorVenda;
            this.MultiploEmbalagemCadastro = item.MultiploEmbalagemCadastro;
            // The order cost and freight cost are assigned after the pricing inputs. CustoUnitario
            // is computed on read, so the copy still reports the same unit cost as item.
            this.CustoEncomenda = item.CustoEncomenda;
            this.CustoFrete = item.CustoFrete;
            this.EmPromocao = item.EmPromocao;
            this.ValorPromocao = item.ValorPromocao;
            this.AliquotaJurosCondicao = item.AliquotaJurosCondicao;
            this.ValorUnitario = item.ValorUnitario;
            this.Desconto = item.Desconto;
            this.Frete = item.Frete;
            this.Acrescimo = item.Acrescimo;
            this.ProdutoComissao = item.ProdutoComissao;
            this.ObservacaoCompra = item.ObservacaoCompra;
            this.ObservacaoEntrega = item.ObservacaoEntrega;
            this.IsTinta = item.IsTinta;
            this.BaseTinta = item.BaseTinta;
        }
    }
}
