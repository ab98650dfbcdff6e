/*
 * Reads and writes log rows in PostgreSQL through the connection object held by the ClasseAdoPg
 * base. Salvar sends one log to the sp_log stored procedure and copies the returned key back onto
 * the object. Listar, Ultimo and Primeiro each build a select by appending optional "and" clauses
 * after "where 1 = 1". Each then binds only the parameters whose clauses were appended, and every
 * row is turned into a Model.Log by DataReaderToClass. Dates are sent as UTC and converted to
 * local time on read, and the operation enum travels as its description text in both directions.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class LogAdoPg : ClasseAdoPg, ILogAdo
    {
        /// <summary>
        /// The connection is handed to the base class and reached afterwards as _Conexao.
        /// </summary>
        public LogAdoPg(Conexao conexao) : base(conexao) { }
        /// <summary>
        /// Writes one log through the sp_log procedure, then updates log.Id from its _id output
        /// parameter.
        /// </summary>
        public void Salvar(Model.Log log)
        {
            using var comando = _Conexao.GetCommand("sp_log");
            comando.CommandType = System.Data.CommandType.StoredProcedure;
            // The current Id is sent as well, so the procedure receives whatever key the object
            // already holds.
            comando.Parameters.AddWithValue("_log_id", NpgsqlTypes.NpgsqlDbType.Bigint, log.Id);
            comando.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, log.IdEmpresa);
            comando.Parameters.AddWithValue("_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, log.Usuario.Id);
            // The instant is sent as its UTC clock value in a plain Timestamp column, which is why
            // DataReaderToClass converts it back with ToLocalTime.
            comando.Parameters.AddWithValue("_log_datahora", NpgsqlTypes.NpgsqlDbType.Timestamp, log.DataHora.UtcDateTime);
            comando.Parameters.AddWithValue("_log_origem", NpgsqlTypes.NpgsqlDbType.Varchar, log.Origem);
            // The enum is stored as its description text, and DataReaderToClass maps it back with
            // GetValueFromDescription, so the two must keep matching descriptions.
            comando.Parameters.AddWithValue("_log_operacao", NpgsqlTypes.NpgsqlDbType.Varchar, Tools.Funcoes.GetEnumDescription(log.Operacao));
            comando.Parameters.AddWithValue("_log_codigo", NpgsqlTypes.NpgsqlDbType.Bigint, log.Codigo);
            // A missing Codigo2 is written as SQL NULL; on read, the empty string that NULL yields
            // through ToString is turned back into null.
            comando.Parameters.AddWithValue("_log_codigo2", NpgsqlTypes.NpgsqlDbType.Bigint, log.Codigo2.HasValue ? (object)log.Codigo2.Value : System.DBNull.Value);
            comando.Parameters.AddWithValue("_log_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, log.Descricao);
            // The output parameter is declared before Execute so the driver can fill its Value
            // once the procedure returns.
            comando.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
            comando.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
            _Conexao.Execute(comando);
            // The value is read as text and parsed, with the previous log.Id passed as the second
            // argument to StrToLongDef.
            log.Id = Tools.Funcoes.StrToLongDef(comando.Parameters["_id"].Value.ToString(), log.Id);
        }

        /// <summary>
        /// Returns all logs that match the given filters, oldest first, with user names filled in
        /// only when carga is Grade.
        /// </summary>
        public List<Model.Log> Listar(Model.Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, Model.Usuario usuario, string origem, Model.TipoOperacaoLog? operacao, long? codigo, long? codigo2, string descricao, Model.CargaBusca carga)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("select * from log");
            // Grade mode replaces the plain select with a join that adds usuario_nome; being an
            // inner join, it only returns logs whose usuario_id has a row in usuario.
            if (carga == Model.CargaBusca.Grade)
            {
                sb.Clear();
                sb.AppendLine("select log.*, usuario.usuario_nome from log");
                sb.AppendLine("inner join usuario on usuario.usuario_id = log.usuario_id");
            }

            // "where 1 = 1" lets every optional filter below be appended as "and ..." without
            // tracking whether it is the first condition.
            sb.AppendLine("where 1 = 1");
            // A null empresa, or one whose Id is zero or negative, adds no company filter. This
            // same test is repeated when binding, and the two must stay identical or the SQL and
            // its parameters go out of step.
            if ((empresa?.Id ?? 0) > 0)
            {
                sb.AppendLine("and empresa_id = @empresa_id");
            }

            // With both ends set, between keeps rows on either boundary; with only one end set, a
            // one-sided comparison is used instead.
            if (datai.HasValue && dataf.HasValue)
            {
                sb.AppendLine("and log_datahora between @datai and @dataf");
            }
            else if (datai.HasValue)
            {
                sb.AppendLine("and log_datahora >= @datai");
            }
            else if (dataf.HasValue)
            {
                sb.AppendLine("and log_datahora <= @dataf");
            }

            if ((usuario?.Id ?? 0) > 0)
            {
                // The column is qualified with log because in Grade mode the usuario table also
                // has a usuario_id column.
                sb.AppendLine("and log.usuario_id = @usuario_id");
            }

            if (!Tools.Funcoes.IsNull(origem))
            {
                // Both sides pass through f_unaccent, and ilike compares without regard to case.
                // The origem text is bound without added wildcards, so it matches only as the
                // caller wrote it.
                sb.AppendLine("and f_unaccent(log_origem) ilike f_unaccent(@log_origem)");
            }

            if (operacao.HasValue)
            {
                sb.AppendLine("and log_operacao = @log_operacao");
            }

            // A code of zero or less counts as no filter. For example, codigo 0 and codigo2 5 add
            // only the log_codigo2 condition.
            if (codigo.HasValue && (codigo.Value > 0))
            {
                sb.AppendLine("and log_codigo = @log_codigo");
            }

            if (codigo2.HasValue && (codigo2.Value > 0))
            {
                sb.AppendLine("and log_codigo2 = @log_codigo2");
            }

            if (!Tools.Funcoes.IsNull(descricao))
            {
                sb.AppendLine("and f_unaccent(log_descricao) ilike f_unaccent(@log_descricao)");
            }

            // Rows sharing the same log_datahora have no further ordering key here.
            sb.AppendLine("order by log_datahora asc");

            var lista = new List<Model.Log>();
            using (var comando = _Conexao.GetCommand(sb.ToString()))
            {
                // Parameters are added under the same conditions used to build the SQL, so each
                // @name in the text has exactly one binding.
                if ((empresa?.Id ?? 0) > 0)
                {
                    comando.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                }

                if (datai.HasValue && dataf.HasValue)
                {
                    comando.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai.Value.UtcDateTime);
                    comando.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf.Value.UtcDateTime);
                }
                else if (datai.HasValue)
                {
                    comando.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai.Value.UtcDateTime);
                }
                else if (dataf.HasValue)
                {
                    comando.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf.Value.UtcDateTime);
                }

                if ((usuario?.Id ?? 0) > 0)
                {
                    comando.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                }

                if (!Tools.Funcoes.IsNull(origem))
                {
                    comando.Parameters.AddWithValue("log_origem", NpgsqlTypes.NpgsqlDbType.Varchar, origem);
                }

                if (operacao.HasValue)
                {
                    comando.Parameters.AddWithValue("log_operacao", NpgsqlTypes.NpgsqlDbType.Varchar, Tools.Funcoes.GetEnumDescription(operacao.Value));
                }

                if (codigo.HasValue && (codigo.Value > 0))
                {
                    comando.Parameters.AddWithValue("log_codigo", NpgsqlTypes.NpgsqlDbType.Bigint, codigo.Value);
                }

                if (codigo2.HasValue && (codigo2.Value > 0))
                {
                    comando.Parameters.AddWithValue("log_codigo2", NpgsqlTypes.NpgsqlDbType.Bigint, codigo2.Value);
                }

                if (!Tools.Funcoes.IsNull(descricao))
                {
                    // The description is wrapped in % so it matches anywhere in log_descricao; for
                    // example, "nota" becomes "%nota%".
                    comando.Parameters.AddWithValue("log_descricao", NpgsqlTypes.NpgsqlDbType.Text, "%" + descricao + "%");
                }

                using var reader = _Conexao.ExecuteReader(comando);
                while (reader.Read())
                {
                    Model.Log log = DataReaderToClass(reader);
                    // usuario_nome exists only in the Grade select, so it is read only in that
                    // mode, onto the Usuario that DataReaderToClass created with just its Id.
                    if (carga == Model.CargaBusca.Grade)
                    {
                        log.Usuario.Nome = reader["usuario_nome"].ToString();
                    }

                    lista.Add(log);
                }
            }

            return lista;
        }

        /// <summary>
        /// Returns the most recent log matching the filters, or null when none match. It never
        /// joins usuario, so the returned Usuario carries only its Id.
        /// </summary>
        public Model.Log? Ultimo(Model.Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, Model.Usuario usuario, string origem, Model.TipoOperacaoLog? operacao, long? codigo, long? codigo2, string descricao)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("select * from log");
            sb.AppendLine("where 1 = 1");
            if ((empresa?.Id ?? 0) > 0)
            {
                sb.AppendLine("and empresa_id = @empresa_id");
            }

            if (datai.HasValue && dataf.HasValue)
            {
                sb.AppendLine("and log_datahora between @datai and @dataf");
            }
            else if (datai.HasValue)
            {
                sb.AppendLine("and log_datahora >= @datai");
            }
            else if (dataf.HasValue)
            {
                sb.AppendLine("and log_datahora <= @dataf");
            }

            if ((usuario?.Id ?? 0) > 0)
            {
                sb.AppendLine("and log.usuario_id = @usuario_id");
            }

            if (!Tools.Funcoes.IsNull(origem))
            {
                // Unlike Listar, origem must match exactly here, with no accent folding or pattern
                // matching.
                sb.AppendLine("and log_origem = @log_origem");
            }

            if (operacao.HasValue)
            {
                sb.AppendLine("and log_operacao = @log_operacao");
            }

            if (codigo.HasValue && (codigo.Value > 0))
            {
                sb.AppendLine("and log_codigo = @log_codigo");
            }

            if (codigo2.HasValue && (codigo2.Value > 0))
            {
                sb.AppendLine("and log_codigo2 = @log_codigo2");
            }

            if (!Tools.Funcoes.IsNull(descricao))
            {
                sb.AppendLine("and f_unaccent(log_descricao) ilike f_unaccent(@log_descricao)");
            }

            // Sorting by log_id after log_datahora makes the choice stable when several logs share
            // the latest timestamp: the highest id wins.
            sb.AppendLine("order by log_datahora desc, log_id desc limit 1");

            using (var comando = _Conexao.GetCommand(sb.ToString()))
            {

                if ((empresa?.Id ?? 0) > 0)
                {
                    comando.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                }

                if (datai.HasValue && dataf.HasValue)
                {
                    comando.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai.Value.UtcDateTime);
                    comando.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf.Value.UtcDateTime);
                }
                else if (datai.HasValue)
                {
                    comando.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai.Value.UtcDateTime);
                }
                else if (dataf.HasValue)
                {
                    comando.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf.Value.UtcDateTime);
                }

                if ((usuario?.Id ?? 0) > 0)
                {
                    comando.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                }

                if (!Tools.Funcoes.IsNull(origem))
                {
                    comando.Parameters.AddWithValue("log_origem", NpgsqlTypes.NpgsqlDbType.Varchar, origem);
                }

                if (operacao.HasValue)
                {
                    comando.Parameters.AddWithValue("log_operacao", NpgsqlTypes.NpgsqlDbType.Varchar, Tools.Funcoes.GetEnumDescription(operacao.Value));
                }

                if (codigo.HasValue && (codigo.Value > 0))
                {
                    comando.Parameters.AddWithValue("log_codigo", NpgsqlTypes.NpgsqlDbType.Bigint, codigo.Value);
                }

                if (codigo2.HasValue && (codigo2.Value > 0))
                {
                    comando.Parameters.AddWithValue("log_codigo2", NpgsqlTypes.NpgsqlDbType.Bigint, codigo2.Value);
                }

                if (!Tools.Funcoes.IsNull(descricao))
                {
                    // Description matching works the same way as in Listar: a contains-search that
                    // ignores accents and case.
                    comando.Parameters.AddWithValue("log_descricao", NpgsqlTypes.NpgsqlDbType.Text, "%" + descricao + "%");
                }

                using var reader = _Conexao.ExecuteReader(comando);
                // Returning from inside the using blocks still disposes the reader and the
                // command.
                if (reader.Read())
                {
                    return DataReaderToClass(reader);
                }
            }

            // Reached when no row matched the filters.
            return null;
        }

        /// <summary>
        /// Mirror of Ultimo with ascending order: returns the earliest matching log, or null when
        /// none match.
        /// </summary>
        public Model.Log? Primeiro(Model.Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, Model.Usuario usuario, string origem, Model.TipoOperacaoLog? operacao, long? codigo, long? codigo2, string descricao)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("select * from log");
            sb.AppendLine("where 1 = 1");
            if ((empresa?.Id ?? 0) > 0)
            {
                sb.AppendLine("and empresa_id = @empresa_id");
            }

            if (datai.HasValue && dataf.HasValue)
            {
                sb.AppendLine("and log_datahora between @datai and @dataf");
            }
            else if (datai.HasValue)
            {
                sb.AppendLine("and log_datahora >= @datai");
            }
            else if (dataf.HasValue)
            {
                sb.AppendLine("and log_datahora <= @dataf");
            }

            if ((usuario?.Id ?? 0) > 0)
            {
                sb.AppendLine("and log.usuario_id = @usuario_id");
            }

            if (!Tools.Funcoes.IsNull(origem))
            {
                sb.AppendLine("and log_origem = @log_origem");
            }

            if (operacao.HasValue)
            {
                sb.AppendLine("and log_operacao = @log_operacao");
            }

            if (codigo.HasValue && (codigo.Value > 0))
            {
                sb.AppendLine("and log_codigo = @log_codigo");
            }

            if (codigo2.HasValue && (codigo2.Value > 0))
            {
                sb.AppendLine("and log_codigo2 = @log_codigo2");
            }

            if (!Tools.Funcoes.IsNull(descricao))
            {
                sb.AppendLine("and f_unaccent(log_descricao) ilike f_unaccent(@log_descricao)");
            }

            // Ties on log_datahora go to the lowest log_id, so the first inserted of equal
            // timestamps is chosen.
            sb.AppendLine("order by log_datahora asc, log_id asc limit 1");

            using (var comando = _Conexao.GetCommand(sb.ToString()))
            {

                if ((empresa?.Id ?? 0) > 0)
                {
                    comando.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                }

                if (datai.HasValue && dataf.HasValue)
                {
                    comando.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai.Value.UtcDateTime);
                    comando.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf.Value.UtcDateTime);
                }
                else if (datai.HasValue)
                {
                    comando.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai.Value.UtcDateTime);
                }
                else if (dataf.HasValue)
                {
                    comando.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf.Value.UtcDateTime);
                }

                if ((usuario?.Id ?? 0) > 0)
                {
                    comando.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                }

                if (!Tools.Funcoes.IsNull(origem))
                {
                    comando.Parameters.AddWithValue("log_origem", NpgsqlTypes.NpgsqlDbType.Varchar, origem);
                }

                if (operacao.HasValue)
                {
                    comando.Parameters.AddWithValue("log_operacao", NpgsqlTypes.NpgsqlDbType.Varchar, Tools.Funcoes.GetEnumDescription(operacao.Value));
                }

                if (codigo.HasValue && (codigo.Value > 0))
                {
                    comando.Parameters.AddWithValue("log_codigo", NpgsqlTypes.NpgsqlDbType.Bigint, codigo.Value);
                }

                if (codigo2.HasValue && (codigo2.Value > 0))
                {
                    comando.Parameters.AddWithValue("log_codigo2", NpgsqlTypes.NpgsqlDbType.Bigint, codigo2.Value);
                }

                if (!Tools.Funcoes.IsNull(descricao))
                {
                    comando.Parameters.AddWithValue("log_descricao", NpgsqlTypes.NpgsqlDbType.Text, "%" + descricao + "%");
                }

                using var reader = _Conexao.ExecuteReader(comando);
                if (reader.Read())
                {
                    return DataReaderToClass(reader);
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a Model.Log from the current reader row by reading each column as text and
        /// parsing it. Apart from log_codigo2, every column is expected to be non-NULL, since
        /// parsing the empty text of a NULL value would throw.
        /// </summary>
        private Model.Log DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            var item = new Model.Log()
            {
                Id = long.Parse(reader["log_id"].ToString()!),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()!),
            };

            item.Usuario = new Model.Usuario() { Id = int.Parse(reader["usuario_id"].ToString()!) };
            // ToLocalTime treats a value of Unspecified kind as UTC, which matches how Salvar and
            // the filters send UTC clock values.
            item.DataHora = System.Convert.ToDateTime(reader["log_datahora"]).ToLocalTime();
            item.Origem = reader["log_origem"].ToString()!;
            // The stored text has to equal one of TipoOperacaoLog's descriptions for this lookup
            // to map it back to a value.
            item.Operacao = Tools.Funcoes.GetValueFromDescription<Model.TipoOperacaoLog>(reader["log_operacao"].ToString()!);
            item.Codigo = long.Parse(reader["log_codigo"].ToString()!);
            // ToString of a NULL column yields an empty string, which IsNull is used to detect
            // here, leaving Codigo2 null instead of parsing.
            item.Codigo2 = !Tools.Funcoes.IsNull(reader["log_codigo2"].ToString()!) ? long.Parse(reader["log_codigo2"].ToString()!) : null;
            item.Descricao = reader["log_descricao"].ToString()!;
            return item;
        }
    }
}
