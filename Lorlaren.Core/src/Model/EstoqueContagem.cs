/*
 * Represents one stock count of a product lot in a depot. The counted Quantidade is compared with
 * EstoqueAnterior, and that difference drives a set of read-only values used for display and for
 * deciding whether the count can be applied. Derived values have no setters, so each input's
 * setter lists by hand every derived name that reads it and notifies those before its own name. A
 * new derived property must therefore be added to each setter it depends on. EstoqueProxy is an
 * attached Estoque used to forecast the resulting stock, and Produto's MultiploVenda and
 * CustoPrecoCompra feed the box-quantity and cost figures.
 */
namespace Lorlaren.Core.Model
{
	#region Usings

	using Newtonsoft.Json;

	using Lorlaren.Tools;

	using System;

	#endregion

	/// <summary>
	/// Classe de modelagem da tabela <cref>estoquecontagem.</cref>
	/// </summary>
	public sealed class EstoqueContagem : ModelBase
	{
		#region Campos

		private long id;
		private DateTimeOffset dataHora;
		private StatusContagem status;
		private long? estoqueMovId;
		private Deposito deposito;
		private Produto produto;
		private string lote;
		private decimal quantidade;
		private decimal estoqueAnterior;
		/// <summary>
		/// Quantity entered in boxes. It is independent of Quantidade and feeds only
		/// QuantidadeProxy.
		/// </summary>
		private decimal quantidadeCaixaProxy;
		private Estoque estoqueProxy;

