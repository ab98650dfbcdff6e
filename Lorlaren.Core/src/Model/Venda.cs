/*
 * Venda holds a sale or quote with change notification. Each setter compares the new value with
 * the stored one and returns early if they are equal. Otherwise it stores the value and calls
 * Lorlaren_NotifyPropertyChanged, inherited from ModelBase, for the property itself and for any
 * read-only properties derived from it. The read-only totals, the margin, the filtered commission
 * lists and the status flags are recomputed from Itens, Comissionados, Status and Tipo on every
 * read. Total and TotalFaturas keep a stored value but fall back to summing their list whenever
 * that value is zero or negative.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using Lorlaren.Tools;

#endregion

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Sealed model whose computed totals read Itens and Faturas directly, so both lists must be
    /// non-null before those properties are read; the default constructor provides empty lists for
    /// this.
    /// </summary>
    public sealed class Venda : ModelBase
    {
        #region Propriedades

        #region Id
        private Int64 _Id;
        public Int64 Id
        {
            get { return _Id; }
            set
            {
                // Returning early on an equal value means assigning the same Id again raises no
                // PropertyChanged, so bound views are not refreshed without need.
                if (_Id == value)
                    return;

                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }
        #endregion

        #region IdEmpresa
        private Int32 _IdEmpresa;
        public Int32 IdEmpresa
        {
            get { return _IdEmpresa; }
            set
            {
                if (_IdEmpresa == value)
                    return;

                _IdEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }
        #endregion

        #region Tipo
        private TipoVenda _Tipo;
        public TipoVenda Tipo
        {
            get { return _Tipo; }
            set
            {
                if (_Tipo == value)
                    return;

                _Tipo = value;
                // IsVenda and IsOrcamento have no backing field and only read Tipo, so they must
                // be announced here or bound views would keep their old values.
                Lorlaren_NotifyPropertyChanged(nameof(IsVenda));
                Lorlaren_NotifyPropertyChanged(nameof(IsOrcamento));
                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }
        #endregion

        #region Status
        private StatusVenda _Status;
        public StatusVenda Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value)
                    return;

                _Status = value;
                // All three flags are derived from Status alone, so each one is re-announced
                // whenever Status changes; IsNotPendente is always the negation of IsPendente.
                Lorlaren_NotifyPropertyChanged(nameof(IsPendente));
                Lorlaren_NotifyPropertyChanged(nameof(IsNotPendente));
                Lorlaren_NotifyPropertyChanged(nameof(IsFaturado));
                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }
        #endregion

        #region DataHora
        private DateTimeOffset _DataHora;
        public DateTimeOffset DataHora
        {
            get { return _DataHora; }
            set
            {
                // DateTimeOffset.Equals compares the UTC instant, so a value naming the same
                // moment with a different offset counts as equal; it is not stored and the old
                // offset is kept.
                if (DateTimeOffset.Equals(_DataHora, value))
                    return;

                _DataHora = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }
        #endregion

        #region ValidadeOrcamento
        private DateTime? _ValidadeOrcamento;
        public DateTime? ValidadeOrcamento
        {
            get { return _ValidadeOrcamento; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a date as
                // different, so clearing a set date does raise a notification.
                if (Nullable.Equals(_ValidadeOrcamento, value))
                    return;

                _ValidadeOrcamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValidadeOrcamento));
            }
        }
        #endregion

        #region PrevisaoEntrega
        private DateTime? _PrevisaoEntrega;
        public DateTime? PrevisaoEntrega
        {
            get { return _PrevisaoEntrega; }
            set
            {
                if (Nullable.Equals(_PrevisaoEntrega, value))
                    return;

                _PrevisaoEntrega = value;
                Lorlaren_NotifyPropertyChanged(nameof(PrevisaoEntrega));
            }
        }
        #endregion

        #region Cliente
        private Pessoa _Cliente;
        public Pessoa Cliente
        {
            get { return _Cliente; }
            set
            {
                // Object.Equals first checks for the same reference or two nulls, then calls
                // Pessoa's Equals, so the result depends on how Pessoa defines equality.
                if (Object.Equals(_Cliente, value))
                    return;

                _Cliente = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cliente));
            }
        }
        #endregion

        #region ClienteEndereco
        private PessoaEndereco _ClienteEndereco;
        public PessoaEndereco ClienteEndereco
        {
            get { return _ClienteEndereco; }
            set
            {
                if (Object.Equals(_ClienteEndereco, value))
                    return;

                _ClienteEndereco = value;
                Lorlaren_NotifyPropertyChanged(nameof(ClienteEndereco));
            }
        }
        #endregion

        #region Autorizado
        private PessoaAutorizado _Autorizado;
        public PessoaAutorizado Autorizado
        {
            get { return _Autorizado; }
            set
            {
                if (Object.Equals(_Autorizado, value))
                    return;

                _Autorizado = value;
                Lorlaren_NotifyPropertyChanged(nameof(Autorizado));
            }
        }
        #endregion

        #region FormaCobranca
        private FormaCobranca _FormaCobranca;
        public FormaCobranca FormaCobranca
        {
            get { return _FormaCobranca; }
            set
            {
                if (Object.Equals(_FormaCobranca, value))
                    return;

                _FormaCobranca = value;
                Lorlaren_NotifyPropertyChanged(nameof(FormaCobranca));
            }
        }
        #endregion

        #region CondicaoPagamento
        private CondicaoPagamento _CondicaoPagamento;
        public CondicaoPagamento CondicaoPagamento
        {
            get { return _CondicaoPagamento; }
            set
            {
                if (Object.Equals(_CondicaoPagamento, value))
                    return;

                _CondicaoPagamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(CondicaoPagamento));
            }
        }
        #endregion

        #region ObservacaoCompra
        private string _ObservacaoCompra;
        public string ObservacaoCompra
        {
            get { return _ObservacaoCompra; }
            set
            {
                // The comparison is ordinal and case-sensitive, and null differs from
                // String.Empty, so replacing "" with null counts as a change and notifies.
                if (String.Equals(_ObservacaoCompra, value, StringComparison.Ordinal))
                    return;

                _ObservacaoCompra = value;
                Lorlaren_NotifyPropertyChanged(nameof(ObservacaoCompra));
            }
        }
        #endregion

        #region ObservacaoFinanceiro
        private string _ObservacaoFinanceiro;
        public string ObservacaoFinanceiro
        {
            get { return _ObservacaoFinanceiro; }
            set
            {
                if (String.Equals(_ObservacaoFinanceiro, value, StringComparison.Ordinal))
                    return;

                _ObservacaoFinanceiro = value;
                Lorlaren_NotifyPropertyChanged(nameof(ObservacaoFinanceiro));
            }
        }
        #endregion

        #region ObservacaoRomaneio
        private string _ObservacaoRomaneio;
        public string ObservacaoRomaneio
        {
            get { return _ObservacaoRomaneio; }
            set
            {
                if (String.Equals(_ObservacaoRomaneio, value, StringComparison.Ordinal))
                    return;

                _ObservacaoRomaneio = value;
                Lorlaren_NotifyPropertyChanged(nameof(ObservacaoRomaneio));
            }
        }
        #endregion

        #region Comprador
        private String _Comprador;
        public String Comprador
        {
            get { return _Comprador; }
            set
            {
                if (String.Equals(_Comprador, value, StringComparison.Ordinal))
                    return;

                _Comprador = value;
                Lorlaren_NotifyPropertyChanged(nameof(Comprador));
            }
        }
        #endregion

        #region IsRetirado
        private Boolean _IsRetirado;
        public Boolean IsRetirado
        {
            get { return _IsRetirado; }
            set
            {
                if (_IsRetirado == value)
                    return;

                _IsRetirado = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsRetirado));
            }
        }
        #endregion

        #region IsFiscal
        private Boolean _IsFiscal;
        public Boolean IsFiscal
        {
            get { return _IsFiscal; }
            set
            {
                if (_IsFiscal == value)
                    return;

                _IsFiscal = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsFiscal));
            }
        }
        #endregion

        #region Itens
        private List<VendaItem> _Itens;
        public List<VendaItem> Itens
        {
            get { return _Itens; }
            set
            {
                // List<T> compares by reference, so only assigning a different list object gets
                // past this check; adding items to or removing them from the current list never
                // raises these notifications.
                if (Object.Equals(_Itens, value))
                    return;

                _Itens = value;
                // Every total below is computed from Itens, so each one is re-announced when the
                // list is replaced; QuantidadeItens is not among them because it is stored
                // separately.
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(TotalPuro));
                Lorlaren_NotifyPropertyChanged(nameof(TotalJurosCondicao));
                Lorlaren_NotifyPropertyChanged(nameof(TotalFreteEAcrescimo));
                Lorlaren_NotifyPropertyChanged(nameof(TotalDesconto));
                Lorlaren_NotifyPropertyChanged(nameof(TotalCusto));
                Lorlaren_NotifyPropertyChanged(nameof(Margem));
                Lorlaren_NotifyPropertyChanged(nameof(TotalLucro));
                Lorlaren_NotifyPropertyChanged(nameof(Itens));
            }
        }
        #endregion

        #region Comissionados
        private List<VendaComissionado> _Comissionados;
        public List<VendaComissionado> Comissionados
        {
            get { return _Comissionados; }
            set
            {
                if (Object.Equals(_Comissionados, value))
                    return;

                _Comissionados = value;
                // Vendedores, Representantes and VendedoresProxy are all filtered from
                // Comissionados, so replacing that list invalidates all three.
                Lorlaren_NotifyPropertyChanged(nameof(Vendedores));
                Lorlaren_NotifyPropertyChanged(nameof(VendedoresProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Representantes));
                Lorlaren_NotifyPropertyChanged(nameof(Comissionados));
            }
        }
        #endregion

        #region Faturas
        private List<VendaFatura> _Faturas;
        public List<VendaFatura> Faturas
        {
            get { return _Faturas; }
            set
            {
                if (Object.Equals(_Faturas, value))
                    return;

                _Faturas = value;
                // TotalFaturas falls back to summing Faturas when its stored value is zero or
                // negative, so a new list can change what it reports.
                Lorlaren_NotifyPropertyChanged(nameof(TotalFaturas));
                Lorlaren_NotifyPropertyChanged(nameof(Faturas));
            }
        }
        #endregion

        #region IsJustificado
        private Boolean _IsJustificado;
        public Boolean IsJustificado
        {
            get { return _IsJustificado; }
            set
            {
                if (_IsJustificado == value)
                    return;

                _IsJustificado = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsJustificado));
            }
        }
        #endregion

        #region Justificativa
        private String _Justificativa;
        public String Justificativa
        {
            get { return _Justificativa; }
            set
            {
                if (String.Equals(_Justificativa, value, StringComparison.Ordinal))
                    return;

                _Justificativa = value;
                Lorlaren_NotifyPropertyChanged(nameof(Justificativa));
            }
        }
        #endregion

        #region Obra
        private Obra _Obra;
        public Obra Obra
        {
            get { return _Obra; }
            set
            {
                if (Object.Equals(_Obra, value))
                    return;

                _Obra = value;
                Lorlaren_NotifyPropertyChanged(nameof(Obra));
            }
        }
        #endregion

        #region StatusOrcamento
        private StatusOrcamento _StatusOrcamento;
        public StatusOrcamento StatusOrcamento
        {
            get { return _StatusOrcamento; }
            set
            {
                if (_StatusOrcamento == value)
                    return;

                _StatusOrcamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(StatusOrcamento));
            }
        }
        #endregion

        /// <summary>
        /// FindAll builds a new list on every read, so changing the returned list does not change
        /// Comissionados; a null or empty Comissionados gives a fresh empty list.
        /// </summary>
        public List<VendaComissionado> Vendedores => Comissionados != null && Comissionados.Any() ? Comissionados.FindAll(c => c.Tipo == ComissionadoTipo.Vendedor) : new List<VendaComissionado>();
        public List<VendaComissionado> Representantes => Comissionados != null && Comissionados.Any() ? Comissionados.FindAll(c => c.Tipo == ComissionadoTipo.Representante) : new List<VendaComissionado>();
        /// <summary>
        /// Joins the NomeFantasia of each vendor, each passed through Funcoes.LimitarString with a
        /// limit of 20, using commas without spaces; with no vendors the result is an empty string.
        /// </summary>
        public String VendedoresProxy => String.Join(",", Vendedores.Select(v => Funcoes.LimitarString(v.Pessoa.NomeFantasia, 20)));
        /// <summary>
        /// These flags only compare Status and Tipo with a single enum member, so their setters
        /// must be re-announced from the Status and Tipo setters.
        /// </summary>
        public Boolean IsPendente => Status == StatusVenda.Pendente;
        public Boolean IsNotPendente => Status != StatusVenda.Pendente;
        public Boolean IsFaturado => Status == StatusVenda.Faturado;
        public Boolean IsVenda => Tipo == TipoVenda.Venda;
        public Boolean IsOrcamento => Tipo == TipoVenda.Orcamento;

        #region IsSelecionadoProxy
        /// <summary>
        /// Stored separately from the sale data; nothing else in this class reads or sets it.
        /// </summary>
        private Boolean _IsSelecionadoProxy;
        public Boolean IsSelecionadoProxy
        {
            get { return _IsSelecionadoProxy; }
            set
            {
                if (_IsSelecionadoProxy == value)
                    return;

                _IsSelecionadoProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsSelecionadoProxy));
            }
        }
        #endregion

        #region Total
        private Decimal _Total;
        public Decimal Total
        {
            // A stored total above zero takes priority; otherwise the item totals are summed. For
            // example, with _Total 0 and items of 10.50 and 4.50 this returns 15.00, and with
            // _Total 20 it returns 20 no matter what the items hold. Setting Total to 0 or to a
            // negative number therefore returns it to the computed sum.
            get { return _Total <= 0 ? Itens.Any() ? Itens.Sum(i => i.Total) : 0 : _Total; }
            set
            {
                // Decimal.Equals compares numeric value, so 1.0 and 1.00 count as equal and the
                // scale of the new value is not stored.
                if (Decimal.Equals(_Total, value))
                    return;

                _Total = value;

                Lorlaren_NotifyPropertyChanged(nameof(Total));
            }
        }
        #endregion

        public Decimal TotalPuro
        {
            get
            {
                // Each line is rounded to 2 places before the lines are summed, so the result is a
                // sum of rounded lines rather than the rounding of the raw sum. For example,
                // quantity 2 at a registered price of 5.25 adds 10.50.
                return Itens.Sum(i => Funcoes.Arredondar(i.Quantidade * i.ValorVendaCadastro, 2));
            }
        }

        public Decimal TotalJurosCondicao
        {
            get
            {
                // For each item, the per-unit interest of the payment condition is the price with
                // interest minus the registered price, multiplied by the quantity. For example,
                // quantity 2 with 10.30 against 10.00 adds 0.60, and a negative difference reduces
                // the total.
                return Itens.Sum(i => Funcoes.Arredondar(i.Quantidade * (i.ValorComJuros - i.ValorVendaCadastro), 2));
            }
        }

        public Decimal TotalFreteEAcrescimo
        {
            get
            {
                // Frete and Acrescimo are added per item first, and that item sum is rounded
                // before it is added to the running total.
                return Itens.Sum(i => Funcoes.Arredondar(i.Frete + i.Acrescimo, 2));
            }
        }

        public Decimal TotalDesconto
        {
            get
            {
                // Only the item discounts are summed here; this property does not subtract
                // anything from Total or TotalPuro.
                return Itens.Sum(i => Funcoes.Arredondar(i.Desconto, 2));
            }
        }

        /// <summary>
        /// Unlike the totals above, item costs are summed without rounding each one.
        /// </summary>
        public Decimal TotalCusto => Itens.Sum(item => item.CustoTotal);
        /// <summary>
        /// Uses each item's own Total, so a stored _Total on the sale does not affect profit or
        /// margin.
        /// </summary>
        public Decimal TotalLucro => Itens.Sum(item => item.Total - item.CustoTotal);
        /// <summary>
        /// Profit as a percentage of cost, not of price. For example, cost 80 with profit 20 gives
        /// 25. A zero cost returns 0 instead of dividing by zero.
        /// </summary>
        public Decimal Margem => TotalCusto == 0 ? 0 : (TotalLucro / TotalCusto) * 100;

        #region QuantidadeItens
        /// <summary>
        /// Not derived from Itens and never updated when Itens changes, so whatever loads or edits
        /// the sale must keep it in step.
        /// </summary>
        private Decimal _QuantidadeItens;
        public Decimal QuantidadeItens
        {
            get { return _QuantidadeItens; }
            set
            {
                if (Decimal.Equals(_QuantidadeItens, value))
                    return;

                _QuantidadeItens = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeItens));
            }
        }
        #endregion

        #region TotalFaturas
        private Decimal _TotalFaturas;
        public Decimal TotalFaturas
        {
            // Uses the same fallback rule as Total. A stored value above zero wins; otherwise
            // Faturas is summed by Valor, giving 0 when the list is empty.
            get { return _TotalFaturas <= 0 ? Faturas.Any() ? Faturas.Sum(f => f.Valor) : 0 : _TotalFaturas; }
            set
            {
                if (Decimal.Equals(_TotalFaturas, value))
                    return;

                _TotalFaturas = value;
                Lorlaren_NotifyPropertyChanged(nameof(TotalFaturas));
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Every field goes through its setter, so notifications fire during construction. New
        /// records start as pending quotes with empty lists and empty related objects, so the
        /// computed totals can be read at once.
        /// </summary>
        public Venda()
        {
            Id = 0;
            IdEmpresa = 0;
            Tipo = TipoVenda.Orcamento;
            Status = StatusVenda.Pendente;
            // DateTime.Now is converted implicitly to DateTimeOffset using the machine's local
            // offset.
            DataHora = DateTime.Now;
            ValidadeOrcamento = null;
            PrevisaoEntrega = null;
            Cliente = new Pessoa();
            ClienteEndereco = new PessoaEndereco();
            // Autorizado is the only related object left null, so code that reads it must handle a
            // sale with no authorised person.
            Autorizado = null;
            FormaCobranca = new FormaCobranca();
            CondicaoPagamento = new CondicaoPagamento();
            ObservacaoCompra = String.Empty;
            ObservacaoFinanceiro = String.Empty;
            ObservacaoRomaneio = String.Empty;
            Comprador = String.Empty;
            IsRetirado = false;
            IsFiscal = false;
            Itens = new List<VendaItem>();
            Comissionados = new List<VendaComissionado>();
            Faturas = new List<VendaFatura>();
            QuantidadeItens = 0;
            IsJustificado = false;
            Justificativa = string.Empty;
            Obra = new Obra();
            StatusOrcamento = StatusOrcamento.EmAndamento;
        }

        /// <summary>
        /// Copies references, so the copy shares Itens, Comissionados, Faturas and every related
        /// object with the source, and changes made through either one show in both. Total,
        /// TotalFaturas and IsSelecionadoProxy are not copied; the copy starts with them at their
        /// defaults, so its Total and TotalFaturas are summed from the shared lists.
        /// </summary>
        public Venda(Venda venda)
        {
            Id = venda.Id;
            IdEmpresa = venda.IdEmpresa;
            Tipo = venda.Tipo;
            Status = venda.Status;
            DataHora = venda.DataHora;
            ValidadeOrcamento = venda.ValidadeOrcamento;
            PrevisaoEntrega = venda.PrevisaoEntrega;
            Cliente = venda.Cliente;
            ClienteEndereco = venda.ClienteEndereco;
            Autorizado = venda.Autorizado;
            FormaCobranca = venda.FormaCobranca;
            CondicaoPagamento = venda.CondicaoPagamento;
            ObservacaoCompra = venda.ObservacaoCompra;
            ObservacaoFinanceiro = venda.ObservacaoFinanceiro;
            ObservacaoRomaneio = venda.ObservacaoRomaneio;
            Comprador = venda.Comprador;
            IsRetirado = venda.IsRetirado;
            IsFiscal = venda.IsFiscal;
            // The same list instance is assigned, so Itens on both objects point to one list.
            Itens = venda.Itens;
            Comissionados = venda.Comissionados;
            Faturas = venda.Faturas;
            QuantidadeItens = venda.QuantidadeItens;
            IsJustificado = venda.IsJustificado;
            Justificativa = venda.Justificativa;
            Obra = venda.Obra;
            StatusOrcamento = venda.StatusOrcamento;
        }
    }
}
