/*
 * Three plain data rows for delivery reports, each with the same romaneio, sale, company, client,
 * product, deposit and lot fields. The first carries an Origem text where the other two carry a
 * Status text. They have no constructors or checks, so unset fields keep the C# defaults: null
 * strings, zero numbers and DateTime.MinValue.
 */
using System;
using System.Data.Common;
using Lorlaren.Core;
using Lorlaren.Core.Model;
using Lorlaren.Core.Model.Helpers;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Differs from the two classes below only by having Origem in place of Status.
    /// </summary>
    public sealed class RelatorioEntregaRealizada
    {
        public string Origem { get; set; }

        public long RomaneioId { get; set; }

        public DateTime DataHora { get; set; }

        public long VendaId { get; set; }

        public int EmpresaId { get; set; }

        public long VendaItemId { get; set; }

        public decimal Quantidade { get; set; }

        public long ClienteId { get; set; }

        public string ClienteNome { get; set; }

        /// <summary>
        /// The property is spelled ProdutoID in all three classes, unlike the other Id properties,
        /// so code that maps columns by name must match that spelling.
        /// </summary>
        public long ProdutoID { get; set; }

        public string ProdutoNome { get; set; }

        public string DepositoNome { get; set; }

        public string Lote { get; set; }
    }

    public sealed class RelatorioEntregaSemNotaFiscal
    {
        public string Status { get; set; }

        public long RomaneioId { get; set; }

        public DateTime DataHora { get; set; }

        public long VendaId { get; set; }

        public int EmpresaId { get; set; }

        public long VendaItemId { get; set; }

        public decimal Quantidade { get; set; }

        public long ClienteId { get; set; }

        public string ClienteNome { get; set; }

        public long ProdutoID { get; set; }

        public string ProdutoNome { get; set; }

        public string DepositoNome { get; set; }

        public string Lote { get; set; }
    }

    public sealed class RelatorioEntregaProgramadoXNaoProgramado
    {
        public string Status { get; set; }

        public long RomaneioId { get; set; }

        public DateTime DataHora { get; set; }

        public long VendaId { get; set; }

        public int EmpresaId { get; set; }

        public long VendaItemId { get; set; }

        public decimal Quantidade { get; set; }

        public long ClienteId { get; set; }

        public string ClienteNome { get; set; }

        public long ProdutoID { get; set; }

        public string ProdutoNome { get; set; }

        public string DepositoNome { get; set; }

        public string Lote { get; set; }
    }
}
