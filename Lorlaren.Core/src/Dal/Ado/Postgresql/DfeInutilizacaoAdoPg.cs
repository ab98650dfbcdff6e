/*
 * Stores and queries dfe_inutilizacao records, each covering the range NumeroInicial to
 * NumeroFinal for a company, model, year and series, with a justification. Salvar sends every
 * field to the sp_dfe_inutilizacao stored procedure and copies the returned key back into the
 * object. Carregar fetches one row by key, and Listar builds its query from optional filters.
 * Timestamps go to the database as UTC and come back converted with ToLocalTime, and
 * DataReaderToClass maps the rows for both readers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System.Data;
using System.Data.Common;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
	internal sealed class DfeInutilizacaoAdoPg : ClasseAdoPg, IDfeInutilizacaoAdo
	{
		public DfeInutilizacaoAdoPg(Conexao conexao) : base(conexao) { }

		public void Salvar(DfeInutilizacao inutilizacao)
		{
			using (NpgsqlCommand command = (NpgsqlCommand)_Conexao.GetCommand("sp_dfe_inutilizacao"))
			{
				command.CommandType = CommandType.StoredProcedure;

				command.Parameters.AddWithValue("_dfeinutilizacao_id", NpgsqlDbType.Bigint, inutilizacao.Id);
				command.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, inutilizacao.IdEmpresa);
				// DataHora is sent as its UTC instant, so the stored value does not depend on the
				// offset the caller used.
				command.Parameters.AddWithValue("_dfeinutilizacao_datahora", NpgsqlDbType.TimestampTz, inutilizacao.DataHora.UtcDateTime);
				command.Parameters.AddWithValue("_dfeinutilizacao_chaveacesso", NpgsqlDbType.Varchar, inutilizacao.ChaveAcesso);
				// The DfeModelo enum is sent as its integer value and is cast back from that
				// integer when read.
				command.Parameters.AddWithValue("_dfeinutilizacao_modelo", NpgsqlDbType.Smallint, Convert.ToInt32(inutilizacao.Modelo));
				command.Parameters.AddWithValue("_dfeinutilizacao_ano", NpgsqlDbType.Integer, inutilizacao.Ano);
				command.Parameters.AddWithValue("_dfeinutilizacao_serie", NpgsqlDbType.Integer, inutilizacao.Serie);
				command.Parameters.AddWithValue("_dfeinutilizacao_numeroinicial", NpgsqlDbType.Bigint, inutilizacao.NumeroInicial);
				command.Parameters.AddWithValue("_dfeinutilizacao_numerofinal", NpgsqlDbType.Bigint, inutilizacao.NumeroFinal);
				command.Parameters.AddWithValue("_dfeinutilizacao_justificativa", NpgsqlDbType.Varchar, inutilizacao.Justificativa);
				// The stored procedure returns the key of the row through the _id output
				// parameter. It has to be declared before Execute so that it can be read
				// afterwards.
				command.Parameters.Add("_id", NpgsqlDbType.Bigint);
				command.Parameters["_id"].Direction = ParameterDirection.Output;

				_Conexao.Execute(command);

				// The returned key, as text, is parsed into Id, with the current Id passed as the
				// second argument to StrToLongDef.
				inutilizacao.Id = Funcoes.StrToLongDef(command.Parameters["_id"].Value.ToString(), inutilizacao.Id);
			}
		}

		public DfeInutilizacao Carregar(long id)
		{
			using (NpgsqlCommand command = (NpgsqlCommand)_Conexao.GetCommand("select * from dfe_inutilizacao where dfeinutilizacao_id = @dfeinutilizacao_id"))
			{
				command.Parameters.AddWithValue("dfeinutilizacao_id", NpgsqlDbType.Bigint, id);

				using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
				{
					// Returns on the first row, so at most one record is mapped; when there is no
					// row the method returns null.
					while (reader.Read())
					{
						return DataReaderToClass(reader);
					}
				}
			}

			return null;
		}

		public List<DfeInutilizacao> Listar(Empresa empresa, DfeModelo? modelo, DateTimeOffset? datai, DateTimeOffset? dataf)
		{
			StringBuilder sql = new StringBuilder();
			sql.AppendLine("select * from dfe_inutilizacao");
			// The always-true condition lets each optional filter below be appended with a leading
			// "and", whichever filters are chosen.
			sql.AppendLine("where 1 = 1");

			// A null empresa, or one whose Id is 0 or less, adds no company filter, because the
			// lifted comparison is then false.
			if (empresa?.Id > 0)
			{
				sql.AppendLine("and empresa_id = @empresa_id");
			}

			if (modelo != null)
			{
				sql.AppendLine("and dfeinutilizacao_modelo = @dfeinutilizacao_modelo");
			}

			// Between includes both ends, so a row stamped exactly at dataf is returned and one a
			// second later is not.
			if (datai != null && dataf != null)
			{
				sql.AppendLine("and dfeinutilizacao_datahora between @datai and @dataf");
			}
			else if (datai != null)
			{
				sql.AppendLine("and dfeinutilizacao_datahora >= @datai");
			}
			else if (dataf != null)
			{
				sql.AppendLine("and dfeinutilizacao_datahora <= @dataf");
			}

			List<DfeInutilizacao> inutilizacoes = new List<DfeInutilizacao>();

			using (NpgsqlCommand command = (NpgsqlCommand)_Conexao.GetCommand(sql.ToString()))
			{
				// Each parameter is added under the same condition that appended its clause, which
				// keeps the SQL and the parameter list in step. Changing one of these conditions
				// means changing its twin above.
				if (empresa?.Id > 0)
				{
					command.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
				}

				if (modelo != null)
				{
					command.Parameters.AddWithValue("dfeinutilizacao_modelo", NpgsqlDbType.Integer, Convert.ToInt32(modelo.Value));
				}

				if (datai != null)
				{
					// The filter bounds are converted to UTC in the same way as the stored values,
					// so both sides of the comparison refer to the same instant.
					command.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
				}

				if (dataf != null)
				{
					command.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
				}

				using (NpgsqlDataReader reader = _Conexao.ExecuteReader(command))
				{
					while (reader.Read())
					{
						inutilizacoes.Add(DataReaderToClass(reader));
					}
				}
			}

			return inutilizacoes;
		}

		private DfeInutilizacao DataReaderToClass(DbDataReader reader)
		{
			return new DfeInutilizacao
			{
				Id = long.Parse(reader["dfeinutilizacao_id"].ToString()),
				IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
				DataHora = Convert.ToDateTime(reader["dfeinutilizacao_datahora"]).ToLocalTime(),
				ChaveAcesso = reader["dfeinutilizacao_chaveacesso"].ToString(),
				Modelo = (DfeModelo)int.Parse(reader["dfeinutilizacao_modelo"].ToString()),
				Ano = int.Parse(reader["dfeinutilizacao_ano"].ToString()),
				Serie = int.Parse(reader["dfeinutilizacao_serie"].ToString()),
				NumeroInicial = long.Parse(reader["dfeinutilizacao_numeroinicial"].ToString()),
				NumeroFinal = long.Parse(reader["dfeinutilizacao_numerofinal"].ToString()),
				Justificativa = reader["dfeinutilizacao_justificativa"].ToString()
			};
		}
	}
}
