/*
 * Stores and queries dfe_nfensu rows for a company. Salvar writes through the sp_dfe_nfensu
 * procedure and copies the id it returns into the object, IgnorarNsu changes only the ignored
 * flag, Listar builds a filtered query from whichever arguments are present, and Ultimo fetches
 * the company's row with the highest NSU. Every read goes through DataReaderToClass, which
 * reverses the conversions made on save: booleans as 1 or 0, timestamps in UTC, enums as small
 * integers and absent optional values as NULL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeNfeNsuAdoPg : ClasseAdoPg, IDfeNfeNsuAdo
    {
        public DfeNfeNsuAdoPg(Conexao conexao) : base(conexao)
        {

        }

        /// <summary>
        /// Saves a row through the procedure, then reads the _id output back into dfensu.Id so the
        /// caller's object carries the database id afterwards.
        /// </summary>
        public void Salvar(DfeNfeNsu dfensu)
        {
            using (var cmd = _Conexao.GetCommand("sp_dfe_nfensu"))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_dfenfensu_id", NpgsqlDbType.Bigint, dfensu.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, dfensu.IdEmpresa);
                cmd.Parameters.AddWithValue("_dfenfensu_nsu", NpgsqlDbType.Bigint, dfensu.Nsu);
                // The offset is converted to UTC before binding as TimestampTz; DataReaderToClass
                // turns it back into local time on load.
                cmd.Parameters.AddWithValue("_dfenfensu_datahoraconsulta", NpgsqlDbType.TimestampTz, dfensu.DataHoraConsulta.UtcDateTime);
                // Booleans are stored as 1 or 0 in a Smallint column.
                cmd.Parameters.AddWithValue("_dfenfensu_isnfe", NpgsqlDbType.Smallint, dfensu.IsNfe ? 1 : 0);
                
                // Optional text is sent as DBNull when Funcoes reports it as null, so the column
                // gets NULL; the cast to object lets both branches of the conditional share one
                // type.
                cmd.Parameters.AddWithValue("_dfenfensu_descricao", NpgsqlDbType.Varchar, Funcoes.IsNotNull(dfensu.Descricao) ? (object) dfensu.Descricao : DBNull.Value);
                cmd.Parameters.AddWithValue("_dfenfensu_emitentecnpj", NpgsqlDbType.Varchar, !Funcoes.IsNull(dfensu.EmitenteCnpj) ? (object) dfensu.EmitenteCnpj : DBNull.Value);
                cmd.Parameters.AddWithValue("_dfenfensu_emitenterazaosocial", NpgsqlDbType.Varchar, !Funcoes.IsNull(dfensu.EmienteRazaoSocial) ? (object) dfensu.EmienteRazaoSocial : DBNull.Value);
                cmd.Parameters.AddWithValue("_dfenfensu_nfechave", NpgsqlDbType.Varchar, !Funcoes.IsNull(dfensu.NfeChave) ? (object) dfensu.NfeChave : DBNull.Value);
                
                // Nullable number, issue date, value and status follow the same rule, with no
                // value becoming DBNull. NfeEmissao keeps only its Date part, so an issue at 15:30
                // is stored as just that day.
                cmd.Parameters.AddWithValue("_dfenfensu_nfenumero", NpgsqlDbType.Bigint, dfensu.NfeNumero.HasValue ? (object) dfensu.NfeNumero.Value : DBNull.Value);
                cmd.Parameters.AddWithValue("_dfenfensu_nfeemissao", NpgsqlDbType.Date, dfensu.NfeEmissao.HasValue ? (object) dfensu.NfeEmissao.Value.Date : DBNull.Value);
                cmd.Parameters.AddWithValue("_dfenfensu_nfevalor", NpgsqlDbType.Numeric, dfensu.NfeValor.HasValue ? (object) dfensu.NfeValor.Value : DBNull.Value);
                cmd.Parameters.AddWithValue("_dfenfensu_nfesituacao", NpgsqlDbType.Smallint, dfensu.NfeSituacao.HasValue ? (object) Convert.ToInt32(dfensu.NfeSituacao.Value) : DBNull.Value);
                
                // The procedure's _id result arrives through this output parameter, which is
                // declared without a value.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;
                
                _Conexao.Execute(cmd);

                // The output is converted to text and passed to StrToLongDef with the current Id
                // as its default argument.
                dfensu.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), dfensu.Id);
            }
        }

        /// <summary>
        /// Writes only dfenfensu_isignorado for the row matching dfensu.Id, so the object must
        /// already have been saved; with an unknown Id no row is updated. Salvar never sends this
        /// flag.
        /// </summary>
        public void IgnorarNsu(DfeNfeNsu dfensu)
        {
            using (var cmd = _Conexao.GetCommand("update dfe_nfensu set dfenfensu_isignorado = @dfenfensu_isignorado where dfenfensu_id = @dfenfensu_id"))
            {                
                cmd.Parameters.AddWithValue("dfenfensu_isignorado", NpgsqlDbType.Smallint, dfensu.IsIgnorado ? 1 : 0);
                cmd.Parameters.AddWithValue("dfenfensu_id", NpgsqlDbType.Bigint, dfensu.Id);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Every filter is optional: a chave that Funcoes.IsNull rejects, a null company or one
        /// with Id 0 or less, and null dates or situacao each drop their condition, so passing none
        /// of them returns every row.
        /// </summary>
        public List<DfeNfeNsu> Listar(string chave, Empresa empresa, DfeNsuSituacao? situacao, DateTimeOffset? datai, DateTimeOffset? dataf, DateTimeOffset? datanfei, DateTimeOffset? datanfef)
        {
            var sql = new StringBuilder();

            sql.AppendLine("select * from dfe_nfensu");
            // where 1 = 1 lets each filter below begin with and, whatever combination is present.
            sql.AppendLine("where 1 = 1");

            if (!Funcoes.IsNull(chave))
                sql.AppendLine("and dfenfensu_nfechave = @dfenfensu_nfechave");

            // empresa?.Id > 0 is false both when empresa is null and when its Id is 0 or less,
            // because a lifted comparison with null yields false.
            if (empresa?.Id > 0)
                sql.AppendLine("and empresa_id = @empresa_id");

            // Each pair of bounds picks one of three forms: with both, between includes both ends;
            // with one, an open-ended comparison. For example, datai set and dataf null yields
            // dfenfensu_datahoraconsulta >= @datai.
            if (datai.HasValue && dataf.HasValue)
                sql.AppendLine("and dfenfensu_datahoraconsulta between @datai and @dataf");
            else if (datai.HasValue)
                sql.AppendLine("and dfenfensu_datahoraconsulta >= @datai");
            else if (dataf.HasValue)
                sql.AppendLine("and dfenfensu_datahoraconsulta <= @dataf");

            if (datanfei.HasValue && datanfef.HasValue)
                sql.AppendLine("and dfenfensu_nfeemissao between @datanfei and @datanfef");
            else if (datanfei.HasValue)
                sql.AppendLine("and dfenfensu_nfeemissao >= @datanfei");
            else if (datanfef.HasValue)
                sql.AppendLine("and dfenfensu_nfeemissao <= @datanfef");

            if (situacao.HasValue)
                sql.AppendLine("and dfenfensu_nfesituacao = @dfenfensu_nfesituacao");

            var retorno = new List<DfeNfeNsu>();

            // Parameters are added under the same conditions as the text above; every placeholder
            // in the SQL needs a matching parameter, so changing one side means changing the
            // other.
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                if (!Funcoes.IsNull(chave))
                    cmd.Parameters.AddWithValue("dfenfensu_nfechave", NpgsqlDbType.Varchar, chave);

                if (empresa?.Id > 0)
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                // Date bounds are sent as UTC TimestampTz values, the same form Salvar uses for
                // the query time.
                if (datai.HasValue)
                    cmd.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);

                if (dataf.HasValue)
                    cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);

                if (datanfei.HasValue)
                    cmd.Parameters.AddWithValue("datanfei", NpgsqlDbType.TimestampTz, datanfei.Value.UtcDateTime);

                if (datanfef.HasValue)
                    cmd.Parameters.AddWithValue("datanfef", NpgsqlDbType.TimestampTz, datanfef.Value.UtcDateTime);

                if (situacao.HasValue)
                    cmd.Parameters.AddWithValue("dfenfensu_nfesituacao", NpgsqlDbType.Smallint, Convert.ToInt32(situacao.Value));

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        retorno.Add(DataReaderToClass(reader));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Returns the company's row with the highest NSU, or null when it has none; empresa must
        /// not be null, since its Id is read directly.
        /// </summary>
        public DfeNfeNsu Ultimo(Empresa empresa)
        {
            using (var cmd = _Conexao.GetCommand("select * from dfe_nfensu where empresa_id = @empresa_id order by dfenfensu_nsu desc limit 1"))
            {
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds a DfeNfeNsu from the current row. Optional columns arrive as DBNull, whose
        /// ToString is an empty string, and the Funcoes.IsNull check on that text chooses between
        /// parsing and null. Required numeric columns are parsed directly and so must hold a value.
        /// The query time, stored in UTC, is converted to local time, and each 1/0 flag becomes
        /// true only when it equals 1.
        /// </summary>
        private DfeNfeNsu DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            return new DfeNfeNsu
            {
                Id = long.Parse(reader["dfenfensu_id"].ToString()),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Nsu = long.Parse(reader["dfenfensu_nsu"].ToString()),
                DataHoraConsulta = Convert.ToDateTime(reader["dfenfensu_datahoraconsulta"]).ToLocalTime(),
                IsNfe = short.Parse(reader["dfenfensu_isnfe"].ToString()) == 1,
                Descricao = reader["dfenfensu_descricao"].ToString(),
                EmitenteCnpj = reader["dfenfensu_emitentecnpj"].ToString(),
                EmienteRazaoSocial = reader["dfenfensu_emitenterazaosocial"].ToString(),
                NfeChave = reader["dfenfensu_nfechave"].ToString(),
                NfeNumero = !Funcoes.IsNull(reader["dfenfensu_nfenumero"].ToString()) ? long.Parse(reader["dfenfensu_nfenumero"].ToString()) : (long?) null,
                NfeEmissao = !Funcoes.IsNull(reader["dfenfensu_nfeemissao"].ToString()) ? DateTime.Parse(reader["dfenfensu_nfeemissao"].ToString()) : (DateTimeOffset?) null,
                NfeValor = !Funcoes.IsNull(reader["dfenfensu_nfevalor"].ToString()) ? decimal.Parse(reader["dfenfensu_nfevalor"].ToString()) : (decimal?) null,
                NfeSituacao = !Funcoes.IsNull(reader["dfenfensu_nfesituacao"].ToString()) ? (DfeNsuSituacao) short.Parse(reader["dfenfensu_nfesituacao"].ToString()) : (DfeNsuSituacao?) null,
                IsIgnorado = short.Parse(reader["dfenfensu_isignorado"].ToString()) == 1
            };          

        }
    }
}
