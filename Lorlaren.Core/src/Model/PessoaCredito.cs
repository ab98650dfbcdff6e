/*
 * Holds a signed credit or debit amount for a Pessoa under an IdEmpresa. It has optional links to
 * a Devolucao or a DevolucaoFornecedor, and a list of PessoaCreditoCentroCusto items that divide
 * the amount by percentage across CentroCusto records. Setters skip equal values and otherwise
 * call Lorlaren_NotifyPropertyChanged, also naming derived properties. Each item points back to a
 * PessoaCredito and computes its share from that parent's Valor on every read. The caller must
 * keep the list and these back-references in step.
 */
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model
{
	public sealed class PessoaCredito : ModelBase
	{
		#region Private Fields

		private long _id;
		private int _idEmpresa;
		private Pessoa _pessoa;
		private FaturaTipo _tipo;
		private DateTimeOffset _dataHora;
		private decimal _valor;
		private string _descricao;
		private Devolucao _devolucao;
		private DevolucaoFornecedor _devolucaoFornecedor;
		private List<PessoaCreditoCentroCusto> _centrosCusto;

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

		public int IdEmpresa
		{
			get => _idEmpresa;
			set
			{
				if (_idEmpresa == value) return;
				_idEmpresa = value;
				Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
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

		public FaturaTipo Tipo
		{
			get => _tipo;
			set
			{
				if (_tipo == value) return;
				_tipo = value;
				Lorlaren_NotifyPropertyChanged(nameof(Tipo));
			}
		}

		public DateTimeOffset DataHora
		{
			get => _dataHora;
			set
			{
				if (DateTimeOffset.Equals(_dataHora, value)) return;
				_dataHora = value;
				Lorlaren_NotifyPropertyChanged(nameof(DataHora));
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

		public DevolucaoFornecedor DevolucaoFornecedor
		{
			get => _devolucaoFornecedor;
			set
			{
				if (Equals(_devolucaoFornecedor, value)) return;
				_devolucaoFornecedor = value;
				Lorlaren_NotifyPropertyChanged(nameof(DevolucaoFornecedor));
			}
		}

		public List<PessoaCreditoCentroCusto> CentrosCusto
		{
			get => _centrosCusto;
			set
			{
				if (Equals(_centrosCusto, value)) return;
				_centrosCusto = value;
				Lorlaren_NotifyPropertyChanged(nameof(CentrosCusto));
			}
		}





		/// <summary>
		/// Valor is split by sign. 120 gives Credito 120 and Debito 0. -30 gives Credito 0 and
		/// Debito -30.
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
		/// True only for a non-null Devolucao whose Id is above zero. DevolucaoFornecedor has no
		/// such flag.
		/// </summary>
		public bool HasDevolucao { get => Devolucao?.Id > 0; }

		#endregion Public Properties

		#region Public Constructors

		public PessoaCredito()
		{
			Id = 0;
			IdEmpresa = 0;
			Pessoa = new Pessoa();
			Tipo = FaturaTipo.ContasReceber;
			DataHora = DateTime.Now;
			Valor = 0.00M;
			Descricao = string.Empty;
			Devolucao = null;
			DevolucaoFornecedor = null;
			// The list starts empty rather than null, so callers can add items straight away.
			CentrosCusto = new List<PessoaCreditoCentroCusto>();
		}

		/// <summary>
		/// Shallow copy. Pessoa, both return links and the CentrosCusto list are shared by
		/// reference, so adding an item to or removing one from the list on either object shows in
		/// both. The items keep whatever Credito they already reference.
		/// </summary>
		public PessoaCredito(PessoaCredito credito)
		{
			Id = credito.Id;
			IdEmpresa = credito.IdEmpresa;
			Pessoa = credito.Pessoa;
			Tipo = credito.Tipo;
			DataHora = credito.DataHora;
			Valor = credito.Valor;
			Descricao = credito.Descricao;
			Devolucao = credito.Devolucao;
			DevolucaoFornecedor = credito.DevolucaoFornecedor;
			CentrosCusto = credito.CentrosCusto;
		}

		#endregion
	}


	public sealed class PessoaCreditoCentroCusto : ModelBase
	{
		#region Private Fields

		private PessoaCredito _credito;
		private CentroCusto _centroCusto;
		private decimal _porcentagem;

		#endregion Private Fields

		#region Public Properties

		public PessoaCredito Credito
		{
			get => _credito;
			set
			{
				if (Equals(_credito, value)) return;
				_credito = value;
				// Valor depends on the parent, so replacing the parent announces Valor as well.
				Lorlaren_NotifyPropertyChanged(nameof(Valor));
				Lorlaren_NotifyPropertyChanged(nameof(Credito));
			}
		}

		public CentroCusto CentroCusto
		{
			get => _centroCusto;
			set
			{
				if (Equals(_centroCusto, value)) return;
				_centroCusto = value;
				Lorlaren_NotifyPropertyChanged(nameof(CentroCusto));
			}
		}

		public decimal Porcentagem
		{
			get => _porcentagem;
			set
			{
				if (decimal.Equals(_porcentagem, value)) return;
				_porcentagem = value;
				Lorlaren_NotifyPropertyChanged(nameof(Valor));
				Lorlaren_NotifyPropertyChanged(nameof(Porcentagem));
			}
		}

		#endregion Public Properties

		#region Proxy Properties

		/// <summary>
		/// Recomputed on each read. Funcoes.ForcaPositivo is applied to the parent's Valor, and the
		/// result is scaled by Porcentagem read as a percent: a result of 200 with Porcentagem 25
		/// gives 200 * 0.25 = 50. Throws NullReferenceException while Credito is null. Changing
		/// Credito.Valor on the parent raises no notification for this Valor; only replacing
		/// Credito or Porcentagem does.
		/// </summary>
		public decimal Valor => Funcoes.ForcaPositivo(Credito.Valor) * (Porcentagem / 100);
		#endregion Proxy Properties

		#region Public Constructors

		/// <summary>
		/// Credito starts null, so Valor cannot be read until a parent is assigned.
		/// </summary>
		public PessoaCreditoCentroCusto()
		{
			Credito = null;
			CentroCusto = null;
			Porcentagem = 0;
		}

		#endregion
	}
}
