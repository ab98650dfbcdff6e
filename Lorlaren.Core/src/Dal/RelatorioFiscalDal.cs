/*
 * Defines a bindable row for grouped fiscal reports and a thin access class that fetches such rows
 * from the PostgreSQL ADO implementation. NotaPropriaAgrupado stores each amount behind a setter
 * that does nothing when the value is unchanged. Otherwise the setter raises change notifications
 * through ModelBase, including for the computed TotalProdutos and Total that depend on that
 * amount. RelatorioFiscalDal picks its implementation once at construction and forwards
 * ListarAgrupado unchanged.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
	/// <summary>
	/// Only the stored fields raise notifications themselves. TotalProdutos and Total have no
	/// setters and are announced by the setters of the amounts they read.
	/// </summary>
	public sealed class NotaPropriaAgrupado : ModelBase
    {
		private long _Id;
		private string _Nome;
		private decimal _QuantidadeOperacao;
		private decimal _QuantidadeItem;
		private decimal _Bruto;
		private decimal _Desconto;
		private decimal _Frete;
		private decimal _Seguro;
		private decimal _Despesa;
		private decimal _Icms;
		private decimal _IcmsSt;
		private decimal _Ipi;
		private decimal _Pis;
		private decimal _Cofins;
		public long Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if (this._Id == value)
				{
					return;
				}
				this._Id = value;
				base.Lorlaren_NotifyPropertyChanged("Id");
			}
		}
		public string Nome
		{
			get
			{
				return this._Nome;
			}
			set
			{
				// string.Equals treats two nulls as equal, so assigning null over null raises
				// nothing.
				if (string.Equals(this._Nome, value))
				{
					return;
				}
				this._Nome = value;
				base.Lorlaren_NotifyPropertyChanged("Nome");
			}
		}
		public decimal QuantidadeOperacao
		{
			get
			{
				return this._QuantidadeOperacao;
			}
			set
			{
				if (decimal.Equals(this._QuantidadeOperacao, value))
				{
					return;
				}
				this._QuantidadeOperacao = value;
				base.Lorlaren_NotifyPropertyChanged("QuantidadeOperacao");
			}
		}
		public decimal QuantidadeItem
		{
			get
			{
				return this._QuantidadeItem;
			}
			set
			{
				if (decimal.Equals(this._QuantidadeItem, value))
				{
					return;
				}
				this._QuantidadeItem = value;
				base.Lorlaren_NotifyPropertyChanged("QuantidadeItem");
			}
		}
		public decimal Bruto
		{
			get
			{
				return this._Bruto;
			}
			set
			{
				if (decimal.Equals(this._Bruto, value))
				{
					return;
				}
				this._Bruto = value;
				// Bruto feeds TotalProdutos and, through it, Total, so both dependents are
				// notified along with Bruto itself.
				base.Lorlaren_NotifyPropertyChanged("TotalProdutos");
				base.Lorlaren_NotifyPropertyChanged("Total");
				base.Lorlaren_NotifyPropertyChanged("Bruto");
			}
		}
		public decimal Desconto
		{
			get
			{
				return this._Desconto;
			}
			set
			{
				if (decimal.Equals(this._Desconto, value))
				{
					return;
				}
				this._Desconto = value;
				base.Lorlaren_NotifyPropertyChanged("TotalProdutos");
				base.Lorlaren_NotifyPropertyChanged("Total");
				base.Lorlaren_NotifyPropertyChanged("Desconto");
			}
		}
		public decimal TotalProdutos
		{
			get
			{
				// For example, Bruto 100 with Desconto 10 gives 90.
				return this.Bruto - this.Desconto;
			}
		}
		public decimal Frete
		{
			get
			{
				return this._Frete;
			}
			set
			{
				if (decimal.Equals(this._Frete, value))
				{
					return;
				}
				this._Frete = value;
				// Frete, Seguro, Despesa, IcmsSt and Ipi enter Total directly, so their setters
				// notify Total but not TotalProdutos.
				base.Lorlaren_NotifyPropertyChanged("Total");
				base.Lorlaren_NotifyPropertyChanged("Frete");
			}
		}
		public decimal Seguro
		{
			get
			{
				return this._Seguro;
			}
			set
			{
				if (decimal.Equals(this._Seguro, value))
				{
					return;
				}
				this._Seguro = value;
				base.Lorlaren_NotifyPropertyChanged("Total");
				base.Lorlaren_NotifyPropertyChanged("Seguro");
			}
		}
		public decimal Despesa
		{
			get
			{
				return this._Despesa;
			}
			set
			{
				if (decimal.Equals(this._Despesa, value))
				{
					return;
				}
				this._Despesa = value;
				base.Lorlaren_NotifyPropertyChanged("Total");
				base.Lorlaren_NotifyPropertyChanged("Despesa");
			}
		}
		public decimal Icms
		{
			get
			{
				return this._Icms;
			}
			set
			{
				if (decimal.Equals(this._Icms, value))
				{
					return;
				}
				this._Icms = value;
				// Icms, Pis and Cofins are not part of Total, so their setters notify only their
				// own name. Adding one of them to Total would need a Total notification in its
				// setter too.
				base.Lorlaren_NotifyPropertyChanged("Icms");
			}
		}
		public decimal IcmsSt
		{
			get
			{
				return this._IcmsSt;
			}
			set
			{
				if (decimal.Equals(this._IcmsSt, value))
				{
					return;
				}
				this._IcmsSt = value;
				base.Lorlaren_NotifyPropertyChanged("Total");
				base.Lorlaren_NotifyPropertyChanged("IcmsSt");
			}
		}
		public decimal Ipi
		{
			get
			{
				return this._Ipi;
			}
			set
			{
				if (decimal.Equals(this._Ipi, value))
				{
					return;
				}
				this._Ipi = value;
				base.Lorlaren_NotifyPropertyChanged("Total");
				base.Lorlaren_NotifyPropertyChanged("Ipi");
			}
		}
		public decimal Pis
		{
			get
			{
				return this._Pis;
			}
			set
			{
				if (decimal.Equals(this._Pis, value))
				{
					return;
				}
				this._Pis = value;
				base.Lorlaren_NotifyPropertyChanged("Pis");
			}
		}
		public decimal Cofins
		{
			get
			{
				return this._Cofins;
			}
			set
			{
				if (decimal.Equals(this._Cofins, value))
				{
					return;
				}
				this._Cofins = value;
				base.Lorlaren_NotifyPropertyChanged("Cofins");
			}
		}
		public decimal Total
		{
			get
			{
				// Adds IcmsSt and Ipi but not Icms, Pis or Cofins. For example, TotalProdutos 90,
				// Frete 5, Seguro 0, Despesa 2, IcmsSt 0 and Ipi 3 give 100.
				return this.TotalProdutos + this.Frete + this.Seguro + this.Despesa + this.IcmsSt + this.Ipi;
			}
		}
	}
	public sealed class RelatorioFiscalDal : ClasseDal
	{
		private Lorlaren.Core.Dal.Ado.IRelatorioFiscalAdo _IRelatorioFiscalAdo;
		/// <summary>
		/// Unlike the commercial and financial report Dal classes, this one fails with
		/// ArgumentException when ModeloDatabase is unsupported.
		/// </summary>
		public RelatorioFiscalDal(Conexao conexao) : base(conexao)
		{
			if (this._Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
			{
				this._IRelatorioFiscalAdo = new RelatorioFiscalAdoPg(this._Conexao);
				return;
			}
			throw new ArgumentException();
		}
		/// <summary>
		/// Forwards the grouping, document models, period filter and each filter object unchanged.
		/// No null or range checks are done here.
		/// </summary>
		public List<NotaPropriaAgrupado> ListarAgrupado(RelatorioFiscalAgrupador agrupador, Empresa empresa, DfeModelo[] modelos, DfePeriodoFiltro periodo, DateTime datai, DateTime dataf, Pessoa pessoa, GrupoPessoa grupopessoa, Marca marca, Departamento departamento, Produto produto, GrupoProduto grupoproduto)
		{
			return this._IRelatorioFiscalAdo.ListarAgrupado(agrupador, empresa, modelos, periodo, datai, dataf, pessoa, grupopessoa, marca, departamento, produto, grupoproduto);
		}
	}
}
