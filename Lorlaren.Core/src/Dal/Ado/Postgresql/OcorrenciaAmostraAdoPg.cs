/*
 * Stores and reads sample-occurrence rows in PostgreSQL through the connection inherited from
 * ClasseAdoPg. Salvar sends the whole object to a stored procedure and reads back an output id.
 * Excluir, AlterarStatus and Carregar run fixed SQL against a single row chosen by id. Listar
 * builds its query text from optional filters and then binds parameters under the same conditions
 * that added each clause, so the two halves must change together. Every row read is mapped by
 * DataReaderToClass, which creates related objects holding only their ids; Listar's grid mode then
 * fills in names from joined columns.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class OcorrenciaAmostraAdoPg : ClasseAdoPg, IOcorrenciaAmostraAdo
    {
        public OcorrenciaAmostraAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Amostra, Empresa and Usuario are dereferenced without checks, so all three must be
        /// non-null before calling. Parameter names must match the stored procedure's argument
        /// names, because it is called as CommandType.StoredProcedure.
        /// </summary>
        public void Salvar(OcorrenciaAmostra ocorrencia)
        {
            using (var cmd = _Conexao.GetCommand("sp_ocorrenciaamostra"))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_ocorrenciaamostra_id",             NpgsqlDbType.Bigint,      ocorrencia.Id);
                cmd.Parameters.AddWithValue("_produto_id",                        NpgsqlDbType.Bigint,      ocorrencia.Amostra.Id);
                cmd.Parameters.AddWithValue("_empresa_id",                         NpgsqlDbType.Integer,     ocorrencia.Empresa.Id);
                cmd.Parameters.AddWithValue("_usuario_id",                         NpgsqlDbType.Integer,     ocorrencia.Usuario.Id);
                // The completing user is sent only when present with a positive id. A null user or
                // one with Id 0 is stored as SQL null.
                cmd.Parameters.AddWithValue("_usuario_conclusao",                  NpgsqlDbType.Integer,     ocorrencia.UsuarioConclusao?.Id > 0 ? (object)ocorrencia.UsuarioConclusao.Id : DBNull.Value);
                // The offset is folded into UTC before sending. For example, 10:00 at -03:00 is
                // sent as 13:00 UTC.
                cmd.Parameters.AddWithValue("_ocorrenciaamostra_datahora",        NpgsqlDbType.TimestampTz, ocorrencia.DataHora.UtcDateTime);
                cmd.Parameters.AddWithValue("_ocorrenciaamostra_datahoraconclusao",NpgsqlDbType.TimestampTz, ocorrencia.DataHoraConclusao.HasValue ? (object)ocorrencia.DataHoraConclusao.Value.UtcDateTime : DBNull.Value);
                // Both enums are sent as their integer values in smallint parameters, so their
                // values must fit that range.
                cmd.Parameters.AddWithValue("_ocorrenciaamostra_status",          NpgsqlDbType.Smallint,    Convert.ToInt32(ocorrencia.Status));
                cmd.Parameters.AddWithValue("_ocorrenciaamostra_tipo",            NpgsqlDbType.Smallint,    Convert.ToInt32(ocorrencia.Tipo));
                cmd.Parameters.AddWithValue("_ocorrenciaamostra_quantidade",      NpgsqlDbType.Numeric,     ocorrencia.Quantidade);
                // When Funcoes.IsNotNull rejects the text, SQL null is stored instead of the
                // string.
                cmd.Parameters.AddWithValue("_ocorrenciaamostra_observacao",      NpgsqlDbType.Varchar,     Funcoes.IsNotNull(ocorrencia.Observacao) ? (object)ocorrencia.Observacao : DBNull.Value);

                // This output parameter carries the id produced by the procedure; it is read back
                // after Execute.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(cmd);

                // The returned value is parsed from its text form, with the current Id passed as
                // the fallback argument.
                ocorrencia.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), ocorrencia.Id);
            }
        }

        /// <summary>
        /// Deletes by primary key, so an id with no matching row changes nothing.
        /// </summary>
        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from ocorrenciaamostra where ocorrenciaamostra_id = @ocorrenciaamostra_id"))
            {
                cmd.Parameters.AddWithValue("ocorrenciaamostra_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        public void AlterarStatus(long id, OcorrenciaAmostraStatus status, Usuario usuario)
        {
            // Any status other than Aberto counts as concluded. Moving back to Aberto clears both
            // the conclusion time and the completing user to null.
            bool concluido = status != OcorrenciaAmostraStatus.Aberto;

            using (var cmd = _Conexao.GetCommand(
                @"update ocorrenciaamostra
                  set ocorrenciaamostra_status          = @ocorrenciaamostra_status,
                      ocorrenciaamostra_datahoraconclusao = @ocorrenciaamostra_datahoraconclusao,
                      usuario_conclusao                 = @usuario_conclusao
                  where ocorrenciaamostra_id = @ocorrenciaamostra_id"))
            {
                cmd.Parameters.AddWithValue("ocorrenciaamostra_status",           NpgsqlDbType.Smallint,    Convert.ToInt32(status));
                // The conclusion time is taken from the application clock in UTC, not from the
                // database server.
                cmd.Parameters.AddWithValue("ocorrenciaamostra_datahoraconclusao", NpgsqlDbType.TimestampTz, concluido ? (object)DateTime.UtcNow : DBNull.Value);
                // Concluding with a null user, or a user whose Id is 0, still sets the status and
                // time but leaves usuario_conclusao null.
                cmd.Parameters.AddWithValue("usuario_conclusao",                  NpgsqlDbType.Integer,     concluido && usuario?.Id > 0 ? (object)usuario.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("ocorrenciaamostra_id",               NpgsqlDbType.Bigint,      id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the mapped first row, or null when the id matches nothing.
        /// </summary>
        public OcorrenciaAmostra Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from ocorrenciaamostra where ocorrenciaamostra_id = @ocorrenciaamostra_id"))
            {
                cmd.Parameters.AddWithValue("ocorrenciaamostra_id", NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// Each filter that is null, has no value, or has an id of 0 or less is left out of the
        /// query entirely. Passing no filters returns every row.
        /// </summary>
        public List<OcorrenciaAmostra> Listar(
            Empresa            empresa,
            DateTimeOffset?    datai,
            DateTimeOffset?    dataf,
            OcorrenciaAmostraStatus? status,
            OcorrenciaAmostraTipo?   tipo,
            Produto            amostra,
            string             observacao,
            CargaBusca         carga)
        {
            var sb = new StringBuilder();

            // Base SELECT
            if (carga == CargaBusca.Grade)
            {
                sb.AppendLine("select ocorrenciaamostra.*, produto.produto_nome, unidademedida.unidademedida_sigla,");
                sb.AppendLine("empresa.empresa_nomefantasia, usuario.usuario_nome, usuarioconc.usuario_nome as usuarioconclusao_nome");
                sb.AppendLine("from ocorrenciaamostra");
                sb.AppendLine("inner join produto        on produto.produto_id = ocorrenciaamostra.produto_id");
                sb.AppendLine("inner join unidademedida  on unidademedida.unidademedida_id = produto.unidademedida_id");
                sb.AppendLine("inner join usuario        on usuario.usuario_id = ocorrenciaamostra.usuario_id");
                sb.AppendLine("inner join empresa        on empresa.empresa_id = ocorrenciaamostra.empresa_id");
                sb.AppendLine("left  join usuario usuarioconc on usuarioconc.usuario_id = ocorrenciaamostra.usuario_conclusao");
            }
            else
            {
                sb.AppendLine("select ocorrenciaamostra.* from ocorrenciaamostra");
            }

            // This always-true condition lets each filter below begin with "and", whichever
            // filters are present.
            sb.AppendLine("where 1 = 1");

            if (empresa?.Id > 0)
                sb.AppendLine("and ocorrenciaamostra.empresa_id = @empresa_id");

            // With both bounds, between includes both ends. With only one bound, the range is open
            // on the other side.
            if (datai.HasValue && dataf.HasValue)
                sb.AppendLine("and ocorrenciaamostra.ocorrenciaamostra_datahora between @datai and @dataf");
            else if (datai.HasValue)
                sb.AppendLine("and ocorrenciaamostra.ocorrenciaamostra_datahora >= @datai");
            else if (dataf.HasValue)
                sb.AppendLine("and ocorrenciaamostra.ocorrenciaamostra_datahora <= @dataf");

            if (status.HasValue)
                sb.AppendLine("and ocorrenciaamostra.ocorrenciaamostra_status = @ocorrenciaamostra_status");

            if (tipo.HasValue)
                sb.AppendLine("and ocorrenciaamostra.ocorrenciaamostra_tipo = @ocorrenciaamostra_tipo");

            if (amostra?.Id > 0)
                sb.AppendLine("and ocorrenciaamostra.produto_id = @produto_id");

            // The caller's text is used unchanged as the LIKE pattern, so any % wildcards must
            // come from the caller. Both sides go through lower and f_unaccent before comparing.
            if (Funcoes.IsNotNull(observacao))
                sb.AppendLine("and f_unaccent(lower(ocorrenciaamostra.ocorrenciaamostra_observacao)) like f_unaccent(lower(@observacao))");

            // Results are ordered newest first by occurrence time.
            sb.AppendLine("order by ocorrenciaamostra.ocorrenciaamostra_datahora desc");

            var list = new List<OcorrenciaAmostra>();

            using (var cmd = _Conexao.GetCommand(sb.ToString()))
            {
                // These conditions mirror the clause conditions above. A parameter added without
                // its clause, or a clause added without its parameter, would break the query.
                // datai and dataf are bound independently, which covers all three date branches.
                if (empresa?.Id > 0)   cmd.Parameters.AddWithValue("empresa_id",                  NpgsqlDbType.Integer,     empresa.Id);
                if (datai.HasValue)    cmd.Parameters.AddWithValue("datai",                        NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                if (dataf.HasValue)    cmd.Parameters.AddWithValue("dataf",                        NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (status.HasValue)   cmd.Parameters.AddWithValue("ocorrenciaamostra_status",    NpgsqlDbType.Smallint,    Convert.ToInt32(status.Value));
                if (tipo.HasValue)     cmd.Parameters.AddWithValue("ocorrenciaamostra_tipo",      NpgsqlDbType.Smallint,    Convert.ToInt32(tipo.Value));
                if (amostra?.Id > 0)   cmd.Parameters.AddWithValue("produto_id",                  NpgsqlDbType.Bigint,      amostra.Id);
                if (Funcoes.IsNotNull(observacao)) cmd.Parameters.AddWithValue("observacao",     NpgsqlDbType.Varchar,     observacao);

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        var o = DataReaderToClass(reader);
                        // Only grid mode selects the joined name columns; in other modes the
                        // related objects keep only their ids.
                        if (carga == CargaBusca.Grade)
                        {
                            o.Amostra.Nome                        = reader["produto_nome"].ToString();
                            o.Amostra.UnidadeMedida.Sigla         = reader["unidademedida_sigla"].ToString();
                            o.Usuario.Nome                        = reader["usuario_nome"].ToString();
                            o.Empresa.NomeFantasia                = reader["empresa_nomefantasia"].ToString();
                            // The completing user's name is read only when the row has one.
                            // Otherwise the left join yields a null name, and UsuarioConclusao
                            // stays null.
                            if (o.UsuarioConclusao?.Id > 0)
                                o.UsuarioConclusao.Nome           = reader["usuarioconclusao_nome"].ToString();
                        }
                        list.Add(o);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Columns are read by name, so any select that feeds this method must include every
        /// ocorrenciaamostra column. Nullable columns are detected through their text form with
        /// Funcoes.IsNotNull. Stored timestamps are converted to local time, so a value saved as
        /// 13:00 UTC reads back as 10:00 on a -03:00 machine.
        /// </summary>
        private OcorrenciaAmostra DataReaderToClass(DbDataReader reader)
        {
            var o = new OcorrenciaAmostra
            {
                Id         = long.Parse(reader["ocorrenciaamostra_id"].ToString()),
                Amostra    = new Produto  { Id = long.Parse(reader["produto_id"].ToString()) },
                Empresa    = new Empresa  { Id = int.Parse(reader["empresa_id"].ToString()) },
                Usuario    = new Usuario  { Id = int.Parse(reader["usuario_id"].ToString()) },
                UsuarioConclusao = Funcoes.IsNotNull(reader["usuario_conclusao"].ToString())
                                    ? new Usuario { Id = int.Parse(reader["usuario_conclusao"].ToString()) }
                                    : null,
                DataHora   = Convert.ToDateTime(reader["ocorrenciaamostra_datahora"]).ToLocalTime(),
                DataHoraConclusao = Funcoes.IsNotNull(reader["ocorrenciaamostra_datahoraconclusao"].ToString())
                                    ? (DateTimeOffset?)Convert.ToDateTime(reader["ocorrenciaamostra_datahoraconclusao"]).ToLocalTime()
                                    : null,
                Status     = (OcorrenciaAmostraStatus)short.Parse(reader["ocorrenciaamostra_status"].ToString()),
                Tipo        = (OcorrenciaAmostraTipo)short.Parse(reader["ocorrenciaamostra_tipo"].ToString()),
                Quantidade = decimal.Parse(reader["ocorrenciaamostra_quantidade"].ToString()),
                Observacao = Funcoes.IsNotNull(reader["ocorrenciaamostra_observacao"].ToString())
                             ? reader["ocorrenciaamostra_observacao"].ToString() : null,
            };
            return o;
        }
    }
}
