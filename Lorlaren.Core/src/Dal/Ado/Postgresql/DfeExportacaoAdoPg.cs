/*
 * Persists the export details of a Dfe in the dfe_exportacao table, keyed by dfe_id. Salvar hands
 * them to the sp_dfe_exportacao stored procedure, Excluir deletes them, and Carregar reads them
 * back through DataReaderToClass. Every command is created by and runs on the inherited _Conexao.
 */
using System;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Data;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
	internal sealed class DfeExportacaoAdoPg : ClasseAdoPg, IDfeExportacaoAdo
	{
		public DfeExportacaoAdoPg(Conexao conexao) : base(conexao) { }

		public void Salvar(DfeExportacao exportacao)
		{
			using (NpgsqlCommand command = (NpgsqlCommand)_Conexao.GetCommand("sp_dfe_exportacao"))
			{
				command.CommandType = CommandType.StoredProcedure;

				command.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, exportacao.Dfe.Id);
				// UfSaida is stored as the text of the enum name, which is what Enum.Parse in
				// DataReaderToClass expects when it reads the value back.
				command.Parameters.AddWithValue("_dfeexportacao_ufsaida", NpgsqlDbType.Varchar, exportacao.UfSaida.ToString());
				command.Parameters.AddWithValue("_dfeexportacao_localembarque", NpgsqlDbType.Varchar, exportacao.LocalEmbarque);
				command.Parameters.AddWithValue("_dfeexportacao_localdespacho", NpgsqlDbType.Varchar, exportacao.LocalDespacho);

				_Conexao.Execute(command);
			}
		}

		public void Excluir(Dfe dfe)
		{
			using (NpgsqlCommand command = (NpgsqlCommand)_Conexao.GetCommand("delete from dfe_exportacao where dfe_id = @dfe_id"))
			{
				command.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);

				_Conexao.Execute(command);
			}
		}

		public DfeExportacao Carregar(Dfe dfe)
		{
			using (NpgsqlCommand command = (NpgsqlCommand)_Conexao.GetCommand("select * from dfe_exportacao where dfe_id = @dfe_id"))
			{
				command.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);

				using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
				{
					// Only the first matching row is mapped; when there is no row the method falls
					// through and returns null.
					if (reader.Read())
					{
						return DataReaderToClass(reader);
					}
				}
			}

			return null;
		}

		private DfeExportacao DataReaderToClass(NpgsqlDataReader reader)
		{
			return new DfeExportacao
			{
				Dfe = new Dfe() { Id = long.Parse(reader["dfe_id"].ToString()) },
				UfSaida = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), reader["dfeexportacao_ufsaida"].ToString()),
				LocalEmbarque = reader["dfeexportacao_localembarque"].ToString(),
				LocalDespacho = reader["dfeexportacao_localdespacho"].ToString()
			};
		}
	}
}
