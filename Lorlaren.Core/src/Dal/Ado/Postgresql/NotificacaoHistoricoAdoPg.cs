/*
 * Keeps the history of a notification in the notificacaohistorico table. Each row records a time,
 * a user, a NotificacaoHistoricoTipo and an observation for one notification. Saves go through the
 * sp_notificacaohistorico stored procedure, which returns the row id. Lookups and lists use inline
 * SQL, and every row is mapped by DataReaderToClass. The notification queries check these rows to
 * hide notifications from a user or to filter by history.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Npgsql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class NotificacaoHistoricoAdoPg : ClasseAdoPg, INotificacaoHistoricoAdo
    {
        public NotificacaoHistoricoAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// DataHora is converted to UTC before it is stored. The id in the _id output parameter
        /// replaces Id, with the current Id as the StrToLongDef fallback. Notificacao and Usuario
        /// must be non-null.
        /// </summary>
        public void Salvar(NotificacaoHistorico notificacaoHistorico)
        {
            using (var comando = _Conexao.GetCommand("sp_notificacaohistorico"))
            {
                comando.CommandType = System.Data.CommandType.StoredProcedure;
                comando.Parameters.AddWithValue("_notificacaohistorico_id", NpgsqlTypes.NpgsqlDbType.Bigint, notificacaoHistorico.Id);
                comando.Parameters.AddWithValue("_notificacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, notificacaoHistorico.Notificacao.Id);
                comando.Parameters.AddWithValue("_notificacaohistorico_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, notificacaoHistorico.DataHora.UtcDateTime);
                comando.Parameters.AddWithValue("_usuario_id", NpgsqlTypes.NpgsqlDbType.Integer, notificacaoHistorico.Usuario.Id);
                comando.Parameters.AddWithValue("_notificacaohistorico_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(notificacaoHistorico.Tipo));
                comando.Parameters.AddWithValue("_notificacaohistorico_observacao", NpgsqlTypes.NpgsqlDbType.Varchar, notificacaoHistorico.Observacao);
                comando.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                comando.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(comando);
                notificacaoHistorico.Id = Tools.Funcoes.StrToLongDef(comando.Parameters["_id"].Value.ToString(), notificacaoHistorico.Id);
            }
        }

        public void Excluir(long id)
        {
            using (var comando = _Conexao.GetCommand("delete from notificacaohistorico where notificacaohistorico_id = @notificacaohistorico_id"))
            {
                comando.Parameters.AddWithValue("notificacaohistorico_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Returns the mapped row, or null when no history row has that id.
        /// </summary>
        public NotificacaoHistorico Carregar(long id)
        {
            using (var comando = _Conexao.GetCommand("select * from notificacaohistorico where notificacaohistorico_id = @notificacaohistorico_id"))
            {
                comando.Parameters.AddWithValue("notificacaohistorico_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(comando))
                    if (reader.Read())
                        return DataReaderToClass(reader);
            }
            return null;
        }

        /// <summary>
        /// Lists every history row of one notification, with no order by, so rows come in whatever
        /// order the database returns them. In Grade mode the select is rebuilt with an inner join
        /// on usuario to add usuario_nome, which leaves out rows whose user has no usuario row. The
        /// where clause gives the table name in full, so it works with both forms of the select.
        /// notificacao must be non-null.
        /// </summary>
        public List<NotificacaoHistorico> Listar(Notificacao notificacao, CargaBusca carga)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from notificacaohistorico");
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select notificacaohistorico.*, usuario.usuario_nome from notificacaohistorico");
                sql.AppendLine("inner join usuario on usuario.usuario_id = notificacaohistorico.usuario_id");
            }
            sql.AppendLine("where notificacaohistorico.notificacao_id = @notificacao_id");

            var retorno = new List<NotificacaoHistorico>();
            using (var comando = _Conexao.GetCommand(sql.ToString()))
            {
                comando.Parameters.AddWithValue("notificacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, notificacao.Id);
                using (var reader = _Conexao.ExecuteReader(comando))
                    while (reader.Read())
                    {
                        var n = DataReaderToClass(reader);
                        // The name is read only in Grade mode, because only that query selects
                        // usuario_nome.
                        if (carga == CargaBusca.Grade) n.Usuario.Nome = reader["usuario_nome"].ToString();
                        retorno.Add(n);
                    }
            }
            return retorno;
        }

        /// <summary>
        /// Ids fall back to 0 through the StrToLongDef and StrToIntDef defaults. The type is parsed
        /// with short.Parse and cast, so an empty value throws. The stored UTC time is returned in
        /// local time.
        /// </summary>
        private NotificacaoHistorico DataReaderToClass(NpgsqlDataReader reader)
        {
            return new NotificacaoHistorico
            {
                Id = Tools.Funcoes.StrToLongDef(reader["notificacaohistorico_id"].ToString(), 0),
                Notificacao = new Notificacao { Id = Tools.Funcoes.StrToLongDef(reader["notificacao_id"].ToString(), 0) },
                DataHora = Convert.ToDateTime(reader["notificacaohistorico_datahora"]).ToLocalTime(),
                Usuario = new Usuario { Id = Tools.Funcoes.StrToIntDef(reader["usuario_id"].ToString(), 0) },
                Tipo = (NotificacaoHistoricoTipo)short.Parse(reader["notificacaohistorico_tipo"].ToString()),
                Observacao = reader["notificacaohistorico_observacao"].ToString()
            };
        }
    }
}
