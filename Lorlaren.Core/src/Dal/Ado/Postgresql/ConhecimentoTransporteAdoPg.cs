/*
 * Reads and writes conhecimento_transporte rows for ConhecimentoTransporte objects. Salvar sends
 * every field to the sp_conhecimento_transporte procedure and copies the returned id back; Excluir
 * and LinkarFatura run direct statements. Carregar and Listar map rows through DataReaderToClass,
 * which the fatura link class in this namespace also uses. Listar builds its WHERE clause and its
 * parameters from the same optional filters, so the two blocks must stay in step. Optional city
 * and fatura references are stored as NULL when their id is not positive.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System.Data.Common;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class ConhecimentoTransporteAdoPg : ClasseAdoPg, IConhecimentoTransporteAdo
    {
        public ConhecimentoTransporteAdoPg(Conexao conexao) : base(conexao) { }

        #region Manipulação de dados

        /// <summary>
        /// The procedure receives the current Id and returns the stored row id in the output
        /// parameter _id. conhecimento.Id is then set from _id through Funcoes.StrToLongDef, with
        /// the current Id as the fallback value.
        /// </summary>
        public void Salvar(ConhecimentoTransporte conhecimento)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("sp_conhecimento_transporte"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_conhecimento_id", NpgsqlDbType.Bigint, conhecimento.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, conhecimento.IdEmpresa);
                // Emitente must be set, because its Id is read without a null check.
                cmd.Parameters.AddWithValue("_pessoa_emitente", NpgsqlDbType.Bigint, conhecimento.Emitente.Id);
                cmd.Parameters.AddWithValue("_conhecimento_serie", NpgsqlDbType.Varchar, conhecimento.Serie);
                cmd.Parameters.AddWithValue("_conhecimento_numero", NpgsqlDbType.Varchar, conhecimento.Numero);
                cmd.Parameters.AddWithValue("_conhecimento_chaveacesso", NpgsqlDbType.Varchar, conhecimento.ChaveAcesso);
                cmd.Parameters.AddWithValue("_conhecimento_datadocumento", NpgsqlDbType.Date, conhecimento.DataDocumento);
                cmd.Parameters.AddWithValue("_conhecimento_dataservico", NpgsqlDbType.Date, conhecimento.DataServico);
                // The TipoFrete enum is sent as its integer value in a smallint parameter.
                cmd.Parameters.AddWithValue("_conhecimento_indicadorfrete", NpgsqlDbType.Smallint, Convert.ToInt32(conhecimento.TipoFrete));
                cmd.Parameters.AddWithValue("_conhecimento_cfop", NpgsqlDbType.Integer, conhecimento.Cfop);
                cmd.Parameters.AddWithValue("_conhecimento_valorservico", NpgsqlDbType.Numeric, conhecimento.ValorServico);
                cmd.Parameters.AddWithValue("_conhecimento_desconto", NpgsqlDbType.Numeric, conhecimento.Desconto);
                cmd.Parameters.AddWithValue("_conhecimento_valordocumento", NpgsqlDbType.Numeric, conhecimento.ValorDocumento);
                cmd.Parameters.AddWithValue("_conhecimento_icms_cst", NpgsqlDbType.Varchar, conhecimento.IcmsCst);
                cmd.Parameters.AddWithValue("_conhecimento_icms_reducao", NpgsqlDbType.Numeric, conhecimento.IcmsReducao);
                cmd.Parameters.AddWithValue("_conhecimento_icms_basecalculo", NpgsqlDbType.Numeric, conhecimento.IcmsBaseCalculo);
                cmd.Parameters.AddWithValue("_conhecimento_icms_aliquota", NpgsqlDbType.Numeric, conhecimento.IcmsAliquota);
                cmd.Parameters.AddWithValue("_conhecimento_icms_valor", NpgsqlDbType.Numeric, conhecimento.IcmsValor);
                // A null city or one with Id 0 or less is sent as DBNull; for example CidadeOrigem
                // { Id = 0 } stores NULL, not 0.
                cmd.Parameters.AddWithValue("_conhecimento_cidadeorigem", NpgsqlDbType.Integer, (conhecimento.CidadeOrigem?.Id ?? 0) > 0 ? (object)conhecimento.CidadeOrigem.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("_conhecimento_cidadedestino", NpgsqlDbType.Integer, (conhecimento.CidadeDestino?.Id ?? 0) > 0 ? (object)conhecimento.CidadeDestino.Id : DBNull.Value);
                // The procedure fills this output parameter, which is read only after Execute.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

                _Conexao.Execute(cmd);

                conhecimento.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), conhecimento.Id);
            }
        }

        /// <summary>
        /// Deleting an id that does not exist removes nothing and raises no error.
        /// </summary>
        public void Excluir(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("delete from conhecimento_transporte where conhecimento_id = @conhecimento_id"))
            {
                cmd.Parameters.AddWithValue("conhecimento_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Sets or clears the single fatura_id column on the document row. A null fatura or a
        /// non-positive Id writes NULL, which unlinks it. This is separate from the
        /// conhecimento_transporte_fatura link table used by ConhecimentoTransporteFaturaAdoPg.
        /// </summary>
        public void LinkarFatura(ConhecimentoTransporte conhecimento, Fatura fatura)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("update conhecimento_transporte set fatura_id = @fatura_id where conhecimento_id = @conhecimento_id"))
            {
                cmd.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, (fatura?.Id ?? 0) > 0 ? (object)fatura.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("conhecimento_id", NpgsqlDbType.Bigint, conhecimento.Id);
                _Conexao.Execute(cmd);
            }
        }

        #endregion

        #region Métodos de consulta

        /// <summary>
        /// Returns the first matching row, or null when no row has that id. Emitente and the cities
        /// carry only their ids.
        /// </summary>
        public ConhecimentoTransporte Carregar(long id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from conhecimento_transporte where conhecimento_id = @conhecimento_id"))
            {
                cmd.Parameters.AddWithValue("conhecimento_id", NpgsqlDbType.Bigint, id);

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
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
        /// Any other CargaBusca value selects only the document columns. CargaBusca.Grade also
        /// joins in emitter name and CNPJ fields and origin and destination city names. A filter
        /// applies only when given: a positive id, a non-null date, or a string that passes
        /// Funcoes.IsNotNull. The query has no ORDER BY.
        /// </summary>
        public List<ConhecimentoTransporte> Listar(Empresa empresa, Pessoa emitente, DateTime? dataEmissaoI, DateTime? dataEmissaoF, DateTime? dataServicoI, DateTime? dataServicoF, string serie, string numero, Fatura fatura, CargaBusca carga)
        {
            StringBuilder comando = new StringBuilder();
            comando.AppendLine("select c.* from conhecimento_transporte c");

            // For Grade the basic select is dropped and replaced. The inner join on pessoa leaves
            // out documents with no matching emitter row, while the left joins keep documents
            // without cities.
            if (carga == CargaBusca.Grade)
            {
                comando.Clear();
                comando.AppendLine("select c.*, p.pessoa_razaosocial, p.pessoa_nomefantasia, p.pessoa_cnpj,");
                comando.AppendLine("origem.cidade_nome as origem, destino.cidade_nome as destino from conhecimento_transporte c");
                comando.AppendLine("inner join pessoa p on p.pessoa_id = c.pessoa_emitente");
                comando.AppendLine("left join cidade origem  on origem.cidade_id = c.conhecimento_cidadeorigem");
                comando.AppendLine("left join cidade destino on destino.cidade_id = c.conhecimento_cidadedestino");
            }

            // "where 1 = 1" lets every optional filter below start with "and", whichever filters
            // are present.
            comando.AppendLine("where 1 = 1");

            if ((empresa?.Id ?? 0) > 0)
            {
                comando.AppendLine("and c.empresa_id = @empresa_id");
            }

            if ((emitente?.Id ?? 0) > 0)
            {
                comando.AppendLine("and c.pessoa_emitente = @pessoa_emitente");
            }

            // Both bounds give an inclusive between, one bound gives a one-sided range, and no
            // bound adds nothing. For example, only an end date yields conhecimento_datadocumento
            // <= @emissaof.
            if (dataEmissaoI != null && dataEmissaoF != null)
            {
                comando.AppendLine("and c.conhecimento_datadocumento between @emissaoi and @emissaof");
            }
            else if (dataEmissaoI != null)
            {
                comando.AppendLine("and c.conhecimento_datadocumento >= @emissaoi");
            }
            else if (dataEmissaoF != null)
            {
                comando.AppendLine("and c.conhecimento_datadocumento <= @emissaof");
            }

            if (dataServicoI != null && dataServicoF != null)
            {
                comando.AppendLine("and c.conhecimento_dataservico between @servicoi and @servicof");
            }
            else if (dataServicoI != null)
            {
                comando.AppendLine("and c.conhecimento_dataservico >= @servicoi");
            }
            else if (dataServicoF != null)
            {
                comando.AppendLine("and c.conhecimento_dataservico <= @servicof");
            }

            // Serie and numero are matched exactly, with no pattern or case folding.
            if (Funcoes.IsNotNull(serie))
            {
                comando.AppendLine("and c.conhecimento_serie = @conhecimento_serie");
            }

            if (Funcoes.IsNotNull(numero))
            {
                comando.AppendLine("and c.conhecimento_numero = @conhecimento_numero");
            }

            // This filter uses the document's own fatura_id column, the one set by LinkarFatura,
            // not the link table.
            if ((fatura?.Id ?? 0) > 0)
            {
                comando.AppendLine("and c.fatura_id = @fatura_id");
            }

            List<ConhecimentoTransporte> lista = new List<ConhecimentoTransporte>();

            // Parameters are added under the same tests as the clauses above. Each date is added
            // whenever it is present, which covers what every date branch uses.
            using (NpgsqlCommand cmd = _Conexao.GetCommand(comando.ToString()))
            {
                if ((empresa?.Id ?? 0) > 0)
                {
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                }

                if ((emitente?.Id ?? 0) > 0)
                {
                    cmd.Parameters.AddWithValue("pessoa_emitente", NpgsqlDbType.Bigint, emitente.Id);
                }

                if (dataEmissaoI != null)
                {
                    cmd.Parameters.AddWithValue("emissaoi", NpgsqlDbType.Date, dataEmissaoI.Value);
                }

                if (dataEmissaoF != null)
                {
                    cmd.Parameters.AddWithValue("emissaof", NpgsqlDbType.Date, dataEmissaoF.Value);
                }

                if (dataServicoI != null)
                {
                    cmd.Parameters.AddWithValue("servicoi", NpgsqlDbType.Date, dataServicoI.Value);
                }

                if (dataServicoF != null)
                {
                    cmd.Parameters.AddWithValue("servicof", NpgsqlDbType.Date, dataServicoF.Value);
                }

                if (Funcoes.IsNotNull(serie))
                {
                    cmd.Parameters.AddWithValue("conhecimento_serie", NpgsqlDbType.Varchar, serie);
                }

                if (Funcoes.IsNotNull(numero))
                {
                    cmd.Parameters.AddWithValue("conhecimento_numero", NpgsqlDbType.Varchar, numero);
                }

                if ((fatura?.Id ?? 0) > 0)
                {
                    cmd.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, fatura.Id);
                }

                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        ConhecimentoTransporte c = DataReaderToClass(reader);

                        // The extra columns exist only in the Grade query. City names are filled
                        // only when DataReaderToClass built a city with a positive id; a NULL city
                        // column leaves the city null.
                        if (carga == CargaBusca.Grade)
                        {
                            c.Emitente.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            c.Emitente.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                            c.Emitente.Cnpj = reader["pessoa_cnpj"].ToString();

                            if (c.CidadeOrigem?.Id > 0)
                            {
                                c.CidadeOrigem.Nome = reader["origem"].ToString();
                            }

                            if (c.CidadeDestino?.Id > 0)
                            {
                                c.CidadeDestino.Nome = reader["destino"].ToString();
                            }
                        }

                        lista.Add(c);
                    }
                }
            }

            return lista;
        }

        #endregion

        #region Métodos Auxiliares

        /// <summary>
        /// Converts each column through its string form. A NULL in any numeric or date column other
        /// than the two cities turns into an empty string, and Parse throws on it. Emitente gets
        /// only its Id. Each city is null when Funcoes.IsNull accepts the column text (empty for a
        /// database NULL); otherwise it is a Cidade holding only its Id.
        /// </summary>
        internal ConhecimentoTransporte DataReaderToClass(DbDataReader reader)
        {
            return new ConhecimentoTransporte
            {
                Id = long.Parse(reader["conhecimento_id"].ToString()),
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Emitente = new Pessoa { Id = long.Parse(reader["pessoa_emitente"].ToString()) },
                Serie = reader["conhecimento_serie"].ToString(),
                Numero = reader["conhecimento_numero"].ToString(),
                ChaveAcesso = reader["conhecimento_chaveacesso"].ToString(),
                DataDocumento = DateTime.Parse(reader["conhecimento_datadocumento"].ToString()),
                DataServico = DateTime.Parse(reader["conhecimento_dataservico"].ToString()),
                TipoFrete = (ConhecimentoTipo)short.Parse(reader["conhecimento_indicadorfrete"].ToString()),
                Cfop = int.Parse(reader["conhecimento_cfop"].ToString()),
                ValorServico = decimal.Parse(reader["conhecimento_valorservico"].ToString()),
                Desconto = decimal.Parse(reader["conhecimento_desconto"].ToString()),
                ValorDocumento = decimal.Parse(reader["conhecimento_valordocumento"].ToString()),
                IcmsCst = reader["conhecimento_icms_cst"].ToString(),
                IcmsReducao = decimal.Parse(reader["conhecimento_icms_reducao"].ToString()),
                IcmsBaseCalculo = decimal.Parse(reader["conhecimento_icms_basecalculo"].ToString()),
                IcmsAliquota = decimal.Parse(reader["conhecimento_icms_aliquota"].ToString()),
                IcmsValor = decimal.Parse(reader["conhecimento_icms_valor"].ToString()),
                CidadeOrigem = Funcoes.IsNull(reader["conhecimento_cidadeorigem"].ToString()) ? null : new Cidade { Id = int.Parse(reader["conhecimento_cidadeorigem"].ToString()) },
                CidadeDestino = Funcoes.IsNull(reader["conhecimento_cidadedestino"].ToString()) ? null : new Cidade { Id = int.Parse(reader["conhecimento_cidadedestino"].ToString()) },
            };
        }

        #endregion
    }
}
