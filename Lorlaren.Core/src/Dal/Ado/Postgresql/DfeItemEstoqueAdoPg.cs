/*
 * Records how a document item's quantity is split across depots and lots in dfe_item_estoque. Each
 * row has its own dfeitemestoque_id, so one item can have many rows. Salvar writes through a
 * stored procedure, Excluir and Carregar act on a single row id, and Listar returns all rows of an
 * item. In Grade mode, Listar also fills in the depot name.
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
    internal sealed class DfeItemEstoqueAdoPg : ClasseAdoPg, IDfeItemEstoqueAdo
    {
        public DfeItemEstoqueAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        /// <summary>
        /// The row's Id is sent together with the item id, so the procedure receives the target row
        /// id. itemestoque.DfeItem and itemestoque.Deposito must be non-null.
        /// </summary>
        public void Salvar(DfeItemEstoque itemestoque)
        {
            using (var cmd = _Conexao.GetCommand("sp_dfe_item_estoque"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_dfeitemestoque_id", NpgsqlDbType.Bigint, itemestoque.Id);
                cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, itemestoque.DfeItem.Id);                
                cmd.Parameters.AddWithValue("_deposito_id", NpgsqlDbType.Integer, itemestoque.Deposito.Id);
                // A lot that Funcoes.IsNotNull rejects is stored as SQL NULL instead of its text.
                cmd.Parameters.AddWithValue("_dfeitemestoque_lote", NpgsqlDbType.Varchar, Funcoes.IsNotNull(itemestoque.Lote) ? (object)itemestoque.Lote : System.DBNull.Value);
                cmd.Parameters.AddWithValue("_dfeitemestoque_quantidade", NpgsqlDbType.Numeric, itemestoque.Quantidade);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Deletes a single row by its own id, not every row of the item.
        /// </summary>
        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from dfe_item_estoque where dfeitemestoque_id = @dfeitemestoque_id"))
            {
                cmd.Parameters.AddWithValue("dfeitemestoque_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        public DfeItemEstoque Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from dfe_item_estoque where dfeitemestoque_id = @dfeitemestoque_id"))
            {
                cmd.Parameters.AddWithValue("dfeitemestoque_id", NpgsqlDbType.Bigint, id);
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
        /// item must be non-null, because its Id is bound without a check. Any load mode other than
        /// Grade reads only the table's own columns.
        /// </summary>
        public List<DfeItemEstoque> Listar(DfeItem item, CargaBusca carga)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select * from dfe_item_estoque");

            // Grade mode discards the plain select and joins deposito to get deposito_nome.
            // Because it is an inner join, rows whose depot has no match are left out.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select dfe_item_estoque.*, deposito.deposito_nome from dfe_item_estoque");
                sql.AppendLine("inner join deposito on deposito.deposito_id = dfe_item_estoque.deposito_id");
            }

            // The column is qualified with the table name so the same condition fits both the
            // plain and the joined query.
            sql.AppendLine("where dfe_item_estoque.dfeitem_id = @dfeitem_id");

            List<DfeItemEstoque> lista = new List<DfeItemEstoque>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        DfeItemEstoque itemestoque = DataReaderToClass(reader);
                        if (carga == CargaBusca.Grade)
                        {
                            // Set after mapping, because DataReaderToClass creates the Deposito
                            // with only its Id. The deposito_nome column exists only in the Grade
                            // query.
                            itemestoque.Deposito.Nome = reader["deposito_nome"].ToString();
                        }
                        lista.Add(itemestoque);
                    }
                }
            }

            return lista;
        }

        private DfeItemEstoque DataReaderToClass(DbDataReader reader)
        {
            return new DfeItemEstoque()
            {
                Id = long.Parse(reader["dfeitemestoque_id"].ToString()),
                DfeItem = new DfeItem() { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                Deposito = new Deposito() { Id = int.Parse(reader["deposito_id"].ToString()) },
                Lote = Funcoes.IsNotNull(reader["dfeitemestoque_lote"].ToString()) ? reader["dfeitemestoque_lote"].ToString() : null,
                Quantidade = decimal.Parse(reader["dfeitemestoque_quantidade"].ToString()),
            };
        }
    }
}
