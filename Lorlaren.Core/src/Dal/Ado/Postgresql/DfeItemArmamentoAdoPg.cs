/*
 * Persists the firearm details of a DFe item in dfe_item_armamento, one row per weapon with its
 * own id. A save goes through the stored procedure sp_dfe_item_armamento and reads the row id back
 * from an output parameter. The delete and the two selects use inline SQL and share
 * DataReaderToClass for mapping.
 */
using System.Collections.Generic;
using System.Data;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DfeItemArmamentoAdoPg : ClasseAdoPg, IDfeItemArmamentoAdo
    {
        public DfeItemArmamentoAdoPg(Conexao conexao) : base(conexao)
        {
        }
        
        /// <summary>
        /// armamento.DfeItem must be set, because its Id is read directly, and the weapon type enum
        /// is sent as its underlying number. After Execute, the output _id is converted with
        /// StrToLongDef, with the current armamento.Id as its second argument.
        /// </summary>
        public void Salvar(DfeItemArmamento armamento)
        {
            using var cmd = _Conexao.GetCommand("sp_dfe_item_armamento");
            
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("_dfeitemarmamento_id", NpgsqlDbType.Bigint, armamento.Id);
            cmd.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, armamento.DfeItem.Id);
            cmd.Parameters.AddWithValue("_dfeitemarmamento_tipo", NpgsqlDbType.Smallint, System.Convert.ToInt32(armamento.Tipo));
            cmd.Parameters.AddWithValue("_dfeitemarmamento_numeroserie", NpgsqlDbType.Varchar, armamento.NumeroSerie);
            cmd.Parameters.AddWithValue("_dfeitemarmamento_numerocano", NpgsqlDbType.Varchar, armamento.NumeroCano);
            cmd.Parameters.AddWithValue("_dfeitemarmamento_descricao", NpgsqlDbType.Varchar, armamento.Descricao);
            cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
            cmd.Parameters["_id"].Direction = ParameterDirection.Output;
            
            _Conexao.Execute(cmd);
            
            armamento.Id = cmd.Parameters["_id"].Value.ToString().StrToLongDef(armamento.Id);
        }
        
        public void Excluir(long id)
        {
            using var cmd = _Conexao.GetCommand("delete from dfe_item_armamento where dfeitemarmamento_id = @dfeitemarmamento_id");
            
            cmd.Parameters.AddWithValue("dfeitemarmamento_id", NpgsqlDbType.Bigint, id);
            
            _Conexao.Execute(cmd);
        }
        
        public DfeItemArmamento Carregar(long id)
        {
            using var cmd = _Conexao.GetCommand("select * from dfe_item_armamento where dfeitemarmamento_id = @dfeitemarmamento_id");
            
            cmd.Parameters.AddWithValue("dfeitemarmamento_id", NpgsqlDbType.Bigint, id);

            using var reader = _Conexao.ExecuteReader(cmd);
            
            if (reader.Read())
                return DataReaderToClass(reader);

            return null;
        }

        /// <summary>
        /// Returns every weapon row of the item in ascending id order, or an empty list when there
        /// are none; item must not be null.
        /// </summary>
        public List<DfeItemArmamento> Listar(DfeItem item)
        {
            var lista = new List<DfeItemArmamento>();

            using var cmd = _Conexao.GetCommand("select * from dfe_item_armamento where dfeitem_id = @dfeitem_id order by dfeitemarmamento_id");
            cmd.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);

            using (var reader = _Conexao.ExecuteReader(cmd))
            {
                while (reader.Read())
                    lista.Add(DataReaderToClass(reader));
            }

            return lista;
        }
        
        /// <summary>
        /// Parses the row column by column. A NULL in the id or type columns makes Parse throw, and
        /// NULL text columns come back as empty strings. DfeItem is a stub that holds only its Id.
        /// </summary>
        private DfeItemArmamento DataReaderToClass(NpgsqlDataReader reader)
        {
            var entidade = new DfeItemArmamento 
                { 
                    Id = long.Parse(reader["dfeitemarmamento_id"].ToString()),
                    DfeItem = new DfeItem { Id = long.Parse(reader["dfeitem_id"].ToString()) },
                    Tipo = (DfeTipoArma)int.Parse(reader["dfeitemarmamento_tipo"].ToString()),
                    NumeroSerie = reader["dfeitemarmamento_numeroserie"].ToString(),
                    NumeroCano = reader["dfeitemarmamento_numerocano"].ToString(),
                    Descricao = reader["dfeitemarmamento_descricao"].ToString()
            };

            return entidade;
        }
    }
}
