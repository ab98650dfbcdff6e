/*
 * Maps Pessoa records to and from the PostgreSQL pessoa table through the _Conexao inherited from
 * ClasseAdoPg. Writes go through the sp_pessoa stored procedure, which hands the row id back in an
 * output parameter. Deletes, status changes and lookups are plain parameterized SQL. Listar builds
 * its SELECT text step by step, adding joins and WHERE clauses only for the filters that are
 * given, then binds parameters under the same conditions before reading rows. Every read path
 * turns rows into objects through DataReaderToClass, and the grid-style listing also fills a
 * main-address city and the phone list from extra joined columns.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    /// <summary>
    /// PostgreSQL implementation of IPessoaAdo; every command is created and run through _Conexao
    /// from the base class.
    /// </summary>
    internal sealed class PessoaAdoPg : ClasseAdoPg, IPessoaAdo
    {
        public PessoaAdoPg(Conexao conexao) : base(conexao) { }

        /// <summary>
        /// Sends the whole Pessoa to the sp_pessoa stored procedure and reads the id the procedure
        /// reports from the _id output parameter back into pessoa.Id.
        /// </summary>
        public void Salvar(Pessoa pessoa)
        {
            using (var cmd = _Conexao.GetCommand("sp_pessoa"))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, pessoa.Id);
                // The company column is always sent as NULL, and DataReaderToClass likewise always
                // loads IdEmpresa as null.
                cmd.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, DBNull.Value);
                // Optional references are sent as NULL when the object is missing or its Id is not
                // positive: a null Grupo makes Grupo?.Id null, and null > 0 is false in C#, so
                // both cases fall to DBNull.Value.
                cmd.Parameters.AddWithValue("_grupopessoa_id", NpgsqlDbType.Integer, pessoa.Grupo?.Id > 0 ? (object)pessoa.Grupo.Id : DBNull.Value);
                // Enums are sent as their integer values into smallint columns, and
                // DataReaderToClass casts them back the same way.
                cmd.Parameters.AddWithValue("_pessoa_status", NpgsqlDbType.Smallint, Convert.ToInt32(pessoa.Status));
                // Nullable flags are compared with == true, so null and false both become 0 and
                // only true becomes 1; DataReaderToClass reads them back as value == 1.
                cmd.Parameters.AddWithValue("_pessoa_iscliente", NpgsqlDbType.Smallint, pessoa.IsCliente == true ? 1 : 0);
                cmd.Parameters.AddWithValue("_pessoa_isfuncionario", NpgsqlDbType.Smallint, pessoa.IsFuncionario == true ? 1 : 0);
                cmd.Parameters.AddWithValue("_pessoa_isvendedor", NpgsqlDbType.Smallint, pessoa.IsVendedor == true ? 1 : 0);
                cmd.Parameters.AddWithValue("_pessoa_isfornecedor", NpgsqlDbType.Smallint, pessoa.IsFornecedor == true ? 1 : 0);
                cmd.Parameters.AddWithValue("_pessoa_istransportadora", NpgsqlDbType.Smallint, pessoa.IsTransportadora == true ? 1 : 0);
                cmd.Parameters.AddWithValue("_pessoa_isrepresentante", NpgsqlDbType.Smallint, pessoa.IsRepresentante == true ? 1 : 0);
                cmd.Parameters.AddWithValue("_pessoa_tipopessoa", NpgsqlDbType.Smallint, Convert.ToInt32(pessoa.TipoPessoa));
                cmd.Parameters.AddWithValue("_pessoa_regimetributario", NpgsqlDbType.Smallint, Convert.ToInt32(pessoa.RegimeTributario));
                cmd.Parameters.AddWithValue("_pessoa_cnpj", NpgsqlDbType.Varchar, pessoa.Cnpj);
                cmd.Parameters.AddWithValue("_pessoa_inscricaoestadual", NpgsqlDbType.Varchar, pessoa.InscricaoEstadual);
                cmd.Parameters.AddWithValue("_pessoa_razaosocial", NpgsqlDbType.Varchar, pessoa.RazaoSocial);
                cmd.Parameters.AddWithValue("_pessoa_nomefantasia", NpgsqlDbType.Varchar, pessoa.NomeFantasia);
                cmd.Parameters.AddWithValue("_pessoa_contribuinteicms", NpgsqlDbType.Smallint, Convert.ToInt32(pessoa.ContribuinteIcms));
                cmd.Parameters.AddWithValue("_pessoa_representante", NpgsqlDbType.Integer, pessoa.Representante?.Id > 0 ? (object)pessoa.Representante.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("_pessoa_vendedor", NpgsqlDbType.Bigint, pessoa.Vendedor?.Id > 0 ? (object)pessoa.Vendedor.Id : DBNull.Value);
                cmd.Parameters.AddWithValue("_pessoa_limitefinanceiro", NpgsqlDbType.Numeric, pessoa.LimiteFinanceiro);
                cmd.Parameters.AddWithValue("_pessoa_observacao", NpgsqlDbType.Varchar, pessoa.Observacao);
                cmd.Parameters.AddWithValue("_pessoa_comissao", NpgsqlDbType.Numeric, pessoa.Comissao);
                cmd.Parameters.AddWithValue("_pessoa_email", NpgsqlDbType.Varchar, pessoa.Email);
                cmd.Parameters.AddWithValue("_pessoa_codigoexterno", NpgsqlDbType.Varchar, pessoa.CodigoExterno);
                // A null date becomes DBNull.Value instead of being dereferenced through .Value.
                cmd.Parameters.AddWithValue("_pessoa_datanascimento", NpgsqlDbType.Date, pessoa.DataNascimento != null ? (object)pessoa.DataNascimento.Value : DBNull.Value);
                cmd.Parameters.AddWithValue("_pessoa_dataentregacartao", NpgsqlDbType.Date, pessoa.DataEntregaCartao != null ? (object)pessoa.DataEntregaCartao.Value : DBNull.Value);
                cmd.Parameters.AddWithValue("_pessoa_islgpdassinado", NpgsqlDbType.Smallint, Convert.ToInt32(pessoa.Lgpd));
                cmd.Parameters.AddWithValue("_pessoa_ismotorista", NpgsqlDbType.Smallint, pessoa.IsMotorista == true ? 1 : 0);
                cmd.Parameters.AddWithValue("_pessoa_issomenteavista", NpgsqlDbType.Smallint, pessoa.IsSomenteAVista == true ? 1 : 0);
                cmd.Parameters.AddWithValue("_pessoa_empresacomissao", NpgsqlDbType.Integer, pessoa.IdEmpresaComissao);
                cmd.Parameters.AddWithValue("_indicacao_id", NpgsqlDbType.Integer, pessoa.Indicacao?.Id > 0 ? (object)pessoa.Indicacao.Id : DBNull.Value);
                // _id is declared as an output parameter so that the procedure's returned id can
                // be read once Execute has finished.
                cmd.Parameters.Add("_id", NpgsqlDbType.Bigint);
                cmd.Parameters["_id"].Direction = ParameterDirection.Output;
                _Conexao.Execute(cmd);
                // The output value is converted from its string form, and the current pessoa.Id is
                // passed as the fallback argument to StrToLongDef.
                pessoa.Id = Funcoes.StrToLongDef(cmd.Parameters["_id"].Value.ToString(), pessoa.Id);
            }
        }

        /// <summary>
        /// Deletes by primary key; the number of affected rows is not checked.
        /// </summary>
        public void Excluir(long id)
        {
            using (var cmd = _Conexao.GetCommand("delete from pessoa where pessoa_id = @pessoa_id"))
            {
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Changes only pessoa_status for one id and leaves every other column as stored.
        /// </summary>
        public void AlterarStatus(long id, StatusPessoa status)
        {
            using (var cmd = _Conexao.GetCommand("update pessoa set pessoa_status = @pessoa_status where pessoa_id = @pessoa_id"))
            {
                cmd.Parameters.AddWithValue("pessoa_status", NpgsqlDbType.Smallint, Convert.ToInt32(status));
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, id);
                _Conexao.Execute(cmd);
            }
        }

        /// <summary>
        /// Returns the first matching row mapped by DataReaderToClass, or null when no row has that
        /// id.
        /// </summary>
        public Pessoa Carregar(long id)
        {
            using (var cmd = _Conexao.GetCommand("select * from pessoa where pessoa_id = @pessoa_id"))
            {
                cmd.Parameters.AddWithValue("pessoa_id", NpgsqlDbType.Bigint, id);
                using (var read = _Conexao.ExecuteReader(cmd))
                {
                    if (read.Read())
                        return DataReaderToClass(read);
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up by exact CNPJ text. If several rows share it, only the first row the reader
        /// returns is mapped, and null comes back when none match.
        /// </summary>
        public Pessoa Carregar(string cnpj)
        {
            using (var cmd = _Conexao.GetCommand("select * from pessoa where pessoa_cnpj = @pessoa_cnpj"))
            {
                cmd.Parameters.AddWithValue("pessoa_cnpj", NpgsqlDbType.Varchar, cnpj);
                using (var read = _Conexao.ExecuteReader(cmd))
                {
                    if (read.Read())
                        return DataReaderToClass(read);
                }
            }
            return null;
        }


        public List<Pessoa> Listar(Empresa empresa, StatusPessoa? status, string nome, string cnpj, GrupoPessoa grupo, Cidade cidade, Pessoa respresentante,
                                   Pessoa vendedor, bool isCliente, bool isFuncionario, bool isVendedor, bool isFornecedor, bool isTransportadora,
                                   bool isRepresentante, bool isMotorista, DateTime? dataInclusaoI, DateTime? dataInclusaoF, Indicacao indicacao, CargaBusca carga)
        {
            var sb = new StringBuilder();
            sb.AppendLine("select pessoa.* from pessoa");

            // The grid load and the city filter both need the address join, because the cidade_id
            // filter further down refers to pessoaendereco. Only the address with
            // pessoaendereco_tipo = 0 is joined, and the left joins keep people who have no such
            // address.
            if (carga == CargaBusca.Grade || cidade?.Id > 0)
            {
                sb.Clear();
                sb.AppendLine("select pessoa.*, cidade.*,");
                // Phone numbers are folded into one telefone column joined by ';', which the
                // reading loop splits back into Telefone objects.
                sb.AppendLine(@"(select string_agg(pessoatelefone_numero, ';') from pessoatelefone where pessoatelefone.pessoa_id = pessoa.pessoa_id) as telefone from pessoa");
                sb.AppendLine("left join pessoaendereco on pessoaendereco.pessoa_id = pessoa.pessoa_id and pessoaendereco.pessoaendereco_tipo = 0");
                sb.AppendLine("left join cidade on cidade.cidade_id = pessoaendereco.cidade_id");
            }
            if (dataInclusaoI != null && dataInclusaoF != null)
            {
                // The log join is added under the same two-date condition as the log filters
                // further down, which refer to log columns.
                sb.AppendLine("inner join log on log.log_codigo = pessoa.pessoa_id");
            }

            // where 1 = 1 lets every optional filter start with and, whichever filters come before
            // it.
            sb.AppendLine("where 1 = 1");

            // The name is matched with ilike against razão social and nome fantasia, with
            // f_unaccent on both sides. No wildcards are added here, so the caller's text is used
            // as the pattern. When Funcoes.OnlyNumber yields a value, the clause also matches the
            // CNPJ against @nome and compares pessoa_id with that value.
            if (!Funcoes.IsNull(nome))
                sb.AppendLine($"and (f_unaccent(pessoa.pessoa_razaosocial) ilike f_unaccent(@nome) or f_unaccent(pessoa.pessoa_nomefantasia) ilike f_unaccent(@nome) " + (Funcoes.IsNotNull(Funcoes.OnlyNumber(nome, false, false)) ? "or pessoa.pessoa_cnpj ilike @nome or pessoa.pessoa_id =" + Funcoes.OnlyNumber(nome, false, false) : string.Empty) + ")");

            if (!Funcoes.IsNull(cnpj))
                sb.AppendLine("and pessoa.pessoa_cnpj = @pessoa_cnpj");

            if (grupo?.Id > 0)
                sb.AppendLine("and pessoa.grupopessoa_id = @grupopessoa_id");

            if (cidade?.Id > 0)
                sb.AppendLine("and pessoaendereco.cidade_id = @cidade_id");

            // A representante or vendedor filter matches a person holding that id in either
            // column, so the two roles are searched together.
            if (respresentante?.Id > 0)
                sb.AppendLine("and (pessoa.pessoa_representante = @pessoa_representante or pessoa_vendedor = @pessoa_representante)");

            if (vendedor?.Id > 0)
                sb.AppendLine("and (pessoa.pessoa_vendedor = @pessoa_vendedor or pessoa.pessoa_representante = @pessoa_vendedor)");

            // The status is written into the SQL as its integer value instead of being bound; a
            // status whose underlying value is 1 adds and pessoa.pessoa_status = 1.
            if (status != null)
                sb.AppendLine($"and pessoa.pessoa_status = {Convert.ToInt32(status.Value)}");

            // The role clause is added only when some role flags are set but not all seven; with
            // none or all of them set, no role restriction applies. The group starts from false so
            // that each chosen role can be appended as an or-term: with isCliente and isFornecedor
            // set it reads and (false or pessoa.pessoa_iscliente = 1 or pessoa.pessoa_isfornecedor
            // = 1).
            if ((isCliente || isFuncionario || isVendedor || isFornecedor || isTransportadora || isRepresentante || isMotorista) && !(isCliente && isFuncionario && isVendedor && isFornecedor && isTransportadora && isRepresentante && isMotorista))
            {
                sb.AppendLine("and (false");

                // Local helper that appends the or-term for one role column; a name outside the
                // seven cases appends nothing.
                void OrFuncao(string _sql)
                {
                    switch (_sql)
                    {
                        case "pessoa_iscliente":
                            sb.AppendLine("or pessoa.pessoa_iscliente = 1");
                            break;
                        case "pessoa_isfuncionario":
                            sb.AppendLine("or pessoa.pessoa_isfuncionario = 1");
                            break;
                        case "pessoa_isvendedor":
                            sb.AppendLine("or pessoa.pessoa_isvendedor = 1");
                            break;
                        case "pessoa_isfornecedor":
                            sb.AppendLine("or pessoa.pessoa_isfornecedor = 1");
                            break;
                        case "pessoa_istransportadora":
                            sb.AppendLine("or pessoa.pessoa_istransportadora = 1");
                            break;
                        case "pessoa_isrepresentante":
                            sb.AppendLine("or pessoa.pessoa_isrepresentante = 1");
                            break;
                        case "pessoa_ismotorista":
                            sb.AppendLine("or pessoa.pessoa_ismotorista = 1");
                            break;
                    }
                }

                if (isCliente)
                    OrFuncao("pessoa_iscliente");
                if (isFuncionario)
                    OrFuncao("pessoa_isfuncionario");
                if (isVendedor)
                    OrFuncao("pessoa_isvendedor");
                if (isFornecedor)
                    OrFuncao("pessoa_isfornecedor");
                if (isTransportadora)
                    OrFuncao("pessoa_istransportadora");
                if (isRepresentante)
                    OrFuncao("pessoa_isrepresentante");
                if (isMotorista)
                    OrFuncao("pessoa_ismotorista");

                sb.AppendLine(")");
            }

            // Keeps rows with no company, where NULL is treated as 0, as well as rows for the
            // given company.
            if (empresa?.Id > 0)
            {
                sb.AppendLine("and coalesce(pessoa.empresa_id, 0) in (0, @empresa_id)");
            }

            if (dataInclusaoI != null && dataInclusaoF != null)
            {
                // Inclusion dates come from log entries with origin Pessoa and operation Inclusão.
                // Both bounds compare against the day part of log_datahora, and both are
                // inclusive.
                sb.AppendLine("and log_origem = 'Pessoa' and log_operacao ='Inclusão'");
                sb.AppendLine("and log.log_datahora::date >= @dataInclusaoI AND log.log_datahora::date <= @dataInclusaoF");
            }

            if (indicacao?.Id > 0)
                sb.AppendLine("and pessoa.indicacao_id = @indicacao_id");

            sb.AppendLine("order by pessoa.pessoa_nomefantasia");

            var pessoas = new List<Pessoa>();

            using (var cmd = _Conexao.GetCommand(sb.ToString()))
            {
                if (!Funcoes.IsNull(nome))
                    cmd.Parameters.AddWithValue("nome", NpgsqlDbType.Varchar, nome);

                if (!Funcoes.IsNull(cnpj))
                    cmd.Parameters.AddWithValue("pessoa_cnpj", NpgsqlDbType.Varchar, cnpj);

                if (grupo?.Id > 0)
                    cmd.Parameters.AddWithValue("grupopessoa_id", NpgsqlDbType.Integer, grupo.Id);

                if (cidade?.Id > 0)
                    cmd.Parameters.AddWithValue("cidade_id", NpgsqlDbType.Integer, cidade.Id);

                if (respresentante?.Id > 0)
                    cmd.Parameters.AddWithValue("pessoa_representante", NpgsqlDbType.Integer, respresentante.Id);

                if (vendedor?.Id > 0)
                    cmd.Parameters.AddWithValue("pessoa_vendedor", NpgsqlDbType.Integer, vendedor.Id);

                if (empresa != null)
                    cmd.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, empresa.Id);

                if (dataInclusaoI != null && dataInclusaoF != null)
                {
                    // .Date drops the time of day so the bounds line up with the ::date comparison
                    // in the SQL.
                    cmd.Parameters.AddWithValue("dataInclusaoI", NpgsqlDbType.Date, dataInclusaoI.Value.Date);
                    cmd.Parameters.AddWithValue("dataInclusaoF", NpgsqlDbType.Date, dataInclusaoF.Value.Date);
                }

                if (indicacao?.Id > 0)
                    cmd.Parameters.AddWithValue("indicacao_id", NpgsqlDbType.Integer, indicacao.Id);

                using (var read = _Conexao.ExecuteReader(cmd))
                {
                    while (read.Read())
                    {
                        var pessoa = DataReaderToClass(read);

                        // The city and telefone columns exist only when the joined query was
                        // built, so they are read under the same condition as the SQL branch
                        // above.
                        if (carga == CargaBusca.Grade || cidade?.Id > 0)
                        {
                            //enderecoprincipal
                            if (!Funcoes.IsNull(read["cidade_id"].ToString()))
                            {
                                // A city id on the row means the type 0 address join found a
                                // match. CidadeAdoPg maps the city from the cidade.* columns of
                                // the same row, and only the city is filled on the new
                                // PessoaEndereco.
                                var endereco = new PessoaEndereco();
                                endereco.Endereco.Cidade = new CidadeAdoPg(_ConexaoOrigem).DataReaderToClass(read);
                                pessoa.Enderecos.Add(endereco);
                            }

                            var telefone = read["telefone"].ToString();
                            if (!Funcoes.IsNull(telefone))
                            {
                                // For example, a telefone value of 1111;2222 yields two Telefone
                                // entries with Numero 1111 and 2222; each piece is trimmed, and
                                // pieces that Funcoes.IsNull rejects are skipped.
                                var telefones = telefone.Split(';');

                                foreach (var item in telefones)
                                {
                                    if (!Funcoes.IsNull(item))
                                        pessoa.Telefones.Add(new Telefone { Numero = item.Trim() });
                                }
                            }
                        }

                        pessoas.Add(pessoa);
                    }
                }
            }

            return pessoas;
        }

        /// <summary>
        /// Maps the current row of any reader that carries the pessoa columns, as used by both
        /// Carregar overloads and Listar. Every value goes through ToString and is then parsed.
        /// Related rows become stub objects that carry only an Id, smallint flags become true only
        /// for 1, and IdEmpresa is always null.
        /// </summary>
        private Pessoa DataReaderToClass(DbDataReader reader)
        {
            var pessoa = new Pessoa
            {
                Id = long.Parse(reader["pessoa_id"].ToString()),
                IdEmpresa = null,
                Grupo = Funcoes.IsNull(reader["grupopessoa_id"].ToString()) ? null : new GrupoPessoa { Id = int.Parse(reader["grupopessoa_id"].ToString()) },
                Status = (StatusPessoa)short.Parse(reader["pessoa_status"].ToString()),
                IsCliente = short.Parse(reader["pessoa_iscliente"].ToString()) == 1,
                IsFuncionario = (short.Parse(reader["pessoa_isfuncionario"].ToString()) == 1),
                IsVendedor = (short.Parse(reader["pessoa_isvendedor"].ToString()) == 1),
                IsFornecedor = (short.Parse(reader["pessoa_isfornecedor"].ToString()) == 1),
                IsTransportadora = (short.Parse(reader["pessoa_istransportadora"].ToString()) == 1),
                IsRepresentante = (short.Parse(reader["pessoa_isrepresentante"].ToString()) == 1),
                TipoPessoa = (TipoPessoa)short.Parse(reader["pessoa_tipopessoa"].ToString()),
                RegimeTributario = (RegimeTributario)short.Parse(reader["pessoa_regimetributario"].ToString()),
                Cnpj = reader["pessoa_cnpj"].ToString(),
                InscricaoEstadual = reader["pessoa_inscricaoestadual"].ToString(),
                RazaoSocial = reader["pessoa_razaosocial"].ToString(),
                NomeFantasia = reader["pessoa_nomefantasia"].ToString(),
                ContribuinteIcms = (ContribuinteIcms)short.Parse(reader["pessoa_contribuinteicms"].ToString()),
                Representante = Funcoes.IsNull(reader["pessoa_representante"].ToString()) ? null : new Pessoa { Id = long.Parse(reader["pessoa_representante"].ToString()) },
                Vendedor = Funcoes.IsNull(reader["pessoa_vendedor"].ToString()) ? null : new Pessoa { Id = long.Parse(reader["pessoa_vendedor"].ToString()) },
                LimiteFinanceiro = decimal.Parse(reader["pessoa_limitefinanceiro"].ToString()),
                Observacao = reader["pessoa_observacao"].ToString(),
                Comissao = decimal.Parse(reader["pessoa_comissao"].ToString()),
                Email = reader["pessoa_email"].ToString(),
                CodigoExterno = reader["pessoa_codigoexterno"].ToString(),
                DataNascimento = Funcoes.IsNull(reader["pessoa_datanascimento"].ToString()) ? (DateTime?)null : DateTime.Parse(reader["pessoa_datanascimento"].ToString()),
                DataEntregaCartao = Funcoes.IsNull(reader["pessoa_dataentregacartao"].ToString()) ? (DateTime?)null : DateTime.Parse(reader["pessoa_dataentregacartao"].ToString()),
                Lgpd = (Lgpd)short.Parse(reader["pessoa_islgpdassinado"].ToString()),
                IsMotorista = short.Parse(reader["pessoa_ismotorista"].ToString()) == 1,
                IsSomenteAVista = (short.Parse(reader["pessoa_issomenteavista"].ToString()) == 1),
                IdEmpresaComissao = int.Parse(reader["pessoa_empresacomissao"].ToString()),
                Indicacao = Funcoes.IsNull(reader["indicacao_id"].ToString()) ? null : new Indicacao { Id = int.Parse(reader["indicacao_id"].ToString()) }
            };
            return pessoa;
        }
    }
}
