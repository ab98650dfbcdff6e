/*
 * Stores and queries grupodespesa rows: an expense group with a name, a TipoGrupoDespesa and an
 * optional TabelaDespesaSped. Salvar writes through sp_grupodespesa and copies the _id output back
 * onto the object. Excluir and Carregar work on one grupodespesa_id, and Listar filters by name
 * and type. The SPED table is the only nullable column: it is written as DBNull and read back as a
 * null enum.
 */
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
    internal sealed class GrupoDespesaAdoPg : ClasseAdoPg, IGrupoDespesaAdo
    {
        public GrupoDespesaAdoPg(Conexao conexao) : base(conexao)
        {
        }

        public void Salvar(GrupoDespesa grupo)
        {
            using (var command = _Conexao.GetCommand("sp_grupodespesa"))
            {
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("_grupodespesa_id", NpgsqlTypes.NpgsqlDbType.Integer, grupo.Id);
                command.Parameters.AddWithValue("_grupodespesa_nome", NpgsqlTypes.NpgsqlDbType.Varchar, grupo.Nome);
                command.Parameters.AddWithValue("_grupodespesa_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(grupo.Tipo));
                // With no TabelaSped value, DBNull is sent and the column is stored as SQL null.
                // The (object) cast gives the conditional a common type for the boxed int and
                // DBNull.Value.
                command.Parameters.AddWithValue("_grupodespesa_tabelasped", NpgsqlTypes.NpgsqlDbType.Smallint, grupo.TabelaSped.HasValue ? (object)Convert.ToInt32(grupo.TabelaSped.Value) : DBNull.Value);
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(command);
                // Id is replaced by the _id output through Funcoes.StrToIntDef, with the previous
                // Id as the second argument.
                grupo.Id = Funcoes.StrToIntDef(command.Parameters["_id"].Value.ToString(), grupo.Id);
            } // using
        }

        public void Excluir(int id)
        {
            var cmdTxt = @"delete from grupodespesa where grupodespesa_id = @grupodespesa_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("grupodespesa_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                _Conexao.Execute(command);
            } // using
        }

        public GrupoDespesa Carregar(int id)
        {
            var cmdTxt = @"select * from grupodespesa where grupodespesa_id = @grupodespesa_id";
            using (var command = _Conexao.GetCommand(cmdTxt))
            {
                command.Parameters.AddWithValue("grupodespesa_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                using (var reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                } // using
            } // using

            return null;
        }

        /// <summary>
        /// No order by is added here, so rows come back in whatever order PostgreSQL returns them.
        /// </summary>
        public List<GrupoDespesa> Listar(string nome, TipoGrupoDespesa? tipoGrupo)
        {
            var cmdTxt = new StringBuilder();
            cmdTxt.AppendLine("select * from grupodespesa");
            cmdTxt.AppendLine("where 1 = 1");

            // The name is matched with ILIKE after f_unaccent on both sides. It finds partial
            // names only when the caller supplies wildcards.
            if (Funcoes.IsNotNull(nome))
                cmdTxt.AppendLine("and (f_unaccent(grupodespesa.grupodespesa_nome) ilike f_unaccent(@grupodespesa_nome))");

            if (tipoGrupo.HasValue)
                cmdTxt.AppendLine("and grupodespesa.grupodespesa_tipo = @grupodespesa_tipo");

            var lista = new List<GrupoDespesa>();
            using (var command = _Conexao.GetCommand(cmdTxt.ToString()))
            {
                // These parameter tests mirror the tests that built the SQL text, so placeholders
                // and parameters always match.
                if (Funcoes.IsNotNull(nome))
                    command.Parameters.AddWithValue("grupodespesa_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);

                if (tipoGrupo.HasValue)
                    command.Parameters.AddWithValue("grupodespesa_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipoGrupo.Value));

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                        lista.Add(DataReaderToClass(reader));
                } // using
            } // using

            return lista;
        }

        /// <summary>
        /// This method takes an NpgsqlDataReader, so the calls to it depend on
        /// _Conexao.ExecuteReader returning that type.
        /// </summary>
        GrupoDespesa DataReaderToClass(NpgsqlDataReader reader)
        {
            var grupo = new GrupoDespesa
            {
                Id = int.Parse(reader["grupodespesa_id"].ToString()),
                Nome = reader["grupodespesa_nome"].ToString(),
                Tipo = (TipoGrupoDespesa)int.Parse(reader["grupodespesa_tipo"].ToString()),
            };
            // A database null reads as empty text. The column is parsed only when Funcoes.IsNull
            // returns false for that text; otherwise TabelaSped stays null. Example: a stored 3
            // reads as "3" and becomes (TabelaDespesaSped)3.
            grupo.TabelaSped = !Funcoes.IsNull(reader["grupodespesa_tabelasped"].ToString()) ? (TabelaDespesaSped?)int.Parse(reader["grupodespesa_tabelasped"].ToString()) : null;

            return grupo;
        }
    }
}
