/*
 * Reads and writes the payment detail rows of a Dfe in the PostgreSQL table dfe_pagamento_detalhe,
 * using the shared connection inherited from ClasseAdoPg. Salvar sends the object to the stored
 * procedure sp_dfe_pagamento_detalhe and copies the key it returns back onto the object. Excluir,
 * Carregar and Listar use parameterized SQL. Carregar and Listar both build objects from rows
 * through DataReaderToClass. Enums are stored as integer codes and the integration flag as 0 or 1,
 * and DataReaderToClass turns both back into their typed values.
 */
namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    using Lorlaren.Core.Model;
    using Lorlaren.Tools;
    using System.Collections.Generic;

    internal sealed class DfePagamentoDetalheAdoPg : ClasseAdoPg, IDfePagamentoDetalheAdo
    {
        public DfePagamentoDetalheAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// The current Id is passed with every field, so the procedure receives the existing key,
        /// which is 0 or whatever the caller set. Dfe and DadosCartao are dereferenced directly, so
        /// both must be set before the call.
        /// </summary>
        public void Salvar(DfePagamentoDetalhe detalhe)
        {
            using (var cmd = _Conexao.GetCommand("sp_dfe_pagamento_detalhe"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_dfepagamentodetalhe_id", NpgsqlTypes.NpgsqlDbType.Bigint, detalhe.Id);
                cmd.Parameters.AddWithValue("_dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, detalhe.Dfe.Id);
                cmd.Parameters.AddWithValue("_dfepagamentodetalhe_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, System.Convert.ToInt32(detalhe.TipoPagamento));
                cmd.Parameters.AddWithValue("_dfepagamentodetalhe_forma", NpgsqlTypes.NpgsqlDbType.Smallint, System.Convert.ToInt32(detalhe.FormaPagamento));
                cmd.Parameters.AddWithValue("_dfepagamentodetalhe_valor", NpgsqlTypes.NpgsqlDbType.Numeric, detalhe.ValorPagamento);
                // The flag is stored as 1 or 0. When it is read back, only the value 1 becomes
                // true.
                cmd.Parameters.AddWithValue("_dfepagamentodetalhe_integradoautomacao", NpgsqlTypes.NpgsqlDbType.Smallint, (detalhe.DadosCartao.IntegradoAutomacao ? 1 : 0));
                cmd.Parameters.AddWithValue("_dfepagamentodetalhe_cnpjcredenciadora", NpgsqlTypes.NpgsqlDbType.Varchar, detalhe.DadosCartao.CnpjCredenciadora);
                // A missing card brand is sent as DBNull, so the column holds SQL null and not a
                // code. DataReaderToClass checks the column text with Funcoes.IsNull to restore
                // null.
                cmd.Parameters.AddWithValue("_dfepagamentodetalhe_bandeira", NpgsqlTypes.NpgsqlDbType.Smallint, detalhe.DadosCartao.Bandeira.HasValue ? (object)System.Convert.ToInt32(detalhe.DadosCartao.Bandeira.Value) : DBNull.Value);
                cmd.Parameters.AddWithValue("_dfepagamentodetalhe_codigoautorizacao", NpgsqlTypes.NpgsqlDbType.Varchar, detalhe.DadosCartao.CodigoAutorizacao);
                // The procedure reports the key through this output parameter, which is read after
                // Execute.
                cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;

                _Conexao.Execute(cmd);
                // The output value is converted from text with the current Id as the second
                // argument. For example, a returned 42 sets Id to 42.
                detalhe.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), detalhe.Id);
            }
        }

        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from dfe_pagamento_detalhe where dfepagamentodetalhe_id = @dfepagamentodetalhe_id"))
            {
                cmd.Parameters.AddWithValue("dfepagamentodetalhe_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Only the first matching row is mapped. When no row matches, the method returns null.
        /// </summary>
        public DfePagamentoDetalhe Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from dfe_pagamento_detalhe where dfepagamentodetalhe_id = @dfepagamentodetalhe_id"))
            {
                cmd.Parameters.AddWithValue("dfepagamentodetalhe_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using (var dr = _Conexao.ExecuteReader(cmd))
                {
                    if (dr.Read()) return DataReaderToClass(dr);
                }
            }
            return null;
        }

        /// <summary>
        /// Filters by pagamento.Dfe.Id, so every detail of that Dfe is returned in ascending key
        /// order. When there are no rows, the result is an empty list.
        /// </summary>
        public List<DfePagamentoDetalhe> Listar(DfePagamento pagamento)
        {
            List<DfePagamentoDetalhe> lista = new List<DfePagamentoDetalhe>();
            using (var cmd = _Conexao.GetCommand("select * from dfe_pagamento_detalhe where dfe_id = @dfe_id order by dfepagamentodetalhe_id"))
            {
                cmd.Parameters.AddWithValue("dfe_id", NpgsqlTypes.NpgsqlDbType.Bigint, pagamento.Dfe.Id);
                using (var dr = _Conexao.ExecuteReader(cmd))
                {
                    while (dr.Read()) lista.Add(DataReaderToClass(dr));
                }
            }

            return lista;
        }

        /// <summary>
        /// Each column is read as text and parsed, so a null in a numeric column other than
        /// bandeira makes the parse throw. The Dfe is created with only its Id filled in.
        /// </summary>
        private DfePagamentoDetalhe DataReaderToClass(Npgsql.NpgsqlDataReader reader)
        {
            DfePagamentoDetalhe detalhe = new DfePagamentoDetalhe()
            {
                Id = long.Parse(reader["dfepagamentodetalhe_id"].ToString()),
                Dfe = new Dfe() { Id = long.Parse(reader["dfe_id"].ToString()) },
                TipoPagamento = (DfeIndicadorPagamentoDetalhePagamento)int.Parse(reader["dfepagamentodetalhe_tipo"].ToString()),
                FormaPagamento = (DfeFormaPagamento)int.Parse(reader["dfepagamentodetalhe_forma"].ToString()),
                ValorPagamento = decimal.Parse(reader["dfepagamentodetalhe_valor"].ToString()),
                DadosCartao = new DfePagamentoDetalheCartao()
                {
                    IntegradoAutomacao = (int.Parse(reader["dfepagamentodetalhe_integradoautomacao"].ToString()) == 1),
                    CnpjCredenciadora = reader["dfepagamentodetalhe_cnpjcredenciadora"].ToString(),
                    Bandeira = Funcoes.IsNull(reader["dfepagamentodetalhe_bandeira"].ToString()) ? (DfeBandeiraCartao?)null : (DfeBandeiraCartao)int.Parse(reader["dfepagamentodetalhe_bandeira"].ToString()),
                    CodigoAutorizacao = reader["dfepagamentodetalhe_codigoautorizacao"].ToString()
                }
            };

            return detalhe;
        }
    }
}
