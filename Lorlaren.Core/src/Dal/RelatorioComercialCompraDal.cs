/*
 * Defines a grouped purchase-report row and a data-access class that returns lists of these rows.
 * The row keeps its amounts in fields whose setters raise change notifications, and it computes
 * its totals from those amounts on each read instead of storing them. The DAL picks the PostgreSQL
 * ADO implementation from the connection configuration and passes every filter straight to that
 * implementation's ListarCompras, adding no logic of its own.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Tools;
using Npgsql;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Every setter returns early when the value is unchanged, so notifications fire only on a real
    /// change. Setters of amounts that feed a computed total also raise notifications for each
    /// total that depends on them, so bound views refresh those totals.
    /// </summary>
    public sealed class NotaTerceiroAgrupado : ModelBase
    {
        /// <summary>
        /// Equals compares arrays by reference, so assigning a new array with the same contents
        /// still counts as a change and raises a notification.
        /// </summary>
        long[] _id;

        public long[] Id
        {
            get { return _id; }
            set { if (Equals(_id, value)) return; this._id = value; this.Lorlaren_NotifyPropertyChanged(nameof(Id)); }
        }

        string _nome;

        public string Nome
        {
            get { return _nome; }
            set { if (String.Equals(_nome, value, StringComparison.Ordinal)) return; this._nome = value; this.Lorlaren_NotifyPropertyChanged(nameof(Nome)); }
        }

        decimal _quantidadeOperacao;

        public decimal QuantidadeOperacao
        {
            get { return _quantidadeOperacao; }
            set { if (Decimal.Equals(_quantidadeOperacao, value)) return; this._quantidadeOperacao = value; this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeOperacao)); }
        }

        decimal _quantidadeItem;

        public decimal QuantidadeItem
        {
            get { return _quantidadeItem; }
            set { if (Decimal.Equals(_quantidadeItem, value)) return; this._quantidadeItem = value; this.Lorlaren_NotifyPropertyChanged(nameof(QuantidadeItem)); }
        }

        decimal _bruto;

        public decimal Bruto
        {
            get { return _bruto; }
            // Bruto and Desconto feed TotalProdutos and, through it, Total and TotalGeral, so all
            // three are notified along with the property itself.
            set { if (Decimal.Equals(_bruto, value)) return; this._bruto = value; this.Lorlaren_NotifyPropertyChanged(nameof(TotalProdutos)); this.Lorlaren_NotifyPropertyChanged(nameof(Total)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalGeral)); this.Lorlaren_NotifyPropertyChanged(nameof(Bruto)); }
        }

        decimal _desconto;

        public decimal Desconto
        {
            get { return _desconto; }
            set { if (Decimal.Equals(_desconto, value)) return; this._desconto = value; this.Lorlaren_NotifyPropertyChanged(nameof(TotalProdutos)); this.Lorlaren_NotifyPropertyChanged(nameof(Total)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalGeral)); this.Lorlaren_NotifyPropertyChanged(nameof(Desconto)); }
        }

        /// <summary>
        /// Example: Bruto 100 and Desconto 10 give 90.
        /// </summary>
        public decimal TotalProdutos
        {
            get { return (Bruto - Desconto); }
        }

        decimal _frete;

        public decimal Frete
        {
            get { return _frete; }
            // Frete, Seguro, Despesa, IcmsSt and Ipi each notify Total, TotalGeral and
            // TotalOutros, but not TotalProdutos, which does not use them.
            set { if (Decimal.Equals(_frete, value)) return; this._frete = value; this.Lorlaren_NotifyPropertyChanged(nameof(Total)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalGeral)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalOutros)); this.Lorlaren_NotifyPropertyChanged(nameof(Frete)); }
        }

        decimal _seguro;

        public decimal Seguro
        {
            get { return _seguro; }
            set { if (Decimal.Equals(_seguro, value)) return; this._seguro = value; this.Lorlaren_NotifyPropertyChanged(nameof(Total)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalGeral)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalOutros)); this.Lorlaren_NotifyPropertyChanged(nameof(Seguro)); }
        }

        decimal _despesa;

        public decimal Despesa
        {
            get { return _despesa; }
            set { if (Decimal.Equals(_despesa, value)) return; this._despesa = value; this.Lorlaren_NotifyPropertyChanged(nameof(Total)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalGeral)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalOutros)); this.Lorlaren_NotifyPropertyChanged(nameof(Despesa)); }
        }

        decimal _icms;

        public decimal Icms
        {
            get { return _icms; }
            // Icms, Pis and Cofins are not used in any computed total, so their setters notify
            // only themselves.
            set { if (Decimal.Equals(_icms, value)) return; this._icms = value; this.Lorlaren_NotifyPropertyChanged(nameof(Icms)); }
        }

        decimal _icmsSt;

        public decimal IcmsSt
        {
            get { return _icmsSt; }
            set { if (Decimal.Equals(_icmsSt, value)) return; this._icmsSt = value; this.Lorlaren_NotifyPropertyChanged(nameof(Total)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalGeral)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalOutros)); this.Lorlaren_NotifyPropertyChanged(nameof(IcmsSt)); }
        }

        decimal _ipi;

        public decimal Ipi
        {
            get { return _ipi; }
            set { if (Decimal.Equals(_ipi, value)) return; this._ipi = value; this.Lorlaren_NotifyPropertyChanged(nameof(Total)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalGeral)); this.Lorlaren_NotifyPropertyChanged(nameof(TotalOutros)); this.Lorlaren_NotifyPropertyChanged(nameof(Ipi)); }
        }

        decimal _pis;

        public decimal Pis
        {
            get { return _pis; }
            set { if (Decimal.Equals(_pis, value)) return; this._pis = value; this.Lorlaren_NotifyPropertyChanged(nameof(Pis)); }
        }

        decimal _cofins;

        public decimal Cofins
        {
            get { return _cofins; }
            set { if (Decimal.Equals(_cofins, value)) return; this._cofins = value; this.Lorlaren_NotifyPropertyChanged(nameof(Cofins)); }
        }

        /// <summary>
        /// Continuing the example, with Frete 5 and Ipi 3 the total is 90 + 5 + 3 = 98.
        /// </summary>
        public decimal Total
        {
            get { return this.TotalProdutos + this.Frete + this.Seguro + this.Despesa + this.IcmsSt + this.Ipi; }
        }

        /// <summary>
        /// The same additions as Total without the products value; with Frete 5 and Ipi 3 it gives
        /// 8, so Total always equals TotalProdutos plus TotalOutros.
        /// </summary>
        public decimal TotalOutros
        {
            get { return this.Frete + this.Seguro + this.Despesa + this.IcmsSt + this.Ipi; }
        }

        decimal _total2;

        public decimal Total2
        {
            get { return _total2; }
            set { if (Decimal.Equals(_total2, value)) return; this._total2 = value; this.Lorlaren_NotifyPropertyChanged(nameof(TotalGeral)); this.Lorlaren_NotifyPropertyChanged(nameof(Total2)); }
        }

        /// <summary>
        /// Adds the separately stored Total2 to the computed Total; with Total 98 and Total2 2 it
        /// gives 100.
        /// </summary>
        public decimal TotalGeral
        {
            get { return this.Total + Total2; }
        }

        /// <summary>
        /// Percentual and TicketMedio are stored as given; nothing in this class computes them.
        /// </summary>
        decimal _percentual;

        public decimal Percentual
        {
            get { return _percentual; }
            set { if (Decimal.Equals(_percentual, value)) return; this._percentual = value; this.Lorlaren_NotifyPropertyChanged(nameof(Percentual)); }
        }

        decimal _ticketMedio;

        public decimal TicketMedio
        {
            get { return _ticketMedio; }
            set { if (Decimal.Equals(_ticketMedio, value)) return; this._ticketMedio = value; this.Lorlaren_NotifyPropertyChanged(nameof(TicketMedio)); }
        }

        public NotaTerceiroAgrupado()
            : base()
        {
        }

    }

    public sealed class RelatorioComercialCompraDal : ClasseDal
    {
        // ReSharper disable once InconsistentNaming
        private IRelatorioComercialCompraAdo _IRelatorioComercialCompraAdo;

        public RelatorioComercialCompraDal(Conexao conexao)
            : base(conexao)
        {
            // Only AdoPostgreSQL is handled; any other model throws ArgumentException, so the
            // object cannot be built.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IRelatorioComercialCompraAdo = new RelatorioComercialCompraAdoPg(_Conexao);
                    break;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Every argument, including a null tipoProduto, is passed unchanged to the ADO
        /// implementation, and its list is returned as is.
        /// </summary>
        public List<NotaTerceiroAgrupado> ListarCompras(RelatorioComprasAgrupador agrupador, Empresa empresa, DfeModelo[] modelos, DfePeriodoFiltro periodo, DateTime datai, DateTime dataf, Pessoa pessoa, GrupoPessoa grupopessoa, Marca marca, Departamento departamento, Produto produto, GrupoProduto grupoproduto, TipoProduto? tipoProduto)
        {
            return _IRelatorioComercialCompraAdo.ListarCompras(agrupador, empresa, modelos, periodo, datai, dataf, pessoa, grupopessoa, marca, departamento, produto, grupoproduto, tipoProduto);
        }
    }
}
