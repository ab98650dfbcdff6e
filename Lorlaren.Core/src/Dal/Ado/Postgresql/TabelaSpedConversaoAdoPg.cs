/*
 * Persists conversion pairs in tabelasped_conversao, keyed by conversion type plus the original
 * value. The nullable integers Original and Resultado are stored as varchar: a value is written as
 * its decimal text, and a missing value as an empty string. DataReaderToClass parses that text
 * back, leaving null wherever Funcoes.IsNotNull rejects it. Salvar goes through the stored
 * procedure sp_tabelasped_conversao, while Excluir and Carregar use the same type-and-original key
 * in plain SQL.
 */
namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    using System;
    using System.Collections.Generic;
    using Npgsql;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;

    internal sealed class TabelaSpedConversaoAdoPg : ClasseAdoPg, ITabelaSpedConversaoAdo
    {
        public TabelaSpedConversaoAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(TabelaSpedConversao conversao)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("sp_tabelasped_conversao"))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                // Tipo is sent as its underlying integer in a smallint parameter. Excluir and
                // Carregar convert it the same way so the keys line up.
                command.Parameters.AddWithValue("_conversao_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(conversao.Tipo));
                // For example, Original = 5102 is sent as "5102" and Original = null is sent as
                // "". Excluir and Carregar encode a null key the same way, so they find that row.
                command.Parameters.AddWithValue("_conversao_original", NpgsqlTypes.NpgsqlDbType.Varchar, conversao.Original.HasValue ? conversao.Original.ToString() : string.Empty);
                command.Parameters.AddWithValue("_conversao_resultado", NpgsqlTypes.NpgsqlDbType.Varchar, conversao.Resultado.HasValue ? conversao.Resultado.ToString() : string.Empty);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// A null original matches the row whose conversao_original is an empty string, which is
        /// how Salvar stores null.
        /// </summary>
        public void Excluir(SpedConversaoTipo tipo, int? original)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("delete from tabelasped_conversao where conversao_tipo = @conversao_tipo and conversao_original = @conversao_original"))
            {
                command.Parameters.AddWithValue("conversao_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo));
                command.Parameters.AddWithValue("conversao_original", NpgsqlTypes.NpgsqlDbType.Varchar, original.HasValue ? original.ToString() : string.Empty);
                _Conexao.Execute(command);
            }
        }

        public TabelaSpedConversao Carregar(SpedConversaoTipo tipo, int? original)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from tabelasped_conversao where conversao_tipo = @conversao_tipo and conversao_original = @conversao_original"))
            {
                command.Parameters.AddWithValue("conversao_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo));
                command.Parameters.AddWithValue("conversao_original", NpgsqlTypes.NpgsqlDbType.Varchar, original.HasValue ? original.ToString() : string.Empty);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return (DataReaderToClass(reader));
                }
            }

            return (null);
        }

        /// <summary>
        /// Returns every row with no filter or order by, so the list comes back in whatever order
        /// the database returns.
        /// </summary>
        public List<TabelaSpedConversao> Listar()
        {
            List<TabelaSpedConversao> lista = new List<TabelaSpedConversao>();
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from tabelasped_conversao"))
            {
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                        lista.Add(DataReaderToClass(reader));
                }
            }

            return (lista);
        }

        /// <summary>
        /// The text of each nullable column is tested with Funcoes.IsNotNull. Only text that passes
        /// is parsed with int.Parse, which throws if it is not an integer; otherwise the property
        /// is null.
        /// </summary>
        private TabelaSpedConversao DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            return (new TabelaSpedConversao()
            {
                Tipo = (SpedConversaoTipo)short.Parse(reader["conversao_tipo"].ToString()),
                Original = Funcoes.IsNotNull(reader["conversao_original"].ToString()) ? int.Parse(reader["conversao_original"].ToString()) : (int?)null,
                Resultado = Funcoes.IsNotNull(reader["conversao_resultado"].ToString()) ? int.Parse(reader["conversao_resultado"].ToString()) : (int?)null
            });
        }
    }
}
