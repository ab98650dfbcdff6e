using System;
using NpgsqlTypes;
using System.Data;
using Lorlaren.Core.Model;
using Npgsql;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Classe para acesso a dados de compra da Dfe
    /// </summary>
    internal sealed class DfeCompraAdoPg : ClasseAdoPg, IDfeCompraAdo
    {
        #region Construtor
        /// <summary>
        /// Cria da classe
        /// </summary>
        /// <param name="conexao">Dados de conexão a ser utilizado</param>
        public DfeCompraAdoPg(Conexao conexao) : base(conexao)
        {

        }
        #endregion

        #region Métodos públicos
        /// <summary>
        /// Salva os dados de compra da Dfe no banco de dados
        /// </summary>
        /// <param name="compra">Compra da Dfe a ser salva</param>
        public void Salvar(DfeCompra compra)
        {

            // The purchase data is addressed by the Dfe Id alone. No key comes back from the
            // procedure.
            using (var comando = _Conexao.GetCommand("sp_dfe_compra"))
            {
                comando.CommandType = CommandType.StoredProcedure;
                comando.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, compra.Dfe.Id);
                // A value for which IsNotNull is false is sent as DBNull.Value, so the column
                // receives SQL NULL. The cast to object gives both branches of the conditional the
                // same type.
                comando.Parameters.AddWithValue("_dfecompra_notaempenho", NpgsqlDbType.Varchar, compra.NotaEmpenho.IsNotNull() ? compra.NotaEmpenho : (object)DBNull.Value);
                comando.Parameters.AddWithValue("_dfecompra_numeropedido", NpgsqlDbType.Varchar, compra.NumeroPedido.IsNotNull() ? compra.NumeroPedido : (object)DBNull.Value);
                comando.Parameters.AddWithValue("_dfecompra_contrato", NpgsqlDbType.Varchar, compra.Contrato.IsNotNull() ? compra.Contrato : (object)DBNull.Value);

                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Excluí os dados de compra da Dfe no banco de dados
        /// </summary>
        /// <param name="dfe">Dfe a ter as compras excluídas</param>
        public void Excluir(Dfe dfe)
        {
            // Removes every purchase row of the Dfe. Deleting when no row exists raises no error.
            using (var comando = _Conexao.GetCommand("delete from dfe_compra where dfe_id = @dfe_id"))
            {
                comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Carrega os dados de compra da Dfe
        /// </summary>
        /// <param name="dfe">Dfe a ser carregada</param>
        /// <returns>Dados da compra da Dfe carregado</returns>
        public DfeCompra Carregar(Dfe dfe)
        {
            // Only the first row read is returned. Null means the Dfe has no purchase data.
            using (var comando = _Conexao.GetCommand("select * from dfe_compra where dfe_id = @dfe_id"))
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
        /// Cria uma classe de compra da Dfe a partir de um DataReader
        /// </summary>
        /// <param name="reader">DataReader a ser utilizado</param>
        /// <returns>Compra da Dfe criada</returns>
        private DfeCompra DataReaderToClass(NpgsqlDataReader reader)
        {
            // NULL columns read back as empty strings. A reference saved as NULL therefore loads
            // as "", not as null.
            return new DfeCompra
            {
                Dfe = new Dfe { Id = long.Parse(reader["dfe_id"].ToString()) },
                NotaEmpenho = reader["dfecompra_notaempenho"].ToString(),
                NumeroPedido = reader["dfecompra_numeropedido"].ToString(),
                Contrato = reader["dfecompra_contrato"].ToString()
            };
        }
        #endregion
    }
}
