/*
 * Persists the new-vehicle detail attached to a document item in PostgreSQL. Salvar sends every
 * field to the sp_dfe_item_veiculo_novo stored procedure, Excluir deletes the row for an item, and
 * Carregar reads it back through DataReaderToClass. Reads and deletes are keyed by dfeitem_id
 * alone, and Carregar takes only the first matching row. All commands come from the _Conexao
 * connection inherited from ClasseAdoPg and are disposed when each method returns.
 */
using System;
using System.Data;
using System.Data.Common;
using Npgsql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemVeiculoNovoAdoPg : ClasseAdoPg, IDfeItemVeiculoNovoAdo
    {
        public DfeItemVeiculoNovoAdoPg(Conexao conexao) : base(conexao)
        {

        }

        /// <summary>
        /// Maps each model property onto a procedure parameter whose name carries the underscore
        /// prefix used for the procedure's arguments; nothing is returned or written back to the
        /// object.
        /// </summary>
        public void Salvar(DfeItemVeiculoNovo veiculo)
        {
            // The procedure name doubles as command text; setting CommandType.StoredProcedure on
            // the next line makes Npgsql call it as a function instead of running it as SQL.
            using (var cmd = _Conexao.GetCommand("sp_dfe_item_veiculo_novo"))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                // Only the item's Id is read from veiculo.DfeItem, so DfeItem must be set before
                // this call or dereferencing it throws.
                cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, veiculo.DfeItem.Id);
                // Enum values are converted to int and typed as Smallint; DataReaderToClass casts
                // the stored number back to DfeVeiculoTipoOperacao, so the column holds the enum's
                // numeric value.
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_tipooperacao", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(veiculo.TipoOperacao));
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_chassi", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.Chassi);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_codigocor", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.CodigoCor);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_descricaocor", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.DescricaoCor);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_potenciamotorcv", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.PotenciaMotorCv);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_cilindradas", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.Cilidradas);
                // Weights travel as Numeric and are rebuilt with decimal.Parse on load.
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_pesobruto", NpgsqlTypes.NpgsqlDbType.Numeric, veiculo.PesoBruto);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_pesoliquido", NpgsqlTypes.NpgsqlDbType.Numeric, veiculo.PesoLiquido);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_numerioserie", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.NumeroSerie);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_tipocombustivel", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.TipoCombusivel);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_numeromotor", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.NumeroMotor);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_cmt", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.Cmt);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_distanciaeixos", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.DistanciaEixos);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_anomodelo", NpgsqlTypes.NpgsqlDbType.Integer, veiculo.AnoModelo);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_anofabricacao", NpgsqlTypes.NpgsqlDbType.Integer, veiculo.AnoFabricacao);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_tipopintura", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.TipoPintura);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_tipoveiculo", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.TipoVeiculo);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_especieveiculo", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.EspecieVeiculo);
                // CondicaoVin, CondicaoVeiculo and TipoRestricao follow the same enum-to-Smallint
                // pattern, and each is cast back to its own enum type when read.
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_condicaovin", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(veiculo.CondicaoVin));
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_condicaoveiculo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(veiculo.CondicaoVeiculo));
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_codigomarcamodelo", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.CodigoMarcaModelo);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_codigocordenatram", NpgsqlTypes.NpgsqlDbType.Varchar, veiculo.CodigoCorDenatram);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_capacidadelotacao", NpgsqlTypes.NpgsqlDbType.Integer, veiculo.CapacidadeLotacao);
                cmd.Parameters.AddWithValue("_dfeitemveiculonovo_tiporestricao", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(veiculo.TipoRestricao));

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Removes the vehicle row belonging to the given item; only item.Id is used, and when no
        /// row matches the delete simply affects nothing.
        /// </summary>
        public void Excluir(DfeItem item)
        {
            // The @dfeitem_id placeholder is bound to the parameter added below under the same
            // name without the @ prefix.
            using (var cmd = _Conexao.GetCommand("delete from dfe_item_veiculo_novo where dfeitem_id = @dfeitem_id"))
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);

                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the vehicle for the item, or null when no row has that dfeitem_id; select *
        /// relies on DataReaderToClass finding every column by name.
        /// </summary>
        public DfeItemVeiculoNovo Carregar(DfeItem item)
        {
            using (var cmd = _Conexao.GetCommand("select * from dfe_item_veiculo_novo where dfeitem_id = @dfeitem_id"))
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlTypes.NpgsqlDbType.Bigint, item.Id);

                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    // Only the first row is used; the using blocks still dispose the reader and
                    // command when returning from inside them.
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }                        
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the model from the current row by turning each column into text and parsing it.
        /// Numeric and enum columns therefore need a value: DBNull becomes an empty string, which
        /// int.Parse and decimal.Parse do not accept. Text columns holding NULL come back as empty
        /// strings, not null. DfeItem is a new object holding just the Id, not a fully loaded item.
        /// </summary>
        private DfeItemVeiculoNovo DataReaderToClass(NpgsqlDataReader reader)
        {
            return new DfeItemVeiculoNovo
            {
                DfeItem = new DfeItem { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                TipoOperacao = (DfeVeiculoTipoOperacao) int.Parse(reader["dfeitemveiculonovo_tipooperacao"].ToString()),
                Chassi = reader["dfeitemveiculonovo_chassi"].ToString(),
                CodigoCor = reader["dfeitemveiculonovo_codigocor"].ToString(),
                DescricaoCor = reader["dfeitemveiculonovo_descricaocor"].ToString(),
                PotenciaMotorCv = reader["dfeitemveiculonovo_potenciamotorcv"].ToString(),
                Cilidradas = reader["dfeitemveiculonovo_cilindradas"].ToString(),
                PesoBruto = decimal.Parse(reader["dfeitemveiculonovo_pesobruto"].ToString()),
                PesoLiquido = decimal.Parse(reader["dfeitemveiculonovo_pesoliquido"].ToString()),
                NumeroSerie = reader["dfeitemveiculonovo_numerioserie"].ToString(),
                TipoCombusivel = reader["dfeitemveiculonovo_tipocombustivel"].ToString(),
                NumeroMotor = reader["dfeitemveiculonovo_numeromotor"].ToString(),
                Cmt = reader["dfeitemveiculonovo_cmt"].ToString(),
                DistanciaEixos = reader["dfeitemveiculonovo_distanciaeixos"].ToString(),
                AnoModelo = int.Parse(reader["dfeitemveiculonovo_anomodelo"].ToString()),
                AnoFabricacao = int.Parse(reader["dfeitemveiculonovo_anofabricacao"].ToString()),
                TipoPintura = reader["dfeitemveiculonovo_tipopintura"].ToString(),
                TipoVeiculo = reader["dfeitemveiculonovo_tipoveiculo"].ToString(),
                EspecieVeiculo = reader["dfeitemveiculonovo_especieveiculo"].ToString(),
                CondicaoVin = (DfeCondicaoVin) int.Parse(reader["dfeitemveiculonovo_condicaovin"].ToString()),
                CondicaoVeiculo = (DfeCondicaoVeiculo) int.Parse(reader["dfeitemveiculonovo_condicaoveiculo"].ToString()),               
                CodigoMarcaModelo = reader["dfeitemveiculonovo_codigomarcamodelo"].ToString(),
                CodigoCorDenatram = reader["dfeitemveiculonovo_codigocordenatram"].ToString(),
                CapacidadeLotacao = int.Parse(reader["dfeitemveiculonovo_capacidadelotacao"].ToString()),
                TipoRestricao = (DfeVeiculoTipoRestricao) int.Parse(reader["dfeitemveiculonovo_tiporestricao"].ToString())
            };
        }
    }
}
