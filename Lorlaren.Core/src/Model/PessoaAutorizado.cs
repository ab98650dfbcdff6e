/*
 * Holds one person authorized under a Pessoa, with contact data and a validity window from Inicio
 * to Fim. Each setter returns early when the new value equals the stored one, and otherwise calls
 * Lorlaren_NotifyPropertyChanged with the property's name. Inicio and Fim also announce Status,
 * which has no field and is computed on every read. Clonar overwrites this instance from another
 * one and returns the same instance.
 */
using Lorlaren.Tools;
using System;
using System.Text.Json.Serialization;

namespace Lorlaren.Core.Model
{
	public sealed class PessoaAutorizado : ModelBase
	{
		#region Private Fields

		private long _id;
		private Pessoa _pessoa;
		private string _nome;
		private string _cpf;
		private DateTime _inicio;
		private DateTime _fim;
		private string _telefone;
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

		public string Cpf
		{
			get => _cpf;
			set
			{
				if (string.Equals(_cpf, value)) return;
				_cpf = value;
				Lorlaren_NotifyPropertyChanged(nameof(Cpf));
			}
		}

		public DateTime Inicio
		{
			get => _inicio;
			set
			{
				if (DateTime.Equals(_inicio, value)) return;
				_inicio = value;
				Lorlaren_NotifyPropertyChanged(nameof(Status));
				Lorlaren_NotifyPropertyChanged(nameof(Inicio));
			}
		}

		public DateTime Fim
		{
			get => _fim;
			set
			{
				if (DateTime.Equals(_fim, value)) return;
				_fim = value;
				Lorlaren_NotifyPropertyChanged(nameof(Status));
				Lorlaren_NotifyPropertyChanged(nameof(Fim));
			}
		}

		public string Telefone
		{
			get => _telefone;
			set
			{
				if (string.Equals(_telefone, value)) return;
				_telefone = value;
				Lorlaren_NotifyPropertyChanged(nameof(Telefone));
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

		public AtivoInativo Status
		{
			get
			{
				// Only the date parts are compared, so both ends are inclusive. With Inicio on the
				// 10th and Fim on the 20th, Status is Ativo from the 10th through the 20th and
				// Inativo on the 21st. If Fim falls before Inicio, no day matches. DateTime.Today
				// is read on every get, so Status can change as the days pass with no setter
				// running and no notification sent.
				if (Inicio.Date <= DateTime.Today && Fim.Date >= DateTime.Today)
					return AtivoInativo.Ativo;
				return AtivoInativo.Inativo;
			}
		}

		#endregion Public Properties

		#region Public Constructors

		public PessoaAutorizado()
		{
			Id = 0;
			Pessoa = new Pessoa();
			Nome = string.Empty;
			Cpf = string.Empty;
			// Both ends start at the current moment, so a newly built instance reports Ativo on
			// the day it is created.
			Inicio = DateTime.Now;
			Fim = DateTime.Now;
			Telefone = string.Empty;
			Observacao = string.Empty;
		}

		#endregion Public Constructors

		#region Public Methods

		/// <summary>
		/// Copies into this object instead of creating a new one. Pessoa is assigned by reference,
		/// so both objects share it. A null argument throws NullReferenceException on the first
		/// read.
		/// </summary>
		public PessoaAutorizado Clonar(PessoaAutorizado pessoaAutorizado)
		{
			Id = pessoaAutorizado.Id;
			Pessoa = pessoaAutorizado.Pessoa;
			Nome = pessoaAutorizado.Nome;
			Cpf = pessoaAutorizado.Cpf;
			Inicio = pessoaAutorizado.Inicio;
			Fim = pessoaAutorizado.Fim;
			Telefone = pessoaAutorizado.Telefone;
			Observacao = pessoaAutorizado.Observacao;
			return this;
		}

		#endregion Public Methods
	}
}
