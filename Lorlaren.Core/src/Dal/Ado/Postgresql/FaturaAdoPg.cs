/*
 * Stores and reads invoice rows of the fatura table in PostgreSQL, using Npgsql commands created
 * by the connection object held in _Conexao. Salvar sends the whole object to the sp_fatura stored
 * procedure and copies the id it returns back onto the object. The other write methods each run
 * one parameterized UPDATE or DELETE keyed by fatura_id. Listar builds its SELECT from optional
 * filters in one pass and binds their parameters in a second pass, and both passes must test the
 * same conditions. Carregar and Listar both turn rows into objects through DataReaderToClass, and
 * every boolean column is stored as smallint 0/1.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Implements IFaturaAdo on top of ClasseAdoPg and keeps no state of its own beyond the
    /// connection it passes to the base class.
    /// </summary>
    internal sealed class FaturaAdoPg : ClasseAdoPg, IFaturaAdo
    {
        /// <summary>
        /// The connection is only passed to the base constructor, and every method below reaches it
        /// through _Conexao.
        /// </summary>
        public FaturaAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// Sends every persisted field of the invoice to sp_fatura in one call. Pessoa,
        /// FormaCobranca and PlanoConta are dereferenced for their Id, so all three must be set
        /// before calling. Status and the settlement fields are not sent here; they are written by
        /// AlterarStatus and AlterarDadosBaixa.
        /// </summary>
        public void Salvar(Fatura fatura)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand("sp_fatura"))
            {
                // Parameters are bound by name to the procedure's arguments, so their names must
                // match the procedure's argument names, which start with an underscore.
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.AddWithValue("_fatura_id", NpgsqlDbType.Bigint, fatura.Id);
                // The enum is sent as its underlying number in a smallint column, and
                // DataReaderToClass casts it back the same way.
                command.Parameters.AddWithValue("_fatura_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(fatura.Tipo));
                command.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, fatura.IdEmpresa);
                command.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, fatura.Pessoa.Id);
                // Lancamento is a DateTimeOffset, so its UTC DateTime is bound to the timestamptz
                // argument; the stored instant then does not depend on the offset the value
                // carried.
                command.Parameters.AddWithValue("_fatura_lancamento", NpgsqlDbType.TimestampTz, fatura.Lancamento.UtcDateTime);
                // Bound as a SQL date, so any time-of-day in Vencimento is not kept.
                command.Parameters.AddWithValue("_fatura_vencimento", NpgsqlDbType.Date, fatura.Vencimento);
                command.Parameters.AddWithValue("_formacobranca_id", NpgsqlDbType.Integer, fatura.FormaCobranca.Id);
                command.Parameters.AddWithValue("_fatura_documento", NpgsqlDbType.Varchar, fatura.Documento);
                command.Parameters.AddWithValue("_fatura_parcela", NpgsqlDbType.Smallint, fatura.Parcela);
                command.Parameters.AddWithValue("_fatura_descricao", NpgsqlDbType.Varchar, fatura.Descricao);
                command.Parameters.AddWithValue("_fatura_valor", NpgsqlDbType.Numeric, fatura.Valor);
                command.Parameters.AddWithValue("_planoconta_id", NpgsqlDbType.Integer, fatura.PlanoConta.Id);
                command.Parameters.AddWithValue("_fatura_desconto", NpgsqlDbType.Numeric, fatura.Desconto);
                command.Parameters.AddWithValue("_fatura_juros", NpgsqlDbType.Numeric, fatura.Juros);
                // A comparison with true turns the flag into 1 or 0, which is the smallint
                // encoding DataReaderToClass reads back with "== 1".
                command.Parameters.AddWithValue("_fatura_isprotestado", NpgsqlDbType.Smallint, fatura.IsProtestado == true ? 1 : 0);
                // Output-only argument through which the procedure returns the invoice id after
                // the call.
                command.Parameters.Add("_id", NpgsqlDbType.Bigint);
                command.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(command);
                // Copies the procedure's output into fatura.Id through its string form, and the
                // current Id is passed to Funcoes.StrToLongDef as the second argument.
                fatura.Id = Funcoes.StrToLongDef(command.Parameters["_id"].Value.ToString(), fatura.Id);
            }
        }

        /// <summary>
        /// Removes the invoice row by id, and an id that matches no row deletes nothing.
        /// </summary>
        public void Excluir(long id)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand(
                "delete from fatura where fatura_id = @fatura_id"))
            {
                // Npgsql matches the name without the @ to the @fatura_id placeholder in the SQL
                // text; the other ad-hoc queries below use the same convention.
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Changes only fatura_status. Salvar does not send this column, so status changes go
        /// through this method.
        /// </summary>
        public void AlterarStatus(long id, FaturaStatus status)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand(
                "update fatura set fatura_status = @fatura_status where fatura_id = @fatura_id"))
            {
                // The enum's numeric value goes into a smallint column, and DataReaderToClass
                // casts it back to FaturaStatus.
                command.Parameters.AddWithValue("fatura_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Only formaCobranca.Id is used, so the argument must not be null.
        /// </summary>
        public void AlterarFormaCobranca(long id, FormaCobranca formaCobranca)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand(
                "update fatura set formacobranca_id = @formacobranca_id where fatura_id = @fatura_id"))
            {
                command.Parameters.AddWithValue("formacobranca_id", NpgsqlDbType.Integer, formaCobranca.Id);
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// The DateTime is bound as a SQL date, so any time part is dropped, as it is in Salvar.
        /// </summary>
        public void AlterarDiaVencimento(long id, DateTime data)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand(
                "update fatura set fatura_vencimento = @fatura_vencimento where fatura_id = @fatura_id"))
            {
                command.Parameters.AddWithValue("fatura_vencimento", NpgsqlDbType.Date, data);
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Writes the three settlement columns (baixa timestamp, amount paid, settled flag)
        /// together from the given invoice, in one statement.
        /// </summary>
        public void AlterarDadosBaixa(Fatura fatura)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand(
                "update fatura set fatura_baixa = @fatura_baixa, fatura_pago = @fatura_pago, fatura_baixado = @fatura_baixado where fatura_id = @fatura_id"))
            {
                // An empty Baixa is written as SQL NULL. The cast to object is needed so that both
                // branches of the conditional have the same type.
                command.Parameters.AddWithValue("fatura_baixa", NpgsqlDbType.TimestampTz, fatura.Baixa.HasValue == true ? (object)fatura.Baixa.Value.UtcDateTime : DBNull.Value);
                command.Parameters.AddWithValue("fatura_pago", NpgsqlDbType.Numeric, fatura.ValorBaixado);
                // true becomes 1 and false becomes 0, and DataReaderToClass turns 1 back into
                // true.
                command.Parameters.AddWithValue("fatura_baixado", NpgsqlDbType.Smallint, fatura.Baixado == true ? 1 : 0);
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, fatura.Id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Sets or clears the boleto-issued flag as smallint 1/0.
        /// </summary>
        public void EmitirBoleto(long id, bool isBoletoEmitido)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand(
                "update fatura set fatura_boletoemitido = @fatura_boletoemitido where fatura_id = @fatura_id"))
            {
                command.Parameters.AddWithValue("fatura_boletoemitido", NpgsqlDbType.Smallint, isBoletoEmitido == true ? 1 : 0);
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Sets or clears the discounted flag as smallint 1/0.
        /// </summary>
        public void DescontarBoleto(long id, bool isDescontado)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand(
                "update fatura set fatura_isdescontado = @fatura_isdescontado where fatura_id = @fatura_id"))
            {
                command.Parameters.AddWithValue("fatura_isdescontado", NpgsqlDbType.Smallint, isDescontado == true ? 1 : 0);
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }


        /// <summary>
        /// Sets or clears the fiscal flag as smallint 1/0.
        /// </summary>
        public void DefinirFiscal(long id, bool isFiscal)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand(
                "update fatura set fatura_isfiscal = @fatura_isfiscal where fatura_id = @fatura_id"))
            {
                command.Parameters.AddWithValue("fatura_isfiscal", NpgsqlDbType.Smallint, isFiscal == true ? 1 : 0);
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Loads one invoice by id, with related objects holding only their ids. It returns null
        /// when no row matches.
        /// </summary>
        public Fatura Carregar(long id)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand(
                "select * from fatura where fatura_id = @fatura_id"))
            {
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    // Only the first row is read; fatura_id is the key filter, so at most one row
                    // is expected.
                    if (reader.Read() == true)
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }

            // Reached only when the reader has no row, so the caller must handle null.
            return null;
        }

        /// <summary>
        /// Stores the boleto status enum as smallint through Convert.ToInt16, and DataReaderToClass
        /// casts it back to BoletoStatus.
        /// </summary>
        public void AlterarStatusBoleto(long id, BoletoStatus status)
        {
            using (NpgsqlCommand command = _Conexao.GetCommand(
                "update fatura set fatura_boletostatus = @fatura_boletostatus where fatura_id = @fatura_id"))
            {
                command.Parameters.AddWithValue("fatura_boletostatus", NpgsqlDbType.Smallint, Convert.ToInt16(status));
                command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Returns the invoices of one FaturaTipo, narrowed by the optional filters. An object
        /// filter applies only when the object is non-null with Id &gt; 0, and a nullable flag
        /// applies only when it has a value. carga chooses between a plain row load and a grid load
        /// that also fills display names.
        /// </summary>
        public List<Fatura> Listar(FaturaTipo tipoFatura, Empresa empresa, FaturaStatus? status,
            bool? isBaixado, FaturaFiltroData? filtroData, DateTimeOffset? datai, DateTimeOffset? dataf,
            Pessoa pessoa, GrupoPessoa grupopessoa, FormaCobranca formacobranca, string documento, PlanoConta plano,
            bool? isBoletoEmitido, bool? isFiscal, bool? isDescontado, Venda venda, Dfe dfe,
            ConhecimentoTransporte conhecimento, Pessoa vendedor, bool isParceiro, bool? isProtestado,
            Conta contaboleto, CargaBusca carga)
        {
            // The query is built as text, but every value enters through a parameter bound later;
            // only fixed SQL fragments are appended.
            StringBuilder query = new StringBuilder();

            query.AppendLine("select fatura.* from fatura");

            // The grid load replaces the base text with one that joins pessoa, formacobranca and
            // planoconta for display names. Because this join already includes pessoa, the else
            // branch must not add it a second time. These inner joins drop any invoice whose
            // related row is missing.
            if (carga == CargaBusca.Grade)
            {
                query.Clear();
                query.AppendLine("select fatura.*, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia, pessoa.pessoa_isrepresentante,");
                query.AppendLine("formacobranca.formacobranca_nome, planoconta.planoconta_nome from fatura");
                query.AppendLine("inner join pessoa on pessoa.pessoa_id = fatura.pessoa_id");
                query.AppendLine("inner join formacobranca on formacobranca.formacobranca_id = fatura.formacobranca_id");
                query.AppendLine("inner join planoconta on planoconta.planoconta_id = fatura.planoconta_id");
            }
            else if (grupopessoa?.Id > 0 || isParceiro == true)
            {
                query.AppendLine("inner join pessoa on pessoa.pessoa_id = fatura.pessoa_id");
            }

            // The type filter is always present, so every later fragment can start with "and".
            query.AppendLine("where fatura.fatura_tipo = @fatura_tipo");

            if (empresa?.Id > 0)
            {
                query.AppendLine("and fatura.empresa_id = @empresa_id");
            }

            if (status.HasValue == true)
            {
                query.AppendLine("and fatura.fatura_status = @fatura_status");
            }

            if (isBaixado.HasValue == true)
            {
                query.AppendLine("and fatura.fatura_baixado = @fatura_baixado");
            }

            // This filter relies on the pessoa join added above, either by the grid load or by the
            // else branch.
            if (isParceiro == true)
            {
                query.AppendLine("and pessoa.pessoa_isrepresentante = 1");
            }

            // Nenhum means no date filter. Otherwise the chosen column is compared to the range,
            // with both ends included by BETWEEN.
            if (filtroData.HasValue == true &&
                filtroData.Value != FaturaFiltroData.Nenhum)
            {
                // A missing bound becomes the widest possible value. For example, if only dataf is
                // given, datai becomes DateTimeOffset.MinValue and the filter means "up to dataf".
                // The binding pass later reads datai.Value and dataf.Value without a null check,
                // so these assignments must stay.
                datai = datai ?? DateTimeOffset.MinValue;
                dataf = dataf ?? DateTimeOffset.MaxValue;

                switch (filtroData.Value)
                {
                    case FaturaFiltroData.Vencimento:
                        query.AppendLine("and fatura.fatura_vencimento between @datai and @dataf");
                        break;
                    case FaturaFiltroData.Lancamento:
                        query.AppendLine("and fatura.fatura_lancamento between @datai and @dataf");
                        break;
                    // Rows whose fatura_baixa is NULL never satisfy BETWEEN, so this filter
                    // returns only settled invoices.
                    case FaturaFiltroData.Baixa:
                        query.AppendLine("and fatura.fatura_baixa between @datai and @dataf");
                        break;
                }
            }

            if (pessoa?.Id > 0)
            {
                query.AppendLine("and fatura.pessoa_id = @pessoa_id");
            }

            // Needs the pessoa join, which the two join branches above add whenever grupopessoa
            // has Id > 0.
            if (grupopessoa?.Id > 0)
            {
                query.AppendLine("and pessoa.grupopessoa_id = @grupopessoa_id");
            }

            if (formacobranca?.Id > 0)
            {
                query.AppendLine("and fatura.formacobranca_id = @formacobranca_id");
            }

            // ILIKE treats % and _ in the caller's text as wildcards; without them it is a
            // case-insensitive full match. Both sides go through f_unaccent, so the comparison
            // also ignores accents.
            if (Funcoes.IsNull(documento) == false)
            {
                query.AppendLine("and f_unaccent(fatura.fatura_documento) ilike f_unaccent(@fatura_documento)");
            }

            if (plano?.Id > 0)
            {
                query.AppendLine("and fatura.planoconta_id = @planoconta_id");
            }

            if (isBoletoEmitido.HasValue == true)
            {
                query.AppendLine("and fatura.fatura_boletoemitido = @fatura_boletoemitido");
            }

            // A sale is identified by the company and the sale id together, so both are matched in
            // vendafatura.
            if (venda?.Id > 0)
            {
                query.AppendLine("and exists(select from vendafatura where vendafatura.empresa_id = @empresa_venda and vendafatura.venda_id = @venda_id and vendafatura.fatura_id = fatura.fatura_id limit 1)");
            }

            if (dfe?.Id > 0)
            {
                query.AppendLine("and exists(select from dfe_fatura where dfe_fatura.fatura_id = fatura.fatura_id and dfe_fatura.dfe_id = @dfe_id limit 1)");
            }

            if (conhecimento?.Id > 0)
            {
                query.AppendLine("and exists(select from conhecimento_transporte_fatura where conhecimento_transporte_fatura.fatura_id = fatura.fatura_id and conhecimento_transporte_fatura.conhecimento_id = @conhecimento_id limit 1)");
            }

            // Keeps invoices that have a commission row for this salesperson.
            if (vendedor?.Id > 0)
            {
                query.AppendLine("and exists (select from fatura_comissao comissao where comissao.fatura_id = fatura.fatura_id and comissao.pessoa_id = @vendedor limit 1)");
            }

            if (isFiscal.HasValue == true)
            {
                query.AppendLine("and fatura.fatura_isfiscal = @fatura_isfiscal");
            }

            if (isDescontado.HasValue == true)
            {
                query.AppendLine("and fatura.fatura_isdescontado = @fatura_isdescontado");
            }

            if (isProtestado.HasValue == true)
            {
                query.AppendLine("and fatura.fatura_isprotestado = @fatura_isprotestado");
            }

            // The link to the boleto account depends on how that account issues boletos: API
            // accounts are matched on fatura_boleto.conta_api_id, and other accounts through the
            // remittance record.
            if (contaboleto?.Id > 0)
            {
                if (contaboleto.FormaEmissaoBoleto == FormaEmissaoBoleto.Api)
                {
                    query.AppendLine("and exists (select from fatura_boleto where fatura_boleto.fatura_id = fatura.fatura_id and fatura_boleto.conta_api_id = @contaboleto_id limit 1)");
                }
                else
                {
                    // Uses the contaremessa_id of a single fatura_boleto row picked with LIMIT 1
                    // and no ordering, then checks that this remittance belongs to the account.
                    query.AppendLine("and exists ( select from conta_remessa where contaremessa_id = (select contaremessa_id from fatura_boleto where fatura_boleto.fatura_id = fatura.fatura_id limit 1) and conta_id = @contaboleto_id limit 1)");
                }
            }

            // Sorted by due date, then entry date, then id, so rows with equal dates come back in
            // a fixed order.
            query.AppendLine("order by fatura.fatura_vencimento, fatura.fatura_lancamento, fatura.fatura_id");

            List<Fatura> lista = new List<Fatura>();

            // Binding pass: each parameter is added under the same condition as its SQL fragment
            // above. A parameter the SQL uses but was never bound makes the command fail, so new
            // filters must change both passes.
            using (NpgsqlCommand command = _Conexao.GetCommand(query.ToString()))
            {
                // Always bound, to match the type filter that is always in the query.
                command.Parameters.AddWithValue("fatura_tipo", NpgsqlDbType.Smallint, Convert.ToInt16(tipoFatura));

                if (empresa?.Id > 0)
                {
                    command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                }

                if (status.HasValue == true)
                {
                    command.Parameters.AddWithValue("fatura_status", NpgsqlDbType.Smallint, Convert.ToInt16(status.Value));
                }

                if (isBaixado.HasValue == true)
                {
                    command.Parameters.AddWithValue("fatura_baixado", NpgsqlDbType.Smallint, isBaixado.Value == true ? 1 : 0);
                }

                if (filtroData.HasValue == true &&
                    filtroData.Value != FaturaFiltroData.Nenhum)
                {
                    // fatura_vencimento is a date column, so the bounds are bound as the calendar
                    // date of each DateTimeOffset in its own offset. Lancamento and Baixa are
                    // timestamptz, so their bounds are bound as UTC instants.
                    switch (filtroData.Value)
                    {
                        case FaturaFiltroData.Vencimento:
                            command.Parameters.AddWithValue("datai", NpgsqlDbType.Date, datai.Value.Date);
                            command.Parameters.AddWithValue("dataf", NpgsqlDbType.Date, dataf.Value.Date);
                            break;
                        default:
                            command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                            command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                            break;
                    }
                }

                if (pessoa?.Id > 0)
                {
                    command.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, pessoa.Id);
                }

                if (grupopessoa?.Id > 0)
                {
                    command.Parameters.AddWithValue("grupopessoa_id", NpgsqlDbType.Bigint, grupopessoa.Id);
                }

                if (formacobranca?.Id > 0)
                {
                    command.Parameters.AddWithValue("formacobranca_id", NpgsqlDbType.Integer, formacobranca.Id);
                }

                if (Funcoes.IsNull(documento) == false)
                {
                    command.Parameters.AddWithValue("fatura_documento", NpgsqlDbType.Varchar, documento);
                }

                if (plano?.Id > 0)
                {
                    command.Parameters.AddWithValue("planoconta_id", NpgsqlDbType.Integer, plano.Id);
                }

                if (isBoletoEmitido.HasValue == true)
                {
                    // Comparing the nullable with true gives 1 only for true. The enclosing
                    // HasValue check has already ruled out null.
                    command.Parameters.AddWithValue("fatura_boletoemitido", NpgsqlDbType.Smallint, isBoletoEmitido == true ? 1 : 0);
                }

                if (venda?.Id > 0)
                {
                    // The sale's company is bound as empresa_venda, separate from the empresa_id
                    // filter, so the two can differ.
                    command.Parameters.AddWithValue("empresa_venda", NpgsqlDbType.Integer, venda.IdEmpresa);
                    command.Parameters.AddWithValue("venda_id", NpgsqlDbType.Bigint, venda.Id);
                }

                if (dfe?.Id > 0)
                {
                    command.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                }

                if (conhecimento?.Id > 0)
                {
                    command.Parameters.AddWithValue("conhecimento_id", NpgsqlDbType.Bigint, conhecimento.Id);
                }

                if (vendedor?.Id > 0)
                {
                    // The parameter is named vendedor, as in the EXISTS fragment, not after the
                    // column it is compared with.
                    command.Parameters.AddWithValue("vendedor", NpgsqlDbType.Bigint, vendedor.Id);
                }

                if (isFiscal.HasValue == true)
                {
                    command.Parameters.AddWithValue("fatura_isfiscal", NpgsqlDbType.Smallint, isFiscal.Value == true ? 1 : 0);
                }

                if (isDescontado.HasValue == true)
                {
                    command.Parameters.AddWithValue("fatura_isdescontado", NpgsqlDbType.Smallint, isDescontado.Value == true ? 1 : 0);
                }

                if (isProtestado.HasValue == true)
                {
                    command.Parameters.AddWithValue("fatura_isprotestado", NpgsqlDbType.Smallint, isProtestado.Value == true ? 1 : 0);
                }

                if (contaboleto?.Id > 0)
                {
                    command.Parameters.AddWithValue("contaboleto_id", NpgsqlDbType.Integer, contaboleto.Id);
                }

                // Each row is mapped through DataReaderToClass, the same mapping Carregar uses.
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read() == true)
                    {
                        Fatura item = DataReaderToClass(reader);

                        // The joined name columns exist only in the grid query, so they are read
                        // only for that load. Otherwise the related objects hold only their ids.
                        if (carga == CargaBusca.Grade)
                        {
                            item.Pessoa.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            item.Pessoa.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                            item.FormaCobranca.Nome = reader["formacobranca_nome"].ToString();
                            item.PlanoConta.Nome = reader["planoconta_nome"].ToString();
                        }

                        lista.Add(item);
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Builds a Fatura from the current reader row by converting each column through its string
        /// form. Every column read here except fatura_baixa must be non-null for the parses to
        /// succeed. Pessoa, FormaCobranca and PlanoConta get new objects that hold only their ids.
        /// </summary>
        internal Fatura DataReaderToClass(DbDataReader reader)
        {
            Fatura fatura = new Fatura()
            {
                Id = long.Parse(reader["fatura_id"].ToString()),
                Tipo = (FaturaTipo)short.Parse(reader["fatura_tipo"].ToString()),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString())
            };

            fatura.Pessoa = new Pessoa()
            {
                Id = long.Parse(reader["pessoa_id"].ToString())
            };

            // The timestamptz value is turned into local time and then assigned to the
            // DateTimeOffset property with the local offset; Salvar reverses this by sending
            // UtcDateTime.
            fatura.Lancamento = Convert.ToDateTime(reader["fatura_lancamento"]).ToLocalTime();
            // The date column is turned back into a DateTime by parsing its string form.
            fatura.Vencimento = DateTime.Parse(reader["fatura_vencimento"].ToString());

            fatura.FormaCobranca = new FormaCobranca()
            {
                Id = int.Parse(reader["formacobranca_id"].ToString())
            };

            fatura.Documento = reader["fatura_documento"].ToString();
            fatura.Parcela = short.Parse(reader["fatura_parcela"].ToString());
            fatura.Descricao = reader["fatura_descricao"].ToString();
            fatura.Valor = decimal.Parse(reader["fatura_valor"].ToString());

            fatura.PlanoConta = new PlanoConta()
            {
                Id = int.Parse(reader["planoconta_id"].ToString())
            };

            // Casts the stored smallint straight back to the enum without checking that it is a
            // defined member.
            fatura.Status = (FaturaStatus)short.Parse(reader["fatura_status"].ToString());
            fatura.Desconto = decimal.Parse(reader["fatura_desconto"].ToString());
            fatura.Juros = decimal.Parse(reader["fatura_juros"].ToString());
            fatura.ValorBaixado = decimal.Parse(reader["fatura_pago"].ToString());
            // Only 1 reads as true, and any other stored number reads as false.
            fatura.Baixado = short.Parse(reader["fatura_baixado"].ToString()) == 1;
            // A NULL fatura_baixa turns into an empty string, so the property becomes null;
            // otherwise it is converted to local time like Lancamento.
            fatura.Baixa = Funcoes.IsNull(reader["fatura_baixa"].ToString()) == false ? Convert.ToDateTime(reader["fatura_baixa"]).ToLocalTime() : (DateTimeOffset?)null;
            fatura.BoletoEmitido = short.Parse(reader["fatura_boletoemitido"].ToString()) == 1;
            fatura.IsFiscal = short.Parse(reader["fatura_isfiscal"].ToString()) == 1;
            fatura.IsDescontado = short.Parse(reader["fatura_isdescontado"].ToString()) == 1;
            fatura.IsProtestado = short.Parse(reader["fatura_isprotestado"].ToString()) == 1;
            // The same smallint-to-enum cast that AlterarStatusBoleto's Convert.ToInt16 writes.
            fatura.BoletoStatus = (BoletoStatus)short.Parse(reader["fatura_boletostatus"].ToString());

            return fatura;
        }
    }
}
