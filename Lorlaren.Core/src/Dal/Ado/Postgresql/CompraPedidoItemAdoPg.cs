/*
 * Reads and writes CompraPedidoItem rows in the compra_pedidoitem table through the connection
 * held by ClasseAdoPg. Salvar sends every column to the sp_compra_pedidoitem stored procedure and
 * reads the key back from its output parameter. The other writers run single-row updates or
 * deletes keyed by comprapedidoitem_id. Carregar and Listar both build objects through
 * DataReaderToClass. Listar builds its SQL text and its parameter list from the same conditions,
 * so the two blocks must change together. In Grade mode, Listar also joins product, unit and sale
 * tables and fills extra display fields after the base mapping.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NpgsqlTypes;
using Npgsql;
using Lorlaren.Tools;
using Lorlaren.Core.Model;
using System.Data;
using System.Data.Common;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class CompraPedidoItemAdoPg : ClasseAdoPg, ICompraPedidoItemAdo
    {
        public CompraPedidoItemAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Passes item.Id along with all item columns to sp_compra_pedidoitem, then copies the
        /// procedure's _id output back into item.Id. item.Pedido, item.Produto and
        /// item.UnidadeMedida are dereferenced directly, so each must be non-null or a
        /// NullReferenceException is thrown before anything is executed.
        /// </summary>
        public void Salvar(CompraPedidoItem item)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("sp_compra_pedidoitem"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_comprapedidoitem_id", NpgsqlDbType.Bigint, item.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, item.Pedido.IdEmpresa);
                cmd.Parameters.AddWithValue("_comprapedido_id", NpgsqlDbType.Bigint, item.Pedido.Id);
                cmd.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, item.Produto.Id);
                // The lifted comparison is false both when VendaItem is null and when its Id is 0
                // or below, so both cases store a database null. For example, an Id of 0 becomes
                // DBNull rather than a reference to row 0. Ocorrencia on the next line follows the
                // same rule.
                cmd.Parameters.AddWithValue("_vendaitem_id", NpgsqlDbType.Bigint, item.VendaItem?.Id > 0 ? (object)item.VendaItem.Id : System.DBNull.Value);
                cmd.Parameters.AddWithValue("_ocorrencia_id", NpgsqlDbType.Bigint, item.Ocorrencia?.Id > 0 ? (object)item.Ocorrencia.Id : System.DBNull.Value);
                cmd.Parameters.AddWithValue("_comprapedidoitem_observacao", NpgsqlDbType.Varchar, item.Observacao);
                cmd.Parameters.AddWithValue("_unidademedida_id", NpgsqlDbType.Integer, item.UnidadeMedida.Id);
                cmd.Parameters.AddWithValue("_comprapedidoitem_conversaounidade", NpgsqlDbType.Numeric, item.ConversaoUnidade);
                cmd.Parameters.AddWithValue("_comprapedidoitem_quantidade", NpgsqlDbType.Numeric, item.Quantidade);
                cmd.Parameters.AddWithValue("_comprapedidoitem_valorunitario", NpgsqlDbType.Numeric, item.ValorUnitario);
                cmd.Parameters.AddWithValue("_comprapedidoitem_valorunitario2", NpgsqlDbType.Numeric, item.ValorUnitario2);
                cmd.Parameters.AddWithValue("_comprapedidoitem_desconto", NpgsqlDbType.Numeric, item.Desconto);
                cmd.Parameters.AddWithValue("_comprapedidoitem_adicionais", NpgsqlDbType.Numeric, item.Adicionais);
                cmd.Parameters.AddWithValue("_comprapedidoitem_frete", NpgsqlDbType.Numeric, item.Frete);
                cmd.Parameters.AddWithValue("_comprapedidoitem_icmsst", NpgsqlDbType.Numeric, item.IcmsSt);
                cmd.Parameters.AddWithValue("_comprapedidoitem_ipi", NpgsqlDbType.Numeric, item.Ipi);
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(cmd);
                // The item's current Id is handed to StrToLongDef as the fallback value for the
                // procedure's returned text.
                item.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), item.Id);
            }
        }

        /// <summary>
        /// Filters only on comprapedidoitem_id; empresa_id plays no part in which row is deleted.
        /// </summary>
        public void Excluir(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("delete from compra_pedidoitem where comprapedidoitem_id = @comprapedidoitem_id"))
            {
                cmd.Parameters.AddWithValue("comprapedidoitem_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Stores the flag as 1 or 0. DataReaderToClass reads it back as true only when the stored
        /// value equals 1.
        /// </summary>
        public void AlterarIsAtendido(long id, bool isAtendido)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update compra_pedidoitem set comprapedidoitem_isatendido = @comprapedidoitem_isatendido where comprapedidoitem_id = @comprapedidoitem_id"))
            {
                cmd.Parameters.AddWithValue("comprapedidoitem_isatendido", NpgsqlDbType.Numeric, isAtendido == true ? 1 : 0);
                cmd.Parameters.AddWithValue("comprapedidoitem_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Overwrites comprapedidoitem_quantidadeatendido with the given value rather than adding
        /// to it. IsAtendido is not touched here; AlterarIsAtendido sets it separately.
        /// </summary>
        public void AlterarQuantidadeAtendida(long id, decimal quantidadeAtendida)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update compra_pedidoitem set comprapedidoitem_quantidadeatendido = @comprapedidoitem_quantidadeatendido where comprapedidoitem_id = @comprapedidoitem_id"))
            {
                cmd.Parameters.AddWithValue("comprapedidoitem_quantidadeatendido", NpgsqlDbType.Numeric, quantidadeAtendida);
                cmd.Parameters.AddWithValue("comprapedidoitem_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Clears vendaitem_id only in the database. The item object passed in keeps its VendaItem
        /// reference, so callers holding it see the old link until they reload it.
        /// </summary>
        public void DeslikarVendaItem(CompraPedidoItem item)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update compra_pedidoitem set vendaitem_id = null where comprapedidoitem_id = @comprapedidoitem_id"))
            {
                cmd.Parameters.AddWithValue("comprapedidoitem_id", NpgsqlDbType.Bigint, item.Id);
                _Conexao.Execute(cmd);
            }
        }

        public void DeslikarOcorrencia(CompraPedidoItem item)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update compra_pedidoitem set ocorrencia_id = null where comprapedidoitem_id = @comprapedidoitem_id"))
            {
                cmd.Parameters.AddWithValue("comprapedidoitem_id", NpgsqlDbType.Bigint, item.Id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns null when no row matches. The return inside the using blocks still disposes the
        /// reader and the command.
        /// </summary>
        public CompraPedidoItem Carregar(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from compra_pedidoitem where comprapedidoitem_id = @comprapedidoitem_id"))
            {
                cmd.Parameters.AddWithValue("comprapedidoitem_id", NpgsqlDbType.Bigint, id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each filter applies only when its argument is non-null and, for entity arguments, has an
        /// Id above 0. The pedido, fornecedor and grupofornecedor filters are mutually exclusive
        /// and are checked in that order, so a valid pedido overrides the other two.
        /// </summary>
        public List<CompraPedidoItem> Listar(CompraPedido pedido, Empresa empresa, Produto produto, VendaItem vendaitem, Ocorrencia ocorrencia, GrupoPessoa grupofornecedor, Pessoa fornecedor, bool? isAtendido, CompraPedidoStatus? statusPedido, CargaBusca carga)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select compra_pedidoitem.* from compra_pedidoitem");
            // Grade mode replaces the plain select with one that carries the joined display
            // columns. vendaitem and venda are left joins, so items with no sale link still
            // appear, with nulls in those columns.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select compra_pedidoitem.*, produto.produto_nome,");
                sql.AppendLine("vendaitem.empresa_id as empresavenda, vendaitem.venda_id, unidademedida.unidademedida_sigla,");
                sql.AppendLine("venda.venda_datahora, venda.pessoa_cliente from compra_pedidoitem");
                sql.AppendLine("inner join produto       on produto.produto_id             = compra_pedidoitem.produto_id");
                sql.AppendLine("inner join unidademedida on unidademedida.unidademedida_id = compra_pedidoitem.unidademedida_id");
                sql.AppendLine("left join  vendaitem     on vendaitem.vendaitem_id         = compra_pedidoitem.vendaitem_id");
                sql.AppendLine("left join  venda         on vendaitem.venda_id = venda.venda_id and vendaitem.empresa_id = venda.empresa_id");
            }
            // && binds tighter than ||, so compra_pedido is joined when there is no pedido and a
            // fornecedor or group is given, or whenever statusPedido is set. Those are the cases
            // whose filters reference compra_pedido. For example, pedido 5 with fornecedor 7 adds
            // no join, and the else-if below skips the fornecedor filter.
            if ((pedido == null || pedido.Id == 0) && ((fornecedor?.Id > 0) || (grupofornecedor?.Id > 0)) || statusPedido != null)
            {
                sql.AppendLine("inner join compra_pedido on compra_pedido.empresa_id = compra_pedidoitem.empresa_id and compra_pedidoitem.comprapedido_id = compra_pedido.comprapedido_id");
            }
            // An always-true base condition lets every optional filter below start with "and".
            sql.AppendLine("where 1 = 1"); 
            if (pedido?.Id > 0)
            {
                sql.AppendLine("and compra_pedidoitem.empresa_id = @empresa_pedido and compra_pedidoitem.comprapedido_id = @comprapedido_id");
            }
            else if (fornecedor?.Id > 0)
            {
                sql.AppendLine("and compra_pedido.pessoa_id = @pessoa_fornecedor");
            }
            else if (grupofornecedor?.Id > 0)
            {
                // Matches orders whose supplier's pessoa row belongs to the requested group.
                // "select from" with no column list is accepted by PostgreSQL inside exists.
                sql.AppendLine("and exists (select from pessoa where pessoa.pessoa_id = compra_pedido.pessoa_id and pessoa.grupopessoa_id = @grupo_fornecedor)");
            }
            if (empresa?.Id > 0)
            {
                sql.AppendLine("and compra_pedidoitem.empresa_id = @empresa_id");
            }
            if (produto?.Id > 0)
            {
                sql.AppendLine("and compra_pedidoitem.produto_id = @produto_id");
            }
            if (vendaitem?.Id > 0)
            {
                sql.AppendLine("and compra_pedidoitem.vendaitem_id = @vendaitem_id");
            } 
            if (ocorrencia?.Id > 0)
            {
                sql.AppendLine("and compra_pedidoitem.ocorrencia_id = @ocorrencia_id");
            }
            if (isAtendido != null)
            {
                sql.AppendLine("and compra_pedidoitem.comprapedidoitem_isatendido = @comprapedidoitem_isatendido");
            }
            if (statusPedido != null)
            {
                // The status enum is written into the SQL text as its integer value, so no
                // parameter is added for it below. For example, a status value of 2 yields
                // "comprapedido_status = 2".
                sql.AppendLine(String.Format("and compra_pedido.comprapedido_status = {0}", Convert.ToInt32(statusPedido)));
            }
            // Ordering by item id gives callers a stable, insertion-ordered list.
            sql.AppendLine("order by compra_pedidoitem.comprapedidoitem_id");

            List<CompraPedidoItem> lista = new List<CompraPedidoItem>();
            using (NpgsqlCommand cmd = _Conexao.GetCommand(sql.ToString()))
            {
                // These checks must mirror the SQL-building conditions above one for one. A
                // placeholder with no bound parameter, or the reverse, makes the command fail when
                // it runs.
                if (pedido?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("empresa_pedido", NpgsqlDbType.Integer, pedido.IdEmpresa);
                    cmd.Parameters.AddWithValue("comprapedido_id", NpgsqlDbType.Bigint, pedido.Id);
                }
                else if (fornecedor?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("pessoa_fornecedor", NpgsqlDbType.Bigint, fornecedor.Id);
                }
                else if (grupofornecedor?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("grupo_fornecedor", NpgsqlDbType.Integer, grupofornecedor.Id);
                }
                if (empresa?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                }
                if (produto?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                }
                if (vendaitem?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("vendaitem_id", NpgsqlDbType.Bigint, vendaitem.Id);
                }
                if (ocorrencia?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("ocorrencia_id", NpgsqlDbType.Bigint, ocorrencia.Id);
                }
                if (isAtendido != null)
                {
                    cmd.Parameters.AddWithValue("comprapedidoitem_isatendido", NpgsqlDbType.Smallint, isAtendido == true ? 1 : 0);
                }
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        CompraPedidoItem item = DataReaderToClass(reader);
                        if (carga == CargaBusca.Grade)
                        {
                            // These columns exist only in the Grade query. The Produto and
                            // UnidadeMedida objects created by DataReaderToClass are extended in
                            // place rather than replaced.
                            item.Produto.Nome = reader["produto_nome"].ToString();
                            item.UnidadeMedida.Sigla = reader["unidademedida_sigla"].ToString();
                            // Sale columns are read only when the item has a sale link. Otherwise
                            // the left join leaves them null, and Int64.Parse on the empty text
                            // would throw. The sale time is converted to local time before it is
                            // stored on the object.
                            if (item.VendaItem?.Id > 0)
                            {
                                item.VendaItem.Venda = new Venda()
                                {
                                    IdEmpresa = Int32.Parse(reader["empresavenda"].ToString()),
                                    Id= Int64.Parse(reader["venda_id"].ToString()),
                                    DataHora = Convert.ToDateTime(reader["venda_datahora"]).ToLocalTime(),
                                    Cliente = new Pessoa()
                                    {
                                        Id = Int64.Parse(reader["pessoa_cliente"].ToString())
                                    }
                                };
                            }
                        }
                        lista.Add(item);
                    }
                }
            }
            return lista;
        }

        /// <summary>
        /// Maps only compra_pedidoitem's own columns. Related objects receive just their key
        /// fields, and names or other details are left for callers such as Listar to fill in.
        /// vendaitem_id and ocorrencia_id become null references whenever Funcoes.IsNull accepts
        /// the column's text. IsAtendido is true only for a stored 1.
        /// </summary>
        private CompraPedidoItem DataReaderToClass(DbDataReader reader)
        {
            CompraPedidoItem cp = new CompraPedidoItem()
            {
                Id = Int32.Parse(reader["comprapedidoitem_id"].ToString()),
                Pedido = new CompraPedido()
                {
                    IdEmpresa = Int32.Parse(reader["empresa_id"].ToString()),
                    Id = Int64.Parse(reader["comprapedido_id"].ToString())
                },
                Produto = new Produto()
                {
                    Id = Int64.Parse(reader["produto_id"].ToString())
                },
                VendaItem = Funcoes.IsNull(reader["vendaitem_id"].ToString()) ? null : new VendaItem()
                {
                    Id = Int64.Parse(reader["vendaitem_id"].ToString())
                },
                Ocorrencia = Funcoes.IsNull(reader["ocorrencia_id"].ToString()) ? null : new Ocorrencia()
                {
                    Id = Int64.Parse(reader["ocorrencia_id"].ToString())
                },
                Observacao = reader["comprapedidoitem_observacao"].ToString(),
                UnidadeMedida = new UnidadeMedida()
                {
                    Id = Int32.Parse(reader["unidademedida_id"].ToString())
                },
                ConversaoUnidade = Decimal.Parse(reader["comprapedidoitem_conversaounidade"].ToString()),
                Quantidade = Decimal.Parse(reader["comprapedidoitem_quantidade"].ToString()),
                QuantidadeAtendido = Decimal.Parse(reader["comprapedidoitem_quantidadeatendido"].ToString()),
                IsAtendido = Int16.Parse(reader["comprapedidoitem_isatendido"].ToString()) == 1 ? true : false,
                ValorUnitario = Decimal.Parse(reader["comprapedidoitem_valorunitario"].ToString()),
                ValorUnitario2 = Decimal.Parse(reader["comprapedidoitem_valorunitario2"].ToString()),
                Desconto = Decimal.Parse(reader["comprapedidoitem_desconto"].ToString()),
                Adicionais = Decimal.Parse(reader["comprapedidoitem_adicionais"].ToString()),
                Frete = Decimal.Parse(reader["comprapedidoitem_frete"].ToString()),
                IcmsSt = Decimal.Parse(reader["comprapedidoitem_icmsst"].ToString()),
                Ipi = Decimal.Parse(reader["comprapedidoitem_ipi"].ToString())
            };
            return cp;
        }
    }
}
