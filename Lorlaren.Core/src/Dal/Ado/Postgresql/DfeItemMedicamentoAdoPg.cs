/*
 * Stores and reads medicine records attached to document items in the dfe_item_medicamento table.
 * Each row has its own key, dfeitemmedicamento_id, so one item can hold many rows. Salvar sends
 * every field to sp_dfe_item_medicamento and writes back the key that the procedure returns.
 * Excluir and Carregar work on that key, and Listar returns every row of an item. All reads go
 * through DataReaderToClass.
 */
using Npgsql;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Implements IDfeItemMedicamentoAdo. The connection given to the constructor goes to the base
    /// class.
    /// </summary>
    internal sealed class DfeItemMedicamentoAdoPg : ClasseAdoPg, IDfeItemMedicamentoAdo
    {
        public DfeItemMedicamentoAdoPg(Conexao conexao) : base(conexao)
        {
        }

        #region Metodos Publicos
        /// <summary>
        /// medicamento.DfeItem must be non-null. The object is changed in place: after the call its
        /// Id holds the key reported by the procedure.
        /// </summary>
        public void Salvar(DfeItemMedicamento medicamento)
        {

            using (NpgsqlCommand comm = _Conexao.GetCommand("sp_dfe_item_medicamento"))
            {
                comm.CommandType = System.Data.CommandType.StoredProcedure;

                // The current Id goes to the procedure as input. The procedure's own key comes
                // back separately through the _id output parameter.
                comm.Parameters.AddWithValue("_dfeitemmedicamento_id", NpgsqlTypes.NpgsqlDbType.Bigint, medicamento.Id);
                comm.Parameters.AddWithValue("_dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, medicamento.DfeItem.Id);
                comm.Parameters.AddWithValue("_dfeitemmedicamento_codigoanvisa", NpgsqlTypes.NpgsqlDbType.Varchar, medicamento.CodigoAnvisa);
                comm.Parameters.AddWithValue("_dfeitemmedicamento_valormaximoconsumidor", NpgsqlTypes.NpgsqlDbType.Numeric, medicamento.ValorMaximoConsumidor);
                comm.Parameters.AddWithValue("_dfeitemmedicamento_motivoisencao", NpgsqlTypes.NpgsqlDbType.Varchar, medicamento.MotivoIsencao);
                comm.Parameters.AddWithValue("_dfeitemmedicamento_numerolote", NpgsqlTypes.NpgsqlDbType.Varchar, medicamento.NumeroLote);
                comm.Parameters.AddWithValue("_dfeitemmedicamento_quantidadelote", NpgsqlTypes.NpgsqlDbType.Numeric, medicamento.QuantidadeLote);
                comm.Parameters.AddWithValue("_dfeitemmedicamento_datafabricacao", NpgsqlTypes.NpgsqlDbType.Date, medicamento.DataFabricacao);
                comm.Parameters.AddWithValue("_dfeitemmedicamento_datavalidade", NpgsqlTypes.NpgsqlDbType.Date, medicamento.DataValidade);
                // Declared without a value because it only receives data. Its Output direction
                // lets the procedure's returned key be read after Execute.
                comm.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                comm.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

                _Conexao.Execute(comm);

                // The output value is turned into text and passed to Funcoes.StrToLongDef, with
                // the current Id as the second argument; the result replaces medicamento.Id. A
                // DBNull output becomes "" here.
                medicamento.Id = Funcoes.StrToLongDef(comm.Parameters["_id"].Value.ToString(), medicamento.Id);
            }

        }

        public void Excluir(long id)
        {
            // Removes at most the one row with this key, leaving the item's other medicine rows
            // untouched.
            string qry = "delete from dfe_item_medicamento where dfeitemmedicamento_id = @dfeitemmedicamento_id";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {
                comm.Parameters.AddWithValue("dfeitemmedicamento_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);

                _Conexao.Execute(comm);
            }
        }

        public DfeItemMedicamento Carregar(long id)
        {
            string qry = "select * from dfe_item_medicamento where dfeitemmedicamento_id = @dfeitemmedicamento_id";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {
                comm.Parameters.AddWithValue("dfeitemmedicamento_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);

                using (var reader = _Conexao.ExecuteReader(comm))
                {
                    // Yields the single row for this key, or falls through to return null when the
                    // key does not exist.
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }

            return null;
        }

        public List<DfeItemMedicamento> Listar(DfeItem item)
        {
            // Created before the query, so an item with no medicine rows yields an empty list and
            // never null.
            List<DfeItemMedicamento> lst = new List<DfeItemMedicamento>();

            string qry = "select * from dfe_item_medicamento where dfeitem_id = @dfeitem_id";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {
                comm.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);

                using (var reader = _Conexao.ExecuteReader(comm))
                {
                    // Each row is mapped separately; a row that fails to parse throws and discards
                    // the rows already collected.
                    while (reader.Read())
                    {
                        lst.Add(DataReaderToClass(reader));
                    }
                }
            }

            return lst;
        }
        #endregion

        #region Metodos Privados
        /// <summary>
        /// Numbers and dates go through string form: the value's ToString and the Parse call both
        /// use the current culture, so they agree within one process. A NULL numeric or date column
        /// yields "" and makes Parse throw. A NULL text column yields "".
        /// </summary>
        private DfeItemMedicamento DataReaderToClass(NpgsqlDataReader reader)
        {
            return new DfeItemMedicamento
            {
                Id = long.Parse(reader["dfeitemmedicamento_id"].ToString()),
                DfeItem = new DfeItem { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                CodigoAnvisa = reader["dfeitemmedicamento_codigoanvisa"].ToString(),
                ValorMaximoConsumidor = decimal.Parse(reader["dfeitemmedicamento_valormaximoconsumidor"].ToString()),
                MotivoIsencao = reader["dfeitemmedicamento_motivoisencao"].ToString(),
                NumeroLote = reader["dfeitemmedicamento_numerolote"].ToString(),
                QuantidadeLote = decimal.Parse(reader["dfeitemmedicamento_quantidadelote"].ToString()),
                DataFabricacao = System.DateTime.Parse(reader["dfeitemmedicamento_datafabricacao"].ToString()),
                DataValidade = System.DateTime.Parse(reader["dfeitemmedicamento_datavalidade"].ToString())
            };
        }
        #endregion
    }
}
