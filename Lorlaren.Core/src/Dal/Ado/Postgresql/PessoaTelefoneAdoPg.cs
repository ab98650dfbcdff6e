/*
 * Saves, deletes, loads and lists a person's phone numbers. Salvar takes the owner as a separate
 * Pessoa and writes the id returned by the stored procedure back onto the Telefone. Excluir and
 * Carregar work on one phone id. Listar returns all phones of a person, mapped by the same
 * DataReaderToClass.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class PessoaTelefoneAdoPg : ClasseAdoPg, IPessoaTelefoneAdo
    {
        public PessoaTelefoneAdoPg(Conexao conexao) : base(conexao) { }
        /// <summary>
        /// The owner id comes only from the pessoa argument, and fone.Id is both sent in and
        /// overwritten from the _id output after execution.
        /// </summary>
        public void Salvar(Pessoa pessoa, Telefone fone)
        {
            using var cmd = _Conexao.GetCommand("sp_pessoatelefone");
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("_pessoatelefone_id", NpgsqlDbType.Bigint, fone.Id);
            cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, pessoa.Id);
            cmd.Parameters.AddWithValue("_pessoatelefone_nome", NpgsqlDbType.Varchar, fone.Nome);
            cmd.Parameters.AddWithValue("_pessoatelefone_numero", NpgsqlDbType.Varchar, fone.Numero);
            cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
            cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
            _Conexao.Execute(cmd);
            // The output text is converted with StrToLongDef, with the current fone.Id as the
            // second argument.
            fone.Id = cmd.Parameters["_id"].Value.ToString().StrToLongDef(fone.Id);
        }
        public void Excluir(long id)
        {
            using var cmd = _Conexao.GetCommand("delete from pessoatelefone where pessoatelefone_id = @pessoatelefone_id");
            cmd.Parameters.AddWithValue("pessoatelefone_id", NpgsqlDbType.Bigint, id);
            _Conexao.Execute(cmd);
        }
        public Telefone Carregar(long id)
        {
            using var cmd = _Conexao.GetCommand("select * from pessoatelefone where pessoatelefone_id = @pessoatelefone_id");
            cmd.Parameters.AddWithValue("pessoatelefone_id", NpgsqlDbType.Bigint, id);

            using var reader = _Conexao.ExecuteReader(cmd);
            if (reader.Read())
                return DataReaderToClass(reader);
            return null;

        }
        /// <summary>
        /// The query has no order by, so the list order is whatever the database returns; a person
        /// with no phones yields an empty list.
        /// </summary>
        public List<Telefone> Listar(Pessoa pessoa)
        {
            var lista = new List<Telefone>();

            using var cmd = _Conexao.GetCommand("select * from pessoatelefone where pessoa_id = @pessoa_id");
            cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, pessoa.Id);
            using var reader = _Conexao.ExecuteReader(cmd);
            while (reader.Read())
                lista.Add(DataReaderToClass(reader));
            return lista;
        }
        /// <summary>
        /// The owner column is not read, so a loaded Telefone does not say which person it belongs
        /// to.
        /// </summary>
        public Telefone DataReaderToClass(DbDataReader reader)
        {
            return new Telefone
            {
                Id = long.Parse(reader["pessoatelefone_id"].ToString()),
                Nome = reader["pessoatelefone_nome"].ToString(),
                Numero = reader["pessoatelefone_numero"].ToString()
            };
        }
    }
}
