/*
 * Saves, deletes, loads and lists Deposito records in PostgreSQL using the _Conexao inherited from
 * ClasseAdoPg. Salvar calls the sp_deposito procedure and copies the key it reports back onto the
 * object. The other methods run parameterized SQL against the deposito table, and their rows
 * become objects through DataReaderToClass. Listar assembles its WHERE clause from whichever
 * filters are given.
 */
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class DepositoAdoPg : ClasseAdoPg, IDepositoAdo
    {
        public DepositoAdoPg(Conexao conexao) : base(conexao) { }

		public void Salvar(Deposito deposito)
		{
            using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("sp_deposito"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_deposito_id", NpgsqlDbType.Integer, deposito.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, deposito.IdEmpresa);
                cmd.Parameters.AddWithValue("_deposito_nome", NpgsqlDbType.Varchar, deposito.Nome);
                // The boolean is stored as a smallint, 1 for true and 0 for false.
                // DataReaderToClass reverses this mapping.
                cmd.Parameters.AddWithValue("_deposito_iscentrodistribuicao", NpgsqlDbType.Smallint, (deposito.IsCentroDistribuicao ? 1 : 0));
                // After Execute, the output _id is read as text and given to StrToIntDef with the
                // current Id as second argument, and the result overwrites deposito.Id.
                cmd.Parameters.Add("_id", NpgsqlDbType.Integer).Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(cmd);
                deposito.Id = Funcoes.StrToIntDef(cmd.Parameters["_id"].Value.ToString(), deposito.Id);
            }
		}

		public void Excluir(int id)
		{
			using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("delete from deposito where deposito_id = @deposito_id"))
			{
				cmd.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, id);
				_Conexao.Execute(cmd);
			}
		}

		public Deposito Carregar(int id)
		{
			using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("select * from deposito where deposito_id = @deposito_id"))
			{
				cmd.Parameters.AddWithValue("deposito_id", NpgsqlDbType.Integer, id);
				using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
				{
					// Maps only the first matching row, and returns null when there is none.
					if (reader.Read())
						return DataReaderToClass(reader);
				}
			}
			return null;
		}

		public List<Deposito> Listar(Empresa empresa, string nome)
		{
            var sql = new StringBuilder();
            sql.AppendLine("select * from deposito");
            // The always-true condition lets every optional filter below begin with "and",
            // whichever filters are present.
            sql.AppendLine("where 1 = 1");
            if (!Funcoes.IsNull(nome))
                sql.AppendLine("and f_unaccent(deposito_nome) ilike f_unaccent(@deposito_nome)");
            // A null empresa drops the company filter, so depots of every company are listed. Its
            // parameter below is added under the same test.
            if (empresa != null)
                sql.AppendLine("and empresa_id = @empresa_id");
            sql.AppendLine("order by deposito_nome");
            var depositos = new List<Deposito>();
            using (var cmd = (NpgsqlCommand)_Conexao.GetCommand(sql.ToString()))
            {
                if (!Funcoes.IsNull(nome))
                    cmd.Parameters.AddWithValue("deposito_nome", NpgsqlDbType.Varchar, nome);
                if (empresa != null)
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
				{
					while (reader.Read())
					{
						depositos.Add(DataReaderToClass(reader));
					}
				}
			}
			return depositos;
		}

		internal Deposito DataReaderToClass(DbDataReader reader)
		{
			// IsCentroDistribuicao is true only when the stored smallint is exactly 1, so 0 and
			// any other value read as false.
			return new Deposito
			{
				Id = int.Parse(reader["deposito_id"].ToString()),
				IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
				Nome = reader["deposito_nome"].ToString(),
				IsCentroDistribuicao = short.Parse(reader["deposito_iscentrodistribuicao"].ToString()) == 1,
			};
		}

	}

}
