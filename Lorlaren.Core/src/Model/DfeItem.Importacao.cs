/*
 * Holds the import declaration data for one DfeItem, together with a list of its
 * DfeItemImportacaoAdicao entries. Every setter returns early when the value equals the stored
 * one. Otherwise it stores the value and passes the property name to
 * Lorlaren_NotifyPropertyChanged. The constructor fills every property with a starting value, so
 * strings are empty rather than null and Adicoes is an empty list. Unlike the tax groups next to
 * it, this class has no copy constructor and no IsPreenchido flag.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model
{
	/// <summary>
	/// Grupo do DI - onde conterá as informações referentes à Declaração de Importação
	/// </summary>
	public sealed class DfeItemImportacao : ModelBase
	{
		/// <summary>
		/// Item do DFe (nfe, cte, mdfe)
		/// </summary>
		
		private DfeItem _dfeItem;

		
		private string _numeroDocumento;

		
		private DateTime _dataRegistroDocumento;

		
		private string _localDesembaraco;

		
		private UnidadeFederativa _ufDesembaraco;

		
		private DateTime _dataDesembaraco;

		
		private DfeTipoTransporteInternacional _tipoTransporteInternacional;

		
		private decimal _valorAfrmm;

		
		private DfeTipoIntermediacao _tipoIntermediacao;

		
		private string _cnpjAdquirente;

		
		private UnidadeFederativa _ufAdquirente;

		
		private string _codigoExportador;

		
		private List<DfeItemImportacaoAdicao> _adicoes;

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

		public string NumeroDocumento
		{
			get { return this._numeroDocumento; }
			set
			{
				// An ordinal comparison matches exact characters, so changing "abc" to "ABC"
				// counts as a change and notifies. null and string.Empty are also treated as
				// different values.
				if (string.Equals(this._numeroDocumento, value, StringComparison.Ordinal)) return;
				this._numeroDocumento = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.NumeroDocumento));
			}
		}

		public DateTime DataRegistroDocumento
		{
			get { return this._dataRegistroDocumento; }
			set
			{
				// DateTime.Equals compares ticks only, so the same instant carrying a different
				// DateTimeKind is treated as unchanged and raises nothing.
				if (DateTime.Equals(this._dataRegistroDocumento, value)) return;
				this._dataRegistroDocumento = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.DataRegistroDocumento));
			}
		}

		public string LocalDesembaraco
		{
			get { return this._localDesembaraco; }
			set
			{
				if (string.Equals(this._localDesembaraco, value, StringComparison.Ordinal)) return;
				this._localDesembaraco = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.LocalDesembaraco));
			}
		}

		public UnidadeFederativa UfDesembaraco
		{
			get { return this._ufDesembaraco; }
			set
			{
				if (this._ufDesembaraco == value) return;
				this._ufDesembaraco = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.UfDesembaraco));
			}
		}

		public DateTime DataDesembaraco
		{
			get { return this._dataDesembaraco; }
			set
			{
				if (DateTime.Equals(this._dataDesembaraco, value)) return;
				this._dataDesembaraco = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.DataDesembaraco));
			}
		}

		public DfeTipoTransporteInternacional TipoTransporteInternacional
		{
			get { return this._tipoTransporteInternacional; }
			set
			{
				if (this._tipoTransporteInternacional == value) return;
				this._tipoTransporteInternacional = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.TipoTransporteInternacional));
			}
		}

		public decimal ValorAfrmm
		{
			get { return this._valorAfrmm; }
			set
			{
				// This is a numeric comparison, so 10 and 10.00 are equal and the second
				// assignment is ignored.
				if (decimal.Equals(this._valorAfrmm, value)) return;
				this._valorAfrmm = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.ValorAfrmm));
			}
		}

		public DfeTipoIntermediacao TipoIntermediacao
		{
			get { return this._tipoIntermediacao; }
			set
			{
				if (this._tipoIntermediacao == value) return;
				this._tipoIntermediacao = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.TipoIntermediacao));
			}
		}

		public string CnpjAdquirente
		{
			get { return this._cnpjAdquirente; }
			set
			{
				if (string.Equals(this._cnpjAdquirente, value, StringComparison.Ordinal)) return;
				this._cnpjAdquirente = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.CnpjAdquirente));
			}
		}

		public UnidadeFederativa UfAdquirente
		{
			get { return this._ufAdquirente; }
			set
			{
				if (this._ufAdquirente == value) return;
				this._ufAdquirente = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.UfAdquirente));
			}
		}

		public string CodigoExportador
		{
			get { return this._codigoExportador; }
			set
			{
				if (string.Equals(this._codigoExportador, value, StringComparison.Ordinal)) return;
				this._codigoExportador = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.CodigoExportador));
			}
		}

		public List<DfeItemImportacaoAdicao> Adicoes
		{
			get { return this._adicoes; }
			set
			{
				// For a List this is reference equality. Assigning a different list with the same
				// items still notifies, while Add or Remove on the current list bypass this setter
				// and raise nothing here.
				if (Equals(this._adicoes, value)) return;
				this._adicoes = value;
				Lorlaren_NotifyPropertyChanged(nameof(this.Adicoes));
			}
		}

		public DfeItemImportacao()
		{
			this.DfeItem = null;
			// The string fields start as null, so setting string.Empty does change them and does
			// raise a notification, unlike the null and zero assignments.
			this.NumeroDocumento = string.Empty;
			// DateTime.Today is read when the object is built, so both dates default to local
			// midnight of the day of creation.
			this.DataRegistroDocumento = DateTime.Today;
			this.LocalDesembaraco = string.Empty;
			this.UfDesembaraco = UnidadeFederativa.SP;
			this.DataDesembaraco = DateTime.Today;
			this.TipoTransporteInternacional = DfeTipoTransporteInternacional.Aerea;
			this.ValorAfrmm = 0;
			this.TipoIntermediacao = DfeTipoIntermediacao.ContaPropria;
			this.CnpjAdquirente = string.Empty;
			this.UfAdquirente = UnidadeFederativa.SP;
			this.CodigoExportador = string.Empty;
			// Adicoes is therefore non-null after construction. Adding an entry to it does not set
			// that entry's DfeItemImportacao; the entry's own property holds that link.
			this.Adicoes = new List<DfeItemImportacaoAdicao>();
		}
	}
}
