/*
 * Maps DfeItemImportacao objects to and from table dfe_item_importacao. An import row is keyed by
 * the item id together with a document number, so one item can have several imports. Salvar passes
 * every field to the stored procedure sp_dfe_item_importacao. Excluir and Carregar address one
 * import by that key, and Listar returns every import of an item. Enum fields are stored in two
 * ways: the UF fields as their names and the other enums as numbers. DataReaderToClass reverses
 * each of these when reading.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
	internal sealed class DfeItemImportacaoAdoPg : ClasseAdoPg, IDfeItemImportacaoAdo
	{
		#region Construtores

		public DfeItemImportacaoAdoPg(Conexao conexao) : base(conexao) {}

		#endregion

		#region Interface <IDfeItemImportacaoAdo>

		/// <summary>
		/// itemimportacao.DfeItem must be set, because its Id is read for the first parameter. The
		/// two dates are sent with NpgsqlDbType.Date.
		/// </summary>
		public void Salvar(DfeItemImportacao itemimportacao)
		{
			using (var command = base._Conexao.GetCommand("sp_dfe_item_importacao"))
			{
				command.CommandType = CommandType.StoredProcedure;

				command.Parameters.AddWithValue("_dfeitem_id", NpgsqlDbType.Bigint, itemimportacao.DfeItem.Id);
				command.Parameters.AddWithValue("_dfeitemimportacao_numerodocumento", NpgsqlDbType.Varchar, itemimportacao.NumeroDocumento);
				command.Parameters.AddWithValue("_dfeitemimportacao_dataregistrodocumento", NpgsqlDbType.Date, itemimportacao.DataRegistroDocumento);
				command.Parameters.AddWithValue("_dfeitemimportacao_localdesembaraco", NpgsqlDbType.Varchar, itemimportacao.LocalDesembaraco);
				// The UF enum is stored as its member name, through ToString, and
				// DataReaderToClass reads it back with Enum.Parse. Renaming an enum member would
				// therefore stop the rows already stored from loading.
				command.Parameters.AddWithValue("_dfeitemimportacao_ufdesembaraco", NpgsqlDbType.Varchar, itemimportacao.UfDesembaraco.ToString());
				command.Parameters.AddWithValue("_dfeitemimportacao_datadesembaraco", NpgsqlDbType.Date, itemimportacao.DataDesembaraco);
				// Numeric enums are stored as their underlying value. For example, a member whose
				// value is 2 is written as smallint 2 and later cast back from int 2.
				command.Parameters.AddWithValue("_dfeitemimportacao_tipotransporteinternacional", NpgsqlDbType.Smallint, Convert.ToInt32(itemimportacao.TipoTransporteInternacional));
				command.Parameters.AddWithValue("_dfeitemimportacao_valorafrmm", NpgsqlDbType.Numeric, itemimportacao.ValorAfrmm);
				command.Parameters.AddWithValue("_dfeitemimportacao_tipointermediacao", NpgsqlDbType.Smallint, Convert.ToInt32(itemimportacao.TipoIntermediacao));
				command.Parameters.AddWithValue("_dfeitemimportacao_cnpjadquirente", NpgsqlDbType.Varchar, itemimportacao.CnpjAdquirente);
				command.Parameters.AddWithValue("_dfeitemimportacao_ufadquirente", NpgsqlDbType.Varchar, itemimportacao.UfAdquirente.ToString());
				command.Parameters.AddWithValue("_dfeitemimportacao_codigoexportador", NpgsqlDbType.Varchar, itemimportacao.CodigoExportador);

				base._Conexao.Execute(command);
			}
		}

		/// <summary>
		/// Deletes only the rows matching both the item id and the document number. Other imports
		/// of the same item stay.
		/// </summary>
		public void Excluir(DfeItem item, string numerodocumento)
		{
			using (var command = base._Conexao.GetCommand("delete from dfe_item_importacao where dfeitem_id = @dfeitem_id and dfeitemimportacao_numerodocumento = @dfeitemimportacao_numerodocumento"))
			{
				command.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);
				command.Parameters.AddWithValue("dfeitemimportacao_numerodocumento", NpgsqlDbType.Varchar, numerodocumento);

				base._Conexao.Execute(command);
			}
		}

		/// <summary>
		/// Returns null when the item has no import with this document number. Otherwise it maps
		/// the first row read.
		/// </summary>
		public DfeItemImportacao Carregar(DfeItem item, string numerodocumento)
		{
			using (var command = base._Conexao.GetCommand("select * from dfe_item_importacao where dfeitem_id = @dfeitem_id and dfeitemimportacao_numerodocumento = @dfeitemimportacao_numerodocumento"))
			{
				command.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);
				command.Parameters.AddWithValue("dfeitemimportacao_numerodocumento", NpgsqlDbType.Varchar, numerodocumento);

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

		/// <summary>
		/// Returns all imports of the item, or an empty list if there are none. There is no ORDER
		/// BY, so the order is not fixed.
		/// </summary>
		public List<DfeItemImportacao> Listar(DfeItem item)
		{
			var retorno = new List<DfeItemImportacao>();

			using (var command = base._Conexao.GetCommand("select * from dfe_item_importacao where dfeitem_id = @dfeitem_id"))
			{
				command.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, item.Id);

				using (var reader = base._Conexao.ExecuteReader(command))
				{
					while (reader.Read())
					{
						retorno.Add(this.DataReaderToClass(reader));
					}
				}
			}

			return retorno;
		}

		#endregion

		#region Métodos Privados

		/// <summary>
		/// The DfeItem it creates carries only the Id. Dates are turned to text and parsed back
		/// with DateTime.Parse, using the current culture both times. Enum.Parse matches names
		/// case-sensitively and throws ArgumentException for an unknown name. The int-to-enum casts
		/// do not check their value, so a stored number with no matching member is kept as it is. A
		/// NULL in any parsed column throws, while a NULL in a text column becomes an empty string.
		/// </summary>
		private DfeItemImportacao DataReaderToClass(NpgsqlDataReader reader)
		{
			return new DfeItemImportacao()
			{
				DfeItem = new DfeItem()
				{
					Id = long.Parse(reader["dfeitem_id"].ToString())
				},
				NumeroDocumento = reader["dfeitemimportacao_numerodocumento"].ToString(),
				DataRegistroDocumento = DateTime.Parse(reader["dfeitemimportacao_dataregistrodocumento"].ToString()),
				LocalDesembaraco = reader["dfeitemimportacao_localdesembaraco"].ToString(),
				UfDesembaraco = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), reader["dfeitemimportacao_ufdesembaraco"].ToString()),
				DataDesembaraco = DateTime.Parse(reader["dfeitemimportacao_datadesembaraco"].ToString()),
				TipoTransporteInternacional = (DfeTipoTransporteInternacional)int.Parse(reader["dfeitemimportacao_tipotransporteinternacional"].ToString()),
				ValorAfrmm = decimal.Parse(reader["dfeitemimportacao_valorafrmm"].ToString()),
				TipoIntermediacao = (DfeTipoIntermediacao)int.Parse(reader["dfeitemimportacao_tipointermediacao"].ToString()),
				CnpjAdquirente = reader["dfeitemimportacao_cnpjadquirente"].ToString(),
				UfAdquirente = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), reader["dfeitemimportacao_ufadquirente"].ToString()),
				CodigoExportador = reader["dfeitemimportacao_codigoexportador"].ToString()
			};
		}

		#endregion
	}
}
