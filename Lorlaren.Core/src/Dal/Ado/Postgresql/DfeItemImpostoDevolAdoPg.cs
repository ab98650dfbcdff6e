/*
 * Saves, deletes and loads the DfeItemImpostoDevol values of one document item in table
 * dfe_item_imposto_devol. Salvar calls the stored procedure sp_dfe_item_imposto_devol. Excluir and
 * Carregar run plain SQL filtered by the item id. Carregar converts the first matching row through
 * DataReaderToClass, or returns null when nothing matches.
 */
using System.Data;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
	internal sealed class DfeItemImpostoDevolAdoPg : ClasseAdoPg, IDfeItemImpostoDevolAdo
	{
		#region Construtores

		public DfeItemImpostoDevolAdoPg(Conexao conexao) : base(conexao) {}

		#endregion

		#region Interface <IDfeItemImpostoDevolAdo>

		/// <summary>
		/// impostodevol.DfeItem must be non-null, since its Id is the key. The percentage and the
		/// value are both sent as Numeric.
		/// </summary>
		public void Salvar(DfeItemImpostoDevol impostodevol)
		{
			using (var command = base._Conexao.GetCommand("sp_dfe_item_imposto_devol"))
			{
				command.CommandType = CommandType.StoredProcedure;

				command.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, impostodevol.DfeItem.Id);
                command.Parameters.AddWithValue("_dfeitemimpostodevol_percentualdevolvido", NpgsqlDbType.Numeric, impostodevol.PercentualDevolvido);
                command.Parameters.AddWithValue("_dfeitemimpostodevol_ipidevolvidovalor", NpgsqlDbType.Numeric, impostodevol.IpiDevolvidoValor);

				base._Conexao.Execute(command);
			}
		}

        /// <summary>
        /// Removes every row for the item id, whether there are none, one or several.
        /// </summary>
        public void Excluir(DfeItem item)
        {
            using (var command = base._Conexao.GetCommand("delete from dfe_item_imposto_devol where dfeitem_id = @dfeitem_id"))
            {
                command.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);

                base._Conexao.Execute(command);
            }
        }

		/// <summary>
		/// Only the first row is read. If no row exists, control leaves the using blocks and null
		/// is returned.
		/// </summary>
		public DfeItemImpostoDevol Carregar(DfeItem item)
		{
			using (var command = base._Conexao.GetCommand("select * from dfe_item_imposto_devol where dfeitem_id = @dfeitem_id"))
			{
				command.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);

				using (var reader = base._Conexao.ExecuteReader(command))
				{
					if (reader.Read())
					{
						return this.DataReaderToClass(reader);
					}
				}
			}

			return null;
		}

		#endregion

		#region Métodos Privados

		/// <summary>
		/// Only DfeItem.Id is filled on the nested item. Both decimals are parsed from their text,
		/// so a NULL column throws FormatException.
		/// </summary>
		private DfeItemImpostoDevol DataReaderToClass(NpgsqlDataReader reader)
		{
			return new DfeItemImpostoDevol()
			{
				DfeItem = new DfeItem()
				{
					Id = long.Parse(reader["dfeitem_id"].ToString())
				},
                PercentualDevolvido = decimal.Parse(reader["dfeitemimpostodevol_percentualdevolvido"].ToString()),
                IpiDevolvidoValor = decimal.Parse(reader["dfeitemimpostodevol_ipidevolvidovalor"].ToString())
			};
		}

		#endregion
	}
}
