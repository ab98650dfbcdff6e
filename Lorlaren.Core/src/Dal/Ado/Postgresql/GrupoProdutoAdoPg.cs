/*
 * Stores and queries grupoproduto rows, each only an id and a name. Saving calls sp_grupoproduto
 * and writes its _id output back to the object. Deleting and loading work on grupoproduto_id.
 * Listing sorts by name and can filter on it. All row mapping goes through DataReaderToClass,
 * which other classes in the assembly can also call.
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
    internal sealed class GrupoProdutoAdoPg : ClasseAdoPg, IGrupoProdutoAdo
    {
        public GrupoProdutoAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(GrupoProduto grupo)
        {
            using (var command = _Conexao.GetCommand("sp_grupoproduto"))
            {
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("_grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, grupo.Id);
                command.Parameters.AddWithValue("_grupoproduto_nome", NpgsqlTypes.NpgsqlDbType.Varchar, grupo.Nome);
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(command);
                // The output _id replaces grupo.Id through Funcoes.StrToIntDef, with the earlier
                // Id as the second argument, so the caller sees the stored id on the same object.
                grupo.Id = Funcoes.StrToIntDef(command.Parameters["_id"].Value.ToString(), grupo.Id);
            } // using
        }

        public void Excluir(int id)
        {
            var cmdTxt = @"delete from grupoproduto where grupoproduto_id = @grupoproduto_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                _Conexao.Execute(command);
            } // using
        }

        /// <summary>
        /// Returns the first matching row, or null when the id is not found.
        /// </summary>
        public GrupoProduto Carregar(int id)
        {
            var cmdTxt = @"select * from grupoproduto where grupoproduto_id = @grupoproduto_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("grupoproduto_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                using (var reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                } // using
            } // using

            return null;
        }

        public List<GrupoProduto> Listar(string nome)
        {
            var cmdTxt = new StringBuilder();
            cmdTxt.AppendLine("select * from grupoproduto");

            // The lone optional filter opens the where clause itself. Any second filter would need
            // "and" handling. Matching is ILIKE on the f_unaccent forms, so wildcards must come
            // from the caller.
            if (!Funcoes.IsNull(nome))
                cmdTxt.AppendLine("where f_unaccent(grupoproduto_nome) ilike f_unaccent(@grupoproduto_nome)");

            cmdTxt.AppendLine("order by grupoproduto_nome");

            var lista = new List<GrupoProduto>();
            using (var command = _Conexao.GetCommand(cmdTxt.ToString()))
            {
                // Same test as for the SQL text, keeping placeholder and parameter in step.
                if (!Funcoes.IsNull(nome))
                    command.Parameters.AddWithValue("grupoproduto_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                        lista.Add(DataReaderToClass(reader));
                } // using
            } // using

            return lista;
        }

        /// <summary>
        /// Declared internal, so other classes in the assembly can use it with their own readers,
        /// as long as those readers expose grupoproduto_id and grupoproduto_nome. A database null
        /// id reads as empty text and makes int.Parse throw.
        /// </summary>
        internal GrupoProduto DataReaderToClass(DbDataReader reader)
        {
            return new GrupoProduto
            {
                Id = int.Parse(reader["grupoproduto_id"].ToString()),
                Nome = reader["grupoproduto_nome"].ToString()
            };
        }
    }
}
