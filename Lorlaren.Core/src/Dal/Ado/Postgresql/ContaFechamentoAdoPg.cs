/*
 * Records and queries account closings (ContaFechamento): an instant plus two balances per
 * account. Saving goes through the sp_conta_fechamento procedure, with the id returned in an
 * output parameter. Deletes, the closed check, the latest closing and lists use SQL text on
 * conta_fechamento. Instants are sent as UTC and turned to local time on read. In Grade mode,
 * Listar joins conta and passes the same reader row to ContaAdoPg.DataReaderToClass to fill the
 * whole account.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ContaFechamentoAdoPg : ClasseAdoPg, IContaFechamentoAdo
    {
        public ContaFechamentoAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// fechamento.Conta must be set, since its Id is read. DataHora goes out as UTC for the
        /// TimestampTz column, and the returned id is stored back through Funcoes.StrToLongDef with
        /// the current Id as second argument.
        /// </summary>
        public void Salvar(ContaFechamento fechamento)
        {
            using (var command = _Conexao.GetCommand("sp_conta_fechamento"))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;

                command.Parameters.AddWithValue("_contafechamento_id", NpgsqlDbType.Bigint, fechamento.Id);
                command.Parameters.AddWithValue("_conta_id", NpgsqlDbType.Integer, fechamento.Conta.Id);
                command.Parameters.AddWithValue("_contafechamento_datahora", NpgsqlDbType.TimestampTz, fechamento.DataHora.UtcDateTime);
                command.Parameters.AddWithValue("_contafechamento_saldoa", NpgsqlDbType.Numeric, fechamento.SaldoA);
                command.Parameters.AddWithValue("_contafechamento_saldob", NpgsqlDbType.Numeric, fechamento.SaldoB);

                command.Parameters.Add("_id", NpgsqlDbType.Bigint);
                command.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

                _Conexao.Execute(command);

                fechamento.Id = Funcoes.StrToLongDef(command.Parameters["_id"].Value.ToString(), fechamento.Id);
            }
        }

        public void Excluir(long id)
        {
            using (var command = _Conexao.GetCommand($"delete from conta_fechamento where contafechamento_id = @contafechamento_id"))
            {
                command.Parameters.AddWithValue("contafechamento_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// True when the account has a closing at or after the given instant. With a closing at
        /// 18:00, asking about 17:00 or 18:00 gives true and 18:01 gives false. The select list is
        /// empty because only whether a row exists matters.
        /// </summary>
        public bool IsFechado(Conta conta, DateTimeOffset datahora)
        {
            using (var command = _Conexao.GetCommand($"select from conta_fechamento where conta_id = @conta_id and contafechamento_datahora >= @contafechamento_datahora"))
            {
                command.Parameters.AddWithValue("conta_id", NpgsqlDbType.Integer, conta.Id);
                command.Parameters.AddWithValue("contafechamento_datahora", NpgsqlDbType.TimestampTz, datahora.UtcDateTime);

                using (var reader = _Conexao.ExecuteReader(command))
                    return reader.HasRows;
            }
        }

        /// <summary>
        /// Loads one closing by id, or null when none matches; its Conta holds only the Id.
        /// </summary>
        public ContaFechamento Carregar(long id)
        {
            using (var command = _Conexao.GetCommand("select * from conta_fechamento where contafechamento_id = @contafechamento_id"))
            {
                command.Parameters.AddWithValue("contafechamento_id", NpgsqlDbType.Bigint, id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }

            return null;
        }

        /// <summary>
        /// The latest closing or null; ties on the timestamp go to the higher id.
        /// </summary>
        public ContaFechamento Ultimo(Conta conta)
        {
            using (var command = _Conexao.GetCommand("select * from conta_fechamento where conta_id = @conta_id order by contafechamento_datahora desc, contafechamento_id desc limit 1"))
            {
                command.Parameters.AddWithValue("conta_id", NpgsqlDbType.Integer, conta.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }

            return null;
        }

        /// <summary>
        /// Lists the account's closings oldest first. With CargaBusca.Grade each item's Conta is a
        /// fully mapped account; otherwise it holds only its Id.
        /// </summary>
        public List<ContaFechamento> Listar(Conta conta, CargaBusca carga)
        {
            var s = new StringBuilder();

            s.AppendLine("select conta_fechamento.* from conta_fechamento");

            if (carga == CargaBusca.Grade)
            {
                // The plain select is rebuilt so the joined query returns both tables' columns;
                // the where and order clauses below serve both forms.
                s.Clear();

                s.AppendLine("select conta_fechamento.*, conta.* from conta_fechamento");
                s.AppendLine("inner join conta on conta.conta_id = conta_fechamento.conta_id");
            }

            s.AppendLine("where conta_fechamento.conta_id = @conta_id");
            s.AppendLine("order by conta_fechamento.contafechamento_datahora");

            var lista = new List<ContaFechamento>();

            using (var command = _Conexao.GetCommand(s.ToString()))
            {
                command.Parameters.AddWithValue("conta_id", NpgsqlDbType.Integer, conta.Id);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        var item = DataReaderToClass(reader);

                        if (carga == CargaBusca.Grade)
                            item.Conta = new ContaAdoPg(_ConexaoOrigem).DataReaderToClass(reader);

                        lista.Add(item);
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Builds a closing whose Conta holds only the Id. ToLocalTime undoes the UTC conversion
        /// made in Salvar, and a NULL in any column makes the parse or Convert.ToDateTime throw.
        /// </summary>
        private ContaFechamento DataReaderToClass(DbDataReader reader)
        {
            return new ContaFechamento()
            {
                Id      = long.Parse(reader["contafechamento_id"].ToString()),
                Conta   = new Conta() { Id = int.Parse(reader["conta_id"].ToString()) },
                DataHora = Convert.ToDateTime(reader["contafechamento_datahora"]).ToLocalTime(),
                SaldoA  = decimal.Parse(reader["contafechamento_saldoa"].ToString()),
                SaldoB  = decimal.Parse(reader["contafechamento_saldob"].ToString()),
            };
        }
    }
}
