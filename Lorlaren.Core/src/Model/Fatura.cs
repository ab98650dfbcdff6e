/*
 * Holds one invoice (a receivable by default) as a change-notifying model. Each stored property's
 * setter returns early when the new value equals the current one; otherwise it stores the value
 * and passes property names to the inherited Lorlaren_NotifyPropertyChanged. Amount, discount,
 * interest and settled amount feed the computed ValorLiquido and ValorAberto, so their setters
 * also announce those names. Status, settled flag and due date feed IsAtivo and IsVencido in the
 * same way. One constructor fills defaults, and the other copies another invoice field by field,
 * sharing its referenced objects and lists.
 */
using Lorlaren.Extensions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Lorlaren.Core.Model
{
    public sealed class Fatura : ModelBase
    {
        #region Atributosr
        /// <summary>
        /// Both constructors write these fields only through the property setters below, so every
        /// initial value also passes the equality check and the notification.
        /// </summary>
        private long _Id;
        private FaturaTipo _Tipo;
        private int _IdEmpresa;
        private Pessoa _Pessoa;
        private DateTimeOffset _Lancamento;
        private DateTime _Vencimento;
        private FormaCobranca _FormaCobranca;
        private string _Documento;
        private Int16 _Parcela;
        private string _Descricao;
        private decimal _Valor;
        private PlanoConta _PlanoConta;
        private FaturaStatus _Status;
        private decimal _Desconto;
        private decimal _Juros;
        private decimal _ValorBaixado;
        private Boolean _Baixado;
        private DateTimeOffset? _Baixa;
        private Boolean _BoletoEmitido;
        private Boolean _IsFiscal;
        private Boolean _IsDescontado;
        private List<FaturaCentroCusto> _CentrosCusto;
        private List<FaturaComissao> _Comissoes;
        private FaturaBoleto _Boleto;
        private BoletoStatus _BoletoStatus;
        private List<FaturaBaixa> _Baixas;
        private List<NegociacaoFatura> _Negociacoes;
        private Venda _VendaProxy;
        private Dfe _DfeProxy;
        private ConhecimentoTransporte _ConhecimentoProxy;
        private Boolean _IsProtestado;
        #endregion
        #region Propriedades
        public long Id
        {
            get { return _Id; }
            set
            {
                // The early return stops a repeated assignment of the same id from raising a
                // notification. Every setter in this class follows the same pattern.
                if (_Id == value)
                    return;

                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }
        public FaturaTipo Tipo
        {
            get { return _Tipo; }
            set
            {
                if (_Tipo == value)
                    return;

                _Tipo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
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
        public Pessoa Pessoa
        {
            get { return _Pessoa; }
            set
            {
                // Object.Equals goes through the Pessoa type's Equals, which is reference identity
                // unless that type overrides it. A null and a non-null value always count as
                // different.
                if (Object.Equals(_Pessoa, value))
                    return;

                _Pessoa = value;
                Lorlaren_NotifyPropertyChanged(nameof(Pessoa));
            }
        }
        public DateTimeOffset Lancamento
        {
            get { return _Lancamento; }
            set
            {
                // DateTimeOffset.Equals compares the instant, not the offset. 10:00 at -03:00 and
                // 13:00 at +00:00 are equal, so switching between them raises nothing.
                if (DateTimeOffset.Equals(_Lancamento, value))
                    return;

                _Lancamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(Lancamento));
            }
        }
        public DateTime Vencimento 
        {
            get { return _Vencimento; }
            set
            {
                // DateTime.Equals compares ticks only and ignores Kind, so the same clock time
                // with a different Kind is treated as unchanged.
                if (DateTime.Equals(_Vencimento, value))
                    return;

                _Vencimento = value;
                // IsVencido is derived from the Date part of the due date, so it is announced
                // together with Vencimento.
                Lorlaren_NotifyPropertyChanged(nameof(IsVencido));
                Lorlaren_NotifyPropertyChanged(nameof(Vencimento));
            }
        }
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
        public string Documento
        {
            get { return _Documento; }
            set
            {
                // Ordinal comparison is case-sensitive: changing "abc" to "ABC" notifies, and null
                // and the empty string count as different values.
                if (String.Equals(_Documento, value, StringComparison.Ordinal))
                    return;

                _Documento = value;
                Lorlaren_NotifyPropertyChanged(nameof(Documento));
            }
        }
        public Int16 Parcela 
        {
            get { return _Parcela; }
            set
            {
                if (_Parcela == value)
                    return;

                _Parcela = value;
                Lorlaren_NotifyPropertyChanged(nameof(Parcela));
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
        public decimal Valor 
        {
            get { return _Valor; }
            set
            {
                // Decimal.Equals compares numeric value, so replacing 10.0 with 10.00 is treated
                // as unchanged even though the scale differs.
                if (Decimal.Equals(_Valor, value))
                    return;

                _Valor = value;
                // Valor feeds ValorLiquido and, through it, ValorAberto, so both computed names
                // are announced along with Valor itself.
                Lorlaren_NotifyPropertyChanged(nameof(ValorLiquido));
                Lorlaren_NotifyPropertyChanged(nameof(ValorAberto));
                Lorlaren_NotifyPropertyChanged(nameof(Valor));
            }
        }
        public PlanoConta PlanoConta 
        {
            get { return _PlanoConta; }
            set
            {
                if (Object.Equals(_PlanoConta, value))
                    return;

                _PlanoConta = value;
                Lorlaren_NotifyPropertyChanged(nameof(PlanoConta));
            }
        }
        public FaturaStatus Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value)
                    return;

                _Status = value;
                // Status decides IsAtivo, and IsAtivo gates IsVencido, so both are announced.
                Lorlaren_NotifyPropertyChanged(nameof(IsAtivo));
                Lorlaren_NotifyPropertyChanged(nameof(IsVencido));
                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }
        public decimal Desconto 
        {
            get { return _Desconto; }
            set
            {
                if (Decimal.Equals(_Desconto, value))
                    return;

                _Desconto = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorLiquido));
                Lorlaren_NotifyPropertyChanged(nameof(ValorAberto));
                Lorlaren_NotifyPropertyChanged(nameof(Desconto));
            }
        }
        public decimal Juros 
        {
            get { return _Juros; }
            set
            {
                if (Decimal.Equals(_Juros, value))
                    return;

                _Juros = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorLiquido));
                Lorlaren_NotifyPropertyChanged(nameof(ValorAberto));
                Lorlaren_NotifyPropertyChanged(nameof(Juros));
            }
        }
        public decimal ValorBaixado 
        {
            get { return _ValorBaixado; }
            set
            {
                if (Decimal.Equals(_ValorBaixado, value))
                    return;

                _ValorBaixado = value;
                // ValorBaixado affects only ValorAberto, because ValorLiquido does not include it.
                Lorlaren_NotifyPropertyChanged(nameof(ValorAberto));
                Lorlaren_NotifyPropertyChanged(nameof(ValorBaixado));
            }
        }
        public Boolean Baixado 
        {
            get { return _Baixado; }
            set
            {
                if (_Baixado == value)
                    return;

                _Baixado = value;
                // IsVencido is false whenever Baixado is true, so settling or unsettling the
                // invoice changes it.
                Lorlaren_NotifyPropertyChanged(nameof(IsVencido));
                Lorlaren_NotifyPropertyChanged(nameof(Baixado));
            }
        }
        public DateTimeOffset? Baixa 
        {
            get { return _Baixa; }
            set
            {
                if (Nullable.Equals(_Baixa, value))
                    return;

                _Baixa = value;
                Lorlaren_NotifyPropertyChanged(nameof(Baixa));
            }
        }
        public Boolean BoletoEmitido 
        {
            get { return _BoletoEmitido; }
            set
            {
                if (_BoletoEmitido == value)
                    return;

                _BoletoEmitido = value;
                Lorlaren_NotifyPropertyChanged(nameof(BoletoEmitido));
            }
        }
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
        public Boolean IsDescontado 
        {
            get { return _IsDescontado; }
            set
            {
                if (_IsDescontado == value)
                    return;

                _IsDescontado = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsDescontado));
            }
        }
        public List<FaturaCentroCusto> CentrosCusto 
        {
            get { return _CentrosCusto; }
            set
            {
                // Object.Equals on a List compares references. Assigning a different list with the
                // same items notifies, while adding or removing items in the current list raises
                // nothing from this setter.
                if (Object.Equals(_CentrosCusto, value))
                    return;

                _CentrosCusto = value;
                Lorlaren_NotifyPropertyChanged(nameof(CentrosCusto));
            }
        }
        public List<FaturaComissao> Comissoes 
        {
            get { return _Comissoes; }
            set
            {
                if (Object.Equals(_Comissoes, value))
                    return;

                _Comissoes = value;
                Lorlaren_NotifyPropertyChanged(nameof(Comissoes));
            }
        }
        public FaturaBoleto Boleto 
        {
            get { return _Boleto; }
            set
            {
                if (Object.Equals(_Boleto, value))
                    return;

                _Boleto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Boleto));
            }
        }
        public BoletoStatus BoletoStatus
        {
            get { return _BoletoStatus; }
            set
            {
                if (_BoletoStatus == value)
                    return;

                _BoletoStatus = value;
                Lorlaren_NotifyPropertyChanged(nameof(BoletoStatus));
            }
        }
        public List<FaturaBaixa> Baixas
        {
            get { return _Baixas; }
            set
            {
                if (Object.Equals(_Baixas, value))
                    return;

                _Baixas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Baixas));
            }
        }
        public List<NegociacaoFatura> Negociacoes 
        {
            get { return _Negociacoes; }
            set
            {
                if (Object.Equals(_Negociacoes, value))
                    return;

                _Negociacoes = value;
                Lorlaren_NotifyPropertyChanged(nameof(Negociacoes));
            }
        }
        
        public decimal ValorLiquido
        {
            // The result is not clamped. With Valor 100, Juros 5 and Desconto 10 the result is 95,
            // and a discount above Valor plus Juros gives a negative value.
            get { return this.Valor + this.Juros - this.Desconto; }
        }
        public decimal ValorAberto 
        {
            // Continuing the example, with ValorBaixado 30 the open amount is 95 - 30 = 65. A
            // settled amount above ValorLiquido gives a negative result.
            get { return this.ValorLiquido - this.ValorBaixado; }
        }
        public Boolean IsAtivo 
        {
            get { return this.Status == FaturaStatus.Ativo; }
        }
        public Boolean IsVencido
        {
            // Only the date parts are compared, so an invoice due today is not yet overdue and
            // becomes overdue from the next day. The invoice must also be active and not settled.
            get { return this.IsAtivo && !this.Baixado && this.Vencimento.Date < DateTime.Today.Date; }
        }
        /// <summary>
        /// Items of the sales this invoice came from, filled on demand for printing.
        /// </summary>
        public List<VendaItem> FaturaItem { get; set; }
        /// <summary>
        /// Where the invoice came from, as printed beside it ("Venda 12", ...).
        /// </summary>
        public string Nomenclatura { get; set; }
        /// <summary>
        /// Neither constructor sets VendaProxy, DfeProxy or ConhecimentoProxy. They start as null,
        /// and the copy constructor does not carry them over.
        /// </summary>
        public Venda VendaProxy 
        {
            get { return _VendaProxy; }
            set
            {
                if (Object.Equals(_VendaProxy, value))
                    return;

                _VendaProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(VendaProxy));
            }
        }
        public Dfe DfeProxy 
        {
            get { return _DfeProxy; }
            set
            {
                if (Object.Equals(_DfeProxy, value))
                    return;

                _DfeProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeProxy));
            }
        }
        public ConhecimentoTransporte ConhecimentoProxy 
        {
            get { return _ConhecimentoProxy; }
            set
            {
                if (Object.Equals(_ConhecimentoProxy, value))
                    return;

                _ConhecimentoProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(ConhecimentoProxy));
            }
        }
        public Boolean IsProtestado
        {
            get { return _IsProtestado; }
            set
            {
                if (_IsProtestado == value)
                    return;

                _IsProtestado = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsProtestado));
            }
        }
        #endregion
        #region Construtores

        public Fatura() 
        {
            // Each assignment runs its setter. Where the field already holds that value, such as
            // Id 0, Baixado false or Boleto null, the setter returns early without notifying.
            this.Id = 0;
            this.Tipo = FaturaTipo.ContasReceber;
            this.IdEmpresa = 0;
            this.Pessoa = new Pessoa();
            // DateTime.Now converts implicitly to DateTimeOffset with the local offset. Vencimento
            // also keeps the current time of day, which IsVencido ignores because it compares
            // dates only.
            this.Lancamento = DateTime.Now;
            this.Vencimento = DateTime.Now;
            this.FormaCobranca = new FormaCobranca();
            this.Documento = String.Empty;
            this.Parcela = 1;
            this.Descricao = String.Empty;
            this.Valor = 0M;
            this.PlanoConta = new PlanoConta();
            this.Status = FaturaStatus.Ativo;
            this.Desconto = 0M;
            this.Juros = 0M;
            this.ValorBaixado = 0M;
            this.Baixado = false;
            this.Baixa = null;
            this.BoletoEmitido = false;
            this.IsFiscal = true;
            this.IsDescontado = false;
            this.CentrosCusto = new List<FaturaCentroCusto>();
            this.Comissoes = new List<FaturaComissao>();
            this.Boleto = null;
            // Baixas and Negociacoes stay null, unlike CentrosCusto and Comissoes, which start as
            // empty lists. Code that reads the first two must check for null.
            this.Baixas = null;
            this.Negociacoes = null;
            this.IsProtestado = false;
            this.BoletoStatus = BoletoStatus.SemBoleto;
        }
        /// <summary>
        /// Copies references, not contents. Pessoa, FormaCobranca, PlanoConta, Boleto and the four
        /// lists are the same instances as in the source, so changing an item or a list through one
        /// invoice shows in the other. A null argument fails on the first read. FaturaItem and
        /// Nomenclatura are not copied either.
        /// </summary>
        public Fatura(Fatura fatura)
        {
            this.Id = fatura.Id;
            this.Tipo = fatura.Tipo;
            this.IdEmpresa = fatura.IdEmpresa;
            this.Pessoa = fatura.Pessoa;
            this.Lancamento = fatura.Lancamento;
            this.Vencimento = fatura.Vencimento;
            this.FormaCobranca = fatura.FormaCobranca;
            this.Documento = fatura.Documento;
            this.Parcela = fatura.Parcela;
            this.Descricao = fatura.Descricao;
            this.Valor = fatura.Valor;
            this.PlanoConta = fatura.PlanoConta;
            this.Status = fatura.Status;
            this.Desconto = fatura.Desconto;
            this.Juros = fatura.Juros;
            this.ValorBaixado = fatura.ValorBaixado;
            this.Baixado = fatura.Baixado;
            this.Baixa = fatura.Baixa;
            this.BoletoEmitido = fatura.BoletoEmitido;
            this.IsFiscal = fatura.IsFiscal;
            this.IsDescontado = fatura.IsDescontado;
            this.CentrosCusto = fatura.CentrosCusto;
            this.Comissoes = fatura.Comissoes;
            this.Baixas = fatura.Baixas;
            this.Boleto = fatura.Boleto;
            this.Negociacoes = fatura.Negociacoes;
            this.IsProtestado = fatura.IsProtestado;
            this.BoletoStatus = fatura.BoletoStatus;
        }
        #endregion
    }
}
