using System.Collections.Generic;
using NpgsqlTypes;
using System.Data;
using Lorlaren.Core.Model;
using Npgsql;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Classe de acesso a dados de fornecimento diário da NFE de cana 
    /// </summary>
    internal sealed class DfeCanaFornecimentoDiarioAdoPg : ClasseAdoPg, IDfeCanaFornecimentoDiarioAdo
    {
        #region Construtor
        /// <summary>
        /// Cria da classe
        /// </summary>
        /// <param name="conexao">Dados de conexão a ser utilizado</param>
        public DfeCanaFornecimentoDiarioAdoPg(Conexao conexao) : base(conexao)
        {

        }
        #endregion

        #region Métodos públicos
        /// <summary>
        /// Salva os dados de fornecimento de cana no banco de dados
        /// </summary>
        /// <param name="fornecimento">Fornecimento de NFE de cana a ser salva</param>
        public void Salvar(DfeCanaFornecimentoDiario fornecimento)
        {

            // Each delivery row is identified by the Dfe Id and the day. The procedure takes no
            // separate key and returns none.
            using (var comando = _Conexao.GetCommand("sp_dfe_cana_fornececimento_diario"))
            {
                comando.CommandType = CommandType.StoredProcedure;
                comando.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, fornecimento.Dfe.Id);
                // Dia is sent as an integer. Together with the Dfe Id it is the same pair that
                // Excluir and Carregar use to find the row.
                comando.Parameters.AddWithValue("_dfecanafornecimentodiario_dia", NpgsqlDbType.Integer, fornecimento.Dia);
                comando.Parameters.AddWithValue("_dfecanafornecimentodiario_quantidade", NpgsqlDbType.Numeric, fornecimento.Quantidade);
                // The month, previous and overall totals are stored exactly as given. Nothing here
                // derives them from Quantidade.
                comando.Parameters.AddWithValue("_dfecanafornecimentodiario_quantidadetotalmes", NpgsqlDbType.Numeric, fornecimento.QuantidadeTotalMes);
                comando.Parameters.AddWithValue("_dfecanafornecimentodiario_quantidadetotalanterior", NpgsqlDbType.Numeric, fornecimento.QuantidadeTotalAnterior);
                comando.Parameters.AddWithValue("_dfecanafornecimentodiario_quantidadetotalgeral", NpgsqlDbType.Numeric, fornecimento.QuantidadeTotalGeral);
                _Conexao.Execute(comando);               
            }
        }

        /// <summary>
        /// Excluí os dados de fornecimento diário da NFE de cana no banco de dados
        /// </summary>
        /// <param name="dfe">Dfe a ter os itens de fornecimento diário de cana excluídos</param>
        public void Excluir(Dfe dfe, int dia)
        {
            // Deletes only the given day. Other days of the same Dfe stay in place.
            using (var comando = _Conexao.GetCommand("delete from dfe_cana_fornecimentodiario where dfe_id = @dfe_id and dfecanafornecimentodiario_dia = @dfecanafornecimentodiario_dia"))
            {
                comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                comando.Parameters.AddWithValue("dfecanafornecimentodiario_dia", NpgsqlDbType.Integer, dia);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Carrega os dados de fornecimento da NFE de cana
        /// </summary>
        /// <param name="dfe">NFE a ser carregado</param>
        /// <returns>Dados de fornecimento da NFE de cana carregado</returns>
        public DfeCanaFornecimentoDiario Carregar(DfeCana dfe, int dia)
        {
            // Unlike Excluir, this takes the harvest object and filters by its Dfe Id. Returns
            // null when that day has no row.
            using (var comando = _Conexao.GetCommand("select * from dfe_cana_fornecimentodiario where dfe_id = @dfe_id and dfecanafornecimentodiario_dia = @dfecanafornecimentodiario_dia"))
            {
                comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Dfe.Id);
                comando.Parameters.AddWithValue("dfecanafornecimentodiario_dia", NpgsqlDbType.Integer, dia);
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
        /// Lista de fornecimentos diários da NFE de cana a partir de um Dfe
        /// </summary>
        /// <param name="dfe">Dfe a ser carregada</param>
        /// <returns>Lista de fornecimentos diários da NFE de cana a ser listada</returns>
        public List<DfeCanaFornecimentoDiario> Listar(DfeCana dfe)
        {
            // When the Dfe has no deliveries the list is empty, never null.
            List<DfeCanaFornecimentoDiario> lista = new List<DfeCanaFornecimentoDiario>();

            // Ordered by day, so day 1 comes before day 2 whatever the order in which the rows
            // were saved.
            using (var comando = _Conexao.GetCommand("select * from dfe_cana_fornecimentodiario where dfe_id = @dfe_id " +
                "order by dfecanafornecimentodiario_dia"))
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
        /// Cria uma classe de fornecimento diário da NFE de cana a partir de um DataReader
        /// </summary>
        /// <param name="reader">DataReader a ser utilizado</param>
        /// <returns>Fornecimento diário da NFE de cana criado</returns>
        private DfeCanaFornecimentoDiario DataReaderToClass(NpgsqlDataReader reader)
        {
            // A NULL quantity becomes an empty string, and decimal.Parse then throws
            // FormatException. Dia is parsed the same way with int.Parse.
            return new DfeCanaFornecimentoDiario()
            {
                Dfe = new Dfe { Id = long.Parse(reader["dfe_id"].ToString()) },
                Dia = int.Parse(reader["dfecanafornecimentodiario_dia"].ToString()),
                Quantidade = decimal.Parse(reader["dfecanafornecimentodiario_quantidade"].ToString()),
                QuantidadeTotalMes = decimal.Parse(reader["dfecanafornecimentodiario_quantidadetotalmes"].ToString()),
                QuantidadeTotalAnterior = decimal.Parse(reader["dfecanafornecimentodiario_quantidadetotalanterior"].ToString()),
                QuantidadeTotalGeral = decimal.Parse(reader["dfecanafornecimentodiario_quantidadetotalgeral"].ToString())
            };
        }
        #endregion
    }
}
