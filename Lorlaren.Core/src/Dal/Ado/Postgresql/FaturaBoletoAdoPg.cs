/*
 * Stores and reads boleto records in the PostgreSQL table fatura_boleto, keyed by invoice id,
 * through the Conexao inherited from ClasseAdoPg. Salvar writes a whole record through a stored
 * procedure. SalvarArquivo and AlterarValor each update one column, and Excluir removes the
 * invoice's rows. Carregar and Listar both turn rows into FaturaBoleto objects with
 * DataReaderToClass and set HasArquivoProxy from a computed hasarquivo column, so callers can tell
 * a file exists even when its bytes were not read. Listar builds its SQL and its parameters under
 * the same conditions, so every placeholder it writes gets a value.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Uses the _Conexao field from ClasseAdoPg to create and run commands and keeps no state of
    /// its own, so each method creates and disposes its own command.
    /// </summary>
    internal sealed class FaturaBoletoAdoPg : ClasseAdoPg, IFaturaBoletoAdo
    {
        public FaturaBoletoAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Sends every field to sp_fatura_boleto, and whether a row is inserted or updated is up to
        /// that procedure. Optional links and amounts become SQL null rather than zero: a
        /// ContaRemessa or ContaApi with Id 0, or a VlrJuros of 0.00, is stored as null, while
        /// Valor is sent exactly as given.
        /// </summary>
        public void Salvar(FaturaBoleto boleto)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("sp_fatura_boleto"))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.AddWithValue("_fatura_id", NpgsqlDbType.Bigint, boleto.Fatura.Id);
                command.Parameters.AddWithValue("_contaremessa_id", NpgsqlDbType.Integer, boleto.ContaRemessa?.Id > 0 ? boleto.ContaRemessa.Id : DBNull.Value);
                command.Parameters.AddWithValue("_conta_api_id", NpgsqlDbType.Integer, boleto.ContaApi?.Id > 0 ? boleto.ContaApi?.Id : DBNull.Value);
                command.Parameters.AddWithValue("_faturaboleto_sacado", NpgsqlDbType.Varchar, boleto.Sacado);
                command.Parameters.AddWithValue("_faturaboleto_documento", NpgsqlDbType.Varchar, boleto.Documento);
                command.Parameters.AddWithValue("_faturaboleto_vencimento", NpgsqlDbType.Date, boleto.Vencimento);
                // Stored as UTC in a timestamptz column; DataReaderToClass converts it back with
                // ToLocalTime, so callers see the same local moment they saved.
                command.Parameters.AddWithValue("_faturaboleto_emissao_api", NpgsqlDbType.TimestampTz, boleto.EmissaoApi.HasValue ? boleto.EmissaoApi.Value.ToUniversalTime() : DBNull.Value);
                command.Parameters.AddWithValue("_faturaboleto_valor", NpgsqlDbType.Numeric, boleto.Valor);
                // A null file becomes DBNull, which the hasarquivo column in Carregar and Listar
                // then reports as 0.
                command.Parameters.AddWithValue("_faturaboleto_arquivo", NpgsqlDbType.Bytea, boleto.Arquivo==null?DBNull.Value:boleto.Arquivo);
                command.Parameters.AddWithValue("_faturaboleto_linhadigitavel", NpgsqlDbType.Varchar, boleto.LinhaDigitavel);
                command.Parameters.AddWithValue("_faturaboleto_codigobarras", NpgsqlDbType.Varchar, boleto.CodigoBarras);
                // NumeroCliente and Mensagem are never sent as null: when Funcoes.IsNull is true
                // for them, an empty string is sent in their place.
                command.Parameters.AddWithValue("_faturaboleto_numerocliente", NpgsqlDbType.Varchar, Funcoes.IsNull(boleto.NumeroCliente) ? string.Empty : boleto.NumeroCliente);
                command.Parameters.AddWithValue("_faturaboleto_mensagem", NpgsqlDbType.Varchar, Funcoes.IsNull(boleto.Mensagem) ? string.Empty : boleto.Mensagem);
                command.Parameters.AddWithValue("_faturaboleto_vlrjuros", NpgsqlDbType.Numeric, boleto.VlrJuros.HasValue && boleto.VlrJuros > 0 ? boleto.VlrJuros : DBNull.Value);
                command.Parameters.AddWithValue("_faturaboleto_vlrmulta", NpgsqlDbType.Numeric, boleto.VlrMulta.HasValue && boleto.VlrMulta > 0 ? boleto.VlrMulta : DBNull.Value);
                command.Parameters.AddWithValue("_faturaboleto_vlroutros", NpgsqlDbType.Numeric, boleto.VlrOutros.HasValue && boleto.VlrOutros > 0 ? boleto.VlrOutros : DBNull.Value);
                command.Parameters.AddWithValue("_faturaboleto_processamento", NpgsqlDbType.Date, boleto.Processamento.HasValue ? boleto.Processamento : DBNull.Value);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Removes every fatura_boleto row for the invoice, not a single boleto.
        /// </summary>
        public void Excluir(Fatura fatura)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("delete from fatura_boleto where fatura_id = @fatura_id"))
            {
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, fatura.Id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Reads the invoice's boleto with all columns, file bytes included, and returns null when
        /// no row exists; if several rows match, only the first one read is returned.
        /// </summary>
        public FaturaBoleto Carregar(Fatura fatura)
        {
            // hasarquivo is computed in SQL as 1 or 0 and compared below with the string "1", so
            // HasArquivoProxy is true only when the file column is not null.
            using (NpgsqlCommand command = _Conexao.GetCommand("select fatura_boleto.*, case when (faturaboleto_arquivo is not null) then 1 else 0 end as hasarquivo  from fatura_boleto where fatura_id = @fatura_id"))
            {
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, fatura.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                    {
                        var i= DataReaderToClass(reader);
                        i.HasArquivoProxy = reader["hasarquivo"].ToString() == "1";
                        return i;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces only the file column; when the invoice has no fatura_boleto row, the update
        /// matches nothing and no row is created.
        /// </summary>
        public void SalvarArquivo(long idFatura,byte[] arquivo)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("update fatura_boleto set faturaboleto_arquivo = @faturaboleto_arquivo where fatura_id = @fatura_id"))
            {
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, idFatura);
                command.Parameters.AddWithValue("faturaboleto_arquivo", NpgsqlDbType.Bytea, arquivo);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Changes only faturaboleto_valor and leaves the rest of the boleto as Salvar stored it;
        /// like SalvarArquivo, it creates no row.
        /// </summary>
        public void AlterarValor(long IdFatura,decimal valor)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("update fatura_boleto set faturaboleto_valor = @faturaboleto_valor where fatura_id = @fatura_id"))
            {
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, IdFatura);
                command.Parameters.AddWithValue("faturaboleto_valor", NpgsqlDbType.Numeric, valor);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Builds one select whose column list and joins depend on carga, then adds a filter for
        /// each argument that is set. Null or zero-Id accounts, a document that Funcoes.IsNotNull
        /// rejects, and null dates add no condition. Grade loads also fill account, invoice and
        /// person details from the joined columns.
        /// </summary>
        public List<FaturaBoleto> Listar(ContaRemessa remessa, Conta contaApi, TipoFiltroDataFaturaBoleto tipofiltrodata, DateTimeOffset? datai, DateTimeOffset? dataf, string documento, bool? somenteEmAberto, bool? emitidoSemArquivo, bool somentefaturasAtivas, CargaBusca carga)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select fatura_boleto.fatura_id, fatura_boleto.contaremessa_id, fatura_boleto.conta_api_id, faturaboleto_sacado, faturaboleto_documento, faturaboleto_vencimento, faturaboleto_valor, faturaboleto_emissao_api, faturaboleto_linhadigitavel, faturaboleto_codigobarras, faturaboleto_numerocliente, faturaboleto_vlrjuros,faturaboleto_vlrmulta, faturaboleto_vlroutros, faturaboleto_processamento, faturaboleto_mensagem, case when (faturaboleto_arquivo is not null) then 1 else 0 end as hasarquivo ");
            // Only a Completa load reads the file bytes. Otherwise a null placeholder keeps a
            // faturaboleto_arquivo column in the result, because DataReaderToClass reads that
            // column by name.
            if (carga == CargaBusca.Completa)
            {
                sql.AppendLine(", faturaboleto_arquivo");
            }
            else
            {
                sql.AppendLine(", null as faturaboleto_arquivo");
            }

            sql.AppendLine("from fatura_boleto");
            // Grade discards the text built so far and writes its own select list and from clause,
            // adding account, invoice and person columns for display.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select");
                sql.AppendLine("  fatura_boleto.fatura_id, fatura_boleto.contaremessa_id, fatura_boleto.conta_api_id,");
                sql.AppendLine("	fatura_boleto.faturaboleto_sacado, fatura_boleto.faturaboleto_documento,");
                sql.AppendLine("	fatura_boleto.faturaboleto_vencimento, faturaboleto_emissao_api, fatura_boleto.faturaboleto_valor, ");
                sql.AppendLine("  fatura_boleto.faturaboleto_linhadigitavel, fatura_boleto.faturaboleto_codigobarras, faturaboleto_numerocliente,");
                sql.AppendLine("	faturaboleto_vlrjuros, faturaboleto_vlrmulta, faturaboleto_vlroutros, faturaboleto_processamento, faturaboleto_mensagem, case when (faturaboleto_arquivo is not null) then 1 else 0 end as hasarquivo ,");
                // This test reduces to "no ContaApi filter". Remessa columns are added when the
                // caller filters by remessa or by neither account, and left out when both filters
                // are given.
                if ((!(contaApi?.Id > 0) && remessa?.Id > 0) || (!(remessa?.Id > 0) && !(contaApi?.Id > 0)))
                {
                    sql.AppendLine("	conta_remessa.contaremessa_datahora, conta_remessa.conta_id as conta_remessa_id,");
                    sql.AppendLine("	crem.conta_nome as conta_remessa_nome, crem.conta_banconumero as conta_remessa_banconumero,");
                }

                // This is the mirror of the test above and reduces to "no remessa filter", so the
                // API account name and bank number are selected only in that case.
                if ((!(remessa?.Id > 0) && contaApi?.Id > 0) || (!(remessa?.Id > 0) && !(contaApi?.Id > 0)))
                {
                    sql.AppendLine("	capi.conta_nome as conta_api_nome, capi.conta_banconumero as  conta_api_banconumero,");
                }

                sql.AppendLine("	null as faturaboleto_arquivo,");
                sql.AppendLine("	f.fatura_boletostatus, f.fatura_isdescontado, f.fatura_baixa, f.empresa_id, p.pessoa_id, p.pessoa_id,");
                sql.AppendLine("	p.pessoa_id, p.pessoa_nomefantasia");

                sql.AppendLine("from fatura_boleto");
                // The joins follow the column choices above. A join is inner when its account is
                // the filter, which keeps only boletos with that link, and left otherwise, so
                // boletos without one still appear. Example: remessa Id 5 and no contaApi give
                // inner joins to conta_remessa and crem and no capi join.
                if ((!(contaApi?.Id > 0) && remessa?.Id > 0) || (!(remessa?.Id > 0) && !(contaApi?.Id > 0)))
                {
                    sql.AppendLine((remessa?.Id > 0 ? "inner" : "left") + " join conta_remessa on conta_remessa.contaremessa_id = fatura_boleto.contaremessa_id");
                    sql.AppendLine((remessa?.Id > 0 ? "inner" : "left") + " join conta crem on crem.conta_id = conta_remessa.conta_id");
                }

                if ((!(remessa?.Id > 0) && contaApi?.Id > 0) || (!(remessa?.Id > 0) && !(contaApi?.Id > 0)))
                {
                    sql.AppendLine((contaApi?.Id>0 ? "inner" : "left") + " join conta capi on capi.conta_id = fatura_boleto.conta_api_id");
                }
            }

            // These inner joins run for every carga, so a boleto whose invoice or person row is
            // missing is never listed; they also supply f.fatura_baixa for the Baixa date filter.
            sql.AppendLine("inner join fatura f  on f.fatura_id = fatura_boleto.fatura_id");
            sql.AppendLine("inner join pessoa p  on p.pessoa_id = f.pessoa_id");

            // An always-true start lets every later condition begin with "and", whatever subset of
            // filters is set.
            sql.AppendLine("where 1 = 1");
            if (remessa?.Id > 0)
            {
                sql.AppendLine("and fatura_boleto.contaremessa_id = @contaremessa_id");
            }
            if(contaApi?.Id >0)
            {
                sql.AppendLine("and fatura_boleto.conta_api_id = @conta_api_id");
            }
            if(Funcoes.IsNotNull(documento))
            {
                sql.AppendLine("and fatura_boleto.faturaboleto_documento = @faturaboleto_documento");
            }

            // tipofiltrodata chooses which column the start date bounds: processamento,
            // vencimento, or the invoice's fatura_baixa; any other value adds no condition.
            if (datai.HasValue)
            {
                switch(tipofiltrodata)
                {
                    case TipoFiltroDataFaturaBoleto.Lancamento:
                        sql.AppendLine("and fatura_boleto.faturaboleto_processamento >= @datai");
                        break;
                    case TipoFiltroDataFaturaBoleto.Vencimento:
                        sql.AppendLine("and fatura_boleto.faturaboleto_vencimento >= @datai");
                        break;
                    case TipoFiltroDataFaturaBoleto.Baixa:
                        sql.AppendLine("and f.fatura_baixa >= @datai");
                        break;

                }
            }

            // The column is cast to date so the end bound covers the whole final day: with dataf
            // on a given day, a value at 18:00 of that day still passes the <= test.
            if(dataf.HasValue)
            {
                switch (tipofiltrodata)
                {
                    case TipoFiltroDataFaturaBoleto.Lancamento:
                        sql.AppendLine("and fatura_boleto.faturaboleto_processamento::date <= @dataf");
                        break;
                    case TipoFiltroDataFaturaBoleto.Vencimento:
                        sql.AppendLine("and fatura_boleto.faturaboleto_vencimento::date <= @dataf");
                        break;
                    case TipoFiltroDataFaturaBoleto.Baixa:
                        sql.AppendLine("and f.fatura_baixa::date <= @dataf");
                        break;

                }
            }

            // Filters by fatura_boletostatus 1 or 2 and adds 3 only when emitidoSemArquivo is
            // true; a false or null emitidoSemArquivo keeps the list at 1 and 2.
            if(somenteEmAberto == true)
            {
                sql.AppendLine("and exists(select from fatura f where f.fatura_id = fatura_boleto.fatura_id and f.fatura_boletostatus in (1,2"+(emitidoSemArquivo.HasValue? (emitidoSemArquivo.Value ? ",3" : "") :"") + "))");
                
            }

            // Any value of emitidoSemArquivo, true or false, restricts the result to boletos whose
            // file column is null.
            if(emitidoSemArquivo.HasValue)
            {
                sql.AppendLine("and fatura_boleto.faturaboleto_arquivo is null");
            }


            // Keeps only boletos whose invoice has fatura_status 1, using its own alias f2.
            if(somentefaturasAtivas)
            {
                sql.AppendLine("and exists(select from fatura f2 where f2.fatura_id = fatura_boleto.fatura_id and f2.fatura_status = 1)");
            }


            List<FaturaBoleto> result = new List<FaturaBoleto>();
            using (NpgsqlCommand command = _Conexao.GetCommand(sql.ToString()))
            {

                // Each parameter is added under the same test that wrote its placeholder, so the
                // command never has a placeholder without a value.
                if (remessa?.Id > 0)
                {
                    command.Parameters.AddWithValue("contaremessa_id",NpgsqlDbType.Integer, remessa.Id);
                }
                if(Funcoes.IsNotNull(documento))
                {
                    command.Parameters.AddWithValue("faturaboleto_documento",NpgsqlDbType.Varchar, documento);
                }
                if (contaApi?.Id > 0)
                {
                    command.Parameters.AddWithValue("conta_api_id", NpgsqlDbType.Integer, contaApi.Id);
                }
                if(datai.HasValue)
                {
                    // Only the Date part of each DateTimeOffset is sent, so its time and offset
                    // are dropped.
                    command.Parameters.AddWithValue("datai", NpgsqlDbType.Date, datai.Value.Date);
                }

                if(dataf.HasValue)
                {
                    command.Parameters.AddWithValue("dataf", NpgsqlDbType.Date, dataf.Value.Date);
                }

                using(NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    while(reader.Read())
                    {
                        var i = DataReaderToClass(reader);
                        i.HasArquivoProxy = reader["hasarquivo"].ToString() == "1";
                        // Grade fields are read under the same account tests that chose the
                        // columns, so no absent column is looked up: remessa data only without a
                        // contaApi filter, and API names only without a remessa filter.
                        if (carga == CargaBusca.Grade)
                        {
                            if (i.ContaRemessa?.Id > 0 && !(contaApi?.Id > 0))
                            {
                                // Converted to local time, as DataReaderToClass does for
                                // EmissaoApi.
                                i.ContaRemessa.DataHora = Convert.ToDateTime(reader["contaremessa_datahora"]).ToLocalTime();
                                i.ContaRemessa.Conta.Id = Funcoes.StrToIntDef(reader["conta_remessa_id"].ToString(), 0);
                                i.ContaRemessa.Conta.Nome = reader["conta_remessa_nome"].ToString();
                                i.ContaRemessa.Conta.BancoNumero = Funcoes.StrToIntDef(reader["conta_remessa_banconumero"].ToString(), 0);
                            }

                            if(i.ContaApi?.Id> 0 && !(remessa?.Id > 0))
                            {
                                i.ContaApi.Nome = reader["conta_api_nome"].ToString();
                                i.ContaApi.BancoNumero = Funcoes.StrToIntDef(reader["conta_api_banconumero"].ToString(), 0);
                            }

                            if(i.Fatura.Id>0)
                            {
                                i.Fatura.IdEmpresa = Funcoes.StrToIntDef(reader["empresa_id"].ToString(), 0);
                                // Unlike the StrToIntDef reads, int.Parse has no default, so an
                                // empty or non-numeric fatura_boletostatus throws FormatException.
                                i.Fatura.BoletoStatus = (BoletoStatus)int.Parse(reader["fatura_boletostatus"]?.ToString());
                                // IsDescontado is true only when the column's text is exactly "1".
                                i.Fatura.IsDescontado = reader["fatura_isdescontado"].ToString() == "1";
                                // A baixa whose text Funcoes.IsNull treats as empty stays null;
                                // any other value is converted to local time.
                                i.Fatura.Baixa = Funcoes.IsNull(reader["fatura_baixa"].ToString()) ? null : Convert.ToDateTime(reader["fatura_baixa"]).ToLocalTime();
                                if (Funcoes.IsNotNull(reader["pessoa_id"].ToString()))
                                {
                                    i.Fatura.Pessoa = new Pessoa
                                    {
                                        Id = int.Parse(reader["pessoa_id"]?.ToString()),
                                        NomeFantasia = reader["pessoa_nomefantasia"]?.ToString()
                                    };
                                }
                            }


                        }
                        result.Add(i);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the columns shared by both queries into a FaturaBoleto. Fatura, ContaRemessa and
        /// ContaApi get only their Ids, and a link column whose text Funcoes.IsNotNull rejects
        /// becomes a null object. A missing Valor reads as 0 and a missing Vencimento as
        /// DateTime.MinValue, while the optional amounts and dates stay null.
        /// </summary>
        private FaturaBoleto DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            FaturaBoleto result = new FaturaBoleto
            {
                Fatura = new Fatura { Id = long.Parse(reader["fatura_id"]?.ToString() ?? "0") },
                ContaRemessa = !Funcoes.IsNotNull(reader["contaremessa_id"].ToString()) ? null :
                  new ContaRemessa { Id = int.Parse(reader["contaremessa_id"]?.ToString()) },
                ContaApi = !Funcoes.IsNotNull(reader["conta_api_id"].ToString()) ? null :
                 new Conta { Id = int.Parse(reader["conta_api_id"]?.ToString()??"0") },
                Arquivo = reader["faturaboleto_arquivo"] == DBNull.Value ? null : (byte[])(reader["faturaboleto_arquivo"]),
                Sacado = reader["faturaboleto_sacado"]?.ToString(),
                Documento = reader["faturaboleto_documento"]?.ToString(),
                LinhaDigitavel = reader["faturaboleto_linhadigitavel"]?.ToString(),
                CodigoBarras = reader["faturaboleto_codigobarras"]?.ToString(),
                NumeroCliente = reader["faturaboleto_numerocliente"]?.ToString(),
                Mensagem = reader["faturaboleto_mensagem"]?.ToString(),
                Valor = reader["faturaboleto_valor"] == DBNull.Value ? decimal.Zero : decimal.Parse(reader["faturaboleto_valor"].ToString()),
                VlrJuros = reader["faturaboleto_vlrjuros"] != DBNull.Value ? decimal.Parse(reader["faturaboleto_vlrjuros"].ToString()):null,
                VlrMulta = reader["faturaboleto_vlrmulta"] != DBNull.Value ? decimal.Parse(reader["faturaboleto_vlrmulta"].ToString()) : null,
                VlrOutros = reader["faturaboleto_vlroutros"] != DBNull.Value ? decimal.Parse(reader["faturaboleto_vlroutros"].ToString()) : null,
                Vencimento = reader["faturaboleto_vencimento"] == DBNull.Value ? DateTime.MinValue : DateTime.Parse(reader["faturaboleto_vencimento"].ToString()),
                EmissaoApi = reader["faturaboleto_emissao_api"] != DBNull.Value ? Convert.ToDateTime(reader["faturaboleto_emissao_api"]).ToLocalTime() : null,
                Processamento = reader["faturaboleto_processamento"] != DBNull.Value ? DateTime.Parse(reader["faturaboleto_processamento"].ToString()) : null
            };

            return result;
                
        }
    }
}
