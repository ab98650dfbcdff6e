/*
 * Reads and writes CondicaoPagamento rows in the condicaopagamento table through the connection
 * held by ClasseAdoPg. Salvar goes through the sp_condicaopagamento stored procedure and takes the
 * key from its _id output. Excluir and Carregar address a single row by id, while Listar combines
 * an optional name filter with an optional status filter. Both read paths share DataReaderToClass,
 * which turns the smallint flag columns back into booleans.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class CondicaoPagamentoAdoPg : ClasseAdoPg, ICondicaoPagamentoAdo
    {
        public CondicaoPagamentoAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// The Status enum is sent as its integer value. ExibeNaVenda and PermitePromocao are sent
        /// as 1 for true and 0 for false. Parcelas goes through unchanged as text.
        /// </summary>
        public void Salvar(CondicaoPagamento condicaoPagamento)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("sp_condicaopagamento"))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("_condicaopagamento_id", NpgsqlDbType.Integer, condicaoPagamento.Id);
                cmd.Parameters.AddWithValue("_condicaopagamento_nome", NpgsqlDbType.Varchar, condicaoPagamento.Nome);
                cmd.Parameters.AddWithValue("_condicaopagamento_status", NpgsqlDbType.Smallint, Convert.ToInt32(condicaoPagamento.Status));
                cmd.Parameters.AddWithValue("_condicaopagamento_parcelas", NpgsqlDbType.Varchar, condicaoPagamento.Parcelas);
                cmd.Parameters.AddWithValue("_condicaopagamento_juros", NpgsqlDbType.Numeric, condicaoPagamento.Juros);
                cmd.Parameters.AddWithValue("_condicaopagamento_venda", NpgsqlDbType.Smallint, condicaoPagamento.ExibeNaVenda == true ? 1 : 0);
                cmd.Parameters.AddWithValue("_condicaopagamento_permitepromocao", NpgsqlDbType.Smallint, condicaoPagamento.PermitePromocao == true ? 1 : 0);
                
                cmd.Parameters.Add("_id", NpgsqlDbType.Integer);
                cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(cmd);
                // The current Id is passed as the fallback to StrToIntDef when the procedure's
                // output text is read back.
                condicaoPagamento.Id = Funcoes.StrToIntDef(cmd.Parameters["_id"].Value.ToString(), condicaoPagamento.Id);
            }
        }

        public void Excluir(int id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("delete from condicaopagamento where condicaopagamento_id = @condicaopagamento_id"))
            {
                cmd.Parameters.AddWithValue("condicaopagamento_id", NpgsqlDbType.Integer, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns null when no row has the given id.
        /// </summary>
        public CondicaoPagamento Carregar(int id)
        {
            using (NpgsqlCommand cmd = _Conexao.GetCommand("select * from condicaopagamento where condicaopagamento_id = @condicaopagamento_id"))
            {
                cmd.Parameters.AddWithValue("condicaopagamento_id", NpgsqlDbType.Integer, id);
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Both filters are optional. A name rejected by Funcoes.IsNull and a null status add no
        /// condition, so all rows are returned ordered by name.
        /// </summary>
        public List<CondicaoPagamento> Listar(string nome, AtivoInativo? status)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("select * from condicaopagamento");
            sql.AppendLine("where 1 = 1");
            if (!Funcoes.IsNull(nome))
            {
                // ilike compares without regard to case, and the bound name is used exactly as
                // given. A caller wanting partial matches must include % wildcards itself; without
                // them, the whole value must match.
                sql.AppendLine("and f_unaccent(condicaopagamento_nome) ilike f_unaccent(@condicaopagamento_nome)");
            }
            if (status != null)
            {
                sql.AppendLine("and condicaopagamento_status = @condicaopagamento_status");
            }
            sql.AppendLine("order by condicaopagamento_nome");

            List<CondicaoPagamento> lista = new List<CondicaoPagamento>();
            using (NpgsqlCommand cmd = _Conexao.GetCommand(sql.ToString()))
            {
                // These conditions repeat the SQL-building checks above, so each placeholder gets
                // exactly one bound parameter.
                if (!Funcoes.IsNull(nome))
                {
                    cmd.Parameters.AddWithValue("condicaopagamento_nome", NpgsqlDbType.Varchar, nome);
                }
                if (status != null)
                {
                    cmd.Parameters.AddWithValue("condicaopagamento_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));
                }
                using (NpgsqlDataReader reader = _Conexao.ExecuteReader(cmd))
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
        /// Convert.ToBoolean turns any nonzero flag into true, so a stored 2 reads back as true. Id
        /// and Juros fall back to 0 when their text does not parse, but Int16.Parse on the status
        /// column throws in that case.
        /// </summary>
        private CondicaoPagamento DataReaderToClass(NpgsqlDataReader reader)
        {
            return new CondicaoPagamento()
            {
                Id = Funcoes.StrToIntDef(reader["condicaopagamento_id"].ToString(), 0),
                Status = (AtivoInativo)Int16.Parse(reader["condicaopagamento_status"].ToString()),
                Nome = reader["condicaopagamento_nome"].ToString(),
                Parcelas = reader["condicaopagamento_parcelas"].ToString(),
                Juros = Funcoes.StrToDecimalDef(reader["condicaopagamento_juros"].ToString(), 0),
                ExibeNaVenda = Convert.ToBoolean(Int16.Parse(reader["condicaopagamento_venda"].ToString())),
                PermitePromocao = Convert.ToBoolean(Int16.Parse(reader["condicaopagamento_permitepromocao"].ToString()))
            };
        }
    }
}
