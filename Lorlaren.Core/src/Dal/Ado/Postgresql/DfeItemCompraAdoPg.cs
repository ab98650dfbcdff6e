/*
 * Stores the purchase-specific data of a document item in dfe_item_compra, with the item id as the
 * key: the unit of measure, the conversion factor, the converted quantity, the highlighted ICMS
 * and a second unit value. Salvar calls a stored procedure, Excluir deletes by item id, and
 * Carregar returns the first row or null. The private mapper fills only the ids of the nested
 * DfeItem and UnidadeMedida.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System.Data;
using System.Data.Common;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemCompraAdoPg : ClasseAdoPg, IDfeItemCompraAdo
    {
        public DfeItemCompraAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        /// <summary>
        /// Both compra.DfeItem and compra.UnidadeMedida must be non-null, because their Ids are
        /// read directly. The unit id is bound as Integer and the item id as Bigint.
        /// </summary>
        public void Salvar(DfeItemCompra compra)
        {
            using (var cmd = _Conexao.GetCommand("sp_dfe_item_compra"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, compra.DfeItem.Id);
                cmd.Parameters.AddWithValue("_unidademedida_id", NpgsqlDbType.Integer, compra.UnidadeMedida.Id);
                cmd.Parameters.AddWithValue("_dfeitemcompra_conversao", NpgsqlDbType.Numeric, compra.Conversao);
                cmd.Parameters.AddWithValue("_dfeitemcompra_quantidadeconvertida", NpgsqlDbType.Numeric, compra.QuantidadeConvertida);
                cmd.Parameters.AddWithValue("_dfeitemcompra_icmsdestacado", NpgsqlDbType.Numeric, compra.IcmsDestacado);
                cmd.Parameters.AddWithValue("_dfeitemcompra_valorunitario2", NpgsqlDbType.Numeric, compra.ValorUnitario2);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Deletes by item id alone, so every purchase row of the item goes.
        /// </summary>
        public void Excluir(DfeItem item)
        {
            using (var cmd = _Conexao.GetCommand("delete from dfe_item_compra where dfeitem_id = @dfeitem_id")   )
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns null when the item has no purchase row.
        /// </summary>
        public DfeItemCompra Carregar(DfeItem item)
        {
            using (var cmd = _Conexao.GetCommand("select * from dfe_item_compra where dfeitem_id = @dfeitem_id"))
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
        /// Takes the general DbDataReader, so any provider's reader fits. Each numeric column is
        /// parsed from its text, so a NULL value throws instead of becoming zero.
        /// </summary>
        private DfeItemCompra DataReaderToClass(DbDataReader reader)
        {
            return new DfeItemCompra()
            {
                DfeItem = new DfeItem() { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                UnidadeMedida = new UnidadeMedida() { Id = int.Parse(reader["unidademedida_id"].ToString()) },
                Conversao = decimal.Parse(reader["dfeitemcompra_conversao"].ToString()),
                IcmsDestacado = decimal.Parse(reader["dfeitemcompra_icmsdestacado"].ToString()),
                ValorUnitario2 = decimal.Parse(reader["dfeitemcompra_valorunitario2"].ToString()),
            };
        }
    }
}
