/*
 * Reads and writes Obra records in PostgreSQL through the shared connection _Conexao inherited
 * from ClasseAdoPg, creating one command per call and disposing it at the end of the call. Saving
 * goes through the stored procedure sp_obra, and the remaining operations are plain SQL against
 * the obra table, plus one update of the crm table. Every read path maps rows with
 * DataReaderToClass, which sets Pessoa and Cidade to objects that hold only their ids. In Grade
 * mode, Listar joins pessoa and cidade and also fills their names and the state.
 */
using Lorlaren.Tools;
using Npgsql;
using System;
using Lorlaren.Core.Model;
using System.Data;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    sealed class ObraAdoPg : ClasseAdoPg, IObraAdo
    {
        #region Construtor
        public ObraAdoPg(Conexao conexao) : base(conexao) { }
        #endregion

        #region Salvar
        /// <summary>
        /// Sends every field of the Obra to sp_obra, including those of the nested Endereco.
        /// Pessoa, Endereco and Endereco.Cidade must not be null, or a NullReferenceException is
        /// thrown before anything reaches the database. The address-validated flag goes out as 1
        /// only when it equals true and as 0 otherwise.
        /// </summary>
        public void Salvar(Obra obra)
        {
            using (var cmd = _Conexao.GetCommand("sp_obra"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, obra.Id);
                cmd.Parameters.AddWithValue("_obra_nome", NpgsqlTypes.NpgsqlDbType.Varchar, obra.Nome);
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, obra.Pessoa.Id);
                cmd.Parameters.AddWithValue("_obra_observacao", NpgsqlTypes.NpgsqlDbType.Varchar, obra.Observacao);
                cmd.Parameters.AddWithValue("_obra_logradouro", NpgsqlTypes.NpgsqlDbType.Varchar, obra.Endereco.Logradouro);
                cmd.Parameters.AddWithValue("_obra_numero", NpgsqlTypes.NpgsqlDbType.Varchar, obra.Endereco.Numero);
                cmd.Parameters.AddWithValue("_obra_complemento", NpgsqlTypes.NpgsqlDbType.Varchar, obra.Endereco.Complemento);
                cmd.Parameters.AddWithValue("_obra_pontoreferencia", NpgsqlTypes.NpgsqlDbType.Varchar, obra.Endereco.PontoReferencia);
                cmd.Parameters.AddWithValue("_obra_cep", NpgsqlTypes.NpgsqlDbType.Varchar, obra.Endereco.Cep);
                cmd.Parameters.AddWithValue("_obra_bairro", NpgsqlTypes.NpgsqlDbType.Varchar, obra.Endereco.Bairro);
                cmd.Parameters.AddWithValue("_cidade_id", NpgsqlTypes.NpgsqlDbType.Integer, obra.Endereco.Cidade.Id);
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, obra.IdEmpresa);
                cmd.Parameters.AddWithValue("_obra_isenderecovalidado", NpgsqlTypes.NpgsqlDbType.Smallint, obra.IsEnderecoValidado == true ? 1 : 0);
                cmd.Parameters.Add("_id", NpgsqlTypes.NpgsqlDbType.Integer);
                cmd.Parameters["_id"].Direction = System.Data.ParameterDirection.Output;
                _Conexao.Execute(cmd);
                // Copies the procedure's _id output back into obra.Id so that the caller's object
                // carries the id the procedure reports. The current obra.Id is passed to
                // StrToLongDef as its second argument.
                obra.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), obra.Id);
            }
        }
        #endregion

        #region Excluir
        public void Excluir(long id)
        {
            // An id that matches no row deletes nothing, and the result of Execute is not checked.
            using (var cmd = _Conexao.GetCommand("delete from obra where obra_id = @obra_id"))
            {
                cmd.Parameters.AddWithValue("obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }
        #endregion

        #region Carregar
        /// <summary>
        /// Maps only the first row read. It returns null when the query finds no row.
        /// </summary>
        public Obra Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from obra where obra_id = @obra_id"))
            {
                cmd.Parameters.AddWithValue("obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, id);
                using (var reader = _Conexao.ExecuteReader(cmd))
                    if (reader.Read())
                        return DataReaderToClass(reader);
            }

            return null;
        }
        #endregion

        #region AlterarPessoaObra
        /// <summary>
        /// Changes only obra.pessoa_id. The crm rows tied to this obra are updated separately by
        /// AlterarPessoaObraCrm, and neither method calls the other, so changing both tables takes
        /// both calls.
        /// </summary>
        public void AlterarPessoaObra(Obra obra)
        {
            using (var cmd = _Conexao.GetCommand("update obra set pessoa_id = @pessoa_id where obra_id = @obra_id"))
            {
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, obra.Pessoa.Id);
                cmd.Parameters.AddWithValue("obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, obra.Id);
                _Conexao.Execute(cmd);
            }
        }
        #endregion

        #region AlterarPessoaObraCrm
        /// <summary>
        /// Updates every crm row whose obra_id matches, setting its pessoa_cliente to
        /// obra.Pessoa.Id.
        /// </summary>
        public void AlterarPessoaObraCrm(Obra obra)
        {
            using (var cmd = _Conexao.GetCommand("update crm set pessoa_cliente = @pessoa_cliente where obra_id = @obra_id"))
            {
                cmd.Parameters.AddWithValue("pessoa_cliente", NpgsqlTypes.NpgsqlDbType.Bigint, obra.Pessoa.Id);
                cmd.Parameters.AddWithValue("obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, obra.Id);
                _Conexao.Execute(cmd);
            }
        }
        #endregion

        #region Concluir
        /// <summary>
        /// Sets obra_concluido to 1 in the database only. The Concluido property of the Obra passed
        /// in is left unchanged.
        /// </summary>
        public void Concluir(Obra obra)
        {
            using (var cmd = _Conexao.GetCommand("update obra set obra_concluido = 1 where obra_id = @obra_id"))
            {
                cmd.Parameters.AddWithValue("obra_id", NpgsqlTypes.NpgsqlDbType.Bigint, obra.Id);
                _Conexao.Execute(cmd);
            }
        }
        #endregion

        #region Listar
        public List<Obra> Listar(string nome, Pessoa pessoa, Cidade cidade, Empresa empresa, bool? concluido, CargaBusca carga)
        {
            var sql = new System.Text.StringBuilder();
            sql.AppendLine("select * from obra");
            // Grade replaces the base query with inner joins, so an obra without a matching pessoa
            // or cidade row is left out of the results.
            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select obra.*, pessoa.pessoa_razaosocial, pessoa.pessoa_nomefantasia,");
                sql.AppendLine("cidade.cidade_nome, cidade.cidade_uf from obra");
                sql.AppendLine("inner join pessoa  on pessoa.pessoa_id = obra.pessoa_id");
                sql.AppendLine("inner join cidade  on cidade.cidade_id = obra.cidade_id");
            }
            // Lets every optional filter below start with "and", whether or not any other filter
            // was added.
            sql.AppendLine("where 1 = 1");

            if (Funcoes.IsNotNull(nome))
                sql.AppendLine("and f_unaccent(obra_nome) ilike f_unaccent(@obra_nome)");
            // A null Pessoa, or one whose Id is zero or negative, applies no filter. Cidade and
            // Empresa follow the same rule.
            if (pessoa?.Id > 0)
                sql.AppendLine("and obra.pessoa_id = @pessoa_id");
            if (cidade?.Id > 0)
                sql.AppendLine("and obra.cidade_id = @cidade_id");
            if (empresa?.Id > 0)
                sql.AppendLine("and obra.empresa_id = @empresa_id");
            if (concluido != null)
                sql.AppendLine("and obra.obra_concluido = @obra_concluido");

            List<Obra> obras = new List<Obra>();
            using (var cmd = _Conexao.GetCommand(sql.ToString()))
            {
                if (!Funcoes.IsNull(nome))
                    cmd.Parameters.AddWithValue("obra_nome", NpgsqlTypes.NpgsqlDbType.Varchar, nome);
                if (pessoa?.Id > 0)
                    cmd.Parameters.AddWithValue("pessoa_id", NpgsqlTypes.NpgsqlDbType.Bigint, pessoa.Id);
                if (cidade?.Id > 0)
                    cmd.Parameters.AddWithValue("cidade_id", NpgsqlTypes.NpgsqlDbType.Bigint, cidade.Id);
                if (empresa?.Id > 0)
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlTypes.NpgsqlDbType.Integer, empresa.Id);
                if (concluido != null)
                    cmd.Parameters.AddWithValue("obra_concluido", NpgsqlTypes.NpgsqlDbType.Smallint, Convert.ToInt32(concluido.Value));
                using (var reader = _Conexao.ExecuteReader(cmd))
                {
                    while (reader.Read())
                    {
                        var obra = DataReaderToClass(reader);

                        // The extra columns exist only in the Grade query, so reading them in any
                        // other mode would fail. Enum.Parse throws when cidade_uf is not the name
                        // of a UnidadeFederativa member.
                        if (carga == CargaBusca.Grade)
                        {
                            obra.Pessoa.RazaoSocial = reader["pessoa_razaosocial"].ToString();
                            obra.Pessoa.NomeFantasia = reader["pessoa_nomefantasia"].ToString();
                            obra.Endereco.Cidade.Nome = reader["cidade_nome"].ToString();
                            obra.Endereco.Cidade.Uf = (UnidadeFederativa)Enum.Parse(typeof(UnidadeFederativa), reader["cidade_uf"].ToString());
                        }

                        obras.Add(obra);
                    }
                }
            }

            return obras;
        }
        #endregion

        #region DataReaderToClass
        /// <summary>
        /// Each value is read as text and then parsed. A NULL in obra_id, pessoa_id, cidade_id,
        /// empresa_id or obra_concluido becomes an empty string, and parsing that throws. NULL text
        /// columns come back as empty strings. obra_isenderecovalidado counts as true only when its
        /// text is exactly "1".
        /// </summary>
        private Obra DataReaderToClass(NpgsqlDataReader reader)
        {
            return new Obra
            {
                Id = long.Parse(reader["obra_id"].ToString()),
                Nome = reader["obra_nome"].ToString(),
                Pessoa = new Pessoa { Id = long.Parse(reader["pessoa_id"].ToString()) },
                Observacao = reader["obra_observacao"].ToString(),
                IsEnderecoValidado = reader["obra_isenderecovalidado"].ToString() == "1",
                Endereco = new Endereco
                {
                    Logradouro = reader["obra_logradouro"].ToString(),
                    Numero = reader["obra_numero"].ToString(),
                    Complemento = reader["obra_complemento"].ToString(),
                    PontoReferencia = reader["obra_pontoreferencia"].ToString(),
                    Cep = reader["obra_cep"].ToString(),
                    Bairro = reader["obra_bairro"].ToString(),
                    Cidade = new Cidade { Id = int.Parse(reader["cidade_id"].ToString()) }
                },
                IdEmpresa = int.Parse(reader["empresa_id"].ToString()),
                Concluido = short.Parse(reader["obra_concluido"].ToString()) == 1
            };
        }
        #endregion
    }
}
