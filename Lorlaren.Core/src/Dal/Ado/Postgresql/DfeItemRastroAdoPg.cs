/*
 * Stores and reads batch-tracking records of document items in dfe_item_rastro. A row is
 * identified by the pair of item id and lot number, so one item can have several lots. Salvar
 * sends every field to the stored procedure sp_dfe_item_rastro. Excluir and Carregar address one
 * lot by the pair, and Listar returns all lots of an item. Every read is mapped by
 * DataReaderToClass.
 */
using Npgsql;
using System.Collections.Generic;
using Lorlaren.Core.Model;
using System;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemRastroAdoPg : ClasseAdoPg, IDfeItemRastroAdo
    {
        public DfeItemRastroAdoPg(Conexao conexao) : base(conexao)
        {
        }

        #region Metodos Publicos
        /// <summary>
        /// rastro.DfeItem must be non-null. NumeroLote is part of the key, so the same value must
        /// later be passed to Excluir or Carregar to reach this row.
        /// </summary>
        public void Salvar(DfeItemRastro rastro)
        {

            // Without the StoredProcedure type set below, the procedure name would be executed as
            // SQL text.
            using (NpgsqlCommand comm = _Conexao.GetCommand("sp_dfe_item_rastro"))
            {
                comm.CommandType = System.Data.CommandType.StoredProcedure;

                comm.Parameters.AddWithValue("_dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, rastro.DfeItem.Id);
                comm.Parameters.AddWithValue("_dfeitemrastro_numerolote", NpgsqlTypes.NpgsqlDbType.Varchar, rastro.NumeroLote);
                comm.Parameters.AddWithValue("_dfeitemrastro_quantidadelote", NpgsqlTypes.NpgsqlDbType.Numeric, rastro.QuantidadeLote);
                comm.Parameters.AddWithValue("_dfeitemrastro_datafabricacao", NpgsqlTypes.NpgsqlDbType.Date, rastro.DataFabricacao);
                comm.Parameters.AddWithValue("_dfeitemrastro_datavalidade", NpgsqlTypes.NpgsqlDbType.Date, rastro.DataValidade);
                comm.Parameters.AddWithValue("_dfeitemrastro_codigoagregacao", NpgsqlTypes.NpgsqlDbType.Varchar, rastro.CodigoAgregacao);

                _Conexao.Execute(comm);
            }

        }

        public void Excluir(DfeItem item, string numerolote)
        {
            // Both conditions must match, so only the given lot of the item is deleted. Passing a
            // lot number that does not exist deletes nothing.
            string qry = "delete from dfe_item_rastro where dfeitem_id = @dfeitem_id and dfeitemrastro_numerolote = @numerolote";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {

                // Parameter names are given without "@", which Npgsql matches to the @dfeitem_id
                // and @numerolote placeholders in the query.
                comm.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);
                comm.Parameters.AddWithValue("numerolote", NpgsqlTypes.NpgsqlDbType.Varchar, numerolote);

                _Conexao.Execute(comm);
            }
        }

        /// <summary>
        /// Uses the same item-and-lot key as Excluir. It returns null when that lot is not stored
        /// for the item.
        /// </summary>
        public DfeItemRastro Carregar(DfeItem item, string numerolote)
        {
            string qry = "select * from dfe_item_rastro where dfeitem_id = @dfeitem_id and dfeitemrastro_numerolote = @numerolote";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {
                comm.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);
                comm.Parameters.AddWithValue("numerolote", NpgsqlTypes.NpgsqlDbType.Varchar, numerolote);

                using (var reader = _Conexao.ExecuteReader(comm))
                {
                    // Only the first matching row is mapped. If several rows share the item and
                    // lot, the row chosen is not defined because there is no ORDER BY.
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }

            return null;
        }

        public List<DfeItemRastro> Listar(DfeItem item)
        {
            // Built before the query, so an item without lots returns an empty list rather than
            // null.
            List<DfeItemRastro> lst = new List<DfeItemRastro>();

            string qry = "select * from dfe_item_rastro where dfeitem_id = @dfeitem_id";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {
                comm.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);

                using (var reader = _Conexao.ExecuteReader(comm))
                {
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
        /// QuantidadeLote and both dates are parsed from their string forms, with ToString and
        /// Parse both using the current culture. A NULL in any of those columns becomes "" and
        /// makes Parse throw. NULL text columns come back as "". DfeItem is a stub carrying only
        /// its Id.
        /// </summary>
        private DfeItemRastro DataReaderToClass(NpgsqlDataReader reader)
        {
            return new DfeItemRastro
            {
                DfeItem = new DfeItem { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                NumeroLote = reader["dfeitemrastro_numerolote"].ToString(),
                QuantidadeLote = decimal.Parse(reader["dfeitemrastro_quantidadelote"].ToString()),
                DataFabricacao = DateTime.Parse(reader["dfeitemrastro_datafabricacao"].ToString()),
                DataValidade = DateTime.Parse(reader["dfeitemrastro_datavalidade"].ToString()),
                CodigoAgregacao = reader["dfeitemrastro_codigoagregacao"].ToString()
            };
        }
        #endregion
    }
}
