/*
 * Holds the stock of one product lot in one depot: a quantity and a reserved amount, with the free
 * balance derived from them. Setters skip unchanged values. The two amount setters notify Saldo
 * before their own name, because Saldo has no setter of its own.
 */
namespace Lorlaren.Core.Model
{
	#region Usings

	using Newtonsoft.Json;

	using System;

	#endregion
	
	#region Doc

	/// <summary>
	/// Classe de modelagem da tabela <cref>estoque.</cref>
	/// </summary>

	#endregion

	public sealed class Estoque : ModelBase
	{
		#region Campos

		private Deposito deposito;
		private Produto produto;
		private string lote;
		/// <summary>
		/// Neither amount is range-checked here, so Saldo can come out negative, e.g. 2 − 5 = −3.
		/// </summary>
		private decimal quantidade;
		private decimal reservado;

		#endregion

		#region Propriedades
		
		/// <summary> 
		/// Obtém ou define <see cref="Deposito"/>.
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
		/// Obtém ou define <see cref="Produto"/>.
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
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Produto));
			}
		}
		
		/// <summary> 
		/// Obtém ou define o lote.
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
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Saldo));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Quantidade));
			}
		}
		
		/// <summary> 
		/// Obtém ou define 
		/// </summary>
		public decimal Reservado
		{
			get
			{
				return this.reservado;
			}

			set
			{
				if (decimal.Equals(this.reservado, value))
				{
					return;
				}

				this.reservado = value;
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Saldo));
				this.Lorlaren_NotifyPropertyChanged(nameof(this.Reservado));
			}
		}
		
		public decimal Saldo
			{
				get
				{
					// Saldo is computed on every read, e.g. Quantidade 10 and Reservado 3 give 7.
					return this.Quantidade - this.Reservado;
				}
			}

		#endregion
		#region Construtor e destrutor

		/// <summary>
		/// <see cref="Estoque"/> construtor padrão.
		/// </summary>
		public Estoque()
		{
			// New Deposito and Produto instances keep both references non-null. The zero amounts
			// equal the fields' defaults, so those two assignments return early without notifying.
			this.Deposito = new Deposito();
			this.Produto = new Produto();
			this.Lote = string.Empty;
			this.Quantidade = decimal.Zero;
			this.Reservado = decimal.Zero;
		}

		#endregion
	}
}
