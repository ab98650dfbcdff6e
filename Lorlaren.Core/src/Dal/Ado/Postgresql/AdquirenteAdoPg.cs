/*
 * Stores, deletes, loads and searches acquirer records in PostgreSQL through the shared _Conexao.
 * Salvar calls the sp_adquirente procedure and takes the id from its output parameter. Excluir and
 * Carregar each work on one row by id, and Listar builds a SELECT whose filters depend on which
 * arguments were given. Carregar and Listar both turn rows into objects with DataReaderToClass, so
 * the column names used there must match the table.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class AdquirenteAdoPg : ClasseAdoPg, IAdquirenteAdo
    {
        public AdquirenteAdoPg(Conexao conexao) : base(conexao)
        {

        }

        public void Salvar(Adquirente adquirente)
        {
            using (var cmd = _Conexao.GetCommand("sp_adquirente"))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_adquirente_id", NpgsqlDbType.Integer, adquirente.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, adquirente.IdEmpresa);
                cmd.Parameters.AddWithValue("_adquirente_nome", NpgsqlDbType.Varchar, adquirente.Nome);
                cmd.Parameters.AddWithValue("_adquirente_estabelecimento", NpgsqlDbType.Varchar, adquirente.Estabelecimento);
                cmd.Parameters.AddWithValue("_adquirente_numeromaquina", NpgsqlDbType.Varchar, adquirente.NumeroMaquina);
                cmd.Parameters.AddWithValue("_adquirente_layoutlinhainicial", NpgsqlDbType.Integer, adquirente.LayoutLinhaInicial);
                cmd.Parameters.AddWithValue("_adquirente_layoutestabelecimento", NpgsqlDbType.Integer, adquirente.LayoutEstabelecimento);
                cmd.Parameters.AddWithValue("_adquirente_layoutnumeromaquina", NpgsqlDbType.Integer, adquirente.LayoutNumeroMaquina);
                cmd.Parameters.AddWithValue("_adquirente_layoutensu", NpgsqlDbType.Integer, adquirente.LayoutNsu);
                cmd.Parameters.AddWithValue("_adquirente_layouteparcela", NpgsqlDbType.Integer, adquirente.LayoutParcela);
                // Pessoa?.Id > 0 is false both when Pessoa is null and when its Id is zero or
                // negative, and in either case the column receives DBNull instead of an id. The
                // cast to object lets both branches of the conditional share one type.
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Integer, adquirente.Pessoa?.Id > 0 ? (object)adquirente.Pessoa.Id : DBNull.Value);

                cmd.Parameters.Add("_id", NpgsqlDbType.Integer);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(cmd);

                // The procedure's _id output is passed to Funcoes.StrToIntDef with the current Id
                // as the second argument, and the result replaces adquirente.Id.
                adquirente.Id = Funcoes.StrToIntDef(cmd.Parameters["_id"].Value.ToString(), adquirente.Id);
            }
        }

        public void Excluir(int id)
        {
            var cmd = @"delete from adquirente where adquirente_id = @adquirente_id";

            using (var command = _Conexao.GetCommand(cmd))
            {
                command.Parameters.AddWithValue("adquirente_id", NpgsqlDbType.Integer, id);
                _Conexao.Execute(command);
            }
        }

        public Adquirente Carregar(int id)
        {
            var cmd = @"select * from adquirente where adquirente_id = @adquirente_id";

            using (var command = _Conexao.GetCommand(cmd))
            {
                command.Parameters.AddWithValue("adquirente_id", NpgsqlDbType.Integer, id);
                using (var reader = _Conexao.ExecuteReader(command))
                {
                    // Only the first row read is mapped. When no row has that id, the method
                    // returns null.
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        public List<Adquirente> Listar(Empresa empresa, string nome)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from adquirente");
            // The always-true condition lets each optional filter below be appended as an "and"
            // line without tracking whether it is the first one.
            sql.AppendLine("where 1 = 1");

            if (!Funcoes.IsNull(nome))
            {
                // Both the column and the argument go through f_unaccent before the
                // case-insensitive ilike. No % is added here, so any partial matching depends on
                // wildcards already present in nome.
                sql.AppendLine("and f_unaccent(adquirente_nome) ilike f_unaccent(@adquirente_nome)");
            }

            if (empresa != null)
            {
                sql.AppendLine("and empresa_id = @empresa_id");
            }

            sql.AppendLine("order by adquirente_nome");

            var list = new List<Adquirente>();

            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                // Parameters are added under exactly the same conditions as their SQL clauses
                // above. Changing one set of conditions without the other leaves a placeholder
                // without a value, or a value without a placeholder.
                if (!Funcoes.IsNull(nome))
                {
                    command.Parameters.AddWithValue("adquirente_nome", NpgsqlDbType.Varchar, nome);
                }

                if (empresa != null)
                {
                    command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                }

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    // Each row is mapped in the order set by adquirente_nome. When nothing
                    // matches, the empty list is returned.
                    while (reader.Read())
                    {
                        list.Add(DataReaderToClass(reader));
                    }
                }
            }
            return list;
        }

        private Adquirente DataReaderToClass(NpgsqlDataReader reader)
        {
            // pessoa_id is turned into text first, so a database null becomes an empty string.
            // Pessoa is then null whenever Funcoes.IsNull judges that text null; otherwise a
            // Pessoa holding only the parsed Id is created.
            return new Adquirente
            {
                Id = int.Parse(reader["adquirente_id"].ToString()),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Nome = reader["adquirente_nome"].ToString(),
                Estabelecimento = reader["adquirente_estabelecimento"].ToString(),
                NumeroMaquina = reader["adquirente_numeromaquina"].ToString(),
                LayoutLinhaInicial = int.Parse(reader["adquirente_layoutlinhainicial"].ToString()),
                LayoutEstabelecimento = int.Parse(reader["adquirente_layoutestabelecimento"].ToString()),
                LayoutNumeroMaquina = int.Parse(reader["adquirente_layoutnumeromaquina"].ToString()),
                LayoutNsu = int.Parse(reader["adquirente_layoutensu"].ToString()),
                LayoutParcela = int.Parse(reader["adquirente_layouteparcela"].ToString()),
                Pessoa = !Funcoes.IsNull(reader["pessoa_id"].ToString()) ? new Pessoa() { Id = long.Parse(reader["pessoa_id"].ToString()) } : null,
            };
        }
    }
}
