/*
 * Persists and queries compra_pedido rows, each keyed by the pair empresa_id and comprapedido_id.
 * Salvar delegates to the sp_compra_pedido stored procedure and copies the returned key onto the
 * object, while Excluir, AlterarStatus and Carregar address one row by that pair. Listar assembles
 * a select from optional filters and binds only the parameters its SQL text refers to, optionally
 * joining supplier names and an item total for grid loads. All reads map through
 * DataReaderToClass, and every command runs on the ConexaoAdoPg supplied by ClasseAdoPg.
 */
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class CompraPedidoAdoPg : ClasseAdoPg, ICompraPedidoAdo
    {
        public CompraPedidoAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// pedido.Fornecedor must be set, since its Id is read unconditionally; DataHora is sent as
        /// UTC to the timestamptz column.
        /// </summary>
        public void Salvar(CompraPedido pedido)
        {
            using (var cmd = _Conexao.GetCommand("sp_compra_pedido"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, pedido.IdEmpresa);
                cmd.Parameters.AddWithValue("_comprapedido_id", NpgsqlDbType.Bigint, pedido.Id);
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, pedido.Fornecedor.Id);
                cmd.Parameters.AddWithValue("_comprapedido_datahora", NpgsqlDbType.TimestampTz, pedido.DataHora.UtcDateTime);
                // A null Previsao is sent as DBNull.Value; the object cast lets both branches of
                // the conditional share one type.
                cmd.Parameters.AddWithValue("_comprapedido_previsao", NpgsqlDbType.Date, pedido.Previsao.HasValue ? (object)pedido.Previsao : DBNull.Value);
                cmd.Parameters.AddWithValue("_comprapedido_observacao", NpgsqlDbType.Varchar, pedido.Observacao);
                cmd.Parameters.Add("_id", NpgsqlDbType.Integer);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;
                
                _Conexao.Execute(cmd);
                // The _id output comes back as text and goes through Funcoes.StrToLongDef with the
                // current Id as its second argument, and the result overwrites pedido.Id.
                pedido.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), pedido.Id);
            }
        }

        public void Excluir(int idEmpresa, long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from compra_pedido where empresa_id = @empresa_id and comprapedido_id = @comprapedido_id"))
            {
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, idEmpresa);
                cmd.Parameters.AddWithValue("comprapedido_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        public void AlterarStatus(int idEmpresa, long id, CompraPedidoStatus status)
        {
            using (var cmd = _Conexao.GetCommand("update compra_pedido set comprapedido_status = @comprapedido_status where empresa_id = @empresa_id and comprapedido_id = @comprapedido_id"))
            {
                // The enum is stored as a smallint number, and DataReaderToClass reads it back
                // with short.Parse, so every CompraPedidoStatus value written here must fit in a
                // short.
                cmd.Parameters.AddWithValue("comprapedido_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, idEmpresa);
                cmd.Parameters.AddWithValue("comprapedido_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        public CompraPedido Carregar(int idEmpresa, long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from compra_pedido where empresa_id = @empresa_id and comprapedido_id = @comprapedido_id"))
            {
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, idEmpresa);
                cmd.Parameters.AddWithValue("comprapedido_id", NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    // Only the first row read is mapped; null comes back when the key pair matches
                    // nothing.
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        public List<CompraPedido> Listar(Empresa empresa, CompraPedidoStatus? status, string observacao, DateTimeOffset? datai, DateTimeOffset? dataf, DateTime? previsaoI, DateTime? previsaoF, Pessoa fornecedor, GrupoPessoa grupofornecedor, Produto produto, Venda venda, Pessoa cliente, CargaBusca carga)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from compra_pedido");
            // For CargaBusca.Grade the plain select is discarded and replaced by one that also
            // brings the supplier's names and a correlated sum of item totals named total; the
            // inner join drops any order whose pessoa_id has no pessoa row.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select compra_pedido.*, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia,");
                // The sum is NULL for an order without items; the reading loop passes that value's
                // text to Funcoes.StrToDecimalDef with 0M as its fallback argument.
                sql.AppendLine("(select sum(i.comprapedidoitem_total) from compra_pedidoitem i  where i.empresa_id = compra_pedido.empresa_id and i.comprapedido_id = compra_pedido.comprapedido_id) as total");
                sql.AppendLine("from compra_pedido");
                sql.AppendLine("inner join pessoa on pessoa.pessoa_id = compra_pedido.pessoa_id");
            }

            // The constant true condition lets every optional filter below start with and,
            // whichever of them are present.
            sql.AppendLine("where 1 = 1");
            // A null empresa, or an Id of zero or less, leaves this filter out, because the lifted
            // comparison on null is false.
            if (empresa?.Id > 0)
            {
                sql.AppendLine("and compra_pedido.empresa_id = @empresa_id");
            }
            if (status.HasValue)
            {
                sql.AppendLine("and compra_pedido.comprapedido_status = @comprapedido_status");
            }
            if (!Funcoes.IsNull(observacao))
            {
                sql.AppendLine("and f_unaccent(compra_pedido.comprapedido_observacao) ilike f_unaccent(@comprapedido_observacao)");
            }
            // Both bounds give an inclusive between, and one bound alone gives an open-ended
            // range; for example, with only datai set the query gets >= @datai and only that
            // parameter is bound.
            if (datai.HasValue && dataf.HasValue)
            {
                sql.AppendLine("and compra_pedido.comprapedido_datahora between @datai and @dataf");
            } else if (datai.HasValue)
            {
                sql.AppendLine("and compra_pedido.comprapedido_datahora >= @datai");
            } else if (dataf.HasValue)
            {
                sql.AppendLine("and compra_pedido.comprapedido_datahora <= @dataf");
            }
            if (previsaoI.HasValue && previsaoF.HasValue)
            {
                sql.AppendLine("and compra_pedido.comprapedido_previsao between @previsaoi and @previsaof");
            }
            else if (previsaoI.HasValue)
            {
                sql.AppendLine("and compra_pedido.comprapedido_previsao >= @previsaoi");
            }
            else if (previsaoF.HasValue)
            {
                sql.AppendLine("and compra_pedido.comprapedido_previsao <= @previsaof");
            }
            // The supplier takes precedence over the supplier group: with fornecedor Id 5 and
            // grupofornecedor Id 2, only pessoa_id = 5 is applied. The parameter block below
            // mirrors this else-if, and the two must stay aligned or a referenced parameter will
            // be missing.
            if (fornecedor?.Id > 0)
            {
                sql.AppendLine("and compra_pedido.pessoa_id = @pessoa_id");
            } else if (grupofornecedor?.Id > 0)
            {
                sql.AppendLine("and exists (select from pessoa where pessoa.pessoa_id = compra_pedido.pessoa_id and pessoa.grupopessoa_id = @grupopessoa_id)");
            }
            if (produto?.Id > 0)
            {
                // exists with limit 1 only asks whether the order has at least one item of that
                // product, so an order that matches through several items still appears once.
                sql.AppendLine("and exists (select from compra_pedidoitem where compra_pedidoitem.empresa_id = compra_pedido.empresa_id ");
                sql.AppendLine("            and compra_pedidoitem.comprapedido_id = compra_pedido.comprapedido_id and compra_pedidoitem.produto_id = @produto_id limit 1)");
            }
            // A sale filter wins over a client filter, and the parameter block mirrors that order.
            // The sale's company is bound as @empresa_venda, separate from @empresa_id, so it is
            // matched on vendaitem independently of the order's company filter.
            if (venda?.Id > 0)
            {
                sql.AppendLine("and exists (select from compra_pedidoitem");
                sql.AppendLine("            inner join vendaitem on vendaitem.vendaitem_id = compra_pedidoitem.vendaitem_id");
                sql.AppendLine("            where compra_pedidoitem.empresa_id = compra_pedido.empresa_id and compra_pedidoitem.comprapedido_id = compra_pedido.comprapedido_id");
                sql.AppendLine("            and vendaitem.empresa_id = @empresa_venda and vendaitem.venda_id = @venda_id limit 1)");
            } else if (cliente?.Id > 0)
            {
                // The client filter follows the items through vendaitem to venda and compares
                // venda.pessoa_cliente with the client's Id.
                sql.AppendLine("and exists (select from compra_pedidoitem");
                sql.AppendLine("            inner join vendaitem on vendaitem.vendaitem_id = compra_pedidoitem.vendaitem_id");
                sql.AppendLine("            inner join venda on venda.empresa_id = vendaitem.empresa_id and venda.venda_id = vendaitem.venda_id");
                sql.AppendLine("            where compra_pedidoitem.empresa_id = compra_pedido.empresa_id and compra_pedidoitem.comprapedido_id = compra_pedido.comprapedido_id");
                sql.AppendLine("            and venda.pessoa_cliente = @pessoa_cliente limit 1);");
            }

            var lista = new List<CompraPedido>();
            // Each parameter below is guarded by the same test as the clause that names it, so
            // only referenced parameters are bound.
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                if (empresa?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                }
                if (status.HasValue)
                {
                    cmd.Parameters.AddWithValue("comprapedido_status", NpgsqlDbType.Smallint, Convert.ToInt32(status.Value));
                }
                if (!Funcoes.IsNull(observacao))
                {
                    cmd.Parameters.AddWithValue("comprapedido_observacao", NpgsqlDbType.Varchar, observacao);
                }
                if (datai.HasValue)
                {
                    // Instants are bound in UTC for the timestamptz column, matching how Salvar
                    // writes comprapedido_datahora.
                    cmd.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                }
                if (dataf.HasValue)
                {
                    cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                }
                if (previsaoI.HasValue)
                {
                    cmd.Parameters.AddWithValue("previsaoi", NpgsqlDbType.Timestamp, previsaoI.Value);
                }
                if (previsaoF.HasValue)
                {
                    cmd.Parameters.AddWithValue("previsaof", NpgsqlDbType.Timestamp, previsaoF.Value);
                }
                if (fornecedor?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, fornecedor.Id);
                }
                else if (grupofornecedor?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("grupopessoa_id", NpgsqlDbType.Integer, grupofornecedor.Id);
                }
                if (produto?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                }
                if (venda?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("empresa_venda", NpgsqlDbType.Integer, venda.IdEmpresa);
                    cmd.Parameters.AddWithValue("venda_id", NpgsqlDbType.Bigint, venda.Id);
                }
                else if (cliente?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("pessoa_cliente", NpgsqlDbType.Bigint, cliente.Id);
                }

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        var item = DataReaderToClass(reader);
                        // Grade rows carry the extra joined columns, which are copied onto the
                        // order and onto the Fornecedor stub that DataReaderToClass created.
                        if (carga == CargaBusca.Grade)
                        {
                            item.Total = Funcoes.StrToDecimalDef(reader["total"].ToString(), 0M);
                            item.Fornecedor.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            item.Fornecedor.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                        }
                        lista.Add(item);
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Fornecedor gets only its Id here. DataHora is turned into local time after reading. A
        /// NULL previsao reads as an empty string through DBNull.ToString and is mapped to a null
        /// Previsao.
        /// </summary>
        private CompraPedido DataReaderToClass(DbDataReader reader)
        {
            return new CompraPedido()
            {
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Id = long.Parse(reader["comprapedido_id"].ToString()),
                Fornecedor = new Pessoa() { Id = long.Parse(reader["pessoa_id"].ToString()) },
                DataHora = Convert.ToDateTime(reader["comprapedido_datahora"]).ToLocalTime(),
                Previsao = Funcoes.IsNull(reader["comprapedido_previsao"].ToString()) ? (DateTime?)null : DateTime.Parse(reader["comprapedido_previsao"].ToString()),
                Status = (CompraPedidoStatus)short.Parse(reader["comprapedido_status"].ToString()),
                Observacao = reader["comprapedido_observacao"].ToString()
            };

        }

    }
}
