/*
 * Stores and reads the PIS substitution-tax (ST) data of one document item in the dfe_item_pis_st
 * table, keyed by the item id. Salvar sends every field to the stored procedure
 * sp_dfe_item_pis_st. Excluir deletes by item id, and Carregar returns the first matching row
 * through DataReaderToClass, or null. Unlike DfeItemPisAdoPg, no Cst field is stored. Column names
 * are the parameter names without the leading underscore.
 */
using Npgsql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemPisStAdoPg : ClasseAdoPg, IDfeItemPisStAdo
    {
        public DfeItemPisStAdoPg(Conexao conexao) : base(conexao)
        {
        }

        #region Metodos Publicos
        /// <summary>
        /// pisst.DfeItem must be non-null with its Id set. Writing the row is left to the
        /// procedure; this method only maps fields to parameters.
        /// </summary>
        public void Salvar(DfeItemPisSt pisst)
        {

            using (NpgsqlCommand comm = _Conexao.GetCommand("sp_dfe_item_pis_st"))
            {
                // Needed so the name is called as a procedure with the named parameters below, not
                // sent as SQL text.
                comm.CommandType = System.Data.CommandType.StoredProcedure;

                comm.Parameters.AddWithValue("_dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, pisst.DfeItem.Id);
                comm.Parameters.AddWithValue("_dfeitempisst_basecalculo", NpgsqlTypes.NpgsqlDbType.Numeric, pisst.BaseCalculo);
                comm.Parameters.AddWithValue("_dfeitempisst_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, pisst.Aliquota);
                comm.Parameters.AddWithValue("_dfeitempisst_quantidadevendida", NpgsqlTypes.NpgsqlDbType.Numeric, pisst.QuantidadeVendida);
                comm.Parameters.AddWithValue("_dfeitempisst_aliquotaemreais", NpgsqlTypes.NpgsqlDbType.Numeric, pisst.AliquotaEmReais);
                comm.Parameters.AddWithValue("_dfeitempisst_valor", NpgsqlTypes.NpgsqlDbType.Numeric, pisst.Valor);

                _Conexao.Execute(comm);
            }

        }

        public void Excluir(DfeItem item)
        {
            // Removes every ST row of the item, since the item id is the only filter.
            string qry = "delete from dfe_item_pis_st where dfeitem_id = @dfeitem_id";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {
                comm.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);

                _Conexao.Execute(comm);
            }
        }

        public DfeItemPisSt Carregar(DfeItem item)
        {
            string qry = "select * from dfe_item_pis_st where dfeitem_id = @dfeitem_id";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {
                comm.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);

                using (var reader = _Conexao.ExecuteReader(comm))
                {
                    // Only the first row becomes the result. No match falls through to return
                    // null.
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }

            return null;
        }
        #endregion

        #region Metodos Privados
        /// <summary>
        /// Every numeric column is parsed from its string form. A NULL value becomes "" and makes
        /// decimal.Parse throw, so all five values must be present. DfeItem is rebuilt holding only
        /// its Id.
        /// </summary>
        private DfeItemPisSt DataReaderToClass(NpgsqlDataReader reader)
        {
            return new DfeItemPisSt
            {
                DfeItem = new DfeItem { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                BaseCalculo = decimal.Parse(reader["dfeitempisst_basecalculo"].ToString()),
                Aliquota = decimal.Parse(reader["dfeitempisst_aliquota"].ToString()),
                QuantidadeVendida = decimal.Parse(reader["dfeitempisst_quantidadevendida"].ToString()),
                AliquotaEmReais = decimal.Parse(reader["dfeitempisst_aliquotaemreais"].ToString()),
                Valor = decimal.Parse(reader["dfeitempisst_valor"].ToString())
            };
        }
        #endregion
    }
}
