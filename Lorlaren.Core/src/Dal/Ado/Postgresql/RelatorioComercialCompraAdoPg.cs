/*
 * Builds and runs one PostgreSQL aggregate query over fiscal document items whose parent dfe row
 * has dfe_isemissaopropria = 0, and turns each result row into a NotaTerceiroAgrupado.
 * ListarCompras assembles the SQL text in a StringBuilder, adding a join only when the chosen
 * grouping or an active filter reads that table. It then binds the parameters that the where
 * clause used, so the two sets of conditions must stay matched. DataReaderToClass maps each
 * grouped row by column alias.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Npgsql;
using Lorlaren.Core.Common.Extra;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.Tools.Extension;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Runs its queries through the _Conexao held by ClasseAdoPg and keeps no state of its own
    /// between calls.
    /// </summary>
    internal sealed class RelatorioComercialCompraAdoPg : ClasseAdoPg, IRelatorioComercialCompraAdo
    {
        public RelatorioComercialCompraAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Each entity filter applies only when its argument is not null and its Id is above zero;
        /// a null or zero-Id argument means no filter on that field. tipoProduto applies whenever
        /// it has a value.
        /// </summary>
        public List<NotaTerceiroAgrupado> ListarCompras(RelatorioComprasAgrupador agrupador, Empresa empresa, DfeModelo[] modelos, DfePeriodoFiltro periodo, DateTime datai, DateTime dataf,
            Pessoa pessoa, GrupoPessoa grupopessoa, Marca marca, Departamento departamento, Produto produto, GrupoProduto grupoproduto, TipoProduto? tipoProduto)
        {

            StringBuilder s = new StringBuilder();
            s.AppendLine("select");
            // Each case emits exactly two columns, id and nome, which "group by 1, 2" and
            // DataReaderToClass depend on; for Cfop, Ncm and Modelo the same column fills both.
            switch (agrupador)
            {
                case RelatorioComprasAgrupador.Emitente:
                    s.AppendLine("dfe.pessoa_emitente as id, pessoa.pessoa_razaosocial as nome,");
                    break;
                case RelatorioComprasAgrupador.Marca:
                    s.AppendLine("m.marca_id as id, m.marca_nome as nome,");
                    break;
                case RelatorioComprasAgrupador.Cfop:
                    s.AppendLine("dfe_item.dfeitem_cfop as id, dfe_item.dfeitem_cfop as nome,");
                    break;
                case RelatorioComprasAgrupador.Ncm:
                    s.AppendLine("dfe_item.dfeitem_ncm as id, dfe_item.dfeitem_ncm as nome,");
                    break;
                case RelatorioComprasAgrupador.Modelo:
                    s.AppendLine("dfe.dfe_modelo as id, dfe.dfe_modelo as nome,");
                    break;
                case RelatorioComprasAgrupador.Similaridade:
                    s.AppendLine("s.similaridade_id as id, s.similaridade_nome as nome,");
                    break;
                case RelatorioComprasAgrupador.Produto:
                    s.AppendLine("dfe_item.produto_id as id, p.produto_nome as nome,");
                    break;
            }
            s.AppendLine("    count(distinct dfe.dfe_id)               as operacoes,");
            s.AppendLine("    sum(dfe_item.dfeitem_quantidade)         as quantidade,");
            // Gross value is quantity times unit price per item, then summed: 3 units at 10.00
            // plus 2 at 5.00 gives 40.00.
            s.AppendLine("    sum(dfe_item.dfeitem_quantidade *");
            s.AppendLine("        dfe_item.dfeitem_valorunitario)      as bruto,");
            s.AppendLine("    sum(dfe_item.dfeitem_desconto)           as desconto,");
            s.AppendLine("    sum(dfe_item.dfeitem_frete)              as frete,");
            s.AppendLine("    sum(dfe_item.dfeitem_seguro)             as seguro,");
            s.AppendLine("    sum(dfe_item.dfeitem_outrasdespesas)     as despesas,");
            s.AppendLine("    sum(icms.dfeitemicms_icmsvalor)          as icms,");
            s.AppendLine("    sum(icms.dfeitemicms_icmsstvalor)        as icmsst,");
            s.AppendLine("    sum(ipi.dfeitemipi_valor)         as ipi,");
            s.AppendLine("    sum(pis.dfeitempis_valor)                as pis,");
            s.AppendLine("    sum(cofins.dfeitemcofins_valor)          as cofins,");
            // compra is left-joined, so items without a compra row add null, which sum skips.
            s.AppendLine("    sum(compra.dfeitemcompra_valorunitario2 * ");
            s.AppendLine("        dfe_item.dfeitem_quantidade)          as total2");
            s.AppendLine("from dfe_item");
            s.AppendLine("inner join dfe                     on dfe.dfe_id            = dfe_item.dfe_id");
            // Alias p is needed by the Marca, Similaridade and Produto groupings and by the marca,
            // departamento, grupoproduto and tipoProduto filters; the produto filter reads
            // dfe_item.produto_id and needs no join. Being an inner join, it also drops items with
            // no matching produto row.
            if (agrupador.IsIn(RelatorioComprasAgrupador.Marca, RelatorioComprasAgrupador.Similaridade, RelatorioComprasAgrupador.Produto) ||
                marca?.Id > 0 || departamento?.Id > 0 || grupoproduto?.Id > 0 || tipoProduto != null)
            {
                s.AppendLine("inner join produto p           on p.produto_id          = dfe_item.produto_id");
            }

            // Left join keeps products with no marca; they form one group whose id and nome are
            // null.
            if (agrupador == RelatorioComprasAgrupador.Marca)
            {
                s.AppendLine("left  join marca m             on m.marca_id            = p.marca_id");
            }
            if (agrupador == RelatorioComprasAgrupador.Similaridade)
            {
                s.AppendLine("left  join similaridade s      on s.similaridade_id     = p.similaridade_id");
            }
            // pessoa supplies the emitter name for that grouping and grupopessoa_id for the group
            // filter.
            if (agrupador == RelatorioComprasAgrupador.Emitente || grupopessoa?.Id > 0)
            {
                s.AppendLine("inner join pessoa              on pessoa.pessoa_id      = dfe.pessoa_emitente");
            }
            // Inner joins on icms, pis and cofins leave out of every total any item lacking one of
            // those rows, while ipi and compra, being left joins, only add nothing when absent.
            s.AppendLine("inner join dfe_item_icms icms      on icms.dfeitem_id       = dfe_item.dfeitem_id");
            s.AppendLine("left  join dfe_item_ipi  ipi       on ipi.dfeitem_id        = dfe_item.dfeitem_id");
            s.AppendLine("inner join dfe_item_pis  pis       on pis.dfeitem_id        = dfe_item.dfeitem_id");
            s.AppendLine("inner join dfe_item_cofins cofins  on cofins.dfeitem_id     = dfe_item.dfeitem_id");
            s.AppendLine("left  join dfe_item_compra compra  on compra.dfeitem_id     = dfe_item.dfeitem_id");
            s.AppendLine("where dfe.dfe_isemissaopropria = 0");

            if (empresa?.Id > 0)
            {
                s.AppendLine("and dfe.empresa_id = @empresa_id");
            }
            if (modelos != null && modelos.Length > 0)
            {
                // Enum values are cast to int and written into the SQL text instead of being
                // bound; values 1 and 2 yield "in (1, 2)". A null or empty array adds no model
                // filter.
                s.AppendLine("and dfe.dfe_modelo in (" + string.Join(", ", modelos.Cast<int>().ToArray()) + ")");
            }

            // Chooses which timestamp the range tests; between includes both ends. Any other
            // periodo value adds no date condition.
            switch (periodo)
            {
                case DfePeriodoFiltro.Emissao:
                    s.AppendLine("and dfe.dfe_datahoraemissao between @datai and @dataf");
                    break;
                case DfePeriodoFiltro.Operacao:
                    s.AppendLine("and dfe.dfe_datahoraoperacao between @datai and @dataf");
                    break;
            }
            if (pessoa?.Id > 0)
            {
                s.AppendLine("and dfe.pessoa_emitente = @pessoa_emitente");
            }
            if (grupopessoa?.Id > 0)
            {
                s.AppendLine("and pessoa.grupopessoa_id = @grupopessoa_id");
            }
            if (marca?.Id > 0)
            {
                s.AppendLine("and p.marca_id = @marca_id");
            }
            if (departamento?.Id > 0)
            {
                s.AppendLine("and p.departamento_id = @departamento_id");
            }
            if (produto?.Id > 0)
            {
                s.AppendLine("and dfe_item.produto_id = @produto_id");
            }
            if (grupoproduto?.Id > 0)
            {
                s.AppendLine("and p.grupoproduto_id = @grupoproduto_id");
            }
            if (tipoProduto != null)
            {
                s.AppendLine("and p.produto_tipoproduto = @produto_tipoproduto");
            }
            // Groups by the first two select columns (id, nome) and sorts by nome.
            s.AppendLine("group by 1, 2 order by 2;");
            List<NotaTerceiroAgrupado> l = new List<NotaTerceiroAgrupado>();
            // Each parameter below is added under the same test as its where clause, so a new
            // filter needs both the SQL line and the binding.
            using (var command = _Conexao.GetCommand(s.ToString()))
            {
                if (empresa?.Id > 0)
                {
                    command.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                }
                // Both dates are bound every time, even when periodo added no condition that uses
                // them.
                command.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai);
                command.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf);

                if (pessoa?.Id > 0)
                {
                    command.Parameters.AddWithValue("pessoa_emitente", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                }
                if (grupopessoa?.Id > 0)
                {
                    command.Parameters.AddWithValue("grupopessoa_id", NpgsqlTypes.NpgsqlDbType.Integer, grupopessoa.Id);
                }
                if (marca?.Id > 0)
                {
                    command.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, marca.Id);
                }
                if (departamento?.Id > 0)
                {
                    command.Parameters.AddWithValue("departamento_id", NpgsqlTypes.NpgsqlDbType.Integer, departamento.Id);
                }
                if (produto?.Id > 0)
                {
                    command.Parameters.AddWithValue("produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, produto.Id);
                }
                if (grupoproduto?.Id > 0)
                {
                    command.Parameters.AddWithValue("grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, grupoproduto.Id);
                }
                if (tipoProduto != null)
                {
                    // The enum is converted to int and sent as a smallint.
                    command.Parameters.AddWithValue("produto_tipoproduto", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipoProduto.Value));
                }

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    // All rows are copied into l before the reader and command are disposed, so
                    // the list stays usable after return.
                    while (reader.Read())
                        l.Add(DataReaderToClass(reader));
                }
            }
            return l;
        }
        private NotaTerceiroAgrupado DataReaderToClass(DbDataReader reader)
        {
            var model = new NotaTerceiroAgrupado();
            // Id is filled only when the column value is a non-empty string array, each element
            // parsed as long; any other value, including a plain scalar or an empty array, leaves
            // Id null.
            model.Id = (reader["id"] as string[])?.Count() > 0 ? (reader["id"] as string[])?.Select(x => long.Parse(x)).ToArray() : null;
            model.Nome = reader["nome"].ToString();
            // These two use decimal.Parse with no default, so a value whose text is not a number,
            // such as an empty string, throws.
            model.QuantidadeOperacao = decimal.Parse(reader["operacoes"].ToString());
            model.QuantidadeItem = decimal.Parse(reader["quantidade"].ToString());
            // Sums that can be null when every joined row is missing go through the
            // StrToDecimalDef extension with 0 as its argument.
            model.Bruto = reader["bruto"].ToString().StrToDecimalDef(0);
            model.Desconto = reader["desconto"].ToString().StrToDecimalDef(0);
            model.Frete = reader["frete"].ToString().StrToDecimalDef(0);
            model.Seguro = reader["seguro"].ToString().StrToDecimalDef(0);
            model.Despesa = reader["despesas"].ToString().StrToDecimalDef(0);
            model.Icms = reader["icms"].ToString().StrToDecimalDef(0);
            model.IcmsSt = reader["icmsst"].ToString().StrToDecimalDef(0);
            model.Ipi = reader["ipi"].ToString().StrToDecimalDef(0);
            model.Pis = reader["pis"].ToString().StrToDecimalDef(0);
            model.Cofins = reader["cofins"].ToString().StrToDecimalDef(0);
            model.Total2 = reader["total2"].ToString().StrToDecimalDef(0);
            return model;
        }
    }
}
