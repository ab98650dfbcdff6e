/*
 * Persists person credits in pessoacredito and reads them as PessoaCredito objects, each tagged
 * with a FaturaTipo that separates balances and listings. Salvar goes through the sp_pessoacredito
 * procedure. The two Linkar methods attach an existing credit to a Devolucao or a
 * DevolucaoFornecedor by direct update, and ListarPorDevolucaoFornecedor finds credits through
 * that second link. Saldo sums values per person and tipo, and Listar filters by tipo with an
 * optional person, dates and devolucao. DataReaderToClass uses the Def conversions with zero
 * defaults for most columns.
 */
using Npgsql;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    sealed class PessoaCreditoAdoPg : ClasseAdoPg, IPessoaCreditoAdo
    {
        public PessoaCreditoAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Pessoa must be non-null. No devolucao columns are sent here; LinkarDevolucao or
        /// LinkarDevolucaoFornecedor sets them afterwards. The _id output is read back with the
        /// previous Id as the default.
        /// </summary>
        public void Salvar(PessoaCredito credito)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("sp_pessoacredito"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_pessoacredito_id", NpgsqlTypes.NpgsqlDbType.Bigint, credito.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, credito.IdEmpresa);
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, credito.Pessoa.Id);
                // The enum is converted to int and declared as smallint, which is the same
                // encoding Saldo and Listar use for their tipo filters.
                cmd.Parameters.AddWithValue("_pessoacredito_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(credito.Tipo));
                cmd.Parameters.AddWithValue("_pessoacredito_datahora", NpgsqlTypes.NpgsqlDbType.TimestampTz, credito.DataHora.UtcDateTime);
                cmd.Parameters.AddWithValue("_pessoacredito_valor", NpgsqlTypes.NpgsqlDbType.Numeric, credito.Valor);
                cmd.Parameters.AddWithValue("_pessoacredito_descricao", NpgsqlTypes.NpgsqlDbType.Varchar, credito.Descricao);
                cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;
                _Conexao.Execute(cmd);
                credito.Id = cmd.Parameters["_id"].Value.ToString().StrToLongDef(credito.Id);
            }
        }
        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from pessoacredito where pessoacredito_id = @pessoacredito_id"))
            {
                cmd.Parameters.AddWithValue("pessoacredito_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Overwrites both empresa_id and devolucao_id of the credit with the pair from devolucao,
        /// so a credit links to one devolucao at a time. devolucao must be non-null.
        /// </summary>
        public void LinkarDevolucao(long id, Devolucao devolucao)
        {
            using (var cmd = _Conexao.GetCommand("update pessoacredito set empresa_id = @empresa_id, devolucao_id = @devolucao_id where pessoacredito_id = @pessoacredito_id"))
            {
                cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, devolucao.IdEmpresa);
                cmd.Parameters.AddWithValue("devolucao_id", NpgsqlTypes.NpgsqlDbType.Bigint, devolucao.Id);
                cmd.Parameters.AddWithValue("pessoacredito_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Sets only devolucaofornecedor_id and leaves any existing devolucao link untouched.
        /// </summary>
        public void LinkarDevolucaoFornecedor(long id, DevolucaoFornecedor devolucao)
        {
            using (var cmd = _Conexao.GetCommand("update pessoacredito set devolucaofornecedor_id = @devolucaofornecedor_id where pessoacredito_id = @pessoacredito_id"))
            {
                cmd.Parameters.AddWithValue("devolucaofornecedor_id", NpgsqlTypes.NpgsqlDbType.Bigint, devolucao.Id);
                cmd.Parameters.AddWithValue("pessoacredito_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }
        /// <summary>
        /// Returns the credits in id order, or an empty list when none link to that devolucao.
        /// </summary>
        public List<PessoaCredito> ListarPorDevolucaoFornecedor(DevolucaoFornecedor devolucao)
        {
            List<PessoaCredito> lista = new List<PessoaCredito>();
            using (var cmd = _Conexao.GetCommand("select * from pessoacredito where devolucaofornecedor_id = @devolucaofornecedor_id order by pessoacredito_id"))
            {
                cmd.Parameters.AddWithValue("devolucaofornecedor_id", NpgsqlTypes.NpgsqlDbType.Bigint, devolucao.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        lista.Add(DataReaderToClass(reader));
                    }
                }
            }
            return lista;
        }
        /// <summary>
        /// With no matching rows, sum returns SQL NULL, and StrToDecimalDef is given zero as the
        /// default. For example, a person with no credits of that tipo gets 0.
        /// </summary>
        public decimal Saldo(Pessoa pessoa, FaturaTipo tipo)
        {
            using (var cmd = _Conexao.GetCommand("select sum(pessoacredito_valor) from pessoacredito where pessoa_id = @pessoa_id and pessoacredito_tipo = @pessoacredito_tipo"))
            {
                cmd.Parameters.AddWithValue("pessoacredito_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo));
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                        return reader[0].ToString().StrToDecimalDef(decimal.Zero);
                }
            }
            return decimal.Zero;
        }
        /// <summary>
        /// Returns null when no credit has that id.
        /// </summary>
        public PessoaCredito Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from pessoacredito where pessoacredito_id = @pessoacredito_id"))
            {
                cmd.Parameters.AddWithValue("pessoacredito_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                        return DataReaderToClass(reader);
                }
            }
            return null;
        }

        /// <summary>
        /// The tipo filter always applies, so the base where clause needs no always-true condition.
        /// Grade uses an inner join to pessoa, which drops credits whose person row is missing, and
        /// selects the names that are copied below.
        /// </summary>
        public List<PessoaCredito> Listar(FaturaTipo tipo, Pessoa pessoa, Devolucao devolucao, DateTimeOffset? datai, DateTimeOffset? dataf, CargaBusca carga)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select * from pessoacredito pc");
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select pc.*, p.pessoa_nomefantasia, p.pessoa_razaosocial from pessoacredito pc");
                sql.AppendLine("inner join pessoa p on p.pessoa_id = pc.pessoa_id");
            }
            sql.AppendLine("where pessoacredito_tipo = @pessoacredito_tipo");
            if (pessoa?.Id > 0)
                sql.AppendLine("and pc.pessoa_id = @pessoa_id");
            // Each date bound is applied independently and inclusively. Both together give a
            // closed range, so datai 1 March and dataf 31 March keep entries at both endpoints.
            if (datai != null)
                sql.AppendLine("and pc.pessoacredito_datahora >= @datai");
            if (dataf != null)
                sql.AppendLine("and pc.pessoacredito_datahora <= @dataf");
            // Unlike the pessoa filter, any non-null devolucao adds this condition, even one with
            // Id 0, and it compares devolucao_id only, not empresa_id.
            if (devolucao != null)
                sql.AppendLine("and pc.devolucao_id = @devolucao_id");
            List<PessoaCredito> lista = new List<PessoaCredito>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                // Parameters mirror the SQL conditions above, with tipo always bound. Changing one
                // guard without the other leaves a placeholder unbound.
                cmd.Parameters.AddWithValue("pessoacredito_tipo", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(tipo));
                if (pessoa?.Id > 0)
                    cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                if (datai != null)
                    cmd.Parameters.AddWithValue("datai", NpgsqlTypes.NpgsqlDbType.TimestampTz, datai.Value.UtcDateTime);
                if (dataf != null)
                    cmd.Parameters.AddWithValue("dataf", NpgsqlTypes.NpgsqlDbType.TimestampTz, dataf.Value.UtcDateTime);
                if (devolucao != null)
                    cmd.Parameters.AddWithValue("devolucao_id", NpgsqlTypes.NpgsqlDbType.Bigint, devolucao.Id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        PessoaCredito c = DataReaderToClass(reader);
                        if (carga == CargaBusca.Grade)
                        {
                            c.Pessoa.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            c.Pessoa.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                        }
                        lista.Add(c);
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Devolucao is always created, with Id 0 when devolucao_id is null, so a missing link
        /// shows up as Id 0. DevolucaoFornecedor is null when its column is DBNull. Tipo and
        /// datahora are parsed directly and must be non-null.
        /// </summary>
        PessoaCredito DataReaderToClass(NpgsqlDataReader reader)
        {
            PessoaCredito c = new PessoaCredito()
            {
                Id = reader["pessoacredito_id"].ToString().StrToLongDef(0),
                IdEmpresa = reader["empresa_id"].ToString().StrToIntDef(0),
                Pessoa = new Pessoa() { Id = reader["pessoa_id"].ToString().StrToLongDef(0) },
                Tipo = (FaturaTipo)short.Parse(reader["pessoacredito_tipo"].ToString()),
                DataHora = ((DateTimeOffset)Convert.ToDateTime(reader["pessoacredito_datahora"]).ToLocalTime()),
                Valor = reader["pessoacredito_valor"].ToString().StrToDecimalDef(decimal.Zero),
                Descricao = reader["pessoacredito_descricao"].ToString(),
                Devolucao = new Devolucao() { Id = reader["devolucao_id"].ToString().StrToIntDef(0) },
                DevolucaoFornecedor = !(reader["devolucaofornecedor_id"] is DBNull) ? new DevolucaoFornecedor() { Id = long.Parse(reader["devolucaofornecedor_id"].ToString()) } : null,
            };
            return c;
        }
    }
}
