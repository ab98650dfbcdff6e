/*
 * Maps companies between the empresa table in PostgreSQL and the Empresa model. Salvar sends every
 * field, including address, e-mail settings and optional links to a person, a work and a default
 * deposit, through the sp_empresa procedure, then stores the returned id in the object. Carregar
 * and Listar turn each row into an Empresa through the public DataReaderToClass. For a grid load,
 * Listar also joins cidade and has CidadeAdoPg fill the full city from the same row. Optional
 * links are sent as DBNull when absent and come back as null references.
 */
using Npgsql;
using NpgsqlTypes;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Lorlaren.Core.Dal.Ado.Postgresql
{
    internal sealed class EmpresaAdoPg : ClasseAdoPg, IEmpresaAdo
    {
        public EmpresaAdoPg(Conexao conexao) : base(conexao)
        {
        }

        public void Salvar(Empresa empresa)
        {

            using (var comm = _Conexao.GetCommand("sp_empresa"))
            {
                comm.CommandType = CommandType.StoredProcedure;

                // Company and city ids are Integer here, and the output id is read back with
                // StrToIntDef rather than a long conversion.
                comm.Parameters.AddWithValue("_empresa_id", NpgsqlDbType.Integer, empresa.Id);
                comm.Parameters.AddWithValue("_empresa_status", NpgsqlDbType.Smallint, Convert.ToInt32(empresa.Status));
                comm.Parameters.AddWithValue("_empresa_cnpj", NpgsqlDbType.Varchar, empresa.Cnpj);
                comm.Parameters.AddWithValue("_empresa_inscricaoestadual", NpgsqlDbType.Varchar, empresa.InscricaoEstadual);
                comm.Parameters.AddWithValue("_empresa_razaosocial", NpgsqlDbType.Varchar, empresa.RazaoSocial);
                comm.Parameters.AddWithValue("_empresa_nomefantasia", NpgsqlDbType.Varchar, empresa.NomeFantasia);

                comm.Parameters.AddWithValue("_empresa_enderecologradouro", NpgsqlDbType.Varchar, empresa.EnderecoLogradouro);
                comm.Parameters.AddWithValue("_empresa_endereconumero", NpgsqlDbType.Varchar, empresa.EnderecoNumero);
                comm.Parameters.AddWithValue("_empresa_enderecocomplemento", NpgsqlDbType.Varchar, empresa.EnderecoComplemento);
                comm.Parameters.AddWithValue("_empresa_enderecocep", NpgsqlDbType.Varchar, empresa.EnderecoCep);
                comm.Parameters.AddWithValue("_empresa_enderecobairro", NpgsqlDbType.Varchar, empresa.EnderecoBairro);
                // EnderecoCidade and EmailConfiguracao are dereferenced without null checks, so
                // both must be set before Salvar is called.
                comm.Parameters.AddWithValue("_cidade_id", NpgsqlDbType.Integer, empresa.EnderecoCidade.Id);
                comm.Parameters.AddWithValue("_empresa_telefone1", NpgsqlDbType.Varchar, empresa.Telefone1);
                comm.Parameters.AddWithValue("_empresa_telefone2", NpgsqlDbType.Varchar, empresa.Telefone2);

                comm.Parameters.AddWithValue("_empresa_email", NpgsqlDbType.Varchar, empresa.Email);
                comm.Parameters.AddWithValue("_empresa_regimetributario", NpgsqlDbType.Smallint, Convert.ToInt32(empresa.RegimeTributario));

                comm.Parameters.AddWithValue("_empresa_emailsmtp", NpgsqlDbType.Varchar, empresa.EmailConfiguracao.Smtp);
                comm.Parameters.AddWithValue("_empresa_emailporta", NpgsqlDbType.Integer, empresa.EmailConfiguracao.Porta);
                comm.Parameters.AddWithValue("_empresa_emailusuario", NpgsqlDbType.Varchar, empresa.EmailConfiguracao.Usuario);
                comm.Parameters.AddWithValue("_empresa_emailsenha", NpgsqlDbType.Varchar, empresa.EmailConfiguracao.Senha);
                comm.Parameters.AddWithValue("_empresa_emailmensagem", NpgsqlDbType.Varchar, empresa.EmailConfiguracao.Mensagem);
                // The optional person, work and deposit links are sent as DBNull when the
                // reference is null or its Id is 0 or less. For example, a new Obra with Id 0 is
                // stored as no link.
                comm.Parameters.AddWithValue("_pessoa_id", NpgsqlDbType.Bigint, empresa.PessoaEmpresa?.Id > 0 ? empresa.PessoaEmpresa.Id : (object)DBNull.Value );
                comm.Parameters.AddWithValue("_empresa_emailorigem", NpgsqlDbType.Varchar, empresa.EmailConfiguracao.EmailOrigem);
                 
                comm.Parameters.AddWithValue("_empresa_isfilial", NpgsqlDbType.Smallint, empresa.IsFilial ? 1 : 0);
                comm.Parameters.AddWithValue("_obra_id", NpgsqlDbType.Bigint, empresa.Obra?.Id > 0 ? empresa.Obra.Id : (object)DBNull.Value);
                comm.Parameters.AddWithValue("_deposito_id", NpgsqlDbType.Integer, empresa.DepositoPadrao?.Id > 0 ? empresa.DepositoPadrao.Id : (object)DBNull.Value);

                comm.Parameters.Add("_id", NpgsqlDbType.Integer);
                comm.Parameters["_id"].Direction = ParameterDirection.Output;                

                _Conexao.Execute(comm);

                // Keeps the previous Id when the output value does not parse as an integer.
                empresa.Id = Funcoes.StrToIntDef(comm.Parameters["_id"].Value.ToString(), empresa.Id);
            }

        }

        public void Excluir(int id)
        {

            using (var comm = _Conexao.GetCommand("delete from empresa where empresa_id = @empresa_id"))
            {
                comm.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, id);
                _Conexao.Execute(comm);
            }

        }

        public Empresa Carregar(int id)
        {
            using (var comm = _Conexao.GetCommand("select * from empresa where empresa_id = @empresa_id"))
            {
                comm.Parameters.AddWithValue("empresa_id", NpgsqlDbType.Integer, id);
                using (var reader = _Conexao.ExecuteReader(comm))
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
        /// A null status lists companies of every status. For CargaBusca.Grade, the basic query is
        /// replaced by one joined to cidade. The where and order by clauses use the empresa. prefix
        /// so they work with either query.
        /// </summary>
        public List<Empresa> Listar(AtivoInativo? status, CargaBusca carga)
        {
            var sql = new StringBuilder();

            sql.AppendLine("select * from empresa");

            if (carga == CargaBusca.Grade)
            {
                sql.Clear();
                sql.AppendLine("select empresa.*, cidade.* from empresa");
                sql.AppendLine("inner join cidade on cidade.cidade_id = empresa.cidade_id");
            }

            if (status != null)
            {
                sql.AppendLine("where empresa.empresa_status = @empresa_status");
            }

            // Rows are sorted by the f_unaccent database function applied to the company name.
            sql.AppendLine("order by f_unaccent(empresa.empresa_razaosocial)");

            var _return = new List<Empresa>();

            using (var comm = _Conexao.GetCommand(sql.ToString()))
            {

                if (status != null)
                {
                    comm.Parameters.AddWithValue("empresa_status", NpgsqlDbType.Smallint, Convert.ToInt32(status.Value));
                }

                using (var reader = _Conexao.ExecuteReader(comm))
                {
                    while (reader.Read())
                    {
                        var _empresa = DataReaderToClass(reader);

                        // The same reader row is handed to CidadeAdoPg, which works because the
                        // joined query selects the cidade columns next to the empresa columns. The
                        // result replaces the Cidade holding only an id that DataReaderToClass
                        // set.
                        if (carga == CargaBusca.Grade)
                        {
                            _empresa.EnderecoCidade = new CidadeAdoPg(_ConexaoOrigem).DataReaderToClass(reader);
                        }

                        _return.Add(_empresa);
                    }
                }
            }

            return _return;
        }

        /// <summary>
        /// Being public, it can map an empresa from rows read by other data classes. empresa_id,
        /// empresa_status, cidade_id, empresa_regimetributario and empresa_isfilial must be
        /// non-null for their parses to succeed. The e-mail port instead falls back to 0 through
        /// StrToIntDef.
        /// </summary>
        public Empresa DataReaderToClass(System.Data.Common.DbDataReader reader)
        {
            var empresa = new Empresa()
            {
                Id = int.Parse(reader["empresa_id"].ToString()),
                Status = (AtivoInativo)short.Parse(reader["empresa_status"].ToString()),
                Cnpj = reader["empresa_cnpj"].ToString(),
                InscricaoEstadual = reader["empresa_inscricaoestadual"].ToString(),
                RazaoSocial = reader["empresa_razaosocial"].ToString(),
                NomeFantasia = reader["empresa_nomefantasia"].ToString(),
                EnderecoLogradouro = reader["empresa_enderecologradouro"].ToString(),
                EnderecoNumero = reader["empresa_endereconumero"].ToString(),
                EnderecoComplemento = reader["empresa_enderecocomplemento"].ToString(),
                EnderecoCep = reader["empresa_enderecocep"].ToString(),
                EnderecoBairro = reader["empresa_enderecobairro"].ToString(), 
            };

            empresa.EnderecoCidade = new Cidade()
            {
                Id = int.Parse(reader["cidade_id"].ToString())
            };

            empresa.Telefone1 = reader["empresa_telefone1"].ToString();
            empresa.Telefone2 = reader["empresa_telefone2"].ToString();
            empresa.Email = reader["empresa_email"].ToString();
            empresa.RegimeTributario = (RegimeTributario)int.Parse(reader["empresa_regimetributario"].ToString());
            empresa.EmailConfiguracao = new EmailConfiguracao()
            {
                Smtp = reader["empresa_emailsmtp"].ToString(),
                Porta = Funcoes.StrToIntDef(reader["empresa_emailporta"].ToString(),0),
                Usuario = reader["empresa_emailusuario"].ToString(),
                Senha = reader["empresa_emailsenha"].ToString(),
                Mensagem = reader["empresa_emailmensagem"].ToString(),
                EmailOrigem = reader["empresa_emailorigem"].ToString(),
            };

            // Each optional id is read as text, where DBNull becomes an empty string.
            // Funcoes.IsNull on that text decides whether a reference is built; when it is, only
            // its Id is filled.
            empresa.PessoaEmpresa = !Funcoes.IsNull(reader["pessoa_id"].ToString()) ?
                                     new Pessoa() { Id = long.Parse(reader["pessoa_id"].ToString())} : null;

            // Only a stored 1 means filial; any other number reads as false.
            empresa.IsFilial = short.Parse(reader["empresa_isfilial"].ToString())== 1 ;
            empresa.Obra = !Funcoes.IsNull(reader["obra_id"].ToString()) ? 
                                    new Obra() { Id = long.Parse(reader["obra_id"].ToString()) } : null;
            empresa.DepositoPadrao = !Funcoes.IsNull(reader["deposito_id"].ToString()) ?
                                    new Deposito() { Id = int.Parse(reader["deposito_id"].ToString()) } : null; 
            
            return empresa;
        }

    }
}
