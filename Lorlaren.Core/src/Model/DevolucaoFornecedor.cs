/*
 * Holds a return of goods to a supplier: supplier, user, operation nature, linked Dfe, dates,
 * status, note and items. Setters store only changed values and pass the property name, plus the
 * names of computed properties that read it, to Lorlaren_NotifyPropertyChanged. Total comes from
 * the items, or from TotalProxy when there are none. DataProxy gives a DateTime view of Data. The
 * copy constructor duplicates the item list but shares the objects it refers to.
 */
using System.Linq;

namespace Lorlaren.Core.Model;

public sealed class DevolucaoFornecedor : ModelBase {
    private long _Id;
    private int _IdEmpresa;
    private Pessoa _Fornecedor;
    private Usuario _Usuario;
    private NaturezaOperacao _NaturezaOperacao;
    private Dfe _Dfe;
    private System.DateTimeOffset _Data;
    private System.DateTimeOffset _DataHora;
    private StatusDevolucaoFornecedor _Status;
    private string _Observacao;
    private System.Collections.Generic.List<DevolucaoFornecedorItem> _Itens;
    private decimal _TotalProxy;
    private string _EmpresaProxy;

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

    public Pessoa Fornecedor {
        get => _Fornecedor;
        set {
            if(Equals(_Fornecedor, value)) {
                return;
            }
            _Fornecedor = value;
            Lorlaren_NotifyPropertyChanged(nameof(Fornecedor));
        }
    }

    public Usuario Usuario {
        get => _Usuario;
        set {
            if(Equals(_Usuario, value)) {
                return;
            }
            _Usuario = value;
            Lorlaren_NotifyPropertyChanged(nameof(Usuario));
        }
    }

    public NaturezaOperacao NaturezaOperacao {
        get => _NaturezaOperacao;
        set {
            if(Equals(_NaturezaOperacao, value)) {
                return;
            }
            _NaturezaOperacao = value;
            Lorlaren_NotifyPropertyChanged(nameof(NaturezaOperacao));
        }
    }

    /// <summary>
    /// Raises HasDfe, HasDfeValida and NumeroNotaProxy, because all three read Dfe; changes made
    /// inside the same Dfe object raise none of them.
    /// </summary>
    public Dfe Dfe {
        get => _Dfe;
        set {
            if(Equals(_Dfe, value)) {
                return;
            }
            _Dfe = value;
            Lorlaren_NotifyPropertyChanged(nameof(HasDfe));
            Lorlaren_NotifyPropertyChanged(nameof(HasDfeValida));
            Lorlaren_NotifyPropertyChanged(nameof(NumeroNotaProxy));
            Lorlaren_NotifyPropertyChanged(nameof(Dfe));
        }
    }

    public System.DateTimeOffset Data {
        get => _Data;
        set {
            if(System.DateTimeOffset.Equals(_Data, value)) {
                return;
            }
            _Data = value;
            Lorlaren_NotifyPropertyChanged(nameof(DataProxy));
            Lorlaren_NotifyPropertyChanged(nameof(Data));
        }
    }

    public System.DateTimeOffset DataHora {
        get => _DataHora;
        set {
            if(System.DateTimeOffset.Equals(_DataHora, value)) {
                return;
            }
            _DataHora = value;
            Lorlaren_NotifyPropertyChanged(nameof(DataHora));
        }
    }

