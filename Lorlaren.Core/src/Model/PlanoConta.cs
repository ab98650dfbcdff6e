/*
 * Describes one node in a tree of PlanoConta records. Each node has a Numero and a Nome, points to
 * its parent through Grupo, and carries an IsMovimentacao flag. Setters skip equal values and
 * otherwise call Lorlaren_NotifyPropertyChanged. Id here is an int, not a long.
 */
namespace Lorlaren.Core.Model
{
	public sealed class PlanoConta : ModelBase
	{
		#region Private Fields

		private int _id;
		private string _numero;
		private string _nome;
		private PlanoConta _grupo;
		private bool _isMovimentacao;

		#endregion Private Fields

		#region Public Properties

		public int Id
		{
			get => _id;
			set
			{
				if (_id == value) return;
				_id = value;
				Lorlaren_NotifyPropertyChanged(nameof(Id));
			}
		}

		public string Numero
		{
			get => _numero;
			set
			{
				if (string.Equals(_numero, value)) return;
				_numero = value;
				Lorlaren_NotifyPropertyChanged(nameof(Numero));
			}
		}

		public string Nome
		{
			get => _nome;
			set
			{
				if (string.Equals(_nome, value)) return;
				_nome = value;
				Lorlaren_NotifyPropertyChanged(nameof(Nome));
			}
		}

		/// <summary>
		/// Grupo refers to another PlanoConta. Null, the constructor default, marks an entry
		/// without a parent.
		/// </summary>
		public PlanoConta Grupo
		{
			get => _grupo;
			set
			{
				if (Equals(_grupo, value)) return;
				_grupo = value;
				Lorlaren_NotifyPropertyChanged(nameof(Grupo));
			}
		}

		public bool IsMovimentacao
		{
			get => _isMovimentacao;
			set
			{
				if (_isMovimentacao == value) return;
				_isMovimentacao = value;
				Lorlaren_NotifyPropertyChanged(nameof(IsMovimentacao));
			}
		}

		#endregion Public Properties

		#region Public Constructors

		public PlanoConta()
		{
			Id = 0;
			Numero = string.Empty;
			Nome = string.Empty;
			Grupo = null;
			// New entries start with IsMovimentacao set to true, so callers must clear it
			// explicitly where it does not apply.
			IsMovimentacao = true;
		}

		#endregion Public Constructors
	}
}
