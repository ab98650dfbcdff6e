/*
 * Stores and reads the PIS tax data of one document item in the dfe_item_pis table, keyed only by
 * the item id. Salvar sends every field to the stored procedure sp_dfe_item_pis. Excluir deletes
 * by item id, and Carregar returns the first matching row through DataReaderToClass, or null.
 * Column names are the Salvar parameter names without the leading underscore.
 */
using Npgsql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemPisAdoPg : ClasseAdoPg, IDfeItemPisAdo
    {
        public DfeItemPisAdoPg(Conexao conexao) : base(conexao)
        {
        }

        #region Metodos Publicos
        /// <summary>
        /// pis.DfeItem must be non-null and carry the item's Id, because the item id is the only
        /// key the procedure receives.
        /// </summary>
        public void Salvar(DfeItemPis pis)
        {

            using (NpgsqlCommand comm = _Conexao.GetCommand("sp_dfe_item_pis"))
            {
                // Makes Npgsql call sp_dfe_item_pis with the named parameters instead of running
                // the name as SQL text.
                comm.CommandType = System.Data.CommandType.StoredProcedure;

                comm.Parameters.AddWithValue("_dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, pis.DfeItem.Id);
                comm.Parameters.AddWithValue("_dfeitempis_cst", NpgsqlTypes.NpgsqlDbType.Varchar, pis.Cst);
                comm.Parameters.AddWithValue("_dfeitempis_basecalculo", NpgsqlTypes.NpgsqlDbType.Numeric, pis.BaseCalculo);
                comm.Parameters.AddWithValue("_dfeitempis_aliquota", NpgsqlTypes.NpgsqlDbType.Numeric, pis.Aliquota);
                comm.Parameters.AddWithValue("_dfeitempis_valor", NpgsqlTypes.NpgsqlDbType.Numeric, pis.Valor);
                comm.Parameters.AddWithValue("_dfeitempis_quantidadevendida", NpgsqlTypes.NpgsqlDbType.Numeric, pis.QuantidadeVendida);
                comm.Parameters.AddWithValue("_dfeitempis_aliquotaemreais", NpgsqlTypes.NpgsqlDbType.Numeric, pis.AliquotaEmReais);

                _Conexao.Execute(comm);
            }
        }

        public void Excluir(DfeItem item)
        {
            // Deletes all PIS rows of the item; there is no narrower key.
            string qry = "delete from dfe_item_pis where dfeitem_id = @dfeitem_id";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {
                comm.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);

                _Conexao.Execute(comm);
            }
        }

        public DfeItemPis Carregar(DfeItem item)
        {
            string qry = "select * from dfe_item_pis where dfeitem_id = @dfeitem_id";

            using (NpgsqlCommand comm = _Conexao.GetCommand(qry))
            {
                comm.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);

                using (var reader = _Conexao.ExecuteReader(comm))
                {
                    // Only the first row is used. If nothing matches, execution falls through to
                    // return null.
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
        /// Cst stays text. Each decimal is parsed from its string form, so a NULL numeric column
        /// ("" after ToString) makes decimal.Parse throw. DfeItem comes back as a stub carrying
        /// only its Id.
        /// </summary>
        private DfeItemPis DataReaderToClass(NpgsqlDataReader reader)
        {
            return new DfeItemPis
            {
                DfeItem = new DfeItem { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                Cst = reader["dfeitempis_cst"].ToString(),
                BaseCalculo = decimal.Parse(reader["dfeitempis_basecalculo"].ToString()),
                Aliquota = decimal.Parse(reader["dfeitempis_aliquota"].ToString()),
                Valor = decimal.Parse(reader["dfeitempis_valor"].ToString()),
                QuantidadeVendida = decimal.Parse(reader["dfeitempis_quantidadevendida"].ToString()),
                AliquotaEmReais = decimal.Parse(reader["dfeitempis_aliquotaemreais"].ToString())
            };
        }
        #endregion
    }
}
