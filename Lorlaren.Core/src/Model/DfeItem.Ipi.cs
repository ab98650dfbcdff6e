/*
 * Holds the IPI data of one DfeItem as strings, decimals and an int. Each setter returns early
 * when the new value equals the stored one. Otherwise it stores the value and passes only its own
 * property name to Lorlaren_NotifyPropertyChanged. Unlike the Ii and ImpostoDevol groups, it does
 * not implement IObjetoPreenchido and has no IsPreenchido flag. No property is derived from
 * another, so changing BaseCalculo or Aliquota leaves Valor as it was. A copy constructor builds a
 * new group from an existing one.
 */
using System;
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
	/// <summary>
	/// Grupo do IPI
	/// </summary>
	public sealed class DfeItemIpi : ModelBase
	{
		/// <summary>
		/// Item do DFe (nfe, cte, mdfe)
		/// </summary>
		
		private DfeItem _dfeItem;

		
		private string _cst;

		
		private decimal _baseCalculo;

		
		private decimal _aliquota;

		
		private decimal _valor;

		
		private decimal _quantidadeUnidadeTributavel;

		
		private decimal _valorUnidadeTributavel;

		
		private string _classeEnquadramento;

		
		private string _codigoEnquadramento;

		
		private string _cnpjProdutor;

		
		private string _seloCodigo;

		
		private int _seloQuantidade;

		/// <summary>
		/// Item do DFe (nfe, cte, mdfe)
		/// </summary>
		public DfeItem DfeItem
		{
			get { return this._dfeItem; }
			set
			{
				if (Equals(this._dfeItem, value)) return;
				this._dfeItem = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.DfeItem));
			}
		}

		public string Cst
		{
			get { return this._cst; }
			set
			{
				// An ordinal comparison is case-sensitive, so changing "50" to " 50" or "a" to "A"
				// counts as a change. null and string.Empty differ, so the constructor's
				// string.Empty assignments notify.
				if (string.Equals(this._cst, value, StringComparison.Ordinal)) return;
				this._cst = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.Cst));
			}
		}

		public decimal BaseCalculo
		{
			get { return this._baseCalculo; }
			set
			{
				// A numeric comparison, so 100 and 100.00 are equal and the second assignment is
				// ignored, keeping the first scale.
				if (decimal.Equals(this._baseCalculo, value)) return;
				this._baseCalculo = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.BaseCalculo));
			}
		}

		public decimal Aliquota
		{
			get { return this._aliquota; }
			set
			{
				if (decimal.Equals(this._aliquota, value)) return;
				this._aliquota = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.Aliquota));
			}
		}

		public decimal Valor
		{
			get { return this._valor; }
			set
			{
				if (decimal.Equals(this._valor, value)) return;
				// Valor is stored as given and never computed here. Callers that change
				// BaseCalculo, Aliquota or the unit fields must set Valor themselves.
				this._valor = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.Valor));
			}
		}

		public decimal QuantidadeUnidadeTributavel
		{
			get { return this._quantidadeUnidadeTributavel; }
			set
			{
				if (decimal.Equals(this._quantidadeUnidadeTributavel, value)) return;
				this._quantidadeUnidadeTributavel = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.QuantidadeUnidadeTributavel));
			}
		}

		public decimal ValorUnidadeTributavel
		{
			get { return this._valorUnidadeTributavel; }
			set
			{
				if (decimal.Equals(this._valorUnidadeTributavel, value)) return;
				this._valorUnidadeTributavel = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.ValorUnidadeTributavel));
			}
		}

		public string ClasseEnquadramento
		{
			get { return this._classeEnquadramento; }
			set
			{
				if (string.Equals(this._classeEnquadramento, value, StringComparison.Ordinal)) return;
				this._classeEnquadramento = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.ClasseEnquadramento));
			}
		}

		public string CodigoEnquadramento
		{
			get { return this._codigoEnquadramento; }
			set
			{
				if (string.Equals(this._codigoEnquadramento, value, StringComparison.Ordinal)) return;
				this._codigoEnquadramento = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.CodigoEnquadramento));
			}
		}

		public string CnpjProdutor
		{
			get { return this._cnpjProdutor; }
			set
			{
				if (string.Equals(this._cnpjProdutor, value, StringComparison.Ordinal)) return;
				this._cnpjProdutor = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.CnpjProdutor));
			}
		}

		public string SeloCodigo
		{
			get { return this._seloCodigo; }
			set
			{
				if (string.Equals(this._seloCodigo, value, StringComparison.Ordinal)) return;
				this._seloCodigo = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.SeloCodigo));
			}
		}

		public int SeloQuantidade
		{
			get { return this._seloQuantidade; }
			set
			{
				// An unchanged count returns early, so the constructor's assignment of 0 to a
				// fresh field raises nothing.
				if (this._seloQuantidade == value) return;
				this._seloQuantidade = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.SeloQuantidade));
			}
		}

		public DfeItemIpi()
		{
			// The null and zero assignments match the field defaults and do not notify. Each
			// string.Empty assignment replaces a null field and does notify.
			this.DfeItem = null;
			this.Cst = string.Empty;
			this.BaseCalculo = 0;
			this.Aliquota = 0;
			this.Valor = 0;
			this.QuantidadeUnidadeTributavel = 0;
			this.ValorUnidadeTributavel = 0;
			this.ClasseEnquadramento = string.Empty;
			this.CodigoEnquadramento = string.Empty;
			this.CnpjProdutor = string.Empty;
			this.SeloCodigo = string.Empty;
			this.SeloQuantidade = 0;
		}

		/// <summary>
		/// Clona o objeto
		/// </summary>
		/// <param name="ipi">Grupo do IPI</param>
		public DfeItemIpi(DfeItemIpi ipi)
		{
			// Strings are immutable and decimals and ints are copied by value, so later changes to
			// ipi do not reach this copy; only the DfeItem reference is shared. A null ipi throws
			// NullReferenceException here.
			this.DfeItem = ipi.DfeItem;
			this.Cst = ipi.Cst;
			this.BaseCalculo = ipi.BaseCalculo;
			this.Aliquota = ipi.Aliquota;
			this.Valor = ipi.Valor;
			this.QuantidadeUnidadeTributavel = ipi.QuantidadeUnidadeTributavel;
			this.ValorUnidadeTributavel = ipi.ValorUnidadeTributavel;
			this.ClasseEnquadramento = ipi.ClasseEnquadramento;
			this.CodigoEnquadramento = ipi.CodigoEnquadramento;
			this.CnpjProdutor = ipi.CnpjProdutor;
			this.SeloCodigo = ipi.SeloCodigo;
			this.SeloQuantidade = ipi.SeloQuantidade;
		}
	}
}
