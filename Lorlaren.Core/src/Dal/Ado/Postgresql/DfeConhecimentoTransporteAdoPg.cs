using System.Collections.Generic;
using System.Text;
using NpgsqlTypes;
using System.Data;
using Lorlaren.Core.Model;
using Npgsql;
using Lorlaren.Tools;
using System.Data.Common;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Classe para acesso a dados do conhecimento de transporte da Dfe
    /// </summary>
    internal sealed class DfeConhecimentoTransporteAdoPg : ClasseAdoPg, IDfeConhecimentoTransporteAdo
    {
        #region Construtor
        /// <summary>
        /// Cria da classe
        /// </summary>
        /// <param name="conexao">Dados de conexão a ser utilizado</param>
        public DfeConhecimentoTransporteAdoPg(Conexao conexao) : base(conexao)
        {

        }
        #endregion

        #region Métodos públicos
        /// <summary>
        /// Salva os dados do conhecimento de transporte da Dfe no banco de dados
        /// </summary>
        /// <param name="dfeconhecimento">Conhecimento de transporte da Dfe a ser salvo</param>
        public void Salvar(DfeConhecimentoTransporte dfeconhecimento)
        {

            // Stores the link between a Dfe and a transport document. Both Dfe and Conhecimento
            // must be set, because their Ids are read without checks.
            using (var comando = _Conexao.GetCommand("sp_dfe_conhecimento_transporte"))
            {
                comando.CommandType = CommandType.StoredProcedure;
                comando.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, dfeconhecimento.Dfe.Id);
                comando.Parameters.AddWithValue("_conhecimento_id", NpgsqlDbType.Bigint, dfeconhecimento.Conhecimento.Id);
                comando.Parameters.AddWithValue("_dfeconhecimento_valor", NpgsqlDbType.Numeric, dfeconhecimento.Valor);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Excluí os dados do conhecimento de transporte da Dfe no banco de dados
        /// </summary>
        /// <param name="dfe">Dfe a ter os conhecimempentos de transporte excluídos</param>
        public void Excluir(Dfe dfe, ConhecimentoTransporte conhecimento)
        {
            // Deletes only the link for this pair of Ids. The ConhecimentoTransporte record itself
            // is not removed here.
            using (var comando = _Conexao.GetCommand("delete from dfe_conhecimento_transporte where dfe_id = @dfe_id and conhecimento_id = @conhecimento_id"))
            {
                comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                comando.Parameters.AddWithValue("conhecimento_id", NpgsqlDbType.Bigint, conhecimento.Id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Carrega o conhecimento de transporte da Dfe
        /// </summary>
        /// <param name="dfe">Dfe a ser carregada</param>
        /// <returns>Dados do conhecimento de transporte da Dfe carregado</returns>
        public DfeConhecimentoTransporte Carregar(Dfe dfe, ConhecimentoTransporte conhecimento)
        {
            // Only the first row for the pair is returned. Null means the two are not linked.
            using (var comando = _Conexao.GetCommand("select * from dfe_conhecimento_transporte where dfe_id = @dfe_id and conhecimento_id = @conhecimento_id"))
            {
                comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                comando.Parameters.AddWithValue("conhecimento_id", NpgsqlDbType.Bigint, conhecimento.Id);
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
        /// Liste os conhecimentos de transpote conforme os filtros informados
        /// </summary>
        /// <param name="dfe">Dfe a ser utilizado no filtro</param>
        /// <param name="conhecimento">Conhecimento a ser utilizado no filtro</param>
        /// <returns>Lista de conhecimentos de transporte da Dfe carregado</returns>
        public List<DfeConhecimentoTransporte> Listar(Dfe dfe, ConhecimentoTransporte conhecimento)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select * from dfe_conhecimento_transporte");
            // "where 1 = 1" lets every optional filter start with "and" whether or not another
            // filter came before it. For example, with Dfe Id 10 and no transport document the
            // text becomes "where 1 = 1 and dfe_id = @dfe_id".
            sb.AppendLine("where 1 = 1");
            // A null object, a null Id or an Id of zero or less leaves that filter out. When both
            // filters are left out, every link row in the table is listed.
            if ((dfe?.Id).GetValueOrDefault() > 0)
            {
                sb.AppendLine("and dfe_id = @dfe_id");
            }
            if ((conhecimento?.Id).GetValueOrDefault() > 0)
            {
                sb.AppendLine("and conhecimento_id = @conhecimento_id");
            }

            List<DfeConhecimentoTransporte> lista = new List<DfeConhecimentoTransporte>();
            using (var comando = _Conexao.GetCommand(sb.ToString()))
            {
                // These tests must match the ones that built the text. A placeholder without its
                // parameter makes the command fail when it runs.
                if ((dfe?.Id).GetValueOrDefault() > 0)
                {
                    comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                }
                if ((conhecimento?.Id).GetValueOrDefault() > 0)
                {
                    comando.Parameters.AddWithValue("conhecimento_id", NpgsqlDbType.Bigint, conhecimento.Id);
                }

                // The query has no order by, so rows come back in whatever order the database
                // returns them.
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
        /// Cria uma classe de conhecimento de transporte de Dfe a partir de um DataReader
        /// </summary>
        /// <param name="reader">DataReader a ser utilizado</param>
        /// <returns>Conhecimento de transporte de Dfe criada</returns>
        private DfeConhecimentoTransporte DataReaderToClass(DbDataReader reader)
        {
            // Each row yields an object whose Dfe and Conhecimento hold only their Ids. The amount
            // goes through decimal.Parse, which throws FormatException when the column is NULL.
            return new DfeConhecimentoTransporte
            {
                Dfe = new Dfe { Id = long.Parse(reader["dfe_id"].ToString()) },
                Conhecimento = new ConhecimentoTransporte { Id = long.Parse(reader["conhecimento_id"].ToString()) },
                Valor = decimal.Parse(reader["dfeconhecimento_valor"].ToString())
            };
        }
        #endregion
    }
}
