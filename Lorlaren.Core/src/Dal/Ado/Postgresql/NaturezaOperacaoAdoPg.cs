/*
 * Stores and queries operation natures in PostgreSQL. Salvar writes through the
 * sp_naturezaoperacao procedure and takes back the generated id, Excluir and Carregar work on one
 * naturezaoperacao_id, and Listar builds its SQL from whichever filters are given. Enum and flag
 * fields are stored as small integers and converted back in DataReaderToClass, so the numbers
 * written in Salvar must match what that mapper reads.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class NaturezaOperacaoAdoPg : ClasseAdoPg, INaturezaOperacaoAdo
    {
        public NaturezaOperacaoAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(Model.NaturezaOperacao natureza)
        {
            using var comando = _Conexao.GetCommand("sp_naturezaoperacao");
            comando.CommandType = System.Data.CommandType.StoredProcedure;
            comando.Parameters.AddWithValue("_naturezaoperacao_id", NpgsqlTypes.NpgsqlDbType.Integer, natureza.Id);
            // EntradaSaida goes in as its underlying enum number, which DataReaderToClass casts
            // back to the enum.
            comando.Parameters.AddWithValue("_naturezaoperacao_entradasaida", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(natureza.EntradaSaida));
            comando.Parameters.AddWithValue("_naturezaoperacao_nome", NpgsqlTypes.NpgsqlDbType.Varchar, natureza.Nome);
            // Only false stores 0, and any other value stores 1. The mapper below reads back true
            // only for 1.
            comando.Parameters.AddWithValue("_naturezaoperacao_ignorarentradaestoque", NpgsqlTypes.NpgsqlDbType.Smallint, natureza.IgnorarEntradaEstoque != false ? 1 : 0);
            comando.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
            comando.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
            _Conexao.Execute(comando);
            natureza.Id = Tools.Funcoes.StrToIntDef(comando.Parameters["_id"].Value.ToString(), natureza.Id);
        }

        public void Excluir(int id)
        {
            using var comando = _Conexao.GetCommand("delete from naturezaoperacao where naturezaoperacao_id = @naturezaoperacao_id");
            comando.Parameters.AddWithValue("naturezaoperacao_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
            _Conexao.Execute(comando);
        }

        public Model.NaturezaOperacao? Carregar(int id)
        {

            using (var comando = _Conexao.GetCommand("select * from naturezaoperacao where naturezaoperacao_id = @naturezaoperacao_id"))
            {
                comando.Parameters.AddWithValue("naturezaoperacao_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                using var reader = _Conexao.ExecuteReader(comando);
                if (reader.Read())
                {
                    return DataReaderToClass(reader);
                }
            }

            return null;
        }

        public List<Model.NaturezaOperacao> Listar(Model.EntradaSaida? operacao, string? nome)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("select * from naturezaoperacao");
            // The always-true condition lets each optional filter be appended with a leading and,
            // whether or not another filter came before it.
            sb.AppendLine("where 1 = 1");
            if (operacao != null)
            {
                sb.AppendLine("and naturezaoperacao_entradasaida = @naturezaoperacao_entradasaida");
            }

            if (!Tools.Funcoes.IsNull(nome))
            {
                sb.AppendLine("and f_unaccent(naturezaoperacao_nome) ilike f_unaccent(@naturezaoperacao_nome)");
            }

            sb.AppendLine("order by naturezaoperacao_nome");

            var lista = new List<Model.NaturezaOperacao>();
            using (var comando = _Conexao.GetCommand(sb.ToString()))
            {
                // Each parameter is added under the same condition that added its placeholder, so
                // the SQL text and the parameter list stay in step. With no filters, every row
                // comes back ordered by name.
                if (operacao.HasValue)
                {
                    comando.Parameters.AddWithValue("naturezaoperacao_entradasaida", NpgsqlTypes.NpgsqlDbType.Integer, Convert.ToInt32(operacao.Value));
                }

                if (!Tools.Funcoes.IsNull(nome))
                {
                    // The name goes in unchanged, so without wildcards of its own it matches only
                    // whole names, ignoring case, with both sides passed through f_unaccent.
                    comando.Parameters.AddWithValue("naturezaoperacao_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);
                }

                using var reader = _Conexao.ExecuteReader(comando);
                while (reader.Read())
                {
                    lista.Add(DataReaderToClass(reader));
                }
            }

            return lista;
        }

        /// <summary>
        /// Columns are parsed from their text form. A stored 2 becomes (EntradaSaida)2 whether or
        /// not the enum defines that value, since the cast does not check it.
        /// </summary>
        internal Model.NaturezaOperacao DataReaderToClass(Npgsql.NpgsqlDataReader reader) => new()
        {
            Id = int.Parse(reader["naturezaoperacao_id"].ToString()!),
            EntradaSaida = (Model.EntradaSaida)int.Parse(reader["naturezaoperacao_entradasaida"].ToString()!),
            Nome = reader["naturezaoperacao_nome"].ToString()!,
            IgnorarEntradaEstoque = short.Parse(reader["naturezaoperacao_ignorarentradaestoque"].ToString()!) == 1
        };

    }
}
