using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Reads and writes the log table. Each search builds its SQL text and its parameter list under
    /// the same conditions, so a filter changed in one place must be changed in the other.
    /// </summary>
    internal sealed class LogAdoPg : ClasseAdoPg, ILogAdo
    {
        public LogAdoPg(Conexao conexao) : base(conexao) { }
        /// <summary>
        /// Sends the entry to sp_log and copies the returned _id back into log.Id.
        /// </summary>
        public void Salvar(Model.Log log)
        {
            using var comando = _Conexao.GetCommand("sp_log");
            comando.CommandType = System.Data.CommandType.StoredProcedure;
            comando.Parameters.AddWithValue("_log_id", NpgsqlTypes.NpgsqlDbType.Bigint, log.Id);
            comando.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, log.IdEmpresa);
            comando.Parameters.AddWithValue("_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, log.Usuario.Id);
            // The column is written as the UTC wall-clock time, and DataReaderToClass converts it
            // back to local time. For example, 21:00 at offset -03:00 is stored as 00:00 of the
            // next day.
            comando.Parameters.AddWithValue("_log_datahora", NpgsqlTypes.NpgsqlDbType.Timestamp, log.DataHora.UtcDateTime);
            comando.Parameters.AddWithValue("_log_origem", NpgsqlTypes.NpgsqlDbType.Varchar, log.Origem);
            // The operation is stored as its enum description text, not its number. Renaming a
            // description means older rows no longer map back through GetValueFromDescription.
            comando.Parameters.AddWithValue("_log_operacao", NpgsqlTypes.NpgsqlDbType.Varchar, Tools.Funcoes.GetEnumDescription(log.Operacao));
            comando.Parameters.AddWithValue("_log_codigo", NpgsqlTypes.NpgsqlDbType.Bigint, log.Codigo);
            // A missing Codigo2 must be sent as DBNull, because a null object would not become SQL
            // NULL here.
            comando.Parameters.AddWithValue("_log_codigo2", NpgsqlTypes.NpgsqlDbType.Bigint, log.Codigo2.HasValue ? (object)log.Codigo2.Value : System.DBNull.Value);
            comando.Parameters.AddWithValue("_log_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, log.Descricao);
            // The procedure returns the row id through this output parameter. It is read after
            // Execute.
            comando.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
            comando.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
            _Conexao.Execute(comando);
            // If the output cannot be parsed as a long, log.Id keeps the value it had before the
            // call.
            log.Id = Tools.Funcoes.StrToLongDef(comando.Parameters["_id"].Value.ToString(), log.Id);
        }

        /// <summary>
        /// Null, zero or negative ids and codes switch their filter off rather than matching
        /// nothing. Results come back oldest first.
        /// </summary>
        public List<Model.Log> Listar(Model.Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, Model.Usuario usuario, string origem, Model.TipoOperacaoLog? operacao, long? codigo, long? codigo2, string descricao, Model.CargaBusca carga)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("select * from log");
            // Grade replaces the base query with one that also brings usuario_nome. The inner join
            // leaves out any log row whose usuario_id has no matching usuario row.
            if (carga == Model.CargaBusca.Grade)
            {
                sb.Clear();
                sb.AppendLine("select log.*, usuario.usuario_nome from log");
                sb.AppendLine("inner join usuario on usuario.usuario_id = log.usuario_id");
            }

            // "1 = 1" lets every optional filter below start with "and", whichever of them are
            // present.
            sb.AppendLine("where 1 = 1");
            // This condition must stay identical to the one that adds @empresa_id, or the query
            // refers to a parameter that was never supplied.
            if ((empresa?.Id ?? 0) > 0)
            {
                sb.AppendLine("and empresa_id = @empresa_id");
            }

            // "between" includes both ends. With only one bound, the range is open on the other
            // side.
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
                // The column is qualified because with the Grade join usuario_id exists in both
                // tables.
                sb.AppendLine("and log.usuario_id = @usuario_id");
            }

            if (!Tools.Funcoes.IsNull(origem))
            {
                // No wildcards are added to origem. It matches the whole value without regard to
                // case unless the caller includes % or _ itself.
                sb.AppendLine("and f_unaccent(log_origem) ilike f_unaccent(@log_origem)");
            }

            if (operacao.HasValue)
            {
                sb.AppendLine("and log_operacao = @log_operacao");
            }

            // Codes of zero or less are treated as "no filter", so a stored code of 0 cannot be
            // searched for.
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
                // ilike makes the match case-insensitive. The parameter is wrapped in % below, so
                // "abc" finds "xABCy". A % or _ typed by the user acts as a wildcard.
                sb.AppendLine("and f_unaccent(log_descricao) ilike f_unaccent(@log_descricao)");
            }

            sb.AppendLine("order by log_datahora asc");

            var lista = new List<Model.Log>();
            using (var comando = _Conexao.GetCommand(sb.ToString()))
            {
                // Parameters are added under exactly the same tests used to build the SQL above,
                // so each placeholder gets a value.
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
                    // Wrapping in % turns the description filter into a substring search.
                    comando.Parameters.AddWithValue("log_descricao", NpgsqlTypes.NpgsqlDbType.Text, "%" + descricao + "%");
                }

                using var reader = _Conexao.ExecuteReader(comando);
                while (reader.Read())
                {
                    Model.Log log = DataReaderToClass(reader);
                    // usuario_nome only exists in the Grade query. Reading it for any other carga
                    // would fail.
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
        /// Returns the most recent entry that matches the same filters as Listar, or null when none
        /// matches. Unlike Listar, origem here is compared for exact equality.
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
                // Exact, case-sensitive comparison, unlike the ilike used for origem in Listar.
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

            // log_id breaks ties between entries with the same timestamp, so the same row is
            // picked every time.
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
        /// Returns the oldest matching entry, or null when none matches. It mirrors Ultimo but
        /// sorts ascending.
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

            // Ascending order with log_id as the tie-breaker picks the lowest id among entries
            // with the same earliest timestamp.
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
        /// Builds a Log from the current row. Usuario only gets its Id here, and callers fill in
        /// any other fields.
        /// </summary>
        private Model.Log DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            var item = new Model.Log()
            {
                Id = long.Parse(reader["log_id"].ToString()!),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()!),
            };

            item.Usuario = new Model.Usuario() { Id = int.Parse(reader["usuario_id"].ToString()!) };
            // ToLocalTime treats an unspecified-kind value as UTC, which matches how Salvar writes
            // it.
            item.DataHora = System.Convert.ToDateTime(reader["log_datahora"]).ToLocalTime();
            item.Origem = reader["log_origem"].ToString()!;
            // The stored text must match a TipoOperacaoLog description, since it is the reverse of
            // GetEnumDescription in Salvar.
            item.Operacao = Tools.Funcoes.GetValueFromDescription<Model.TipoOperacaoLog>(reader["log_operacao"].ToString()!);
            item.Codigo = long.Parse(reader["log_codigo"].ToString()!);
            // A NULL column turns into an empty string through ToString. This relies on IsNull
            // treating that as absent, so it never reaches long.Parse.
            item.Codigo2 = !Tools.Funcoes.IsNull(reader["log_codigo2"].ToString()!) ? long.Parse(reader["log_codigo2"].ToString()!) : null;
            item.Descricao = reader["log_descricao"].ToString()!;
            return item;
        }
    }
}


namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Reads and writes the marca table.
    /// </summary>
    internal sealed class MarcaAdoPg : ClasseAdoPg, IMarcaAdo
    {
        public MarcaAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Sends the brand to sp_marca and copies the returned _id back into marca.Id.
        /// </summary>
        public void Salvar(Model.Marca marca)
        {
            using var comando = _Conexao.GetCommand("sp_marca");
            comando.CommandType = System.Data.CommandType.StoredProcedure;
            comando.Parameters.AddWithValue("_marca_id", NpgsqlTypes.NpgsqlDbType.Integer, marca.Id);
            comando.Parameters.AddWithValue("_marca_nome", NpgsqlTypes.NpgsqlDbType.Varchar, marca.Nome);
            comando.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
            comando.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
            _Conexao.Execute(comando);
            // If the output cannot be parsed as an int, marca.Id keeps its previous value.
            marca.Id = Tools.Funcoes.StrToIntDef(comando.Parameters["_id"].Value.ToString(), marca.Id);
        }

        /// <summary>
        /// Deleting an id that does not exist affects no rows and raises nothing here.
        /// </summary>
        public void Excluir(int id)
        {
            using var comando = _Conexao.GetCommand("delete from marca where marca_id = @marca_id");
            comando.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
            _Conexao.Execute(comando);
        }

        /// <summary>
        /// Returns null when no row has this id.
        /// </summary>
        public Model.Marca? Carregar(int id)
        {

            using (var comando = _Conexao.GetCommand("select * from marca where marca_id = @marca_id"))
            {
                comando.Parameters.AddWithValue("marca_id", NpgsqlTypes.NpgsqlDbType.Integer, id);
                using var reader = _Conexao.ExecuteReader(comando);
                if (reader.Read())
                {
                    return DataReaderToClass(reader);
                }
            }

            return null;
        }

        /// <summary>
        /// Lists brands sorted by name. A null or empty name returns every brand.
        /// </summary>
        public List<Model.Marca> Listar(string? nome)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("select * from marca");
            if (!Tools.Funcoes.IsNull(nome))
            {
                // The name is used as given, without added wildcards, so it matches whole names
                // without regard to case unless the caller includes %.
                sb.AppendLine("where f_unaccent(marca_nome) ilike f_unaccent(@marca_nome)");
            }

            sb.AppendLine("order by marca_nome");

            var lista = new List<Model.Marca>();
            using (var comando = _Conexao.GetCommand(sb.ToString()))
            {
                if (!Tools.Funcoes.IsNull(nome))
                {
                    comando.Parameters.AddWithValue("marca_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);
                }

                using var reader = _Conexao.ExecuteReader(comando);
                while (reader.Read())
                {
                    lista.Add(DataReaderToClass(reader));
                }
            }

            return lista;
        }

        internal Model.Marca DataReaderToClass(System.Data.Common.DbDataReader reader) => new()
        {
            Id = int.Parse(reader["marca_id"].ToString()!),
            Nome = reader["marca_nome"].ToString()!,
        };

    }
}

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Reads and writes the naturezaoperacao table.
    /// </summary>
    internal sealed class NaturezaOperacaoAdoPg : ClasseAdoPg, INaturezaOperacaoAdo
    {
        public NaturezaOperacaoAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(Model.NaturezaOperacao natureza)
        {
            using var comando = _Conexao.GetCommand("sp_naturezaoperacao");
            comando.CommandType = System.Data.CommandType.StoredProcedure;
            comando.Parameters.AddWithValue("_naturezaoperacao_id", NpgsqlTypes.NpgsqlDbType.Integer, natureza.Id);
            // The enum is stored as its underlying number. Renumbering EntradaSaida changes the
            // meaning of existing rows.
            comando.Parameters.AddWithValue("_naturezaoperacao_entradasaida", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(natureza.EntradaSaida));
            comando.Parameters.AddWithValue("_naturezaoperacao_nome", NpgsqlTypes.NpgsqlDbType.Varchar, natureza.Nome);
            // Anything other than false is written as 1. On reading, only 1 becomes true.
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

        /// <summary>
        /// Either filter may be null. Without both, this lists every record sorted by name.
        /// </summary>
        public List<Model.NaturezaOperacao> Listar(Model.EntradaSaida? operacao, string? nome)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("select * from naturezaoperacao");
            sb.AppendLine("where 1 = 1");
            // Checks the same condition as operacao.HasValue below, so the SQL and the parameter
            // stay in step.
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
                if (operacao.HasValue)
                {
                    comando.Parameters.AddWithValue("naturezaoperacao_entradasaida", NpgsqlTypes.NpgsqlDbType.Integer, Convert.ToInt32(operacao.Value));
                }

                if (!Tools.Funcoes.IsNull(nome))
                {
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
        /// Reverses the encoding used in Salvar: the entradasaida number is cast back to the enum,
        /// and the flag is true only for 1.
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

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Reads and writes the negociacao table.
    /// </summary>
    internal sealed class NegociacaoAdoPg : ClasseAdoPg, INegociacaoAdo
    {
        public NegociacaoAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Sends the negotiation to sp_negociacao and copies the returned _id back into
        /// negociacao.Id. If the output cannot be parsed, the old Id stays.
        /// </summary>
        public void Salvar(Model.Negociacao negociacao)
        {
            using var comando = _Conexao.GetCommand("sp_negociacao");
            comando.CommandType = System.Data.CommandType.StoredProcedure;
            comando.Parameters.AddWithValue("_negociacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, negociacao.Id);
            // FaturaTipo is stored as its enum number, and DataReaderToClass casts it back.
            comando.Parameters.AddWithValue("_negociacao_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(negociacao.FaturaTipo));
            // Stored as the UTC wall-clock time and converted to local time on reading, as for the
            // log.
            comando.Parameters.AddWithValue("_negociacao_datahora", NpgsqlTypes.NpgsqlDbType.Timestamp, negociacao.DataHora.UtcDateTime);
            comando.Parameters.AddWithValue("_negociacao_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, negociacao.Descricao);
            comando.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
            comando.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
            _Conexao.Execute(comando);
            negociacao.Id = Tools.Funcoes.StrToLongDef(comando.Parameters["_id"].Value.ToString(), negociacao.Id);
        }

        public void Excluir(long id)
        {
            using var comando = _Conexao.GetCommand("delete from negociacao where negociacao_id = @negociacao_id");
            comando.Parameters.AddWithValue("negociacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
            _Conexao.Execute(comando);
        }

        public Model.Negociacao? Carregar(long id)
        {

            using (var comando = _Conexao.GetCommand("select * from negociacao where negociacao_id = @negociacao_id"))
            {
                comando.Parameters.AddWithValue("negociacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using var reader = _Conexao.ExecuteReader(comando);
                if (reader.Read())
                {
                    return DataReaderToClass(reader);
                }
            }

            return null;
        }

        /// <summary>
        /// Any argument may be null to skip that filter. With all three null, every negotiation is
        /// returned.
        /// </summary>
        public List<Model.Negociacao> Listar(Model.FaturaTipo? tipo, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("select * from negociacao");
            sb.AppendLine("where 1 = 1");
            if (tipo.HasValue)
            {
                sb.AppendLine("and negociacao_tipo = @negociacao_tipo");
            }

            if (datai.HasValue && dataf.HasValue)
            {
                sb.AppendLine("and negociacao_datahora between @datai and @dataf");
            }
            else if (datai.HasValue)
            {
                sb.AppendLine("and negociacao_datahora >= @datai");
            }
            else if (dataf.HasValue)
            {
                sb.AppendLine("and negociacao_datahora <= @dataf");
            }

            var lista = new List<Model.Negociacao>();
            using var comando = _Conexao.GetCommand(sb.ToString());
            {
                if (tipo.HasValue)
                {
                    comando.Parameters.AddWithValue("negociacao_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo.Value));
                }

                // Each date is added on its own. This still matches the three SQL branches above,
                // since each branch uses exactly the dates that are present.
                if (datai.HasValue)
                {
                    comando.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai.Value.UtcDateTime);
                }

                if (dataf.HasValue)
                {
                    comando.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf.Value.UtcDateTime);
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
        /// The tipo column is parsed as a short before the cast to FaturaTipo, matching the
        /// smallint written by Salvar.
        /// </summary>
        private Model.Negociacao DataReaderToClass(System.Data.Common.DbDataReader reader) => new()
        {
            Id = long.Parse(reader["negociacao_id"].ToString()!),
            FaturaTipo = (Model.FaturaTipo)short.Parse(reader["negociacao_tipo"].ToString()!),
            DataHora = System.Convert.ToDateTime(reader["negociacao_datahora"]).ToLocalTime(),
            Descricao = reader["negociacao_descricao"].ToString()!
        };


    }
}
