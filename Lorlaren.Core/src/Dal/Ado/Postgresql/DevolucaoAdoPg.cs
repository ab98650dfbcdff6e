/*
 * Handles Devolucao records in PostgreSQL through the inherited _Conexao, keyed by company and
 * bigint id. Salvar writes the header fields through the sp_devolucao procedure and stores the
 * reported key back into devolucao.Id. AlterarStatus is the only method here that writes
 * devolucao_status. Listar builds a filtered query and, in Grade mode, adds the client's names,
 * the summed item total and, when a commissioned person is given, the part of that total tied to
 * that person's sales. DataReaderToClass maps each row and converts the stored UTC timestamp to
 * local time.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DevolucaoAdoPg : ClasseAdoPg, IDevolucaoAdo
    {
        public DevolucaoAdoPg(Conexao conexao) : base(conexao) { }

		public void Salvar(Devolucao devolucao)
		{
            using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("sp_devolucao"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // Salvar sends no status parameter. Status changes go through AlterarStatus.
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, devolucao.IdEmpresa);
                cmd.Parameters.AddWithValue("_devolucao_id", NpgsqlDbType.Bigint, devolucao.Id);
                // The DateTimeOffset is sent as its UTC DateTime into a timestamptz parameter.
                // DataReaderToClass converts it back with ToLocalTime when reading.
                cmd.Parameters.AddWithValue("_devolucao_datahora", NpgsqlDbType.TimestampTz, devolucao.DataHora.UtcDateTime);
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, devolucao.Cliente.Id);
                cmd.Parameters.AddWithValue("_devolucao_observacao", NpgsqlDbType.Varchar, devolucao.Observacao);
                // After Execute, the output _id is converted by StrToLongDef with the current Id
                // as second argument, and the result replaces devolucao.Id.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint).Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(cmd);
                devolucao.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), devolucao.Id);
            }
		}

		/// <summary>
		/// Deletion, status change and loading all match on both empresa_id and devolucao_id, so
		/// empresa must be non-null for its Id to be read.
		/// </summary>
		public void Excluir(Empresa empresa, long id)
		{
			using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("delete from devolucao where empresa_id = @empresa_id and devolucao_id = @devolucao_id"))
			{
				cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
				cmd.Parameters.AddWithValue("devolucao_id", NpgsqlDbType.Bigint, id);
				_Conexao.Execute(cmd);
			}
		}

		public void AlterarStatus(Empresa empresa, long id, StatusDevolucao status)
		{
			using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("update devolucao set devolucao_status = @devolucao_status where empresa_id = @empresa_id and devolucao_id = @devolucao_id"))
			{
				// The enum's numeric value is converted with Convert.ToInt32 and bound as a
				// smallint. DataReaderToClass casts the stored short back to StatusDevolucao.
				cmd.Parameters.AddWithValue("devolucao_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));
				cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
				cmd.Parameters.AddWithValue("devolucao_id", NpgsqlDbType.Bigint, id);
				_Conexao.Execute(cmd);
			}
		}

		public Devolucao Carregar(Empresa empresa, long id)
		{
			using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("select * from devolucao where empresa_id = @empresa_id and devolucao_id = @devolucao_id"))
			{
				cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
				cmd.Parameters.AddWithValue("devolucao_id", NpgsqlDbType.Bigint, id);
				using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
				{
					if (reader.Read())
						return DataReaderToClass(reader);
				}
			}
			return null;
		}

		/// <summary>
		/// Each non-null filter adds one condition. Company, client and product filters are tested
		/// with != null, while comissionado and indicacao also need a positive Id.
		/// </summary>
		public List<Devolucao> Listar(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf, Pessoa pessoa, StatusDevolucao? status, Produto produto, Pessoa comissionado, Indicacao indicacao, CargaBusca carga)
		{
			var sql = new StringBuilder();
			sql.AppendLine("select devolucao.* from devolucao");
			// Grade mode swaps the plain select for one that adds the client's names and
			// totaldevolucao, the sum of devolucaoitem_total over the return's items.
			if (carga == CargaBusca.Grade)
			{
				sql.Clear();
				sql.AppendLine("select devolucao.*, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia,");
				sql.AppendLine("(select sum(i.devolucaoitem_total) from devolucaoitem i where i.empresa_id = devolucao.empresa_id and i.devolucao_id = devolucao.devolucao_id) as totaldevolucao");
                // totalcomissionado sums only the return items whose sale item belongs to a sale
                // with a vendacomissionado row for @pessoa_comissionado. That condition sits in
                // the join to venda, so items from other sales are not summed.
                if (comissionado?.Id > 0)
                {
                    sql.AppendLine(", (");
                    sql.AppendLine("   select sum(di.devolucaoitem_total) from devolucaoitem di");
                    sql.AppendLine("   inner join vendaitem vi on vi.vendaitem_id = di.vendaitem_id");
                    sql.AppendLine("   inner join venda v on v.venda_id = vi.venda_id and vi.empresa_id = v.empresa_id");
                    sql.AppendLine("   and exists(");
                    sql.AppendLine("       select from vendacomissionado comis");
                    sql.AppendLine("       where comis.empresa_id = v.empresa_id and comis.venda_id = v.venda_id");
                    sql.AppendLine("       and comis.pessoa_id = @pessoa_comissionado limit 1");
                    sql.AppendLine("   )");
                    sql.AppendLine("   where di.empresa_id = devolucao.empresa_id and di.devolucao_id = devolucao.devolucao_id");
                    sql.AppendLine(") as totalcomissionado");
                }
                sql.AppendLine("from devolucao");
				// Inner join to pessoa, so in Grade mode a return whose client row is missing is
				// left out.
				sql.AppendLine("inner join pessoa on pessoa.pessoa_id = devolucao.pessoa_id");
			}
			sql.AppendLine("where 1 = 1");
			if (empresa != null)
				sql.AppendLine("and devolucao.empresa_id = @empresa_id");
			// Date range over devolucao_datahora: inclusive between when both ends are given,
			// otherwise an open-ended >= or <=.
			if (datai != null && dataf != null)
				sql.AppendLine("and devolucao.devolucao_datahora between @datai and @dataf");
			else if (datai != null)
				sql.AppendLine("and devolucao.devolucao_datahora >= @datai");
			else if (dataf != null)
				sql.AppendLine("and devolucao.devolucao_datahora <= @dataf");
			if (pessoa != null)
				sql.AppendLine("and devolucao.pessoa_id = @pessoa_id");
			if (status != null)
				sql.AppendLine("and devolucao.devolucao_status = @devolucao_status");
			// Keeps only returns that have at least one item for the given product.
			if (produto != null)
			{
				sql.AppendLine("and exists(select from devolucaoitem");
				sql.AppendLine("           where devolucaoitem.empresa_id   = devolucao.empresa_id");
				sql.AppendLine("             and devolucaoitem.devolucao_id = devolucao.devolucao_id");
				sql.AppendLine("             and devolucaoitem.produto_id = @produto_id limit 1)");
			}
			// Keeps only returns with at least one item traced back, through vendaitem, to a sale
			// where the commissioned person is registered. This filter applies in both load modes.
			if (comissionado?.Id > 0)
			{
				sql.AppendLine("and exists(");
				sql.AppendLine("    select from vendacomissionado c");
				sql.AppendLine("    inner join vendaitem vi on c.venda_id = vi.venda_id and c.empresa_id = vi.empresa_id and c.pessoa_id = @pessoa_comissionado");
				sql.AppendLine("\t  inner join devolucaoitem di on di.vendaitem_id = vi.vendaitem_id");
				sql.AppendLine("    where di.devolucao_id = devolucao.devolucao_id and di.empresa_id = devolucao.empresa_id");
				sql.AppendLine("    limit 1");
				sql.AppendLine(")");
			}
			// Matches returns whose client is linked to the given indicacao_id.
			if (indicacao?.Id > 0)
				sql.AppendLine("and exists(select from pessoa where pessoa_id = devolucao.pessoa_id and indicacao_id = @indicacao_id limit 1)");
			sql.AppendLine("order by devolucao.devolucao_id");
			var devolucoes = new List<Devolucao>();
			using (var cmd = (NpgsqlCommand)_Conexao.GetCommand(sql.ToString()))
			{
				// @pessoa_comissionado is bound once and serves both the Grade total and the
				// filter, under the same condition that added them.
				if (comissionado?.Id > 0)
					cmd.Parameters.AddWithValue("pessoa_comissionado", NpgsqlDbType.Bigint, comissionado.Id);
				if (empresa != null)
					cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
				// Date bounds are sent as UTC DateTime values, the same form Salvar writes.
				if (datai != null)
					cmd.Parameters.AddWithValue("datai", NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
				if (dataf != null)
					cmd.Parameters.AddWithValue("dataf", NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
				if (pessoa != null)
					cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, pessoa.Id);
				if (status != null)
					cmd.Parameters.AddWithValue("devolucao_status", NpgsqlDbType.Smallint, Convert.ToInt32(status.Value));
				if (produto != null)
					cmd.Parameters.AddWithValue("produto_id", NpgsqlDbType.Bigint, produto.Id);
				if (indicacao?.Id > 0)
					cmd.Parameters.AddWithValue("indicacao_id", NpgsqlDbType.Integer, indicacao.Id);
				using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
				{
					while (reader.Read())
					{
						var serv = DataReaderToClass(reader);
						if (carga == CargaBusca.Grade)
						{
							serv.Cliente.RazaoSocial = reader["pessoa_razaosocial"].ToString();
							serv.Cliente.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
							// A return with no items sums to NULL, which reads here as an empty
							// string. StrToDecimalDef receives 0M as its second argument for such
							// cases. The commissioned total is read only when that column was
							// selected.
							serv.Total = Funcoes.StrToDecimalDef(reader["totaldevolucao"].ToString(), 0M);
                            if (comissionado?.Id > 0)
                            {
                                serv.TotalComissionado = Funcoes.StrToDecimalDef(reader["totalcomissionado"].ToString(), 0M);
                            }
                        }
						devolucoes.Add(serv);
					}
				}
			}
			return devolucoes;
		}

		/// <summary>
		/// Maps a row to a Devolucao whose Cliente carries only the pessoa id. DataHora is read as
		/// a DateTime, moved to local time, and then converted to the DateTimeOffset property.
		/// </summary>
		public Devolucao DataReaderToClass(DbDataReader reader)
		{
			return new Devolucao
			{
				Id = long.Parse(reader["devolucao_id"].ToString()),
				IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
				DataHora = Convert.ToDateTime(reader["devolucao_datahora"]).ToLocalTime(),
				Cliente = new Pessoa { Id = long.Parse(reader["pessoa_id"].ToString()) },            
                Status = (StatusDevolucao)short.Parse(reader["devolucao_status"].ToString()),
                Observacao = reader["devolucao_observacao"].ToString()
            };
        }
        
	}

}
