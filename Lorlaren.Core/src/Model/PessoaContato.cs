/*
 * Records a contact with a partner Pessoa: a TipoPessoaContato, a HasBrinde flag, a date and a
 * note. Each setter returns early on an equal value and otherwise calls
 * Lorlaren_NotifyPropertyChanged. No property is derived from another.
 */
using System;

namespace Lorlaren.Core.Model
{
	public class PessoaContato : ModelBase
	{
		#region Private Fields

		private long _id;
		private Pessoa _parceiro;
		private TipoPessoaContato _tipo;
		private bool _hasBrinde;
		private DateTime _data;
		private string _observacao;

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

		public Pessoa Parceiro
		{
			get => _parceiro;
			set
			{
				if (Equals(_parceiro, value)) return;
				_parceiro = value;
				Lorlaren_NotifyPropertyChanged(nameof(Parceiro));
			}
		}

		public TipoPessoaContato Tipo
		{
			get => _tipo;
			set
			{
				if (_tipo == value) return;
				_tipo = value;
				Lorlaren_NotifyPropertyChanged(nameof(Tipo));
			}
		}

		public bool HasBrinde
		{
			get => _hasBrinde;
			set
			{
				if (_hasBrinde == value) return;
				_hasBrinde = value;
				Lorlaren_NotifyPropertyChanged(nameof(HasBrinde));
			}
		}

		public DateTime Data
		{
			get => _data;
			set
			{
				if (DateTime.Equals(_data, value)) return;
				_data = value;
				Lorlaren_NotifyPropertyChanged(nameof(Data));
			}
		}

		public string Observacao
		{
			get => _observacao;
			set
			{
				if (string.Equals(_observacao, value)) return;
				_observacao = value;
				Lorlaren_NotifyPropertyChanged(nameof(Observacao));
			}
		}

		#endregion Public Properties

		#region Public Constructors

		/// <summary>
		/// Parceiro starts as a new empty Pessoa rather than null, so its members can be read at
		/// once. Tipo starts as Visita and HasBrinde as false. Data takes the current local date
		/// and time of day, not only the date.
		/// </summary>
		public PessoaContato()
		{
			Id = 0;
			Parceiro = new Pessoa();
			Tipo = TipoPessoaContato.Visita;
			HasBrinde = false;
			Data = DateTime.Now;
			Observacao = string.Empty;
		}

		#endregion Public Constructors
	}
}
