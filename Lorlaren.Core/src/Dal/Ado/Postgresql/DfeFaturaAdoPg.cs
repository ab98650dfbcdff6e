/*
 * Maintains the dfe_fatura link table between Dfe and Fatura records. Salvar creates a link
 * through the sp_dfe_fatura stored procedure, and Excluir removes one dfe_id/fatura_id pair. The
 * two Listar overloads follow the link in either direction. Each listing query joins to the target
 * table and selects only that table's columns, so every row can go to the row mapper of
 * FaturaAdoPg or DfeAdoPg.
 */
using System.Collections.Generic;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Data;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
	internal sealed class DfeFaturaAdoPg : ClasseAdoPg, IDfeFaturaAdo
	{
		public DfeFaturaAdoPg(Conexao conexao) : base(conexao) { }

		public void Salvar(Dfe dfe, Fatura fatura)
		{
			using (NpgsqlCommand command = (NpgsqlCommand)_Conexao.GetCommand("sp_dfe_fatura"))
			{
				command.CommandType = CommandType.StoredProcedure;

				command.Parameters.AddWithValue("_dfe_id", NpgsqlDbType.Bigint, dfe.Id);
				command.Parameters.AddWithValue("_fatura_id", NpgsqlDbType.Bigint, fatura.Id);

				_Conexao.Execute(command);
			}
		}

		public void Excluir(Dfe dfe, Fatura fatura)
		{
			// Both ids are in the filter, so any other links of the same Dfe or Fatura stay in
			// place.
			using (NpgsqlCommand command = (NpgsqlCommand)_Conexao.GetCommand("delete from dfe_fatura where dfe_id = @dfe_id and fatura_id = @fatura_id"))
			{
				command.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
				command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, fatura.Id);

				_Conexao.Execute(command);
			}
		}

		public List<Fatura> Listar(Dfe dfe)
		{
			StringBuilder sql = new StringBuilder();
			// Selecting fatura.* rather than * keeps the dfe_fatura columns out of the result, so
			// each row has the shape of a plain fatura row for the mapper.
			sql.AppendLine("select fatura.* from dfe_fatura");
			sql.AppendLine("inner join fatura on fatura.fatura_id = dfe_fatura.fatura_id");
			sql.AppendLine("where dfe_fatura.dfe_id = @dfe_id");

			List<Fatura> faturas = new List<Fatura>();

			using (NpgsqlCommand command = (NpgsqlCommand)_Conexao.GetCommand(sql.ToString()))
			{
				command.Parameters.AddWithValue("dfe_id", NpgsqlDbType.Bigint, dfe.Id);
				
				using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
				{
					while (reader.Read())
					{
						// A new FaturaAdoPg is built on _ConexaoOrigem for each row, only to reuse
						// its row mapping. An empty result gives an empty list, not null.
						faturas.Add(new FaturaAdoPg(_ConexaoOrigem).DataReaderToClass(reader));
					}
				}
			}

			return faturas;
		}

		public List<Dfe> Listar(Fatura fatura)
		{
			StringBuilder sql = new StringBuilder();
			sql.AppendLine("select dfe.* from dfe_fatura");
			sql.AppendLine("inner join dfe on dfe.dfe_id = dfe_fatura.dfe_id");
			sql.AppendLine("where dfe_fatura.fatura_id = @fatura_id");

			List<Dfe> dfes = new List<Dfe>();

			using (NpgsqlCommand command = (NpgsqlCommand)_Conexao.GetCommand(sql.ToString()))
			{
				command.Parameters.AddWithValue("fatura_id", NpgsqlDbType.Bigint, fatura.Id);

				using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
				{
					while (reader.Read())
					{
						dfes.Add(new DfeAdoPg(_ConexaoOrigem).DataReaderToClass(reader));
					}
				}
			}

			return dfes;
		}
	}
}	
