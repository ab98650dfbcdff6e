/*
 * Saves, deletes, loads and lists Departamento records in PostgreSQL through the _Conexao
 * inherited from ClasseAdoPg. Salvar calls the sp_departamento stored procedure and writes the key
 * it reports back onto the object. Excluir, Carregar and Listar run parameterized SQL against the
 * departamento table. Carregar and Listar share DataReaderToClass to turn each row into an object.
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
    internal sealed class DepartamentoAdoPg : ClasseAdoPg, IDepartamentoAdo
    {
        public DepartamentoAdoPg(Conexao conexao) : base(conexao) { }

		public void Salvar(Departamento departamento)
		{
            using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("sp_departamento"))
            {
                // With StoredProcedure the command text is only the procedure name, and each
                // argument binds to the procedure parameter of the same underscore-prefixed name.
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_departamento_id", NpgsqlDbType.Integer, departamento.Id);
                cmd.Parameters.AddWithValue("_departamento_nome", NpgsqlDbType.Varchar, departamento.Nome);
                // _id is output-only. After Execute its value is read as text and passed to
                // StrToIntDef with the current Id as second argument, and the result replaces
                // departamento.Id.
                cmd.Parameters.Add("_id", NpgsqlDbType.Integer).Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(cmd);
                departamento.Id = Funcoes.StrToIntDef(cmd.Parameters["_id"].Value.ToString(), departamento.Id);
            }
		}

		public void Excluir(int id)
		{
			using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("delete from departamento where departamento_id = @departamento_id"))
			{
				cmd.Parameters.AddWithValue("departamento_id", NpgsqlDbType.Integer, id);
				_Conexao.Execute(cmd);
			}
		}

		public Departamento Carregar(int id)
		{
			using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("select * from departamento where departamento_id = @departamento_id"))
			{
				cmd.Parameters.AddWithValue("departamento_id", NpgsqlDbType.Integer, id);
				using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
				{
					// Only the first row is mapped. When nothing matches, the reader yields no row
					// and control falls through to return null.
					if (reader.Read())
						return DataReaderToClass(reader);
				}
			}
			return null;
		}

		public List<Departamento> Listar(string nome)
		{
            var sql = new StringBuilder();
            sql.AppendLine("select * from departamento");
            // The parameter further down uses the same Funcoes.IsNull test, and the two must stay
            // in step or the SQL refers to a placeholder with no value. No wildcards are added
            // here, so "adm" matches only a name equal to it ignoring case, while "adm%" matches
            // names starting with it.
            if (!Funcoes.IsNull(nome))
                sql.AppendLine("where f_unaccent(departamento_nome) ilike f_unaccent(@departamento_nome)");
            sql.AppendLine("order by departamento_nome");
            var departamentos = new List<Departamento>();
			using (var cmd = (NpgsqlCommand)_Conexao.GetCommand(sql.ToString()))
			{
                if (!Funcoes.IsNull(nome))
                    cmd.Parameters.AddWithValue("departamento_nome", NpgsqlDbType.Varchar, nome);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
				{
					while (reader.Read())
					{
						departamentos.Add(DataReaderToClass(reader));
					}
				}
			}
			return departamentos;
		}

		/// <summary>
		/// Each column is read through its text form, so the id goes through int.Parse of a string.
		/// </summary>
		internal Departamento DataReaderToClass(DbDataReader reader)
		{
			return new Departamento
			{
				Id = int.Parse(reader["departamento_id"].ToString()),
				Nome = reader["departamento_nome"].ToString(),
			};
		}

	}

}
