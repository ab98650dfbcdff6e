using NpgsqlTypes;
using System.Data;
using Lorlaren.Core.Model;
using Npgsql;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Classe de acesso a dados de NFE de cana 
    /// </summary>
    internal sealed class DfeCanaAdoPg : ClasseAdoPg, IDfeCanaAdo
    {
        #region Construtor
        /// <summary>
        /// Cria da classe
        /// </summary>
        /// <param name="conexao">Dados de conexão a ser utilizado</param>
        public DfeCanaAdoPg(Conexao conexao) : base(conexao)
        {

        }
        #endregion

        #region Métodos públicos
        /// <summary>
        /// Salva os dados da NFE de cana no banco de dados
        /// </summary>
        /// <param name="cana">NFE de cana a ser salva</param>
        public void Salvar(DfeCana cana)
        {

            // The harvest data is addressed by the Dfe Id alone. The procedure returns no key, so
            // the object passed in is left unchanged.
            using (var comando = _Conexao.GetCommand("sp_dfe_cana"))
            {
                comando.CommandType = CommandType.StoredProcedure;
                comando.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, cana.Dfe.Id);
                comando.Parameters.AddWithValue("_dfecana_safra", NpgsqlDbType.Varchar, cana.Safra);
                comando.Parameters.AddWithValue("_dfecana_referenciamesano", NpgsqlDbType.Varchar, cana.ReferenciaMesAno);
                _Conexao.Execute(comando);

            }
        }

        /// <summary>
        /// Excluí os dados da NFE de cana no banco de dados
        /// </summary>
        /// <param name="dfe">NFE a ter os itens de cana excluídos</param>
        public void Excluir(Dfe dfe)
        {
            // Removes every harvest row of the Dfe. A Dfe with no harvest row deletes nothing and
            // raises no error.
            using (var comando = _Conexao.GetCommand("delete from dfe_cana where dfe_id = @dfe_id"))
            {
                comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Carrega os dados da NFE de cana
        /// </summary>
        /// <param name="dfe">NFE a ser carregada</param>
        /// <returns>Dados da NFE de cana carregado</returns>
        public DfeCana Carregar(Dfe dfe)
        {
            // Only the first row read is returned. Null means the Dfe has no harvest data.
            using (var comando = _Conexao.GetCommand("select * from dfe_cana where dfe_id = @dfe_id"))
            {
                comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                using (var reader = _Conexao.ExecuteReader(comando))
                {
                    while (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        #endregion

        #region Métodos privados

        /// <summary>
        /// Cria uma classe de NFE de cana a partir de um DataReader
        /// </summary>
        /// <param name="reader">DataReader a ser utilizado</param>
        /// <returns>NFE de cana criada</returns>
        private DfeCana DataReaderToClass(NpgsqlDataReader reader)
        {
            // A NULL text column reads back as an empty string, never null, because DBNull
            // converts to "" with ToString.
            return new DfeCana
            {
                Dfe = new Dfe { Id = long.Parse(reader["dfe_id"].ToString()) },
                Safra = reader["dfecana_safra"].ToString(),
                ReferenciaMesAno = reader["dfecana_referenciamesano"].ToString()
            };
        }
        #endregion
    }
}
