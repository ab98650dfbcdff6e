/*
 * Keeps a stock-entry record for a Dfe in dfe_entrada_estoque, keyed by the Dfe id and holding
 * only an observation text. It saves through the sp_dfe_entrada_estoque procedure and deletes or
 * loads with plain SQL on dfe_id, turning each row read into an object in DataReaderToClass.
 */
using System.Data.Common;
using Npgsql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeEntradaEstoqueAdoPg : ClasseAdoPg, IDfeEntradaEstoqueAdo
    {
        #region Construtores
        public DfeEntradaEstoqueAdoPg(Conexao conexao)
            : base(conexao)
        {
        }
        # endregion

        #region Membros de IDfeEntradaEstoqueAdo
        /// <summary>
        /// Requires entrada.Dfe to be set; nothing is read back from the procedure, so the object
        /// is left unchanged.
        /// </summary>
        public void Salvar(DfeEntradaEstoque entrada)
        {
            // Monta a consulta sql
            using (var cmd = _Conexao.GetCommand("sp_dfe_entrada_estoque"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                // Dados da tabela
                cmd.Parameters.AddWithValue("_dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, entrada.Dfe.Id);
                cmd.Parameters.AddWithValue("_dfeentrada_observacao", NpgsqlTypes.NpgsqlDbType.Varchar, entrada.Observacao);

                // Execute a query
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Deletes every row in the table with this dfe_id.
        /// </summary>
        public void Excluir(Dfe dfe)
        {
            // Monta a consulta sql
            using (var cmd =
                _Conexao.GetCommand(" delete from dfe_entrada_estoque " +
                                    " where dfe_id = @dfe_id"))
            {
                // Substitui os parametros na consulta
                cmd.Parameters.AddWithValue("dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, dfe.Id);

                // Executa a instrução sql
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Only the first row read is used, so if more than one row shared a dfe_id the others
        /// would be ignored.
        /// </summary>
        public DfeEntradaEstoque Carregar(Dfe dfe)
        {
            // Monta a consulta sql
            using (var cmd =
                _Conexao.GetCommand(" select * from dfe_entrada_estoque " +
                                    "  where dfe_id = @dfe_id"))
            {
                // Substitui os parametros na consulta
                cmd.Parameters.AddWithValue("dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, dfe.Id);

                // Executa a instrução sql
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    // Percorre os registros retornados
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }
            // Reached when no row matches the Dfe, so a Dfe without an entry gives null.
            return null;
        }
        # endregion

        #region Metodos de manipulação dos dados

        /// <summary>
        /// Dfe holds only its id, and a NULL observation comes back as an empty string because
        /// DBNull.ToString gives one.
        /// </summary>
        private DfeEntradaEstoque DataReaderToClass(DbDataReader reader)
        {
            var entrada = new DfeEntradaEstoque
            {
                Dfe = new Dfe {Id = long.Parse(reader["dfe_id"].ToString())},
                Observacao = reader["dfeentrada_observacao"].ToString()
            };
            return entrada;
        }

        #endregion
    }
}
