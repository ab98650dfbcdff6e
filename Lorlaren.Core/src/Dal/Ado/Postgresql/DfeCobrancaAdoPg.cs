using NpgsqlTypes;
using System.Data;
using Lorlaren.Core.Model;
using Npgsql;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Classe de acesso a dados de cobrança da Dfe 
    /// </summary>
    internal sealed class DfeCobrancaAdoPg : ClasseAdoPg, IDfeCobrancaAdo
    {
        #region Construtor
        /// <summary>
        /// Cria da classe
        /// </summary>
        /// <param name="conexao">Dados de conexão a ser utilizado</param>
        public DfeCobrancaAdoPg(Conexao conexao) : base(conexao)
        {

        }
        #endregion

        #region Métodos públicos
        /// <summary>
        /// Salva os dados da cobrança da Dfe no banco de dados
        /// </summary>
        /// <param name="cobranca">Cobrança da Dfe a ser salva</param>
        public void Salvar(DfeCobranca cobranca)
        {

            // Billing is addressed by the Dfe Id alone. No key or computed value is read back
            // after the call.
            using (var comando = _Conexao.GetCommand("sp_dfe_cobranca"))
            {
                comando.CommandType = CommandType.StoredProcedure;
                comando.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, cobranca.Dfe.Id);
                comando.Parameters.AddWithValue("_dfecobranca_numerofatura", NpgsqlDbType.Varchar, cobranca.NumeroFatura);
                // The original, discount and net amounts are written as given. The net amount is
                // not derived here from the other two.
                comando.Parameters.AddWithValue("_dfecobranca_valororiginal", NpgsqlDbType.Numeric, cobranca.ValorOriginal);
                comando.Parameters.AddWithValue("_dfecobranca_valordesconto", NpgsqlDbType.Numeric, cobranca.ValorDesconto);
                comando.Parameters.AddWithValue("_dfecobranca_valorliquido", NpgsqlDbType.Numeric, cobranca.ValorLiquido);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Excluí os dados da cobrança da Dfe no banco de dados
        /// </summary>
        /// <param name="dfe">Dfe a ter a cobrança excluída</param>
        public void Excluir(Dfe dfe)
        {
            // This statement touches only dfe_cobranca. Installments are kept in
            // dfe_cobranca_duplicata and are deleted one by one through that class.
            using (var comando = _Conexao.GetCommand("delete from dfe_cobranca where dfe_id = @dfe_id"))
            {
                comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Carrega os dados da cobrança da Dfe
        /// </summary>
        /// <param name="dfe">Dfe a ser carregada</param>
        /// <returns>Dados da cobrança da Dfe carregada</returns>
        public DfeCobranca Carregar(Dfe dfe)
        {
            // Only the first row read is returned. Null means the Dfe has no billing.
            using (var comando = _Conexao.GetCommand("select * from dfe_cobranca where dfe_id = @dfe_id"))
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
        /// Cria uma classe de cobrança da nfe a partir de um DataReader
        /// </summary>
        /// <param name="reader">DataReader a ser utilizado</param>
        /// <returns>Cobrança da Dfe criada</returns>
        private DfeCobranca DataReaderToClass(NpgsqlDataReader reader)
        {
            // A NULL invoice number reads back as an empty string. A NULL amount makes
            // decimal.Parse throw FormatException.
            return new DfeCobranca
            {
                Dfe = new Dfe { Id = long.Parse(reader["dfe_id"].ToString()) },
                NumeroFatura = reader["dfecobranca_numerofatura"].ToString(),
                ValorOriginal = decimal.Parse(reader["dfecobranca_valororiginal"].ToString()),
                ValorDesconto = decimal.Parse(reader["dfecobranca_valordesconto"].ToString()),
                ValorLiquido = decimal.Parse(reader["dfecobranca_valorliquido"].ToString()),
            };
        }
        #endregion
    }
}
