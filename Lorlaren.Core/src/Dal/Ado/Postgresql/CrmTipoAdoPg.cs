using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// ADO - Postgresql.
    /// </summary>
    internal sealed class CrmTipoAdoPg : ClasseAdoPg, ICrmTipoAdo
    {
        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="CrmTipoAdoPg" />.
        /// </summary>
        /// <param name="conexao">Uma instância da classe <see cref="Conexao" />.</param>
        public CrmTipoAdoPg(Conexao conexao)
            : base(conexao)
        {
        }

        /// <summary>
        /// Salvar o CRM Tipo.
        /// </summary>
        /// <param name="tipo">Instância da classe <see cref="CrmTipo" />.</param>
        public void Salvar(CrmTipo tipo)
        {
            using (var command = _Conexao.GetCommand("sp_crm_tipo"))
            {
                // Parameter names must match the stored procedure's argument names.
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("_crmtipo_id", NpgsqlDbType.Integer, tipo.Id);
                command.Parameters.AddWithValue("_crmtipo_nome", NpgsqlDbType.Varchar, tipo.Nome);
                // Only true is stored as 1; every other value becomes 0. DataReaderToClass reads 1
                // back as true.
                command.Parameters.AddWithValue("_crmtipo_isativo", NpgsqlDbType.Smallint, (tipo.IsAtivo == true) ? 1 : 0);
                command.Parameters.AddWithValue("_crmtipo_exigecliente", NpgsqlDbType.Smallint, (tipo.ExigeCliente == true) ? 1 : 0);

                command.Parameters.Add("_id", NpgsqlDbType.Integer);
                command.Parameters["_id"].Direction = ParameterDirection.Output;

                _Conexao.Execute(command);

                // The procedure's _id output is written back into tipo.Id after execution. The
                // current tipo.Id is passed as the fallback value.
                tipo.Id = Funcoes.StrToIntDef(command.Parameters["_id"].Value.ToString(), tipo.Id);
            }
        }

        /// <summary>
        /// Excluir o CRM Tipo.
        /// </summary>
        /// <param name="id">Id do registro.</param>
        public void Excluir(int id)
        {
            using (var command = _Conexao.GetCommand("delete from crm_tipo where crmtipo_id = @crmtipo_id"))
            {
                command.Parameters.AddWithValue("crmtipo_id", NpgsqlDbType.Integer, id);
                _Conexao.Execute(command);
            }
        }

        /// <summary>
        /// Carregar o registro no banco de dados.
        /// </summary>
        /// <param name="id">Id do registro.</param>
        /// <returns>Instância da classe <see cref="CrmTipo" />.</returns>
        public CrmTipo Carregar(int id)
        {
            using (var command = _Conexao.GetCommand("select * from crm_tipo where crmtipo_id = @crmtipo_id"))
            {
                command.Parameters.AddWithValue("crmtipo_id", NpgsqlDbType.Integer, id);
                using (var reader = _Conexao.ExecuteReader(command))
                {
                    if (reader.Read())
                    {
                        return DataReaderToClass(reader);
                    }
                }
            }

            // Returns null when no row has the given id.
            return null;
        }

        /// <summary>
        /// Listar.
        /// </summary>
        /// <param name="nome">Nome do tipo.</param>
        /// <param name="isativo">Informe true para ativo e false para inátivo. Caso seja null, busca os dois.</param>
        /// <returns>Lista contendo as instância da classe <see cref="CrmTipo" />.</returns>
        public List<CrmTipo> Listar(string nome, bool? isativo = true)
        {
            var sql = new StringBuilder();
            sql.AppendLine("select * from crm_tipo");
            // The constant condition lets each optional filter be appended with "and", whichever
            // of them apply.
            sql.AppendLine("where 1 = 1");

            if (Funcoes.IsNotNull(nome))
                sql.AppendLine("and f_unaccent(crmtipo_nome) ilike f_unaccent(@crmtipo_nome)");
            // isativo defaults to true, so only active types are listed unless the caller passes
            // false, or null for both.
            if (isativo != null)
                sql.AppendLine("and crmtipo_isativo = @crmtipo_isativo");

            List<CrmTipo> retorno = new List<CrmTipo>();
            using (var command = _Conexao.GetCommand(sql.ToString()))
            {
                // Each parameter is added under the same condition as its SQL clause above; the
                // two must stay in step.
                if (Funcoes.IsNotNull(nome))
                    command.Parameters.AddWithValue("crmtipo_nome", NpgsqlDbType.Varchar, nome);
                if (isativo != null)
                    command.Parameters.AddWithValue("crmtipo_isativo", NpgsqlDbType.Smallint, (isativo == true) ? 1 : 0);

                using (var reader = _Conexao.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        retorno.Add(DataReaderToClass(reader));
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Converter o DataReader em instância da classe.
        /// </summary>
        /// <param name="reader">Instância da classe <see cref="NpgsqlDataReader" />.</param>
        /// <returns>Instância da classe <see cref="CrmTipo" />.</returns>
        public static CrmTipo DataReaderToClass(NpgsqlDataReader reader)
        {
            // Flags read as true only when the column holds 1.
            return new CrmTipo
            {
                Id = int.Parse(reader["crmtipo_id"].ToString()),
                Nome = reader["crmtipo_nome"].ToString(),
                IsAtivo = short.Parse(reader["crmtipo_isativo"].ToString()) == 1,
                ExigeCliente = short.Parse(reader["crmtipo_exigecliente"].ToString()) == 1
            };
        }
    }
}
