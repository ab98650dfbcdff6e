/*
 * Holds four decimal amounts for one DfeItem and reports through IsPreenchido whether any of them
 * is above zero. Each amount setter returns early on an equal value. Otherwise it stores the value
 * and passes IsPreenchido, then its own name, to Lorlaren_NotifyPropertyChanged, so anyone
 * watching the computed flag hears of every amount change. A copy constructor builds a new group
 * from an existing one.
 */
using System;
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
	/// <summary>
	/// Grupo do Imposto de Importacao
	/// </summary>
	public sealed class DfeItemIi : ModelBase, IObjetoPreenchido
	{
		/// <summary>
		/// Item do DFe (nfe, cte, mdfe)
		/// </summary>
		
		private DfeItem _dfeItem;

		
		private decimal _baseCalculo;

		
		private decimal _valor;

		
		private decimal _iof;

		
		private decimal _despesasAduaneiras;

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

		public decimal BaseCalculo
		{
			get { return this._baseCalculo; }
			set
			{
				// decimal.Equals compares numerically, so once 1.0 is stored, setting 1.00 returns
				// here and the stored value keeps the scale of 1.0.
				if (decimal.Equals(this._baseCalculo, value)) return;
				this._baseCalculo = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				Lorlaren_NotifyPropertyChanged(nameof(this.BaseCalculo));
			}
		}

		public decimal Valor
		{
			get { return this._valor; }
			set
			{
				if (decimal.Equals(this._valor, value)) return;
				this._valor = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				Lorlaren_NotifyPropertyChanged(nameof(this.Valor));
			}
		}

		public decimal Iof
		{
			get { return this._iof; }
			set
			{
				if (decimal.Equals(this._iof, value)) return;
				this._iof = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				Lorlaren_NotifyPropertyChanged(nameof(this.Iof));
			}
		}

		public decimal DespesasAduaneiras
		{
			get { return this._despesasAduaneiras; }
			set
			{
				if (decimal.Equals(this._despesasAduaneiras, value)) return;
				this._despesasAduaneiras = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				Lorlaren_NotifyPropertyChanged(nameof(this.DespesasAduaneiras));
			}
		}

		public bool IsPreenchido
		{
			// Only values strictly above zero count: with BaseCalculo at -5 and the other three at
			// 0, the result is false.
			get { return (this.BaseCalculo > 0) || (this.Valor > 0) || (this.Iof > 0) || (this.DespesasAduaneiras > 0); }
		}

		public DfeItemIi()
		{
			// The fields already start at null and zero, so these assignments hit the equality
			// checks and raise no notifications.
			this.DfeItem = null;
			this.BaseCalculo = 0;
			this.Valor = 0;
			this.Iof = 0;
			this.DespesasAduaneiras = 0;
		}

		/// <summary>
		/// Clona o objeto
		/// </summary>
		/// <param name="ii">Grupo do Imposto de Importacao</param>
		public DfeItemIi(DfeItemIi ii)
		{
			// The new group shares the same DfeItem reference as the source. A null ii throws
			// NullReferenceException here.
			this.DfeItem = ii.DfeItem;
			this.BaseCalculo = ii.BaseCalculo;
			this.Valor = ii.Valor;
			this.Iof = ii.Iof;
			this.DespesasAduaneiras = ii.DespesasAduaneiras;
		}
	}
}
