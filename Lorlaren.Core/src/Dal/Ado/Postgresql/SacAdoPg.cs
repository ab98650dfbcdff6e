/*
 * Reads and writes sac rows in PostgreSQL through the connection held by the base class. Salvar
 * sends a whole Sac to the sp_sac stored procedure and reads the generated key back, while
 * Atender, Concluir and Cancelar each rewrite sac_status (plus the deposit or the form of service)
 * and Excluir deletes the row. Carregar and Listar both turn rows into objects through
 * DataReaderToClass, so every query must select the columns it reads. Listar builds its WHERE
 * clause from optional filters and, in Grade mode, joins product, person and deposit to fill
 * display names.
 */
namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Npgsql;
    using NpgsqlTypes;

    internal sealed class SacAdoPg : ClasseAdoPg, ISacAdo
    {
        public SacAdoPg(Conexao conexao) : base(conexao) { }
        /// <summary>
        /// Parameter names carry the leading underscore of the sp_sac arguments. sac.Cliente and
        /// sac.Produto are dereferenced for their Id, so both must be set, and DataHora is bound as
        /// its UTC instant for the timestamptz argument.
        /// </summary>
        public void Salvar(Sac sac)
        {
            using (var cmd = _Conexao.GetCommand("sp_sac"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_sac_id", NpgsqlDbType.Bigint, sac.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, sac.IdEmpresa);
                cmd.Parameters.AddWithValue("_sac_datahora", NpgsqlDbType.TimestampTz, sac.DataHora.UtcDateTime);
                // The enum is sent as its underlying number; Listar and DataReaderToClass use the
                // same number for sac_tipo.
                cmd.Parameters.AddWithValue("_sac_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(sac.Tipo));
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, sac.Cliente.Id);
                cmd.Parameters.AddWithValue("_produto_id", NpgsqlDbType.Bigint, sac.Produto.Id);
                cmd.Parameters.AddWithValue("_sac_lote", NpgsqlDbType.Varchar, sac.Lote);
                cmd.Parameters.AddWithValue("_sac_quantidade", NpgsqlDbType.Numeric, sac.Quantidade);
                cmd.Parameters.AddWithValue("_sac_motivo", NpgsqlDbType.Varchar, sac.Motivo);
                cmd.Parameters.AddWithValue("_sac_parecer", NpgsqlDbType.Varchar, sac.Parecer);
                // _id is an output-only parameter that the procedure fills with the row's key
                // after it runs.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;
                _Conexao.Execute(cmd);
                // The returned key goes through Funcoes.StrToLongDef with the current sac.Id as
                // its second argument, and the result is written back into the object.
                sac.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), sac.Id);
            }
        }
        /// <summary>
        /// Marks the row as Atendido and records the deposit in the same statement.
        /// </summary>
        public void Atender(long id, Deposito deposito)
        {
            using (var cmd = _Conexao.GetCommand("update sac set sac_status = @sac_status, deposito_id = @deposito_id where sac_id = @sac_id"))
            {
                cmd.Parameters.AddWithValue("sac_status", NpgsqlDbType.Smallint, Convert.ToInt32(SacStatus.Atendido));
                // A null deposit or one with Id 0 or less stores NULL. For example, with deposito
                // null, deposito?.Id is null and null > 0 is false, so DBNull.Value is bound.
                cmd.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, deposito?.Id > 0 ? (object)deposito.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("sac_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Sets the status to Concluido and stores the form of service. deposito_id is left as it
        /// is, so a deposit set by Atender stays.
        /// </summary>
        public void Concluir(long id, SacFormaAtendimento forma)
        {
            using (var cmd = _Conexao.GetCommand("update sac set sac_status = @sac_status, sac_formaatendimento = @sac_formaatendimento where sac_id = @sac_id"))
            {
                cmd.Parameters.AddWithValue("sac_status", NpgsqlDbType.Smallint, Convert.ToInt32(SacStatus.Concluido));
                cmd.Parameters.AddWithValue("sac_formaatendimento", NpgsqlDbType.Smallint, Convert.ToInt32(forma));
                cmd.Parameters.AddWithValue("sac_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Only sac_status changes. Nothing checks the current status, so any row with this id is
        /// updated.
        /// </summary>
        public void Cancelar(long id)
        {
            using (var cmd = _Conexao.GetCommand("update sac set sac_status = @sac_status where sac_id = @sac_id"))
            {
                cmd.Parameters.AddWithValue("sac_status", NpgsqlDbType.Smallint, Convert.ToInt32(SacStatus.Cancelado));
                cmd.Parameters.AddWithValue("sac_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Removes the row outright. An id that matches nothing runs without a visible effect here.
        /// </summary>
        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from sac where sac_id = @sac_id"))
            {
                cmd.Parameters.AddWithValue("sac_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Returns the first matching row mapped to a Sac, or null when the id matches none. The
        /// reader and the command are disposed on both paths by the using blocks.
        /// </summary>
        public Sac Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from sac where sac_id = @sac_id"))
            {
                cmd.Parameters.AddWithValue("sac_id", NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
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
        /// Any filter left null, or an entity with Id 0 or less, adds no condition. With carga
        /// other than Grade, only the sac columns are read, and the related objects carry just
        /// their Id.
        /// </summary>
        public List<Sac> Listar(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, SacTipo? tipo, SacStatus? status, SacFormaAtendimento? formaatendimento, Pessoa pessoa, Deposito deposito, Produto produto, CargaBusca carga)
        {
            List<Sac> list = new List<Sac>();

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select * from sac");
            // Grade replaces the plain select. The inner joins drop any sac row whose product or
            // person has no match, while the left join keeps rows without a deposit.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select sac.*, pessoa.pessoa_razaosocial, deposito.deposito_nome,");
                sql.AppendLine("produto.produto_nome from sac");
                sql.AppendLine("inner join produto  on produto.produto_id   = sac.produto_id");
                sql.AppendLine("inner join pessoa   on pessoa.pessoa_id     = sac.pessoa_id");
                sql.AppendLine("left join deposito on deposito.deposito_id = sac.deposito_id");
            }
            // The constant-true clause lets every later filter start with "and" whatever the
            // combination of filters.
            sql.AppendLine("where 1 = 1");
            if (empresa?.Id > 0)
            {
                sql.AppendLine("and sac.empresa_id = @empresa_id");
            }
            // With both dates, between includes both ends. With only one, the range is open on the
            // other side.
            if (datai.HasValue && dataf.HasValue)
            {
                sql.AppendLine("and sac.sac_datahora between @datai and @dataf");
            }
            else if (datai.HasValue)
            {
                sql.AppendLine("and sac.sac_datahora >= @datai");
            }
            else if (dataf.HasValue)
            {
                sql.AppendLine("and sac.sac_datahora <= @dataf");
            }
            if (tipo.HasValue)
            {
                sql.AppendLine("and sac.sac_tipo = @sac_tipo");
            }
            if (status.HasValue)
            {
                sql.AppendLine("and sac.sac_status = @sac_status");
            }
            if (formaatendimento.HasValue)
            {
                sql.AppendLine("and sac.sac_formaatendimento = @sac_formaatendimento");
            }
            if (pessoa?.Id > 0)
            {
                sql.AppendLine("and sac.pessoa_id = @pessoa_id");
            }
            if (produto?.Id > 0)
            {
                sql.AppendLine("and sac.produto_id = @produto_id ");
            }
            if (deposito?.Id > 0)
            {
                sql.AppendLine("and sac.deposito_id = @deposito_id ");
            }
            // Each parameter below is added under the same condition as its clause above. A change
            // to one condition must be mirrored in the other, or a placeholder is left unbound.
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                if (empresa?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                }
                // datai is bound whenever it has a value, which covers the between branch and the
                // lower-bound branch alike.
                if (datai.HasValue)
                {
                    cmd.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                }
                if (dataf.HasValue)
                {
                    cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                }
                if (tipo.HasValue)
                {
                    // Convert.ToInt32 unboxes the nullable enum to its number. This is only
                    // reached when tipo has a value.
                    cmd.Parameters.AddWithValue("sac_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(tipo));
                }
                if (status.HasValue)
                {
                    cmd.Parameters.AddWithValue("sac_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));
                }
                if (formaatendimento.HasValue)
                {
                    cmd.Parameters.AddWithValue("sac_formaatendimento", NpgsqlDbType.Smallint, Convert.ToInt32(formaatendimento));
                }
                if (pessoa?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, pessoa.Id);
                }
                if (produto?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
                }
                if (deposito?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, deposito.Id);
                }
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        Sac sac = DataReaderToClass(reader);

                        // DataReaderToClass creates Produto and Cliente holding just their Id, so
                        // the joined names are copied in here. These columns exist only in the
                        // Grade query.
                        if (carga == CargaBusca.Grade)
                        {
                            sac.Produto.Nome = reader["produto_nome"].ToString();
                            sac.Cliente.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            // The deposit name is read only when the row has a deposit. Otherwise
                            // Deposito is null and the left-joined name is absent.
                            if (sac.Deposito?.Id > 0)
                            {
                                sac.Deposito.Nome = reader["deposito_nome"].ToString();
                            }
                        }
                        list.Add(sac);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Every column is read via ToString and parsed again. DataHora is converted to local time
        /// and then to a DateTimeOffset with the local offset. The two nullable columns,
        /// sac_formaatendimento and deposito_id, are tested with Funcoes.IsNull, and the field
        /// stays null when the test fails.
        /// </summary>
        private Sac DataReaderToClass(IDataReader reader)
        {
            return new Sac()
            {
                Id = long.Parse(reader["sac_id"].ToString()),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                DataHora = (DateTimeOffset)Convert.ToDateTime(reader["sac_datahora"]).ToLocalTime(),
                Tipo = (SacTipo)int.Parse(reader["sac_tipo"].ToString()),
                Cliente = new Pessoa() { Id = long.Parse(reader["pessoa_id"].ToString()) },
                Produto = new Produto() { Id = long.Parse(reader["produto_id"].ToString()) },
                FormaAtendimento = !Funcoes.IsNull(reader["sac_formaatendimento"].ToString()) ? (SacFormaAtendimento?)int.Parse(reader["sac_formaatendimento"].ToString()) : default(SacFormaAtendimento?),
                Deposito = !Funcoes.IsNull(reader["deposito_id"].ToString()) ? new Deposito { Id = int.Parse(reader["deposito_id"].ToString()) } : null,
                Lote = reader["sac_lote"].ToString(),
                Quantidade = decimal.Parse(reader["sac_quantidade"].ToString()),
                Motivo = reader["sac_motivo"].ToString(),
                Parecer = reader["sac_parecer"].ToString(),
                Status = (SacStatus) int.Parse(reader["sac_status"].ToString()),
            };
        }
    }
}
