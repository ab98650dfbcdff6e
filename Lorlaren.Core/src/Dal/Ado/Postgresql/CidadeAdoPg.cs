/*
 * Maps cidade rows to Cidade objects over the PostgreSQL connection wrapper inherited from
 * ClasseAdoPg. Writes go through the sp_cidade stored procedure, which hands back the row key.
 * Deletes and lookups use parameterized SQL on cidade_id, cidade_ibge or the uf and nome pair.
 * Every read goes through DataReaderToClass, so each query's column set must match what that
 * method parses.
 */
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class CidadeAdoPg : ClasseAdoPg, ICidadeAdo
    {
        public CidadeAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Sends every field, including the current Id, to sp_cidade; Uf is sent as its enum name
        /// so that DataReaderToClass can parse it back with Enum.Parse.
        /// </summary>
        public void Salvar(Cidade cidade)
        {
            using (var cmd = _Conexao.GetCommand("sp_cidade"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_cidade_id", NpgsqlDbType.Integer, cidade.Id);
                cmd.Parameters.AddWithValue("_cidade_nome", NpgsqlDbType.Varchar, cidade.Nome);
                cmd.Parameters.AddWithValue("_cidade_uf", NpgsqlDbType.Varchar, cidade.Uf.ToString());
                cmd.Parameters.AddWithValue("_cidade_ibge", NpgsqlDbType.Bigint, cidade.Ibge);
                cmd.Parameters.Add("_id", NpgsqlDbType.Integer);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;
                
                _Conexao.Execute(cmd);
                // The _id output is read as text and converted by Funcoes.StrToIntDef, which gets
                // the current Id as its second argument; the result becomes cidade.Id, so the
                // caller sees the key the procedure reported.
                cidade.Id = Funcoes.StrToIntDef(cmd.Parameters["_id"].Value.ToString(), cidade.Id);
            }
        }

        public void Excluir(int id)
        {
            // Nothing here checks the affected row count, so an id that matches no row is not
            // reported back to the caller.
            using (var cmd = _Conexao.GetCommand("delete from cidade where cidade_id = @cidade_id"))
            {
                cmd.Parameters.AddWithValue("cidade_id", NpgsqlDbType.Integer, id);
                _Conexao.Execute(cmd);
            }
        }

        public Cidade Carregar(int id)
        {
            using (var cmd = _Conexao.GetCommand("select * from cidade where cidade_id = @cidade_id"))
            {
                cmd.Parameters.AddWithValue("cidade_id", NpgsqlDbType.Integer, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    // Only the first row read is mapped; when the query returns no row, the using
                    // blocks close and null is returned.
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        public Cidade CarregarIbge(long ibge)
        {
            using (var cmd = _Conexao.GetCommand("select * from cidade where cidade_ibge = @cidade_ibge"))
            {
                cmd.Parameters.AddWithValue("cidade_ibge", NpgsqlDbType.Bigint, ibge);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        public Cidade Carregar(string uf, string nome)
        {
            // Both sides pass through f_unaccent and lower, so case differences between the stored
            // text and the arguments do not prevent a match.
            using (var cmd = _Conexao.GetCommand("select * from cidade where lower(f_unaccent(cidade_uf)) = lower(f_unaccent(@cidade_uf)) and lower(f_unaccent(cidade_nome)) = lower(f_unaccent(@cidade_nome))"))
            {
                cmd.Parameters.AddWithValue("cidade_uf", NpgsqlDbType.Varchar, uf);
                cmd.Parameters.AddWithValue("cidade_nome", NpgsqlDbType.Varchar, nome);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        public List<Cidade> Listar(string nome)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from cidade");
            // The where clause here and the parameter below sit behind the same Funcoes.IsNull
            // check, which keeps the SQL text and its parameter list in step.
            if (!Funcoes.IsNull(nome))
            {
                // ilike takes nome as a pattern exactly as given: a caller wanting a partial match
                // must supply % wildcards, otherwise it acts as a case-insensitive equality.
                sql.AppendLine("where f_unaccent(cidade_nome) ilike f_unaccent(@cidade_nome)");
            }
            sql.AppendLine("order by f_unaccent(cidade_nome)");

            var lista = new List<Cidade>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                if (!Funcoes.IsNull(nome))
                {
                    cmd.Parameters.AddWithValue("cidade_nome", NpgsqlDbType.Varchar, nome);
                }

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        lista.Add(DataReaderToClass(reader));
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Each value is read as text and parsed; cidade_uf must hold a UnidadeFederativa member
        /// name, which is what Salvar writes.
        /// </summary>
        internal Cidade DataReaderToClass(DbDataReader reader)
        {
            return new Cidade()
            {
                Id = int.Parse(reader["cidade_id"].ToString()),
                Nome = reader["cidade_nome"].ToString(),
                Uf = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), reader["cidade_uf"].ToString()),
                Ibge = int.Parse(reader["cidade_ibge"].ToString())
            };
        }
    }
}
