/*
 * Stores and queries cheque rows in PostgreSQL, with each method building one command, running it
 * through _Conexao and disposing it. Salvar hands the whole cheque to the sp_cheque stored
 * procedure and copies the returned key back onto the object. Each Alterar method updates one
 * column of an existing row, matched by cheque_id. Carregar and Listar read rows back, and both
 * turn each row into a Cheque through DataReaderToClass, so the column names used there must match
 * what the selects return. Timestamps are written as UTC and converted to local time when read.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ChequeAdoPg : ClasseAdoPg, IChequeAdo
    {
        public ChequeAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        /// <summary>
        /// Sends every stored field of the cheque to sp_cheque except the status and the baixa,
        /// devolução and compensado timestamps, which only the Alterar methods write.
        /// CaixaLocalizacao, Pessoa and PlanoConta must be non-null, since their Id is read here.
        /// </summary>
        public void Salvar(Cheque cheque)
        {
            using (var cmd = _Conexao.GetCommand("sp_cheque"))
            {
                // StoredProcedure makes Npgsql call sp_cheque by name with the named parameters,
                // instead of running the text as a SQL statement.
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_cheque_id", NpgsqlDbType.Bigint, cheque.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, cheque.IdEmpresa);
                cmd.Parameters.AddWithValue("_conta_localizacao", NpgsqlDbType.Integer, cheque.CaixaLocalizacao.Id);
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, cheque.Pessoa.Id);
                // Lancamento is sent as its UTC DateTime, and DataReaderToClass applies
                // ToLocalTime on read. For example, 10:00 at -03:00 is stored as 13:00 UTC and
                // comes back as the same instant in the machine's local zone.
                cmd.Parameters.AddWithValue("_cheque_lancamento", NpgsqlDbType.TimestampTz, cheque.Lancamento.UtcDateTime);
                cmd.Parameters.AddWithValue("_cheque_datacheque", NpgsqlDbType.Date, cheque.DataCheque);
                cmd.Parameters.AddWithValue("_cheque_vencimento", NpgsqlDbType.Date, cheque.Vencimento);
                // Only true becomes 1, and any other value becomes 0. This matches
                // DataReaderToClass, which treats only a stored 1 as fiscal.
                cmd.Parameters.AddWithValue("_cheque_isfiscal", NpgsqlDbType.Smallint, cheque.IsFiscal == true ? 1 : 0);
                cmd.Parameters.AddWithValue("_planoconta_id", NpgsqlDbType.Integer, cheque.PlanoConta.Id);
                cmd.Parameters.AddWithValue("_cheque_valor", NpgsqlDbType.Numeric, cheque.Valor);
                cmd.Parameters.AddWithValue("_cheque_banconumero", NpgsqlDbType.Varchar, cheque.BancoNumero);
                cmd.Parameters.AddWithValue("_cheque_agencia", NpgsqlDbType.Varchar, cheque.Agencia);
                cmd.Parameters.AddWithValue("_cheque_numeroconta", NpgsqlDbType.Varchar, cheque.NumeroConta);
                cmd.Parameters.AddWithValue("_cheque_titularnome", NpgsqlDbType.Varchar, cheque.TitularNome);
                cmd.Parameters.AddWithValue("_cheque_titularcpfcnpj", NpgsqlDbType.Varchar, cheque.TitularCnpj);
                cmd.Parameters.AddWithValue("_cheque_numero", NpgsqlDbType.Varchar, cheque.Numero);
                cmd.Parameters.AddWithValue("_cheque_observacao", NpgsqlDbType.Varchar, cheque.Observacao);
                // _id is registered without a value and marked as output, so the key the procedure
                // returns can be read after Execute.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(cmd);

                // The output is read as text and passed to StrToLongDef with the current Id as the
                // second argument. The result is written back onto the cheque, so the caller's
                // object carries the key the procedure reported.
                cheque.Id = cmd.Parameters["_id"].Value.ToString().StrToLongDef(cheque.Id);
            }
        }

        /// <summary>
        /// Convert.ToInt32 turns the StatusCheque into its underlying number for the smallint
        /// column. DataReaderToClass casts that number back to StatusCheque on read.
        /// </summary>
        public void AlterarStatus(long id, StatusCheque status)
        {
            using (var cmd = _Conexao.GetCommand("update cheque set cheque_status = @cheque_status where cheque_id = @cheque_id"))
            {
                cmd.Parameters.AddWithValue("cheque_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));
                cmd.Parameters.AddWithValue("cheque_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// A null datahora sends DBNull and clears cheque_datahorabaixa; any other value is stored
        /// in its UTC form. The (object) cast gives both branches of the conditional a single type.
        /// </summary>
        public void AlterarDataHoraBaixa(long id, DateTimeOffset? datahora)
        {
            using (var cmd = _Conexao.GetCommand("update cheque set cheque_datahorabaixa = @cheque_datahorabaixa where cheque_id = @cheque_id"))
            {
                cmd.Parameters.AddWithValue("cheque_datahorabaixa", NpgsqlDbType.TimestampTz, datahora == null ? DBNull.Value : (object)datahora.Value.UtcDateTime);
                cmd.Parameters.AddWithValue("cheque_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Follows the same rule as AlterarDataHoraBaixa for cheque_datahoradevolucao: null clears
        /// the column, and any other value is stored as UTC.
        /// </summary>
        public void AlterarDataHoraDevolucao(long id, DateTimeOffset? datahora)
        {
            using (var cmd = _Conexao.GetCommand("update cheque set cheque_datahoradevolucao = @cheque_datahoradevolucao where cheque_id = @cheque_id"))
            {
                cmd.Parameters.AddWithValue("cheque_datahoradevolucao", NpgsqlDbType.TimestampTz, datahora == null ? DBNull.Value : (object)datahora.Value.UtcDateTime);
                cmd.Parameters.AddWithValue("cheque_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Follows the same rule for cheque_datahoracompensado: passing null clears the column.
        /// </summary>
        public void AlterarDataHoraCompensado(long id, DateTimeOffset? datahora)
        {
            using (var cmd = _Conexao.GetCommand("update cheque set cheque_datahoracompensado = @cheque_datahoracompensado where cheque_id = @cheque_id"))
            {
                cmd.Parameters.AddWithValue("cheque_datahoracompensado", NpgsqlDbType.TimestampTz, datahora == null ? DBNull.Value : (object)datahora.Value.UtcDateTime);
                cmd.Parameters.AddWithValue("cheque_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Moves the cheque by writing destino.Id into conta_localizacao, so destino must be
        /// non-null.
        /// </summary>
        public void AlterarLocalizacao(long id, Conta destino)
        {
            using (var cmd = _Conexao.GetCommand("update cheque set conta_localizacao = @conta_localizacao where cheque_id = @cheque_id"))
            {
                cmd.Parameters.AddWithValue("conta_localizacao", NpgsqlDbType.Integer, destino.Id);
                cmd.Parameters.AddWithValue("cheque_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from cheque where cheque_id = @cheque_id"))
            {
                cmd.Parameters.AddWithValue("cheque_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the matching row built by DataReaderToClass, or null when no row has this id.
        /// Pessoa, CaixaLocalizacao and PlanoConta carry only their Id.
        /// </summary>
        public Cheque Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from cheque where cheque_id = @cheque_id"))
            {
                cmd.Parameters.AddWithValue("cheque_id", NpgsqlDbType.Bigint, id);
                using (var dr = _Conexao.ExecuteReader(cmd))
                {
                    if (dr.Read())
                    {
                        return DataReaderToClass(dr);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one select whose where clause holds only the filters that were given, then binds
        /// a parameter for each of them. Entity filters apply only when the object is non-null and
        /// its Id is above 0, since a null object makes ?.Id &gt; 0 false. String filters apply
        /// only when IsNull() returns false. Each pair of date bounds becomes a between, a &gt;= or
        /// a &lt;=, depending on which ends are set. The tests in the SQL block and in the
        /// parameter block must stay identical, or a placeholder would be left unbound.
        /// </summary>
        public List<Cheque> Listar(Empresa empresa, Pessoa pessoa, StatusCheque? status, PlanoConta plano, Conta caixalocalizacao, string titularNome, string titularCnpj, string banco, string agencia, string conta, string numeroCheque, string observacao, DateTimeOffset? lancamentoDataI, DateTimeOffset? lancamentoDataF, DateTime? datachequeDataI, DateTime? datachequeDataF, DateTime? vencimentoDataI, DateTime? vencimentoDataF, DateTimeOffset? datahorabaixaDataI, DateTimeOffset? datahorabaixaDataF, DateTimeOffset? datahoracompensadoDataI, DateTimeOffset? datahoracompensadoDataF, CargaBusca carga)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select cheque.* from cheque");
            // The Grade load replaces the select with one that also returns the person's names and
            // the account name. The inner joins leave out any cheque whose pessoa_id or
            // conta_localizacao has no matching row.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select cheque.*, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia, conta.conta_nome from cheque");
                sql.AppendLine("inner join pessoa on pessoa.pessoa_id = cheque.pessoa_id");
                sql.AppendLine("inner join conta on conta.conta_id = cheque.conta_localizacao");
            }
            // where 1 = 1 is always true, which lets every optional filter below start with "and"
            // whether or not another filter came before it.
            sql.AppendLine("where 1 = 1");
            if (empresa?.Id > 0) { sql.AppendLine("and cheque.empresa_id = @empresa_id"); }
            if (pessoa?.Id > 0) { sql.AppendLine("and cheque.pessoa_id = @pessoa_id"); }
            if (status != null) { sql.AppendLine("and cheque.cheque_status = @cheque_status"); }
            if (plano?.Id > 0) { sql.AppendLine("and cheque.planoconta_id = @planoconta_id"); }
            if (caixalocalizacao?.Id > 0) { sql.AppendLine("and cheque.conta_localizacao = @conta_localizacao"); }
            // Both sides pass through f_unaccent and are compared with ilike, which ignores case.
            // No % is added here, so a partial match needs the wildcards inside titularNome
            // itself.
            if (!titularNome.IsNull()) { sql.AppendLine("and f_unaccent(cheque.cheque_titularnome) ilike f_unaccent(@cheque_titularnome)"); }
            if (!titularCnpj.IsNull()) { sql.AppendLine("and cheque.cheque_titularcpfcnpj = @cheque_titularcpfcnpj"); }
            if (!banco.IsNull()) { sql.AppendLine("and cheque.cheque_banconumero = @cheque_banconumero"); }
            if (!agencia.IsNull()) { sql.AppendLine("and cheque.cheque_agencia = @cheque_agencia"); }
            if (!conta.IsNull()) { sql.AppendLine("and cheque.cheque_numeroconta = @cheque_numeroconta"); }
            if (!numeroCheque.IsNull()) { sql.AppendLine("and cheque.cheque_numero = @cheque_numero"); }
            if (!observacao.IsNull()) { sql.AppendLine("and cheque.cheque_observacao = @cheque_observacao"); }
            // between includes both ends, so a cheque launched exactly at lancamentoDataI or
            // exactly at lancamentoDataF is returned. With only one bound set, the open-ended >=
            // or <= branch is used instead.
            if (lancamentoDataI != null && lancamentoDataF != null) { sql.AppendLine("and cheque.cheque_lancamento between @lancamentoDataI and @lancamentoDataF"); }
            else if (lancamentoDataI != null) { sql.AppendLine("and cheque.cheque_lancamento >= @lancamentoDataI"); }
            else if (lancamentoDataF != null) { sql.AppendLine("and cheque.cheque_lancamento <= @lancamentoDataF"); }
            // cheque_datacheque and cheque_vencimento are date columns, so their bounds are sent
            // below as NpgsqlDbType.Date and compared by day, not by instant.
            if (datachequeDataI != null && datachequeDataF != null) { sql.AppendLine("and cheque.cheque_datacheque between @datachequeDataI and @datachequeDataF"); }
            else if (datachequeDataI != null) { sql.AppendLine("and cheque.cheque_datacheque >= @datachequeDataI"); }
            else if (datachequeDataF != null) { sql.AppendLine("and cheque.cheque_datacheque <= @datachequeDataF"); }
            if (vencimentoDataI != null && vencimentoDataF != null) { sql.AppendLine("and cheque.cheque_vencimento between @vencimentoDataI and @vencimentoDataF"); }
            else if (vencimentoDataI != null) { sql.AppendLine("and cheque.cheque_vencimento >= @vencimentoDataI"); }
            else if (vencimentoDataF != null) { sql.AppendLine("and cheque.cheque_vencimento <= @vencimentoDataF"); }
            if (datahorabaixaDataI != null && datahorabaixaDataF != null) { sql.AppendLine("and cheque.cheque_datahorabaixa between @datahorabaixaDataI and @datahorabaixaDataF"); }
            else if (datahorabaixaDataI != null) { sql.AppendLine("and cheque.cheque_datahorabaixa >= @datahorabaixaDataI"); }
            else if (datahorabaixaDataF != null) { sql.AppendLine("and cheque.cheque_datahorabaixa <= @datahorabaixaDataF"); }
            if (datahoracompensadoDataI != null && datahoracompensadoDataF != null) { sql.AppendLine("and cheque.cheque_datahoracompensado between @datahoracompensadoDataI and @datahoracompensadoDataF"); }
            else if (datahoracompensadoDataI != null) { sql.AppendLine("and cheque.cheque_datahoracompensado >= @datahoracompensadoDataI"); }
            else if (datahoracompensadoDataF != null) { sql.AppendLine("and cheque.cheque_datahoracompensado <= @datahoracompensadoDataF"); }
            // cheque_id breaks ties between cheques with the same lancamento, so repeated calls
            // return rows in the same order.
            sql.AppendLine("order by cheque.cheque_lancamento, cheque.cheque_id");

            var lst = new List<Cheque>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                // Each parameter is added under exactly the condition that wrote its placeholder
                // above; a change to one block must be mirrored in the other.
                if (empresa?.Id > 0) { cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id); }
                if (pessoa?.Id > 0) { cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, pessoa.Id); }
                if (status != null) { cmd.Parameters.AddWithValue("cheque_status", NpgsqlDbType.Smallint, Convert.ToInt32(status.Value)); }
                if (plano?.Id > 0) { cmd.Parameters.AddWithValue("planoconta_id", NpgsqlDbType.Integer, plano.Id); }
                if (caixalocalizacao?.Id > 0) { cmd.Parameters.AddWithValue("conta_localizacao", NpgsqlDbType.Integer, caixalocalizacao.Id); }
                if (!titularNome.IsNull()) { cmd.Parameters.AddWithValue("cheque_titularnome", NpgsqlDbType.Varchar, titularNome); }
                if (!titularCnpj.IsNull()) { cmd.Parameters.AddWithValue("cheque_titularcpfcnpj", NpgsqlDbType.Varchar, titularCnpj); }
                if (!banco.IsNull()) { cmd.Parameters.AddWithValue("cheque_banconumero", NpgsqlDbType.Varchar, banco); }
                if (!agencia.IsNull()) { cmd.Parameters.AddWithValue("cheque_agencia", NpgsqlDbType.Varchar, agencia); }
                if (!conta.IsNull()) { cmd.Parameters.AddWithValue("cheque_numeroconta", NpgsqlDbType.Varchar, conta); }
                if (!numeroCheque.IsNull()) { cmd.Parameters.AddWithValue("cheque_numero", NpgsqlDbType.Varchar, numeroCheque); }
                if (!observacao.IsNull()) { cmd.Parameters.AddWithValue("cheque_observacao", NpgsqlDbType.Varchar, observacao); }
                // Timestamp bounds are converted to UTC, the same form Salvar and the Alterar
                // methods store. Date bounds are passed as given.
                if (lancamentoDataI != null) { cmd.Parameters.AddWithValue("lancamentoDataI", NpgsqlDbType.TimestampTz, lancamentoDataI.Value.UtcDateTime); }
                if (lancamentoDataF != null) { cmd.Parameters.AddWithValue("lancamentoDataF", NpgsqlDbType.TimestampTz, lancamentoDataF.Value.UtcDateTime); }
                if (datachequeDataI != null) { cmd.Parameters.AddWithValue("datachequeDataI", NpgsqlDbType.Date, datachequeDataI.Value); }
                if (datachequeDataF != null) { cmd.Parameters.AddWithValue("datachequeDataF", NpgsqlDbType.Date, datachequeDataF.Value); }
                if (vencimentoDataI != null) { cmd.Parameters.AddWithValue("vencimentoDataI", NpgsqlDbType.Date, vencimentoDataI.Value); }
                if (vencimentoDataF != null) { cmd.Parameters.AddWithValue("vencimentoDataF", NpgsqlDbType.Date, vencimentoDataF.Value); }
                if (datahorabaixaDataI != null) { cmd.Parameters.AddWithValue("datahorabaixaDataI", NpgsqlDbType.TimestampTz, datahorabaixaDataI.Value.UtcDateTime); }
                if (datahorabaixaDataF != null) { cmd.Parameters.AddWithValue("datahorabaixaDataF", NpgsqlDbType.TimestampTz, datahorabaixaDataF.Value.UtcDateTime); }
                if (datahoracompensadoDataI != null) { cmd.Parameters.AddWithValue("datahoracompensadoDataI", NpgsqlDbType.TimestampTz, datahoracompensadoDataI.Value.UtcDateTime); }
                if (datahoracompensadoDataF != null) { cmd.Parameters.AddWithValue("datahoracompensadoDataF", NpgsqlDbType.TimestampTz, datahoracompensadoDataF.Value.UtcDateTime); }
                using (var dr = _Conexao.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        var item = DataReaderToClass(dr);
                        // Copies the joined name columns onto the Pessoa and Conta stubs that
                        // DataReaderToClass created. These columns exist only in the Grade query,
                        // so reading them under any other load would not find them.
                        if (carga == CargaBusca.Grade)
                        {
                            item.Pessoa.RazaoSocial = dr["pessoa_razaosocial"].ToString();
                            item.Pessoa.NomeFantasia = dr["pessoa_nomefantasia"].ToString();
                            item.CaixaLocalizacao.Nome = dr["conta_nome"].ToString();
                        }
                        lst.Add(item);
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// Maps one row to a Cheque by turning each column into its string and parsing that string
        /// back. Related objects receive only their Id. For the three nullable timestamps,
        /// DBNull.ToString() gives an empty string, and the IsNull() check on it leaves the
        /// property null. The other numeric and date columns must be non-null, because Parse throws
        /// FormatException on that empty string. Timestamps are shifted to local time, which
        /// reverses the UTC conversion done on write.
        /// </summary>
        private Cheque DataReaderToClass(DbDataReader reader)
        {
            return new Cheque
            {
                Id = long.Parse(reader["cheque_id"].ToString()),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                CaixaLocalizacao = new Conta { Id = int.Parse(reader["conta_localizacao"].ToString()) },
                Pessoa = new Pessoa { Id = long.Parse(reader["pessoa_id"].ToString()) },
                Lancamento = Convert.ToDateTime(reader["cheque_lancamento"]).ToLocalTime(),
                DataCheque = DateTime.Parse(reader["cheque_datacheque"].ToString()),
                Vencimento = DateTime.Parse(reader["cheque_vencimento"].ToString()),
                IsFiscal = short.Parse(reader["cheque_isfiscal"].ToString()) == 1,
                PlanoConta = new PlanoConta { Id = int.Parse(reader["planoconta_id"].ToString()) },
                DataHoraBaixa = !reader["cheque_datahorabaixa"].ToString().IsNull() ? (DateTimeOffset?)Convert.ToDateTime(reader["cheque_datahorabaixa"]).ToLocalTime() : null,
                DataHoraDevolucao = !reader["cheque_datahoradevolucao"].ToString().IsNull() ? (DateTimeOffset?)Convert.ToDateTime(reader["cheque_datahoradevolucao"]).ToLocalTime() : null,
                DataHoraCompensado = !reader["cheque_datahoracompensado"].ToString().IsNull() ? (DateTimeOffset?)Convert.ToDateTime(reader["cheque_datahoracompensado"]).ToLocalTime() : null,
                Valor = decimal.Parse(reader["cheque_valor"].ToString()),
                Status = (StatusCheque)short.Parse(reader["cheque_status"].ToString()),
                BancoNumero = reader["cheque_banconumero"].ToString(),
                Agencia = reader["cheque_agencia"].ToString(),
                NumeroConta = reader["cheque_numeroconta"].ToString(),
                TitularNome = reader["cheque_titularnome"].ToString(),
                TitularCnpj = reader["cheque_titularcpfcnpj"].ToString(),
                Numero = reader["cheque_numero"].ToString(),
                Observacao = reader["cheque_observacao"].ToString()
            };
        }
    }
}
