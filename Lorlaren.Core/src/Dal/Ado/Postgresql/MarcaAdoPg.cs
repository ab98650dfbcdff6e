/*
 * Reads and writes brand rows in PostgreSQL. Saving goes through the sp_marca stored procedure,
 * deleting and loading go by marca_id, and listing can filter by name. Each method runs its
 * command on the connection held by the base class, and each row is mapped to a Marca by
 * DataReaderToClass.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class MarcaAdoPg : ClasseAdoPg, IMarcaAdo
    {
        public MarcaAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(Model.Marca marca)
        {
            using var comando = _Conexao.GetCommand("sp_marca");
            comando.CommandType = System.Data.CommandType.StoredProcedure;
            comando.Parameters.AddWithValue("_marca_id", NpgsqlTypes.NpgsqlDbType.Integer, marca.Id);
            comando.Parameters.AddWithValue("_marca_nome", NpgsqlTypes.NpgsqlDbType.Varchar, marca.Nome);
            // The procedure reports the row's id through the _id output parameter, which is read
            // back after the command runs.
            comando.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
            comando.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
            _Conexao.Execute(comando);
            // The id from _id is written back into marca, with the current Id passed to
            // StrToIntDef as its fallback, so the caller's object carries the stored id.
            marca.Id = Tools.Funcoes.StrToIntDef(comando.Parameters["_id"].Value.ToString(), marca.Id);
        }

        public void Excluir(int id)
        {
            using var comando = _Conexao.GetCommand("delete from marca where marca_id = @marca_id");
            comando.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
            _Conexao.Execute(comando);
        }

        public Model.Marca? Carregar(int id)
        {

            using (var comando = _Conexao.GetCommand("select * from marca where marca_id = @marca_id"))
            {
                comando.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                using var reader = _Conexao.ExecuteReader(comando);
                if (reader.Read())
                {
                    return DataReaderToClass(reader);
                }
            }

            // When no row matches, the method returns null rather than throwing.
            return null;
        }

        public List<Model.Marca> Listar(string? nome)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("select * from marca");
            if (!Tools.Funcoes.IsNull(nome))
            {
                // ilike matches without regard to case, and both sides pass through f_unaccent.
                // The name is used as given, so any wildcards come from the caller.
                sb.AppendLine("where f_unaccent(marca_nome) ilike f_unaccent(@marca_nome)");
            }

            sb.AppendLine("order by marca_nome");

            var lista = new List<Model.Marca>();
            using (var comando = _Conexao.GetCommand(sb.ToString()))
            {
                if (!Tools.Funcoes.IsNull(nome))
                {
                    comando.Parameters.AddWithValue("marca_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);
                }

                using var reader = _Conexao.ExecuteReader(comando);
                while (reader.Read())
                {
                    lista.Add(DataReaderToClass(reader));
                }
            }

            return lista;
        }

        internal Model.Marca DataReaderToClass(System.Data.Common.DbDataReader reader) => new()
        {
            Id = int.Parse(reader["marca_id"].ToString()!),
            Nome = reader["marca_nome"].ToString()!,
        };

    }
}
