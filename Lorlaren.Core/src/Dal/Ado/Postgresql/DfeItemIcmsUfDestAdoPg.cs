/*
 * Maps a DfeItemIcmsUfDest object to and from the dfe_item_icms_uf_dest table, keyed by the
 * document item id. Salvar passes the item id and nine decimal values to the stored procedure
 * sp_dfe_item_icms_uf_dest. Excluir deletes by item id with plain SQL. Carregar selects by the
 * same id and turns the first row into an object through DataReaderToClass. All three take their
 * commands from the connection held by the ClasseAdoPg base, and each using block disposes its
 * command and reader, even when Carregar returns from inside them.
 */
using System.Data;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
	internal sealed class DfeItemIcmsUfDestAdoPg : ClasseAdoPg, IDfeItemIcmsUfDestAdo
	{
		#region Construtores

		public DfeItemIcmsUfDestAdoPg(Conexao conexao) : base(conexao) {}

		#endregion

		#region Interface <IDfeItemIcmsUfDestAdo>

		/// <summary>
		/// Sends every value as a named parameter. Whether a row is inserted or replaced is decided
		/// by the stored procedure, not here. icmsUfDest.DfeItem must be set, because its Id is
		/// read before anything is sent.
		/// </summary>
		public void Salvar(DfeItemIcmsUfDest icmsUfDest)
		{
			using (var command = base._Conexao.GetCommand("sp_dfe_item_icms_uf_dest"))
			{
				// Without this the procedure name would be sent as SQL text instead of being
				// called as a procedure.
				command.CommandType = CommandType.StoredProcedure;

				// These parameter names carry a leading underscore, while the plain SQL commands
				// below bind names without it to their @ placeholders.
				command.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, icmsUfDest.DfeItem.Id);
                command.Parameters.AddWithValue("_dfeitemicmsufdest_aliquotapartilha", NpgsqlDbType.Numeric, icmsUfDest.AliquotaPartilha);
                command.Parameters.AddWithValue("_dfeitemicmsufdest_aliquotainterestadual", NpgsqlDbType.Numeric, icmsUfDest.AliquotaInterestadual);
                command.Parameters.AddWithValue("_dfeitemicmsufdest_ufremetentevalor", NpgsqlDbType.Numeric, icmsUfDest.UfRemetValor);
                command.Parameters.AddWithValue("_dfeitemicmsufdest_ufdestinobasecalculo", NpgsqlDbType.Numeric, icmsUfDest.UfDestinoBaseCalculo);
				command.Parameters.AddWithValue("_dfeitemicmsufdest_ufdestinoaliquotainterna", NpgsqlDbType.Numeric, icmsUfDest.UfDestinoAliquotaInterna);
                command.Parameters.AddWithValue("_dfeitemicmsufdest_ufdestvalor", NpgsqlDbType.Numeric, icmsUfDest.UfDestValor);
                command.Parameters.AddWithValue("_dfeitemicmsufdest_fcpufdestinobasecalculo", NpgsqlDbType.Numeric, icmsUfDest.FcpUfDestinoBaseCalculo);
                command.Parameters.AddWithValue("_dfeitemicmsufdest_fcpufdestinoaliquota", NpgsqlDbType.Numeric, icmsUfDest.FcpUfDestinoAliquota);
                command.Parameters.AddWithValue("_dfeitemicmsufdest_fcpufdestinovalor", NpgsqlDbType.Numeric, icmsUfDest.FcpUfDestinoValor);

				base._Conexao.Execute(command);
			}
		}

        /// <summary>
        /// The filter matches every row with this item id, so it removes none, one or several rows
        /// alike.
        /// </summary>
        public void Excluir(DfeItem item)
        {
            using (var command = base._Conexao.GetCommand("delete from dfe_item_icms_uf_dest where dfeitem_id = @dfeitem_id"))
            {
                command.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);

                base._Conexao.Execute(command);
            }
        }

		/// <summary>
		/// Returns null when no row matches. Read is called only once, so if several rows share the
		/// id, only the first is turned into an object.
		/// </summary>
		public DfeItemIcmsUfDest Carregar(DfeItem item)
		{
			using (var command = base._Conexao.GetCommand("select * from dfe_item_icms_uf_dest where dfeitem_id = @dfeitem_id"))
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
		/// Builds an object from the reader's current row. The DfeItem it creates has only its Id
		/// set, and its other fields keep their defaults. Each value is turned to text and parsed
		/// back, using the current culture both times, so a value such as 12.5 comes back
		/// unchanged. A NULL column arrives as DBNull, whose text is empty, and decimal.Parse then
		/// throws FormatException.
		/// </summary>
		private DfeItemIcmsUfDest DataReaderToClass(NpgsqlDataReader reader)
		{
			return new DfeItemIcmsUfDest()
			{
				DfeItem = new DfeItem()
				{
					Id = long.Parse(reader["dfeitem_id"].ToString())
				},
                AliquotaPartilha = decimal.Parse(reader["dfeitemicmsufdest_aliquotapartilha"].ToString()),
                AliquotaInterestadual = decimal.Parse(reader["dfeitemicmsufdest_aliquotainterestadual"].ToString()),
                UfRemetValor = decimal.Parse(reader["dfeitemicmsufdest_ufremetentevalor"].ToString()),
				UfDestinoBaseCalculo = decimal.Parse(reader["dfeitemicmsufdest_ufdestinobasecalculo"].ToString()),
                UfDestinoAliquotaInterna = decimal.Parse(reader["dfeitemicmsufdest_ufdestinoaliquotainterna"].ToString()),
                UfDestValor = decimal.Parse(reader["dfeitemicmsufdest_ufdestvalor"].ToString()),
				FcpUfDestinoBaseCalculo = decimal.Parse(reader["dfeitemicmsufdest_fcpufdestinobasecalculo"].ToString()),
				FcpUfDestinoAliquota = decimal.Parse(reader["dfeitemicmsufdest_fcpufdestinoaliquota"].ToString()),
                FcpUfDestinoValor = decimal.Parse(reader["dfeitemicmsufdest_fcpufdestinovalor"].ToString())
			};
		}

		#endregion
	}
}
