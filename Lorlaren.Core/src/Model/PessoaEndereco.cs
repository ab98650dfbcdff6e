/*
 * Links an Endereco to a person by IdPessoa, with a TipoEndereco and an IsValidado flag, and
 * builds a one-line display text in EnderecoProxy. Setters skip equal values and otherwise call
 * Lorlaren_NotifyPropertyChanged. Replacing Tipo or Endereco also announces EnderecoProxy.
 */
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
	public sealed class PessoaEndereco : ModelBase
	{
		#region Private Fields

		private long _id;
		private long _idPessoa;
		private TipoEndereco _tipo;
		private Endereco _endereco;
		private bool _isValidado;

		#endregion Private Fields

		#region Public Properties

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

		public long IdPessoa
		{
			get => _idPessoa;
			set
			{
				if (_idPessoa == value) return;
				_idPessoa = value;
				Lorlaren_NotifyPropertyChanged(nameof(IdPessoa));
			}
		}

		public TipoEndereco Tipo
		{
			get => _tipo;
			set
			{
				if (_tipo == value) return;
				_tipo = value;
				Lorlaren_NotifyPropertyChanged(nameof(EnderecoProxy));
				Lorlaren_NotifyPropertyChanged(nameof(Tipo));
			}
		}

		public Endereco Endereco
		{
			get => _endereco;
			set
			{
				if (Equals(_endereco, value)) return;
				_endereco = value;
				Lorlaren_NotifyPropertyChanged(nameof(EnderecoProxy));
				Lorlaren_NotifyPropertyChanged(nameof(Endereco));
			}
		}

		/// <summary>
		/// The text is Tipo's text from Funcoes.GetEnumDescription, then a dash, Logradouro, a
		/// comma, Numero, two spaces, Bairro, a dash and Cidade.NomeComUf. Edits inside the current
		/// Endereco object send no EnderecoProxy notification. A null Endereco or Cidade throws on
		/// read.
		/// </summary>
		public string EnderecoProxy { get => Funcoes.GetEnumDescription(Tipo) + " - " + Endereco.Logradouro + "," + Endereco.Numero + "  " + Endereco.Bairro + " - " + Endereco.Cidade.NomeComUf; }

		public bool IsValidado
		{
			get => _isValidado;
			set
			{
				if (_isValidado == value) return;
				_isValidado = value;
				Lorlaren_NotifyPropertyChanged(nameof(IsValidado));
			}
		}

		#endregion Public Properties

		#region Public Constructors

		public PessoaEndereco()
		{
			Id = 0;
			IdPessoa = 0;
			Tipo = TipoEndereco.Padrao;
			Endereco = new Endereco();
			IsValidado = false;
		}

		public PessoaEndereco(PessoaEndereco endereco)
		{
			Id = endereco.Id;
			IdPessoa = endereco.IdPessoa;
			Tipo = endereco.Tipo;
			// The address goes through the Endereco copy constructor, so the new instance gets its
			// own Endereco object instead of sharing the source's.
			Endereco = new Endereco(endereco.Endereco);
			IsValidado = endereco.IsValidado;
		}

		#endregion Public Constructors
	}
}
