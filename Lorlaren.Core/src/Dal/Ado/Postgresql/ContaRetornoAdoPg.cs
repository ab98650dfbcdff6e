/*
 * Saves, deletes, loads and lists account return records in PostgreSQL, each with a file and a
 * text report. Salvar passes the record to the sp_conta_retorno procedure and copies the generated
 * key back. Carregar and Listar map their rows through DataReaderToClass. Listar chooses its
 * columns by load level, so the file and report are read only on a complete load. The SQL aliases
 * and the mapper's column names have to stay in step, and every command runs on the connection
 * given to the constructor.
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
    internal sealed class ContaRetornoAdoPg : ClasseAdoPg, IContaRetornoAdo
    {
        public ContaRetornoAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(ContaRetorno retorno)
        {
            using(NpgsqlCommand command = _Conexao.GetCommand("sp_conta_retorno"))
            {
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("_contaretorno_id", NpgsqlTypes.NpgsqlDbType.Integer, retorno.Id);
                // retorno.Conta is dereferenced, so it must be set before saving.
                command.Parameters.AddWithValue("_conta_id", NpgsqlTypes.NpgsqlDbType.Integer, retorno.Conta.Id);
                // The date goes in as its UTC DateTime, which keeps the stored instant independent
                // of the offset the caller used.
                command.Parameters.AddWithValue("_contaretorno_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, retorno.DataHora.UtcDateTime);
                command.Parameters.AddWithValue("_contaretorno_arquivo", NpgsqlTypes.NpgsqlDbType.Bytea, retorno.Arquivo);
                // The report text is sent as Varchar next to the raw file bytes.
                command.Parameters.AddWithValue("_contaretorno_relatorio", NpgsqlTypes.NpgsqlDbType.Varchar, retorno.Relatorio);

                // The output parameter _id receives the key the procedure assigns. It is read only
                // after Execute.
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(command);

                // The output is turned into a string, and a DBNull gives an empty string. That
                // string goes to StrToIntDef with the current Id, and the result is stored as
                // retorno.Id.
                retorno.Id = Funcoes.StrToIntDef(command.Parameters["_id"].Value.ToString(), retorno.Id);
            }
        }

        public void Excluir(int id)
        {
            using(NpgsqlCommand command = _Conexao.GetCommand("delete from conta_retorno where contaretorno_id = @contaretorno_id"))
            {
                command.Parameters.AddWithValue("contaretorno_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                _Conexao.Execute(command);
            }
        }

        public ContaRetorno Carregar(int id)
        {
            // select * includes the file and the report, so a single load always comes back
            // complete. The method returns null when no row matches.
            using (NpgsqlCommand command = _Conexao.GetCommand("select * from conta_retorno where contaretorno_id = @contaretorno_id"))
            {
                command.Parameters.AddWithValue("contaretorno_id", NpgsqlTypes.NpgsqlDbType.Integer, id);

                using (NpgsqlDataReader dataReader = _Conexao.ExecuteReader(command))
                {
                    if (dataReader.Read())
                        return DataReaderToClass(dataReader);
                }
            }
            return null;
        }

        public List<ContaRetorno> Listar(Conta conta, DateTimeOffset? datai, DateTimeOffset? dataf, CargaBusca carga)
        {
            var sql = new StringBuilder();

            // Completa selects the file and report columns. Every other load selects nulls under
            // the same aliases, so the mapper reads them unchanged. Grade additionally joins conta
            // for the account name.
            sql.AppendLine("select contaretorno_id, conta_retorno.conta_id, contaretorno_datahora");
            if (carga == CargaBusca.Completa)
                sql.AppendLine(", contaretorno_arquivo, contaretorno_relatorio");
            else
                sql.AppendLine(", null as contaretorno_arquivo, null as contaretorno_relatorio");
            if (carga == CargaBusca.Grade)
                sql.AppendLine(", conta.conta_nome");
            sql.AppendLine("from conta_retorno");
            if (carga == CargaBusca.Grade)
                sql.AppendLine("inner join conta on conta.conta_id = conta_retorno.conta_id");
            // "where 1 = 1" lets each optional filter start with "and" whatever combination is
            // present.
            sql.AppendLine("where 1 = 1");

            if (conta?.Id > 0)
                sql.AppendLine("and conta_retorno.conta_id = @conta_id");
            // With both dates, the range is inclusive at both ends. With only dataf set, the
            // clause is "contaretorno_datahora <= @dataf".
            if (datai != null && dataf != null)
                sql.AppendLine("and contaretorno_datahora between @datai and @dataf");
            else if (datai != null)
                sql.AppendLine("and contaretorno_datahora >= @datai");
            else if (dataf != null)
                sql.AppendLine("and contaretorno_datahora <= @dataf");

            var retorno = new List<ContaRetorno>();
            using (NpgsqlCommand command = _Conexao.GetCommand(sql.ToString()))
            {
                // Parameters mirror the conditions that added their placeholders. The two sets of
                // conditions must change together.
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
                        // conta_nome is present only for Grade loads, which are the only loads
                        // that join conta.
                        if (carga == CargaBusca.Grade)
                            remessa.Conta.Nome = dataReader["conta_nome"].ToString();
                        retorno.Add(remessa);
                    }
                }
            }
            return retorno;
        }

        /// <summary>
        /// The timestamp becomes local time. Because DBNull turns into an empty string, a null
        /// report column gives Relatorio as an empty string, not null. A null file column gives a
        /// null Arquivo instead of reaching the byte[] cast.
        /// </summary>
        private ContaRetorno DataReaderToClass(DbDataReader reader)
        {
            return new ContaRetorno()
            {
                Id = int.Parse(reader["contaretorno_id"].ToString()),
                Conta = new Conta() { Id = int.Parse(reader["conta_id"].ToString()) },
                DataHora = Convert.ToDateTime(reader["contaretorno_datahora"]).ToLocalTime(),
                Relatorio = reader["contaretorno_relatorio"].ToString(),
                Arquivo = reader["contaretorno_arquivo"].ToString().IsNull() ? null : (byte[])reader["contaretorno_arquivo"]
            };
        }
    }
}
