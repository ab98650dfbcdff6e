#region

using System;
using System.Collections.Generic;
using Lorlaren.Tools;

#endregion

#nullable enable

namespace Lorlaren.Core.Model;

/// <summary>
/// One bank account entry. Every setter raises a change notification only when the value really
/// differs, so assigning the same value again sends no event to bound views.
/// </summary>
public sealed class ContaMovimentacao : ModelBase
{
    private long _id;
    private Conta? _conta;
    private int _empresaId;
    private bool _efetivado;
    private DateTimeOffset _inclusao;
    private DateTime _movimentacao;
    private PlanoConta? _planoConta;
    private string? _documento;
    private string? _observacao;
    private decimal _valor;
    private bool _conciliado;
    private decimal _saldoBruto;
    private decimal _saldoCompensado;
    private Cheque? _cheque;
    private List<ContaMovimentacaoCentroCusto>? _centrosCusto;
    private TipoMovimentacaoConta _tipoMovimentacaoConta;
    /// <summary>
    /// The two text fields are set on their own. Changing IsConciliado or IsFiscal does not update
    /// IsConciliadoTexto or IsFiscalTexto, and neither constructor assigns them.
    /// </summary>
    private string _conciliadoProxy;
    private string _efetivadoProxy;

    public long Id
    {
        get => _id;
        set
        {
            if (_id == value) return;
            _id = value;
            Lorlaren_NotifyPropertyChanged(nameof(Id));
        }
    }

    public Conta? Conta
    {
        get => _conta;
        set
        {
            if (Equals(_conta, value)) return;
            _conta = value;
            Lorlaren_NotifyPropertyChanged(nameof(Conta));
        }
    }

    public int IdEmpresa
    {
        get => _empresaId;
        set
        {
            if (_empresaId == value) return;
            _empresaId = value;
            Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
        }
    }

    /// <summary>
    /// Informa qual tipo emissao escripta.
    /// <para>
    /// Se FALSO dever ser declarado no Caixa, configurado, geralmente, na cobrana.
    /// </para> 
    /// <para>
    /// Se VERDADEIRO dever ser declarado na contabilidade, configurado, geralmente, no pagamento.
    /// </para>
    /// </summary>
    public bool IsFiscal
    {
        get => _efetivado;
        set
        {
            if (_efetivado == value) return;
            _efetivado = value;
            Lorlaren_NotifyPropertyChanged(nameof(IsFiscal));
        }
    }

    /// <summary>
    /// Data que foi cadastrado no sistema esse lancamento.
    /// </summary>
    public DateTimeOffset Inclusao
    {
        get => _inclusao;
        set
        {
            // DateTimeOffset equality compares the instant, not the offset. Setting 10:00 -03:00
            // over a stored 13:00 +00:00 counts as equal, so the old offset stays and no event is
            // raised.
            if (Equals(_inclusao, value)) return;
            _inclusao = value;
            Lorlaren_NotifyPropertyChanged(nameof(Inclusao));
        }
    }

    /// <summary>
    /// Data que foi movimentado a conta.
    /// </summary>
    public DateTime DataHora
    {
        get => _movimentacao;
        set
        {
            // DateTime equality compares ticks and ignores Kind, so the same clock time in Utc and
            // Local counts as unchanged.
            if (Equals(_movimentacao, value)) return;
            _movimentacao = value;
            Lorlaren_NotifyPropertyChanged(nameof(DataHora));
        }
    }

    /// <summary>
    /// Plano de conta referente ao lancamento (gasto ou recebimento) que movimentou a conta.
    /// </summary>
    public PlanoConta? PlanoConta
    {
        get => _planoConta;
        set
        {
            if (Equals(_planoConta, value)) return;
            _planoConta = value;
            Lorlaren_NotifyPropertyChanged(nameof(PlanoConta));
        }
    }

    /// <summary>
    /// Endereco para visualizar o documento que originou o movimento.
    /// </summary>
    public string? Documento
    {
        get => _documento;
        set
        {
            // Ordinal, case-sensitive comparison. Null equals only null, so switching between null
            // and an empty string does notify.
            if (string.Equals(_documento, value)) return;
            _documento = value;
            Lorlaren_NotifyPropertyChanged(nameof(Documento));
        }
    }

    /// <summary>
    /// Texto de observacao adicionais a movimentacao.
    /// </summary>
    public string? Observacao
    {
        get => _observacao;
        set
        {
            if (string.Equals(_observacao, value)) return;
            _observacao = value;
            Lorlaren_NotifyPropertyChanged(nameof(Observacao));
        }
    }

    /// <summary>
    /// Valor do movimento. Use positivo para crditos e negativo para dbitos.
    /// <para>
    /// Exemplo: R$30,00 um crdito de recebimento da conta e -R$30,00 um dbito de pagamento.
    /// </para>
    /// </summary>
    public decimal Valor
    {
        get => _valor;
        set
        {
            // Decimal equality ignores scale. 30.00m over a stored 30.0m is equal, so the stored
            // 30.0m is kept.
            if (Equals(_valor, value)) return;
            _valor = value;
            Lorlaren_NotifyPropertyChanged(nameof(Valor));
        }
    }

