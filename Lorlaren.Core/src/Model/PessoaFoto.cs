/*
 * Holds an image as a byte array keyed by PessoaId; Foto is null until an array is assigned.
 */
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
	public sealed class PessoaFoto : ModelBase
	{
		#region Private Fields

		private long _pessoaId;
		private byte[] _foto;

		#endregion Private Fields

		#region Public Properties

		public long PessoaId
		{
			get => _pessoaId;
			set
			{
				if (_pessoaId == value) return;
				_pessoaId = value;
				Lorlaren_NotifyPropertyChanged(nameof(PessoaId));
			}
		}

		public byte[] Foto
		{
			get => _foto;
			set
			{
				// Arrays compare by reference. Assigning a new array with identical bytes still
				// notifies, while changing bytes inside the current array does not.
				if (Equals(_foto, value)) return;
				_foto = value;
				Lorlaren_NotifyPropertyChanged(nameof(Foto));
			}
		}

		#endregion Public Properties

		#region Public Constructors

		public PessoaFoto()
		{
			PessoaId = 0;
			Foto = null;
		}

		#endregion Public Constructors
	}
}
