/*
 * Records one settlement of an invoice: when it happened, how much was paid and which source the
 * money came from. The source is one of four related objects: an account movement, an acquirer
 * movement, a person credit or a cheque. TipoMovimentacaoProxy selects the active one, creating it
 * if missing and setting the other three to null. ValorProxy then reads and writes the amount of
 * the selected source, and DataHoraProxy exposes DataHora as a plain DateTime. Setters return
 * early on an equal value and otherwise announce the property plus any name derived from it.
 */
using System;

namespace Lorlaren.Core.Model
{
    public sealed class FaturaBaixa : ModelBase
    {
        #region Atributosr
        private long _Id;
        private long _IdTransacao;
        private Int32 _IdEmpresa;
        private Fatura _Fatura;
        private DateTimeOffset _DataHora;
        private decimal _Valor;
        private string _Descricao;
        private ContaMovimentacao _ContaMovimentacao;
        private AdquirenteMovimentacao _AdquirenteMovimentacao;
        private Cheque _Cheque;
        private PessoaCredito _PessoaCredito;
        private string _DocumentoProxy;
        private string _OrigemProxy;
        private FaturaBaixaTipoMovimentacao? _TipoMovimentacaoProxy;
        #endregion
        #region Propriedades
        public long Id 
        {
            get { return _Id; }
            set
            {
                if (_Id == value)
                    return;

                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }
        public long IdTransacao 
        {
            get { return _IdTransacao; }
            set
            {
                if (_IdTransacao == value)
                    return;

                _IdTransacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdTransacao));
            }
        }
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
        public Fatura Fatura 
        {
            get { return _Fatura; }
            set
            {
                if (Object.Equals(_Fatura, value))
                    return;

                _Fatura = value;
                Lorlaren_NotifyPropertyChanged(nameof(Fatura));
            }
        }
        public DateTimeOffset DataHora 
        {
            get { return _DataHora; }
            set
            {
                if (DateTimeOffset.Equals(_DataHora, value))
                    return;

                _DataHora = value;
                // DataHoraProxy is a view of DataHora, so it is announced with it.
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
                Lorlaren_NotifyPropertyChanged(nameof(DataHora));
            }
        }
        public decimal Valor 
        {
            get { return _Valor; }
            set
            {
                if (Decimal.Equals(_Valor, value))
                    return;

                _Valor = value;
                // This amount is separate from ValorProxy. Changing it does not update a source
                // that already exists; a source receives Valor only when the type setter creates
                // it.
                Lorlaren_NotifyPropertyChanged(nameof(Valor));
            }
        }
        public string Descricao 
        {
            get { return _Descricao; }
            set
            {
                if (String.Equals(_Descricao, value, StringComparison.Ordinal))
                    return;

                _Descricao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Descricao));
            }
        }
        public ContaMovimentacao ContaMovimentacao 
        {
            get { return _ContaMovimentacao; }
            set
            {
                if (Object.Equals(_ContaMovimentacao, value))
                    return;

                _ContaMovimentacao = value;
                // ValorProxy can read its amount from this object, so replacing the object
                // announces ValorProxy. The other three source setters do the same.
                Lorlaren_NotifyPropertyChanged(nameof(ValorProxy));
                Lorlaren_NotifyPropertyChanged(nameof(ContaMovimentacao));
            }
        }
        public AdquirenteMovimentacao AdquirenteMovimentacao 
        {
            get { return _AdquirenteMovimentacao; }
            set
            {
                if (Object.Equals(_AdquirenteMovimentacao, value))
                    return;

                _AdquirenteMovimentacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorProxy));
                Lorlaren_NotifyPropertyChanged(nameof(AdquirenteMovimentacao));
            }
        }
        public Cheque Cheque 
        {
            get { return _Cheque; }
            set
            {
                if (Object.Equals(_Cheque, value))
                    return;

                _Cheque = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Cheque));
            }
        }
        public PessoaCredito PessoaCredito 
        {
            get { return _PessoaCredito; }
            set
            {
                if (Object.Equals(_PessoaCredito, value))
                    return;

                _PessoaCredito = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorProxy));
                Lorlaren_NotifyPropertyChanged(nameof(PessoaCredito));
            }
        }
        public string DocumentoProxy 
        {
            get { return _DocumentoProxy; }
            set
            {
                if (String.Equals(_DocumentoProxy, value, StringComparison.Ordinal))
                    return;

                _DocumentoProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(DocumentoProxy));
            }
        }
        public string OrigemProxy
        {
            get { return _OrigemProxy; }
            set
            {
                if (String.Equals(_OrigemProxy, value, StringComparison.Ordinal))
                    return;

                _OrigemProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(OrigemProxy));
            }
        }
        public FaturaBaixaTipoMovimentacao? TipoMovimentacaoProxy 
        {
            get { return _TipoMovimentacaoProxy; }
            set
            {
                if (Nullable.Equals(_TipoMovimentacaoProxy, value))
                    return;

                _TipoMovimentacaoProxy = value;
                // ValorProxy is announced here and again by each source assignment inside the
                // switch, since every source setter announces it as well.
                Lorlaren_NotifyPropertyChanged(nameof(IsContaMovimentacaoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(ValorProxy));
                Lorlaren_NotifyPropertyChanged(nameof(TipoMovimentacaoProxy));
                // Null or an unknown type goes to the default branch and leaves all four sources
                // untouched. For the four known types, the selected source is kept if present and
                // created otherwise, and the other three are set to null, leaving exactly one
                // source.
                switch (_TipoMovimentacaoProxy)
                {
                    case FaturaBaixaTipoMovimentacao.ContaMovimentacao:
                        {
                            // Only a newly created account movement copies DocumentoProxy and
                            // Valor, so set both before choosing this type. With Valor 80,
                            // choosing ContaMovimentacao creates a movement whose Valor is 80. A
                            // movement that already exists keeps its own values.
                            if (this.ContaMovimentacao == null)
                            { 
                                this.ContaMovimentacao = new ContaMovimentacao
                                {
                                    Documento = this.DocumentoProxy,
                                    Valor = this.Valor
                                };
                            }
                            this.AdquirenteMovimentacao = null;
                            this.PessoaCredito = null;
                            this.Cheque = null;
                        }
                        break;
                    case FaturaBaixaTipoMovimentacao.AdquirenteMovimentacao:
                        {
                            // An acquirer movement that already exists is kept. A new one is
                            // seeded from Valor.
                            if (this.AdquirenteMovimentacao == null)
                                this.AdquirenteMovimentacao = new AdquirenteMovimentacao
                                {
                                    Valor = this.Valor
                                };
                            this.ContaMovimentacao = null;
                            this.PessoaCredito = null;
                            this.Cheque = null;
                        }
                        break;
                    case FaturaBaixaTipoMovimentacao.PessoaCredito:
                        {
                            // Unlike the account and acquirer cases, a new person credit or a new
                            // cheque gets no amount from Valor. It starts with whatever its
                            // constructor sets.
                            if (this.PessoaCredito == null)
                                this.PessoaCredito = new PessoaCredito();
                            this.ContaMovimentacao = null;
                            this.AdquirenteMovimentacao = null;
                            this.Cheque = null;
                        }
                        break;
                    case FaturaBaixaTipoMovimentacao.Cheque:
                        {
                            if (this.Cheque == null)
                                this.Cheque = new Cheque();
                            this.ContaMovimentacao = null;
                            this.AdquirenteMovimentacao = null;
                            this.PessoaCredito = null;
                        }
                        break;

                    default:
                        break;
                }
                // The four flags are announced after the sources have been rearranged, so
                // listeners reading them see the final state.
                Lorlaren_NotifyPropertyChanged(nameof(IsContaMovimentacaoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(IsAdquirenteMovimentacaoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(IsPessoaCreditoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(IsChequeProxy));
            }
        }

        public DateTime DataHoraProxy
        {
            // DateTimeOffset.DateTime drops the offset and returns the clock time with Kind
            // Unspecified.
            get { return this.DataHora.DateTime; }
            set
            {
                if (DateTime.Equals(this.DataHoraProxy, value))
                    return;

                // The implicit conversion to DateTimeOffset uses offset zero for a Utc Kind and
                // the local offset otherwise. The DataHora setter already announces DataHoraProxy,
                // so one change raises that name twice.
                this.DataHora = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
            }
        }
        /// <summary>
        /// Returns the amount of the selected source, or 0 if that source is still null. For
        /// example, with the Cheque type chosen and a cheque of 50, the result is 50. With no type
        /// chosen, reading it throws. Setting it writes the amount to the selected source.
        /// </summary>
        public decimal ValorProxy
        {
            get 
            { 
                if (this.IsContaMovimentacaoProxy) 
                    return this.ContaMovimentacao?.Valor ?? 0M;
                if (this.IsAdquirenteMovimentacaoProxy)
                    return this.AdquirenteMovimentacao?.Valor ?? 0M;
                if (this.IsPessoaCreditoProxy)
                    return this.PessoaCredito?.Valor ?? 0M;
                if (this.IsChequeProxy)
                    return this.Cheque?.Valor ?? 0M;
                throw new NotImplementedException("ValorProxy não selecionado");
            }
            set
            {
                // The comparison reads the getter, so with no type chosen this setter throws
                // before writing anything. Setting an equal value returns here, including 0 while
                // the selected source is still null.
                if (Decimal.Equals(this.ValorProxy, value))
                    return;

                // Writes the nested source's Valor, which requires the selected source to exist,
                // as the TipoMovimentacaoProxy setter arranges.
                if (this.IsContaMovimentacaoProxy)
                    this.ContaMovimentacao.Valor = value;
                else if (this.IsAdquirenteMovimentacaoProxy)
                    this.AdquirenteMovimentacao.Valor = value;
                else if (this.IsPessoaCreditoProxy)
                    this.PessoaCredito.Valor = value;
                else if (this.IsChequeProxy)
                    this.Cheque.Valor = value;
                // The nested object's Valor is changed in place, so no source setter runs, and
                // this line is what announces the new amount.
                Lorlaren_NotifyPropertyChanged(nameof(ValorProxy));
            }
        }
        public Boolean IsContaMovimentacaoProxy
        { 
            // A null type compared with an enum value gives false, so with no type chosen all four
            // flags are false.
            get { return this.TipoMovimentacaoProxy == FaturaBaixaTipoMovimentacao.ContaMovimentacao; }
        }
        public Boolean IsAdquirenteMovimentacaoProxy
        {
            get { return this.TipoMovimentacaoProxy == FaturaBaixaTipoMovimentacao.AdquirenteMovimentacao; }
        }
        public Boolean IsPessoaCreditoProxy
        {
            get { return this.TipoMovimentacaoProxy == FaturaBaixaTipoMovimentacao.PessoaCredito; }
        }
        public Boolean IsChequeProxy
        {
            get { return this.TipoMovimentacaoProxy == FaturaBaixaTipoMovimentacao.Cheque; }
        }
        #endregion
        #region Construtores
        public FaturaBaixa() 
        {
            this.Id = 0;
            this.IdTransacao = 0;
            this.IdEmpresa = 0;
            this.Fatura = null;
            this.DataHora = DateTime.Now;
            this.Valor = 0M;
            this.Descricao = string.Empty;
            this.ContaMovimentacao = null;
            this.AdquirenteMovimentacao = null;
            this.Cheque = null;
            this.PessoaCredito = null;
            this.OrigemProxy = String.Empty;
            // The type is already null, so this returns early and the switch does not run.
            // DocumentoProxy is not assigned here and stays null, so a later account movement gets
            // a null Documento unless DocumentoProxy is set first.
            this.TipoMovimentacaoProxy = null;
        }
        /// <summary>
        /// Shares references to the invoice and the source objects, and a null argument fails on
        /// the first read. The sources are assigned before the type, so the type setter finds the
        /// selected source present, keeps it, and sets the other three copied references to null.
        /// Assigning the type first would let the later lines put the unselected sources back.
        /// DocumentoProxy is not copied.
        /// </summary>
        public FaturaBaixa(FaturaBaixa baixa)
        {
            this.Id = baixa.Id;
            this.IdTransacao = baixa.IdTransacao;
            this.IdEmpresa = baixa.IdEmpresa;
            this.Fatura = baixa.Fatura;
            this.DataHora = baixa.DataHora;
            this.Valor = baixa.Valor;
            this.Descricao = baixa.Descricao;
            this.ContaMovimentacao = baixa.ContaMovimentacao;
            this.AdquirenteMovimentacao = baixa.AdquirenteMovimentacao;
            this.Cheque = baixa.Cheque;
            this.PessoaCredito = baixa.PessoaCredito;
            this.OrigemProxy = baixa.OrigemProxy;
            this.TipoMovimentacaoProxy = baixa.TipoMovimentacaoProxy;
        }

        #endregion
    }
}
