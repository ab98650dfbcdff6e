/*
 * Builds PostgreSQL report queries over sales, returns, delivery manifests and commissioned
 * partners, runs them, and maps each result row into a report model list. Each public method
 * follows one path: it assembles SQL in a StringBuilder, appending an "and ..." condition for each
 * optional filter it accepts, creates a command through the inherited _Conexao, binds parameters
 * under the same conditions, and reads rows into a list. The SQL text and the parameter binding
 * are separate blocks guarded by identical tests, so a filter added to one must be added to the
 * other. Private mappers convert reader rows, and a few reports run two queries and merge them
 * into one list.
 */
using System;
using System.Data.Common;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Report data access for PostgreSQL that implements IRelatorioComercialVendaAdo on top of
    /// ClasseAdoPg. It declares no fields of its own. Every query runs through the inherited
    /// _Conexao, and the public methods do not depend on each other, so they can be called in any
    /// order.
    /// </summary>
    internal sealed class RelatorioComercialVendaAdoPg : ClasseAdoPg, IRelatorioComercialVendaAdo
    {
        /// <summary>
        /// Only hands the connection to the base class. Every method below relies on the inherited
        /// _Conexao, and ProdutosNaoVendidosDias also relies on _ConexaoOrigem, so nothing further
        /// is prepared here.
        /// </summary>
        public RelatorioComercialVendaAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Totals sale items of type Venda with status Faturado, per group chosen by agrupador,
        /// with the sale date between datai and dataf inclusive. Any filter object whose Id is
        /// above zero narrows the result; a null filter or one with Id 0 is ignored. Each row
        /// carries the group key as _id (plus _id2 for the group/subgroup pair), the number of
        /// distinct sales, and sums of quantity, packages, unit-price value, freight, discount and
        /// item total.
        /// </summary>
        public List<RelatorioVendaAgrupada> VendaAgrupada(RelatorioVendaAgrupador agrupador, Empresa empresa, DateTimeOffset datai, DateTimeOffset dataf, Pessoa cliente,
            GrupoPessoa grupocliente, Pessoa comissionado, Pessoa fornecedor, GrupoPessoa grupofornecedor, Produto produto, Marca marca, Departamento departamento,
            GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Indicacao indicacao)
        {
            // The select list is built in three stages: key columns from the switch, then fixed
            // aggregates, then from/where and the optional filters. Each key branch must end with
            // a comma because the aggregates follow it directly.
            var sql = new StringBuilder();
            // The query text starts here, and every later AppendLine adds one line of it.
            sql.AppendLine("select");
            // Every branch produces text arrays named _id and _id2, so
            // DataReaderToRelatorioVendaAgrupada reads any grouping the same way. An agrupador
            // with no case adds no key columns; "group by 1,2" would then point at the first two
            // aggregates, which PostgreSQL refuses.
            switch (agrupador)
            {
                // Vendor grouping joins the sale's commissioned people of type 0 into one comma
                // string and splits it back into an array. A sale with commissioned ids 12 and 15
                // therefore gets a key such as {12,15}, and its items are grouped under that pair
                // rather than under each vendor. A sale with no type 0 rows yields a null array,
                // which the mapper turns into a null Id.
                case RelatorioVendaAgrupador.Vendedor:
                    sql.AppendLine("string_to_array((select string_agg(pessoa_id::text,',') from vendacomissionado");
                    sql.AppendLine("where vendacomissionado.venda_id = venda.venda_id and vendacomissionado.empresa_id = venda.empresa_id");
                    sql.AppendLine("and vendacomissionado.vendacomissionado_tipo = 0), ',') as _id, null as _id2,");
                    break;
                case RelatorioVendaAgrupador.Marca:
                    // Single-valued keys are still wrapped in a one-element array so the column
                    // type is the same in every branch. For example, marca_id 7 becomes {7}, and a
                    // null marca_id gives a null array.
                    sql.AppendLine("string_to_array(produto.marca_id::text,',') as _id, null as _id2,");
                    break;
                case RelatorioVendaAgrupador.Produto:
                    // Product grouping yields one group per product id, e.g. {1042}.
                    sql.AppendLine("string_to_array(produto.produto_id::text,',') as _id, null as _id2,");
                    break;
                case RelatorioVendaAgrupador.GrupoProduto:
                    sql.AppendLine("string_to_array(produto.grupoproduto_id::text,',') as _id, null as _id2,");
                    break;
                // A product without a subgroup gives a null key here, and all such products share
                // one null group.
                case RelatorioVendaAgrupador.SubGrupoProduto:
                    sql.AppendLine("string_to_array(produto.subgrupoproduto_id::text,',') as _id, null as _id2,");
                    break;
                // Same construction as the vendor branch, but over commissioned rows of type 1.
                case RelatorioVendaAgrupador.Parceiro:
                    sql.AppendLine("string_to_array((select string_agg(pessoa_id::text,',') from vendacomissionado");
                    sql.AppendLine("where vendacomissionado.venda_id = venda.venda_id and vendacomissionado.empresa_id = venda.empresa_id");
                    sql.AppendLine("and vendacomissionado.vendacomissionado_tipo = 1), ',') as _id, null as _id2,");
                    break;
                // Groups by the company recorded on the sale item.
                case RelatorioVendaAgrupador.Empresa:
                    sql.AppendLine("string_to_array(vendaitem.empresa_id::text,',') as _id, null as _id2,");
                    break;
                // Department key taken from the product, not from the sale.
                case RelatorioVendaAgrupador.Departamento:
                    sql.AppendLine("string_to_array(produto.departamento_id::text,',') as _id, null as _id2,");
                    break;
                // Two-level key: the group goes in _id and the subgroup in _id2. A missing
                // subgroup is coalesced to 0, so such products form their own group with Id2 {0}
                // instead of a null Id2.
                case RelatorioVendaAgrupador.GrupoSubGrupoProduto:
                    sql.AppendLine("string_to_array(produto.grupoproduto_id::text,',') as _id, string_to_array(coalesce(produto.subgrupoproduto_id, 0)::text,',') as _id2,");
                    break;
                // Groups by the indicacao_id of the sale's client, read through a correlated
                // subquery on pessoa. A client with a null indicacao_id produces a null array.
                case RelatorioVendaAgrupador.Indicacao:
                    sql.AppendLine("string_to_array((select string_agg(indicacao_id::text,',') from pessoa");
                    sql.AppendLine("where pessoa.pessoa_id = venda.pessoa_cliente ), ',') as _id, null as _id2,");
                    break;
            }
            // Only this aggregate counts distinct sales, because one sale contributes several item
            // rows to the same group.
            sql.AppendLine("count(distinct vendaitem.venda_id) as operacoes,");
            // Plain sum of item quantities, in product units.
            sql.AppendLine("sum(vendaitem.vendaitem_quantidade) as quantidade,");
            // Packages are quantity divided by the product's sale multiple; for example, 24 units
            // with multiple 6 give 4. A multiple of 0 makes the database raise a division error
            // for the whole query.
            sql.AppendLine("sum(vendaitem.vendaitem_quantidade/produto.produto_multiplovenda) as embalagem,");
            // Quantity times unit price before freight and discount, e.g. 3 × 10.50 = 31.50.
            // total_bruto instead sums the stored item total.
            sql.AppendLine("sum(vendaitem.vendaitem_quantidade * vendaitem.vendaitem_valorunitario) as total_puro,");
            // Freight and discount are summed as stored per item, so the caller can reconcile them
            // with total_puro and total_bruto.
            sql.AppendLine("sum(vendaitem.vendaitem_frete) as total_frete,");
            sql.AppendLine("sum(vendaitem.vendaitem_desconto) as total_desconto,");
            sql.AppendLine("sum(vendaitem.vendaitem_total) as total_bruto");
            sql.AppendLine("from vendaitem");
            // Sales are keyed by venda_id together with empresa_id, so both columns are needed in
            // the join.
            sql.AppendLine("inner join venda on venda.venda_id = vendaitem.venda_id and venda.empresa_id = vendaitem.empresa_id");
            // The product join supplies the classification columns used by keys and filters; items
            // whose product row is missing drop out.
            sql.AppendLine("inner join produto on produto.produto_id = vendaitem.produto_id");
            // The fixed type and status conditions are always present, so each later filter can
            // simply begin with "and".
            sql.AppendLine("where venda.venda_tipo = @venda_tipo and venda.venda_status = @venda_status");
            // between includes both bounds, so a sale stamped exactly at dataf is counted.
            sql.AppendLine("and venda.venda_datahora between @datai and @dataf");
            // Each optional filter is appended only when the object is non-null and its Id is
            // above zero. The lifted comparison with a null object is false, so no null check is
            // needed, and the same test guards the matching parameter below.
            if (empresa?.Id > 0)
                sql.AppendLine("and venda.empresa_id = @empresa_id");
            // The client filter compares the sale's client column directly.
            if (cliente?.Id > 0)
                sql.AppendLine("and venda.pessoa_cliente = @pessoa_cliente");
            // The client group is tested through an exists subquery because pessoa is not joined
            // in this query.
            if (grupocliente?.Id > 0)
                sql.AppendLine("and exists(select from pessoa where pessoa.pessoa_id = venda.pessoa_cliente and pessoa.grupopessoa_id = @grupopessoa_cliente limit 1)");
            // Matches any commissioned person on the sale, whatever vendacomissionado_tipo, unlike
            // the vendor and partner keys.
            if (comissionado?.Id > 0)
            {
                sql.AppendLine("and exists(select from vendacomissionado where vendacomissionado.venda_id = venda.venda_id");
                sql.AppendLine("and vendacomissionado.empresa_id = venda.empresa_id and vendacomissionado.pessoa_id = @pessoa_comissionado limit 1)");
            }
            // An item is kept if its product has at least one matching produtofornecedor row.
            // Using exists means a product with several suppliers is not duplicated in the sums.
            if (fornecedor?.Id > 0) sql.AppendLine("and exists(select from produtofornecedor where produtofornecedor.pessoa_id = @pessoa_fornecedor and produtofornecedor.produto_id = vendaitem.produto_id limit 1)");
            // Supplier group: the product has any supplier belonging to the given pessoa group.
            if (grupofornecedor?.Id > 0)
            {
                sql.AppendLine("and exists(select from produtofornecedor");
                sql.AppendLine("inner join pessoa on pessoa.pessoa_id = produtofornecedor.pessoa_id");
                sql.AppendLine("where produtofornecedor.produto_id = vendaitem.produto_id and pessoa.grupopessoa_id = @grupo_fornecedor limit 1)");
            }
            // Product and classification filters test the item's product row directly, since
            // produto is joined.
            if (produto?.Id > 0) sql.AppendLine("and vendaitem.produto_id = @produto_id");
            if (marca?.Id > 0) sql.AppendLine("and produto.marca_id = @marca_id");
            if (departamento?.Id > 0) sql.AppendLine("and produto.departamento_id = @departamento_id");
            if (grupoproduto?.Id > 0) sql.AppendLine("and produto.grupoproduto_id = @grupoproduto_id");
            if (subgrupoproduto?.Id > 0) sql.AppendLine("and produto.subgrupoproduto_id = @subgrupoproduto_id");
            // The indication filter applies to the sale's client whatever the grouping.
            if (indicacao?.Id > 0) sql.AppendLine("and exists(select from pessoa where pessoa.pessoa_id = venda.pessoa_cliente and pessoa.indicacao_id = @indicacao_id)");
            // Groups by the two key arrays. Arrays compare element by element, so {12,15} and
            // {15,12} would form separate groups.
            sql.AppendLine("group by 1,2;");

            var lista = new List<RelatorioVendaAgrupada>();
            // The using blocks dispose the command and reader even when mapping throws, and the
            // partly built list is then lost with the exception.
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                // Enum values are bound as smallint; Convert.ToInt32 yields each enum's underlying
                // number.
                x.Parameters.AddWithValue("venda_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(TipoVenda.Venda));
                x.Parameters.AddWithValue("venda_status", NpgsqlDbType.Smallint, Convert.ToInt32(StatusVenda.Faturado));
                // The DateTimeOffset bounds are sent as UTC timestamptz values, so callers may
                // pass any offset; for example, 08:00 at -03:00 is sent as 11:00 UTC.
                x.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                x.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.UtcDateTime);
                // This binding repeats exactly the tests used when building the SQL. A condition
                // appended without its parameter leaves an unbound @name, and the command then
                // fails.
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                if (cliente?.Id > 0)
                    x.Parameters.AddWithValue("pessoa_cliente", NpgsqlDbType.Bigint, cliente.Id);
                if (grupocliente?.Id > 0)
                    x.Parameters.AddWithValue("grupopessoa_cliente", NpgsqlDbType.Integer, grupocliente.Id);
                if (comissionado?.Id > 0)
                    x.Parameters.AddWithValue("pessoa_comissionado", NpgsqlDbType.Bigint, comissionado.Id);
                if (fornecedor?.Id > 0)
                    x.Parameters.AddWithValue("pessoa_fornecedor", NpgsqlDbType.Bigint, fornecedor.Id);
                if (grupofornecedor?.Id > 0)
                    x.Parameters.AddWithValue("grupo_fornecedor", NpgsqlDbType.Integer, grupofornecedor.Id);
                if (produto?.Id > 0)
                    x.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                if (marca?.Id > 0)
                    x.Parameters.AddWithValue("marca_id", NpgsqlDbType.Integer, marca.Id);
                if (departamento?.Id > 0)
                    x.Parameters.AddWithValue("departamento_id", NpgsqlDbType.Integer, departamento.Id);
                if (grupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("grupoproduto_id", NpgsqlDbType.Integer, grupoproduto.Id);
                if (subgrupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlDbType.Integer, subgrupoproduto.Id);
                if (indicacao?.Id > 0)
                    x.Parameters.AddWithValue("indicacao_id", NpgsqlDbType.Integer, indicacao.Id);

                // The query has no order by, so groups arrive in whatever order PostgreSQL
                // returns.
                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        // Each row is mapped on its own by the shared mapper.
                        lista.Add(DataReaderToRelatorioVendaAgrupada(dr));
                    }
                }
            }
            // An empty list means no item matched, not an error.
            return lista;
        }

        /// <summary>
        /// Same keys and filters as VendaAgrupada, applied to returns with status Finalizado whose
        /// return date lies in the range. Each returned item is valued as its share of the original
        /// sale item. The rows have the same columns as VendaAgrupada and go through the same
        /// mapper.
        /// </summary>
        public List<RelatorioVendaAgrupada> DevolucaoAgrupada(RelatorioVendaAgrupador agrupador, Empresa empresa, DateTimeOffset datai, DateTimeOffset dataf, Pessoa cliente,
            GrupoPessoa grupocliente, Pessoa comissionado, Pessoa fornecedor, GrupoPessoa grupofornecedor, Produto produto, Marca marca, Departamento departamento,
            GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Indicacao indicacao)
        {
            // The key switch below mirrors VendaAgrupada, so a new agrupador value must be added
            // to both methods to produce matching groups.
            var sql = new StringBuilder();
            sql.AppendLine("select");
            switch (agrupador)
            {
                case RelatorioVendaAgrupador.Vendedor:
                    sql.AppendLine("string_to_array((select string_agg(pessoa_id::text,',') from vendacomissionado");
                    sql.AppendLine("where vendacomissionado.venda_id = venda.venda_id and vendacomissionado.empresa_id = venda.empresa_id");
                    sql.AppendLine("and vendacomissionado.vendacomissionado_tipo = 0), ',') as _id, null as _id2,");
                    break;
                case RelatorioVendaAgrupador.Marca:
                    sql.AppendLine("string_to_array(produto.marca_id::text,',') as _id, null as _id2,");
                    break;
                case RelatorioVendaAgrupador.Produto:
                    sql.AppendLine("string_to_array(produto.produto_id::text,',') as _id, null as _id2,");
                    break;
                case RelatorioVendaAgrupador.GrupoProduto:
                    sql.AppendLine("string_to_array(produto.grupoproduto_id::text,',') as _id, null as _id2,");
                    break;
                case RelatorioVendaAgrupador.SubGrupoProduto:
                    sql.AppendLine("string_to_array(produto.subgrupoproduto_id::text,',') as _id, null as _id2,");
                    break;
                case RelatorioVendaAgrupador.Parceiro:
                    sql.AppendLine("string_to_array((select string_agg(pessoa_id::text,',') from vendacomissionado");
                    sql.AppendLine("where vendacomissionado.venda_id = venda.venda_id and vendacomissionado.empresa_id = venda.empresa_id");
                    sql.AppendLine("and vendacomissionado.vendacomissionado_tipo = 1), ',') as _id, null as _id2,");
                    break;
                case RelatorioVendaAgrupador.Empresa:
                    sql.AppendLine("string_to_array(vendaitem.empresa_id::text,',') as _id, null as _id2,");
                    break;
                case RelatorioVendaAgrupador.Departamento:
                    sql.AppendLine("string_to_array(produto.departamento_id::text,',') as _id, null as _id2,");
                    break;
                case RelatorioVendaAgrupador.GrupoSubGrupoProduto:
                    sql.AppendLine("string_to_array(produto.grupoproduto_id::text,',') as _id, string_to_array(coalesce(produto.subgrupoproduto_id, 0)::text,',') as _id2,");
                    break;
                // Here the indication comes from devolucao.pessoa_id, the person on the return,
                // instead of the sale's client.
                case RelatorioVendaAgrupador.Indicacao:
                    sql.AppendLine("string_to_array((select string_agg(indicacao_id::text,',') from pessoa");
                    sql.AppendLine("where pessoa.pessoa_id = devolucao.pessoa_id ), ',') as _id, null as _id2,");
                    break;
            }
            // Returns report no operation count. The column is the constant 0 so the shared mapper
            // still finds it.
            sql.AppendLine("0 as operacoes,");
            // Quantity here is the returned quantity, not the quantity originally sold.
            sql.AppendLine("sum(devolucaoitem.devolucaoitem_quantidade) as quantidade,");
            // Packages are rounded to 4 decimals for each returned item before summing.
            sql.AppendLine("sum(round(devolucaoitem.devolucaoitem_quantidade / produto.produto_multiplovenda,4)) as embalagem,");
            // Each value is prorated by the returned share of the sale item and rounded to 2
            // decimals per row. With numeric columns, returning 2 of 5 units of an item totalling
            // 100.00 gives 2/5 × 100.00 = 40.00. A sale item quantity of 0 would raise a division
            // error.
            sql.AppendLine("sum(round((devolucaoitem.devolucaoitem_quantidade / vendaitem.vendaitem_quantidade) * (vendaitem.vendaitem_quantidade * vendaitem.vendaitem_valorunitario),2)) as total_puro,");
            // Freight, discount and total follow the same proration, so a partial return counts
            // only its share of each.
            sql.AppendLine("sum(round((devolucaoitem.devolucaoitem_quantidade / vendaitem.vendaitem_quantidade) * vendaitem.vendaitem_frete,2)) as total_frete,");
            sql.AppendLine("sum(round((devolucaoitem.devolucaoitem_quantidade / vendaitem.vendaitem_quantidade) * vendaitem.vendaitem_desconto,2)) as total_desconto,");
            sql.AppendLine("sum(round((devolucaoitem.devolucaoitem_quantidade / vendaitem.vendaitem_quantidade) * vendaitem.vendaitem_total,2)) as total_bruto");
            sql.AppendLine("from devolucaoitem");
            // The return header is joined on both empresa_id and devolucao_id. The item then leads
            // back to its sale item by vendaitem_id alone, and on to the sale and product, so the
            // sale-side filters below test the originating sale.
            sql.AppendLine("inner join devolucao on devolucao.empresa_id = devolucaoitem.empresa_id and devolucao.devolucao_id = devolucaoitem.devolucao_id");
            sql.AppendLine("inner join vendaitem on vendaitem.vendaitem_id = devolucaoitem.vendaitem_id");
            sql.AppendLine("inner join venda     on venda.venda_id = vendaitem.venda_id and venda.empresa_id = vendaitem.empresa_id");
            sql.AppendLine("inner join produto   on produto.produto_id = vendaitem.produto_id");
            // Only returns with status Finalizado count, and the range is tested on the return
            // date, not the sale date.
            sql.AppendLine("where devolucao.devolucao_status = @devolucao_status and devolucao.devolucao_datahora between @datai and @dataf");
            // The company filter here applies to the return, not to the sale.
            if (empresa?.Id > 0)
                sql.AppendLine("and devolucao.empresa_id = @empresa_id");
            if (cliente?.Id > 0)
                sql.AppendLine("and venda.pessoa_cliente = @pessoa_cliente");
            if (grupocliente?.Id > 0)
                sql.AppendLine("and exists(select from pessoa where pessoa.pessoa_id = venda.pessoa_cliente and pessoa.grupopessoa_id = @grupopessoa_cliente limit 1)");
            if (comissionado?.Id > 0)
            {
                sql.AppendLine("and exists(select from vendacomissionado where vendacomissionado.venda_id = venda.venda_id");
                sql.AppendLine("and vendacomissionado.empresa_id = venda.empresa_id and vendacomissionado.pessoa_id = @pessoa_comissionado limit 1)");
            }
            // Supplier filters work as in VendaAgrupada, through the sale item's product.
            if (fornecedor?.Id > 0) sql.AppendLine("and exists(select from produtofornecedor where produtofornecedor.pessoa_id = @pessoa_fornecedor and produtofornecedor.produto_id = vendaitem.produto_id limit 1)");
            if (grupofornecedor?.Id > 0)
            {
                sql.AppendLine("and exists(select from produtofornecedor");
                sql.AppendLine("inner join pessoa on pessoa.pessoa_id = produtofornecedor.pessoa_id");
                sql.AppendLine("where produtofornecedor.produto_id = vendaitem.produto_id and pessoa.grupopessoa_id = @grupo_fornecedor limit 1)");
            }
            if (produto?.Id > 0) sql.AppendLine("and vendaitem.produto_id = @produto_id");
            if (marca?.Id > 0) sql.AppendLine("and produto.marca_id = @marca_id");
            if (departamento?.Id > 0) sql.AppendLine("and produto.departamento_id = @departamento_id");
            if (grupoproduto?.Id > 0) sql.AppendLine("and produto.grupoproduto_id = @grupoproduto_id");
            if (subgrupoproduto?.Id > 0) sql.AppendLine("and produto.subgrupoproduto_id = @subgrupoproduto_id");
            if (indicacao?.Id > 0) sql.AppendLine("and exists(select from pessoa where pessoa.pessoa_id = devolucao.pessoa_id and pessoa.indicacao_id = @indicacao_id)");
            // Grouping matches VendaAgrupada, so keys from both methods can be compared value for
            // value.
            sql.AppendLine("group by 1, 2;");

            var lista = new List<RelatorioVendaAgrupada>();
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                // Finalizado is the only accepted return status, bound as integer.
                x.Parameters.AddWithValue("devolucao_status", NpgsqlDbType.Integer, Convert.ToInt32(StatusDevolucao.Finalizado));
                // The bounds go out as UTC, as in VendaAgrupada.
                x.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                x.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.UtcDateTime);
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                if (cliente?.Id > 0)
                    x.Parameters.AddWithValue("pessoa_cliente", NpgsqlDbType.Bigint, cliente.Id);
                if (grupocliente?.Id > 0)
                    x.Parameters.AddWithValue("grupopessoa_cliente", NpgsqlDbType.Integer, grupocliente.Id);
                if (comissionado?.Id > 0)
                    x.Parameters.AddWithValue("pessoa_comissionado", NpgsqlDbType.Bigint, comissionado.Id);
                if (fornecedor?.Id > 0)
                    x.Parameters.AddWithValue("pessoa_fornecedor", NpgsqlDbType.Bigint, fornecedor.Id);
                if (grupofornecedor?.Id > 0)
                    x.Parameters.AddWithValue("grupo_fornecedor", NpgsqlDbType.Integer, grupofornecedor.Id);
                if (produto?.Id > 0)
                    x.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                if (marca?.Id > 0)
                    x.Parameters.AddWithValue("marca_id", NpgsqlDbType.Integer, marca.Id);
                if (departamento?.Id > 0)
                    x.Parameters.AddWithValue("departamento_id", NpgsqlDbType.Integer, departamento.Id);
                if (grupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("grupoproduto_id", NpgsqlDbType.Integer, grupoproduto.Id);
                if (subgrupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlDbType.Integer, subgrupoproduto.Id);
                if (indicacao?.Id > 0)
                    x.Parameters.AddWithValue("indicacao_id", NpgsqlDbType.Integer, indicacao.Id);

                // Rows go through the same mapper as sales, which expects every column name
                // produced above.
                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        lista.Add(DataReaderToRelatorioVendaAgrupada(dr));
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Maps one aggregate row from either grouped query. The key arrays arrive as string[]
        /// (PostgreSQL text[]). A null array, such as the constant null _id2 or a sale with no
        /// commissioned rows, reads as DBNull; the "as" cast then gives null and the Id stays null.
        /// An empty array also leaves it null.
        /// </summary>
        private RelatorioVendaAgrupada DataReaderToRelatorioVendaAgrupada(DbDataReader reader)
        {
            var agrupada = new RelatorioVendaAgrupada();
            // Each element is parsed as long, so {"12","15"} becomes [12, 15]. A non-numeric
            // element would make long.Parse throw.
            agrupada.Id = (reader["_id"] as string[])?.Count() > 0 ? (reader["_id"] as string[]).Select(x => long.Parse(x)).ToArray() : null;
            // Only the group/subgroup key fills Id2; every other branch selects a null literal
            // there.
            agrupada.Id2 = (reader["_id2"] as string[])?.Count() > 0 ? (reader["_id2"] as string[]).Select(x => long.Parse(x)).ToArray() : null;
            // operacoes is a bigint count parsed as int, so it must stay below 2,147,483,648. The
            // values round-trip through ToString and Parse under the same current culture, which
            // keeps decimal separators consistent.
            agrupada.QuantidadeOperacoes = (decimal)int.Parse(reader["operacoes"].ToString());
            // A sum over only null inputs comes back as DBNull, which formats as an empty string
            // that decimal.Parse rejects.
            agrupada.Quantidade = decimal.Parse(reader["quantidade"].ToString());
            agrupada.Embalagem = decimal.Parse(reader["embalagem"].ToString());
            agrupada.TotalPuro = decimal.Parse(reader["total_puro"].ToString());
            agrupada.TotalFrete = decimal.Parse(reader["total_frete"].ToString());
            agrupada.TotalDesconto = decimal.Parse(reader["total_desconto"].ToString());
            agrupada.TotalBruto = decimal.Parse(reader["total_bruto"].ToString());
            return agrupada;
        }
        /// <summary>
        /// Lists active products with no sale of type Venda and status Faturado dated on or after
        /// current_date minus dias, optionally counting only one company's sales. A null isEstoque
        /// skips the stock flag; true keeps produto_estoque = 1 and false keeps 0.
        /// </summary>
        public List<Produto> ProdutosNaoVendidosDias(Empresa empresa, int dias, bool? isEstoque)
        {
            var sql = new StringBuilder();
            // select * is used because the rows go to the full product mapper below.
            sql.AppendLine("select * from produto where produto_status = @produto_status");
            if (isEstoque.HasValue)
                sql.AppendLine("and produto_estoque = " + (isEstoque.Value ? "1" : "0"));
            // A product is excluded when its id appears among the qualifying sale items. With
            // empresa set, a product sold only in other companies counts as not sold.
            sql.AppendLine("and produto_id not in(select distinct(produto_id) from vendaitem");
            sql.AppendLine("\t\t\t\t\t  inner join venda on venda.venda_id = vendaitem.venda_id and vendaitem.empresa_id = venda.empresa_id");
            // The sale must be both of type Venda and Faturado to count as a sale here.
            sql.AppendLine("\t\t\t\t\t  where venda.venda_status = @venda_status and venda.venda_tipo = @venda_tipo");
            if (empresa?.Id > 0)
                sql.AppendLine("                  and venda.empresa_id = @empresa_id");
            // dias is an int written into the text, and current_date - 30 is the date 30 days
            // back. Any sale at or after midnight of that date excludes the product. A negative
            // dias moves the cutoff into the future, so only sales dated after today would exclude
            // anything.
            sql.AppendLine($"\t\t\t\t\t  and venda.venda_datahora >= (current_date - {dias}));");

            var lista = new List<Produto>();
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                // Only products with status Ativo are candidates.
                x.Parameters.AddWithValue("produto_status", NpgsqlDbType.Smallint, Convert.ToInt32(StatusProduto.Ativo));
                x.Parameters.AddWithValue("venda_status", NpgsqlDbType.Smallint, Convert.ToInt32(StatusVenda.Faturado));
                x.Parameters.AddWithValue("venda_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(TipoVenda.Venda));

                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        // Each row is mapped by a new ProdutoAdoPg built on _ConexaoOrigem and
                        // reusing its full product mapping.
                        lista.Add(new ProdutoAdoPg(_ConexaoOrigem).DataReaderToClass(dr));
                    }
                }
            }
            return lista;
        }
        /// <summary>
        /// Returns delivered sale items from two sources in one list. Items loaded on delivery
        /// manifests are dated by the manifest's expected date, and items flagged as picked up are
        /// dated by the sale. Both queries apply the same filters with the same parameter names.
        /// Either date may be null, giving an open range, and when both are null no date condition
        /// is added.
        /// </summary>
        public List<RelatorioEntregaRealizada> EntregasRealizadas(Empresa empresa, DateTime? datai, DateTime? dataf, Pessoa comssionado,
          Pessoa cliente, GrupoPessoa grupocliente, Pessoa fornecedor, GrupoPessoa grupofornecedor,
          Marca marca, Departamento departamento, Produto produto, GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Indicacao indicacao)
        {
            // The list is shared by both queries, so manifest rows come before pickup rows.
            var lista = new List<RelatorioEntregaRealizada>();

            var sql = new StringBuilder();

            sql.AppendLine("select");
            // The constant origin label tells the two halves apart in the combined list.
            sql.AppendLine("	'Romaneio de entrega'		as entrega_origem,");
            sql.AppendLine("	r.romaneio_id				as entrega_romaneio,");
            // The manifest's expected date stands as the delivery date for these rows.
            sql.AppendLine("	r.romaneio_previsao	 		as entrega_data,");
            sql.AppendLine("	v.venda_id					as entrega_venda,");
            sql.AppendLine("	v.empresa_id				as entrega_vendaempresa,");
            sql.AppendLine("	vi.vendaitem_id				as entrega_vendaitem,");
            // Quantity is the amount on the manifest item, so a sale item split across two
            // manifests gives two rows.
            sql.AppendLine("	ri.romaneioitem_quantidade	as entrega_quantidade,");
            sql.AppendLine("	v.pessoa_cliente			as entrega_pessoaid,");
            sql.AppendLine("	p.pessoa_razaosocial		as entrega_pessoanome,");
            sql.AppendLine("	pro.produto_id				as entrega_produtoid,");
            sql.AppendLine("	pro.produto_nome			as entrega_produtonome,");
            // All joins are inner, so an item whose client, product or deposit row is missing is
            // left out.
            sql.AppendLine("	d.deposito_nome				as entrega_deposito,");
            sql.AppendLine("    vi.vendaitem_lote			as entrega_lote");
            sql.AppendLine("from romaneioentrega r");
            sql.AppendLine("inner join romaneioentrega_item ri	on ri.romaneio_id = r.romaneio_id");
            sql.AppendLine("inner join vendaitem vi				on vi.vendaitem_id = ri.vendaitem_id");
            sql.AppendLine("inner join venda v					on v.venda_id = vi.venda_id and v.empresa_id = vi.empresa_id");
            sql.AppendLine("inner join pessoa p					on p.pessoa_id = v.pessoa_cliente");
            sql.AppendLine("inner join produto pro				on pro.produto_id = vi.produto_id");
            sql.AppendLine("inner join deposito d				on d.deposito_id = vi.deposito_id");

            // "where 1 = 1" lets every optional filter below begin with "and", whatever subset is
            // present.
            sql.AppendLine("where 1 = 1");

            //Empresa
            if (empresa?.Id > 0)
                sql.AppendLine("and v.empresa_id = @empresa_id");

            // Three forms are possible: both bounds give an inclusive between, one bound gives >=
            // or <=, and none adds nothing. The binding below adds each bound whenever it is
            // non-null, which matches every form.
            if (datai != null && dataf != null)
            {
                sql.AppendLine("and r.romaneio_previsao between @datai and @dataf");
            }
            else if (datai != null)
            {
                sql.AppendLine("and r.romaneio_previsao >= @datai");
            }
            else if (dataf != null)
            {
                sql.AppendLine("and r.romaneio_previsao <= @dataf");
            }
            // Any commissioned person of the sale matches, whatever its type.
            if (comssionado?.Id > 0)
            {
                sql.AppendLine("and exists(select from vendacomissionado vc where vc.venda_id = v.venda_id and vc.empresa_id = v.empresa_id and vc.pessoa_id = @comissionado limit 1)");
            }
            if (cliente?.Id > 0)
            {
                sql.AppendLine("and v.pessoa_cliente = @pessoa_cliente");
            }
            if (grupocliente?.Id > 0)
            {
                // pessoa is joined here as p, so the client group is a plain column test instead
                // of an exists subquery.
                sql.AppendLine("and p.grupopessoa_id = @grupo_cliente");
            }
            if (fornecedor?.Id > 0)
            {
                // Supplier filters use exists so a product with several suppliers still yields one
                // row per manifest item.
                sql.AppendLine("and exists(select from produtofornecedor pf where pf.produto_id = vi.produto_id and pf.pessoa_id = @fornecedor limit 1)");
            }
            if (grupofornecedor?.Id > 0)
            {
                sql.AppendLine("and exists(select from produtofornecedor pf inner join pessoa f on f.pessoa_id = pf.pessoa_id where pf.produto_id = vi.produto_id and f.grupopessoa_id = @grupofornecedor limit 1)");
            }
            if (produto?.Id > 0)
            {
                sql.AppendLine("and pro.produto_id = @produto_id");
            }
            if (marca?.Id > 0)
            {
                sql.AppendLine("and pro.marca_id = @marca_id");
            }
            if (departamento?.Id > 0)
            {
                sql.AppendLine("and pro.departamento_id = @departamento_id");
            }
            if (grupoproduto?.Id > 0)
            {
                sql.AppendLine("and pro.grupoproduto_id = @grupoproduto_id");
            }
            if (subgrupoproduto?.Id > 0)
            {
                sql.AppendLine("and pro.subgrupoproduto_id = @subgrupoproduto_id");
            }
            if (indicacao?.Id > 0)
            {
                // The indication of the sale's client is checked through a subquery on pessoa,
                // separate from the joined p.
                sql.AppendLine("and exists(select from pessoa where pessoa.pessoa_id = v.pessoa_cliente and pessoa.indicacao_id = @indicacao_id)");
            }

            // The parameter names here (comissionado, grupo_cliente, fornecedor, grupofornecedor)
            // differ from the grouped reports and must match the text built above.
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);

                // The dates are bound as timestamp without time zone, passing the caller's
                // DateTime? values as they are.
                if (datai != null)
                    x.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai);

                if (dataf != null)
                    x.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf);

                if (comssionado?.Id > 0)
                    x.Parameters.AddWithValue("comissionado", NpgsqlTypes.NpgsqlDbType.Bigint, comssionado.Id);

                if (cliente?.Id > 0)
                    x.Parameters.AddWithValue("pessoa_cliente", NpgsqlTypes.NpgsqlDbType.Bigint, cliente.Id);

                if (grupocliente?.Id > 0)
                    x.Parameters.AddWithValue("grupo_cliente", NpgsqlTypes.NpgsqlDbType.Integer, grupocliente.Id);

                if (fornecedor?.Id > 0)
                    x.Parameters.AddWithValue("fornecedor", NpgsqlTypes.NpgsqlDbType.Bigint, fornecedor.Id);

                if (grupofornecedor?.Id > 0)
                    x.Parameters.AddWithValue("grupofornecedor", NpgsqlTypes.NpgsqlDbType.Integer, grupofornecedor.Id);

                if (produto?.Id > 0)
                    x.Parameters.AddWithValue("produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, produto.Id);

                if (marca?.Id > 0)
                    x.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, marca.Id);

                if (departamento?.Id > 0)
                    x.Parameters.AddWithValue("departamento_id", NpgsqlTypes.NpgsqlDbType.Integer, departamento.Id);

                if (grupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, grupoproduto.Id);

                if (subgrupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, subgrupoproduto.Id);

                if (indicacao?.Id > 0)
                    x.Parameters.AddWithValue("indicacao_id", NpgsqlTypes.NpgsqlDbType.Integer, indicacao.Id);

                // Rows from the manifest query are added first.
                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        lista.Add(DataReaderToEntregasRealizadas(dr));
                    }
                }
            }

            //Entregas retiradas
            sql.Clear();
            // The builder has been cleared and is reused for the pickup query. The first command
            // is already disposed, and the new one gets its own parameter collection.
            sql.AppendLine("select");
            sql.AppendLine("    'Retirada'				    	as entrega_origem,");
            // Pickup rows have no manifest, so the id is the constant 0 and the sale timestamp
            // stands in for the delivery date; the mapper parses both like real values.
            sql.AppendLine("    0					            as entrega_romaneio,");
            sql.AppendLine("    v.venda_datahora				as entrega_data,		");
            sql.AppendLine("    v.venda_id						as entrega_venda,");
            sql.AppendLine("    v.empresa_id				    as entrega_vendaempresa,");
            sql.AppendLine("    vi.vendaitem_id					as entrega_vendaitem,");
            // Quantity here is the delivered quantity recorded on the sale item itself.
            sql.AppendLine("    vi.vendaitem_quantidade_entregue	as entrega_quantidade,");
            sql.AppendLine("    v.pessoa_cliente					as entrega_pessoaid,");
            sql.AppendLine("    p.pessoa_razaosocial				as entrega_pessoanome,");
            sql.AppendLine("    pro.produto_id					as entrega_produtoid,");
            sql.AppendLine("    pro.produto_nome					as entrega_produtonome,");
            sql.AppendLine("    d.deposito_nome					as entrega_deposito,");
            sql.AppendLine("    vi.vendaitem_lote				as entrega_lote");
            // The pickup query starts from sale items, so no manifest tables are involved.
            sql.AppendLine("from vendaitem vi");
            sql.AppendLine("inner join venda v					on v.venda_id = vi.venda_id and v.empresa_id = vi.empresa_id");
            sql.AppendLine("inner join pessoa p					on p.pessoa_id = v.pessoa_cliente");
            sql.AppendLine("inner join produto pro				on pro.produto_id = vi.produto_id");
            sql.AppendLine("inner join deposito d				on d.deposito_id = vi.deposito_id");
            // Only items flagged as picked up (vendaitem_isretirada = 1) are listed.
            sql.AppendLine("where vi.vendaitem_isretirada = 1");

            //Empresa
            if (empresa?.Id > 0)
                sql.AppendLine("and v.empresa_id = @empresa_id");

            // The same three date forms, this time tested on the sale timestamp.
            if (datai != null && dataf != null)
            {
                sql.AppendLine("and v.venda_datahora between @datai and @dataf");
            }
            else if (datai != null)
            {
                sql.AppendLine("and v.venda_datahora >= @datai");
            }
            else if (dataf != null)
            {
                sql.AppendLine("and v.venda_datahora <= @dataf");
            }
            if (comssionado?.Id > 0)
            {
                sql.AppendLine("and exists(select from vendacomissionado vc where vc.venda_id = v.venda_id and vc.empresa_id = v.empresa_id and vc.pessoa_id = @comissionado limit 1)");
            }
            if (cliente?.Id > 0)
            {
                sql.AppendLine("and v.pessoa_cliente = @pessoa_cliente");
            }
            if (grupocliente?.Id > 0)
            {
                sql.AppendLine("and p.grupopessoa_id = @grupo_cliente");
            }
            if (fornecedor?.Id > 0)
            {
                sql.AppendLine("and exists(select from produtofornecedor pf where pf.produto_id = vi.produto_id and pf.pessoa_id = @fornecedor limit 1)");
            }
            if (grupofornecedor?.Id > 0)
            {
                sql.AppendLine("and exists(select from produtofornecedor pf inner join pessoa f on f.pessoa_id = pf.pessoa_id where pf.produto_id = vi.produto_id and f.grupopessoa_id = @grupofornecedor limit 1)");
            }
            if (produto?.Id > 0)
            {
                sql.AppendLine("and pro.produto_id = @produto_id");
            }
            if (marca?.Id > 0)
            {
                sql.AppendLine("and pro.marca_id = @marca_id");
            }
            if (departamento?.Id > 0)
            {
                sql.AppendLine("and pro.departamento_id = @departamento_id");
            }
            if (grupoproduto?.Id > 0)
            {
                sql.AppendLine("and pro.grupoproduto_id = @grupoproduto_id");
            }
            if (subgrupoproduto?.Id > 0)
            {
                sql.AppendLine("and pro.subgrupoproduto_id = @subgrupoproduto_id");
            }
            if (indicacao?.Id > 0)
            {
                sql.AppendLine("and exists(select from pessoa where pessoa.pessoa_id = v.pessoa_cliente and pessoa.indicacao_id = @indicacao_id)");
            }

            // Parameters are bound again for the new command, under the same tests as the text
            // above.
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);

                if (datai != null)
                    x.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai);

                if (dataf != null)
                    x.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf);

                if (comssionado?.Id > 0)
                    x.Parameters.AddWithValue("comissionado", NpgsqlTypes.NpgsqlDbType.Bigint, comssionado.Id);

                if (cliente?.Id > 0)
                    x.Parameters.AddWithValue("pessoa_cliente", NpgsqlTypes.NpgsqlDbType.Bigint, cliente.Id);

                if (grupocliente?.Id > 0)
                    x.Parameters.AddWithValue("grupo_cliente", NpgsqlTypes.NpgsqlDbType.Integer, grupocliente.Id);

                if (fornecedor?.Id > 0)
                    x.Parameters.AddWithValue("fornecedor", NpgsqlTypes.NpgsqlDbType.Bigint, fornecedor.Id);

                if (grupofornecedor?.Id > 0)
                    x.Parameters.AddWithValue("grupofornecedor", NpgsqlTypes.NpgsqlDbType.Integer, grupofornecedor.Id);

                if (produto?.Id > 0)
                    x.Parameters.AddWithValue("produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, produto.Id);

                if (marca?.Id > 0)
                    x.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, marca.Id);

                if (departamento?.Id > 0)
                    x.Parameters.AddWithValue("departamento_id", NpgsqlTypes.NpgsqlDbType.Integer, departamento.Id);

                if (grupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, grupoproduto.Id);

                if (subgrupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, subgrupoproduto.Id);

                if (indicacao?.Id > 0)
                    x.Parameters.AddWithValue("indicacao_id", NpgsqlTypes.NpgsqlDbType.Integer, indicacao.Id);


                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        lista.Add(DataReaderToEntregasRealizadas(dr));
                    }
                }
            }

            // Neither query sorts, so order within each half is unspecified.
            return lista;
        }

        /// <summary>
        /// Lists manifest items whose manifest has no matching dfe row, with a text label for the
        /// manifest status. Filters, date handling and parameter names match EntregasRealizadas.
        /// </summary>
        public List<RelatorioEntregaSemNotaFiscal> EntregasSemNotaFiscal(Empresa empresa, DateTime? datai, DateTime? dataf, Pessoa comssionado,
          Pessoa cliente, GrupoPessoa grupocliente, Pessoa fornecedor, GrupoPessoa grupofornecedor,
          Marca marca, Departamento departamento, Produto produto, GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Indicacao indicacao)
        {
            var lista = new List<RelatorioEntregaSemNotaFiscal>();

            var sql = new StringBuilder();

            sql.AppendLine("select");
            sql.AppendLine("	r.romaneio_id				as entrega_romaneio,");
            // The status number becomes a label for codes 0, 1, 2, 3 and 9. Any other code, and a
            // null status, gives an empty string.
            sql.AppendLine("case ");
            sql.AppendLine("when r.romaneio_status = 0 then 'Programado'");
            sql.AppendLine("when r.romaneio_status = 1 then 'Fechado'");
            sql.AppendLine("when r.romaneio_status = 2 then 'Faturado'");
            sql.AppendLine("when r.romaneio_status = 3 then 'Em Transito'");
            sql.AppendLine("when r.romaneio_status = 9 then 'Finalizado'");
            sql.AppendLine("else '' ");
            sql.AppendLine("end as status,");
            sql.AppendLine("	r.romaneio_previsao	 		as entrega_data,");
            sql.AppendLine("	v.venda_id					as entrega_venda,");
            sql.AppendLine("	v.empresa_id				as entrega_vendaempresa,");
            sql.AppendLine("	vi.vendaitem_id				as entrega_vendaitem,");
            sql.AppendLine("	ri.romaneioitem_quantidade	as entrega_quantidade,");
            sql.AppendLine("	v.pessoa_cliente			as entrega_pessoaid,");
            sql.AppendLine("	p.pessoa_razaosocial		as entrega_pessoanome,");
            sql.AppendLine("	pro.produto_id				as entrega_produtoid,");
            sql.AppendLine("	pro.produto_nome			as entrega_produtonome,");
            sql.AppendLine("	d.deposito_nome				as entrega_deposito,");
            // Lot comes from the sale item, so it is the same for every manifest carrying that
            // item.
            sql.AppendLine("  vi.vendaitem_lote			as entrega_lote");
            sql.AppendLine("from romaneioentrega r");
            sql.AppendLine("inner join romaneioentrega_item ri	on ri.romaneio_id = r.romaneio_id");
            sql.AppendLine("inner join vendaitem vi				on vi.vendaitem_id = ri.vendaitem_id");
            sql.AppendLine("inner join venda v					on v.venda_id = vi.venda_id and v.empresa_id = vi.empresa_id");
            sql.AppendLine("inner join pessoa p					on p.pessoa_id = v.pessoa_cliente");
            sql.AppendLine("inner join produto pro				on pro.produto_id = vi.produto_id");
            sql.AppendLine("inner join deposito d				    on d.deposito_id = vi.deposito_id");
            // The left join keeps manifests without a dfe row, and "df.dfe_id is null" below then
            // keeps only those, so any manifest with a matching dfe row is excluded.
            sql.AppendLine("left join dfe df                      on df.romaneio_id = r.romaneio_id");

            sql.AppendLine("where df.dfe_id is null");

            //Empresa
            if (empresa?.Id > 0)
                sql.AppendLine("and v.empresa_id = @empresa_id");

            // Date forms as in EntregasRealizadas, tested on the manifest's expected date.
            if (datai != null && dataf != null)
            {
                sql.AppendLine("and r.romaneio_previsao between @datai and @dataf");
            }
            else if (datai != null)
            {
                sql.AppendLine("and r.romaneio_previsao >= @datai");
            }
            else if (dataf != null)
            {
                sql.AppendLine("and r.romaneio_previsao <= @dataf");
            }
            if (comssionado?.Id > 0)
            {
                sql.AppendLine("and exists(select from vendacomissionado vc where vc.venda_id = v.venda_id and vc.empresa_id = v.empresa_id and vc.pessoa_id = @comissionado limit 1)");
            }
            if (cliente?.Id > 0)
            {
                sql.AppendLine("and v.pessoa_cliente = @pessoa_cliente");
            }
            if (grupocliente?.Id > 0)
            {
                sql.AppendLine("and p.grupopessoa_id = @grupo_cliente");
            }
            if (fornecedor?.Id > 0)
            {
                sql.AppendLine("and exists(select from produtofornecedor pf where pf.produto_id = vi.produto_id and pf.pessoa_id = @fornecedor limit 1)");
            }
            if (grupofornecedor?.Id > 0)
            {
                sql.AppendLine("and exists(select from produtofornecedor pf inner join pessoa f on f.pessoa_id = pf.pessoa_id where pf.produto_id = vi.produto_id and f.grupopessoa_id = @grupofornecedor limit 1)");
            }
            if (produto?.Id > 0)
            {
                sql.AppendLine("and pro.produto_id = @produto_id");
            }
            if (marca?.Id > 0)
            {
                sql.AppendLine("and pro.marca_id = @marca_id");
            }
            if (departamento?.Id > 0)
            {
                sql.AppendLine("and pro.departamento_id = @departamento_id");
            }
            if (grupoproduto?.Id > 0)
            {
                sql.AppendLine("and pro.grupoproduto_id = @grupoproduto_id");
            }
            if (subgrupoproduto?.Id > 0)
            {
                sql.AppendLine("and pro.subgrupoproduto_id = @subgrupoproduto_id");
            }
            if (indicacao?.Id > 0)
            {
                sql.AppendLine("and exists(select from pessoa where pessoa.pessoa_id = v.pessoa_cliente and pessoa.indicacao_id = @indicacao_id)");
            }

            // Binding mirrors the conditions above, name for name.
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);

                if (datai != null)
                    x.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai);

                if (dataf != null)
                    x.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf);

                if (comssionado?.Id > 0)
                    x.Parameters.AddWithValue("comissionado", NpgsqlTypes.NpgsqlDbType.Bigint, comssionado.Id);

                if (cliente?.Id > 0)
                    x.Parameters.AddWithValue("pessoa_cliente", NpgsqlTypes.NpgsqlDbType.Bigint, cliente.Id);

                if (grupocliente?.Id > 0)
                    x.Parameters.AddWithValue("grupo_cliente", NpgsqlTypes.NpgsqlDbType.Integer, grupocliente.Id);

                if (fornecedor?.Id > 0)
                    x.Parameters.AddWithValue("fornecedor", NpgsqlTypes.NpgsqlDbType.Bigint, fornecedor.Id);

                if (grupofornecedor?.Id > 0)
                    x.Parameters.AddWithValue("grupofornecedor", NpgsqlTypes.NpgsqlDbType.Integer, grupofornecedor.Id);

                if (produto?.Id > 0)
                    x.Parameters.AddWithValue("produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, produto.Id);

                if (marca?.Id > 0)
                    x.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, marca.Id);

                if (departamento?.Id > 0)
                    x.Parameters.AddWithValue("departamento_id", NpgsqlTypes.NpgsqlDbType.Integer, departamento.Id);

                if (grupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, grupoproduto.Id);

                if (subgrupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, subgrupoproduto.Id);

                if (indicacao?.Id > 0)
                    x.Parameters.AddWithValue("indicacao_id", NpgsqlTypes.NpgsqlDbType.Integer, indicacao.Id);


                // Each row goes through the mapper that reads the status label.
                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        lista.Add(DataReaderToEntregaSemNotaFiscal(dr));
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Lists every manifest item with a two-way label: status 0 becomes "Programado" and any
        /// other status "Não Programado". Filters are as in EntregasRealizadas, and rows are sorted
        /// by the numeric manifest status.
        /// </summary>
        public List<RelatorioEntregaProgramadoXNaoProgramado> EntregasProgramadoXNaoProgramado(Empresa empresa, DateTime? datai, DateTime? dataf, Pessoa comssionado,
        Pessoa cliente, GrupoPessoa grupocliente, Pessoa fornecedor, GrupoPessoa grupofornecedor,
        Marca marca, Departamento departamento, Produto produto, GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Indicacao indicacao)
        {
            var lista = new List<RelatorioEntregaProgramadoXNaoProgramado>();

            var sql = new StringBuilder();

            sql.AppendLine("select");
            sql.AppendLine("	r.romaneio_id				as entrega_romaneio,");
            sql.AppendLine("case ");
            // Only status 0 counts as scheduled; every other status, including null, falls into
            // the else branch.
            sql.AppendLine("when r.romaneio_status = 0 then 'Programado' else 'Não Programado' end as status,");
            sql.AppendLine("	r.romaneio_previsao	 		as entrega_data,");
            sql.AppendLine("	v.venda_id					as entrega_venda,");
            sql.AppendLine("	v.empresa_id				as entrega_vendaempresa,");
            sql.AppendLine("	vi.vendaitem_id				as entrega_vendaitem,");
            sql.AppendLine("	ri.romaneioitem_quantidade	as entrega_quantidade,");
            sql.AppendLine("	v.pessoa_cliente			as entrega_pessoaid,");
            sql.AppendLine("	p.pessoa_razaosocial		as entrega_pessoanome,");
            sql.AppendLine("	pro.produto_id				as entrega_produtoid,");
            sql.AppendLine("	pro.produto_nome			as entrega_produtonome,");
            sql.AppendLine("	d.deposito_nome				as entrega_deposito,");
            sql.AppendLine("  vi.vendaitem_lote			as entrega_lote");
            sql.AppendLine("from romaneioentrega r");
            sql.AppendLine("inner join romaneioentrega_item ri	on ri.romaneio_id = r.romaneio_id");
            sql.AppendLine("inner join vendaitem vi				on vi.vendaitem_id = ri.vendaitem_id");
            sql.AppendLine("inner join venda v					on v.venda_id = vi.venda_id and v.empresa_id = vi.empresa_id");
            sql.AppendLine("inner join pessoa p					on p.pessoa_id = v.pessoa_cliente");
            sql.AppendLine("inner join produto pro				on pro.produto_id = vi.produto_id");
            sql.AppendLine("inner join deposito d				    on d.deposito_id = vi.deposito_id");

            // With no filters, every manifest item is returned.
            sql.AppendLine("where 1 = 1");

            //Empresa
            if (empresa?.Id > 0)
                sql.AppendLine("and v.empresa_id = @empresa_id");

            if (datai != null && dataf != null)
            {
                sql.AppendLine("and r.romaneio_previsao between @datai and @dataf");
            }
            else if (datai != null)
            {
                sql.AppendLine("and r.romaneio_previsao >= @datai");
            }
            else if (dataf != null)
            {
                sql.AppendLine("and r.romaneio_previsao <= @dataf");
            }
            if (comssionado?.Id > 0)
            {
                sql.AppendLine("and exists(select from vendacomissionado vc where vc.venda_id = v.venda_id and vc.empresa_id = v.empresa_id and vc.pessoa_id = @comissionado limit 1)");
            }
            if (cliente?.Id > 0)
            {
                sql.AppendLine("and v.pessoa_cliente = @pessoa_cliente");
            }
            if (grupocliente?.Id > 0)
            {
                sql.AppendLine("and p.grupopessoa_id = @grupo_cliente");
            }
            if (fornecedor?.Id > 0)
            {
                sql.AppendLine("and exists(select from produtofornecedor pf where pf.produto_id = vi.produto_id and pf.pessoa_id = @fornecedor limit 1)");
            }
            if (grupofornecedor?.Id > 0)
            {
                sql.AppendLine("and exists(select from produtofornecedor pf inner join pessoa f on f.pessoa_id = pf.pessoa_id where pf.produto_id = vi.produto_id and f.grupopessoa_id = @grupofornecedor limit 1)");
            }
            if (produto?.Id > 0)
            {
                sql.AppendLine("and pro.produto_id = @produto_id");
            }
            if (marca?.Id > 0)
            {
                sql.AppendLine("and pro.marca_id = @marca_id");
            }
            if (departamento?.Id > 0)
            {
                sql.AppendLine("and pro.departamento_id = @departamento_id");
            }
            if (grupoproduto?.Id > 0)
            {
                sql.AppendLine("and pro.grupoproduto_id = @grupoproduto_id");
            }
            if (subgrupoproduto?.Id > 0)
            {
                sql.AppendLine("and pro.subgrupoproduto_id = @subgrupoproduto_id");
            }
            if (indicacao?.Id > 0)
            {
                sql.AppendLine("and exists(select from pessoa where pessoa.pessoa_id = v.pessoa_cliente and pessoa.indicacao_id = @indicacao_id)");
            }

            // Sorting by the numeric status puts lower codes first, so status 0 precedes higher
            // ones. Order within one status is unspecified.
            sql.AppendLine("order by r.romaneio_status ");

            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);

                if (datai != null)
                    x.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai);

                if (dataf != null)
                    x.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf);

                if (comssionado?.Id > 0)
                    x.Parameters.AddWithValue("comissionado", NpgsqlTypes.NpgsqlDbType.Bigint, comssionado.Id);

                if (cliente?.Id > 0)
                    x.Parameters.AddWithValue("pessoa_cliente", NpgsqlTypes.NpgsqlDbType.Bigint, cliente.Id);

                if (grupocliente?.Id > 0)
                    x.Parameters.AddWithValue("grupo_cliente", NpgsqlTypes.NpgsqlDbType.Integer, grupocliente.Id);

                if (fornecedor?.Id > 0)
                    x.Parameters.AddWithValue("fornecedor", NpgsqlTypes.NpgsqlDbType.Bigint, fornecedor.Id);

                if (grupofornecedor?.Id > 0)
                    x.Parameters.AddWithValue("grupofornecedor", NpgsqlTypes.NpgsqlDbType.Integer, grupofornecedor.Id);

                if (produto?.Id > 0)
                    x.Parameters.AddWithValue("produto_id", NpgsqlTypes.NpgsqlDbType.Bigint, produto.Id);

                if (marca?.Id > 0)
                    x.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, marca.Id);

                if (departamento?.Id > 0)
                    x.Parameters.AddWithValue("departamento_id", NpgsqlTypes.NpgsqlDbType.Integer, departamento.Id);

                if (grupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, grupoproduto.Id);

                if (subgrupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, subgrupoproduto.Id);

                if (indicacao?.Id > 0)
                    x.Parameters.AddWithValue("indicacao_id", NpgsqlTypes.NpgsqlDbType.Integer, indicacao.Id);


                // Rows are mapped with the status label computed in SQL.
                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        lista.Add(DataReaderToRelatorioEntregasProgramadoXNaoProgramado(dr));
                    }
                }
            }

            return lista;
        }
        /// <summary>
        /// Sums sale item total and quantity per product within the date range, with optional sale
        /// type, sale status, company and classification filters. Only produto_id, total and
        /// quantidade are copied into each result, and its Produto carries only the Id.
        /// </summary>
        public List<VendaAnaliseDoisPeriodos> AnaliseSortimento(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa, Departamento departamento, Marca marca, GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto, Core.Model.TipoVenda? tipo, StatusVenda? status)
        {
            var sql = new StringBuilder();
            // Product prices and classification names are selected alongside the sums.
            sql.AppendLine("select produto.produto_id, produto.produto_nome, produto.produto_custo_final, produto.produto_venda_valor,");
            sql.AppendLine("departamento.departamento_nome, marca.marca_nome, grupoproduto.grupoproduto_nome, subgrupoproduto.subgrupoproduto_nome,");
            sql.AppendLine("sum(vendaitem.vendaitem_total) as total,");
            sql.AppendLine("sum(vendaitem.vendaitem_quantidade) as quantidade from vendaitem");
            sql.AppendLine("inner join venda \t\t\t    on venda.venda_id = vendaitem.venda_id and venda.empresa_id = vendaitem.empresa_id");
            sql.AppendLine("inner join produto \t\t    on produto.produto_id = vendaitem.produto_id");
            sql.AppendLine("inner join departamento\t    on departamento.departamento_id = produto.departamento_id");
            sql.AppendLine("inner join marca \t\t\t    on marca.marca_id = produto.marca_id");
            sql.AppendLine("inner join grupoproduto\t    on grupoproduto.grupoproduto_id = produto.grupoproduto_id");
            // All four classification joins are inner, so a product missing its department, brand,
            // group or subgroup is left out even when no filter is set.
            sql.AppendLine("inner join subgrupoproduto\ton subgrupoproduto.subgrupoproduto_id = produto.subgrupoproduto_id");
            // Unlike VendaAgrupada, no type or status is fixed here. With tipo and status null,
            // every sale in the range counts.
            sql.AppendLine("where venda.venda_datahora between @datai and @dataf");
            if (tipo != null)
                sql.AppendLine("and venda.venda_tipo = @venda_tipo");
            if (status != null)
                sql.AppendLine("and venda.venda_status = @venda_status");
            if (empresa?.Id > 0)
                sql.AppendLine("and venda.empresa_id = @empresa_id");
            if (departamento?.Id > 0)
                sql.AppendLine("and departamento.departamento_id = @departamento_id");
            if (marca?.Id > 0)
                sql.AppendLine("and produto.marca_id = @marca_id");
            if (grupoproduto?.Id > 0)
                sql.AppendLine("and produto.grupoproduto_id = @grupoproduto_id");
            if (subgrupoproduto?.Id > 0)
                sql.AppendLine("and produto.subgrupoproduto_id = @subgrupoproduto_id");
            // Groups by produto_id (position 1) plus the four names. PostgreSQL accepts the other
            // produto columns in the select only when produto_id is produto's primary key, because
            // they then depend on it.
            sql.AppendLine("group by 1,5,6,7,8");

            var lista = new List<VendaAnaliseDoisPeriodos>();
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                x.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                x.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.UtcDateTime);
                // A null type or status adds neither its condition nor its parameter.
                // Convert.ToInt32 on the boxed enum gives its underlying number.
                if (tipo != null)
                    x.Parameters.AddWithValue("venda_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo));
                if (status != null)
                    x.Parameters.AddWithValue("venda_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(status));
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                if (departamento?.Id > 0)
                    x.Parameters.AddWithValue("departamento_id", NpgsqlTypes.NpgsqlDbType.Integer, departamento.Id);
                if (marca?.Id > 0)
                    x.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, marca.Id);
                if (grupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, grupoproduto.Id);
                if (subgrupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, subgrupoproduto.Id);

                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        var venda = new VendaAnaliseDoisPeriodos();
                        // The id is reparsed from text, and a product row is not loaded.
                        venda.Produto = new Produto() { Id = long.Parse(dr["produto_id"].ToString()) };
                        venda.Total = decimal.Parse(dr["total"].ToString());
                        venda.Quantidade = decimal.Parse(dr["quantidade"].ToString());
                        lista.Add(venda);
                    }
                }
            }
            return lista;
        }
        /// <summary>
        /// Per-product totals of returns with status Finalizado in the return date range, prorated
        /// like DevolucaoAgrupada. For example, returning 1 of 4 units of an item totalling 80.00
        /// adds 20.00. Quantity is the returned quantity, and the result type matches
        /// AnaliseSortimento.
        /// </summary>
        public List<VendaAnaliseDoisPeriodos> AnaliseSortimentoDevolucao(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa, Departamento departamento, Marca marca, GrupoProduto grupoproduto, SubGrupoProduto subgrupoproduto)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select produto.produto_id, produto.produto_nome, produto.produto_custo_final, produto.produto_venda_valor,");
            sql.AppendLine("departamento.departamento_nome, marca.marca_nome, grupoproduto.grupoproduto_nome, subgrupoproduto.subgrupoproduto_nome,");
            sql.AppendLine("sum(round((devolucaoitem.devolucaoitem_quantidade / vendaitem.vendaitem_quantidade) * vendaitem.vendaitem_total,2)) as total,");
            sql.AppendLine("sum(devolucaoitem.devolucaoitem_quantidade) as quantidade from devolucaoitem");
            // The header join uses both keys, and the item links back to its sale item, which
            // supplies product and value.
            sql.AppendLine("inner join devolucao          on devolucao.empresa_id = devolucaoitem.empresa_id and devolucao.devolucao_id = devolucaoitem.devolucao_id");
            sql.AppendLine("inner join vendaitem          on vendaitem.vendaitem_id = devolucaoitem.vendaitem_id");
            sql.AppendLine("inner join venda              on venda.venda_id = vendaitem.venda_id and venda.empresa_id = vendaitem.empresa_id");
            sql.AppendLine("inner join produto \t\t    on produto.produto_id = vendaitem.produto_id");
            sql.AppendLine("inner join departamento\t    on departamento.departamento_id = produto.departamento_id");
            sql.AppendLine("inner join marca \t\t\t    on marca.marca_id = produto.marca_id");
            sql.AppendLine("inner join grupoproduto\t    on grupoproduto.grupoproduto_id = produto.grupoproduto_id");
            sql.AppendLine("inner join subgrupoproduto\ton subgrupoproduto.subgrupoproduto_id = produto.subgrupoproduto_id");
            // The range applies to the return date, and only Finalizado returns count.
            sql.AppendLine("where devolucao.devolucao_status = @devolucao_status and devolucao.devolucao_datahora between @datai and @dataf");
            if (empresa?.Id > 0)
                sql.AppendLine("and devolucao.empresa_id = @empresa_id");
            if (departamento?.Id > 0)
                sql.AppendLine("and departamento.departamento_id = @departamento_id");
            if (marca?.Id > 0)
                sql.AppendLine("and produto.marca_id = @marca_id");
            if (grupoproduto?.Id > 0)
                sql.AppendLine("and produto.grupoproduto_id = @grupoproduto_id");
            if (subgrupoproduto?.Id > 0)
                sql.AppendLine("and produto.subgrupoproduto_id = @subgrupoproduto_id");
            // Same grouping as AnaliseSortimento, with the same reliance on produto_id determining
            // the other produto columns.
            sql.AppendLine("group by 1,5,6,7,8");

            var lista = new List<VendaAnaliseDoisPeriodos>();
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                x.Parameters.AddWithValue("devolucao_status", NpgsqlDbType.Integer, Convert.ToInt32(StatusDevolucao.Finalizado));
                x.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                x.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.UtcDateTime);
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                if (departamento?.Id > 0)
                    x.Parameters.AddWithValue("departamento_id", NpgsqlTypes.NpgsqlDbType.Integer, departamento.Id);
                if (marca?.Id > 0)
                    x.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, marca.Id);
                if (grupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, grupoproduto.Id);
                if (subgrupoproduto?.Id > 0)
                    x.Parameters.AddWithValue("subgrupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, subgrupoproduto.Id);

                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        var venda = new VendaAnaliseDoisPeriodos();
                        venda.Produto = new Produto() { Id = long.Parse(dr["produto_id"].ToString()) };
                        venda.Total = decimal.Parse(dr["total"].ToString());
                        venda.Quantidade = decimal.Parse(dr["quantidade"].ToString());
                        lista.Add(venda);
                    }
                }
            }
            return lista;
        }
        /// <summary>
        /// Sums sale item totals per product department within the date range, with optional type,
        /// status and company filters. Each result carries the department id and name.
        /// </summary>
        public List<VendaAnaliseDoisPeriodos> AnaliseContribuicao(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa, Core.Model.TipoVenda? tipo, StatusVenda? status)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select departamento.departamento_id, departamento.departamento_nome,");
            sql.AppendLine("sum(vendaitem.vendaitem_total) as total");
            sql.AppendLine("from vendaitem");
            sql.AppendLine("inner join venda \t\t\t    on venda.venda_id = vendaitem.venda_id and venda.empresa_id = vendaitem.empresa_id");
            sql.AppendLine("inner join produto \t\t    on produto.produto_id = vendaitem.produto_id");
            // Products without a department row drop out through the inner join.
            sql.AppendLine("inner join departamento\t    on departamento.departamento_id = produto.departamento_id");
            sql.AppendLine("where venda.venda_datahora between @datai and @dataf");
            if (tipo != null)
                sql.AppendLine("and venda.venda_tipo = @venda_tipo");
            if (status != null)
                sql.AppendLine("and venda.venda_status = @venda_status");
            if (empresa?.Id > 0)
                sql.AppendLine("and venda.empresa_id = @empresa_id");
            // Grouping by id and name yields one row per department.
            sql.AppendLine("group by 1,2");

            var lista = new List<VendaAnaliseDoisPeriodos>();
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                x.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                x.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.UtcDateTime);
                if (tipo != null)
                    x.Parameters.AddWithValue("venda_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo));
                if (status != null)
                    x.Parameters.AddWithValue("venda_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(status));
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);

                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        var venda = new VendaAnaliseDoisPeriodos();
                        // The department id is parsed as int, so ids must fit in 32 bits.
                        venda.Departamento = new Departamento() { Id = int.Parse(dr["departamento_id"].ToString()), Nome = dr["departamento_nome"].ToString() };
                        venda.Total = decimal.Parse(dr["total"].ToString());
                        lista.Add(venda);
                    }
                }
            }
            return lista;
        }
        /// <summary>
        /// Department totals of returns with status Finalizado. Each returned item is valued at its
        /// share of the sale item total, rounded to 2 decimals per row; for example, 3 of 6 units
        /// of a 45.00 item add 22.50.
        /// </summary>
        public List<VendaAnaliseDoisPeriodos> AnaliseContribuicaoDevolucao(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select departamento.departamento_id, departamento.departamento_nome,");
            sql.AppendLine("sum(round((devolucaoitem.devolucaoitem_quantidade / vendaitem.vendaitem_quantidade) * vendaitem.vendaitem_total,2)) as total");
            sql.AppendLine("from devolucaoitem");
            sql.AppendLine("inner join devolucao \t\ton devolucao.empresa_id = devolucaoitem.empresa_id and devolucao.devolucao_id = devolucaoitem.devolucao_id");
            sql.AppendLine("inner join vendaitem \t\ton vendaitem.vendaitem_id = devolucaoitem.vendaitem_id");
            sql.AppendLine("inner join venda     \t\ton venda.venda_id = vendaitem.venda_id and venda.empresa_id = vendaitem.empresa_id");
            sql.AppendLine("inner join produto   \t\ton produto.produto_id = vendaitem.produto_id");
            sql.AppendLine("inner join departamento\ton departamento.departamento_id = produto.departamento_id");
            // Only the company filter is optional here; the range is tested on the return date.
            sql.AppendLine("where devolucao.devolucao_status = @devolucao_status and devolucao.devolucao_datahora between @datai and @dataf");
            if (empresa?.Id > 0)
                sql.AppendLine("and devolucao.empresa_id = @empresa_id");
            sql.AppendLine("group by 1,2");

            var lista = new List<VendaAnaliseDoisPeriodos>();
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                x.Parameters.AddWithValue("devolucao_status", NpgsqlDbType.Integer, Convert.ToInt32(StatusDevolucao.Finalizado));
                x.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                x.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.UtcDateTime);
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);

                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        var venda = new VendaAnaliseDoisPeriodos();
                        venda.Departamento = new Departamento() { Id = int.Parse(dr["departamento_id"].ToString()), Nome = dr["departamento_nome"].ToString() };
                        venda.Total = decimal.Parse(dr["total"].ToString());
                        lista.Add(venda);
                    }
                }
            }
            return lista;
        }
        /// <summary>
        /// Totals sale items per billing method of the sale. When incluirdevolucao is true, it also
        /// subtracts return totals, taken per billing method of the originating sale. The result
        /// has one entry per billing method seen in either query.
        /// </summary>
        public List<VendaFormaCobranca> VendaPorFormaCobranca(DateTimeOffset datai, DateTimeOffset dataf, Empresa empresa, bool incluirdevolucao)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select formacobranca.formacobranca_id, formacobranca.formacobranca_nome,");
            sql.AppendLine("sum(vendaitem.vendaitem_total) as total from venda");
            sql.AppendLine("inner join vendaitem \t\ton vendaitem.venda_id = venda.venda_id and vendaitem.empresa_id = venda.empresa_id");
            // The billing method is taken from the sale header, so all items of a sale land on the
            // same method.
            sql.AppendLine("inner join formacobranca \ton formacobranca.formacobranca_id = venda.formacobranca_id");
            sql.AppendLine("where venda.venda_datahora between @datai and @dataf");
            // Sale type and status are written as the literal 1, so no parameter is bound for
            // them.
            sql.AppendLine("and venda.venda_tipo = 1 and venda.venda_status = 1");
            if (empresa?.Id > 0)
                sql.AppendLine("and venda.empresa_id = @empresa_id");
            // Grouping by id and name gives at most one row per billing method, which the merge
            // below relies on.
            sql.AppendLine("group by 1, 2");

            var lista = new List<VendaFormaCobranca>();
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                x.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                x.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.UtcDateTime);
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);

                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        var venda = new VendaFormaCobranca();
                        venda.FormaCobranca = new FormaCobranca() { Id = int.Parse(dr["formacobranca_id"].ToString()), Nome = dr["formacobranca_nome"].ToString() };
                        venda.Total = decimal.Parse(dr["total"].ToString());
                        lista.Add(venda);
                    }
                }
            }
            // Returns are read only on request, and the builder is then reused.
            if (incluirdevolucao)
            {
                sql.Clear();
                // Returns use the stored devolucaoitem_total directly, without the proration of
                // the other return queries.
                sql.AppendLine("select formacobranca.formacobranca_id, formacobranca.formacobranca_nome, sum(devolucaoitem.devolucaoitem_total) as total from devolucaoitem");
                sql.AppendLine("inner join devolucao on devolucao.empresa_id = devolucaoitem.empresa_id and devolucao.devolucao_id = devolucaoitem.devolucao_id");
                sql.AppendLine("inner join vendaitem on vendaitem.vendaitem_id = devolucaoitem.vendaitem_id");
                sql.AppendLine("inner join venda on venda.empresa_id = vendaitem.empresa_id and venda.venda_id = vendaitem.venda_id");
                sql.AppendLine("inner join formacobranca on formacobranca.formacobranca_id = venda.formacobranca_id");
                sql.AppendLine("where devolucao.devolucao_datahora between @datai and @dataf");
                // Return status is also the literal 1, and the range applies to the return date.
                sql.AppendLine("and devolucao.devolucao_status = 1");
                if (empresa?.Id > 0)
                    sql.AppendLine("and devolucao.empresa_id = @empresa_id");
                sql.AppendLine("group by formacobranca.formacobranca_id, formacobranca.formacobranca_nome");
                using (var x = _Conexao.GetCommand(sql.ToString()))
                {
                    x.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                    x.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.UtcDateTime);
                    if (empresa?.Id > 0)
                        x.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);

                    using (var dr = _Conexao.ExecuteReader(x))
                    {
                        while (dr.Read())
                        {
                            var venda = new VendaFormaCobranca();
                            venda.FormaCobranca = new FormaCobranca() { Id = int.Parse(dr["formacobranca_id"].ToString()), Nome = dr["formacobranca_nome"].ToString() };
                            venda.Total = decimal.Parse(dr["total"].ToString());
                            // A return total for a method already in the list is subtracted; for
                            // example, sales of 500.00 and returns of 120.00 give 380.00. Each
                            // query groups by the id, so at most one entry matches.
                            if (lista.Exists(item => item.FormaCobranca.Id == venda.FormaCobranca.Id))
                                lista.Find(item => item.FormaCobranca.Id == venda.FormaCobranca.Id).Total -= venda.Total;
                            else
                            {
                                // A method with returns but no sales is added with a negated
                                // total, e.g. 50.00 becomes -50.00.
                                venda.Total = venda.Total * -1;
                                lista.Add(venda);
                            }
                        }
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Finds people flagged as representative or vendor who appear as commissioned on sales
        /// with status 1, grouped by person and company, whose most recent such sale date is more
        /// than dias days old. For each row it also sums the item totals of the group's highest
        /// sale id.
        /// </summary>
        public List<RelatorioParceiro> ParceirosNaoVenderamDias(Empresa empresa, int dias)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select pessoa.pessoa_id, pessoa.pessoa_razaosocial, venda.empresa_id,");
            // The date is cast to date before taking the max, so the time of day is dropped.
            sql.AppendLine("max(venda.venda_id) as idvenda, max(venda.venda_datahora::date) as ultimadatavenda from venda");
            // Commissioned rows of any vendacomissionado_tipo link a person to a sale.
            sql.AppendLine("inner join vendacomissionado on vendacomissionado.empresa_id = venda.empresa_id and vendacomissionado.venda_id = venda.venda_id");
            sql.AppendLine("inner join pessoa on pessoa.pessoa_id = vendacomissionado.pessoa_id");
            sql.AppendLine("where venda.venda_status = 1 and (pessoa.pessoa_isrepresentante = 1 or pessoa.pessoa_isvendedor = 1)");
            // dias is written into an interval literal. A group is kept when last date + dias days
            // is before today: with dias 30, a last sale 31 days ago passes and one exactly 30
            // days ago does not.
            sql.AppendLine($"group by 1,2,3 having max(venda.venda_datahora::date) + interval '{dias} days' < current_date");
            // This line comes after the having clause and becomes part of it. That works because
            // venda.empresa_id is one of the grouping columns.
            if (empresa?.Id > 0)
                sql.AppendLine("and venda.empresa_id = @empresa_id");
            var lista = new List<RelatorioParceiro>();
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        // idvenda and ultimadatavenda are separate maxima: the highest sale id and
                        // the latest date in the group.
                        var parceiro = new RelatorioParceiro();
                        parceiro.IdParceiro = long.Parse(dr["pessoa_id"].ToString());
                        parceiro.NomeParceiro = dr["pessoa_razaosocial"].ToString();
                        parceiro.IdEmpresaUltimaVenda = int.Parse(dr["empresa_id"].ToString());
                        parceiro.IdUltimaVenda = long.Parse(dr["idvenda"].ToString());
                        // The date-only value is formatted and parsed back as a DateTimeOffset,
                        // which takes the local offset.
                        parceiro.DataUltimaVenda = DateTimeOffset.Parse(dr["ultimadatavenda"].ToString());
                        // A separate Conexao is opened for each result row to list the sale's
                        // items through VendaItemDal and sum their Total. It is disposed at the
                        // end of the iteration, while the outer reader stays open on _Conexao.
                        using (var c = new Conexao())
                            parceiro.ValorUltimaVenda = new VendaItemDal(c).Listar(new Empresa { Id = parceiro.IdEmpresaUltimaVenda }, new Venda { Id = parceiro.IdUltimaVenda, IdEmpresa = parceiro.IdEmpresaUltimaVenda }).Sum(item => item.Total);
                        lista.Add(parceiro);
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Same as ParceirosNaoVenderamDias, except that the join also requires the commissioned
        /// person to be the sale's client. It measures how long since a representative or vendor
        /// last appeared as both client and commissioned on a status 1 sale.
        /// </summary>
        public List<RelatorioParceiro> ParceirosNaoCompraramDias(Empresa empresa, int dias)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select pessoa.pessoa_id, pessoa.pessoa_razaosocial, venda.empresa_id,");
            sql.AppendLine("max(venda.venda_id) as idvenda, max(venda.venda_datahora::date) as ultimadatavenda from venda");
            sql.AppendLine("inner join vendacomissionado on vendacomissionado.empresa_id = venda.empresa_id and vendacomissionado.venda_id = venda.venda_id");
            // The extra join condition is what sets this report apart from the previous one.
            sql.AppendLine("inner join pessoa on pessoa.pessoa_id = vendacomissionado.pessoa_id and venda.pessoa_cliente = vendacomissionado.pessoa_id");
            sql.AppendLine("where venda.venda_status = 1 and (pessoa.pessoa_isrepresentante = 1 or pessoa.pessoa_isvendedor = 1)");
            // The interval and having logic are as in ParceirosNaoVenderamDias, including the
            // company filter landing in the having clause.
            sql.AppendLine($"group by 1,2,3 having max(venda.venda_datahora::date) + interval '{dias} days' < current_date");
            if (empresa?.Id > 0)
                sql.AppendLine("and venda.empresa_id = @empresa_id");
            var lista = new List<RelatorioParceiro>();
            using (var x = _Conexao.GetCommand(sql.ToString()))
            {
                if (empresa?.Id > 0)
                    x.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                using (var dr = _Conexao.ExecuteReader(x))
                {
                    while (dr.Read())
                    {
                        var parceiro = new RelatorioParceiro();
                        parceiro.IdParceiro = long.Parse(dr["pessoa_id"].ToString());
                        parceiro.NomeParceiro = dr["pessoa_razaosocial"].ToString();
                        parceiro.IdEmpresaUltimaVenda = int.Parse(dr["empresa_id"].ToString());
                        parceiro.IdUltimaVenda = long.Parse(dr["idvenda"].ToString());
                        parceiro.DataUltimaVenda = DateTimeOffset.Parse(dr["ultimadatavenda"].ToString());
                        // Each row again opens its own connection to sum the items of the highest
                        // sale id.
                        using (var c = new Conexao())
                            parceiro.ValorUltimaVenda = new VendaItemDal(c).Listar(new Empresa { Id = parceiro.IdEmpresaUltimaVenda }, new Venda { Id = parceiro.IdUltimaVenda, IdEmpresa = parceiro.IdEmpresaUltimaVenda }).Sum(item => item.Total);
                        lista.Add(parceiro);
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Maps a row from either delivery query, and pickup rows parse as RomaneioId 0. Every
        /// value passes through ToString and Parse, so a null lot becomes an empty string, while a
        /// null id, quantity or date makes Parse throw.
        /// </summary>
        RelatorioEntregaRealizada DataReaderToEntregasRealizadas(DbDataReader reader)
        {
            var item = new RelatorioEntregaRealizada();
            item.Origem = reader["entrega_origem"].ToString();
            item.RomaneioId = long.Parse(reader["entrega_romaneio"].ToString());
            // The timestamp is formatted and reparsed with the current culture. The default format
            // prints no fractional seconds, so those are dropped.
            item.DataHora = DateTime.Parse(reader["entrega_data"].ToString());
            item.VendaId = long.Parse(reader["entrega_venda"].ToString());
            item.EmpresaId = int.Parse(reader["entrega_vendaempresa"].ToString());
            // Ids are parsed as long, and the company id as int.
            item.VendaItemId = long.Parse(reader["entrega_vendaitem"].ToString());
            item.Quantidade = decimal.Parse(reader["entrega_quantidade"].ToString());
            item.ClienteId = long.Parse(reader["entrega_pessoaid"].ToString());
            item.ClienteNome = reader["entrega_pessoanome"].ToString();
            item.ProdutoID = long.Parse(reader["entrega_produtoid"].ToString());
            item.ProdutoNome = reader["entrega_produtonome"].ToString();
            // The deposit name is copied as text, so a null name becomes an empty string.
            item.DepositoNome = (reader["entrega_deposito"].ToString());
            item.Lote = reader["entrega_lote"].ToString();
            return item;
        }

        /// <summary>
        /// Maps a row of EntregasSemNotaFiscal. Columns match DataReaderToEntregasRealizadas except
        /// that the origin label is replaced by the status label.
        /// </summary>
        RelatorioEntregaSemNotaFiscal DataReaderToEntregaSemNotaFiscal(DbDataReader reader)
        {
            var item = new RelatorioEntregaSemNotaFiscal();
            item.RomaneioId = long.Parse(reader["entrega_romaneio"].ToString());
            // Status is the label computed in SQL, or an empty string for unlisted codes, not the
            // numeric code.
            item.Status = reader["status"].ToString();
            item.DataHora = DateTime.Parse(reader["entrega_data"].ToString());
            item.VendaId = long.Parse(reader["entrega_venda"].ToString());
            item.EmpresaId = int.Parse(reader["entrega_vendaempresa"].ToString());
            item.VendaItemId = long.Parse(reader["entrega_vendaitem"].ToString());
            item.Quantidade = decimal.Parse(reader["entrega_quantidade"].ToString());
            item.ClienteId = long.Parse(reader["entrega_pessoaid"].ToString());
            item.ClienteNome = reader["entrega_pessoanome"].ToString();
            item.ProdutoID = long.Parse(reader["entrega_produtoid"].ToString());
            item.ProdutoNome = reader["entrega_produtonome"].ToString();
            item.DepositoNome = (reader["entrega_deposito"].ToString());
            item.Lote = reader["entrega_lote"].ToString();
            return item;
        }

        /// <summary>
        /// Maps a row of EntregasProgramadoXNaoProgramado, where Status holds one of the two labels
        /// produced by the query.
        /// </summary>
        RelatorioEntregaProgramadoXNaoProgramado DataReaderToRelatorioEntregasProgramadoXNaoProgramado(DbDataReader reader)
        {
            var item = new RelatorioEntregaProgramadoXNaoProgramado();
            // Every manifest row carries a real manifest id here, as this query has no pickup
            // half.
            item.RomaneioId = long.Parse(reader["entrega_romaneio"].ToString());
            item.Status = reader["status"].ToString();
            item.DataHora = DateTime.Parse(reader["entrega_data"].ToString());
            item.VendaId = long.Parse(reader["entrega_venda"].ToString());
            item.EmpresaId = int.Parse(reader["entrega_vendaempresa"].ToString());
            item.VendaItemId = long.Parse(reader["entrega_vendaitem"].ToString());
            item.Quantidade = decimal.Parse(reader["entrega_quantidade"].ToString());
            item.ClienteId = long.Parse(reader["entrega_pessoaid"].ToString());
            item.ClienteNome = reader["entrega_pessoanome"].ToString();
            item.ProdutoID = long.Parse(reader["entrega_produtoid"].ToString());
            item.ProdutoNome = reader["entrega_produtonome"].ToString();
            item.DepositoNome = (reader["entrega_deposito"].ToString());
            item.Lote = reader["entrega_lote"].ToString();
            return item;
        }
    }
}
