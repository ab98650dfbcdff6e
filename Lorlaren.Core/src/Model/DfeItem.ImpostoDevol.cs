/*
 * Holds a returned percentage and IPI amount for one DfeItem, and reports through IsPreenchido
 * whether either of them is above zero. The setters skip equal values and otherwise notify
 * IsPreenchido before their own name. A copy constructor builds a new group from an existing one.
 */
using System;
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
	/// <summary>
	/// Grupo do Imposto Devolvido
	/// </summary>
	public sealed class DfeItemImpostoDevol : ModelBase, IObjetoPreenchido
	{
		/// <summary>
		/// Item do DFe (nfe, cte, mdfe)
		/// </summary>
		
		private DfeItem _dfeItem;

		
		private decimal _percentualDevolvido;

		
		private decimal _ipiDevolvidoValor;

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

		public decimal PercentualDevolvido
		{
			get { return this._percentualDevolvido; }
			set
			{
				if (decimal.Equals(this._percentualDevolvido, value)) return;
				this._percentualDevolvido = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				Lorlaren_NotifyPropertyChanged(nameof(this.PercentualDevolvido));
			}
		}

		public decimal IpiDevolvidoValor
		{
			get { return this._ipiDevolvidoValor; }
			set
			{
				if (decimal.Equals(this._ipiDevolvidoValor, value)) return;
				this._ipiDevolvidoValor = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.IsPreenchido));
				Lorlaren_NotifyPropertyChanged(nameof(this.IpiDevolvidoValor));
			}
		}

		public bool IsPreenchido
		{
			// A percentage of 0 with an amount of 12.50 still counts as filled. Negative values
			// count as empty.
			get { return (this.PercentualDevolvido > 0) || (this.IpiDevolvidoValor > 0); }
		}

		public DfeItemImpostoDevol()
		{
			this.DfeItem = null;
			this.PercentualDevolvido = 0;
			this.IpiDevolvidoValor = 0;
		}

		/// <summary>
		/// Clona o objeto
		/// </summary>
		/// <param name="devol">Grupo do Imposto Devolvido</param>
		public DfeItemImpostoDevol(DfeItemImpostoDevol devol)
		{
			// The copy shares the source's DfeItem reference. A null devol throws
			// NullReferenceException here.
			this.DfeItem = devol.DfeItem;
			this.PercentualDevolvido = devol.PercentualDevolvido;
			this.IpiDevolvidoValor = devol.IpiDevolvidoValor;
		}
	}
}
