/*
 * Stores and reads romaneioentrega rows in PostgreSQL through the shared _Conexao. Saving calls a
 * stored procedure that reports the id back. Deletes, status changes and the generated flag are
 * single-row statements keyed by romaneio_id. Every read maps rows through DataReaderToClass.
 * Listar builds its SQL text step by step, adding joins, filters, aggregates and grouping from its
 * arguments, and then binds only the parameters whose clauses were added, so its SQL branches and
 * its binding branches must change together.
 */
using System;
using Npgsql;
using NpgsqlTypes;
using System.Data;
using System.Data.Common;
using System.Text;
using Lorlaren.Tools;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using System.Linq;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class RomaneioEntregaAdoPg : ClasseAdoPg, IRomaneioEntregaAdo
    {
        public RomaneioEntregaAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// The current Id goes in as _romaneio_id, and whatever the procedure puts in _id replaces
        /// it. The old Id is passed to StrToLongDef as the fallback value.
        /// </summary>
        public void Salvar(RomaneioEntrega romaneio)
        {
            using (var cmd = _Conexao.GetCommand("sp_romaneioentrega"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_romaneio_id", NpgsqlDbType.Bigint, romaneio.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, romaneio.IdEmpresa);
                cmd.Parameters.AddWithValue("_romaneio_previsao", NpgsqlDbType.Date, romaneio.Previsao);
                cmd.Parameters.AddWithValue("_romaneio_observacao", NpgsqlDbType.Varchar, romaneio.Observacao);
                // A missing Motorista, or one whose Id is 0 or less, is sent as SQL NULL rather
                // than 0. For example, Motorista { Id = 0 } becomes DBNull.
                cmd.Parameters.AddWithValue("_pessoa_motorista", NpgsqlDbType.Bigint, (romaneio.Motorista?.Id ?? 0) > 0 ? (object)romaneio.Motorista.Id : DBNull.Value);
                // With a null Veiculo the lifted comparison null > 0 is false, so the column also
                // gets DBNull instead of an exception.
                cmd.Parameters.AddWithValue("_veiculo_id", NpgsqlDbType.Integer, romaneio.Veiculo?.Id > 0 ? (object)romaneio.Veiculo.Id : DBNull.Value);
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint).Direction = ParameterDirection.Output;
                _Conexao.Execute(cmd);
                romaneio.Id = cmd.Parameters["_id"].Value.ToString().StrToLongDef(romaneio.Id);
            }
        }

        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from romaneioentrega where romaneio_id = @romaneio_id"))
            {
                cmd.Parameters.AddWithValue("romaneio_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        public void AlterarStatus(long id, RomaneioStatus status)
        {
            using (var cmd = _Conexao.GetCommand("update romaneioentrega set romaneio_status = @romaneio_status where romaneio_id = @romaneio_id"))
            {
                // The enum is converted to its integer value and stored as a smallint.
                // DataReaderToClass casts it back the same way.
                cmd.Parameters.AddWithValue("romaneio_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));
                cmd.Parameters.AddWithValue("romaneio_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        public void IsDfeGerado(long id, bool gerado)
        {
            using (var cmd = _Conexao.GetCommand("update romaneioentrega set romaneio_isdfesgerados = @romaneio_isdfesgerados where romaneio_id = @romaneio_id"))
            {
                // The flag is stored as 1 or 0, and DataReaderToClass treats only 1 as true.
                cmd.Parameters.AddWithValue("romaneio_isdfesgerados", NpgsqlDbType.Smallint, gerado ? 1 : 0);
                cmd.Parameters.AddWithValue("romaneio_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Maps only the first row read and returns null when no row matches the id.
        /// </summary>
        public RomaneioEntrega Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from romaneioentrega where romaneio_id = @romaneio_id"))
            {
                cmd.Parameters.AddWithValue("romaneio_id", NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    if (reader.Read())
                        return DataReaderToClass(reader);
            }
            return null;
        }

        public List<RomaneioEntrega> Listar(Empresa empresa, RomaneioStatus? status, DateTime? previsaoI, DateTime? previsaoF, DateTime? finalizacaoI, DateTime? finalizacaoF, Pessoa cliente, Produto produto, CargaBusca carga = CargaBusca.Grade)
        {
            var query = new StringBuilder();
            query.AppendLine("select * from romaneioentrega");

            // Grade mode, a client filter or a product filter all replace the plain select with
            // explicit columns joined to the items and sale items. The group by added later
            // collapses that one-row-per-item join back to one row per romaneio. Because these are
            // inner joins, a romaneio with no items is left out in this mode.
            if (carga == CargaBusca.Grade || (cliente?.Id ?? 0) > 0 || (produto?.Id ?? 0) > 0)
            {
                query.Clear();
                query.AppendLine("select romaneioentrega.romaneio_id, romaneioentrega.empresa_id, romaneioentrega.romaneio_status, romaneioentrega.romaneio_previsao,");
                query.AppendLine("romaneioentrega.romaneio_finalizacao, romaneioentrega.romaneio_observacao, romaneioentrega.romaneio_isdfesgerados,");
                query.AppendLine("romaneioentrega.pessoa_motorista, romaneioentrega.veiculo_id");
                if (carga == CargaBusca.Grade)
                {
                    // Per romaneio, total_valor is the sum of quantity times unit total, and
                    // total_peso is the sum of quantity times unit weight. For example, items 3 ×
                    // 10 and 2 × 5 give total_valor 40.
                    query.AppendLine(", sum(romaneioentrega_item.romaneioitem_quantidade * vendaitem.vendaitem_totalunitario) as total_valor,");
                    query.AppendLine("sum(romaneioentrega_item.romaneioitem_quantidade * produto.produto_pesounitario) as total_peso");
                }
                query.AppendLine("from romaneioentrega");
                query.AppendLine("inner join romaneioentrega_item	on romaneioentrega_item.romaneio_id = romaneioentrega.romaneio_id");
                query.AppendLine("inner join vendaitem			    on vendaitem.vendaitem_id			= romaneioentrega_item.vendaitem_id");
                // The venda table is joined only when the client filter needs
                // venda.pessoa_cliente.
                if ((cliente?.Id ?? 0) > 0)
                    query.AppendLine("inner join venda				on venda.venda_id = vendaitem.venda_id and venda.empresa_id = vendaitem.empresa_id");
                // The produto table is joined only for the weight aggregate, so it appears only in
                // Grade mode.
                if (carga == CargaBusca.Grade)
                    query.AppendLine("inner join produto			on produto.produto_id               = vendaitem.produto_id");
            }

            // The constant true condition lets every optional filter below start with "and".
            query.AppendLine("where 1 = 1");
            if (empresa?.Id > 0)
                query.AppendLine("and romaneioentrega.empresa_id = @empresa_id");
            if (status.HasValue)
                query.AppendLine("and romaneioentrega.romaneio_status = @romaneio_status");
            // Both bounds give an inclusive between. A single bound gives an open-ended
            // comparison. No bound adds no date filter at all.
            if (previsaoI.HasValue && previsaoF.HasValue)
                query.AppendLine("and romaneioentrega.romaneio_previsao between @previsaoi and @previsaof");
            else if (previsaoI.HasValue)
                query.AppendLine("and romaneioentrega.romaneio_previsao >= @previsaoi");
            else if (previsaoF.HasValue)
                query.AppendLine("and romaneioentrega.romaneio_previsao <= @previsaof");
            // Finalizacao bounds are bound as TimestampTz, while previsao bounds are bound as
            // Date.
            if (finalizacaoI.HasValue && finalizacaoF.HasValue)
                query.AppendLine("and romaneioentrega.romaneio_finalizacao between @finalizacaoi and @finalizacaof");
            else if (finalizacaoI.HasValue)
                query.AppendLine("and romaneioentrega.romaneio_finalizacao >= @finalizacaoi");
            else if (finalizacaoF.HasValue)
                query.AppendLine("and romaneioentrega.romaneio_finalizacao <= @finalizacaof");
            // These two filters reference venda and vendaitem, which exist only because the same
            // client and product checks forced the join branch above.
            if ((cliente?.Id ?? 0) > 0)
                query.AppendLine("and venda.pessoa_cliente = @pessoa_cliente");
            if ((produto?.Id ?? 0) > 0)
                query.AppendLine("and vendaitem.produto_id = @produto_id");

            // This condition must stay identical to the one that chose the joined select.
            // Otherwise the group by would be missing or would refer to absent joins.
            if (carga == CargaBusca.Grade || (cliente?.Id ?? 0) > 0 || (produto?.Id ?? 0) > 0)
            {
                query.AppendLine("group by romaneioentrega.romaneio_id, romaneioentrega.empresa_id, romaneioentrega.romaneio_status, romaneioentrega.romaneio_previsao,");
                query.AppendLine("romaneioentrega.romaneio_finalizacao, romaneioentrega.romaneio_observacao, romaneioentrega.romaneio_isdfesgerados, romaneioentrega.pessoa_motorista, romaneioentrega.veiculo_id");
            }

            var retorno = new List<RomaneioEntrega>();
            using (var cmd = _Conexao.GetCommand(query.ToString()))
            {
                // Each parameter is added only under the same test that wrote its placeholder.
                // Npgsql would reject a placeholder left without a bound value.
                if (empresa?.Id > 0)
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                if (status.HasValue)
                    cmd.Parameters.AddWithValue("romaneio_status", NpgsqlDbType.Smallint, Convert.ToInt32(status.Value));
                if (previsaoI.HasValue)
                    cmd.Parameters.AddWithValue("previsaoi", NpgsqlDbType.Date, previsaoI.Value);
                if (previsaoF.HasValue)
                    cmd.Parameters.AddWithValue("previsaof", NpgsqlDbType.Date, previsaoF.Value);
                if (finalizacaoI.HasValue)
                    cmd.Parameters.AddWithValue("finalizacaoi", NpgsqlDbType.TimestampTz, finalizacaoI.Value);
                if (finalizacaoF.HasValue)
                    cmd.Parameters.AddWithValue("finalizacaof", NpgsqlDbType.TimestampTz, finalizacaoF.Value);
                if ((cliente?.Id ?? 0) > 0)
                    cmd.Parameters.AddWithValue("pessoa_cliente", NpgsqlDbType.Bigint, cliente.Id);
                if ((produto?.Id ?? 0) > 0)
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);

                using (var reader = _Conexao.ExecuteReader(cmd))
                    while (reader.Read())
                    {
                        var entrega = DataReaderToClass(reader);
                        // The total_valor and total_peso columns exist only in Grade queries, so
                        // they are read only then.
                        if (carga == CargaBusca.Grade)
                        {
                            entrega.Total = decimal.Parse(reader["total_valor"].ToString());
                            entrega.PesoTotal = decimal.Parse(reader["total_peso"].ToString());
                        }
                        retorno.Add(entrega);
                    }
            }
            return retorno;
        }

        /// <summary>
        /// Sums devolucaoitem_quantidade per product for items with devolucaoitem_tipo 1 whose
        /// devolucao has status 0 and belongs to the given person. The result lists the largest
        /// total first. The pessoa argument must be non-null.
        /// </summary>
        public List<DevolucaoPendenteItem> ListarItensPendentesDevolucao(Pessoa pessoa)
        {
            var query = new StringBuilder();
            query.AppendLine("select di.produto_id , sum(di.devolucaoitem_quantidade)");
            query.AppendLine("from devolucaoitem di ");
            query.AppendLine("inner join devolucao d on d.devolucao_id = di.devolucao_id ");
            query.AppendLine("where di.devolucaoitem_tipo = 1 and d.devolucao_status = 0 ");
            query.AppendLine("and d.pessoa_id = @pessoa_id");
            query.AppendLine("group by di.produto_id");
            query.AppendLine("order by sum(di.devolucaoitem_quantidade) desc");

            var retorno = new List<DevolucaoPendenteItem>();
            using (var cmd = _Conexao.GetCommand(query.ToString()))
            {
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, pessoa.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    while (reader.Read())
                    {
                        var item = new DevolucaoPendenteItem
                        {
                            Produto = new Produto { Id = long.Parse(reader["produto_id"].ToString()) },
                            Quantidade = decimal.Parse(reader["sum"].ToString()),
                        };
                        retorno.Add(item);
                    }
            }
            return retorno;
        }

        /// <summary>
        /// Needs every romaneioentrega column; both select * and the explicit grouped column list
        /// supply them. A database NULL turns into an empty string through ToString. Finalizacao,
        /// Motorista and Veiculo are guarded with the Funcoes checks before parsing and are
        /// otherwise left null. Motorista and Veiculo hold only their Id.
        /// </summary>
        internal RomaneioEntrega DataReaderToClass(DbDataReader reader)
        {
            return new RomaneioEntrega()
            {
                Id = long.Parse(reader["romaneio_id"].ToString()),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Status = (RomaneioStatus)short.Parse(reader["romaneio_status"].ToString()),
                Previsao = DateTime.Parse(reader["romaneio_previsao"].ToString()),
                Finalizacao = !Funcoes.IsNull(reader["romaneio_finalizacao"].ToString()) ? DateTimeOffset.Parse(reader["romaneio_finalizacao"].ToString()) : (DateTimeOffset?)null,
                Observacao = reader["romaneio_observacao"].ToString(),
                IsDfesGerados = short.Parse(reader["romaneio_isdfesgerados"].ToString()) == 1,
                Motorista = Funcoes.IsNotNull(reader["pessoa_motorista"].ToString()) ? new Pessoa { Id = long.Parse(reader["pessoa_motorista"].ToString()) } : null,
                Veiculo = Funcoes.IsNotNull(reader["veiculo_id"].ToString()) ? new Veiculo { Id = int.Parse(reader["veiculo_id"].ToString()) } : null,
            };
        }
    }
}