    public StatusDevolucaoFornecedor Status {
        get => _Status;
        set {
            if(_Status == value) {
                return;
            }
            _Status = value;
            Lorlaren_NotifyPropertyChanged(nameof(IsPendente));
            Lorlaren_NotifyPropertyChanged(nameof(IsFinalizado));
            Lorlaren_NotifyPropertyChanged(nameof(IsCancelado));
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

    public System.Collections.Generic.List<DevolucaoFornecedorItem> Itens {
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
    /// Exposes Data as a DateTime without offset: the getter returns the clock time, so 10:00 at
    /// offset -03:00 reads as 10:00. The setter converts back through the implicit
    /// DateTime-to-DateTimeOffset conversion. That conversion takes the local offset for Local or
    /// Unspecified kind and a zero offset for Utc.
    /// </summary>
    public System.DateTime DataProxy {
        get => Data.DateTime;
        set {
                System.DateTime dataProxy = DataProxy;

            if(System.DateTime.Equals(dataProxy, value)) {
                return;
            }
            Data = value;
            Lorlaren_NotifyPropertyChanged(nameof(DataProxy));
        }
    }

    public bool IsPendente => Status == StatusDevolucaoFornecedor.Pendente;

    public bool IsFinalizado => Status == StatusDevolucaoFornecedor.Finalizado;

    public bool IsCancelado => Status == StatusDevolucaoFornecedor.Cancelado;

    /// <summary>
    /// A null Dfe makes the lifted comparison null, which reads as false; an Id of 0 or below is
    /// also false.
    /// </summary>
    public bool HasDfe => Dfe?.Id > 0L;

    /// <summary>
    /// HasDfe is checked first, so Dfe is not dereferenced when null; a Dfe in Cancelado or
    /// Denegado status is not valid.
    /// </summary>
    public bool HasDfeValida => HasDfe && Dfe.Status != DfeStatus.Cancelado && Dfe.Status != DfeStatus.Denegado;

    /// <summary>
    /// Falls back to TotalProxy when Itens is null or empty; otherwise it sums item totals and
    /// ignores TotalProxy. Example: no items with TotalProxy 80 gives 80, and items of 30 and 20
    /// give 50.
    /// </summary>
    public decimal Total => Itens?.Any() != true ? TotalProxy : Itens.Sum(x => x.Total);

    /// <summary>
    /// Raises Total too, because Total reads this value when there are no items.
    /// </summary>
    public decimal TotalProxy {
        get => _TotalProxy;
        set {
            if(decimal.Equals(_TotalProxy, value)) {
                return;
            }
            _TotalProxy = value;
            Lorlaren_NotifyPropertyChanged(nameof(Total));
            Lorlaren_NotifyPropertyChanged(nameof(TotalProxy));
        }
    }

    public string EmpresaProxy {
        get => _EmpresaProxy;
        set {
            if(string.Equals(_EmpresaProxy, value, System.StringComparison.Ordinal)) {
                return;
            }
            _EmpresaProxy = value;
            Lorlaren_NotifyPropertyChanged(nameof(EmpresaProxy));
        }
    }

    /// <summary>
    /// Empty without a Dfe or with Numero 0 or below; otherwise Numero is formatted as N0, with the
    /// current culture's group separators.
    /// </summary>
    public string NumeroNotaProxy => !HasDfe || Dfe.Numero <= 0L ? string.Empty : $"{Dfe.Numero:N0}";

    /// <summary>
    /// Assigning null to reference fields that are already null raises nothing. Data gets today's
    /// local midnight through the DateTime-to-DateTimeOffset conversion, and DataHora gets the
    /// current local time.
    /// </summary>
    public DevolucaoFornecedor() {
        Id = 0;
        IdEmpresa = 0;
        Fornecedor = null;
        Usuario = null;
        NaturezaOperacao = null;
        Dfe = null;
        Data = System.DateTime.Today;
        DataHora = System.DateTime.Now;
        Status = StatusDevolucaoFornecedor.Pendente;
        Observacao = null;
        Itens = [];
        TotalProxy = decimal.Zero;
        EmpresaProxy = string.Empty;
    }

    /// <summary>
    /// Shallow copy: Fornecedor, Usuario, NaturezaOperacao, Dfe and the item objects are shared
    /// with the source. Itens is a new list, so adding or removing items in one leaves the other's
    /// list unchanged. Throws if devolucao or its Itens is null.
    /// </summary>
    public DevolucaoFornecedor(DevolucaoFornecedor devolucao) {
        Id = devolucao.Id;
        IdEmpresa = devolucao.IdEmpresa;
        Fornecedor = devolucao.Fornecedor;
        Usuario = devolucao.Usuario;
        NaturezaOperacao = devolucao.NaturezaOperacao;
        Dfe = devolucao.Dfe;
        Data = devolucao.Data;
        DataHora = devolucao.DataHora;
        Status = devolucao.Status;
        Observacao = devolucao.Observacao;
        Itens = new(devolucao.Itens);
        TotalProxy = devolucao.TotalProxy;
        EmpresaProxy = devolucao.EmpresaProxy;
    }
}
