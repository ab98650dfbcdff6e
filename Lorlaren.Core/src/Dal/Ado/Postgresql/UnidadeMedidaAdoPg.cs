/*
 * Reads and writes units of measure in table unidademedida, identified by an integer id and also
 * findable by abbreviation. Salvar calls the stored procedure sp_unidademedida, then copies the id
 * from the procedure's output parameter back into the object. Lookups by id or abbreviation, and a
 * list filtered by name and ordered by name, all map rows through DataReaderToClass. That method
 * is internal, so it is reachable from elsewhere in the assembly.
 */
namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    using System.Collections.Generic;
    using System.Text;
    using Npgsql;
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;

    internal sealed class UnidadeMedidaAdoPg : ClasseAdoPg, IUnidadeMedidaAdo
    {
        public UnidadeMedidaAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(UnidadeMedida unidade)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("sp_unidademedida"))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.AddWithValue("_unidademedida_id", NpgsqlTypes.NpgsqlDbType.Integer, unidade.Id);
                command.Parameters.AddWithValue("_unidademedida_sigla", NpgsqlTypes.NpgsqlDbType.Varchar, unidade.Sigla);
                command.Parameters.AddWithValue("_unidademedida_nome", NpgsqlTypes.NpgsqlDbType.Varchar, unidade.Nome);
                // _id is an output-only parameter. It must be registered before Execute so that
                // its Value is filled from the procedure's result.
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                command.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(command);
                // The output value is read only after Execute has run. Its text is converted by
                // Funcoes.StrToIntDef, with the current Id passed as the second argument.
                unidade.Id = Funcoes.StrToIntDef(command.Parameters["_id"].Value.ToString(), unidade.Id);
            }
        }

        public void Excluir(int id)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("delete from unidademedida where unidademedida_id = @unidademedida_id"))
            {
                command.Parameters.AddWithValue("unidademedida_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                _Conexao.Execute(command);
            }
        }

        public UnidadeMedida Carregar(int id)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from unidademedida where unidademedida_id = @unidademedida_id"))
            {
                command.Parameters.AddWithValue("unidademedida_id", NpgsqlTypes.NpgsqlDbType.Integer, id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return (DataReaderToClass(reader));
                }
            }

            return (null);
        }

        /// <summary>
        /// Returns only the first matching row. The query has no order by, so if several units
        /// share an abbreviation, the database decides which one comes back.
        /// </summary>
        public UnidadeMedida Carregar(string sigla)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from unidademedida where unidademedida_sigla = @unidademedida_sigla"))
            {
                command.Parameters.AddWithValue("unidademedida_sigla", NpgsqlTypes.NpgsqlDbType.Varchar, sigla);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return (DataReaderToClass(reader));
                }
            }

            return (null);
        }


        /// <summary>
        /// When Funcoes.IsNull accepts nome, no where clause is added and every unit is listed.
        /// Otherwise the ilike match uses the text exactly as given, so any wildcards must come
        /// from the caller.
        /// </summary>
        public List<UnidadeMedida> Listar(string nome)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("select * from unidademedida");

            // The same IsNull test guards both the SQL clause and the parameter, so the parameter
            // exists exactly when the query references it.
            if (!Funcoes.IsNull(nome))
                builder.AppendLine("where f_unaccent(unidademedida_nome) ilike f_unaccent(@unidademedida_nome)");
            builder.AppendLine("order by unidademedida_nome");

            List<UnidadeMedida> list = new List<UnidadeMedida>();
            using (NpgsqlCommand command = _Conexao.GetCommand(builder.ToString()))
            {
                if (!Funcoes.IsNull(nome))
                    command.Parameters.AddWithValue("unidademedida_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                        list.Add(DataReaderToClass(reader));
                }
            }

            return (list);
        }

        internal UnidadeMedida DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            return (new UnidadeMedida()
            {
                Id = int.Parse(reader["unidademedida_id"].ToString()),
                Sigla = reader["unidademedida_sigla"].ToString(),
                Nome = reader["unidademedida_nome"].ToString()
            });
        }
    }
}
