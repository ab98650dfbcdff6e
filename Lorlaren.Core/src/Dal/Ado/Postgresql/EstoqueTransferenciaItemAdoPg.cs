/*
 * Reads and writes the item lines of stock transfers through the Conexao from ClasseAdoPg. Salvar
 * sends each line to a stored procedure and stores the returned key on the item. Excluir and
 * Carregar work on one line by id. Listar builds its SQL from the filters it receives and maps
 * each row with DataReader2Class, adding the product name in Grade mode.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class EstoqueTransferenciaItemAdoPg : ClasseAdoPg, IEstoqueTransferenciaItemAdo
    {
        public EstoqueTransferenciaItemAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Transferencia and Produto are dereferenced, so both must be set. The header Id sent here
        /// is the key that EstoqueTransferenciaAdoPg.Salvar writes back onto a saved header.
        /// </summary>
        public void Salvar(EstoqueTransferenciaItem trasferenciaItem)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("sp_estoquetransferencia_item"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_transferenciaitem_id", NpgsqlDbType.Bigint, trasferenciaItem.Id);
                cmd.Parameters.AddWithValue("_transferencia_id", NpgsqlDbType.Bigint, trasferenciaItem.Transferencia.Id);
                cmd.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, trasferenciaItem.Produto.Id);
                // A lot that Funcoes.IsNotNull rejects is sent as SQL NULL instead of the string
                // itself.
                cmd.Parameters.AddWithValue("_transferenciaitem_lote", NpgsqlDbType.Varchar, Funcoes.IsNotNull(trasferenciaItem.Lote) ? trasferenciaItem.Lote : (object)System.DBNull.Value);
                cmd.Parameters.AddWithValue("_transferenciaitem_quantidade", NpgsqlDbType.Numeric, trasferenciaItem.Quantidade);
                cmd.Parameters.AddWithValue("_transferenciaitem_valorunitario", NpgsqlDbType.Numeric, trasferenciaItem.ValorUnitario);

                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

                _Conexao.Execute(cmd);

                // As with the header, the output _id is read as text and turned into a long, with
                // the item's current Id given as the second argument. The result becomes the
                // item's Id.
                trasferenciaItem.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), trasferenciaItem.Id);
            }
        }

        public void Excluir(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("delete from estoquetransferencia_item where transferenciaitem_id = @transferenciaitem_id"))
            {
                cmd.Parameters.AddWithValue("transferenciaitem_id", NpgsqlDbType.Bigint, id);

                _Conexao.Execute(cmd);
            }
        }

        public EstoqueTransferenciaItem Carregar(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from estoquetransferencia_item where transferenciaitem_id = @transferenciaitem_id"))
            {
                cmd.Parameters.AddWithValue("transferenciaitem_id", NpgsqlDbType.Bigint, id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        return DataReader2Class(reader);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// With no filter set, every item line is returned. A transfer or product filters only when
        /// its Id is above 0, and a lot only when Funcoes.IsNull rejects it.
        /// </summary>
        public List<EstoqueTransferenciaItem> Listar(EstoqueTransferencia transferencia, Produto produto, string Lote, CargaBusca carga)
        {
            StringBuilder sqlCmd = new StringBuilder();
            sqlCmd.AppendLine("select * from estoquetransferencia_item");

            if (carga == CargaBusca.Grade)
            {
                sqlCmd.Clear();
                // The inner join keeps only items whose header row exists. The left join keeps
                // items whose product row is missing, leaving produto_nome NULL, which ToString
                // turns into empty text.
                sqlCmd.AppendLine("select estoquetransferencia_item.*, produto.produto_nome from estoquetransferencia_item");
                sqlCmd.AppendLine("inner join estoquetransferencia on estoquetransferencia.transferencia_id = estoquetransferencia_item.transferencia_id");
                sqlCmd.AppendLine("left  join produto              on produto.produto_id                    = estoquetransferencia_item.produto_id");
            }

            // 1 = 1 gives the where clause a body, so each filter can be appended with "and"
            // whether or not any others are set.
            sqlCmd.AppendLine("where 1 = 1");

            // Columns are qualified with the item table because the Grade join also brings in
            // estoquetransferencia.transferencia_id, which would make a bare name ambiguous.
            if (transferencia?.Id > 0)
                sqlCmd.AppendLine("and estoquetransferencia_item.transferencia_id = @transferencia_id");

            if (produto?.Id > 0)
                sqlCmd.AppendLine("and estoquetransferencia_item.produto_id = @produto_id");

            if (!Funcoes.IsNull(Lote))
                sqlCmd.AppendLine("and estoquetransferencia_item.transferenciaitem_lote = @transferenciaitem_lote");

            List<EstoqueTransferenciaItem> result = new List<EstoqueTransferenciaItem>();

            using (NpgsqlCommand cmd = _Conexao.GetCommand(sqlCmd.ToString()))
            {
                if (transferencia?.Id > 0)
                    cmd.Parameters.AddWithValue("transferencia_id", NpgsqlDbType.Bigint, transferencia.Id);

                if (produto?.Id > 0)
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);

                if (!Funcoes.IsNull(Lote))
                    cmd.Parameters.AddWithValue("transferenciaitem_lote", NpgsqlDbType.Varchar, Lote);

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        var item = DataReader2Class(reader);

                        if (carga == CargaBusca.Grade)
                        {
                            item.Produto.Nome = reader["produto_nome"].ToString();
                        }

                        result.Add(item);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A NULL lot comes back as empty text, and an empty produto_id leaves Produto null.
        /// Quantity and unit price pass through ToString and decimal.Parse, which both use the
        /// current culture, so the text they exchange stays consistent.
        /// </summary>
        private EstoqueTransferenciaItem DataReader2Class(DbDataReader reader)
        {
            var item = new EstoqueTransferenciaItem()
            {
                Id = long.Parse(reader["transferenciaitem_id"].ToString()),
                Transferencia = new EstoqueTransferencia() { Id = long.Parse(reader["transferencia_id"].ToString()) },
                Produto = !Funcoes.IsNull(reader["produto_id"].ToString()) ? new Produto() { Id = long.Parse(reader["produto_id"].ToString()) } : null,
                Lote = reader["transferenciaitem_lote"].ToString(),
                Quantidade = decimal.Parse(reader["transferenciaitem_quantidade"].ToString()),
                ValorUnitario = decimal.Parse(reader["transferenciaitem_valorunitario"].ToString()),
            };

            return item;
        }
    }
}
