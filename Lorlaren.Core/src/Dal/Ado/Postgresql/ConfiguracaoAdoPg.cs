/*
 * Stores and reads application settings as key/value pairs in the configuracao table through the
 * Conexao command helpers. Salvar calls the sp_configuracao procedure once per pair, and Listar
 * returns every row with both fields as strings.
 */
using System.Collections.Generic;
using System.Transactions;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ConfiguracaoAdoPg : ClasseAdoPg, IConfiguracaoAdo
    {
        public ConfiguracaoAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Each pair is a separate procedure call on the same connection and transaction. If one
        /// pair fails, Execute rolls back and rethrows, so later pairs are never sent. An empty
        /// list sends nothing.
        /// </summary>
        public void Salvar(List<ConfiguracaoChaveValor> valores)
        {
            foreach (ConfiguracaoChaveValor valor in valores)
            {
                using (NpgsqlCommand cmd = _Conexao.GetCommand("sp_configuracao"))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("_configuracao_chave", NpgsqlDbType.Varchar, valor.Chave);
                    cmd.Parameters.AddWithValue("_configuracao_valor", NpgsqlDbType.Varchar, valor.Valor);

                    _Conexao.Execute(cmd);
                }
            }
        }

        public List<ConfiguracaoChaveValor> Listar()
        {
            List<ConfiguracaoChaveValor> lista = new List<ConfiguracaoChaveValor>();

            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from configuracao"))
            using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
            {
                // Both columns are read through ToString, so a database NULL becomes an empty
                // string.
                while (reader.Read())
                {
                    ConfiguracaoChaveValor config = new ConfiguracaoChaveValor
                    {
                        Chave = reader["configuracao_chave"].ToString(),
                        Valor = reader["configuracao_valor"].ToString()
                    };

                    lista.Add(config);
                }
            }

            return lista;
        }
    }
}
