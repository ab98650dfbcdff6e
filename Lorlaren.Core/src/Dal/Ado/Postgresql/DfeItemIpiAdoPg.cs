/*
 * Maps DfeItemIpi objects to and from table dfe_item_ipi, keyed by the document item id. Salvar
 * sends twelve values to the stored procedure sp_dfe_item_ipi. Excluir deletes by item id with
 * plain SQL. Carregar selects by item id and converts the first row through DataReaderToClass, or
 * returns null when no row matches. Command and reader lifetimes are bounded by using blocks on
 * the connection that the ClasseAdoPg base provides.
 */
using System.Data;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
	internal sealed class DfeItemIpiAdoPg : ClasseAdoPg, IDfeItemIpiAdo
	{
		#region Construtores

		public DfeItemIpiAdoPg(Conexao conexao) : base(conexao) { }

		#endregion

		#region Interface <IDfeItemIpiAdo>

		/// <summary>
		/// ipi.DfeItem must be set before the call, because its Id is read first. Cst and the
		/// framing and stamp codes are sent as Varchar. The amounts and quantities are sent as
		/// Numeric, and SeloQuantidade as Integer.
		/// </summary>
		public void Salvar(DfeItemIpi ipi)
		{
			using (var command = base._Conexao.GetCommand("sp_dfe_item_ipi"))
			{
				command.CommandType = CommandType.StoredProcedure;

				command.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, ipi.DfeItem.Id);
				command.Parameters.AddWithValue("_dfeitemipi_cst", NpgsqlDbType.Varchar, ipi.Cst);
				command.Parameters.AddWithValue("_dfeitemipi_basecalculo", NpgsqlDbType.Numeric, ipi.BaseCalculo);
                command.Parameters.AddWithValue("_dfeitemipi_aliquota", NpgsqlDbType.Numeric, ipi.Aliquota);
				command.Parameters.AddWithValue("_dfeitemipi_valor", NpgsqlDbType.Numeric, ipi.Valor);
                command.Parameters.AddWithValue("_dfeitemipi_quantidadeunidadetributavel", NpgsqlDbType.Numeric, ipi.QuantidadeUnidadeTributavel);
				command.Parameters.AddWithValue("_dfeitemipi_valorunidadetributavel", NpgsqlDbType.Numeric, ipi.ValorUnidadeTributavel);
				// The parameter names from here on spell their prefix as they stand, and
				// DataReaderToClass reads its columns under the same spelling.
				command.Parameters.AddWithValue("_dfeitemipí_classeenquadramento", NpgsqlDbType.Varchar, ipi.ClasseEnquadramento);
				command.Parameters.AddWithValue("_dfeitemipí_codigoenquadramento", NpgsqlDbType.Varchar, ipi.CodigoEnquadramento);
				command.Parameters.AddWithValue("_dfeitemipí_cnpjprodutor", NpgsqlDbType.Varchar, ipi.CnpjProdutor);
				command.Parameters.AddWithValue("_dfeitemipí_selocodigo", NpgsqlDbType.Varchar, ipi.SeloCodigo);
				command.Parameters.AddWithValue("_dfeitemipí_seloquantidade", NpgsqlDbType.Integer, ipi.SeloQuantidade);

				base._Conexao.Execute(command);
			}
		}

        /// <summary>
        /// The filter matches all rows with this item id. No match leaves the table unchanged.
        /// </summary>
        public void Excluir(DfeItem item)
        {
            using (var command = base._Conexao.GetCommand("delete from dfe_item_ipi where dfeitem_id = @dfeitem_id"))
            {
                command.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);

                base._Conexao.Execute(command);
            }
        }

		/// <summary>
		/// With one Read call, only the first matching row is mapped. When nothing matches, the
		/// method returns null.
		/// </summary>
		public DfeItemIpi Carregar(DfeItem item)
		{
			using (var command = base._Conexao.GetCommand("select * from dfe_item_ipi where dfeitem_id = @dfeitem_id"))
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
		/// Declared internal rather than private, so other code in the assembly can call it with a
		/// reader positioned on a dfe_item_ipi row. Text columns become an empty string when NULL.
		/// The decimal columns and SeloQuantidade go through Parse, which throws FormatException on
		/// the empty text that a NULL produces. The DfeItem it creates has only its Id filled.
		/// </summary>
		internal DfeItemIpi DataReaderToClass(NpgsqlDataReader reader)
		{
			return new DfeItemIpi()
			{
				DfeItem = new DfeItem()
				{
					Id = long.Parse(reader["dfeitem_id"].ToString())
				},
				Cst = reader["dfeitemipi_cst"].ToString(),
				BaseCalculo = decimal.Parse(reader["dfeitemipi_basecalculo"].ToString()),
                Aliquota = decimal.Parse(reader["dfeitemipi_aliquota"].ToString()), 
				Valor = decimal.Parse(reader["dfeitemipi_valor"].ToString()),
				QuantidadeUnidadeTributavel = decimal.Parse(reader["dfeitemipi_quantidadeunidadetributavel"].ToString()),
                ValorUnidadeTributavel = decimal.Parse(reader["dfeitemipi_valorunidadetributavel"].ToString()),
				ClasseEnquadramento = reader["dfeitemipí_classeenquadramento"].ToString(),
				CodigoEnquadramento = reader["dfeitemipí_codigoenquadramento"].ToString(),
				CnpjProdutor = reader["dfeitemipí_cnpjprodutor"].ToString(),
				SeloCodigo = reader["dfeitemipí_selocodigo"].ToString(),
				SeloQuantidade = int.Parse(reader["dfeitemipí_seloquantidade"].ToString())
			};
		}

		#endregion
	}
}
