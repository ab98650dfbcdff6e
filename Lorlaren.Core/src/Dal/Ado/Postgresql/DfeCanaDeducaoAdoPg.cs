using System.Collections.Generic;
using NpgsqlTypes;
using System.Data;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Npgsql;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Classe de acesso a dados das deduções da NFE de cana 
    /// </summary>
    internal sealed class DfeCanaDeducaoAdoPg : ClasseAdoPg, IDfeCanaDeducaoAdo
    {
        #region Construtor
        /// <summary>
        /// Cria da classe
        /// </summary>
        /// <param name="conexao">Dados de conexão a ser utilizado</param>
        public DfeCanaDeducaoAdoPg(Conexao conexao) : base(conexao)
        {

        }
        #endregion

        #region Métodos públicos
        /// <summary>
        /// Salva os dados de dedução de NFE de cana no banco de dados
        /// </summary>
        /// <param name="deducao">Deduções de NFE de cana a ser salva</param>
        public void Salvar(DfeCanaDeducao deducao)
        {

            // The current Id is sent in with the data. The procedure reports the row's key through
            // the output parameter _id.
            using (var comando = _Conexao.GetCommand("sp_dfe_cana_deducao"))
            {
                comando.CommandType = CommandType.StoredProcedure;
                comando.Parameters.AddWithValue("_dfecanadeducao_id", NpgsqlDbType.Bigint, deducao.Id);
                comando.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, deducao.Dfe.Id);
                comando.Parameters.AddWithValue("_dfecanadeducao_descricao", NpgsqlDbType.Varchar, deducao.Descricao);
                comando.Parameters.AddWithValue("_dfecanadeducao_valordeducao", NpgsqlDbType.Numeric, deducao.ValorDeducao);
                comando.Parameters.AddWithValue("_dfecanadeducao_valorfornecimento", NpgsqlDbType.Numeric, deducao.ValorFornecimentos);
                comando.Parameters.AddWithValue("_dfecanadeducao_valortotaldeducao", NpgsqlDbType.Numeric, deducao.ValorTotalDeducao);
                comando.Parameters.AddWithValue("_dfecanadeducao_valorliquidofornecimento", NpgsqlDbType.Numeric, deducao.ValorLiquidoFornecimento);
                // The output parameter has to be in the collection before Execute so its value can
                // be read afterwards.
                comando.Parameters.Add("_id", NpgsqlDbType.Bigint);
                comando.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(comando);
                // The text of _id goes through StrToLongDef with the current Id as the second
                // argument. The result overwrites Id, so a newly inserted deduction carries its
                // database key on the caller's object.
                deducao.Id = comando.Parameters["_id"].Value.ToString().StrToLongDef(deducao.Id);
            }
        }

        /// <summary>
        /// Excluí os dados de deduções da NFE de cana no banco de dados
        /// </summary>
        /// <param name="id">Id do banco de dados a ser excluído</param>
        public void Excluir(long id)
        {
            // Deletes by deduction key only. An unknown id deletes nothing and raises no error.
            using (var comando = _Conexao.GetCommand("delete from dfe_cana_deducao where dfecanadeducao_id = @dfecanadeducao_id"))
            {
                comando.Parameters.AddWithValue("dfecanadeducao_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Carrega os dados da dedução de NFE de cana
        /// </summary>
        /// <param name="id">Dedução da NFE a ser carregado</param>
        /// <returns>Dados da dedução de NFE de cana carregado</returns>
        public DfeCanaDeducao Carregar(long id)
        {
            // Returns null when no deduction has this key.
            using (var comando = _Conexao.GetCommand("select * from dfe_cana_deducao where dfecanadeducao_id = @dfecanadeducao_id"))
            {
                comando.Parameters.AddWithValue("dfecanadeducao_id", NpgsqlDbType.Bigint, id);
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

        /// <summary>
        /// Lista de dedução de NFE de cana a partir de um Dfe
        /// </summary>
        /// <param name="dfe">Dfe a ser carregada</param>
        /// <returns>Lista de dedução de NFE de cana a ser listada</returns>
        public List<DfeCanaDeducao> Listar(DfeCana dfe)
        {
            // When the Dfe has no deductions the list is empty, never null.
            List<DfeCanaDeducao> lista = new List<DfeCanaDeducao>();

            // Rows are ordered by key, so repeated calls return the same order.
            using (var comando = _Conexao.GetCommand("select * from dfe_cana_deducao where dfe_id = @dfe_id " +
                "order by dfecanadeducao_id"))
            {
                // The filter uses the Dfe Id held by the harvest object, so that object must have
                // its Dfe set.
                comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Dfe.Id);
                using (var reader = _Conexao.ExecuteReader(comando))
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

        #region Métodos privados

        /// <summary>
        /// Cria uma classe de dedução de NFE de cana a partir de um DataReader
        /// </summary>
        /// <param name="reader">DataReader a ser utilizado</param>
        /// <returns>Dedução de NFE de cana criada</returns>
        private DfeCanaDeducao DataReaderToClass(NpgsqlDataReader reader)
        {
            // Each amount is turned into text and parsed back with decimal.Parse in the current
            // culture. A NULL amount becomes an empty string, and decimal.Parse then throws
            // FormatException.
            return new DfeCanaDeducao()
            {
                Id = long.Parse(reader["dfecanadeducao_id"].ToString()),
                Dfe = new Dfe { Id = long.Parse(reader["dfe_id"].ToString()) },
                Descricao = reader["dfecanadeducao_descricao"].ToString(),
                ValorDeducao = decimal.Parse(reader["dfecanadeducao_valordeducao"].ToString()),
                ValorFornecimentos = decimal.Parse(reader["dfecanadeducao_valorfornecimento"].ToString()),
                ValorTotalDeducao = decimal.Parse(reader["dfecanadeducao_valortotaldeducao"].ToString()),
                ValorLiquidoFornecimento = decimal.Parse(reader["dfecanadeducao_valorliquidofornecimento"].ToString())
            };
        }
        #endregion
    }
}
