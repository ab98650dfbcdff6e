/*
 * Stores and reads the authorized persons linked to a Pessoa in the pessoaautorizado table,
 * through the _Conexao inherited from ClasseAdoPg. Salvar goes through the sp_pessoaautorizado
 * stored procedure and writes the returned id back to the object, while Excluir, Carregar and
 * Listar run parameterized SQL. Every read maps rows with DataReaderToClass, which is internal and
 * so reachable from the rest of the assembly.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class PessoaAutorizadoAdoPg : ClasseAdoPg, IPessoaAutorizadoAdo
    {
        public PessoaAutorizadoAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// pessoaAutorizado.Pessoa must be set, because its Id is read without a null check. The
        /// procedure's result comes back through the _id output parameter, and the current Id is
        /// passed to StrToLongDef as the fallback.
        /// </summary>
        public void Salvar(PessoaAutorizado pessoaAutorizado)
        {
            using (var cmd = _Conexao.GetCommand("sp_pessoaautorizado"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_pessoaautorizado_id", NpgsqlDbType.Bigint, pessoaAutorizado.Id);
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, pessoaAutorizado.Pessoa.Id);
                cmd.Parameters.AddWithValue("_pessoaautorizado_nome", NpgsqlDbType.Varchar, pessoaAutorizado.Nome);
                cmd.Parameters.AddWithValue("_pessoaautorizado_cpf", NpgsqlDbType.Varchar, pessoaAutorizado.Cpf);
                cmd.Parameters.AddWithValue("_pessoaautorizado_inicio", NpgsqlDbType.Date, pessoaAutorizado.Inicio);
                cmd.Parameters.AddWithValue("_pessoaautorizado_fim", NpgsqlDbType.Date, pessoaAutorizado.Fim);
                cmd.Parameters.AddWithValue("_pessoaautorizado_telefone", NpgsqlDbType.Varchar, pessoaAutorizado.Telefone);
                cmd.Parameters.AddWithValue("_pessoaautorizado_observacao", NpgsqlDbType.Varchar, pessoaAutorizado.Observacao);
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;
                _Conexao.Execute(cmd);
                pessoaAutorizado.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), pessoaAutorizado.Id);
            }
        }

        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from pessoaautorizado where pessoaautorizado_id = @pessoaautorizado_id"))
            {
                cmd.Parameters.AddWithValue("pessoaautorizado_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the mapped row, or null when the id is not found.
        /// </summary>
        public PessoaAutorizado Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from pessoaautorizado where pessoaautorizado_id = @pessoaautorizado_id"))
            {
                cmd.Parameters.AddWithValue("pessoaautorizado_id", NpgsqlDbType.Bigint, id);
                using (var read = _Conexao.ExecuteReader(cmd))
                {
                    if (read.Read())
                        return DataReaderToClass(read);
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the authorized persons of one Pessoa, which must not be null. The optional name
        /// filter uses ilike with f_unaccent on both sides and adds no wildcards, so the caller's
        /// text is the pattern. The query has no order by, so rows come in whatever order the
        /// database returns.
        /// </summary>
        public List<PessoaAutorizado> Listar(Pessoa pessoa, string nome)
        {
            var sb = new StringBuilder();
            sb.AppendLine("select * from pessoaautorizado");
            sb.AppendLine("where pessoa_id = @pessoa_id");

            if (!Funcoes.IsNull(nome))
                sb.AppendLine("and f_unaccent(pessoaautorizado_nome) ilike f_unaccent(@pessoaautorizado_nome)");

            var lista = new List<PessoaAutorizado>();
            using (var cmd = _Conexao.GetCommand(sb.ToString()))
            {
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, pessoa.Id);
                if (!Funcoes.IsNull(nome))
                    cmd.Parameters.AddWithValue("pessoaautorizado_nome", NpgsqlDbType.Varchar, nome);

                using (var read = _Conexao.ExecuteReader(cmd))
                {
                    while (read.Read())
                        lista.Add(DataReaderToClass(read));
                }
            }
            return lista;
        }
        /// <summary>
        /// Ids fall back to 0 through StrToLongDef, and the linked Pessoa is a stub that holds only
        /// its Id. Inicio and Fim are parsed from their string form with DateTime.Parse.
        /// </summary>
        internal PessoaAutorizado DataReaderToClass(DbDataReader reader)
        {
            return new PessoaAutorizado
            {
                Id = Funcoes.StrToLongDef(reader["pessoaautorizado_id"].ToString(), 0),
                Pessoa = new Pessoa { Id = Funcoes.StrToLongDef(reader["pessoa_id"].ToString(), 0) },
                Nome = reader["pessoaautorizado_nome"].ToString(),
                Cpf = reader["pessoaautorizado_cpf"].ToString(),
                Inicio = DateTime.Parse(reader["pessoaautorizado_inicio"].ToString()),
                Fim = DateTime.Parse(reader["pessoaautorizado_fim"].ToString()),
                Telefone = reader["pessoaautorizado_telefone"].ToString(),
                Observacao = reader["pessoaautorizado_observacao"].ToString(),
            };
        }
    }
}
