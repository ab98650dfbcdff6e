/*
 * Stores and reads `fatura_baixa` rows in PostgreSQL. Saving goes through the `sp_fatura_baixa`
 * stored procedure; deleting, loading one row and drawing transaction numbers use plain SQL. Two
 * `Listar` overloads build their filters at run time. Every read path maps rows through
 * `DataReaderToClass`, which gives each linked object only its Id. In `CargaBusca.Grade` mode the
 * list queries also join `fatura` columns and an `origem` label, which are copied onto each item.
 * Commands run on the inherited `_Conexao`, while helper ADO classes created during listing get
 * `_ConexaoOrigem`.
 */
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.Tools.Extension;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Reached only through `IFaturaBaixaAdo` inside the assembly, since the class is internal; all
    /// state lives in the connection objects held by `ClasseAdoPg`.
    /// </summary>
    internal sealed class FaturaBaixaAdoPg : ClasseAdoPg, IFaturaBaixaAdo
    {
        public FaturaBaixaAdoPg(Conexao conexao)
            : base(conexao)
        { }

        /// <summary>
        /// Sends every field of `baixa` to the stored procedure and writes the procedure's `_id`
        /// output back into `baixa.Id`. `baixa.Fatura` must not be null, because its Id is read
        /// directly.
        /// </summary>
        public void Salvar(FaturaBaixa baixa)
        {
            using(NpgsqlCommand command = _Conexao.GetCommand("sp_fatura_baixa"))
            {
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("_faturabaixa_id", NpgsqlTypes.NpgsqlDbType.Bigint, baixa.Id);
                command.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, baixa.IdEmpresa);
                command.Parameters.AddWithValue("_fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, baixa.Fatura.Id);
                // The offset is dropped by sending `UtcDateTime` to a `timestamptz` parameter;
                // `DataReaderToClass` turns it back into local time on read.
                command.Parameters.AddWithValue("_faturabaixa_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, baixa.DataHora.UtcDateTime);
                command.Parameters.AddWithValue("_faturabaixa_valor", NpgsqlTypes.NpgsqlDbType.Numeric, baixa.Valor);
                command.Parameters.AddWithValue("_faturabaixa_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, baixa.Descricao);
                command.Parameters.AddWithValue("_faturabaixa_idtransacao", NpgsqlTypes.NpgsqlDbType.Bigint, baixa.IdTransacao);
                // Optional links become SQL NULL when the object is null or its Id is not
                // positive. For example, a `ContaMovimentacao` with Id 0 is stored as NULL,
                // because the lifted comparison `null > 0` or `0 > 0` is false.
                command.Parameters.AddWithValue("_contamov_id", NpgsqlTypes.NpgsqlDbType.Bigint, (baixa.ContaMovimentacao?.Id > 0 ? (object)baixa.ContaMovimentacao.Id : DBNull.Value));
                command.Parameters.AddWithValue("_adquirentemov_id", NpgsqlTypes.NpgsqlDbType.Bigint, (baixa.AdquirenteMovimentacao?.Id > 0 ? (object)baixa.AdquirenteMovimentacao.Id : DBNull.Value));
                command.Parameters.AddWithValue("_cheque_id", NpgsqlTypes.NpgsqlDbType.Bigint, (baixa.Cheque?.Id > 0 ? (object)baixa.Cheque.Id : DBNull.Value));
                command.Parameters.AddWithValue("_pessoacredito_id", NpgsqlTypes.NpgsqlDbType.Bigint, (baixa.PessoaCredito?.Id > 0 ? (object)baixa.PessoaCredito.Id : DBNull.Value));

                // The procedure reports the row id through this output parameter, so it must be
                // declared before the call.
                command.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(command);

                // `baixa.Id` is passed as the fallback to `StrToLongDef`, together with the
                // returned value as text.
                baixa.Id = Funcoes.StrToLongDef(command.Parameters["_id"].Value.ToString(), baixa.Id);
            }
        }

        /// <summary>
        /// Deletes one row by primary key; the result of `Execute` is not inspected here.
        /// </summary>
        public void Excluir(long id)
        {
            using(NpgsqlCommand command = _Conexao.GetCommand("delete from fatura_baixa where faturabaixa_id = @faturabaixa_id"))
            {
                command.Parameters.AddWithValue("faturabaixa_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Takes the next value of `fatura_baixa_idtransacao_seq`. That value is meant for
        /// `FaturaBaixa.IdTransacao`, which `Salvar` stores and the first `Listar` can filter on.
        /// Every call consumes a sequence value, even if it is never saved.
        /// </summary>
        public long GetNextTransacao()
        {
            using(NpgsqlCommand command = _Conexao.GetCommand("select nextval('fatura_baixa_idtransacao_seq')"))
            {
                using(var reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                        return long.Parse(reader[0].ToString());
                }
            }
            // Only reached when the `select nextval` returns no row.
            throw new ArgumentException();
        }

        /// <summary>
        /// Returns the mapped row, or null when no row has that id.
        /// </summary>
        public FaturaBaixa Carregar(long id)
        {
            var query = @"select * from fatura_baixa where faturabaixa_id = @faturabaixa_id";

            using(NpgsqlCommand command = _Conexao.GetCommand(query))
            {
                command.Parameters.AddWithValue("faturabaixa_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using(var reader = _Conexao.ExecuteReader(command))
                {
                    if(reader.Read())
                        return DataReaderToClass(reader);
                }
                return null;
            }
        }

        /// <summary>
        /// Lists rows matching any mix of filters; a null argument, or an object whose Id is not
        /// positive, adds no condition. `CargaBusca.Grade` also fills some `Fatura` fields and
        /// `OrigemProxy` on each item.
        /// </summary>
        public List<FaturaBaixa> Listar(Fatura fatura, long? idtransacao, 
                                        DateTimeOffset? datai, DateTimeOffset? dataf,
                                        ContaMovimentacao contaMov, AdquirenteMovimentacao adqMov,
                                        Cheque cheque, PessoaCredito pessoaCredito,
                                        CargaBusca carga)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("select * from fatura_baixa");

            // Grade mode replaces the plain select with one that joins `fatura`, so the invoice
            // type, document, due date and person id come back in the same row.
            if (carga == CargaBusca.Grade)
            {
                query.Clear();
                query.AppendLine("select");
                query.AppendLine("\tfatura_baixa.*, fatura.fatura_tipo, fatura.fatura_documento, fatura.fatura_vencimento, fatura.pessoa_id");

                // The per-row `origem` CASE is only built when no origin filter is set. When one
                // is set, every row shares that origin, so the label is built once in C# as
                // `origemProxy` and the query does not select `origem`.
                if(!(contaMov?.Id > 0) && !(adqMov?.Id > 0) && !(cheque?.Id > 0) && !(pessoaCredito?.Id > 0))
                {
                    query.AppendLine("\t, case ");
                    query.AppendLine("\t\twhen (contamov_id is not null) then");
                    query.AppendLine("\t\t\t(select conta_nome from conta");
                    query.AppendLine("\t\t\twhere conta_id = (select conta_id from conta_movimentacao where conta_movimentacao.contamov_id = fatura_baixa.contamov_id))");
                    query.AppendLine("\t\twhen (adquirentemov_id is not null) then");
                    query.AppendLine("            (select adquirente_nome from adquirente");
                    query.AppendLine("\t\t\twhere adquirente_id = (select adquirente_id from adquirente_movimentacao where adquirente_movimentacao.adquirentemov_id = fatura_baixa.adquirentemov_id))");
                    query.AppendLine("\t\twhen (cheque_id is not null) then");
                    query.AppendLine("            (select 'Cheque n.'||cheque_numero|| 'de '||cheque_titularnome from cheque where cheque_id = fatura_baixa.cheque_id)");
                    query.AppendLine("\t\twhen (pessoacredito_id is not null) then");
                    query.AppendLine("\t\t\t'Créditos'");
                    query.AppendLine("        else");
                    query.AppendLine("            'Origem não localizada'");
                    query.AppendLine("\tend as origem");
                }

                query.AppendLine("from fatura_baixa");
                query.AppendLine("inner join fatura on fatura.fatura_id = fatura_baixa.fatura_id");
            }

            // This always-true condition lets each optional filter below begin with `and`,
            // whichever of them are present.
            query.AppendLine("where 1 = 1");

            if(fatura?.Id > 0) query.AppendLine("and fatura_baixa.fatura_id = @fatura_id");
            if(idtransacao != null) query.AppendLine("and fatura_baixa.faturabaixa_idtransacao = @faturabaixa_idtransacao");

            // With both dates the range is inclusive at both ends; with only `datai` it becomes
            // `>= @datai`, and with only `dataf` it becomes `<= @dataf`.
            if(datai != null && dataf != null)
                query.AppendLine("and fatura_baixa.faturabaixa_datahora between @datai and @dataf");
            else if(datai != null)
                query.AppendLine("and fatura_baixa.faturabaixa_datahora >= @datai");
            else if(dataf != null)
                query.AppendLine("and fatura_baixa.faturabaixa_datahora <= @dataf");

            if (contaMov?.Id > 0)
            {
                query.AppendLine("and fatura_baixa.contamov_id = @contamov_id");
            }

            if (adqMov?.Id > 0)
            {
                query.AppendLine("and fatura_baixa.adquirentemov_id = @adquirentemov_id");
            }

            if (cheque?.Id > 0)
            {
                query.AppendLine("and fatura_baixa.cheque_id = @cheque_id");
            }

            if (pessoaCredito?.Id > 0)
            {
                query.AppendLine("and fatura_baixa.pessoacredito_id = @pessoacredito_id");
            }

            // Orders by primary key, so the list comes back in row-id order.
            query.AppendLine("order by fatura_baixa.faturabaixa_id");

            // Stays empty when no origin filter is given, and the reader loop then takes the SQL
            // `origem` column instead.
            string origemProxy = string.Empty;

            if(carga == CargaBusca.Grade) {
                // Origins are checked in the same order as the SQL CASE (account, acquirer,
                // cheque, credit), so only the first one set gives the label.
                if (contaMov?.Id > 0)
                {
                    // `contaMov.Conta` must be non-null. If its name is missing, the account is
                    // loaded and replaces `contaMov.Conta`, which changes the caller's object.
                    if (contaMov.Conta.Nome.IsNull())
                        contaMov.Conta = new ContaAdoPg(base._ConexaoOrigem).Carregar(contaMov.Conta.Id);

                    origemProxy = string.Format("{0} (Id.: {1})", 
                                                        contaMov.Conta.Nome, 
                                                        contaMov.Conta.Id);
                }
                else if (adqMov?.Id > 0)
                {
                    // Same pattern as the account branch: the acquirer is loaded only when its
                    // name is missing, and the loaded object is assigned back onto the caller's
                    // `adqMov`.
                    if (adqMov.Adquirente.Nome.IsNull())
                        adqMov.Adquirente = new AdquirenteAdoPg(base._ConexaoOrigem).Carregar(adqMov.Adquirente.Id);

                    origemProxy = string.Format("{0} (Id.: {1})", 
                                                        adqMov.Adquirente.Nome, 
                                                        adqMov.Adquirente.Id);
                }
                else if (cheque?.Id > 0)
                {
                    // This reassigns only the local `cheque`, so the `cheque_id` parameter below
                    // is bound from the loaded object rather than the argument.
                    if (cheque.TitularNome.IsNull())
                        cheque = new ChequeAdoPg(base._ConexaoOrigem).Carregar(cheque.Id);

                    origemProxy = string.Format("Cheque n. {0} (Id.: {1})", 
                                                        cheque.Numero, 
                                                        cheque.Id);
                }
                else if (pessoaCredito?.Id > 0)
                {
                    // A credit origin needs no lookup; its label is the same fixed text as the SQL
                    // CASE branch.
                    origemProxy = "Créditos";
                }
			}

            var ret = new List<FaturaBaixa>();
            // Each parameter below is added under the same condition that appended its placeholder
            // above. The two blocks must change together, or a placeholder is left without a value
            // or a value is left without a placeholder.
            using(NpgsqlCommand command = _Conexao.GetCommand(query.ToString()))
            {
                if(fatura?.Id > 0) command.Parameters.AddWithValue("fatura_id", NpgsqlTypes.NpgsqlDbType.Bigint, fatura.Id);
                if(idtransacao != null) command.Parameters.AddWithValue("faturabaixa_idtransacao", NpgsqlTypes.NpgsqlDbType.Bigint, idtransacao.Value);
                // Each date is bound on its own, which covers all three date-clause forms above;
                // both are sent as UTC.
                if(datai != null) command.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                if(dataf != null) command.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (contaMov?.Id > 0) command.Parameters.AddWithValue("contamov_id", NpgsqlTypes.NpgsqlDbType.Bigint, contaMov.Id);
                if (adqMov?.Id > 0) command.Parameters.AddWithValue("adquirentemov_id", NpgsqlTypes.NpgsqlDbType.Bigint, adqMov.Id);
                if (cheque?.Id > 0) command.Parameters.AddWithValue("cheque_id", NpgsqlTypes.NpgsqlDbType.Bigint, cheque.Id);
                if (pessoaCredito?.Id > 0) command.Parameters.AddWithValue("pessoacredito_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoaCredito.Id);

                using(var reader = _Conexao.ExecuteReader(command))
                {
                    while(reader.Read())
                    {
                        FaturaBaixa item = DataReaderToClass(reader);
                        if(carga == CargaBusca.Grade) {
                            // These columns exist only in the Grade select, so they are read only
                            // in that mode. `fatura_tipo` is parsed as a short and cast to
                            // `FaturaTipo`.
                            item.Fatura.Tipo = (FaturaTipo)short.Parse(reader["fatura_tipo"].ToString());
                            item.Fatura.Documento = reader["fatura_documento"].ToString();
                            item.Fatura.Vencimento = DateTime.Parse(reader["fatura_vencimento"].ToString());
                            item.Fatura.Pessoa.Id = long.Parse(reader["pessoa_id"].ToString());

                            // The SQL `origem` column is read only when no shared label was built,
                            // which matches when the CASE was added to the select.
                            if (origemProxy.IsNull())
                                item.OrigemProxy = reader["origem"].ToString();
                            else
                                item.OrigemProxy = origemProxy;
                        }

                        ret.Add(item);
                    }
                }
            }

            return ret;
        }

		/// <summary>
		/// Lists rows of one invoice type within a required date range, with optional filters on
		/// the joined `fatura`. Grade mode also maps the whole `Fatura` and the names of its
		/// payment method, chart account and person.
		/// </summary>
		public List<FaturaBaixa> Listar(FaturaTipo tipo, DateTimeOffset datai, DateTimeOffset dataf,
                                        Empresa empresa, FormaCobranca formaCobranca, Pessoa pessoa,
                                        PlanoConta plano, Pessoa comissionado, string documento,
                                        CargaBusca carga)
		{
            StringBuilder query = new StringBuilder();
            query.AppendLine("select fatura_baixa.* from fatura_baixa");
            // The plain query still joins `fatura`, because the `where` clause below always
            // filters on `fatura.fatura_tipo`.
            query.AppendLine("inner join fatura on fatura.fatura_id = fatura_baixa.fatura_id");

            if(carga == CargaBusca.Grade) {
                query.Clear();
                query.AppendLine("select fatura_baixa.*, fatura.*, formacobranca.formacobranca_nome, planoconta.planoconta_nome, pessoa.pessoa_razaosocial,");
                // For type 0 invoices the `comissionado` column holds the comma-joined names from
                // `fatura_comissao`; for any other type it is an empty string.
                query.AppendLine("case when (fatura.fatura_tipo = 0) then");
                query.AppendLine("\t(select string_agg(pessoa.pessoa_razaosocial, ',') from fatura_comissao");
                query.AppendLine("\tinner join pessoa on pessoa.pessoa_id = fatura_comissao.pessoa_id");
                query.AppendLine("\twhere fatura_comissao.fatura_id = fatura.fatura_id)");
                query.AppendLine("else '' end  as comissionado");

                // Same origin CASE as in the first `Listar`. It is always built here, because this
                // overload has no origin filter.
                query.AppendLine("\t, case ");
                query.AppendLine("\t\twhen (contamov_id is not null) then");
                query.AppendLine("\t\t\t(select conta_nome from conta");
                query.AppendLine("\t\t\twhere conta_id = (select conta_id from conta_movimentacao where conta_movimentacao.contamov_id = fatura_baixa.contamov_id))");
                query.AppendLine("\t\twhen (adquirentemov_id is not null) then");
                query.AppendLine("            (select adquirente_nome from adquirente");
                query.AppendLine("\t\t\twhere adquirente_id = (select adquirente_id from adquirente_movimentacao where adquirente_movimentacao.adquirentemov_id = fatura_baixa.adquirentemov_id))");
                query.AppendLine("\t\twhen (cheque_id is not null) then");
                query.AppendLine("            (select 'Cheque n.'||cheque_numero|| 'de '||cheque_titularnome from cheque where cheque_id = fatura_baixa.cheque_id)");
                query.AppendLine("\t\twhen (pessoacredito_id is not null) then");
                query.AppendLine("\t\t\t'Créditos'");
                query.AppendLine("        else");
                query.AppendLine("            'Origem não localizada'");
                query.AppendLine("\tend as origem");

                query.AppendLine("from fatura_baixa");
                query.AppendLine("inner join fatura on fatura.fatura_id = fatura_baixa.fatura_id");
                // These inner joins drop any row whose invoice has no matching payment method,
                // chart account or person.
                query.AppendLine("inner join formacobranca on formacobranca.formacobranca_id = fatura.formacobranca_id");
                query.AppendLine("inner join planoconta on planoconta.planoconta_id = fatura.planoconta_id");
                query.AppendLine("inner join pessoa on pessoa.pessoa_id = fatura.pessoa_id");
            }

            // Type and both dates are always applied, and `between` includes rows stamped exactly
            // at `datai` or `dataf`.
            query.AppendLine("where fatura.fatura_tipo = @fatura_tipo and fatura_baixa.faturabaixa_datahora between @datai and @dataf");

            if(empresa?.Id > 0)
                query.AppendLine("and fatura.empresa_id = @empresa_id");

            if(formaCobranca?.Id > 0)
                query.AppendLine("and fatura.formacobranca_id = @formacobranca_id");

            if(pessoa?.Id > 0)
                query.AppendLine("and fatura.pessoa_id = @pessoa_id");

            if(plano?.Id > 0)
                query.AppendLine("and fatura.planoconta_id = @planoconta_id");

            // Keeps only invoices that have a commission entry for this person, without
            // duplicating rows when there are several entries.
            if(comissionado?.Id > 0)
                query.AppendLine("and exists(select from fatura_comissao where fatura_comissao.fatura_id = fatura.fatura_id and fatura_comissao.pessoa_id = @comissionado limit 1)");

            // An exact match on the document text, applied only when `documento` passes
            // `IsNotNull`.
            if(documento.IsNotNull())
                query.AppendLine("and fatura.fatura_documento = @fatura_documento");

            var ret = new List<FaturaBaixa>();
			using (NpgsqlCommand command = _Conexao.GetCommand(query.ToString()))
			{
                // The enum is converted to its integer value and sent as a `smallint` to match
                // `fatura.fatura_tipo`.
                command.Parameters.AddWithValue("fatura_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo));
                command.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                command.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.UtcDateTime);

                if (empresa?.Id > 0)
                    command.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);

                if (formaCobranca?.Id > 0)
                    command.Parameters.AddWithValue("formacobranca_id", NpgsqlTypes.NpgsqlDbType.Integer, formaCobranca.Id);

                if (pessoa?.Id > 0)
                    command.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);

                if (plano?.Id > 0)
                    command.Parameters.AddWithValue("planoconta_id", NpgsqlTypes.NpgsqlDbType.Integer, plano.Id);

                if(comissionado?.Id > 0)
                    command.Parameters.AddWithValue("comissionado", NpgsqlTypes.NpgsqlDbType.Bigint, comissionado.Id);

                if(documento.IsNotNull())
                    command.Parameters.AddWithValue("fatura_documento", NpgsqlTypes.NpgsqlDbType.Varchar, documento);

                // Parameters above follow the same conditions as the SQL filters, with type and
                // both dates always bound.
                using(var reader = _Conexao.ExecuteReader(command))
                {
                    while(reader.Read())
                    {
                        FaturaBaixa item = DataReaderToClass(reader);

                        if(carga == CargaBusca.Grade) {
                            // Replaces the id-only `Fatura` from `DataReaderToClass` with one
                            // mapped by `FaturaAdoPg` from the `fatura.*` columns of the same row.
                            // The name columns are then copied onto its `Pessoa`, `FormaCobranca`
                            // and `PlanoConta`.
                            item.Fatura = new FaturaAdoPg(base._ConexaoOrigem).DataReaderToClass(reader);
                            item.Fatura.Pessoa.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            item.Fatura.FormaCobranca.Nome = reader["formacobranca_nome"].ToString();
                            item.Fatura.PlanoConta.Nome = reader["planoconta_nome"].ToString();
                            item.OrigemProxy = reader["origem"].ToString();
                        }

                        ret.Add(item);
                    }
                }

                return ret;
			}
		}

        /// <summary>
        /// Maps the shared `fatura_baixa` columns. `fatura_id` and the four optional link ids
        /// become objects carrying only their Id; a NULL link column gives a null property. The
        /// timestamp is converted to local time, reversing the UTC conversion in `Salvar`.
        /// </summary>
        private FaturaBaixa DataReaderToClass(DbDataReader reader)
        {
            return new FaturaBaixa()
            {
                Id = long.Parse(reader["faturabaixa_id"].ToString()),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Fatura = new Fatura()
                {
                    Id = long.Parse(reader["fatura_id"].ToString())
                },
                DataHora = Convert.ToDateTime(reader["faturabaixa_datahora"]).ToLocalTime(),
                Valor = decimal.Parse(reader["faturabaixa_valor"].ToString()),
                Descricao = reader["faturabaixa_descricao"].ToString(),
                IdTransacao = long.Parse(reader["faturabaixa_idtransacao"].ToString()),
                ContaMovimentacao = (!reader["contamov_id"].ToString().IsNull() ? new ContaMovimentacao() { Id = long.Parse(reader["contamov_id"].ToString()) } : null),
                AdquirenteMovimentacao = (!reader["adquirentemov_id"].ToString().IsNull() ? new AdquirenteMovimentacao() { Id = long.Parse(reader["adquirentemov_id"].ToString()) } : null),
                Cheque = (!reader["cheque_id"].ToString().IsNull() ? new Cheque() { Id = long.Parse(reader["cheque_id"].ToString()) } : null),
                PessoaCredito = (!reader["pessoacredito_id"].ToString().IsNull() ? new PessoaCredito() { Id = long.Parse(reader["pessoacredito_id"].ToString()) } : null)
            };
        }
    }
}
