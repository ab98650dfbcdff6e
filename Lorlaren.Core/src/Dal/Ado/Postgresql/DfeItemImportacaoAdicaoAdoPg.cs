/*
 * Maps DfeItemImportacaoAdicao objects to and from table dfe_item_importacao_adicao. Each addition
 * belongs to an import, which is identified by an item id and a document number. Salvar sends one
 * addition to the stored procedure sp_dfe_item_importacao_adicao. Excluir and Carregar address a
 * single addition by item id, document number and addition number. Listar returns every addition
 * under one import. Carregar and Listar both build their objects through DataReaderToClass, which
 * rebuilds the parent import with only its key fields.
 */
using System.Data;
using System.Collections.Generic;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
	internal sealed class DfeItemImportacaoAdicaoAdoPg : ClasseAdoPg, IDfeItemImportacaoAdicaoAdo
	{
		#region Construtores

		public DfeItemImportacaoAdicaoAdoPg(Conexao conexao) : base(conexao) {}

		#endregion

		#region Interface <IDfeItemImportacaoAdicaoAdo>

		/// <summary>
		/// The key sent as _dfeitemimportacao_id is adicao.DfeItem.Id. The document number and
		/// addition number come from the addition itself. CodigoFabricante, NumeroDrawback and
		/// NumeroDocumento are sent as Varchar text, and NumeroAdicao and Sequencial as Integer.
		/// </summary>
		public void Salvar(DfeItemImportacaoAdicao adicao)
		{
			using (var command = base._Conexao.GetCommand("sp_dfe_item_importacao_adicao"))
			{
				command.CommandType = CommandType.StoredProcedure;

				command.Parameters.AddWithValue("_dfeitemimportacao_id", NpgsqlDbType.Bigint, adicao.DfeItem.Id);
				command.Parameters.AddWithValue("_dfeitemimportacaoadicao_numerodocumento", NpgsqlDbType.Varchar, adicao.NumeroDocumento);
				command.Parameters.AddWithValue("_dfeitemimportacaoadicao_numeroadicao", NpgsqlDbType.Integer, adicao.NumeroAdicao);
				command.Parameters.AddWithValue("_dfeitemimportacaoadicao_sequencial", NpgsqlDbType.Integer, adicao.Sequencial);
				command.Parameters.AddWithValue("_dfeitemimportacaoadicao_codigofabricante", NpgsqlDbType.Varchar, adicao.CodigoFabricante);
				command.Parameters.AddWithValue("_dfeitemimportacaoadicao_valordescontodi", NpgsqlDbType.Numeric, adicao.ValorDescontoDI);
				command.Parameters.AddWithValue("_dfeitemimportacaoadicao_numerodrawback", NpgsqlDbType.Varchar, adicao.NumeroDrawback);

				base._Conexao.Execute(command);
			}
		}

		/// <summary>
		/// The item id and document number are read from itemimportacao, so that object needs its
		/// DfeItem and NumeroDocumento set. Only numeroadicao comes from the caller. For example,
		/// with item 7, document "A" and addition 2, only the row matching all three values is
		/// deleted.
		/// </summary>
		public void Excluir(DfeItemImportacao itemimportacao, int numeroadicao)
		{
			using (var command = base._Conexao.GetCommand("delete from dfe_item_importacao_adicao where dfeitemimportacao_id = @dfeitemimportacao_id and dfeitemimportacaoadicao_numerodocumento = @dfeitemimportacaoadicao_numerodocumento and dfeitemimportacaoadicao_numeroadicao = @dfeitemimportacaoadicao_numeroadicao"))
			{
				command.Parameters.AddWithValue("dfeitemimportacao_id", NpgsqlDbType.Bigint, itemimportacao.DfeItem.Id);
				command.Parameters.AddWithValue("dfeitemimportacaoadicao_numerodocumento", NpgsqlDbType.Varchar, itemimportacao.NumeroDocumento);
				command.Parameters.AddWithValue("dfeitemimportacaoadicao_numeroadicao", NpgsqlDbType.Bigint, numeroadicao);

				base._Conexao.Execute(command);
			}
		}

		/// <summary>
		/// Uses the same three-part key as Excluir. Returns null when no row matches. Otherwise it
		/// maps the first row read.
		/// </summary>
		public DfeItemImportacaoAdicao Carregar(DfeItemImportacao itemimportacao, int numeroadicao)
		{
			using (var command = base._Conexao.GetCommand("select * from dfe_item_importacao_adicao where dfeitem_id = @dfeitem_id and dfeitemimportacaoadicao_numerodocumento = @dfeitemimportacaoadicao_numerodocumento and dfeitemimportacaoadicao_numeroadicao = @dfeitemimportacaoadicao_numeroadicao"))
			{
				command.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, itemimportacao.DfeItem.Id);
				command.Parameters.AddWithValue("dfeitemimportacaoadicao_numerodocumento", NpgsqlDbType.Varchar, itemimportacao.NumeroDocumento);
				command.Parameters.AddWithValue("dfeitemimportacaoadicao_numeroadicao", NpgsqlDbType.Integer, numeroadicao);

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
		/// Collects every addition whose item id and document number match. When nothing matches it
		/// returns an empty list, never null. The query has no ORDER BY, so the order of the list
		/// is whatever order the database returns the rows in.
		/// </summary>
		public List<DfeItemImportacaoAdicao> Listar(DfeItemImportacao itemimportacao)
		{
			var retorno = new List<DfeItemImportacaoAdicao>();

			using (var command = base._Conexao.GetCommand("select * from dfe_item_importacao_adicao where dfeitem_id = @dfeitem_id and dfeitemimportacaoadicao_numerodocumento = @dfeitemimportacaoadicao_numerodocumento"))
			{
				command.Parameters.AddWithValue("dfeitem_id", NpgsqlDbType.Bigint, itemimportacao.DfeItem.Id);
				command.Parameters.AddWithValue("dfeitemimportacaoadicao_numerodocumento", NpgsqlDbType.Varchar, itemimportacao.NumeroDocumento);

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
		/// Rebuilds the parent DfeItemImportacao with only DfeItem.Id and NumeroDocumento filled.
		/// Text columns use ToString, so a NULL there becomes an empty string rather than null. The
		/// int and decimal columns go through Parse, so a NULL in any of them throws
		/// FormatException.
		/// </summary>
		private DfeItemImportacaoAdicao DataReaderToClass(NpgsqlDataReader reader)
		{
			return new DfeItemImportacaoAdicao()
			{
				DfeItemImportacao = new DfeItemImportacao()
				{
					DfeItem = new DfeItem()
					{
						Id = long.Parse(reader["dfeitem_id"].ToString())
					},
					NumeroDocumento = reader["dfeitemimportacaoadicao_numerodocumento"].ToString()
				},
				NumeroAdicao =  int.Parse(reader["dfeitemimportacaoadicao_numeroadicao"].ToString()),
				Sequencial = int.Parse(reader["dfeitemimportacaoadicao_sequencial"].ToString()),
				CodigoFabricante = reader["dfeitemimportacaoadicao_codigofabricante"].ToString(),
				ValorDescontoDI = decimal.Parse(reader["dfeitemimportacaoadicao_valordescontodi"].ToString()),
				NumeroDrawback = reader["dfeitemimportacaoadicao_numerodrawback"].ToString()
			};
		}

		#endregion
	}
}
