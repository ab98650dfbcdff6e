/*
 * Holds a department's Id and Nome; each setter returns early on an unchanged value, otherwise
 * stores it and passes the property name to Lorlaren_NotifyPropertyChanged.
 */
namespace Lorlaren.Core.Model;

public class Departamento : ModelBase {
	private int _Id;
	private string _Nome;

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

	public string Nome {
		get => _Nome;
		set {
			if(string.Equals(_Nome, value, System.StringComparison.Ordinal)) {
				return;
			}
			_Nome = value;
			Lorlaren_NotifyPropertyChanged(nameof(Nome));
		}
	}

	public Departamento() {
		Id = 0;
		Nome = string.Empty;
	}
}
