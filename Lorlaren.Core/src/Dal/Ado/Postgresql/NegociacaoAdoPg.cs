/*
 * Persists negotiations in PostgreSQL, keyed by a bigint id. Salvar goes through the sp_negociacao
 * procedure and copies back the id it returns, Excluir and Carregar act on one negociacao_id, and
 * Listar filters by type and a date range. Times are written as UTC and turned back into local
 * time when read, so callers use DateTimeOffset on both sides while the column holds UTC.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class NegociacaoAdoPg : ClasseAdoPg, INegociacaoAdo
    {
        public NegociacaoAdoPg(Conexao conexao) : base(conexao) { }

        public void Salvar(Model.Negociacao negociacao)
        {
            using var comando = _Conexao.GetCommand("sp_negociacao");
            comando.CommandType = System.Data.CommandType.StoredProcedure;
            comando.Parameters.AddWithValue("_negociacao_id", NpgsqlTypes.NpgsqlDbType.Bigint, negociacao.Id);
            comando.Parameters.AddWithValue("_negociacao_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(negociacao.FaturaTipo));
            // UtcDateTime drops the offset, so 10:00 at -03:00 is stored as 13:00.
            comando.Parameters.AddWithValue("_negociacao_datahora", NpgsqlTypes.NpgsqlDbType.Timestamp, negociacao.DataHora.UtcDateTime);
            comando.Parameters.AddWithValue("_negociacao_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, negociacao.Descricao);
            comando.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
            comando.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
            _Conexao.Execute(comando);
            // The id comes back the same way as in the other procedure calls, through StrToLongDef
            // because the id is a long.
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

        public List<Model.Negociacao> Listar(Model.FaturaTipo? tipo, DateTimeOffset? datai, DateTimeOffset? dataf)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("select * from negociacao");
            sb.AppendLine("where 1 = 1");
            if (tipo.HasValue)
            {
                sb.AppendLine("and negociacao_tipo = @negociacao_tipo");
            }

            // With both bounds, the range includes each end. With one bound, only that side is
            // limited, and with neither, no date condition is added.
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
            // No order by is added, so rows come in whatever order the database returns them.
            using var comando = _Conexao.GetCommand(sb.ToString());
            {
                if (tipo.HasValue)
                {
                    comando.Parameters.AddWithValue("negociacao_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo.Value));
                }

                // The bounds are converted to UTC like the stored values, so both sides of the
                // comparison are in the same time base; for example, midnight at -03:00 becomes
                // 03:00 UTC.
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
        /// ToLocalTime treats a value whose Kind is not Local as UTC, which undoes the conversion
        /// made in Salvar. The local DateTime then becomes a DateTimeOffset with the local offset,
        /// so 13:00 stored reads back as 10:00 on a machine at -03:00.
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
