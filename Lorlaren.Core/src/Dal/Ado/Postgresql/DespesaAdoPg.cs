/*
 * Persists and queries Despesa records in PostgreSQL through the inherited _Conexao. Salvar sends
 * every field, including the related Pessoa and GrupoDespesa ids, to the sp_despesa procedure and
 * takes the reported key back into despesa.Id. Excluir and Carregar act on a single bigint id.
 * Listar builds its SQL from the optional company, group and date-range filters, in either a plain
 * form or a "Grade" form that joins the person and group tables for display names.
 * DataReaderToClass maps each row and leaves the related Pessoa and Grupo objects holding only
 * their ids. Listar fills in their names when the Grade form is used.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{

    internal sealed class DespesaAdoPg : ClasseAdoPg, IDespesaAdo
    {
        public DespesaAdoPg(Conexao conexao) : base(conexao) { }

		public void Salvar(Despesa despesa)
		{
            using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("sp_despesa"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // Despesa ids are bigint, unlike the integer keys of Departamento and Deposito.
                cmd.Parameters.AddWithValue("_despesa_id", NpgsqlDbType.Bigint, despesa.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, despesa.IdEmpresa);
                // Pessoa and Grupo are dereferenced for their Id, so both must be set before
                // saving.
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, despesa.Pessoa.Id);
                cmd.Parameters.AddWithValue("_grupodespesa_id", NpgsqlDbType.Integer, despesa.Grupo.Id);
                cmd.Parameters.AddWithValue("_despesa_numero", NpgsqlDbType.Bigint, despesa.Numero);
                cmd.Parameters.AddWithValue("_despesa_serie", NpgsqlDbType.Varchar, despesa.Serie);
                cmd.Parameters.AddWithValue("_despesa_datadocumento", NpgsqlDbType.Date, despesa.DataDocumento);
                cmd.Parameters.AddWithValue("_despesa_datavencimento", NpgsqlDbType.Date, despesa.DataVencimento);
                cmd.Parameters.AddWithValue("_despesa_valor", NpgsqlDbType.Numeric, despesa.Valor);
                cmd.Parameters.AddWithValue("_despesa_cfop", NpgsqlDbType.Integer, despesa.Cfop);
                cmd.Parameters.AddWithValue("_despesa_chaveacesso", NpgsqlDbType.Varchar, despesa.ChaveAcesso);
                cmd.Parameters.AddWithValue("_despesa_icms_cst", NpgsqlDbType.Varchar, despesa.IcmsCst);
                cmd.Parameters.AddWithValue("_despesa_icms_reducao", NpgsqlDbType.Numeric, despesa.IcmsReducao);
                cmd.Parameters.AddWithValue("_despesa_icms_basecalculo", NpgsqlDbType.Numeric, despesa.IcmsBaseCalculo);
                cmd.Parameters.AddWithValue("_despesa_icms_aliquota", NpgsqlDbType.Numeric, despesa.IcmsAliquota);
                cmd.Parameters.AddWithValue("_despesa_icms_valor", NpgsqlDbType.Numeric, despesa.IcmsValor);
                cmd.Parameters.AddWithValue("_despesa_icmsst_base", NpgsqlDbType.Numeric, despesa.IcmsStBase);
                cmd.Parameters.AddWithValue("_despesa_icmsst_valor", NpgsqlDbType.Numeric, despesa.IcmsStValor);
                cmd.Parameters.AddWithValue("_despesa_iss_valor", NpgsqlDbType.Numeric, despesa.IssValor);
                cmd.Parameters.AddWithValue("_despesa_pis_cst", NpgsqlDbType.Varchar, despesa.PisCst);
                cmd.Parameters.AddWithValue("_despesa_pis_base", NpgsqlDbType.Numeric, despesa.PisBase);
                cmd.Parameters.AddWithValue("_despesa_pis_aliquota", NpgsqlDbType.Numeric, despesa.PisAliquota);
                cmd.Parameters.AddWithValue("_despesa_pis_valor", NpgsqlDbType.Numeric, despesa.PisValor);
                cmd.Parameters.AddWithValue("_despesa_cofins_cst", NpgsqlDbType.Varchar, despesa.CofinsCst);
                cmd.Parameters.AddWithValue("_despesa_cofins_base", NpgsqlDbType.Numeric, despesa.CofinsBase);
                cmd.Parameters.AddWithValue("_despesa_cofins_aliquota", NpgsqlDbType.Numeric, despesa.CofinsAliquota);
                cmd.Parameters.AddWithValue("_despesa_cofins_valor", NpgsqlDbType.Numeric, despesa.CofinsValor);                
                // The output _id is bigint to match. After Execute it is converted by StrToLongDef
                // with the current Id as second argument, and the result is written to despesa.Id.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint).Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(cmd);
                despesa.Id = Tools.Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), despesa.Id);
            }
		}

		public void Excluir(long id)
		{
			using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("delete from despesa where despesa_id = @despesa_id"))
			{
				cmd.Parameters.AddWithValue("despesa_id", NpgsqlDbType.Bigint, id);
				_Conexao.Execute(cmd);
			}
		}

		public Despesa Carregar(long id)
		{
			using (var cmd = (NpgsqlCommand)_Conexao.GetCommand("select * from despesa where despesa_id = @despesa_id"))
			{
				cmd.Parameters.AddWithValue("despesa_id", NpgsqlDbType.Bigint, id);
				using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
				{
					// Returns the first matching row mapped to an object, or null when the id does
					// not exist.
					if (reader.Read())
						return DataReaderToClass(reader);
				}
			}
			return null;
		}

		public List<Despesa> Listar(Empresa empresa, GrupoDespesa grupo, DateTime? datadoctoi, DateTime? datadoctof, DateTime? datavctoi, DateTime? datavctof, CargaBusca carga)
		{
            var sql = new StringBuilder();
            sql.AppendLine("select * from despesa");
            // In Grade mode the plain select is discarded and replaced with a join that also
            // brings back pessoa_razaosocial and grupodespesa_nome. Because both joins are inner,
            // an expense whose person or group row is missing drops out of the Grade listing.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select despesa.*, pessoa.pessoa_razaosocial, grupodespesa.grupodespesa_nome from despesa");
                sql.AppendLine("inner join pessoa on pessoa.pessoa_id = despesa.pessoa_id");
                sql.AppendLine("inner join grupodespesa on grupodespesa.grupodespesa_id = despesa.grupodespesa_id");
            }
            // Starting with "where 1 = 1" lets every optional condition below begin with "and".
            // Columns are qualified with "despesa." so the same conditions work with or without
            // the joined tables.
            sql.AppendLine("where 1 = 1");
            // The filter applies only when a company or group is given with a positive Id. Null or
            // an Id of 0 or below lists all of them.
            if (empresa?.Id > 0)
                sql.AppendLine("and despesa.empresa_id = @empresa_id");
            if (grupo?.Id > 0)
                sql.AppendLine("and despesa.grupodespesa_id = @grupodespesa_id");
            // Each date pair gives one condition. With both ends the range is an inclusive
            // between. With only the start it becomes >=, and with only the end it becomes <=. For
            // example, only datadoctof set produces "despesa_datadocumento <= @datadoctof".
            if (datadoctoi != null && datadoctof != null)
                sql.AppendLine("and despesa.despesa_datadocumento between @datadoctoi and @datadoctof");
            else if (datadoctoi != null)
                sql.AppendLine("and despesa.despesa_datadocumento >= @datadoctoi");
            else if (datadoctof != null)
                sql.AppendLine("and despesa.despesa_datadocumento <= @datadoctof");           
            if (datavctoi != null && datavctof != null)
                sql.AppendLine("and despesa.despesa_datavencimento between @datavctoi and @datavctof");
            else if (datavctoi != null)
                sql.AppendLine("and despesa.despesa_datavencimento >= @datavctoi");
            else if (datavctof != null)
                sql.AppendLine("and despesa.despesa_datavencimento <= @datavctof");
            // Results come back ordered by due date.
            sql.AppendLine("order by despesa.despesa_datavencimento");
            var despesas = new List<Despesa>();
            using (var cmd = (NpgsqlCommand)_Conexao.GetCommand(sql.ToString()))
            {
                // Parameters are added under the same tests that added their placeholders. Every
                // non-null date is referenced by whichever range branch was taken, so none is left
                // unused or missing.
                if (empresa?.Id > 0)
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);
                if (grupo?.Id > 0)
                    cmd.Parameters.AddWithValue("grupodespesa_id", NpgsqlDbType.Integer, grupo.Id);
                if (datadoctoi != null)
                    cmd.Parameters.AddWithValue("datadoctoi", NpgsqlDbType.Date, datadoctoi);
                if (datadoctof != null)
                    cmd.Parameters.AddWithValue("datadoctof", NpgsqlDbType.Date, datadoctof);
                if (datavctoi != null)
                    cmd.Parameters.AddWithValue("datavctoi", NpgsqlDbType.Date, datavctoi);
                if (datavctof != null)
                    cmd.Parameters.AddWithValue("datavctof", NpgsqlDbType.Date, datavctof);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        var despesa = DataReaderToClass(reader);
                        // The name columns exist only in the Grade query, so they are read only in
                        // that mode. They fill the id-only Pessoa and Grupo objects that
                        // DataReaderToClass created.
                        if (carga == CargaBusca.Grade)
                        {
                            despesa.Pessoa.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            despesa.Grupo.Nome = reader["grupodespesa_nome"].ToString();
                        }
                        despesas.Add(despesa);
                    }
                }
            }
			return despesas;
		}

		/// <summary>
		/// Builds a Despesa by parsing each column's text form: ids and numbers through long.Parse
		/// and int.Parse, dates through DateTime.Parse, and money and tax fields through
		/// decimal.Parse. The related Pessoa and GrupoDespesa objects are created with just their
		/// ids.
		/// </summary>
		private Despesa DataReaderToClass(DbDataReader reader)
		{
			return new Despesa
			{
				Id = long.Parse(reader["despesa_id"].ToString()),
				IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Pessoa = new Pessoa { Id = long.Parse(reader["pessoa_id"].ToString()) },
                Grupo = new GrupoDespesa { Id = int.Parse(reader["grupodespesa_id"].ToString()) },
                Numero = long.Parse(reader["despesa_numero"].ToString()),
                Serie = reader["despesa_serie"].ToString(),
                DataDocumento = DateTime.Parse(reader["despesa_datadocumento"].ToString()),
                DataVencimento = DateTime.Parse(reader["despesa_datavencimento"].ToString()),
                Valor = decimal.Parse(reader["despesa_valor"].ToString()),
                Cfop = int.Parse(reader["despesa_cfop"].ToString()),
                ChaveAcesso = reader["despesa_chaveacesso"].ToString(),
                IcmsCst = reader["despesa_icms_cst"].ToString(),
                IcmsReducao = decimal.Parse(reader["despesa_icms_reducao"].ToString()),
                IcmsBaseCalculo = decimal.Parse(reader["despesa_icms_basecalculo"].ToString()),
                IcmsAliquota = decimal.Parse(reader["despesa_icms_aliquota"].ToString()),
                IcmsValor = decimal.Parse(reader["despesa_icms_valor"].ToString()),
                IcmsStBase = decimal.Parse(reader["despesa_icmsst_base"].ToString()),
                IcmsStValor = decimal.Parse(reader["despesa_icmsst_valor"].ToString()),
                IssValor = decimal.Parse(reader["despesa_iss_valor"].ToString()),
                PisCst = reader["despesa_pis_cst"].ToString(),
                PisBase = decimal.Parse(reader["despesa_pis_base"].ToString()),
                PisAliquota = decimal.Parse(reader["despesa_pis_aliquota"].ToString()),
                PisValor = decimal.Parse(reader["despesa_pis_valor"].ToString()),
                CofinsCst = reader["despesa_cofins_cst"].ToString(),
                CofinsBase = decimal.Parse(reader["despesa_cofins_base"].ToString()),
                CofinsAliquota = decimal.Parse(reader["despesa_cofins_aliquota"].ToString()),
                CofinsValor = decimal.Parse(reader["despesa_cofins_valor"].ToString()),                
			};
		}
	}

}
