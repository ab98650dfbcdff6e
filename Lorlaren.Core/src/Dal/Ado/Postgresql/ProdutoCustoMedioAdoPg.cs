/*
 * Stores and reads a product's average-cost records in produto_customedio. Each record holds the
 * stock and cost before an entry, the entry's quantity and cost, the final stock and cost, a
 * timestamp and a description. Salvar writes through the sp_produto_customedio procedure and sends
 * the timestamp in UTC. The read methods run plain SQL and map each row with DataReaderToClass,
 * which turns the timestamp back to local time. Ultimo and Listar both sort on
 * customedio_datahora, so for one product the record from Ultimo is the last element of Listar
 * whenever the timestamps differ.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal class ProdutoCustoMedioAdoPg : ClasseAdoPg, IProdutoCustoMedioAdo
    {
        #region Construtores

        public ProdutoCustoMedioAdoPg(Conexao conexao)
            : base(conexao)
        {

        }

        #endregion

        #region Generic Implementation

        /// <summary>
        /// No output parameter is declared, so custo.Id is sent as it is and this method never
        /// changes it. custo.Produto must be set because its Id is read.
        /// </summary>
        public void Salvar(ProdutoCustoMedio custo)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("sp_produto_customedio"))
            {
                cmm.CommandType = CommandType.StoredProcedure;
                cmm.Parameters.AddWithValue("_customedio_id", NpgsqlDbType.Bigint, custo.Id);
                cmm.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, custo.Produto.Id);
                // DataHora exposes UtcDateTime, and sending that value to a timestamptz parameter
                // stores the same instant whatever the original offset was. For example, 10:00 at
                // -03:00 is sent as 13:00 UTC.
                cmm.Parameters.AddWithValue("_customedio_datahora", NpgsqlDbType.TimestampTz, custo.DataHora.UtcDateTime);
                cmm.Parameters.AddWithValue("_customedio_estoqueanterior", NpgsqlDbType.Numeric, custo.EstoqueAnterior);
                cmm.Parameters.AddWithValue("_customedio_custoanterior", NpgsqlDbType.Numeric, custo.CustoAnterior);
                cmm.Parameters.AddWithValue("_customedio_quantidadeentrada", NpgsqlDbType.Numeric, custo.QuantidadeEntrada);
                cmm.Parameters.AddWithValue("_customedio_custoentrada", NpgsqlDbType.Numeric, custo.CustoEntrada);
                cmm.Parameters.AddWithValue("_customedio_estoquefinal", NpgsqlDbType.Numeric, custo.EstoqueFinal);
                cmm.Parameters.AddWithValue("_customedio_custofinal", NpgsqlDbType.Numeric, custo.CustoFinal);
                cmm.Parameters.AddWithValue("_customedio_descricao", NpgsqlDbType.Varchar, custo.Descricao);
                _Conexao.Execute(cmm);
            }
        }

        /// <summary>
        /// Removes one record by its id, after which Ultimo returns the latest of the remaining
        /// records for that product.
        /// </summary>
        public void Excluir(long id)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("delete from produto_customedio where customedio_id = @customedio_id"))
            {
                cmm.Parameters.AddWithValue("customedio_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmm);
            }
        }

        /// <summary>
        /// Returns null when no record has that id.
        /// </summary>
        public ProdutoCustoMedio Carregar(long id)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("select * from produto_customedio where customedio_id = @customedio_id"))
            {
                cmm.Parameters.AddWithValue("customedio_id", NpgsqlDbType.Bigint, id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmm))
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
        /// Sorting descending by customedio_datahora with limit 1 picks the most recent record. If
        /// two records share the same timestamp, the query does not fix which one is returned. Null
        /// is returned when the product has no records.
        /// </summary>
        public ProdutoCustoMedio Ultimo(Produto produto)
        {
            using (NpgsqlCommand cmm = _Conexao.GetCommand("select * from produto_customedio where produto_id = @produto_id order by customedio_datahora desc limit 1"))
            {
                cmm.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmm))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        public List<ProdutoCustoMedio> Listar(Produto produto)
        {
            List<ProdutoCustoMedio> lista = new List<ProdutoCustoMedio>();
            // Ascending timestamp order, so the list runs from oldest to newest, and it is empty
            // when nothing matches.
            using (NpgsqlCommand cmm = _Conexao.GetCommand("select * from produto_customedio where produto_id = @produto_id order by customedio_datahora"))
            {
                cmm.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmm))
                {
                    while (reader.Read())
                    {
                        lista.Add(DataReaderToClass(reader));
                    }
                }
            }
            return lista;
        }

        #endregion

        #region Specialized Implementation

        /// <summary>
        /// ToLocalTime converts a UTC or unspecified-kind DateTime to the machine's local zone and
        /// leaves a value already marked local unchanged. The resulting offset on DataHora is
        /// therefore the local one, not necessarily the one used when saving. The numeric columns
        /// go through text with decimal.Parse under the current culture, and a NULL in any of them
        /// makes parsing throw.
        /// </summary>
        private ProdutoCustoMedio DataReaderToClass(DbDataReader reader)
        {
            var model = new ProdutoCustoMedio()
            {
                Id = long.Parse(reader["customedio_id"].ToString()),
                Produto = new Produto() { Id = long.Parse(reader["produto_id"].ToString()) },
                DataHora = Convert.ToDateTime(reader["customedio_datahora"]).ToLocalTime(),
                EstoqueAnterior = decimal.Parse(reader["customedio_estoqueanterior"].ToString()),
                CustoAnterior = decimal.Parse(reader["customedio_custoanterior"].ToString()),
                QuantidadeEntrada = decimal.Parse(reader["customedio_quantidadeentrada"].ToString()),
                CustoEntrada = decimal.Parse(reader["customedio_custoentrada"].ToString()),
                EstoqueFinal = decimal.Parse(reader["customedio_estoquefinal"].ToString()),
                CustoFinal = decimal.Parse(reader["customedio_custofinal"].ToString()),
                Descricao = reader["customedio_descricao"].ToString()
            };
            return model;
        }

        #endregion

    }
}
