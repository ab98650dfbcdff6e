/*
 * Holds a customer return: client, status, note, item list and totals. Setters store only changed
 * values and pass the property name, plus the names of any dependent computed properties, to
 * Lorlaren_NotifyPropertyChanged. Total is either a stored figure or, when that is zero, the sum
 * of the items.
 */
namespace Lorlaren.Core.Model;

public sealed class Devolucao : ModelBase {
    private long _Id;
    private int _IdEmpresa;
    private System.DateTimeOffset _DataHora;
    private Pessoa _Cliente;
    private StatusDevolucao _Status;
    private string _Observacao;
    private System.Collections.Generic.List<DevolucaoItem> _Itens;
    private decimal _Total;
    private decimal _TotalComissionado;

    public long Id {
        get => _Id;
        set {
            if(_Id == value) {
                return;
            }
            _Id = value;
            Lorlaren_NotifyPropertyChanged(nameof(Id));
        }
    }

    public int IdEmpresa {
        get => _IdEmpresa;
        set {
            if(_IdEmpresa == value) {
                return;
            }
            _IdEmpresa = value;
            Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
        }
    }

    public System.DateTimeOffset DataHora {
        get => _DataHora;
        set {
            // DateTimeOffset.Equals compares the UTC instant, so the same moment written with
            // another offset counts as unchanged and the old offset is kept.
            if(System.DateTimeOffset.Equals(_DataHora, value)) {
                return;
            }
            _DataHora = value;
            Lorlaren_NotifyPropertyChanged(nameof(DataHora));
        }
    }

    public Pessoa Cliente {
        get => _Cliente;
        set {
            if(Equals(_Cliente, value)) {
                return;
            }
            _Cliente = value;
            Lorlaren_NotifyPropertyChanged(nameof(Cliente));
        }
    }

    /// <summary>
    /// Also raises IsPendente and IsNotPendente, since both are read from Status.
    /// </summary>
    public StatusDevolucao Status {
        get => _Status;
        set {
            if(_Status == value) {
                return;
            }
            _Status = value;
            Lorlaren_NotifyPropertyChanged(nameof(IsPendente));
            Lorlaren_NotifyPropertyChanged(nameof(IsNotPendente));
            Lorlaren_NotifyPropertyChanged(nameof(Status));
        }
    }

    public string Observacao {
        get => _Observacao;
        set {
            if(string.Equals(_Observacao, value, System.StringComparison.Ordinal)) {
                return;
            }
            _Observacao = value;
            Lorlaren_NotifyPropertyChanged(nameof(Observacao));
        }
    }

    public bool IsPendente => Status == StatusDevolucao.Pendente;

    public bool IsNotPendente => Status != StatusDevolucao.Pendente;

    /// <summary>
    /// Replacing the list raises Total, which may be computed from it; adding or removing items in
    /// the existing list raises nothing.
    /// </summary>
    public System.Collections.Generic.List<DevolucaoItem> Itens {
        get => _Itens;
        set {
            if(Equals(_Itens, value)) {
                return;
            }
            _Itens = value;
            Lorlaren_NotifyPropertyChanged(nameof(Total));
            Lorlaren_NotifyPropertyChanged(nameof(Itens));
        }
    }

    /// <summary>
    /// A stored nonzero _Total wins; only when it is zero and Itens has items is the sum of item
    /// totals returned. Example: _Total 0 with items of 10 and 15.5 gives 25.5, while _Total 40
    /// gives 40 whatever the items. Setting Total back to 0 returns to the sum. Itens must not be
    /// null when _Total is zero, because Enumerable.Any throws on null.
    /// </summary>
    public decimal Total {
        get => _Total == decimal.Zero && System.Linq.Enumerable.Any(Itens) ? System.Linq.Enumerable.Sum(Itens, i => i.Total) : _Total;
        set {
            if(decimal.Equals(_Total, value)) {
                return;
            }
            _Total = value;
            Lorlaren_NotifyPropertyChanged(nameof(Total));
        }
    }

    public decimal TotalComissionado {
        get => _TotalComissionado;
        set {
            if(decimal.Equals(_TotalComissionado, value)) {
                return;
            }
            _TotalComissionado = value;
            Lorlaren_NotifyPropertyChanged(nameof(TotalComissionado));
        }
    }

    public Devolucao() {
        Id = 0;
        IdEmpresa = 0;
        DataHora = System.DateTimeOffset.Now;
        Cliente = new();
        Status = StatusDevolucao.Pendente;
        Observacao = string.Empty;
        Itens = [];
    }
}
