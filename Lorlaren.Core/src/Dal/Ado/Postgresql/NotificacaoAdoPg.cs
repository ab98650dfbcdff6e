/*
 * Stores, deletes and queries notifications in the notificacao table. Each row belongs to an
 * Empresa and a Usuario and holds a type, a status, an optional permission level, an origin, two
 * numeric references, a title and a description. Saves go through the sp_notificacao stored
 * procedure, which hands back the row id. Two list methods build SQL from optional filters: one
 * finds what a user still has pending, and the other is a general search. Every read goes through
 * DataReaderToClass, and times are written in UTC and read back in local time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class NotificacaoAdoPg : ClasseAdoPg, INotificacaoAdo
    {
        public NotificacaoAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Sends every field to the stored procedure, with Permissao sent as a database null when
        /// it has no value. The id then comes back in the _id output parameter. The current Id is
        /// passed as the StrToLongDef fallback, which is used if that output cannot be read as a
        /// number. Empresa and Usuario must be non-null.
        /// </summary>
        public void Salvar(Notificacao notificacao)
        {
            using (var comando = _Conexao.GetCommand("sp_notificacao"))
            {
                comando.CommandType = System.Data.CommandType.StoredProcedure;
                comando.Parameters.AddWithValue("_notificacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, notificacao.Id);
                // DataHora is converted to UTC before it is stored as timestamptz, and
                // DataReaderToClass converts it back to local time.
                comando.Parameters.AddWithValue("_notificacao_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, notificacao.DataHora.UtcDateTime);
                comando.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, notificacao.Empresa.Id);
                comando.Parameters.AddWithValue("_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, notificacao.Usuario.Id);
                comando.Parameters.AddWithValue("_notificacao_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(notificacao.Tipo));
                comando.Parameters.AddWithValue("_notificacao_permissao", NpgsqlTypes.NpgsqlDbType.Integer, notificacao.Permissao.HasValue ? (object)notificacao.Permissao.Value : DBNull.Value);
                comando.Parameters.AddWithValue("_notificacao_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(notificacao.Status));
                comando.Parameters.AddWithValue("_notificacao_origem", NpgsqlTypes.NpgsqlDbType.Varchar, notificacao.Origem);
                comando.Parameters.AddWithValue("_notificacao_id1", NpgsqlTypes.NpgsqlDbType.Bigint, notificacao.Id1);
                comando.Parameters.AddWithValue("_notificacao_id2", NpgsqlTypes.NpgsqlDbType.Bigint, notificacao.Id2);
                comando.Parameters.AddWithValue("_notificacao_titulo", NpgsqlTypes.NpgsqlDbType.Varchar, notificacao.Titulo);
                comando.Parameters.AddWithValue("_notificacao_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, notificacao.Descricao);
                comando.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                comando.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(comando);
                notificacao.Id = Tools.Funcoes.StrToLongDef(comando.Parameters["_id"].Value.ToString(), notificacao.Id);
            }
        }

        /// <summary>
        /// Deletes by notification id only. This method issues no delete for related
        /// notificacaohistorico rows.
        /// </summary>
        public void Excluir(long id)
        {
            using (var comando = _Conexao.GetCommand("delete from notificacao where notificacao_id = @notificacao_id"))
            {
                comando.Parameters.AddWithValue("notificacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Returns the mapped row, or null when no notification has that id.
        /// </summary>
        public Notificacao Carregar(long id)
        {
            using (var comando = _Conexao.GetCommand("select * from notificacao where notificacao_id = @notificacao_id"))
            {
                comando.Parameters.AddWithValue("notificacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(comando))
                    if (reader.Read())
                        return DataReaderToClass(reader);
            }
            return null;
        }

        /// <summary>
        /// Lists notifications of the given Empresa that have status 0 and for which the user has
        /// no history row yet. In Grade mode the select is rebuilt with an inner join on usuario to
        /// bring in the user's name. That join drops notifications whose usuario_id matches no
        /// usuario row. Empresa and usuario must be non-null.
        /// </summary>
        public List<Notificacao> ListarPendencias(Empresa empresa, Usuario usuario, CargaBusca carga)
        {
            var retorno = new List<Notificacao>();
            var sql = new System.Text.StringBuilder();
            sql.AppendLine("select n.* from notificacao n");
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select n.*, u.usuario_nome from notificacao n");
                sql.AppendLine("inner join usuario u on u.usuario_id = n.usuario_id");
            }
            sql.AppendLine("where n.notificacao_status = 0 and n.empresa_id = @empresa_id");
            // With a nonzero user id, a notification with a null permission is visible to that
            // user. A notification with a permission needs a usuario_nivelacesso row that links
            // the user to that nivel_id. A user id of 0 skips this check entirely.
            if (usuario.Id != 0)
                sql.AppendLine("and (case when (n.notificacao_permissao is null) then true else exists(select 1 from usuario_nivelacesso a where a.usuario_id = @usuario_id and a.nivel_id = n.notificacao_permissao) end)");
            // This clause is always added, so usuario_id is bound even when it is 0. In that case
            // only history rows with usuario_id 0 hide a notification.
            sql.AppendLine("and not exists (select 1 from notificacaohistorico h where h.notificacao_id = n.notificacao_id and h.usuario_id = @usuario_id);");
            using (var comando = _Conexao.GetCommand(sql.ToString()))
            {
                comando.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                comando.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                using (var reader = _Conexao.ExecuteReader(comando))
                    while (reader.Read())
                    {
                        var n = DataReaderToClass(reader);
                        // usuario_nome exists only in the Grade query, so it is read only in that
                        // mode.
                        if (carga == CargaBusca.Grade) n.Usuario.Nome = reader["usuario_nome"].ToString();
                        retorno.Add(n);
                    }
            }
            return retorno;
        }

        /// <summary>
        /// Searches notifications between datai and dataf, both bounds inclusive, and adds one
        /// clause per supplied filter. A filter is skipped when its nullable value is null, when
        /// its object is null or has an Id of zero or less, or when its string fails
        /// Funcoes.IsNotNull. Text filters use ilike, which ignores case, on both sides passed
        /// through f_unaccent. No wildcards are added, so titulo "%abc%" matches titles that
        /// contain abc, while "abc" matches only the whole title.
        /// </summary>
        public List<Notificacao> Listar(DateTime datai, DateTime dataf, StatusNotificacao? status, Empresa empresa, Usuario usuario, NotificacaoTipo? tipo, string origem, long? id1, long? id2, string titulo, string descricao, Usuario usuarioHistorico, DateTime? dataiHistorico, DateTime? datafHistorico, NotificacaoHistoricoTipo? tipoHistorico)
        {
            var sql = new System.Text.StringBuilder();
            sql.AppendLine("select * from notificacao n where 1 = 1");
            sql.AppendLine("and n.notificacao_datahora >= @datai");
            sql.AppendLine("and n.notificacao_datahora <= @dataf");
            if (status.HasValue) sql.AppendLine("and n.notificacao_status = @notificacao_status");
            if (empresa?.Id > 0) sql.AppendLine("and n.empresa_id = @empresa_id");
            if (usuario?.Id > 0) sql.AppendLine("and n.usuario_id = @usuario_id");
            if (tipo.HasValue) sql.AppendLine("and n.notificacao_tipo = @notificacao_tipo");
            if (Funcoes.IsNotNull(origem)) sql.AppendLine("and f_unaccent(n.notificacao_origem) ilike f_unaccent(@notificacao_origem)");
            if (id1.HasValue) sql.AppendLine("and n.notificacao_id1 = @notificacao_id1");
            if (id2.HasValue) sql.AppendLine("and n.notificacao_id2 = @notificacao_id2");
            if (Funcoes.IsNotNull(titulo)) sql.AppendLine("and f_unaccent(n.notificacao_titulo) ilike f_unaccent(@notificacao_titulo)");
            if (Funcoes.IsNotNull(descricao)) sql.AppendLine("and f_unaccent(n.notificacao_descricao) ilike f_unaccent(@notificacao_descricao)");
            // The history filters form a single exists subquery, so one notificacaohistorico row
            // must meet all of them at once. The date range counts only when both bounds are
            // given. With only one bound and no other history filter, no subquery is added.
            if (usuarioHistorico?.Id > 0 || (dataiHistorico.HasValue && datafHistorico.HasValue) || tipoHistorico.HasValue)
            {
                sql.AppendLine("and exists (select from notificacaohistorico h where h.notificacao_id = n.notificacao_id");
                if (dataiHistorico.HasValue && datafHistorico.HasValue) sql.AppendLine("and h.notificacaohistorico_datahora between @dataiHistorico and @datafHistorico");
                if (tipoHistorico.HasValue) sql.AppendLine("and h.notificacaohistorico_tipo = @notificacaohistorico_tipo");
                if (usuarioHistorico?.Id > 0) sql.AppendLine("and h.usuario_id = @usuariohistorico");
                sql.AppendLine(")");
            }
            var retorno = new List<Notificacao>();
            // Each parameter below is added under the same condition as its clause above. A clause
            // without its parameter leaves a placeholder unbound and the command fails.
            using (var comando = _Conexao.GetCommand(sql.ToString()))
            {
                comando.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.Timestamp, datai);
                comando.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.Timestamp, dataf);
                if (status.HasValue) comando.Parameters.AddWithValue("notificacao_status", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(status.Value));
                if (empresa?.Id > 0) comando.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, Convert.ToInt32(empresa.Id));
                if (usuario?.Id > 0) comando.Parameters.AddWithValue("usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, usuario.Id);
                if (tipo.HasValue) comando.Parameters.AddWithValue("notificacao_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo.Value));
                if (Funcoes.IsNotNull(origem)) comando.Parameters.AddWithValue("notificacao_origem", NpgsqlTypes.NpgsqlDbType.Varchar, origem);
                if (id1.HasValue) comando.Parameters.AddWithValue("notificacao_id1", NpgsqlTypes.NpgsqlDbType.Integer, id1);
                if (id2.HasValue) comando.Parameters.AddWithValue("notificacao_id2", NpgsqlTypes.NpgsqlDbType.Integer, id2);
                if (Funcoes.IsNotNull(titulo)) comando.Parameters.AddWithValue("notificacao_titulo", NpgsqlTypes.NpgsqlDbType.Varchar, titulo);
                if (Funcoes.IsNotNull(descricao)) comando.Parameters.AddWithValue("notificacao_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, descricao);
                if (usuarioHistorico?.Id > 0 || (dataiHistorico.HasValue && datafHistorico.HasValue) || tipoHistorico.HasValue)
                {
                    if (dataiHistorico.HasValue && datafHistorico.HasValue)
                    {
                        comando.Parameters.AddWithValue("dataiHistorico", NpgsqlTypes.NpgsqlDbType.Timestamp, dataiHistorico);
                        comando.Parameters.AddWithValue("datafHistorico", NpgsqlTypes.NpgsqlDbType.Timestamp, datafHistorico);
                    }
                    if (tipoHistorico.HasValue) comando.Parameters.AddWithValue("notificacaohistorico_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipoHistorico.Value));
                    if (usuarioHistorico?.Id > 0) comando.Parameters.AddWithValue("usuariohistorico", NpgsqlTypes.NpgsqlDbType.Integer, usuarioHistorico.Id);
                }
                using (var reader = _Conexao.ExecuteReader(comando))
                    while (reader.Read())
                        retorno.Add(DataReaderToClass(reader));
            }
            return retorno;
        }

        /// <summary>
        /// Ids fall back to 0 through the StrToLongDef and StrToIntDef defaults. The type and
        /// status codes are parsed directly and cast to their enums. Permissao becomes null when
        /// Funcoes.IsNull holds for the column's text, and a database null gives an empty string.
        /// Empresa and Usuario carry only their ids.
        /// </summary>
        private Notificacao DataReaderToClass(NpgsqlDataReader reader)
        {
            return new Notificacao
            {
                Id = Funcoes.StrToLongDef(reader["notificacao_id"].ToString(), 0),
                DataHora = Convert.ToDateTime(reader["notificacao_datahora"]).ToLocalTime(),
                Empresa = new Empresa { Id = Funcoes.StrToIntDef(reader["empresa_id"].ToString(), 0) },
                Usuario = new Usuario { Id = Funcoes.StrToIntDef(reader["usuario_id"].ToString(), 0) },
                Tipo = (NotificacaoTipo)short.Parse(reader["notificacao_tipo"].ToString()),
                Permissao = Funcoes.IsNull(reader["notificacao_permissao"].ToString()) ? (int?)null : int.Parse(reader["notificacao_permissao"].ToString()),
                Status = (StatusNotificacao)short.Parse(reader["notificacao_status"].ToString()),
                Origem = reader["notificacao_origem"].ToString(),
                Id1 = Funcoes.StrToLongDef(reader["notificacao_id1"].ToString(), 0),
                Id2 = Funcoes.StrToLongDef(reader["notificacao_id2"].ToString(), 0),
                Titulo = reader["notificacao_titulo"].ToString(),
                Descricao = reader["notificacao_descricao"].ToString()
            };
        }
    }
}
