/*
 * Saves, deletes and loads the DfeItemIi values for one document item in table dfe_item_ii. Salvar
 * calls the stored procedure sp_dfe_item_ii with the item id and four decimals. Excluir and
 * Carregar run plain SQL filtered by the item id. Carregar maps only the first matching row
 * through DataReaderToClass and returns null when there is none.
 */
using System.Data;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
	internal sealed class DfeItemIiAdoPg : ClasseAdoPg, IDfeItemIiAdo
	{
		#region Construtores

		public DfeItemIiAdoPg(Conexao conexao) : base(conexao) {}

		#endregion

		#region Interface <IDfeItemIiAdo>

		/// <summary>
		/// ii.DfeItem must not be null, because its Id is the key sent as _dfeitem_id. The other
		/// four values are all sent as Numeric.
		/// </summary>
		public void Salvar(DfeItemIi ii)
		{
			using (var command = base._Conexao.GetCommand("sp_dfe_item_ii"))
			{
				command.CommandType = CommandType.StoredProcedure;

				command.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, ii.DfeItem.Id);
                command.Parameters.AddWithValue("_dfeitemii_basecalculo", NpgsqlDbType.Numeric, ii.BaseCalculo);
                command.Parameters.AddWithValue("_dfeitemii_valor", NpgsqlDbType.Numeric, ii.Valor);
                command.Parameters.AddWithValue("_dfeitemii_iof", NpgsqlDbType.Numeric, ii.Iof);
				command.Parameters.AddWithValue("_dfeitemii_despesasaduaneiras", NpgsqlDbType.Numeric, ii.DespesasAduaneiras);

				base._Conexao.Execute(command);
			}
		}

        /// <summary>
        /// Deletes every row for the item id. No row matching is handled the same way as one.
        /// </summary>
        public void Excluir(DfeItem item)
        {
            using (var command = base._Conexao.GetCommand("delete from dfe_item_ii where dfeitem_id = @dfeitem_id"))
            {
                command.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);

                base._Conexao.Execute(command);
            }
        }

		/// <summary>
		/// One Read call means only the first matching row is used. When the query finds nothing,
		/// control falls through to the null return.
		/// </summary>
		public DfeItemIi Carregar(DfeItem item)
		{
			using (var command = base._Conexao.GetCommand("select * from dfe_item_ii where dfeitem_id = @dfeitem_id"))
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
		/// The rebuilt DfeItem holds only the Id. Each decimal goes through ToString and
		/// decimal.Parse, so a NULL column, which gives empty text, throws FormatException.
		/// </summary>
		private DfeItemIi DataReaderToClass(NpgsqlDataReader reader)
		{
			return new DfeItemIi()
			{
				DfeItem = new DfeItem()
				{
					Id = long.Parse(reader["dfeitem_id"].ToString())
				},
                BaseCalculo = decimal.Parse(reader["dfeitemii_basecalculo"].ToString()),
				Valor = decimal.Parse(reader["dfeitemii_valor"].ToString()),
				Iof = decimal.Parse(reader["dfeitemii_iof"].ToString()),
				DespesasAduaneiras = decimal.Parse(reader["dfeitemii_despesasaduaneiras"].ToString())
			};
		}

		#endregion
    }
}
