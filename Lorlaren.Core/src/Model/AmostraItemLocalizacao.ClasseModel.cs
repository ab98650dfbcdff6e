/*
 * Records one location of a sample unit: the uuid grouping that unit's rows, item, company, user,
 * moment, current flag and observation. Every setter stores the value and then calls the inherited
 * Notify. Reference properties start as new objects, so their members can be set right after
 * construction.
 */
namespace Lorlaren.Core.Model;

public sealed class AmostraItemLocalizacao : ClasseModel {
	private Guid _Uuid;
	private AmostraItem _Item = new();
	private Empresa _Empresa = new();
	private Usuario _Usuario = new();
	private DateTimeOffset _DataHora;
	private bool _IsAtual;
	private string? _Observacao;

	public Guid Uuid {
		get => _Uuid;
		set {
			_Uuid = value;
			Notify();
		}
	}

	public AmostraItem Item {
		get => _Item;
		set {
			_Item = value;
			Notify();
		}
	}

	public Empresa Empresa {
		get => _Empresa;
		set {
			_Empresa = value;
			Notify();
		}
	}

	public Usuario Usuario {
		get => _Usuario;
		set {
			_Usuario = value;
			Notify();
		}
	}

	public DateTimeOffset DataHora {
		get => _DataHora;
		set {
			_DataHora = value;
			Notify();
		}
	}

	public bool IsAtual {
		get => _IsAtual;
		set {
			_IsAtual = value;
			Notify();
		}
	}

	public string? Observacao {
		get => _Observacao;
		set {
			_Observacao = value;
			Notify();
		}
	}
}
