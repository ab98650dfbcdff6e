/*
 * Saves, deletes, loads and lists account remittance records in PostgreSQL. Salvar sends one
 * record to the sp_conta_remessa stored procedure and writes the returned key back onto the
 * object. Excluir and Carregar act on one row by key. Listar builds a filtered query whose column
 * list depends on the requested load level. Every read passes its rows through DataReaderToClass,
 * so the column names and aliases in each query must match what that mapper reads. All commands
 * come from the connection object passed to the constructor.
 */
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ContaRemessaAdoPg : ClasseAdoPg, IContaRemessaAdo
    {
        public ContaRemessaAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(ContaRemessa remessa)
        {
            using(NpgsqlCommand command = _Conexao.GetCommand("sp_conta_remessa"))
            {
                command.CommandType = CommandType.StoredProcedure;

                // Parameters bind to the procedure's arguments by name. remessa.Conta is
                // dereferenced here, so a remessa without a Conta throws before anything is sent.
                command.Parameters.AddWithValue("_contaremessa_id", NpgsqlTypes.NpgsqlDbType.Integer, remessa.Id);
                command.Parameters.AddWithValue("_conta_id", NpgsqlTypes.NpgsqlDbType.Integer, remessa.Conta.Id);
                command.Parameters.AddWithValue("_contaremessa_sequencia", NpgsqlTypes.NpgsqlDbType.Integer, remessa.Sequencia);
                // The offset value is sent as its UTC DateTime, so the stored instant does not
                // depend on the caller's offset.
                command.Parameters.AddWithValue("_contaremessa_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, remessa.DataHora.UtcDateTime);
                command.Parameters.AddWithValue("_contaremessa_arquivo", NpgsqlTypes.NpgsqlDbType.Bytea, remessa.Arquivo);

                // _id is output-only. The procedure fills it, and it is read only after Execute
                // returns.
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(command);

                // The output value is turned into a string, where a DBNull becomes an empty
                // string. It goes to StrToIntDef along with the current Id, and the result becomes
                // remessa.Id.
                remessa.Id = Funcoes.StrToIntDef(command.Parameters["_id"].Value.ToString(), remessa.Id);
            }
        }

        public void Excluir(int id)
        {
            using(NpgsqlCommand command = _Conexao.GetCommand("delete from conta_remessa where contaremessa_id = @contaremessa_id"))
            {
                command.Parameters.AddWithValue("contaremessa_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Returns the first matching row mapped to an object, or null when no row has that key.
        /// Because the query uses select *, the file bytes are always loaded here.
        /// </summary>
        public ContaRemessa Carregar(int id)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from conta_remessa where contaremessa_id = @contaremessa_id"))
            {
                command.Parameters.AddWithValue("contaremessa_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                using (NpgsqlDataReader dataReader = _Conexao.ExecuteReader(command))
                {
                    if (dataReader.Read())
                        return DataReaderToClass(dataReader);
                }
            }
            return null;
        }

        /// <summary>
        /// Completa reads the file bytes. Any other load selects null under the same alias, so
        /// DataReaderToClass always finds contaremessa_arquivo. Grade also joins conta so each row
        /// carries the account name.
        /// </summary>
        public List<ContaRemessa> Listar(Conta conta, DateTimeOffset? datai, DateTimeOffset? dataf, CargaBusca carga)
        {
            var sql = new StringBuilder();

            sql.AppendLine("select contaremessa_id, conta_remessa.conta_id, contaremessa_sequencia, contaremessa_datahora");
            if (carga == CargaBusca.Completa)
                sql.AppendLine(", contaremessa_arquivo");
            else
                sql.AppendLine(", null as contaremessa_arquivo");
            if (carga == CargaBusca.Grade)
                sql.AppendLine(", conta.conta_nome");
            sql.AppendLine("from conta_remessa");
            if (carga == CargaBusca.Grade)
                sql.AppendLine("inner join conta on conta.conta_id = conta_remessa.conta_id");
            // "where 1 = 1" lets every optional filter below begin with "and", whichever filters
            // are present.
            sql.AppendLine("where 1 = 1");

            if (conta?.Id > 0)
                sql.AppendLine("and conta_remessa.conta_id = @conta_id");
            // When both bounds are set, between is inclusive at both ends. With datai set and
            // dataf null, only "contaremessa_datahora >= @datai" is appended.
            if (datai != null && dataf != null)
                sql.AppendLine("and contaremessa_datahora between @datai and @dataf");
            else if (datai != null)
                sql.AppendLine("and contaremessa_datahora >= @datai");
            else if (dataf != null)
                sql.AppendLine("and contaremessa_datahora <= @dataf");

            var retorno = new List<ContaRemessa>();
            using (NpgsqlCommand command = _Conexao.GetCommand(sql.ToString()))
            {
                // Each parameter is added under the same condition that appended its placeholder.
                // If the two conditions drift apart, a placeholder is left unbound or an extra
                // parameter is sent.
                if (conta?.Id > 0)
                    command.Parameters.AddWithValue("conta_id", NpgsqlTypes.NpgsqlDbType.Integer, conta.Id);
                if (datai != null)
                    command.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                if (dataf != null)
                    command.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);

                using (NpgsqlDataReader dataReader = _Conexao.ExecuteReader(command))
                {
                    while (dataReader.Read())
                    {
                        var remessa = DataReaderToClass(dataReader);
                        // conta_nome exists in the result only for Grade, because only then is the
                        // join added.
                        if(carga == CargaBusca.Grade)
                            remessa.Conta.Nome = dataReader["conta_nome"].ToString();
                        retorno.Add(remessa);
                    }
                }
            }
            return retorno;
        }

        /// <summary>
        /// Maps one row to an object and converts the timestamp to local time. The file column is
        /// turned into a string first, so a database null, which shows up as an empty string, gives
        /// a null array instead of reaching the byte[] cast.
        /// </summary>
        private ContaRemessa DataReaderToClass(DbDataReader reader)
        {
            return new ContaRemessa()
            {
                Id = int.Parse(reader["contaremessa_id"].ToString()),
                Conta = new Conta() { Id = int.Parse(reader["conta_id"].ToString()) },
                Sequencia = int.Parse(reader["contaremessa_sequencia"].ToString()),
                DataHora = Convert.ToDateTime(reader["contaremessa_datahora"]).ToLocalTime(),
                Arquivo = reader["contaremessa_arquivo"].ToString().IsNull() ? null : (byte[])reader["contaremessa_arquivo"]
            };
        }
    }
}
