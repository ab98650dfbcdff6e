/*
 * Describes one adição entry of an import declaration, linked to its parent DfeItemImportacao.
 * DfeItem and NumeroDocumento are not stored here; they are read through the parent, so both are
 * null while no parent is set. Setting the parent passes the two derived names and then
 * DfeItemImportacao to Lorlaren_NotifyPropertyChanged, so bindings refresh all three. The
 * remaining setters skip equal values and notify only their own name.
 */
using System;

namespace Lorlaren.Core.Model
{
	/// <summary>
	/// Grupo de Adicoes
	/// </summary>
	public sealed class DfeItemImportacaoAdicao : ModelBase
	{
		/// <summary>
		/// Grupo da Declaracao de Importacao
		/// </summary>
		
		private DfeItemImportacao _dfeItemImportacao;

		
		private int _numeroAdicao;

		
		private int _sequencial;

		
		private string _codigoFabricante;

		
		private decimal _valorDescontoDi;

		
		private string _numeroDrawback;

		/// <summary>
		/// Grupo da Declaracao de Importacao
		/// </summary>
		public DfeItemImportacao DfeItemImportacao
		{
			get { return this._dfeItemImportacao; }
			set
			{
				// Linking to a parent here does not add this entry to that parent's Adicoes list;
				// callers keep both sides in step.
				if (Equals(this._dfeItemImportacao, value)) return;
				this._dfeItemImportacao = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.DfeItem));
				Lorlaren_NotifyPropertyChanged(nameof(this.NumeroDocumento));
				Lorlaren_NotifyPropertyChanged(nameof(this.DfeItemImportacao));
			}
		}

		public DfeItem DfeItem
		{
			// The null-conditional operator returns null instead of throwing when there is no
			// parent.
			get { return this.DfeItemImportacao?.DfeItem; }
		}

		public string NumeroDocumento
		{
			get { return this.DfeItemImportacao?.NumeroDocumento; }
		}

		public int NumeroAdicao
		{
			get { return this._numeroAdicao; }
			set
			{
				if (this._numeroAdicao == value) return;
				this._numeroAdicao = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.NumeroAdicao));
			}
		}

		public int Sequencial
		{
			get { return this._sequencial; }
			set
			{
				if (this._sequencial == value) return;
				this._sequencial = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.Sequencial));
			}
		}

		public string CodigoFabricante
		{
			get { return this._codigoFabricante; }
			set
			{
				if (string.Equals(this._codigoFabricante, value, StringComparison.Ordinal)) return;
				this._codigoFabricante = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.CodigoFabricante));
			}
		}

		public decimal ValorDescontoDI
		{
			get { return this._valorDescontoDi; }
			set
			{
				if (decimal.Equals(this._valorDescontoDi, value)) return;
				this._valorDescontoDi = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.ValorDescontoDI));
			}
		}

		public string NumeroDrawback
		{
			get { return this._numeroDrawback; }
			set
			{
				if (string.Equals(this._numeroDrawback, value, StringComparison.Ordinal)) return;
				this._numeroDrawback = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.NumeroDrawback));
			}
		}

		public DfeItemImportacaoAdicao()
		{
			// null and 0 match the field defaults and raise nothing. The string.Empty assignments
			// do notify, because those fields start as null.
			this.DfeItemImportacao = null;
			this.NumeroAdicao = 0;
			this.Sequencial = 0;
			this.CodigoFabricante = string.Empty;
			this.ValorDescontoDI = 0;
			this.NumeroDrawback = string.Empty;
		}
	}
}
