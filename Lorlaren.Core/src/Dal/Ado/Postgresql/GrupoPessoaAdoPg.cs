/*
 * Stores and queries grupopessoa rows, which hold only an id and a name. Salvar writes through
 * sp_grupopessoa and copies the _id output back onto the object. Excluir and Carregar work on one
 * grupopessoa_id. Listar returns rows sorted by name, filtered by name if one is given. Every read
 * turns rows into objects through DataReaderToClass.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class GrupoPessoaAdoPg : ClasseAdoPg, IGrupoPessoaAdo
    {
        public GrupoPessoaAdoPg(Conexao conexao) : base(conexao)
        {
        }

        public void Salvar(GrupoPessoa grupo)
        {
            using (var command = _Conexao.GetCommand("sp_grupopessoa"))
            {
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("_grupopessoa_id", NpgsqlTypes.NpgsqlDbType.Integer, grupo.Id);
                command.Parameters.AddWithValue("_grupopessoa_nome", NpgsqlTypes.NpgsqlDbType.Varchar, grupo.Nome);
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(command);
                // grupo.Id is replaced by the procedure's _id output through Funcoes.StrToIntDef,
                // which gets the previous Id as its second argument. Callers can read the stored
                // id on the object right after saving.
                grupo.Id = Funcoes.StrToIntDef(command.Parameters["_id"].Value.ToString(), grupo.Id);
            } // using
        }

        public void Excluir(int id)
        {
            var cmdTxt = @"delete from grupopessoa where grupopessoa_id = @grupopessoa_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("grupopessoa_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                _Conexao.Execute(command);
            } // using
        }

        public GrupoPessoa Carregar(int id)
        {
            // Returns null below when no row matches this id.
            var cmdTxt = @"select * from grupopessoa where grupopessoa_id = @grupopessoa_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("grupopessoa_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                using (var reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                } // using
            } // using

            return null;
        }

        public List<GrupoPessoa> Listar(string nome)
        {
            var cmdTxt = new StringBuilder();
            cmdTxt.AppendLine("select * from grupopessoa");

            // With only one optional filter, the clause starts directly with "where". Adding a
            // second filter would need its own "and" handling. The name reaches ILIKE exactly as
            // given, so a partial search needs wildcards from the caller.
            if (!Funcoes.IsNull(nome))
                cmdTxt.AppendLine("where f_unaccent(grupopessoa_nome) ilike f_unaccent(@grupopessoa_nome)");

            cmdTxt.AppendLine("order by grupopessoa_nome");

            var lista = new List<GrupoPessoa>();
            using (var command = _Conexao.GetCommand(cmdTxt.ToString()))
            {
                // This uses the same test as the SQL text, so @grupopessoa_name always has a value
                // whenever it appears.
                if (!Funcoes.IsNull(nome))
                    command.Parameters.AddWithValue("grupopessoa_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                        lista.Add(DataReaderToClass(reader));
                } // using
            } // using

            return lista;
        }

        /// <summary>
        /// int.Parse throws FormatException if grupopessoa_id reads as empty text, as a database
        /// null would.
        /// </summary>
        GrupoPessoa DataReaderToClass(DbDataReader reader)
        {
            return new GrupoPessoa
            {
                Id = int.Parse(reader["grupopessoa_id"].ToString()),
                Nome = reader["grupopessoa_nome"].ToString()
            };
        }
    }
}
