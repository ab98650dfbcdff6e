/*
 * Persists a person's commission entries in the PostgreSQL table pessoacomissao and reads them
 * back as PessoaComissao objects. Writes go through the sp_pessoacomissao stored procedure and
 * deletes through a plain delete. Every read passes its rows through DataReaderToClass, so the
 * mapping from columns to properties lives in one place. Salvar never sends the running balance
 * column pessoacomissao_saldo. GetSaldo and DataReaderToClass read that column, while
 * CalcularSaldo only calls the database function sp_pessoacomissao_calcular for a person and a
 * starting day. Listar builds its SQL text and its parameter list under the same conditions, so
 * the two must be changed together.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    sealed class PessoaComissaoAdoPg : ClasseAdoPg, IPessoaComissaoAdo
    {
        public PessoaComissaoAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Passes the current Id to the procedure and copies the _id output back into comissao.Id
        /// through StrToLongDef, with the old Id as the default value. comissao.Pessoa must be
        /// non-null because its Id is read directly.
        /// </summary>
        public void Salvar(PessoaComissao comissao)
        {
            using (var cmd = _Conexao.GetCommand("sp_pessoacomissao"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_pessoacomissao_id", NpgsqlTypes.NpgsqlDbType.Bigint, comissao.Id);
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, comissao.Pessoa.Id);
                // A missing Fatura, or one with Id 0 or less, is sent as DBNull, because the
                // lifted comparison null > 0 is false. For example, Fatura.Id = 0 sends DBNull and
                // Fatura.Id = 7 sends 7.
                cmd.Parameters.AddWithValue("_fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, comissao.Fatura?.Id > 0 ? comissao.Fatura.Id : (object)DBNull.Value);
                // The company id is taken from the Devolucao, not the Fatura. It is sent only when
                // a devolucao with a positive Id is present, so _empresa_id and _devolucao_id are
                // either both set or both null, as the composite join in Listar expects.
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, comissao.Devolucao?.Id > 0 ? comissao.Devolucao.IdEmpresa : (object)DBNull.Value);
                cmd.Parameters.AddWithValue("_devolucao_id", NpgsqlTypes.NpgsqlDbType.Bigint, comissao.Devolucao?.Id > 0 ? comissao.Devolucao.Id : (object)DBNull.Value);
                // The timestamp is sent as UTC, and DataReaderToClass converts it back to local
                // time on read.
                cmd.Parameters.AddWithValue("_pessoacomissao_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, comissao.DataHora.UtcDateTime);
                cmd.Parameters.AddWithValue("_pessoacomissao_origem", NpgsqlTypes.NpgsqlDbType.Varchar, comissao.Origem);
                cmd.Parameters.AddWithValue("_pessoacomissao_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, comissao.Descricao);
                cmd.Parameters.AddWithValue("_pessoacomissao_valor", NpgsqlTypes.NpgsqlDbType.Numeric, comissao.Valor);
                // This output parameter receives the row id from the procedure after Execute.
                cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;
                _Conexao.Execute(cmd);
                comissao.Id = cmd.Parameters["_id"].Value.ToString().StrToLongDef(comissao.Id);
            }
        }
        /// <summary>
        /// Deletes by primary key, and does nothing visible when no row has that id.
        /// </summary>
        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from pessoacomissao where pessoacomissao_id = @pessoacomissao_id"))
            {
                cmd.Parameters.AddWithValue("pessoacomissao_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Only the calendar date of diaInicio is passed, so a value of 15:30 on a given day sends
        /// that day at midnight. What gets recalculated is decided inside the database function.
        /// </summary>
        public void CalcularSaldo(Pessoa pessoa, DateTime diaInicio)
        {
            using (var cmd = _Conexao.GetCommand("select sp_pessoacomissao_calcular(@pessoa_id, @dia)"))
            {
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                cmd.Parameters.AddWithValue("dia", NpgsqlTypes.NpgsqlDbType.Date, diaInicio.Date);
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Returns the saldo of the latest entry at or before datahora, with ties on the same
        /// instant broken by the higher id. For example, entries 10 and 12 both at 09:00 give the
        /// saldo of 12. When there is no such entry, the result is zero.
        /// </summary>
        public decimal GetSaldo(Pessoa pessoa, DateTimeOffset datahora)
        {
            using (var cmd = _Conexao.GetCommand("select pessoacomissao_saldo from pessoacomissao where pessoa_id = @pessoa_id and pessoacomissao_datahora <= @datahora order by pessoacomissao_datahora desc, pessoacomissao_id desc limit 1"))
            {
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                cmd.Parameters.AddWithValue("datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, datahora.UtcDateTime);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                        return decimal.Parse(reader["pessoacomissao_saldo"].ToString());
                }
            }
            return decimal.Zero;
        }
        /// <summary>
        /// Returns null when no row has that id.
        /// </summary>
        public PessoaComissao Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from pessoacomissao where pessoacomissao_id = @pessoacomissao_id"))
            {
                cmd.Parameters.AddWithValue("pessoacomissao_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }
            return null;
        }
        /// <summary>
        /// Each filter is appended only when its argument is usable. Null objects and ids of 0 or
        /// less are ignored, and the Grade load adds joins so that names come back with each row.
        /// </summary>
        public List<PessoaComissao> Listar(Pessoa pessoa, DateTimeOffset? datai, DateTimeOffset? dataf, Fatura fatura, Devolucao devolucao, string origem, string descricao, Empresa empresa, GrupoPessoa grupopessoa, CargaBusca carga)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select * from pessoacomissao");
            // Grade replaces the plain select. The inner join on p1 drops entries whose person row
            // is missing, while the left joins keep entries with no fatura or devolucao and leave
            // their cliente columns null.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select pessoacomissao.*,");
                sql.AppendLine("  p1.pessoa_razaosocial as comissionado_razao, p1.pessoa_nomefantasia as comissionado_fantasia,");
                sql.AppendLine("  p2.pessoa_razaosocial as cliente1_razao, p2.pessoa_nomefantasia as cliente1_fantasia,");
                sql.AppendLine("  p3.pessoa_razaosocial as cliente2_razao, p3.pessoa_nomefantasia as cliente2_fantasia");
                sql.AppendLine("from pessoacomissao");
                sql.AppendLine("inner join pessoa p1 on p1.pessoa_id = pessoacomissao.pessoa_id");
                sql.AppendLine("left join fatura on fatura.fatura_id = pessoacomissao.fatura_id");
                sql.AppendLine("left join pessoa p2 on p2.pessoa_id = fatura.pessoa_id");
                // A devolucao is matched on the pair empresa_id and devolucao_id, which is the
                // same pair Salvar writes.
                sql.AppendLine("left join devolucao on devolucao.empresa_id = pessoacomissao.empresa_id and devolucao.devolucao_id = pessoacomissao.devolucao_id");
                sql.AppendLine("left join pessoa p3 on p3.pessoa_id = devolucao.pessoa_id");
            }
            // This always-true condition lets every optional filter start with "and".
            sql.AppendLine("where 1 = 1");
            if (pessoa?.Id > 0)
                sql.AppendLine("and pessoacomissao.pessoa_id = @pessoa_id");
            // Two bounds give an inclusive between. A single bound gives an open-ended comparison,
            // so passing only datai = 1 March returns entries from 1 March onward.
            if ((datai != null) && (dataf != null))
                sql.AppendLine("and pessoacomissao.pessoacomissao_datahora between @datai and @dataf");
            else if (datai != null)
                sql.AppendLine("and pessoacomissao.pessoacomissao_datahora >= @datai");
            else if (dataf != null)
                sql.AppendLine("and pessoacomissao.pessoacomissao_datahora <= @dataf");
            if (fatura?.Id > 0)
                sql.AppendLine("and pessoacomissao.fatura_id = @fatura_id");
            if (devolucao?.Id > 0)
                sql.AppendLine("and pessoacomissao.empresa_id = @empresa_id and pessoacomissao.devolucao_id = @devolucao_id");
            // ilike makes the match case-insensitive, and both sides pass through f_unaccent. No
            // wildcards are added here, so a partial match needs % in the caller's text.
            if (!origem.IsNull())
                sql.AppendLine("and f_unaccent(pessoacomissao.pessoacomissao_origem) ilike f_unaccent(@pessoacomissao_origem)");
            if (!descricao.IsNull())
                sql.AppendLine("and f_unaccent(pessoacomissao.pessoacomissao_descricao) ilike f_unaccent(@pessoacomissao_descricao)");
            // The company filter works through the commissioned person: only entries whose person
            // has pessoa_empresacomissao equal to empresa.Id remain.
            if (empresa?.Id > 0)
                sql.AppendLine("and exists (select 1 from pessoa pe where pe.pessoa_id = pessoacomissao.pessoa_id and pe.pessoa_empresacomissao = @pessoa_empresacomissao)");
            // Rows are grouped by person, then ordered by time with id as the tiebreak, which is
            // the same ordering GetSaldo uses to pick the latest entry.
            sql.AppendLine("order by pessoacomissao.pessoa_id, pessoacomissao.pessoacomissao_datahora, pessoacomissao.pessoacomissao_id");
            List<PessoaComissao> lista = new List<PessoaComissao>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                // Each parameter is added under exactly the condition that put its placeholder in
                // the SQL. If a guard changes on one side only, a placeholder is left unbound and
                // the command fails.
                if (pessoa?.Id > 0)
                    cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                if (datai != null)
                    cmd.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                if (dataf != null)
                    cmd.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (fatura?.Id > 0)
                    cmd.Parameters.AddWithValue("fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Id);
                if (devolucao?.Id > 0)
                {
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, devolucao.IdEmpresa);
                    cmd.Parameters.AddWithValue("devolucao_id", NpgsqlTypes.NpgsqlDbType.Bigint, devolucao.Id);
                }
                if (!origem.IsNull())
                    cmd.Parameters.AddWithValue("pessoacomissao_origem", NpgsqlTypes.NpgsqlDbType.Varchar, origem);
                if (!descricao.IsNull())
                    cmd.Parameters.AddWithValue("pessoacomissao_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, descricao);
                if (empresa?.Id > 0)
                    cmd.Parameters.AddWithValue("pessoa_empresacomissao", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        PessoaComissao c = DataReaderToClass(reader);
                        // Names are copied only for Grade, because only that query selects the
                        // aliased columns.
                        if (carga == CargaBusca.Grade)
                        {
                            c.Pessoa.RazaoSocial = reader["comissionado_razao"].ToString();
                            c.Pessoa.NomeFantasia = reader["comissionado_fantasia"].ToString();
                            // DataReaderToClass creates Fatura and Devolucao only when their ids
                            // are present, and the nested Pessoa and Cliente are dereferenced
                            // directly.
                            if (c.Fatura?.Id > 0)
                            {
                                c.Fatura.Pessoa.RazaoSocial = reader["cliente1_razao"].ToString();
                                c.Fatura.Pessoa.NomeFantasia = reader["cliente1_fantasia"].ToString();
                            }
                            if (c.Devolucao?.Id > 0)
                            {
                                c.Devolucao.Cliente.RazaoSocial = reader["cliente2_razao"].ToString();
                                c.Devolucao.Cliente.NomeFantasia = reader["cliente2_fantasia"].ToString();
                            }
                        }
                        lista.Add(c);
                    }
                }
            }
            return lista;
        }
        /// <summary>
        /// Picks the entry with the highest id, not the latest datahora, so a back-dated entry that
        /// was saved last is still returned. Returns null when the person has no entries.
        /// </summary>
        public PessoaComissao Ultima(Pessoa comissionado)
        {
            using (var cmd = _Conexao.GetCommand("select * from pessoacomissao where pessoa_id = @pessoa_id order by pessoacomissao_id desc limit 1"))
            {
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, comissionado.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// Maps one row. A null fatura_id leaves Fatura null, a null devolucao_id leaves Devolucao
        /// null, and empresa_id is parsed only together with devolucao_id. The id, pessoa, valor
        /// and saldo columns use plain Parse calls, so they must be non-null.
        /// </summary>
        PessoaComissao DataReaderToClass(DbDataReader reader)
        {
            PessoaComissao comissao = new PessoaComissao()
            {
                Id = long.Parse(reader["pessoacomissao_id"].ToString()),
                Pessoa = new Pessoa() { Id = long.Parse(reader["pessoa_id"].ToString()) },
                Fatura = !reader["fatura_id"].ToString().IsNull() ? new Fatura() { Id = long.Parse(reader["fatura_id"].ToString()) } : null,
                Devolucao = !reader["devolucao_id"].ToString().IsNull() ? new Devolucao() { Id = long.Parse(reader["devolucao_id"].ToString()),  IdEmpresa = int.Parse(reader["empresa_id"].ToString()) } : null,
                DataHora = ((DateTimeOffset)Convert.ToDateTime(reader["pessoacomissao_datahora"]).ToLocalTime()),
                Origem = reader["pessoacomissao_origem"].ToString(),
                Descricao = reader["pessoacomissao_descricao"].ToString(),
                Valor = decimal.Parse(reader["pessoacomissao_valor"].ToString()),
                Saldo = decimal.Parse(reader["pessoacomissao_saldo"].ToString()),
            };
            return comissao;
        }
    }
}