    /// <summary>
    /// Informa se o lancamento esta ou no conciliado.
    /// </summary>
    public bool IsConciliado
    {
        get => _conciliado;
        set
        {
            if (_conciliado == value) return;
            _conciliado = value;
            Lorlaren_NotifyPropertyChanged(nameof(IsConciliado));
        }
    }

    /// <summary>
    /// Enquanto um lancamento no esteja compensado em sua plenitude, indica a provisao enquanto o saldo estiver pendente. [SAQUE, CHEQUE REMESSA]
    /// Caso o lancamento seja compensamente total, deixar como zero. [DEBITO, TED, DINHEIRO]
    /// </summary>
    public decimal SaldoBruto
    {
        get => _saldoBruto;
        set
        {
            if (Equals(_saldoBruto, value)) return;
            _saldoBruto = value;
            Lorlaren_NotifyPropertyChanged(nameof(SaldoBruto));
        }
    }

    /// <summary>
    /// Indica o saldo compensado.
    /// </summary>
    public decimal SaldoCompensado
    {
        get => _saldoCompensado;
        set
        {
            if (Equals(_saldoCompensado, value)) return;
            _saldoCompensado = value;
            Lorlaren_NotifyPropertyChanged(nameof(SaldoCompensado));
        }
    }

    /// <summary>
    /// Caso o lancamento seja atraves de um cheque, essa variavel armazena o respectivo cheque.
    /// </summary>
    public Cheque? Cheque
    {
        get => _cheque;
        set
        {
            if (Equals(_cheque, value)) return;
            _cheque = value;
            Lorlaren_NotifyPropertyChanged(nameof(Cheque));
        }
    }

    public List<ContaMovimentacaoCentroCusto>? CentrosCusto
    {
        get => _centrosCusto;
        set
        {
            // Compares the list reference only. Adding or removing cost centres in the same list
            // raises nothing here; only assigning another list notifies.
            if (Equals(_centrosCusto, value)) return;
            _centrosCusto = value;
            Lorlaren_NotifyPropertyChanged(nameof(CentrosCusto));
        }
    }

    public TipoMovimentacaoConta TipoMovimentacao
    {
        get => _tipoMovimentacaoConta;
        set
        {
            if (_tipoMovimentacaoConta == value) return;
            _tipoMovimentacaoConta = value;
            Lorlaren_NotifyPropertyChanged(nameof(TipoMovimentacao));
        }
    }

    public string? IsConciliadoTexto
    {
        get => _conciliadoProxy;
        set
        {
            // Text comparison is ordinal, so "Sim" and "sim" count as different values.
            if (string.Equals(_conciliadoProxy, value, StringComparison.Ordinal)) return;
            _conciliadoProxy = value;
            Lorlaren_NotifyPropertyChanged(nameof(IsConciliadoTexto));
        }
    }

    public string? IsFiscalTexto
    {
        get => _efetivadoProxy;
        set
        {
            if (string.Equals(_efetivadoProxy, value, StringComparison.Ordinal)) return;
            _efetivadoProxy = value;
            Lorlaren_NotifyPropertyChanged(nameof(IsFiscalTexto));
        }
    }

    /// <summary>
    /// A new entry starts as fiscal and reconciled, with value and balances at zero, type Normal
    /// and an empty cost-centre list.
    /// </summary>
    public ContaMovimentacao()
    {
        Id = 0L;
        Conta = null;
        IdEmpresa = 0;
        IsFiscal = true;
        // DateTime.Now becomes a DateTimeOffset carrying the machine's local offset.
        Inclusao = DateTime.Now;
        DataHora = DateTime.Now;
        PlanoConta = null;
        Documento = string.Empty;
        Observacao = string.Empty;
        Valor = decimal.Zero;
        IsConciliado = true;
        SaldoBruto = decimal.Zero;
        SaldoCompensado = decimal.Zero;
        CentrosCusto = new List<ContaMovimentacaoCentroCusto>();
        TipoMovimentacao = TipoMovimentacaoConta.Normal;
    }

    /// <summary>
    /// With novo true the copy is a fresh entry: Id 0, current timestamps, not reconciled, balances
    /// zero. Cheque and the two text fields are never copied; Cheque keeps its null default.
    /// CentrosCusto takes the same list instance, so changes to the list show in both entries.
    /// </summary>
    public ContaMovimentacao(ContaMovimentacao mov, bool novo = false)
        : this()
    {
        Id = novo ? 0L : mov.Id;
        IdEmpresa = mov.IdEmpresa;
        Conta = mov.Conta;
        IdEmpresa = mov.IdEmpresa;
        IsFiscal = mov.IsFiscal;
        Inclusao = novo ? DateTime.Now : mov.Inclusao;
        DataHora = novo ? DateTime.Now : mov.DataHora;
        PlanoConta = mov.PlanoConta;
        Documento = mov.Documento;
        Observacao = mov.Observacao;
        Valor = mov.Valor;
        // Always false when novo is true; otherwise the source's flag is kept.
        IsConciliado = !novo && mov.IsConciliado;
        SaldoBruto = novo ? decimal.Zero : mov.SaldoBruto;
        SaldoCompensado = novo ? decimal.Zero : mov.SaldoCompensado;
        CentrosCusto = mov.CentrosCusto;
        TipoMovimentacao = mov.TipoMovimentacao;
    }
}
