using System;
using System.Collections.Generic;
using NpgsqlTypes;
using System.Data;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Npgsql;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Classe de acesso a dados da duplicata da Dfe 
    /// </summary>
    internal sealed class DfeCobrancaDuplicataAdoPg : ClasseAdoPg, IDfeCobrancaDuplicataAdo
    {
        #region Construtor
        /// <summary>
        /// Cria da classe
        /// </summary>
        /// <param name="conexao">Dados de conexão a ser utilizado</param>
        public DfeCobrancaDuplicataAdoPg(Conexao conexao) : base(conexao)
        {

        }
        #endregion

        #region Métodos públicos
        /// <summary>
        /// Salva os dados da duplicata da Dfe no banco de dados
        /// </summary>
        /// <param name="duplicata">Duplicata da Dfe a ser salva</param>
        public void Salvar(DfeCobrancaDuplicata duplicata)
        {

            // The current Id is sent in with the data. The procedure reports the row's key through
            // the output parameter _id.
            using (var comando = _Conexao.GetCommand("sp_dfe_cobranca_duplicata"))
            {
                comando.CommandType = CommandType.StoredProcedure;
                comando.Parameters.AddWithValue("_dfecobrancaduplicata_id", NpgsqlDbType.Bigint, duplicata.Id);
                comando.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, duplicata.Dfe.Id);
                comando.Parameters.AddWithValue("_dfe_numeroduplicata", NpgsqlDbType.Varchar, duplicata.NumeroDuplicata);
                // The parameter type is Date, so the time of day is not stored and Vencimento
                // always reads back at midnight.
                comando.Parameters.AddWithValue("_dfe_vencimento", NpgsqlDbType.Date, duplicata.Vencimento);
                comando.Parameters.AddWithValue("_dfe_valor", NpgsqlDbType.Numeric, duplicata.Valor);
                // The output parameter has to be in the collection before Execute so its value can
                // be read afterwards.
                comando.Parameters.Add("_id", NpgsqlDbType.Bigint);
                comando.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(comando);
                // The text of _id goes through StrToLongDef with the current Id as the second
                // argument. The result overwrites Id, so a new installment carries its database
                // key.
                duplicata.Id = comando.Parameters["_id"].Value.ToString().StrToLongDef(duplicata.Id);
            }
        }

        /// <summary>
        /// Excluí os dados da duplicata da Dfe no banco de dados
        /// </summary>
        /// <param name="id">Id do banco de dados a ser excluído</param>
        public void Excluir(long id)
        {
            // Deletes by installment key only. An unknown id deletes nothing and raises no error.
            using (var comando = _Conexao.GetCommand("delete from dfe_cobranca_duplicata where dfecobrancaduplicata_id = @dfecobrancaduplicata_id"))
            {
                comando.Parameters.AddWithValue("dfecobrancaduplicata_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Carrega os dados da duplicata da Dfe
        /// </summary>
        /// <param name="id">Id da duplicata da Dfe a ser carregada</param>
        /// <returns>Dados da duplicata da Dfe carregada</returns>
        public DfeCobrancaDuplicata Carregar(long id)
        {
            // Returns null when no installment has this key.
            using (var comando = _Conexao.GetCommand("select * from dfe_cobranca_duplicata where dfecobrancaduplicata_id = @dfecobrancaduplicata_id"))
            {
                comando.Parameters.AddWithValue("dfecobrancaduplicata_id", NpgsqlDbType.Bigint, id);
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
        /// Lista de duplicata de Dfe a partir de um Dfe
        /// </summary>
        /// <param name="dfe">Dfe a ser carregada</param>
        /// <returns>Lista de duplicata de Dfe a ser listada</returns>
        public List<DfeCobrancaDuplicata> Listar(DfeCobranca dfe)
        {
            List<DfeCobrancaDuplicata> lista = new List<DfeCobrancaDuplicata>();

            // Lists all installments of the Dfe that the billing object points to, ordered by key.
            // The list is empty, never null, when there are none.
            using (var comando = _Conexao.GetCommand("select * from dfe_cobranca_duplicata where dfe_id = @dfe_id " +
                "order by dfecobrancaduplicata_id"))
            {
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
        /// Cria uma classe de duplicata de Dfe a partir de um DataReader
        /// </summary>
        /// <param name="reader">DataReader a ser utilizado</param>
        /// <returns>Duplicata de Dfe criada</returns>
        private DfeCobrancaDuplicata DataReaderToClass(NpgsqlDataReader reader)
        {
            // The due date is formatted to text and parsed back in the current culture. A NULL
            // date or amount becomes an empty string, and the parse then throws FormatException.
            return new DfeCobrancaDuplicata()
            {
                Id = long.Parse(reader["dfecobrancaduplicata_id"].ToString()),
                Dfe = new Dfe { Id = long.Parse(reader["dfe_id"].ToString()) },
                NumeroDuplicata = reader["dfe_numeroduplicata"].ToString(),
                Vencimento = DateTime.Parse(reader["dfe_vencimento"].ToString()),
                Valor = decimal.Parse(reader["dfe_valor"].ToString())
            };
        }
        #endregion
    }
}
