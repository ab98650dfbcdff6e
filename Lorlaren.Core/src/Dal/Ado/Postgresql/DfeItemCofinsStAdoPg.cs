/*
 * Stores the COFINS ST values of one document item in dfe_item_cofins_st, with the item id as the
 * key, through the shared Conexao that ClasseAdoPg holds. Salvar passes all values to a stored
 * procedure, Excluir deletes by item id, and Carregar reads one row back. Carregar rebuilds the
 * object with DataReaderToClass, which sets only the item's Id and does not load the whole
 * DfeItem.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using System.Data;
using System.Data.Common;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemCofinsStAdoPg : ClasseAdoPg, IDfeItemCofinsStAdo
    {
        public DfeItemCofinsStAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        /// <summary>
        /// cofinsst.DfeItem must be set, because its Id is the key. With
        /// CommandType.StoredProcedure, each parameter name, including the leading underscore, must
        /// match the routine's own parameter name.
        /// </summary>
        public void Salvar(DfeItemCofinsSt cofinsst)
        {
            using (var cmd = _Conexao.GetCommand("sp_dfe_item_cofins_st"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, cofinsst.DfeItem.Id);
                cmd.Parameters.AddWithValue("_dfeitemcofinsst_basecalculo", NpgsqlDbType.Numeric, cofinsst.BaseCalculo);
                cmd.Parameters.AddWithValue("_dfeitemcofinsst_aliquota", NpgsqlDbType.Numeric, cofinsst.Aliquota);
                cmd.Parameters.AddWithValue("_dfeitemcofinsst_quantidadevendida", NpgsqlDbType.Numeric, cofinsst.QuantidadeVendida);
                cmd.Parameters.AddWithValue("_dfeitemcofinsst_aliquotaemreais", NpgsqlDbType.Numeric, cofinsst.AliquotaEmReais);
                cmd.Parameters.AddWithValue("_dfeitemcofinsst_valor", NpgsqlDbType.Numeric, cofinsst.Valor);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Deletes every row for the item. If there is no row, Execute simply affects nothing.
        /// </summary>
        public void Excluir(DfeItem item)
        {
            using (var cmd = _Conexao.GetCommand("delete from dfe_item_cofins_st where dfeitem_id = @dfeitem_id"))
            {
                cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Only the first row is read, and the method returns null when the item has none.
        /// Returning inside the using blocks still disposes the reader and the command.
        /// </summary>
        public DfeItemCofinsSt Carregar(DfeItem item)
        {
            using (var cmd = _Conexao.GetCommand("select * from dfe_item_cofins_st where dfeitem_id = @dfeitem_id"))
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
        /// Each numeric column is converted to text and then parsed with decimal.Parse. A NULL
        /// column becomes DBNull, whose text is empty, so it throws FormatException instead of
        /// loading as zero.
        /// </summary>
        private DfeItemCofinsSt DataReaderToClass(NpgsqlDataReader reader)
        {
            return new DfeItemCofinsSt()
            {
                DfeItem = new DfeItem() { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                BaseCalculo = decimal.Parse(reader["dfeitemcofinsst_basecalculo"].ToString()),
                Aliquota = decimal.Parse(reader["dfeitemcofinsst_aliquota"].ToString()),
                QuantidadeVendida = decimal.Parse(reader["dfeitemcofinsst_quantidadevendida"].ToString()),
                AliquotaEmReais = decimal.Parse(reader["dfeitemcofinsst_aliquotaemreais"].ToString()),
                Valor = decimal.Parse(reader["dfeitemcofinsst_valor"].ToString()),
            };
        }
    }
}
