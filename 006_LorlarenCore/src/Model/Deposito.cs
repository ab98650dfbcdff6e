namespace Lorlaren.Core.Model;

public sealed class Deposito : ModelBase {
	private int _Id;
	private int _IdEmpresa;
	private string _Nome;
	private bool _IsCentroDistribuicao;

	public int Id {
		get => _Id;
		set {
			if(_Id == value) {
				return;
			}
			_Id = value;
			OnPropertyChanged(KnownPropertyChangedArgs.Id);
		}
	}

	public int IdEmpresa {
		get => _IdEmpresa;
		set {
			if(_IdEmpresa == value) {
				return;
			}
			_IdEmpresa = value;
			OnPropertyChanged(KnownPropertyChangedArgs.IdEmpresa);
		}
	}

	public string Nome {
		get => _Nome;
		set {
			// Ordinal comparison means a change in letter case alone counts as a change and
			// notifies.
			if(string.Equals(_Nome, value, System.StringComparison.Ordinal)) {
				return;
			}
			_Nome = value;
			OnPropertyChanged(KnownPropertyChangedArgs.Nome);
		}
	}
	
	public bool IsCentroDistribuicao {
		get => _IsCentroDistribuicao;
		set {
			if(_IsCentroDistribuicao == value) {
				return;
			}
			_IsCentroDistribuicao = value;
			OnPropertyChanged(KnownPropertyChangedArgs.IsCentroDistribuicao);
		}
	}

	/// <summary>
	/// Only Nome differs from its field default (null), so constructing raises just the Nome
	/// notification.
	/// </summary>
	public Deposito() {
		Id = 0;
		IdEmpresa = 0;
		Nome = string.Empty;
        IsCentroDistribuicao = false;
    }
}
