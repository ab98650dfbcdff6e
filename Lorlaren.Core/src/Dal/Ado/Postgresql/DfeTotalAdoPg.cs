/*
 * Reads and writes the totals of a Dfe in a PostgreSQL table named dfe_total, keyed by the Dfe's
 * id, through the connection held by the ClasseAdoPg base class. Salvar sends every total as a
 * typed parameter to the stored procedure sp_dfe_total. Excluir deletes by id, and Carregar
 * selects by id and hands the first row to DataReaderToClass. DataReaderToClass rebuilds a
 * DfeTotal from column names that mirror the procedure's parameter names without the leading
 * underscore. The ICMS and IBS/CBS groups are always present. The ISSQN and retention groups are
 * optional: they travel as database nulls and come back as null objects when no column of the
 * group holds a value.
 */
using Npgsql;
using Lorlaren.Core;
using Lorlaren.Core.Model;
using NpgsqlTypes;
using Lorlaren.Tools;
using System.Data;
using System;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// Implements IDfeTotalAdo for PostgreSQL. It keeps no state of its own beyond the inherited
    /// _Conexao, which every method uses to build and run its command.
    /// </summary>
    internal sealed class DfeTotalAdoPg : ClasseAdoPg, IDfeTotalAdo
    {
        /// <summary>
        /// The connection is handed to the base class, which exposes it as _Conexao, so each
        /// instance works on the connection it was built with.
        /// </summary>
        public DfeTotalAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        /// <summary>
        /// Writes one DfeTotal with a single stored procedure call. total.Dfe, total.IcmsTotal and
        /// total.IbsCbsTotal are dereferenced directly, so all three must be set before calling.
        /// IssqnTotal and RetencoesTotal may be null.
        /// </summary>
        public void Salvar(DfeTotal total)
        {
            // The text passed to GetCommand is the procedure name, not SQL. The using block
            // disposes the command once Execute returns or throws.
            using (NpgsqlCommand comando = _Conexao.GetCommand("sp_dfe_total"))
            {
                // Setting StoredProcedure makes Npgsql treat the command text as the name of a
                // routine to call, rather than as a statement to run.
                comando.CommandType = CommandType.StoredProcedure;
                // This id ties the row to its Dfe, and it is the same key that Excluir and
                // Carregar filter on.
                comando.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, total.Dfe.Id);

                // The ICMS group is sent as plain decimals typed Numeric, with no null handling.
                // DataReaderToClass reads each one back with decimal.Parse, so these columns are
                // expected to hold a value in every row.
                comando.Parameters.AddWithValue("_dfetotal_icmstot_produtosvalor", NpgsqlDbType.Numeric, total.IcmsTotal.ProdutosValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_fretevalor", NpgsqlDbType.Numeric, total.IcmsTotal.FreteValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_segurovalor", NpgsqlDbType.Numeric, total.IcmsTotal.SeguroValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_descontovalor", NpgsqlDbType.Numeric, total.IcmsTotal.DescontoValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_outrosvalor", NpgsqlDbType.Numeric, total.IcmsTotal.OutrosValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_icmsbasecalculo", NpgsqlDbType.Numeric, total.IcmsTotal.IcmsBaseCalculo);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_icms", NpgsqlDbType.Numeric, total.IcmsTotal.IcmsValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_icmsvalordesonerado", NpgsqlDbType.Numeric, total.IcmsTotal.IcmsValorDesonerado);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_icmsstbasecalculo", NpgsqlDbType.Numeric, total.IcmsTotal.IcmsStBaseCalculo);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_icmsst", NpgsqlDbType.Numeric, total.IcmsTotal.IcmsStValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_ii", NpgsqlDbType.Numeric, total.IcmsTotal.IiValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_ipi", NpgsqlDbType.Numeric, total.IcmsTotal.IpiValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_pis", NpgsqlDbType.Numeric, total.IcmsTotal.PisValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_cofins", NpgsqlDbType.Numeric, total.IcmsTotal.CofinsValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_fcp", NpgsqlDbType.Numeric, total.IcmsTotal.FcpValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_fcpst", NpgsqlDbType.Numeric, total.IcmsTotal.FcpStValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_fcpuf", NpgsqlDbType.Numeric, total.IcmsTotal.FcpUfDestValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_fcpstretido", NpgsqlDbType.Numeric, total.IcmsTotal.FcpStRetidoValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_ipidevolucao", NpgsqlDbType.Numeric, total.IcmsTotal.IpiDevolValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_icmsufremetente", NpgsqlDbType.Numeric, total.IcmsTotal.IcmsUfRemetenteValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_icmsufdestino", NpgsqlDbType.Numeric, total.IcmsTotal.IcmsUfDestValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_tributos", NpgsqlDbType.Numeric, total.IcmsTotal.TributosValor);
                comando.Parameters.AddWithValue("_dfetotal_icmstot_total", NpgsqlDbType.Numeric, total.IcmsTotal.TotalValor);

                // The regime code is converted to an int and sent as Smallint; DataReaderToClass
                // casts the int back to DfeRegTribIssqn. For example, a code whose numeric value
                // is 3 is stored as 3 and read back as (DfeRegTribIssqn)3. When the group or the
                // code is null, DBNull.Value is sent instead.
                comando.Parameters.AddWithValue("_dfetotal_issqntot_codigoregimeespecial", NpgsqlDbType.Smallint, total.IssqnTotal?.CodigoRegimeEspecial != null ? (object)Convert.ToInt32(total.IssqnTotal.CodigoRegimeEspecial) : DBNull.Value);
                // Each optional parameter follows the same pattern. The ?. operator yields null
                // when IssqnTotal itself is null, so one test covers both a missing group and a
                // missing field. The (object) cast lets the two branches of the conditional share
                // a type with DBNull.Value. If IssqnTotal is null, all twelve ISSQN parameters go
                // out as database nulls.
                comando.Parameters.AddWithValue("_dfetotal_issqntot_datacompetencia", NpgsqlDbType.Date, total.IssqnTotal?.DataCompetencia != null ? (object)total.IssqnTotal.DataCompetencia : DBNull.Value);
                // ServicoValor is the one ISSQN decimal that DataReaderToClass reads with a
                // default of 0 instead of decimal.Parse, so a null stored here still loads.
                comando.Parameters.AddWithValue("_dfetotal_issqntot_servicovalor", NpgsqlDbType.Numeric, total.IssqnTotal?.ServicoValor != null ? (object)total.IssqnTotal.ServicoValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_issqntot_descontoincondicionado", NpgsqlDbType.Numeric, total.IssqnTotal?.DescontoIncondicionadoValor != null ? (object)total.IssqnTotal.DescontoIncondicionadoValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_issqntot_descontocondicionado", NpgsqlDbType.Numeric, total.IssqnTotal?.DescontoCondicionadoValor != null ? (object)total.IssqnTotal.DescontoCondicionadoValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_issqntot_retencoesoutro", NpgsqlDbType.Numeric, total.IssqnTotal?.RetencoesOutroValor != null ? (object)total.IssqnTotal.RetencoesOutroValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_issqntot_deducaobasecalculo", NpgsqlDbType.Numeric, total.IssqnTotal?.DeducaoBaseCalculoValor != null ? (object)total.IssqnTotal.DeducaoBaseCalculoValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_issqntot_issqnbasecalculo", NpgsqlDbType.Numeric, total.IssqnTotal?.IssqnBaseCalculo != null ? (object)total.IssqnTotal.IssqnBaseCalculo : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_issqntot_issqnretencao", NpgsqlDbType.Numeric, total.IssqnTotal?.IssRetencaoValor != null ? (object)total.IssqnTotal.IssRetencaoValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_issqntot_issqn", NpgsqlDbType.Numeric, total.IssqnTotal?.IssValor != null ? (object)total.IssqnTotal.IssValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_issqntot_issqnpis", NpgsqlDbType.Numeric, total.IssqnTotal?.PisValor != null ? (object)total.IssqnTotal.PisValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_issqntot_issqncofins", NpgsqlDbType.Numeric, total.IssqnTotal?.CofinsValor != null ? (object)total.IssqnTotal.CofinsValor : DBNull.Value);

                // The retention group uses the same null pattern as ISSQN, so a null
                // RetencoesTotal stores seven database nulls. DataReaderToClass turns such a row
                // back into a null RetencoesTotal.
                comando.Parameters.AddWithValue("_dfetotal_rettotal_pisretido", NpgsqlDbType.Numeric, total.RetencoesTotal?.PisRetidoValor != null ? (object)total.RetencoesTotal.PisRetidoValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_rettotal_cofinsretido", NpgsqlDbType.Numeric, total.RetencoesTotal?.CofinsRetidoValor != null ? (object)total.RetencoesTotal.CofinsRetidoValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_rettotal_csllretido", NpgsqlDbType.Numeric, total.RetencoesTotal?.CsllRetidoValor != null ? (object)total.RetencoesTotal.CsllRetidoValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_rettotal_irrfbasecalculo", NpgsqlDbType.Numeric, total.RetencoesTotal?.IrrfBaseCalculo != null ? (object)total.RetencoesTotal.IrrfBaseCalculo : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_rettotal_irrfretido", NpgsqlDbType.Numeric, total.RetencoesTotal?.IrrfRetidoValor != null ? (object)total.RetencoesTotal.IrrfRetidoValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_rettotal_previdenciaretidobasecalculo", NpgsqlDbType.Numeric, total.RetencoesTotal?.PrevidenciaRetidoBaseCalculoValor != null ? (object)total.RetencoesTotal.PrevidenciaRetidoBaseCalculoValor : DBNull.Value);
                comando.Parameters.AddWithValue("_dfetotal_rettotal_previdenciaretido", NpgsqlDbType.Numeric, total.RetencoesTotal?.PrevidenciaRetidoValor != null ? (object)total.RetencoesTotal.PrevidenciaRetidoValor : DBNull.Value);

                // Total2 and IcmsDestacado sit directly on DfeTotal and are sent without null
                // handling. They are read back with decimal.Parse, so both columns need a value.
                comando.Parameters.AddWithValue("_dfetotal_valor2_total", NpgsqlDbType.Numeric, total.Total2);
                comando.Parameters.AddWithValue("_dfetotal_icmsdestacado", NpgsqlDbType.Numeric, total.IcmsDestacado);

                // Like ICMS, the IBS/CBS group is written unconditionally, and DataReaderToClass
                // parses each column with decimal.Parse when loading.
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_ibscbsbasecalculo", NpgsqlDbType.Numeric, total.IbsCbsTotal.IbsCbsBaseCalculo);
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_ibsufvalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.IbsUfValor);
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_ibsufdifvalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.IbsUfDifValor);
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_ibsmunvalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.IbsMunValor);
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_ibsmundifvalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.IbsMunDifValor);
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_cbsvalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.CbsValor);
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_cbsdifvalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.CbsDifValor);

                // The six Mono values belong to the same IbsCbsTotal object and follow the same
                // rule: sent as Numeric without null checks, and read back from columns of the
                // same names.
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_ibsmonovalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.IbsMonoValor);
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_ibsmonoretidovalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.IbsMonoRetidoValor);
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_ibsmonoretencaovalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.IbsMonoRetencaoValor);
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_cbsmonovalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.CbsMonoValor);
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_cbsmonoretidovalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.CbsMonoRetidoValor);
                comando.Parameters.AddWithValue("_dfetotal_ibscbs_cbsmonoretencaovalor", NpgsqlDbType.Numeric, total.IbsCbsTotal.CbsMonoRetencaoValor);

                // Execute runs the procedure over the shared connection. Whether a row is inserted
                // or replaced is decided inside sp_dfe_total, not here.
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Removes the totals stored for dfe.Id, using only the id from the given Dfe.
        /// </summary>
        public void Excluir(Dfe dfe)
        {
            // The id is bound as a parameter rather than spliced into the SQL text.
            using (NpgsqlCommand comando = _Conexao.GetCommand("delete from dfe_total where dfe_id = @dfe_id"))
            {
                // Npgsql matches the name dfe_id to the @dfe_id placeholder in the text, so the
                // two must stay in step if either is renamed.
                comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                _Conexao.Execute(comando);
            }
        }

        /// <summary>
        /// Returns the stored totals for dfe.Id, or null when no row exists.
        /// </summary>
        public DfeTotal Carregar(Dfe dfe)
        {
            // select * brings every column. DataReaderToClass reads them by name, so column order
            // in the table does not matter, but every name it asks for must exist.
            using (NpgsqlCommand comando = _Conexao.GetCommand("select * from dfe_total where dfe_id = @dfe_id"))
            {
                comando.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
                // The reader is disposed when its using block ends, which includes the early
                // return inside it.
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(comando))
                {
                    // Only the first row is mapped; any further rows with the same dfe_id are not
                    // read.
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }
            // Reached only when Read finds no row, so callers must handle a null result.
            return null;
        }
        /// <summary>
        /// Maps the current row of an already-positioned reader into a new DfeTotal and does not
        /// advance it. It is internal, so other classes in the assembly can reuse it on their own
        /// readers.
        /// </summary>
        internal DfeTotal DataReaderToClass(NpgsqlDataReader reader)
        {
            // Each value goes through ToString and back through a parse. A boxed decimal prints in
            // the current culture and decimal.Parse reads in the current culture, so the round
            // trip agrees. A database null prints as an empty string, which decimal.Parse rejects
            // with a FormatException. The ISSQN group becomes null only when Funcoes.IsNotNull
            // returns false for all twelve of its columns. Otherwise its regime code, date and
            // ServicoValor tolerate nulls, while the other nine columns must hold values. The
            // retention group is null under the same all-columns test, and once present all seven
            // of its columns are parsed strictly.
            DfeTotal DfeTotal = new DfeTotal()
            {
                Dfe = new Dfe() { Id = long.Parse(reader["dfe_id"].ToString()) },

                Total2 = decimal.Parse(reader["dfetotal_valor2_total"].ToString()),
                IcmsDestacado = decimal.Parse(reader["dfetotal_icmsdestacado"].ToString()),

                IcmsTotal = new DfeTotalIcms()
                {
                    ProdutosValor = decimal.Parse(reader["dfetotal_icmstot_produtosvalor"].ToString()),
                    FreteValor = decimal.Parse(reader["dfetotal_icmstot_fretevalor"].ToString()),
                    SeguroValor = decimal.Parse(reader["dfetotal_icmstot_segurovalor"].ToString()),
                    DescontoValor = decimal.Parse(reader["dfetotal_icmstot_descontovalor"].ToString()),
                    OutrosValor = decimal.Parse(reader["dfetotal_icmstot_outrosvalor"].ToString()),
                    IcmsBaseCalculo = decimal.Parse(reader["dfetotal_icmstot_icmsbasecalculo"].ToString()),
                    IcmsValor = decimal.Parse(reader["dfetotal_icmstot_icms"].ToString()),
                    IcmsValorDesonerado = decimal.Parse(reader["dfetotal_icmstot_icmsvalordesonerado"].ToString()),
                    IcmsStBaseCalculo = decimal.Parse(reader["dfetotal_icmstot_icmsstbasecalculo"].ToString()),
                    IcmsStValor = decimal.Parse(reader["dfetotal_icmstot_icmsst"].ToString()),
                    IiValor = decimal.Parse(reader["dfetotal_icmstot_ii"].ToString()),
                    IpiValor = decimal.Parse(reader["dfetotal_icmstot_ipi"].ToString()),
                    PisValor = decimal.Parse(reader["dfetotal_icmstot_pis"].ToString()),
                    CofinsValor = decimal.Parse(reader["dfetotal_icmstot_cofins"].ToString()),
                    FcpValor = decimal.Parse(reader["dfetotal_icmstot_fcp"].ToString()),
                    FcpStValor = decimal.Parse(reader["dfetotal_icmstot_fcpst"].ToString()),
                    FcpUfDestValor = decimal.Parse(reader["dfetotal_icmstot_fcpuf"].ToString()),
                    FcpStRetidoValor = decimal.Parse(reader["dfetotal_icmstot_fcpstretido"].ToString()),
                    IpiDevolValor = decimal.Parse(reader["dfetotal_icmstot_ipidevolucao"].ToString()),
                    IcmsUfRemetenteValor = decimal.Parse(reader["dfetotal_icmstot_icmsufremetente"].ToString()),
                    IcmsUfDestValor = decimal.Parse(reader["dfetotal_icmstot_icmsufdestino"].ToString()),
                    TributosValor = decimal.Parse(reader["dfetotal_icmstot_tributos"].ToString()),
                    TotalValor = decimal.Parse(reader["dfetotal_icmstot_total"].ToString())
                },

                IssqnTotal = (!Funcoes.IsNotNull(reader["dfetotal_issqntot_codigoregimeespecial"].ToString()) &&
                             !Funcoes.IsNotNull(reader["dfetotal_issqntot_datacompetencia"].ToString()) &&
                             !Funcoes.IsNotNull(reader["dfetotal_issqntot_servicovalor"].ToString()) &&
                             !Funcoes.IsNotNull(reader["dfetotal_issqntot_descontoincondicionado"].ToString()) &&
                             !Funcoes.IsNotNull(reader["dfetotal_issqntot_descontocondicionado"].ToString()) &&
                             !Funcoes.IsNotNull(reader["dfetotal_issqntot_retencoesoutro"].ToString()) &&
                             !Funcoes.IsNotNull(reader["dfetotal_issqntot_deducaobasecalculo"].ToString()) &&
                             !Funcoes.IsNotNull(reader["dfetotal_issqntot_issqnbasecalculo"].ToString()) &&
                             !Funcoes.IsNotNull(reader["dfetotal_issqntot_issqnretencao"].ToString()) &&
                             !Funcoes.IsNotNull(reader["dfetotal_issqntot_issqn"].ToString()) &&
                             !Funcoes.IsNotNull(reader["dfetotal_issqntot_issqnpis"].ToString()) &&
                             !Funcoes.IsNotNull(reader["dfetotal_issqntot_issqncofins"].ToString())
                             )
                             ? null :
                             new DfeTotalIssqn()
                             {
                                 CodigoRegimeEspecial = Funcoes.IsNotNull(reader["dfetotal_issqntot_codigoregimeespecial"].ToString()) ? (DfeRegTribIssqn?)Convert.ToInt32(reader["dfetotal_issqntot_codigoregimeespecial"].ToString()) : null,
                                 DataCompetencia = Funcoes.StrToDateNull(reader["dfetotal_issqntot_datacompetencia"].ToString()),
                                 ServicoValor = Funcoes.StrToDecimalDef(reader["dfetotal_issqntot_servicovalor"].ToString(), 0),
                                 DescontoCondicionadoValor = decimal.Parse(reader["dfetotal_issqntot_descontocondicionado"].ToString()),
                                 DescontoIncondicionadoValor = decimal.Parse(reader["dfetotal_issqntot_descontoincondicionado"].ToString()),
                                 RetencoesOutroValor = decimal.Parse(reader["dfetotal_issqntot_retencoesoutro"].ToString()),
                                 DeducaoBaseCalculoValor = decimal.Parse(reader["dfetotal_issqntot_deducaobasecalculo"].ToString()),
                                 IssqnBaseCalculo = decimal.Parse(reader["dfetotal_issqntot_issqnbasecalculo"].ToString()),
                                 IssRetencaoValor = decimal.Parse(reader["dfetotal_issqntot_issqnretencao"].ToString()),
                                 IssValor = decimal.Parse(reader["dfetotal_issqntot_issqn"].ToString()),
                                 PisValor = decimal.Parse(reader["dfetotal_issqntot_issqnpis"].ToString()),
                                 CofinsValor = decimal.Parse(reader["dfetotal_issqntot_issqncofins"].ToString())
                             },

                RetencoesTotal = (!Funcoes.IsNotNull(reader["dfetotal_rettotal_pisretido"].ToString()) &&
                                 !Funcoes.IsNotNull(reader["dfetotal_rettotal_cofinsretido"].ToString()) &&
                                 !Funcoes.IsNotNull(reader["dfetotal_rettotal_csllretido"].ToString()) &&
                                 !Funcoes.IsNotNull(reader["dfetotal_rettotal_irrfbasecalculo"].ToString()) &&
                                 !Funcoes.IsNotNull(reader["dfetotal_rettotal_irrfretido"].ToString()) &&
                                 !Funcoes.IsNotNull(reader["dfetotal_rettotal_previdenciaretidobasecalculo"].ToString()) &&
                                 !Funcoes.IsNotNull(reader["dfetotal_rettotal_previdenciaretido"].ToString())
                                 )
                                 ? null :
                                 new DfeTotalRetTrib()
                                 {
                                     PisRetidoValor = decimal.Parse(reader["dfetotal_rettotal_pisretido"].ToString()),
                                     CofinsRetidoValor = decimal.Parse(reader["dfetotal_rettotal_cofinsretido"].ToString()),
                                     CsllRetidoValor = decimal.Parse(reader["dfetotal_rettotal_csllretido"].ToString()),
                                     IrrfBaseCalculo = decimal.Parse(reader["dfetotal_rettotal_irrfbasecalculo"].ToString()),
                                     IrrfRetidoValor = decimal.Parse(reader["dfetotal_rettotal_irrfretido"].ToString()),
                                     PrevidenciaRetidoBaseCalculoValor = decimal.Parse(reader["dfetotal_rettotal_previdenciaretidobasecalculo"].ToString()),
                                     PrevidenciaRetidoValor = decimal.Parse(reader["dfetotal_rettotal_previdenciaretido"].ToString())
                                 },
                IbsCbsTotal = new DfeTotalIbsCbs()
                {
                    IbsCbsBaseCalculo = decimal.Parse(reader["dfetotal_ibscbs_ibscbsbasecalculo"].ToString()),
                    IbsUfValor = decimal.Parse(reader["dfetotal_ibscbs_ibsufvalor"].ToString()),
                    IbsUfDifValor = decimal.Parse(reader["dfetotal_ibscbs_ibsufdifvalor"].ToString()),
                    IbsMunValor = decimal.Parse(reader["dfetotal_ibscbs_ibsmunvalor"].ToString()),
                    IbsMunDifValor = decimal.Parse(reader["dfetotal_ibscbs_ibsmundifvalor"].ToString()),
                    CbsValor = decimal.Parse(reader["dfetotal_ibscbs_cbsvalor"].ToString()),
                    CbsDifValor = decimal.Parse(reader["dfetotal_ibscbs_cbsdifvalor"].ToString()),
                    IbsMonoValor = decimal.Parse(reader["dfetotal_ibscbs_ibsmonovalor"].ToString()),
                    IbsMonoRetidoValor = decimal.Parse(reader["dfetotal_ibscbs_ibsmonoretidovalor"].ToString()),
                    IbsMonoRetencaoValor = decimal.Parse(reader["dfetotal_ibscbs_ibsmonoretencaovalor"].ToString()),
                    CbsMonoValor = decimal.Parse(reader["dfetotal_ibscbs_cbsmonovalor"].ToString()),
                    CbsMonoRetidoValor = decimal.Parse(reader["dfetotal_ibscbs_cbsmonoretidovalor"].ToString()),
                    CbsMonoRetencaoValor = decimal.Parse(reader["dfetotal_ibscbs_cbsmonoretencaovalor"].ToString())
                }
            };
            // The returned object's Dfe is a new instance carrying only Id. It is not the Dfe
            // passed to Carregar, so any other fields the caller needs must come from the caller's
            // own Dfe.
            return DfeTotal;
        }
    }
}
