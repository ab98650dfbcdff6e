/*
 * Records a commission entry for a Pessoa: a signed Valor, a stored Saldo and optional links to a
 * Fatura or a Devolucao. Setters skip equal values and otherwise call
 * Lorlaren_NotifyPropertyChanged, also naming the computed properties that depend on the field
 * (HasFatura, HasDevolucao, Credito, Debito, DataHoraProxy). DataHoraProxy exposes the
 * DateTimeOffset DataHora as a plain DateTime.
 */
using Lorlaren.Tools;
using System;

namespace Lorlaren.Core.Model
{
	public sealed class PessoaComissao : ModelBase
	{
		#region Private Fields

		private long _id;
		private Pessoa _pessoa;
		private Fatura _fatura;
		private Devolucao _devolucao;
		private DateTimeOffset _dataHora;
		private string _origem;
		private string _descricao;
		private decimal _valor;
		private decimal _saldo;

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

		public Pessoa Pessoa
		{
			get => _pessoa;
			set
			{
				if (Equals(_pessoa, value)) return;
				_pessoa = value;
				Lorlaren_NotifyPropertyChanged(nameof(Pessoa));
			}
		}

		public Fatura Fatura
		{
			get => _fatura;
			set
			{
				if (Equals(_fatura, value)) return;
				_fatura = value;
				Lorlaren_NotifyPropertyChanged(nameof(HasFatura));
				Lorlaren_NotifyPropertyChanged(nameof(Fatura));
			}
		}

		public Devolucao Devolucao
		{
			get => _devolucao;
			set
			{
				if (Equals(_devolucao, value)) return;
				_devolucao = value;
				Lorlaren_NotifyPropertyChanged(nameof(HasDevolucao));
				Lorlaren_NotifyPropertyChanged(nameof(Devolucao));
			}
		}

		public DateTimeOffset DataHora
		{
			get => _dataHora;
			set
			{
				// DateTimeOffset.Equals compares the UTC instant, so the same moment written with
				// another offset counts as unchanged and sends no notification.
				if (DateTimeOffset.Equals(_dataHora, value)) return;
				_dataHora = value;
				Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
				Lorlaren_NotifyPropertyChanged(nameof(DataHora));
			}
		}


		public string Origem
		{
			get => _origem;
			set
			{
				if (string.Equals(_origem, value)) return;
				_origem = value;
				Lorlaren_NotifyPropertyChanged(nameof(Origem));
			}
		}

		public string Descricao
		{
			get => _descricao;
			set
			{
				if (string.Equals(_descricao, value)) return;
				_descricao = value;
				Lorlaren_NotifyPropertyChanged(nameof(Descricao));
			}
		}

		public decimal Valor
		{
			get => _valor;
			set
			{
				if (decimal.Equals(_valor, value)) return;
				_valor = value;
				Lorlaren_NotifyPropertyChanged(nameof(Credito));
				Lorlaren_NotifyPropertyChanged(nameof(Debito));
				Lorlaren_NotifyPropertyChanged(nameof(Valor));
			}
		}




		/// <summary>
		/// Saldo is stored as given; nothing here derives it from Valor.
		/// </summary>
		public decimal Saldo
		{
			get => _saldo;
			set
			{
				if (decimal.Equals(_saldo, value)) return;
				_saldo = value;
				Lorlaren_NotifyPropertyChanged(nameof(Saldo));
			}
		}



		/// <summary>
		/// Credito and Debito split Valor by sign. Valor 80 gives Credito 80 and Debito 0. Valor
		/// -50 gives Credito 0 and Debito -50, keeping the minus sign. Zero gives 0 for both.
		/// </summary>
		public decimal Credito
		{
			get
			{
				if (Valor > 0) return Valor;
				return 0;
			}
		}
		public decimal Debito
		{
			get
			{
				if (Valor < 0) return Valor;
				return 0;
			}
		}


		/// <summary>
		/// A link counts only when it is present and its Id is above zero. A null Fatura makes the
		/// lifted comparison false, and a Fatura with Id 0 also gives false.
		/// </summary>
		public bool HasFatura { get => Fatura?.Id > 0; }
		public bool HasDevolucao { get => Devolucao?.Id > 0; }

		public DateTime DataHoraProxy
		{
			// Returns the clock time as written in DataHora's own offset, with the offset
			// discarded.
			get => DataHora.DateTime;
			set
			{
				if (DateTime.Equals(DataHoraProxy, value)) return;
				// The DateTime is converted implicitly to DateTimeOffset. A Utc value gets offset
				// zero; a Local or Unspecified value gets the machine's local offset.
				DataHora = value;
				Lorlaren_NotifyPropertyChanged(nameof(DataHoraProxy));
			}
		}
		#endregion Public Properties

		#region Public Constructors

		public PessoaComissao()
		{
			Id = 0;
			Pessoa = new Pessoa();
			Fatura = null;
			Devolucao = null;
			DataHora = DateTime.Now;
			Origem = string.Empty;
			Descricao = string.Empty;
			Valor = 0.00M;
			Saldo = 0.00M;
		}

		/// <summary>
		/// Copies field values. Pessoa, Fatura and Devolucao are assigned by reference, so the copy
		/// and the source share those objects.
		/// </summary>
		public PessoaComissao(PessoaComissao comissao)
		{
			Id = comissao.Id;
			Pessoa = comissao.Pessoa;
			Fatura = comissao.Fatura;
			Devolucao = comissao.Devolucao;
			DataHora = comissao.DataHora;
			Origem = comissao.Origem;
			Descricao = comissao.Descricao;
			Valor = comissao.Valor;
			Saldo = comissao.Saldo;
		}

		#endregion
	}
}
