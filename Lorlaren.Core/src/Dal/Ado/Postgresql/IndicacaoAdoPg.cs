/*
 * Stores and queries indicacao rows, each only an id and a name. Salvar passes both to
 * sp_indicacao and copies the _id output back onto the object. Excluir and Carregar work on
 * indicacao_id. Listar filters by name when one is given and sorts by the f_unaccent form of the
 * name. Every read goes through DataReaderToClass, which needs an NpgsqlDataReader.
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
    internal sealed class IndicacaoAdoPg : ClasseAdoPg, IIndicacaoAdo
    {
        public IndicacaoAdoPg(Conexao conexao) : base(conexao)
        {
        }

        public void Salvar(Indicacao indicacao)
        {
            using (var command = _Conexao.GetCommand("sp_indicacao"))
            {
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("_indicacao_id", NpgsqlTypes.NpgsqlDbType.Integer, indicacao.Id);
                command.Parameters.AddWithValue("_indicacao_nome", NpgsqlTypes.NpgsqlDbType.Varchar, indicacao.Nome);
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(command);
                // indicacao.Id receives the _id output through Funcoes.StrToIntDef, with the
                // existing Id as the second argument.
                indicacao.Id = Funcoes.StrToIntDef(command.Parameters["_id"].Value.ToString(), indicacao.Id);
            } // using
        }

        public void Excluir(int id)
        {
            var cmdTxt = @"delete from indicacao where indicacao_id = @indicacao_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("indicacao_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                _Conexao.Execute(command);
            } // using
        }

        /// <summary>
        /// Returns null when no row has this id. Otherwise it maps the first row read.
        /// </summary>
        public Indicacao Carregar(int id)
        {
            var cmdTxt = @"select * from indicacao where indicacao_id = @indicacao_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("indicacao_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                using (var reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                } // using
            } // using

            return null;
        }

        public List<Indicacao> Listar(string nome)
        {
            var cmdTxt = new StringBuilder();
            cmdTxt.AppendLine("select * from indicacao");

            // With only one filter, it begins the where clause directly. The name goes to ILIKE
            // unchanged, so partial matches need caller-supplied wildcards.
            if (!Funcoes.IsNull(nome))
                cmdTxt.AppendLine("where f_unaccent(indicacao_nome) ilike f_unaccent(@indicacao_nome)");

            // Sorting uses the f_unaccent form of the name, not the raw column value, so the order
            // can differ from ordering by indicacao_nome alone.
            cmdTxt.AppendLine("order by f_unaccent(indicacao_nome)");

            var lista = new List<Indicacao>();
            using (var command = _Conexao.GetCommand(cmdTxt.ToString()))
            {
                if (!Funcoes.IsNull(nome))
                    command.Parameters.AddWithValue("indicacao_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                        lista.Add(DataReaderToClass(reader));
                } // using
            } // using

            return lista;
        }

        /// <summary>
        /// Takes NpgsqlDataReader, so it depends on _Conexao.ExecuteReader returning that type. A
        /// database null id reads as empty text and makes int.Parse throw.
        /// </summary>
        Indicacao DataReaderToClass(NpgsqlDataReader reader)
        {
            return new Indicacao
            {
                Id = int.Parse(reader["indicacao_id"].ToString()),
                Nome = reader["indicacao_nome"].ToString()
            };
        }
    }
}
