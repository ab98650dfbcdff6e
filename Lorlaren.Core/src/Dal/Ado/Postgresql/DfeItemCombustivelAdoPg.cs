/*
 * Stores the fuel data of a document item in dfe_item_combustivel, with the item id as the key:
 * product codes, gas percentages, CIDE base, rate and value, and pump readings. Salvar sends all
 * fields to a stored procedure. Excluir deletes by item id. Carregar reads the first matching row
 * and maps it back through DataReaderToClass. The mapping converts every column through its text
 * form, so the column names and the text formats written by Salvar must match what
 * DataReaderToClass parses.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System.Data;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemCombustivelAdoPg : ClasseAdoPg, IDfeItemCombustivelAdo
    {
        public DfeItemCombustivelAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        /// <summary>
        /// combustivel.DfeItem must be non-null. Numeric fields are sent as NpgsqlDbType.Numeric,
        /// the three pump numbers as Integer, and the codes as Varchar. The parameter names must
        /// match the names declared by sp_dfe_item_combustivel.
        /// </summary>
        public void Salvar(DfeItemCombustivel combustivel)
        {
            using (var cmd = _Conexao.GetCommand("sp_dfe_item_combustivel"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, combustivel.DfeItem.Id);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_codigoanp", NpgsqlDbType.Varchar, combustivel.CodigoAnp);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_descricaoanp", NpgsqlDbType.Varchar, combustivel.DescricaoAnp);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_percentualglp", NpgsqlDbType.Numeric, combustivel.PercentualGlp);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_percentualgasnaturalparaglp", NpgsqlDbType.Numeric, combustivel.PercentualGasNaturalParaGlp);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_percentualgasnaturalnacional", NpgsqlDbType.Numeric, combustivel.PercentualGasNaturalNacional);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_percentualgasnaturalimportado", NpgsqlDbType.Numeric, combustivel.PercentualGasNaturalImportado);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_valorpartida", NpgsqlDbType.Numeric, combustivel.ValorPartida);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_codigocodif", NpgsqlDbType.Varchar, combustivel.CodigoCodif);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_quantidadetemperaturaambiente", NpgsqlDbType.Numeric, combustivel.QuantidadeTemperaturaAmbiente);
                // The state enum is stored as text from ToString. For a defined member this is the
                // member name, which Enum.Parse in DataReaderToClass turns back into the same
                // value.
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_ufconsumo", NpgsqlDbType.Varchar, combustivel.UfConsumo.ToString());
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_cidebasecalculo", NpgsqlDbType.Numeric, combustivel.CideBaseCalculo);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_cidealiquota", NpgsqlDbType.Numeric, combustivel.CideAliquota);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_cidevalor", NpgsqlDbType.Numeric, combustivel.CideValor);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_encerrantenumerobico", NpgsqlDbType.Integer, combustivel.EncerranteNumeroBico);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_encerrantenumerobomba", NpgsqlDbType.Integer, combustivel.EncerranteNumeroBomba);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_encerrantenumerotanque", NpgsqlDbType.Integer, combustivel.EncerranteNumeroTanque);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_encerrantevalorinicio", NpgsqlDbType.Numeric, combustivel.EncerranteValorInicio);
                cmd.Parameters.AddWithValue("_dfeitemcombustivel_encerrantevalorfim", NpgsqlDbType.Numeric, combustivel.EncerranteValorFim);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Removes the fuel row or rows of this item only. Nothing else about the item is touched.
        /// </summary>
        public void Excluir(DfeItem item)
        {
            using (var cmd = _Conexao.GetCommand("delete from dfe_item_combustivel where dfeitem_id = @dfeitem_id"))
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the first row found for the item, or null when there is none. The reader is
        /// disposed before the method returns.
        /// </summary>
        public DfeItemCombustivel Carregar(DfeItem item)
        {
            using (var cmd = _Conexao.GetCommand("select * from dfe_item_combustivel where dfeitem_id = @dfeitem_id"))
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);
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
        /// Only DfeItem.Id is filled in the nested item. A NULL in any numeric column makes the
        /// matching Parse throw, because DBNull converts to an empty string. The three text fields
        /// become an empty string, not null, when the column is NULL.
        /// </summary>
        private DfeItemCombustivel DataReaderToClass(NpgsqlDataReader reader)
        {
            return new DfeItemCombustivel()
            {
                DfeItem = new DfeItem() { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                CodigoAnp = reader["dfeitemcombustivel_codigoanp"].ToString(),
                DescricaoAnp = reader["dfeitemcombustivel_descricaoanp"].ToString(),
                PercentualGlp = decimal.Parse(reader["dfeitemcombustivel_percentualglp"].ToString()),
                PercentualGasNaturalParaGlp = decimal.Parse(reader["dfeitemcombustivel_percentualgasnaturalparaglp"].ToString()),
                PercentualGasNaturalNacional = decimal.Parse(reader["dfeitemcombustivel_percentualgasnaturalnacional"].ToString()),
                PercentualGasNaturalImportado = decimal.Parse(reader["dfeitemcombustivel_percentualgasnaturalimportado"].ToString()),
                ValorPartida = decimal.Parse(reader["dfeitemcombustivel_valorpartida"].ToString()),
                CodigoCodif = reader["dfeitemcombustivel_codigocodif"].ToString(),
                QuantidadeTemperaturaAmbiente = decimal.Parse(reader["dfeitemcombustivel_quantidadetemperaturaambiente"].ToString()),
                UfConsumo = (UnidadeFederativa)System.Enum.Parse(typeof(UnidadeFederativa), reader["dfeitemcombustivel_ufconsumo"].ToString()),
                CideBaseCalculo = decimal.Parse(reader["dfeitemcombustivel_cidebasecalculo"].ToString()),
                CideAliquota = decimal.Parse(reader["dfeitemcombustivel_cidealiquota"].ToString()),
                CideValor = decimal.Parse(reader["dfeitemcombustivel_cidevalor"].ToString()),
                EncerranteNumeroBico = int.Parse(reader["dfeitemcombustivel_encerrantenumerobico"].ToString()),
                EncerranteNumeroBomba = int.Parse(reader["dfeitemcombustivel_encerrantenumerobomba"].ToString()),
                EncerranteNumeroTanque = int.Parse(reader["dfeitemcombustivel_encerrantenumerotanque"].ToString()),
                EncerranteValorInicio = decimal.Parse(reader["dfeitemcombustivel_encerrantevalorinicio"].ToString()),
                EncerranteValorFim = decimal.Parse(reader["dfeitemcombustivel_encerrantevalorfim"].ToString())
            };
        }
    }
}
