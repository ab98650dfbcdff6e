/*
 * Holds a storage location's Id, IdEmpresa, Nome and the IsCentroDistribuicao flag. Every setter
 * compares the new value with the stored one, returns without doing anything when they are equal,
 * and otherwise stores it and passes the property name to Lorlaren_NotifyPropertyChanged.
 */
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

	public string Nome {
		get => _Nome;
		set {
			// Ordinal comparison counts a change in letter case alone as a change; two nulls
			// compare equal, so assigning null over null raises nothing.
			if(string.Equals(_Nome, value, System.StringComparison.Ordinal)) {
				return;
			}
			_Nome = value;
			Lorlaren_NotifyPropertyChanged(nameof(Nome));
		}
	}
	
	public bool IsCentroDistribuicao {
		get => _IsCentroDistribuicao;
		set {
			if(_IsCentroDistribuicao == value) {
				return;
			}
			_IsCentroDistribuicao = value;
			Lorlaren_NotifyPropertyChanged(nameof(IsCentroDistribuicao));
		}
	}

	public Deposito() {
		Id = 0;
		IdEmpresa = 0;
		Nome = string.Empty;
        IsCentroDistribuicao = false;
    }
}
