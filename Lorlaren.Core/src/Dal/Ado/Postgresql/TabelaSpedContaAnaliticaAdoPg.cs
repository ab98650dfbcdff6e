/*
 * Maps rows of tabelasped_contaanalitica to TabelaSpedContaAnalitica objects over the Conexao
 * inherited from ClasseAdoPg. Writes go through the stored procedure sp_tabelasped_contaanalitica.
 * Deletes and reads use parameterised SQL keyed by the account code. Carregar and Listar both pass
 * their rows through DataReaderToClass, so the column-to-property mapping is kept in one place.
 * Each command and reader is disposed by a using block before its method returns.
 */
namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Npgsql;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;

    internal sealed class TabelaSpedContaAnaliticaAdoPg : ClasseAdoPg, ITabelaSpedContaAnaliticaAdo
    {
        public TabelaSpedContaAnaliticaAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// All fields go to the stored procedure in one call, so the database decides whether the
        /// row is inserted or updated. The Natureza and Indicador enums are sent as their integer
        /// values, and Cfops is sent as an integer array.
        /// </summary>
        public void Salvar(TabelaSpedContaAnalitica conta)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("sp_tabelasped_contaanalitica"))
            {
                // The command text is a procedure name rather than SQL, so the command type must
                // be StoredProcedure for Npgsql to call it with these named parameters.
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.AddWithValue("_contaanalitica_codigo", NpgsqlTypes.NpgsqlDbType.Varchar, conta.Codigo);
                command.Parameters.AddWithValue("_contaanalitica_data", NpgsqlTypes.NpgsqlDbType.Date, conta.Data);
                command.Parameters.AddWithValue("_contaanalitica_natureza", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(conta.Natureza));
                command.Parameters.AddWithValue("_contaanalitica_indicador", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(conta.Indicador));
                command.Parameters.AddWithValue("_contaanalitica_nivel", NpgsqlTypes.NpgsqlDbType.Smallint, conta.Nivel);
                command.Parameters.AddWithValue("_contaanalitica_nome", NpgsqlTypes.NpgsqlDbType.Varchar, conta.Nome);
                command.Parameters.AddWithValue("_contaanalitica_cfops", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Integer, conta.Cfops);
                _Conexao.Execute(command);
            }
        }

        public void Excluir(string codigo)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("delete from tabelasped_contaanalitica where contaanalitica_codigo = @contaanalitica_codigo"))
            {
                command.Parameters.AddWithValue("contaanalitica_codigo", NpgsqlTypes.NpgsqlDbType.Varchar, codigo);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Returns the first row with this code, mapped to an object, or null when none exists. The
        /// using blocks close the reader and command on both paths.
        /// </summary>
        public TabelaSpedContaAnalitica Carregar(string codigo)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from tabelasped_contaanalitica where contaanalitica_codigo = @contaanalitica_codigo"))
            {
                command.Parameters.AddWithValue("contaanalitica_codigo", NpgsqlTypes.NpgsqlDbType.Varchar, codigo);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return (DataReaderToClass(reader));
                }
            }

            return (null);
        }

        /// <summary>
        /// Adds a filter only for the arguments that are given. "where 1 = 1" lets every optional
        /// condition begin with "and", whichever ones are present.
        /// </summary>
        public List<TabelaSpedContaAnalitica> Listar(string codigo, string nome)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("select * from tabelasped_contaanalitica");
            builder.AppendLine("where 1 = 1");

            // The match is ilike on f_unaccent of both sides, with no % added here. Wildcards must
            // come in the argument itself, for example "1.01%" to match codes beginning with 1.01.
            if (Funcoes.IsNotNull(codigo))
                builder.AppendLine("and (f_unaccent(contaanalitica_codigo) ilike f_unaccent(@codigo))");

            if (Funcoes.IsNotNull(nome))
                builder.AppendLine("and (f_unaccent(contaanalitica_nome) ilike f_unaccent(@nome))");

            List<TabelaSpedContaAnalitica> list = new List<TabelaSpedContaAnalitica>();
            using (NpgsqlCommand command = _Conexao.GetCommand(builder.ToString()))
            {
                if (!Funcoes.IsNull(codigo))
                    command.Parameters.AddWithValue("codigo", NpgsqlTypes.NpgsqlDbType.Varchar, codigo);

                if (!Funcoes.IsNull(nome))
                    command.Parameters.AddWithValue("nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                        list.Add(DataReaderToClass(reader));
                }
            }

            return (list);
        }

        /// <summary>
        /// Every column is converted by parsing its string form. The date goes through
        /// DateTime.ToString and back through DateTime.Parse under the same current culture. Cfops
        /// is cast directly to int[], so a NULL in that column would throw InvalidCastException.
        /// </summary>
        private TabelaSpedContaAnalitica DataReaderToClass(NpgsqlDataReader reader)
        {
            return
                (new TabelaSpedContaAnalitica
                {
                    Codigo = reader["contaanalitica_codigo"].ToString(),
                    Data = DateTime.Parse(reader["contaanalitica_data"].ToString()),
                    Natureza = (SpedContaAnaliticaNatureza)int.Parse(reader["contaanalitica_natureza"].ToString()),
                    Indicador = (SpedContaAnaliticaIndicador)int.Parse(reader["contaanalitica_indicador"].ToString()),
                    Nivel = short.Parse(reader["contaanalitica_nivel"].ToString()),
                    Nome = reader["contaanalitica_nome"].ToString(),
                    Cfops = ((int[])reader["contaanalitica_cfops"]).ToList()
                });
        }
    }
}
