/*
 * Stores and queries bank account movements in PostgreSQL through the connection held by the base
 * class. Each public method builds an NpgsqlCommand, binds typed parameters and runs it through
 * _Conexao. Most reads that return whole rows map them with DataReaderToClass. Writes go through a
 * stored procedure (Salvar) or through direct update and delete statements, and balance
 * recalculation is left to a database function that CalcularSaldo only triggers. Listar and
 * ListarExcel build their SQL from optional filters, so every filter appended to the text must be
 * matched by a parameter of the same name added to the command.
 */
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Holds no state of its own beyond the connection passed to ClasseAdoPg, so its methods can be
    /// called in any order on one instance.
    /// </summary>
    internal sealed class ContaMovimentacaoAdoPg : ClasseAdoPg, IContaMovimentacaoAdo
    {
        #region Constructors

        public ContaMovimentacaoAdoPg(Conexao conexao)
            : base(conexao)
        {                      
        }

        #endregion Constructors

        #region Metodos Publicos

        /// <summary>
        /// Inserts or updates one movement through sp_conta_movimentacao and writes the id the
        /// procedure returns back into movimentacao.Id, so the same object can be used afterwards,
        /// for example to link cost centres or a cheque. Conta and PlanoConta must not be null,
        /// since their Id is read directly.
        /// </summary>
        public void Salvar(ContaMovimentacao movimentacao)
        {
            using (NpgsqlCommand _Comando = _Conexao.GetCommand("sp_conta_movimentacao"))
            {
                _Comando.CommandType = CommandType.StoredProcedure;
                // The procedure receives the current Id as input and reports the resulting id in
                // the _id output parameter added below.
                _Comando.Parameters.AddWithValue("_contamov_id", NpgsqlTypes.NpgsqlDbType.Bigint, movimentacao.Id);
                _Comando.Parameters.AddWithValue("_conta_id", NpgsqlTypes.NpgsqlDbType.Integer, movimentacao.Conta.Id);
                _Comando.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, movimentacao.IdEmpresa);
                // Booleans are stored as smallint 1 or 0; DataReaderToClass reads them back as
                // true only for 1.
                _Comando.Parameters.AddWithValue("_contamov_isfiscal", NpgsqlTypes.NpgsqlDbType.Smallint, movimentacao.IsFiscal ? 1 : 0);
                // Inclusao is converted to UTC before being bound as timestamptz. DataHora on the
                // next line is bound as a plain timestamp with no zone conversion, so it is stored
                // exactly as the DateTime holds it.
                _Comando.Parameters.AddWithValue("_contamov_inclusao", NpgsqlTypes.NpgsqlDbType.TimestampTz, movimentacao.Inclusao.UtcDateTime);
                _Comando.Parameters.AddWithValue("_contamov_datahora", NpgsqlTypes.NpgsqlDbType.Timestamp, movimentacao.DataHora);
                _Comando.Parameters.AddWithValue("_planoconta_id", NpgsqlTypes.NpgsqlDbType.Integer, movimentacao.PlanoConta.Id);
                _Comando.Parameters.AddWithValue("_contamov_documento", NpgsqlTypes.NpgsqlDbType.Varchar, movimentacao.Documento);
                _Comando.Parameters.AddWithValue("_contamov_observacao", NpgsqlTypes.NpgsqlDbType.Varchar, movimentacao.Observacao);
                _Comando.Parameters.AddWithValue("_contamov_valor", NpgsqlTypes.NpgsqlDbType.Numeric, movimentacao.Valor);
                // Convert.ToInt32 stores the enum's numeric value, and DataReaderToClass casts the
                // stored smallint back to TipoMovimentacaoConta.
                _Comando.Parameters.AddWithValue("_contamov_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(movimentacao.TipoMovimentacao));
                // Output-only parameter that carries the movement's id back from the procedure; it
                // has no value until Execute returns.
                _Comando.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                _Comando.Parameters["_id"].Direction = ParameterDirection.Output;
                _Conexao.Execute(_Comando);
                // The output value is turned into text and passed to Funcoes.StrToLongDef, with
                // the previous Id given as the second argument.
                movimentacao.Id = Funcoes.StrToLongDef(_Comando.Parameters["_id"].Value.ToString(), movimentacao.Id);
            }
        }

        /// <summary>
        /// Deletes one movement by its id. Rows in conta_movimentacao_centrocusto that refer to the
        /// movement are not touched by this statement.
        /// </summary>
        public void Excluir(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("delete from conta_movimentacao where contamov_id = @contamov_id"))
            {
                cmd.Parameters.AddWithValue("contamov_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Changes only the reconciliation flag of one movement, storing true as 1 and false as 0.
        /// Every other column, including the balances, is left as it is.
        /// </summary>
        public void AlterarIsConciliado(long id, bool isConciliado)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update conta_movimentacao set contamov_isconciliado = @contamov_isconciliado where contamov_id = @contamov_id"))
            {
                cmd.Parameters.AddWithValue("contamov_isconciliado", NpgsqlTypes.NpgsqlDbType.Smallint, isConciliado ? 1 : 0);
                cmd.Parameters.AddWithValue("contamov_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Asks the database function sp_conta_calcularsaldo to recompute balances for the account
        /// starting on diaInicio; any result it returns is not read. The time part is dropped by
        /// .Date and the value is bound as a date, so 08:00 and 14:30 on the same day produce the
        /// same call.
        /// </summary>
        public void CalcularSaldo(Conta conta, DateTime diaInicio)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select sp_conta_calcularsaldo(@conta_id, @dia)"))
            {
                cmd.Parameters.AddWithValue("conta_id", NpgsqlTypes.NpgsqlDbType.Integer, conta.Id);
                cmd.Parameters.AddWithValue("dia", NpgsqlTypes.NpgsqlDbType.Date, diaInicio.Date);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Links a cheque to a movement or clears the link. When cheque is null or its Id is 0 or
        /// negative, the null-conditional comparison is false and DBNull is written, so
        /// LinkarCheque(id, null) removes any existing cheque_id.
        /// </summary>
        public void LinkarCheque(long id, Cheque cheque)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update conta_movimentacao set cheque_id = @cheque_id where contamov_id = @contamov_id"))
            {
                cmd.Parameters.AddWithValue("cheque_id", NpgsqlTypes.NpgsqlDbType.Bigint, cheque?.Id > default(long) ? (object)cheque.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("contamov_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the movement with the given id, mapped by DataReaderToClass, or null when no row
        /// matches. The return inside the using blocks still disposes the reader and the command.
        /// </summary>
        public ContaMovimentacao Carregar(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from conta_movimentacao where contamov_id = @contamov_id"))
            {
                cmd.Parameters.AddWithValue("contamov_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lists movements matching every filter that is set, ordered by date and then by id so
        /// rows with the same DataHora keep a fixed order. An object filter counts only when the
        /// object is non-null and its Id is above 0, documento counts only when
        /// Funcoes.IsNull(documento) is false, and a nullable filter counts only when it has a
        /// value. With CargaBusca.Grade the query also joins conta and planoconta to fill the
        /// names, and the inner joins leave out movements that have no matching conta or planoconta
        /// row.
        /// </summary>
        public List<ContaMovimentacao> Listar(Conta conta, Empresa empresa, DateTime? datai, DateTime? dataf, Cheque cheque, PlanoConta plano, string documento, bool? isFiscal, bool? isConciliado, CargaBusca carga)
        {
            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine("select m.* from conta_movimentacao m");
            // Grade replaces the base select instead of adding to it, which is why the builder is
            // cleared first.
            if (carga == CargaBusca.Grade)
            {
                _sb.Clear();
                _sb.AppendLine("select m.*, c.conta_nome, p.planoconta_nome from conta_movimentacao m");
                _sb.AppendLine("inner join conta c on c.conta_id = m.conta_id");
                _sb.AppendLine("inner join planoconta p on p.planoconta_id = m.planoconta_id");
            }
            // This condition is always true, so each optional filter below can begin with "and" no
            // matter which filters are present.
            _sb.AppendLine("where 1 = 1");
            if (conta?.Id > default(int))
            {
                _sb.AppendLine("and m.conta_id = @conta_id");
            }
            if (empresa?.Id > default(int))
            {
                _sb.AppendLine("and m.empresa_id = @empresa_id");
            }
            // When both bounds are set, the code uses an inclusive between. When only one is set,
            // the other side stays open; for example, datai alone yields contamov_datahora >=
            // @datai with no upper limit.
            if (datai != null && dataf != null)
            {
                _sb.AppendLine("and m.contamov_datahora between @datai and @dataf");
            }
            else if (datai != null)
            {
                _sb.AppendLine("and m.contamov_datahora >= @datai");
            }
            else if (dataf != null)
            {
                _sb.AppendLine("and m.contamov_datahora <= @dataf");
            }
            if (cheque?.Id > default(long))
            {
                _sb.AppendLine("and m.cheque_id = @cheque_id");
            }
            if (plano?.Id > default(int))
            {
                _sb.AppendLine("and m.planoconta_id = @planoconta_id");
            }
            if (!Funcoes.IsNull(documento))
            {
                // Both sides go through f_unaccent and are compared with ilike, so case is ignored
                // and the caller's text is the pattern. Without % it must match the whole
                // document; with a trailing % it matches documents that begin with it.
                _sb.AppendLine("and f_unaccent(m.contamov_documento) ilike f_unaccent(@contamov_documento)");
            }
            if (isFiscal != null)
            {
                _sb.AppendLine("and m.contamov_isfiscal = @contamov_isfiscal");
            }
            if (isConciliado != null)
            {
                _sb.AppendLine("and m.contamov_isconciliado = @contamov_isconciliado");
            }
            _sb.AppendLine("order by m.contamov_datahora, m.contamov_id");

            List<ContaMovimentacao> it = new List<ContaMovimentacao>();
            // Parameters are added under the same conditions that appended their SQL above.
            // Changing one condition without the other leaves a placeholder unbound or binds a
            // name the query does not use.
            using (NpgsqlCommand cmd = _Conexao.GetCommand(_sb.ToString()))
            {
                if (conta?.Id > default(int))
                {
                    cmd.Parameters.AddWithValue("conta_id", NpgsqlTypes.NpgsqlDbType.Integer, conta.Id);
                }
                if (empresa?.Id > default(int))
                {
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                }
                // datai and dataf are bound whenever they are set, which covers all three date
                // branches chosen above.
                if (datai != null)
                {
                    cmd.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai.Value);
                }
                if (dataf != null)
                {
                    cmd.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf.Value);
                }
                if (plano?.Id > default(int))
                {
                    cmd.Parameters.AddWithValue("planoconta_id", NpgsqlTypes.NpgsqlDbType.Integer, plano.Id);
                }
                if (cheque?.Id > default(long))
                {
                    cmd.Parameters.AddWithValue("cheque_id", NpgsqlTypes.NpgsqlDbType.Bigint, cheque.Id);
                }
                if (!Funcoes.IsNull(documento))
                {
                    cmd.Parameters.AddWithValue("contamov_documento", NpgsqlTypes.NpgsqlDbType.Varchar, documento);
                }
                if (isFiscal != null)
                {
                    cmd.Parameters.AddWithValue("contamov_isfiscal", NpgsqlTypes.NpgsqlDbType.Smallint, (isFiscal.Value ? 1 : 0));
                }
                if (isConciliado != null)
                {
                    cmd.Parameters.AddWithValue("contamov_isconciliado", NpgsqlTypes.NpgsqlDbType.Smallint, (isConciliado.Value ? 1 : 0));
                }

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        ContaMovimentacao c = DataReaderToClass(reader);
                        // The name columns exist only in the Grade query, so they are read only in
                        // that mode. DataReaderToClass has already created Conta and PlanoConta to
                        // receive them.
                        if (carga == CargaBusca.Grade)
                        {
                            c.Conta.Nome = reader["conta_nome"].ToString();
                            c.PlanoConta.Nome = reader["planoconta_nome"].ToString();
                        }
                        it.Add(c);
                    }
                }
            }

            return it;
        }
        /// <summary>
        /// Builds rows for a spreadsheet export, giving the columns readable aliases and including
        /// only movements whose account has conta_status 1. The account, company and date filters
        /// behave as in Listar. The objects are filled by hand from the aliases: Conta carries only
        /// Nome, PlanoConta and Cheque stay unset, and the flags are held in IsConciliadoTexto and
        /// IsFiscalTexto instead of the booleans.
        /// </summary>
        public List<ContaMovimentacao> ListarExcel(Conta conta, Empresa empresa, DateTime? datai, DateTime? dataf)
        {
            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine("select");
            _sb.AppendLine("conta_movimentacao.contamov_id as Codigo,");
            _sb.AppendLine("conta_movimentacao.contamov_datahora as data,");
            _sb.AppendLine("case");
            // Only the value 1 yields 'Sim'; any other value, including null, falls through to
            // 'Não'.
            _sb.AppendLine("  when conta_movimentacao.contamov_isconciliado = 1 then");
            _sb.AppendLine("      'Sim'");
            _sb.AppendLine("  else");
            _sb.AppendLine("      'Não'");
            _sb.AppendLine("end as Conciliado,");
            _sb.AppendLine("case");
            _sb.AppendLine("  when conta_movimentacao.contamov_isfiscal = 1 then");
            _sb.AppendLine("      'Sim'");
            _sb.AppendLine("  else");
            _sb.AppendLine("      'Não'");
            // The fiscal flag is exported under the label Programado.
            _sb.AppendLine("end as Programado,");
            _sb.AppendLine("cb.conta_nome as Conta_Caixa,");
            _sb.AppendLine("conta_movimentacao.contamov_documento as Documento,");
            _sb.AppendLine("conta_movimentacao.contamov_valor as Valor,");
            _sb.AppendLine("conta_movimentacao.contamov_saldobruto as Saldo_Bruto,");
            _sb.AppendLine("conta_movimentacao.contamov_saldocompensado as Saldo_Compensado,");
            _sb.AppendLine("conta_movimentacao.contamov_observacao as Observacao");

            _sb.AppendLine("from conta_movimentacao");
            _sb.AppendLine("inner join conta cb on cb.conta_id = conta_movimentacao.conta_id");
            _sb.AppendLine("where cb.conta_status = 1");
            if (conta?.Id > default(int))
            {
                _sb.AppendLine("and conta_movimentacao.conta_id = @conta_id");
            }
            if (empresa?.Id > default(int))
            {
                _sb.AppendLine("and conta_movimentacao.empresa_id = @empresa_id");
            }
            if (datai != null && dataf != null)
            {
                _sb.AppendLine("and conta_movimentacao.contamov_datahora between @datai and @dataf");
            }
            else if (datai != null)
            {
                _sb.AppendLine("and conta_movimentacao.contamov_datahora >= @datai");
            }
            else if (dataf != null)
            {
                _sb.AppendLine("and conta_movimentacao.contamov_datahora <= @dataf");
            }

            _sb.AppendLine("order by cb.conta_id, conta_movimentacao asc");

            List<ContaMovimentacao> it = new List<ContaMovimentacao>();

            using (NpgsqlCommand cmd = _Conexao.GetCommand(_sb.ToString()))
            {
                if (conta?.Id > default(int))
                {
                    cmd.Parameters.AddWithValue("conta_id", NpgsqlTypes.NpgsqlDbType.Integer, conta.Id);
                }
                if (empresa?.Id > default(int))
                {
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                }
                if (datai != null)
                {
                    cmd.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai.Value);
                }
                if (dataf != null)
                {
                    cmd.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf.Value);
                }

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        ContaMovimentacao c = new ContaMovimentacao();
                        c.Conta = new Conta();
                        // Values are read by the aliases defined in the select, so renaming an
                        // alias there needs the same change here.
                        c.Id = long.Parse(reader["Codigo"].ToString());
                        c.DataHora = DateTime.Parse(reader["data"].ToString());
                        c.IsConciliadoTexto = reader["Conciliado"].ToString();
                        c.IsFiscalTexto = reader["Programado"].ToString();
                        c.Conta.Nome = reader["Conta_Caixa"].ToString();
                        c.Documento = reader["Documento"].ToString();
                        c.Valor = decimal.Parse(reader["Valor"].ToString());
                        c.SaldoBruto = decimal.Parse(reader["Saldo_Bruto"].ToString());
                        c.SaldoCompensado = decimal.Parse(reader["Saldo_Compensado"].ToString());
                        c.Observacao = reader["Observacao"].ToString();
                        it.Add(c);
                    }
                }
            }

            return it;
        }

        /// <summary>
        /// Returns the latest movement of the account, optionally the latest at or before datahora,
        /// or null when there is none. Ties on contamov_datahora are broken by the higher
        /// contamov_id, so of two movements at the same moment the one with the larger id is
        /// returned. conta must not be null, because its Id is bound unconditionally.
        /// </summary>
        public ContaMovimentacao Ultima(Conta conta, DateTimeOffset? datahora)
        {
            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine("select * from conta_movimentacao");
            _sb.AppendLine("where conta_id = @conta_id");
            if (datahora != null)
            {
                _sb.AppendLine("and contamov_datahora <= @contamov_datahora");
            }
            _sb.AppendLine("order by contamov_datahora desc, contamov_id desc limit 1");

            using (NpgsqlCommand cmd = _Conexao.GetCommand(_sb.ToString()))
            {
                cmd.Parameters.AddWithValue("conta_id", NpgsqlTypes.NpgsqlDbType.Integer, conta.Id);
                if (datahora != null)
                {
                    // The limit is converted to UTC and bound as timestamptz.
                    cmd.Parameters.AddWithValue("contamov_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, datahora.Value.UtcDateTime);
                }
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        #endregion Metodos Publicos

        #region Metodos Privados
        /// <summary>
        /// Maps one conta_movimentacao row into a new ContaMovimentacao. The reader must be
        /// positioned on a row that has every column read here, which the select * queries in this
        /// class provide. Related objects are created with only their Id, and Listar fills in their
        /// names afterwards.
        /// </summary>
        private ContaMovimentacao DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            ContaMovimentacao c = new ContaMovimentacao()
            {
                Id = long.Parse(reader["contamov_id"].ToString())
            };
            c.Conta = new Conta() { Id = int.Parse(reader["conta_id"].ToString()) };
            c.IdEmpresa = int.Parse(reader["empresa_id"].ToString());
            c.IsFiscal = short.Parse(reader["contamov_isfiscal"].ToString()) == 1;
            // The stored inclusion time is converted to local time and then wrapped in a
            // DateTimeOffset carrying the local offset, the reverse of the UTC conversion in
            // Salvar.
            c.Inclusao = (DateTimeOffset)(Convert.ToDateTime(reader["contamov_inclusao"])).ToLocalTime();
            c.DataHora = DateTime.Parse(reader["contamov_datahora"].ToString());
            c.PlanoConta = new PlanoConta() { Id = int.Parse(reader["planoconta_id"].ToString()) };
            c.Documento = reader["contamov_documento"].ToString();
            c.Observacao = reader["contamov_observacao"].ToString();
            c.Valor = decimal.Parse(reader["contamov_valor"].ToString());
            c.IsConciliado = short.Parse(reader["contamov_isconciliado"].ToString()) == 1;
            c.SaldoBruto = decimal.Parse(reader["contamov_saldobruto"].ToString());
            c.SaldoCompensado = decimal.Parse(reader["contamov_saldocompensado"].ToString());
            // A null cheque_id becomes an empty string through ToString, and Cheque stays null
            // whenever Funcoes.IsNull accepts that text. Otherwise a Cheque holding only the
            // parsed Id is attached.
            c.Cheque = !Funcoes.IsNull(reader["cheque_id"].ToString()) ? new Cheque() { Id = long.Parse(reader["cheque_id"].ToString()) } : null;
            c.TipoMovimentacao = (TipoMovimentacaoConta)short.Parse(reader["contamov_tipo"].ToString());
            return c;
        }

        #endregion
    }
}