		#endregion

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public long Id
		{
			get
			{
				return this.id;
			}

			set
			{
				if (this.id == value)
				{
					return;
				}

				this.id = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Id));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public DateTimeOffset DataHora
		{
			get
			{
				return this.dataHora;
			}

			set
			{
				if (DateTimeOffset.Equals(this.dataHora, value))
				{
					return;
				}

				this.dataHora = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.DataHoraProxy));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.DataHora));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public StatusContagem Status
		{
			get
			{
				return this.status;
			}

			set
			{
				if (this.status == value)
				{
					return;
				}

				this.status = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.EstoquePrevisto));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsProcessavel));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.StatusProxy));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Status));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public long? EstoqueMovId
		{
			get
			{
				return this.estoqueMovId;
			}

			set
			{
				if (Nullable.Equals(this.estoqueMovId, value))
				{
					return;
				}

				this.estoqueMovId = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.EstoqueMovId));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public Deposito Deposito
		{
			get
			{
				return this.deposito;
			}

			set
			{
				if (Equals(this.deposito, value))
				{
					return;
				}

				this.deposito = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Deposito));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public Produto Produto
		{
			get
			{
				return this.produto;
			}

			set
			{
				if (Equals(this.produto, value))
				{
					return;
				}

				this.produto = value;
				// These three derived values read Produto, so a product swap must refresh them.
				this.Lorlaren_NotifyPropertyChanged(nameof(this.QuantidadeProxy));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.QuantidadeCaixaProxy2));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.CustoDiferencaProxy));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Produto));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public string Lote
		{
			get
			{
				return this.lote;
			}

			set
			{
				if (string.Equals(this.lote, value, StringComparison.Ordinal))
				{
					return;
				}

				this.lote = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Lote));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public decimal Quantidade
		{
			get
			{
				return this.quantidade;
			}

			set
			{
				if (decimal.Equals(this.quantidade, value))
				{
					return;
				}

				this.quantidade = value;
				// Every derived value that reads Quantidade is listed here. QuantidadeProxy is
				// not, since it reads QuantidadeCaixaProxy instead.
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Diferenca));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsDestacado));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.EstoquePrevisto));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsProcessavel));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.CustoDiferencaProxy));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.QuantidadeCaixaProxy2));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Quantidade));
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public decimal EstoqueAnterior
		{
			get
			{
				return this.estoqueAnterior;
			}

			set
			{
				if (decimal.Equals(this.estoqueAnterior, value))
				{
					return;
				}

				this.estoqueAnterior = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Diferenca));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsDestacado));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.EstoquePrevisto));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsProcessavel));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.CustoDiferencaProxy));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.EstoqueAnterior));
			}
		}

		/// <summary>
		/// Propriedade somente leitura <para>Diferenca</para>.
		/// </summary>
		public decimal Diferenca
		{
			get
			{
				// Positive when more was counted than recorded: Quantidade 12 against
				// EstoqueAnterior 10 gives 2, and 8 against 10 gives −2.
				return this.Quantidade - this.EstoqueAnterior;
			}
		}

		/// <summary>
		/// Propriedade somente leitura <para>IsDestacado</para>.
		/// </summary>
		public bool IsDestacado
		{
			get
			{
				// True for any non-zero difference, in either direction.
				return this.Diferenca > decimal.Zero || this.Diferenca < decimal.Zero;
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public decimal QuantidadeCaixaProxy
		{
			get
			{
				return this.quantidadeCaixaProxy;
			}

			set
			{
				if (decimal.Equals(this.quantidadeCaixaProxy, value))
				{
					return;
				}

				this.quantidadeCaixaProxy = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.QuantidadeProxy));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.QuantidadeCaixaProxy));
			}
		}

		/// <summary>
		/// Propriedade somente leitura <para>QuantidadeProxy</para>.
		/// </summary>
		public decimal QuantidadeProxy
		{
			get
			{
				// QuantidadeCaixaProxy times MultiploVenda, e.g. 3 × 6 = 18. A null Produto makes
				// the multiplier zero, so the result is 0.
				return this.QuantidadeCaixaProxy * (this.Produto?.MultiploVenda ?? decimal.Zero);
			}
		}

		/// <summary>
		/// Propriedade somente leitura <para>QuantidadeCaixaProxy2</para>.
		/// </summary>
		public decimal QuantidadeCaixaProxy2
		{
			get
			{
				// The lifted comparison is false when Produto is null, and the > 0 test also keeps
				// a zero MultiploVenda out of the division. For example, Quantidade 24 with
				// MultiploVenda 6 gives 4, while a MultiploVenda of 0 gives 0 instead of a
				// DivideByZeroException.
				if (this.Produto?.MultiploVenda > decimal.Zero)
				{
					return this.Quantidade / this.Produto.MultiploVenda;
				}

				return decimal.Zero;
			}
		}

		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public Estoque EstoqueProxy
		{
			get
			{
				return this.estoqueProxy;
			}

			set
			{
				if (Equals(this.estoqueProxy, value))
				{
					return;
				}

				this.estoqueProxy = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.EstoquePrevisto));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.IsProcessavel));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.EstoqueProxy));
			}
		}

		/// <summary>
		/// Propriedade somente leitura <para>EstoquePrevisto</para>.
		/// </summary>
		public decimal EstoquePrevisto
		{
			get
			{
				// Only a pending count with an attached Estoque produces a forecast. Any other
				// status, or a missing EstoqueProxy, yields 0.
				if (this.Status != StatusContagem.Pendente || this.EstoqueProxy == null)
				{
					return decimal.Zero;
				}

				// Current stock plus the counted difference, e.g. 50 + (−5) = 45.
				return this.EstoqueProxy.Quantidade + this.Diferenca;
			}
		}

		/// <summary>
		/// Propriedade somente leitura <para>IsProcessavel</para>.
		/// </summary>
		public bool IsProcessavel
		{
			get
			{
				// The same preconditions as EstoquePrevisto apply, and the forecast must also
				// cover the reserved amount. A forecast of 50 + (−5) = 45 against Reservado 40 is
				// processable, but against Reservado 46 it is not.
				return this.Status == StatusContagem.Pendente
					&& this.EstoqueProxy != null
					&& this.EstoqueProxy.Quantidade + this.Diferenca >= this.EstoqueProxy.Reservado;
			}
		}

		/// <summary>
		/// Propriedade somente leitura <para>DataHoraProxy</para>.
		/// </summary>
		public string DataHoraProxy
		{
			get
			{
				// In this custom format, '/' and ':' are replaced by the current culture's date
				// and time separators, so the output depends on the thread culture.
				return this.DataHora.ToString("dd/MM/yyyy HH:mm");
			}
		}

		/// <summary>
		/// Propriedade somente leitura <para>StatusProxy</para>.
		/// </summary>
		public string StatusProxy
		{
			get
			{
				return Funcoes.GetEnumDescription(this.Status);
			}
		}

		/// <summary>
		/// Propriedade somente leitura <para>CustoDiferencaProxy</para>.
		/// </summary>
		public decimal CustoDiferencaProxy
		{
			get
			{
				// The difference valued at the product's CustoPrecoCompra, e.g. −2 × 15.50 =
				// −31.00. A null Produto gives 0.
				return this.Diferenca * (this.Produto?.CustoPrecoCompra ?? decimal.Zero);
			}
		}

		/// <summary>
		/// <see cref="EstoqueContagem"/> construtor padrão.
		/// </summary>
		public EstoqueContagem()
		{
			this.Id = 0;
			// DateTime.Now converts implicitly to a DateTimeOffset that carries the local offset.
			this.DataHora = DateTime.Now;
			this.Status = StatusContagem.Pendente;
			this.EstoqueMovId = null;
			// Deposito, Produto and Lote start null. Assigning null over a null field returns
			// early without notifying.
			this.Deposito = default(Deposito);
			this.Produto = default(Produto);
			this.Lote = default(string);
			this.Quantidade = decimal.Zero;
			this.EstoqueAnterior = decimal.Zero;
			this.QuantidadeCaixaProxy = decimal.Zero;
			this.EstoqueProxy = null;
		}
	}
}
