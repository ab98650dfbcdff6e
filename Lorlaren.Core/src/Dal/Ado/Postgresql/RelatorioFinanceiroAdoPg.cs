/*
 * Builds and runs PostgreSQL report queries over invoices, account movements, person credits,
 * settlements and commissions, and returns them as lists of model objects. Each public method
 * assembles its SQL in a StringBuilder and appends optional filter clauses. It then adds Npgsql
 * parameters under the same conditions, so every placeholder left in the text has a value.
 * Commands come from the connection held by the base class through _Conexao.GetCommand and run
 * through _Conexao.ExecuteReader. Rows are mapped one at a time, either by a private mapper or
 * inline, by parsing each column's ToString text, so the column aliases in the SQL must match the
 * names read back.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Contracts;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Financial report queries for PostgreSQL; every method uses the connection passed to the
    /// constructor and kept by the base class.
    /// </summary>
    internal sealed class RelatorioFinanceiroAdoPg : ClasseAdoPg, IRelatorioFinanceiroAdo
    {
        public RelatorioFinanceiroAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Sums the open balance of invoices of one type, grouped by person, chart of accounts,
        /// billing method or seller. Object filters apply only when the object is non-null with Id
        /// &gt; 0, and bool? filters only when they are non-null. Returns one FinanceiroAgrupado
        /// per group, ordered by name.
        /// </summary>
        public List<FinanceiroAgrupado> ListarSaldos(FaturaTipo tipo, RelatorioFinanceiroAgrupador agrupador, Empresa empresa, PlanoConta planocontas, FormaCobranca formacobranca, bool? isDescontado, bool? isFiscal, bool? isBoletoEmitido, bool? isAtrasado)
        {
            var SQL = new StringBuilder();
            SQL.AppendLine("select");

            // Every grouping must select exactly id and nome first, because "group by 1, 2 order
            // by 2" and DataReaderToClass depend on that position and those aliases; the table
            // named here must be joined by the second switch.
            switch (agrupador)
            {
                case RelatorioFinanceiroAgrupador.Pessoa:
                    SQL.AppendLine("f.pessoa_id as id, pessoa.pessoa_razaosocial as nome,");
                    break;
                case RelatorioFinanceiroAgrupador.PlanoContas:
                    SQL.AppendLine("f.planoconta_id as id, planoconta.planoconta_nome as nome,");
                    break;
                case RelatorioFinanceiroAgrupador.FormaCobranca:
                    SQL.AppendLine("f.formacobranca_id as id, formacobranca.formacobranca_nome as nome,");
                    break;
                case RelatorioFinanceiroAgrupador.Vendedor:
                    // Grouping by seller goes through fatura_comissao, so an invoice with two
                    // commission rows is counted and summed once for each seller.
                    SQL.AppendLine("fatura_comissao.pessoa_id as id, pessoa.pessoa_razaosocial as nome,");
                    break;
            }

            SQL.AppendLine("count(f.fatura_id) as quantidade,");
            // Open value is valor + juros - desconto - pago; for example, 100 + 5 - 10 - 30 = 65.
            SQL.AppendLine("sum(f.fatura_valor + f.fatura_juros - f.fatura_desconto - f.fatura_pago) as valoraberto,");
            SQL.AppendLine("min(f.fatura_vencimento) as primeiro_vencimento,");
            SQL.AppendLine("max(f.fatura_vencimento) as ultimo_vencimento,");
            // The same open value, counted only when the due date cast to date is before today; an
            // invoice due today adds 0 here.
            SQL.AppendLine("sum(case when (f.fatura_vencimento::date < current_date) then f.fatura_valor + f.fatura_juros - f.fatura_desconto - f.fatura_pago else 0 end) as saldo_vencido");
            SQL.AppendLine("from fatura f");

            // Supplies the table behind the nome column chosen above; as inner joins, they drop
            // invoices with no matching row.
            switch (agrupador)
            {
                case RelatorioFinanceiroAgrupador.Pessoa:
                    SQL.AppendLine("inner join pessoa on pessoa.pessoa_id = f.pessoa_id");
                    break;
                case RelatorioFinanceiroAgrupador.PlanoContas:
                    SQL.AppendLine("inner join planoconta on planoconta.planoconta_id = f.planoconta_id");
                    break;
                case RelatorioFinanceiroAgrupador.FormaCobranca:
                    SQL.AppendLine("inner join formacobranca on formacobranca.formacobranca_id = f.formacobranca_id");
                    break;
                case RelatorioFinanceiroAgrupador.Vendedor:
                    SQL.AppendLine("inner join fatura_comissao on fatura_comissao.fatura_id = f.fatura_id");
                    SQL.AppendLine("inner join pessoa          on fatura_comissao.pessoa_id = pessoa.pessoa_id");
                    break;
            }

            // Always applied: status 1, baixado 0 and the requested type; every optional clause
            // below starts with "and" so it chains onto this where.
            SQL.AppendLine("where f.fatura_status = 1 and f.fatura_baixado = 0 and f.fatura_tipo = @tipofatura");

            // Each clause here needs its parameter added under the identical condition in the
            // command block, otherwise the command would reference an unbound name or carry an
            // unused one.
            if ((empresa?.Id ?? 0) > 0) { SQL.AppendLine("and f.empresa_id = @empresa_id"); }
            if ((planocontas?.Id ?? 0) > 0) { SQL.AppendLine("and f.planoconta_id = @planoconta_id"); }
            if ((formacobranca?.Id ?? 0) > 0) { SQL.AppendLine("and f.formacobranca_id = @formacobranca_id"); }
            if (isDescontado != null) { SQL.AppendLine("and f.fatura_isdescontado = @fatura_isdescontado"); }
            if (isFiscal != null) { SQL.AppendLine("and f.fatura_isfiscal = @fatura_isfiscal"); }
            if (isBoletoEmitido != null) { SQL.AppendLine("and f.fatura_boletoemitido = @fatura_boletoemitido"); }
            // Needs no parameter. True keeps invoices due before the current date, false keeps
            // those due today or later, and null adds neither clause.
            if (isAtrasado != null)
            {
                if ((bool)isAtrasado) SQL.AppendLine("and f.fatura_vencimento < current_date");
                else SQL.AppendLine("and f.fatura_vencimento >= current_date");
            }

            // Positional grouping on id and nome, ordered by nome.
            SQL.AppendLine("group by 1, 2 order by 2");

            var list = new List<FinanceiroAgrupado>();

            using (NpgsqlCommand cmd = _Conexao.GetCommand(SQL.ToString()))
            {
                // The FaturaTipo value is sent as its underlying integer, typed as smallint.
                cmd.Parameters.AddWithValue("tipofatura", NpgsqlDbType.Smallint, Convert.ToInt32(tipo));

                if ((empresa?.Id ?? 0) > 0) cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                if ((planocontas?.Id ?? 0) > 0) cmd.Parameters.AddWithValue("planoconta_id", NpgsqlDbType.Integer, planocontas.Id);
                if ((formacobranca?.Id ?? 0) > 0) cmd.Parameters.AddWithValue("formacobranca_id", NpgsqlDbType.Integer, formacobranca.Id);
                // The flag columns are compared as smallint, so true is sent as 1 and false as 0.
                if (isDescontado != null) cmd.Parameters.AddWithValue("fatura_isdescontado", NpgsqlDbType.Smallint, (bool)isDescontado ? 1 : 0);
                if (isFiscal != null) cmd.Parameters.AddWithValue("fatura_isfiscal", NpgsqlDbType.Smallint, (bool)isFiscal ? 1 : 0);
                if (isBoletoEmitido != null) cmd.Parameters.AddWithValue("fatura_boletoemitido", NpgsqlDbType.Smallint, (bool)isBoletoEmitido ? 1 : 0);

                // Rows are mapped while the reader is open; the reader is disposed before the
                // command.
                using (NpgsqlDataReader dr = _Conexao.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        list.Add(DataReaderToClass(dr));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Maps one grouped row by parsing each column's text. id, quantidade, valoraberto and
        /// saldo_vencido are parsed without a null check, while the two due-date columns become
        /// null when Funcoes.IsNull accepts their text.
        /// </summary>
        private FinanceiroAgrupado DataReaderToClass(DbDataReader reader)
        {
            return new FinanceiroAgrupado
            {
                Id = long.Parse(reader["id"].ToString()),
                Nome = reader["nome"].ToString(),
                Quantidade = decimal.Parse(reader["quantidade"].ToString()),
                Valor = decimal.Parse(reader["valoraberto"].ToString()),
                PrimeiroVencimento = Funcoes.IsNull(reader["primeiro_vencimento"].ToString()) ? (DateTime?)null : DateTime.Parse(reader["primeiro_vencimento"].ToString()),
                UltimoVencimento = Funcoes.IsNull(reader["ultimo_vencimento"].ToString()) ? (DateTime?)null : DateTime.Parse(reader["ultimo_vencimento"].ToString()),
                SaldoVencido = decimal.Parse(reader["saldo_vencido"].ToString()),
            };
        }

        /// <summary>
        /// Per-account cash flow for movements whose datetime lies between datai and dataf, both
        /// ends included. Positive amounts are entries and negative amounts are exits, reported as
        /// positive values. For example, movements +200, -50 and +30 (with a cheque) give
        /// entrada_bruta 230, saida_bruta 50 and entrada_cheque 30.
        /// </summary>
        public List<FluxoCaixa> FluxoCaixa(Empresa empresa, DateTimeOffset datai, DateTimeOffset dataf)
        {
                var SQL = new StringBuilder();
                SQL.AppendLine("select");
                SQL.AppendLine("	mov.conta_id, conta.conta_nome, conta.conta_tipo,");
                SQL.AppendLine("	sum(case when (mov.contamov_valor > 0) then mov.contamov_valor else 0 end) as entrada_bruta,");
                SQL.AppendLine("	sum(case when (mov.contamov_valor < 0) then -mov.contamov_valor else 0 end) as saida_bruta,");
                SQL.AppendLine("  sum(case when (mov.contamov_valor > 0 and mov.cheque_id is not null) then mov.contamov_valor else 0 end) as entrada_cheque,");
                SQL.AppendLine("  sum(case when (mov.contamov_valor < 0 and mov.cheque_id is not null) then -mov.contamov_valor else 0 end) as saida_cheque,");
                // Correlated subqueries add the settlements of type 0 invoices (recebimentos) and
                // type 1 invoices (pagamentos) whose settlement movement is on the same account
                // and whose settlement datetime falls in the period; coalesce turns "no rows" into
                // 0.
                SQL.AppendLine(" 	coalesce((select sum(fatura_baixa.faturabaixa_valor) from fatura_baixa");
                SQL.AppendLine(" 	inner join fatura on fatura.fatura_id = fatura_baixa.fatura_id");
                SQL.AppendLine(" 	inner join conta_movimentacao mov2 on mov2.contamov_id = fatura_baixa.contamov_id");
                SQL.AppendLine(" 	where fatura.fatura_tipo = 0 and mov2.conta_id = mov.conta_id");
                SQL.AppendLine(" 	and faturabaixa_datahora between @datai and @dataf), 0) as recebimentos,");
                SQL.AppendLine("     coalesce((select sum(fatura_baixa.faturabaixa_valor) from fatura_baixa");
                SQL.AppendLine(" 	inner join fatura on fatura.fatura_id = fatura_baixa.fatura_id");
                SQL.AppendLine(" 	inner join conta_movimentacao mov2 on mov2.contamov_id = fatura_baixa.contamov_id");
                SQL.AppendLine(" 	where fatura.fatura_tipo = 1 and mov2.conta_id = mov.conta_id");
                SQL.AppendLine(" 	and faturabaixa_datahora between @datai and @dataf), 0) as pagamentos");
                SQL.AppendLine("from conta_movimentacao mov");
                SQL.AppendLine("inner join conta on conta.conta_id = mov.conta_id");
                // As an inner join, it leaves out movements whose chart-of-accounts id has no
                // planoconta row.
                SQL.AppendLine("inner join planoconta on planoconta.planoconta_id = mov.planoconta_id");
                SQL.AppendLine("where mov.contamov_datahora between @datai and @dataf");

                // The lifted comparison is false when empresa is null, so the company filter is
                // skipped.
                if (empresa?.Id > 0) { SQL.AppendLine("and mov.empresa_id = @empresa_id"); }
                // The three grouping columns are the account id, name and type selected first.
                SQL.AppendLine("group by 1, 2, 3;");

                var list = new List<FluxoCaixa>();

                using (NpgsqlCommand cmd = _Conexao.GetCommand(SQL.ToString()))
                {
                    // Each DateTimeOffset is converted to its UTC DateTime before being bound as
                    // timestamptz.
                    cmd.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                    cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.UtcDateTime);
                    if (empresa?.Id > 0) cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                    using (NpgsqlDataReader dr = _Conexao.ExecuteReader(cmd))
                    {
                        while (dr.Read())
                        {
                            list.Add(DataReaderToFluxoCaixa(dr));
                        }
                    }
                }

                return list;
            }
            
        /// <summary>
        /// Builds the Conta from id, name and conta_tipo, which is parsed as short and cast to
        /// TipoConta. The sums are never null here, because each group holds at least one movement
        /// and the subqueries are coalesced.
        /// </summary>
        private FluxoCaixa DataReaderToFluxoCaixa(DbDataReader reader)
        {
            return new FluxoCaixa
            {
                Conta = new Conta { Id = int.Parse(reader["conta_id"].ToString()), Nome = reader["conta_nome"].ToString(), Tipo = (TipoConta)short.Parse(reader["conta_tipo"].ToString()) },
                EntradasBruto = decimal.Parse(reader["entrada_bruta"].ToString()),
                SaidasBruto = decimal.Parse(reader["saida_bruta"].ToString()),
                EntradasCheque = decimal.Parse(reader["entrada_cheque"].ToString()),
                SaidasCheque = decimal.Parse(reader["saida_cheque"].ToString()),
                Recebimentos = decimal.Parse(reader["recebimentos"].ToString()),
                Pagamentos = decimal.Parse(reader["pagamentos"].ToString()),
            };
        }

        /// <summary>
        /// Listar saldo de creditos de pessoa
        /// </summary>
        /// <param name="tipo">Contas a Receber ou Contas a Pagar</param>
        public List<PessoaSaldo> SaldoCreditos(FaturaTipo tipo)
        {
            // Nets credits per person for one credit type, matched against the FaturaTipo value.
            // The having clause drops people whose credits cancel out; for example, +100 and -100
            // give 0 and the person is not listed.
            var SQL = new StringBuilder();
            SQL.AppendLine("select pessoa.pessoa_id, pessoa.pessoa_razaosocial,");
            SQL.AppendLine("sum(pessoacredito.pessoacredito_valor) as saldo from pessoacredito");
            SQL.AppendLine("inner join pessoa on pessoa.pessoa_id = pessoacredito.pessoa_id");
            SQL.AppendLine("where pessoacredito.pessoacredito_tipo = @pessoacredito_tipo");
            SQL.AppendLine("group by pessoa.pessoa_id, pessoa.pessoa_razaosocial");
            SQL.AppendLine("having sum(pessoacredito.pessoacredito_valor) != 0;");

            var lista = new List<PessoaSaldo>();

            using (NpgsqlCommand cmd = _Conexao.GetCommand(SQL.ToString()))
            {
                cmd.Parameters.AddWithValue("pessoacredito_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(tipo));

                using (NpgsqlDataReader dr = _Conexao.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        lista.Add(new PessoaSaldo
                        {
                            Pessoa = new Pessoa { Id = long.Parse(dr["pessoa_id"].ToString()), RazaoSocial = dr["pessoa_razaosocial"].ToString() },
                            Saldo = decimal.Parse(dr["saldo"].ToString()),
                        });
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Listar saldo de baixas x pessoa
        /// </summary>
        /// <param name="tipo">Contas a Receber ou Contas a Pagar</param>
        /// <param name="empresa">Empresa Filtro</param>
        /// <param name="datai">Data inicial</param>
        /// <param name="dataf">Data final</param>
        public List<PessoaSaldo> SaldoBaixasPessoa(FaturaTipo tipo, Empresa empresa, DateTimeOffset datai, DateTimeOffset dataf)
        {
            // Totals settlement values per person, for invoices of one type and one company,
            // settled between datai and dataf inclusive, ordered by name. Unlike the other
            // methods, the company filter is not optional.
            var SQL = new StringBuilder();
            SQL.AppendLine("select pessoa.pessoa_id, pessoa.pessoa_razaosocial,");
            SQL.AppendLine("sum(fatura_baixa.faturabaixa_valor) as saldo from fatura_baixa");
            SQL.AppendLine("inner join fatura on fatura.fatura_id = fatura_baixa.fatura_id");
            SQL.AppendLine("inner join pessoa on pessoa.pessoa_id = fatura.pessoa_id");
            SQL.AppendLine("where fatura.fatura_tipo = @fatura_tipo and fatura.empresa_id = @empresa_id");
            SQL.AppendLine("and fatura_baixa.faturabaixa_datahora between @datai and @dataf");
            SQL.AppendLine("group by pessoa.pessoa_id, pessoa.pessoa_razaosocial order by pessoa.pessoa_razaosocial");

            var lista = new List<PessoaSaldo>();

            using (NpgsqlCommand cmd = _Conexao.GetCommand(SQL.ToString()))
            {
                cmd.Parameters.AddWithValue("fatura_tipo", NpgsqlDbType.Smallint, Convert.ToInt32(tipo));
                // empresa.Id is read directly, so empresa must not be null when this method is
                // called.
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                cmd.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.UtcDateTime);
                cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.UtcDateTime);

                using (NpgsqlDataReader dr = _Conexao.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        lista.Add(new PessoaSaldo
                        {
                            Pessoa = new Pessoa { Id = long.Parse(dr["pessoa_id"].ToString()), RazaoSocial = dr["pessoa_razaosocial"].ToString() },
                            Saldo = decimal.Parse(dr["saldo"].ToString()),
                        });
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Lists commission rows of active people, dated from current_date minus dias, optionally
        /// for one company, ordered by name. The status and company conditions sit in the join's on
        /// clause, which acts like a where clause for an inner join. Each result fills only Pessoa
        /// with Id and RazaoSocial.
        /// </summary>
        public List<PessoaComissao> NaoComissionadosXDias(Empresa empresa, int dias)
        {
            var SQL = new StringBuilder();
            SQL.AppendLine("select pessoacomissao.* pessoa_status, pessoa_razaosocial from pessoacomissao");
            SQL.AppendLine("\t\t\t\t\t  inner join pessoa on pessoa.pessoa_id = pessoacomissao.pessoa_id");
            SQL.AppendLine("\t\t\t\t\t  and pessoa.pessoa_status = @pessoa_status");
            if (empresa?.Id > 0) { SQL.AppendLine("                and pessoacomissao.empresa_id = @empresa_id"); }
            // dias is written into the SQL text itself; with dias = 30 the bound is the date 30
            // days before today.
            SQL.AppendLine($"\t\t\t\t\t  and pessoacomissao.pessoacomissao_datahora  >= (current_date - {dias})");
            SQL.AppendLine("order by pessoa.pessoa_razaosocial");
            var list = new List<PessoaComissao>();

            using (NpgsqlCommand cmd = _Conexao.GetCommand(SQL.ToString()))
            {
                if (empresa?.Id > 0) cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                // Ativo is bound as its integer value, typed as smallint.
                cmd.Parameters.AddWithValue("pessoa_status", NpgsqlDbType.Smallint, Convert.ToInt32(StatusPessoa.Ativo));

                using (NpgsqlDataReader dr = _Conexao.ExecuteReader(cmd))
                {
                    while (dr.Read())
                    {
                        list.Add(new PessoaComissao
                        {
                            Pessoa = new Pessoa { Id = long.Parse(dr["pessoa_id"].ToString()), RazaoSocial = dr["pessoa_razaosocial"].ToString() },

                        });
                    }
                }
                
            }

            return list;
        }
    }
}
