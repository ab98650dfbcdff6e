/*
 * Holds one user's rights over one account as a model whose properties report their changes. Each
 * setter compares the incoming value with its backing field and returns early when they match;
 * otherwise it stores the value and calls the base class's Lorlaren_NotifyPropertyChanged with the
 * property's name. The flags carry no checks or rules of their own, and the properties can be set
 * in any order.
 */
namespace Lorlaren.Core.Model;

/// <summary>
/// Rights of one user over one account. Each flag is independent: nothing here makes one flag imply
/// another, so Alterar can be true while Listar is false.
/// </summary>
public sealed class ContaPermissao : ModelBase
{
    /// <summary>
    /// Conta and Usuario are object references; the ten bool fields below back one flag property
    /// each.
    /// </summary>
    private Conta? _conta;
    private Usuario? _usuario;
    private bool _listar;
    private bool _cadastrar;
    private bool _alterar;
    private bool _excluir;
    private bool _conciliar;
    private bool _transferirValor;
    private bool _transferirCheque;
    private bool _gerarBoleto;
    private bool _consultarBoleto;
    private bool _alterarBoleto;

    public Conta? Conta
    {
        get => _conta;
        set
        {
            // Static Equals is true when both sides are null or the same reference, and otherwise
            // defers to the stored object's Equals. So assigning a different but equal instance
            // keeps the old reference and raises no event.
            if (Equals(_conta, value)) return;
            _conta = value;
            Lorlaren_NotifyPropertyChanged(nameof(Conta));
        }
    }
        
    public Usuario? Usuario
    {
        get => _usuario;
        set
        {
            if (Equals(_usuario, value)) return;
            _usuario = value;
            Lorlaren_NotifyPropertyChanged(nameof(Usuario));
        }
    }
        
    public bool Listar
    {
        get => _listar;
        set
        {
            // Plain bool comparison: setting true over false notifies once, and setting true again
            // returns before any event is raised.
            if (_listar == value) return;
            _listar = value;
            Lorlaren_NotifyPropertyChanged(nameof(Listar));
        }
    }
        
    public bool Cadastrar
    {
        get => _cadastrar;
        set
        {
            if (_cadastrar == value) return;
            _cadastrar = value;
            Lorlaren_NotifyPropertyChanged(nameof(Cadastrar));
        }
    }
        
    public bool Alterar
    {
        get => _alterar;
        set
        {
            if (_alterar == value) return;
            _alterar = value;
            Lorlaren_NotifyPropertyChanged(nameof(Alterar));
        }
    }
        
    public bool Excluir
    {
        get => _excluir;
        set
        {
            if (_excluir == value) return;
            _excluir = value;
            Lorlaren_NotifyPropertyChanged(nameof(Excluir));
        }
    }
        
    public bool Conciliar
    {
        get => _conciliar;
        set
        {
            if (_conciliar == value) return;
            _conciliar = value;
            Lorlaren_NotifyPropertyChanged(nameof(Conciliar));
        }
    }
        
    public bool TransferirValor
    {
        get => _transferirValor;
        set
        {
            if (_transferirValor == value) return;
            _transferirValor = value;
            Lorlaren_NotifyPropertyChanged(nameof(TransferirValor));
        }
    }
        
    public bool TransferirCheque
    {
        get => _transferirCheque;
        set
        {
            if (_transferirCheque == value) return;
            _transferirCheque = value;
            Lorlaren_NotifyPropertyChanged(nameof(TransferirCheque));
        }
    }

    /// <summary>
    /// The three Boleto API flags are kept apart from the account operations above. Granting
    /// GerarBoletoApi does not grant ConsultarBoletoApi or AlterarBoletoApi.
    /// </summary>
    public bool GerarBoletoApi
    {
        get => _gerarBoleto;
        set
        {
            if (_gerarBoleto == value) return;
            _gerarBoleto = value;
            // nameof gives the property name GerarBoletoApi, not the backing field name
            // _gerarBoleto, so the event names the property that bindings see.
            Lorlaren_NotifyPropertyChanged(nameof(GerarBoletoApi));
        }
    }

    public bool ConsultarBoletoApi
    {
        get => _consultarBoleto;
        set
        {
            if (_consultarBoleto == value) return;
            _consultarBoleto = value;
            Lorlaren_NotifyPropertyChanged(nameof(ConsultarBoletoApi));
        }
    }

    public bool AlterarBoletoApi
    {
        get => _alterarBoleto;
        set
        {
            if (_alterarBoleto == value) return;
            _alterarBoleto = value;
            Lorlaren_NotifyPropertyChanged(nameof(AlterarBoletoApi));
        }
    }

    /// <summary>
    /// A new record grants nothing. Every flag is false and both Conta and Usuario are null until
    /// assigned.
    /// </summary>
    public ContaPermissao()
    {
        // Every field already holds its default, null or false, when the constructor runs. Each of
        // these setters therefore returns early and raises no notification; the assignments only
        // make the starting state explicit.
        Conta = null;
        Usuario = null;
        Listar = false;
        Cadastrar = false;
        Alterar = false;
        Excluir = false;
        Conciliar = false;
        TransferirValor = false;
        TransferirCheque = false;
        GerarBoletoApi = false;
        ConsultarBoletoApi = false;
        AlterarBoletoApi = false;
    }
}
