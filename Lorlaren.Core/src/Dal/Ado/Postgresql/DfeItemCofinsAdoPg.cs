/*
 * Saves, loads and deletes the COFINS data of a DFe item in dfe_item_cofins, whose rows are keyed
 * by the item id instead of an id of their own. Salvar passes every field to the stored procedure
 * sp_dfe_item_cofins and reads nothing back. The delete and the load both match on dfeitem_id.
 */
using System.Data;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemCofinsAdoPg : ClasseAdoPg, IDfeItemCofinsAdo
    {
        public DfeItemCofinsAdoPg(Conexao conexao) : base(conexao)
        {
        }

        /// <summary>
        /// No id comes back, since the row is identified by cofins.DfeItem.Id, which must be set
        /// before the call.
        /// </summary>
        public void Salvar(DfeItemCofins cofins)
        {
            using var cmd = _Conexao.GetCommand("sp_dfe_item_cofins");
            cmd.CommandType = CommandType.StoredProcedure;
            
            cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, cofins.DfeItem.Id);
            cmd.Parameters.AddWithValue("_dfeitemcofins_cst", NpgsqlDbType.Varchar, cofins.Cst);
            cmd.Parameters.AddWithValue("_dfeitemcofins_basecalculo", NpgsqlDbType.Numeric, cofins.BaseCalculo);
            cmd.Parameters.AddWithValue("_dfeitemcofins_aliquota", NpgsqlDbType.Numeric, cofins.Aliquota);
            cmd.Parameters.AddWithValue("_dfeitemcofins_valor", NpgsqlDbType.Numeric, cofins.Valor);
            cmd.Parameters.AddWithValue("_dfeitemcofins_quantidadevendida", NpgsqlDbType.Numeric, cofins.QuantidadeVendida);
            cmd.Parameters.AddWithValue("_dfeitemcofins_aliquotaemreais", NpgsqlDbType.Numeric, cofins.AliquotaEmReais);
            
            _Conexao.Execute(cmd);
        }

        /// <summary>
        /// Removes every dfe_item_cofins row of the item, not a single row by an id of its own.
        /// </summary>
        public void Excluir(DfeItem item)
        {
            using var cmd = _Conexao.GetCommand("delete from dfe_item_cofins where dfeitem_id = @dfeitem_id");
            cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);
            _Conexao.Execute(cmd);
        }
        
        /// <summary>
        /// Reads only the first matching row and returns null when the item has none.
        /// </summary>
        public DfeItemCofins Carregar(DfeItem item)
        {
            using var cmd = _Conexao.GetCommand("select * from dfe_item_cofins where dfeitem_id = @dfeitem_id");
            cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);

            using var reader = _Conexao.ExecuteReader(cmd);

            if (reader.Read())
                return DataReaderToClass(reader);

            return null;
        }
        
        /// <summary>
        /// Every numeric column must be non-NULL, because each is parsed from its text; a NULL CST
        /// comes back as an empty string.
        /// </summary>
        private DfeItemCofins DataReaderToClass(NpgsqlDataReader reader)
        {
            var entidade = new DfeItemCofins
                { 
                    DfeItem = new DfeItem { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                    Cst = reader["dfeitemcofins_cst"].ToString(),
                    BaseCalculo = decimal.Parse(reader["dfeitemcofins_basecalculo"].ToString()),
                    Aliquota = decimal.Parse(reader["dfeitemcofins_aliquota"].ToString()),
                    Valor = decimal.Parse(reader["dfeitemcofins_valor"].ToString()),
                    QuantidadeVendida = decimal.Parse(reader["dfeitemcofins_quantidadevendida"].ToString()),
                    AliquotaEmReais = decimal.Parse(reader["dfeitemcofins_aliquotaemreais"].ToString())
            };

            return entidade;
        }
    }
}
