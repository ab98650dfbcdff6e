/*
 * Aggregates the items of documents flagged dfe_isemissaopropria = 1 into one NotaPropriaAgrupado
 * per company, brand, CFOP, NCM or model. ListarAgrupado joins the product, brand, company and
 * person tables only when the grouping or a filter reads them. It applies each object filter only
 * when that object's Id is above zero, and binds parameters under the same conditions. Because the
 * query works at item level, documents are counted with count distinct, while quantities and
 * values are summed per item. DataReaderToClass maps each row and turns null sums into zero.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Contracts;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class RelatorioFiscalAdoPg : ClasseAdoPg, IRelatorioFiscalAdo
    {
        public RelatorioFiscalAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// A null or empty modelos applies no model filter, and periodo chooses whether emission or
        /// operation datetime is bounded by datai and dataf.
        /// </summary>
        public List<NotaPropriaAgrupado> ListarAgrupado(RelatorioFiscalAgrupador agrupador, Empresa empresa, DfeModelo[] modelos, DfePeriodoFiltro periodo, DateTime datai, DateTime dataf, Pessoa pessoa, GrupoPessoa grupopessoa, Marca marca, Departamento departamento, Produto produto, GrupoProduto grupoproduto)
        {
            var SQL = new StringBuilder();

            SQL.AppendLine("select");

            // Every case puts id and nome first so "group by 1, 2 order by 2" works; for CFOP, NCM
            // and model the same column fills both.
            switch (agrupador)
            {
                case RelatorioFiscalAgrupador.Empresa: SQL.AppendLine("dfe.empresa_id as id, empresa.empresa_nomefantasia  as nome,"); break;
                case RelatorioFiscalAgrupador.Marca: SQL.AppendLine("m.marca_id as id, m.marca_nome as nome,"); break;
                case RelatorioFiscalAgrupador.Cfop: SQL.AppendLine("dfe_item.dfeitem_cfop as id, dfe_item.dfeitem_cfop as nome,"); break;
                case RelatorioFiscalAgrupador.Ncm: SQL.AppendLine("dfe_item.dfeitem_ncm as id, dfe_item.dfeitem_ncm as nome,"); break;
                case RelatorioFiscalAgrupador.Modelo: SQL.AppendLine("dfe.dfe_modelo as id, dfe.dfe_modelo as nome,"); break;
            }

            // A document with three items adds 1 to operacoes but all three items to the sums;
            // bruto multiplies per item, for example 2 × 15.50 = 31.00.
            SQL.AppendLine("    count(distinct dfe.dfe_id)               as operacoes,");
            SQL.AppendLine("    sum(dfe_item.dfeitem_quantidade)         as quantidade,");
            SQL.AppendLine("    sum(dfe_item.dfeitem_quantidade *");
            SQL.AppendLine("        dfe_item.dfeitem_valorunitario)      as bruto,");
            SQL.AppendLine("    sum(dfe_item.dfeitem_desconto)           as desconto,");
            SQL.AppendLine("    sum(dfe_item.dfeitem_frete)              as frete,");
            SQL.AppendLine("    sum(dfe_item.dfeitem_seguro)             as seguro,");
            SQL.AppendLine("    sum(dfe_item.dfeitem_outrasdespesas)     as despesas,");
            SQL.AppendLine("    sum(icms.dfeitemicms_icmsvalor)          as icms,");
            SQL.AppendLine("    sum(icms.dfeitemicms_icmsstvalor)        as icmsst,");
            SQL.AppendLine("    sum(ipi.dfeitemipi_valor)                as ipi,");
            SQL.AppendLine("    sum(pis.dfeitempis_valor)                as pis,");
            SQL.AppendLine("    sum(cofins.dfeitemcofins_valor)          as cofins");
            SQL.AppendLine("from dfe_item");
            SQL.AppendLine("inner join dfe                     on dfe.dfe_id            = dfe_item.dfe_id");
            // The product join is needed for brand grouping and for the brand, department and
            // product-group filters, which read p; the product filter uses dfe_item.produto_id and
            // does not need it.
            if (agrupador == RelatorioFiscalAgrupador.Marca || (marca?.Id ?? 0) > 0 || (departamento?.Id ?? 0) > 0 || (grupoproduto?.Id ?? 0) > 0) SQL.AppendLine("inner join produto p           on p.produto_id          = dfe_item.produto_id");
            // The left join keeps items whose product has no brand; they form a group with null id
            // and nome, which the mapper turns into Id 0.
            if (agrupador == RelatorioFiscalAgrupador.Marca) SQL.AppendLine("left  join marca m             on m.marca_id            = p.marca_id");
            if (agrupador == RelatorioFiscalAgrupador.Empresa) SQL.AppendLine("inner join empresa             on empresa.empresa_id    = dfe.empresa_id");
            // The recipient's person row is joined only for the person-group filter.
            if ((grupopessoa?.Id ?? 0) > 0) SQL.AppendLine("inner join pessoa              on pessoa.pessoa_id      = dfe.pessoa_destinatario");
            // Items with no ICMS, PIS or COFINS row are excluded by these inner joins; IPI is left
            // joined, so its sum can be null.
            SQL.AppendLine("inner join dfe_item_icms icms      on icms.dfeitem_id       = dfe_item.dfeitem_id");
            SQL.AppendLine("left  join dfe_item_ipi  ipi       on ipi.dfeitem_id        = dfe_item.dfeitem_id");
            SQL.AppendLine("inner join dfe_item_pis  pis       on pis.dfeitem_id        = dfe_item.dfeitem_id");
            SQL.AppendLine("inner join dfe_item_cofins cofins  on cofins.dfeitem_id     = dfe_item.dfeitem_id");
            SQL.AppendLine("where dfe.dfe_isemissaopropria = 1");

            if ((empresa?.Id ?? 0) > 0) SQL.AppendLine("and dfe.empresa_id = @empresa_id");
            // Each enum value is cast to int and joined with ", " into the IN list.
            if (modelos != null && modelos.Length > 0)
            {
                var mod = new List<int>();
                foreach (var m in modelos) mod.Add((int)m);
                SQL.AppendLine("and dfe.dfe_modelo in (" + string.Join(", ", mod.ToArray()) + ")");
            }

            // Any other periodo value adds no date clause.
            switch (periodo)
            {
                case DfePeriodoFiltro.Emissao: SQL.AppendLine("and dfe.dfe_datahoraemissao between @datai and @dataf"); break;
                case DfePeriodoFiltro.Operacao: SQL.AppendLine("and dfe.dfe_datahoraoperacao between @datai and @dataf"); break;
            }
            if ((pessoa?.Id ?? 0) > 0) SQL.AppendLine("and dfe.pessoa_destinatario = @pessoa_destinatario");
            if ((grupopessoa?.Id ?? 0) > 0) SQL.AppendLine("and pessoa.grupopessoa_id = @grupopessoa_id");
            if ((marca?.Id ?? 0) > 0) SQL.AppendLine("and p.marca_id = @marca_id");
            if ((departamento?.Id ?? 0) > 0) SQL.AppendLine("and p.departamento_id = @departamento_id");
            if ((produto?.Id ?? 0) > 0) SQL.AppendLine("and dfe_item.produto_id = @produto_id");
            if ((grupoproduto?.Id ?? 0) > 0) SQL.AppendLine("and p.grupoproduto_id = @grupoproduto_id");

            SQL.AppendLine("group by 1, 2 order by 2;");

            var list = new List<NotaPropriaAgrupado>();

            using (NpgsqlCommand cmd = _Conexao.GetCommand(SQL.ToString()))
            {
                if ((empresa?.Id ?? 0) > 0) cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                // Bound as timestamp without time zone, with no UTC conversion.
                cmd.Parameters.AddWithValue("datai", NpgsqlDbType.Timestamp, datai);
                cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.Timestamp, dataf);
                if ((pessoa?.Id ?? 0) > 0) cmd.Parameters.AddWithValue("pessoa_destinatario", NpgsqlDbType.Bigint, pessoa.Id);
                if ((grupopessoa?.Id ?? 0) > 0) cmd.Parameters.AddWithValue("grupopessoa_id", NpgsqlDbType.Integer, grupopessoa.Id);
                if ((marca?.Id ?? 0) > 0) cmd.Parameters.AddWithValue("marca_id", NpgsqlDbType.Integer, marca.Id);
                if ((departamento?.Id ?? 0) > 0) cmd.Parameters.AddWithValue("departamento_id", NpgsqlDbType.Integer, departamento.Id);
                if ((produto?.Id ?? 0) > 0) cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                if ((grupoproduto?.Id ?? 0) > 0) cmd.Parameters.AddWithValue("grupoproduto_id", NpgsqlDbType.Integer, grupoproduto.Id);

                using (NpgsqlDataReader dr = _Conexao.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        list.Add(DataReaderToClass(dr));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// A null id, such as the brandless group, becomes 0; operacoes and quantidade are parsed
        /// directly, while every money column goes through Funcoes.StrToDecimalDef with a default
        /// of 0.00, which covers a null IPI sum.
        /// </summary>
        private NotaPropriaAgrupado DataReaderToClass(DbDataReader reader)
        {
            return new NotaPropriaAgrupado
            {
                Id = Funcoes.IsNotNull(reader["id"].ToString()) ? long.Parse(reader["id"].ToString()) : 0,
                Nome = reader["nome"].ToString(),
                QuantidadeOperacao = decimal.Parse(reader["operacoes"].ToString()),
                QuantidadeItem = decimal.Parse(reader["quantidade"].ToString()),
                Bruto = Funcoes.StrToDecimalDef(reader["bruto"].ToString(), 0.00m),
                Desconto = Funcoes.StrToDecimalDef(reader["desconto"].ToString(), 0.00m),
                Frete = Funcoes.StrToDecimalDef(reader["frete"].ToString(), 0.00m),
                Seguro = Funcoes.StrToDecimalDef(reader["seguro"].ToString(), 0.00m),
                Despesa = Funcoes.StrToDecimalDef(reader["despesas"].ToString(), 0.00m),
                Icms = Funcoes.StrToDecimalDef(reader["icms"].ToString(), 0.00m),
                IcmsSt = Funcoes.StrToDecimalDef(reader["icmsst"].ToString(), 0.00m),
                Ipi = Funcoes.StrToDecimalDef(reader["ipi"].ToString(), 0.00m),
                Pis = Funcoes.StrToDecimalDef(reader["pis"].ToString(), 0.00m),
                Cofins = Funcoes.StrToDecimalDef(reader["cofins"].ToString(), 0.00m),
            };
        }
    }
}
