/*
 * Holds one sample item: its product, unit value, observation and owning sample. Reference
 * properties start as new objects, and the setters call the inherited Notify except for Amostra.
 */
namespace Lorlaren.Core.Model;

public sealed class AmostraItem : ClasseModel {
	private Amostra _Amostra = new();
	private Produto _Produto = new();
	private decimal _ValorUnitario;
	private string? _Observacao;

	public override string ToString() => $"({Id}) {Produto.Nome}";

	public Produto Produto {
		get => _Produto;
		set {
			_Produto = value;
			Notify();
		}
	}

	public decimal ValorUnitario {
		get => _ValorUnitario;
		set {
			_ValorUnitario = value;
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

	public Amostra Amostra { get => _Amostra; set => _Amostra = value; }
}
