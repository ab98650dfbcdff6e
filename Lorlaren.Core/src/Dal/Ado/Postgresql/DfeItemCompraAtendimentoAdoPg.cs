/*
 * Links a document item to the purchase-order item it fulfils, with the quantity fulfilled, in
 * dfe_item_compraatendimento. The key is the pair of dfeitem_id and comprapedidoitem_id. Salvar
 * creates the link through a stored procedure. DefinirDepositoLote later fills in the depot and
 * lot on an existing link. Excluir and Carregar act on one pair. Listar builds its SQL from
 * whichever filters are given and binds only the parameters that match the clauses it added.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemCompraAtendimentoAdoPg : ClasseAdoPg, IDfeItemCompraAtendimentoAdo
    {
        public DfeItemCompraAtendimentoAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        /// <summary>
        /// atendimento.DfeItem and atendimento.PedidoCompraItem must be set. Depot and lot are not
        /// sent here; DefinirDepositoLote sets them.
        /// </summary>
        public void Salvar(DfeItemCompraAtendimento atendimento)
        {
            using (var cmd = _Conexao.GetCommand("sp_dfe_item_compraatendimento"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, atendimento.DfeItem.Id);
                cmd.Parameters.AddWithValue("_comprapedidoitem_id", NpgsqlDbType.Bigint, atendimento.PedidoCompraItem.Id);                
                cmd.Parameters.AddWithValue("_dfeitematendimento_quantidade", NpgsqlDbType.Numeric, atendimento.QuantidadeAtendimento);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Deletes only the link for this exact pair. Other order items served by the same document
        /// item stay.
        /// </summary>
        public void Excluir(DfeItem dfeitem, CompraPedidoItem pedidoitem)
        {
            using (var cmd = _Conexao.GetCommand("delete from dfe_item_compraatendimento where dfeitem_id = @dfeitem_id and comprapedidoitem_id = @comprapedidoitem_id"))
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, dfeitem.Id);
                cmd.Parameters.AddWithValue("comprapedidoitem_id", NpgsqlDbType.Bigint, pedidoitem.Id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Changes the row of an existing pair only; if the pair has no row, nothing is updated.
        /// atendimento.Deposito must be non-null.
        /// </summary>
        public void DefinirDepositoLote(DfeItemCompraAtendimento atendimento)
        {
            using (var cmd = _Conexao.GetCommand("update dfe_item_compraatendimento set deposito_id = @deposito_id, dfeitematendimento_lote = @dfeitematendimento_lote where dfeitem_id = @dfeitem_id and comprapedidoitem_id = @comprapedidoitem_id"))
            {
                cmd.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, atendimento.Deposito.Id);
                // The lot is bound only when Funcoes.IsNotNull accepts it. Otherwise DBNull.Value
                // is sent, so the column stores SQL NULL.
                cmd.Parameters.AddWithValue("dfeitematendimento_lote", NpgsqlDbType.Varchar, Funcoes.IsNotNull(atendimento.Lote) ? (object)atendimento.Lote : System.DBNull.Value);
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, atendimento.DfeItem.Id);
                cmd.Parameters.AddWithValue("comprapedidoitem_id", NpgsqlDbType.Bigint, atendimento.PedidoCompraItem.Id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the row for the pair, or null when it does not exist.
        /// </summary>
        public DfeItemCompraAtendimento Carregar(DfeItem dfeitem, CompraPedidoItem pedidoitem)
        {
            using (var cmd = _Conexao.GetCommand("select * from dfe_item_compraatendimento where dfeitem_id = @dfeitem_id and comprapedidoitem_id = @comprapedidoitem_id"))
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, dfeitem.Id);
                cmd.Parameters.AddWithValue("comprapedidoitem_id", NpgsqlDbType.Bigint, pedidoitem.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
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
        /// Every argument may be null, and each filter applies only when its Id is greater than
        /// zero. When no filter applies, every row of the table is returned.
        /// </summary>
        public List<DfeItemCompraAtendimento> Listar(DfeItem dfeitem, CompraPedidoItem pedidoitem, Dfe dfe, Produto produto)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select * from dfe_item_compraatendimento");
            // The always-true condition lets each later filter start with "and", whichever filters
            // are present.
            sql.AppendLine("where 1 = 1");

            // An item id takes priority over the document. For example, with dfeitem Id 5 and dfe
            // Id 9, only dfeitem_id = 5 is added, and the document filter is skipped.
            if (dfeitem?.Id > 0)
            {
                sql.AppendLine("and dfeitem_id = @dfeitem_id");
            }
            else if (dfe?.Id > 0)
            {
                // Filters by document through dfe_item, keeping links whose item belongs to that
                // document.
                sql.AppendLine("and exists(select from dfe_item where dfeitem_id = dfe_item_compraatendimento.dfeitem_id and dfe_item.dfe_id = @dfe_id)");
            }

            if (pedidoitem?.Id > 0)
            {
                sql.AppendLine("and comprapedidoitem_id = @comprapedidoitem_id");
            }

            // The product filter is added only when both dfeitem and pedidoitem are null. A
            // non-null dfeitem with Id 0 still turns it off. For example, dfeitem null, pedidoitem
            // null, dfe Id 7 and produto Id 3 add both exists clauses.
            if (dfeitem == null && pedidoitem == null && produto?.Id > 0)
            {
                sql.AppendLine("and exists(select from dfe_item where dfeitem_id = dfe_item_compraatendimento.dfeitem_id and dfe_item.produto_id = @produto_id)");
            }

            List<DfeItemCompraAtendimento> lista = new List<DfeItemCompraAtendimento>();

            // The parameter conditions below repeat the clause conditions above exactly. If they
            // diverge, the SQL would refer to a name that is not bound, or bind one it never uses.
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                if (dfeitem?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, dfeitem.Id);
                }
                else if (dfe?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                }

                if (pedidoitem?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("comprapedidoitem_id", NpgsqlDbType.Bigint, pedidoitem.Id);
                }

                if (dfeitem == null && pedidoitem == null && produto?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                }

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        lista.Add(DataReaderToClass(reader));
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Depot and lot are not mapped, so Carregar and Listar return only the pair and the
        /// quantity.
        /// </summary>
        private DfeItemCompraAtendimento DataReaderToClass(DbDataReader reader)
        {
            return new DfeItemCompraAtendimento()
            {
                DfeItem = new DfeItem() { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                PedidoCompraItem = new CompraPedidoItem() { Id = long.Parse(reader["comprapedidoitem_id"].ToString()) },
                QuantidadeAtendimento = decimal.Parse(reader["dfeitematendimento_quantidade"].ToString()),
            };
        }
    }
}
