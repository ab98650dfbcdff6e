using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de acesso a dados da tabela «Pessoa»
    /// </summary>
    [Serializable]
    public sealed class PessoaDal : ClasseDal
    {
        #region Atributos

        private IPessoaAdo _IPessoaAdo;

        /// <summary>
        /// Nome da tabela origem para efeito logs
        /// </summary>
        public const string TabelaOrigem = "Pessoa";

        #endregion Atributos

        /// <summary>
        /// Construtor padrão
        /// </summary>
        /// <param name="conexao">Conexão com o banco de dados</param>
        public PessoaDal(Conexao conexao) : base(conexao)
        {
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IPessoaAdo = new PessoaAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        #region Métodos públicos

        /// <summary>
        /// Salva a pessoa no banco de dados
        /// </summary>
        /// <param name="pessoa">Objeto <see cref="Model.Pessoa"/>"/></param>
        public void Salvar(Pessoa pessoa)
        {
            Pessoa antes = null;

            // The previous state is read before the transaction starts. Id 0 or less means a new
            // person and no read, and with logs off no read is made.
            if (pessoa.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _IPessoaAdo.Carregar(pessoa.Id);
            }

            _Conexao.StartTransaction();

            // The entry is built after the save, so on insert pessoa.Id holds whatever the save
            // left on the object.
            _IPessoaAdo.Salvar(pessoa);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                if (antes == null)
                {
                    descricao = $"Inseriu a pessoa Id: {pessoa.Id}{Environment.NewLine}{LogString(pessoa)}";
                }
                else
                {
                    descricao = $"Alterou a pessoa Id: {antes.Id}{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(antes)}{Environment.NewLine}" +
                        $"[Depois]{Environment.NewLine}{LogString(pessoa)}";
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = pessoa.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Exclui a pessoa informada
        /// </summary>
        /// <param name="id">Id da pessoa</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            // A Completa load is needed because the child collections deleted below (addresses,
            // phones, supplied products) are only filled at that level.
            Pessoa pessoa = Carregar(id, CargaBusca.Completa);

            // If the person is not found, no log is written and no children are touched, but the
            // delete on the person row below still runs.
            if (pessoa != null)
            {
                if (!_Conexao.DesativarLogs)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = pessoa.Id,
                        Descricao = $"Excluiu a pessoa Id: {pessoa.Id}{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(pessoa)}"
                    };

                    new LogDal(_Conexao).Salvar(log);
                }

                // Children are deleted before the person row, each through its own Dal, so every
                // child deletion writes its own log entry inside this transaction.
                foreach (PessoaEndereco pEndereco in pessoa.Enderecos)
                {
                    new PessoaEnderecoDal(_Conexao).Excluir(pEndereco.Id);
                }

                foreach (Telefone telefone in pessoa.Telefones)
                {
                    new PessoaTelefoneDal(_Conexao).Excluir(pessoa, telefone.Id);
                }

                // Supplied products are only loaded for suppliers, so this guard mirrors the one
                // in Carregar. Without it, ProdutosFornecidos would be whatever the Ado left on
                // the object.
                if (pessoa.IsFornecedor)
                {
                    foreach (ProdutoFornecedor produto in pessoa.ProdutosFornecidos)
                    {
                        new ProdutoFornecedorDal(_Conexao).Excluir(produto.Id);
                    }
                }
            }

            // The person row goes last, after its dependent rows are gone.
            _IPessoaAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Altera o status da pessoa
        /// </summary>
        /// <param name="id">Id da pessoa</param>
        /// <param name="status">Status da pessoa <see cref="Model.StatusPessoa"/></param>
        public void AlterarStatus(long id, StatusPessoa status)
        {
            _Conexao.StartTransaction();

            Pessoa pessoa = _IPessoaAdo.Carregar(id);

            // An unknown Id is rejected with ArgumentException before anything is written.
            if (pessoa == null)
            {
                throw new ArgumentException("Pessoa não localizada no banco de dados");
            }

            // Setting the same status is a no-op: no update and no log entry.
            if (pessoa.Status == status)
            {
                if (InTransaction)
                {
                    _Conexao.Commit();
                }

                return;
            }

            _IPessoaAdo.AlterarStatus(id, status);

            if (!_Conexao.DesativarLogs)
            {
                // The old status comes from the row loaded before the update, so the entry reads
                // "from old to new". For example, from Ativo to the new status's enum description.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.AlterarStatus,
                    Codigo = pessoa.Id,
                    Descricao = $"Alterou o status da pessoa ID {pessoa.Id} " +
                    $"de {Funcoes.GetEnumDescription(pessoa.Status)} " +
                    $"para {Funcoes.GetEnumDescription(status)}"
                };

                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Caraga a pessoa com base no Id da mesma
        /// </summary>
        /// <param name="id">Id da pessoa</param>
        /// <param name="carga">Indica o nível da carga <see cref="Model.CargaBusca"/>"/> dos sub-objetos</param>
        public Pessoa Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            Pessoa pessoa = _IPessoaAdo.Carregar(id);

            // Only a Completa load resolves the references. Grupo, Indicacao, Representante and
            // Vendedor are reloaded only when they carry an Id above zero.
            if (pessoa != null && carga == CargaBusca.Completa)
            {
                if (pessoa.Grupo?.Id > 0)
                {
                    pessoa.Grupo = new GrupoPessoaDal(_Conexao).Carregar(pessoa.Grupo.Id);
                }

                // Representante and Vendedor are loaded at Simples level, so loading a person does
                // not pull the full graph of every related person.
                if (pessoa.Representante?.Id > 0)
                {
                    pessoa.Representante = new PessoaDal(_Conexao).Carregar(pessoa.Representante.Id, CargaBusca.Simples);
                }

                if (pessoa.Vendedor?.Id > 0)
                {
                    pessoa.Vendedor = new PessoaDal(_Conexao).Carregar(pessoa.Vendedor.Id, CargaBusca.Simples);
                }

                pessoa.Enderecos = new PessoaEnderecoDal(_Conexao).Listar(pessoa);
                pessoa.Telefones = new PessoaTelefoneDal(_Conexao).Listar(pessoa);
                pessoa.Autorizados = new PessoaAutorizadoDal(_Conexao).Listar(pessoa, null);

                if (pessoa.IsFornecedor)
                {
                    pessoa.ProdutosFornecidos = new ProdutoFornecedorDal(_Conexao).Listar(null, pessoa, null);
                }

                if (pessoa.Indicacao?.Id > 0)
                {
                    pessoa.Indicacao = new IndicacaoDal(_Conexao).Carregar(pessoa.Indicacao.Id);
                }
            }

            return pessoa;
        }

        /// <summary>
        /// Carrega a pessoa com base em seu CPF/CNPJ
        /// </summary>
        /// <param name="cnpj">CPF/CNPJ</param>
        /// <param name="carga">Indica o nível da carga <see cref="Model.CargaBusca"/>"/></param>
        public Pessoa Carregar(string cnpj, CargaBusca carga = CargaBusca.Completa)
        {
            // The load by CPF/CNPJ fills the same relations as the load by Id, and the two bodies
            // must be kept in step.
            Pessoa pessoa = _IPessoaAdo.Carregar(cnpj);

            if (pessoa != null && carga == CargaBusca.Completa)
            {
                if (pessoa.Grupo?.Id > 0)
                {
                    pessoa.Grupo = new GrupoPessoaDal(_Conexao).Carregar(pessoa.Grupo.Id);
                }

                if (pessoa.Representante?.Id > 0)
                {
                    pessoa.Representante = new PessoaDal(_Conexao).Carregar(pessoa.Representante.Id, CargaBusca.Simples);
                }

                if (pessoa.Vendedor?.Id > 0)
                {
                    pessoa.Vendedor = new PessoaDal(_Conexao).Carregar(pessoa.Vendedor.Id, CargaBusca.Simples);
                }

                pessoa.Enderecos = new PessoaEnderecoDal(_Conexao).Listar(pessoa);
                pessoa.Telefones = new PessoaTelefoneDal(_Conexao).Listar(pessoa);
                pessoa.Autorizados = new PessoaAutorizadoDal(_Conexao).Listar(pessoa, null);

                if (pessoa.IsFornecedor)
                {
                    pessoa.ProdutosFornecidos = new ProdutoFornecedorDal(_Conexao).Listar(null, pessoa, null);
                }

                if (pessoa.Indicacao?.Id > 0)
                {
                    pessoa.Indicacao = new IndicacaoDal(_Conexao).Carregar(pessoa.Indicacao.Id);
                }
            }

            return pessoa;
        }

        /// <summary>
        /// Lista pessoas com base nos parâmetros informados
        /// </summary>
        /// <param name="empresa">Objeto <see cref="Model.Empresa"/></param>
        /// <param name="status">Status de pessoa <see cref="Model.StatusPessoa"/></param>
        /// <param name="nome">Nome/Razão Social da pessoa</param>
        /// <param name="cnpj">CPF/CNPJ da pessoa</param>
        /// <param name="grupo">Grupo da pessoa <see cref="Model.GrupoPessoa"/></param>
        /// <param name="cidade">Cidade na qual a pessoa está sediada <see cref="Model.Cidade"/></param>
        /// <param name="respresentante">Objeto <see cref="Model.Pessoa"/> com a informação do representante da conta</param>
        /// <param name="vendedor">Objeto <see cref="Model.Pessoa"/> com as informaçõesdo vendedor da conta</param>
        /// <param name="isCliente">Filtrar se é apenas cliente ou todos os perfis possíveis</param>
        /// <param name="isFuncionario">Filtrar se é apenas funcionário ou todos os perfis possíveis</param>
        /// <param name="isVendedor">Filtrar se é vendedor ou todos os perfis possíveis</param>
        /// <param name="isFornecedor">Filtrar se é fornecedor ou todos os perfis possíveis</param>
        /// <param name="isTransportadora">Filtrar se é transportadora ou todos os perfis possiveis</param>
        /// <param name="isRepresentante">Filtrar se é representante ou todos os perfis possíveis</param>
        /// <param name="isMotorista">Filtrar se é motorista ou todos os perfis possíveis</param>
        /// <param name="dataInclusaoI">Filtrar pela data de inclusão inicial</param>
        /// <param name="dataInclusaoF">Filtrar pela data de inclusão final</param>
        /// <param name="indicacao">Filtrar pela como a pessoa indicou a empresa <see cref="Model.Indicacao"/></param>
        /// <param name="carga">Indica o nível da carga <see cref="Model.CargaBusca"/></param>
        public List<Pessoa> Listar(Empresa empresa, StatusPessoa? status = StatusPessoa.Ativo, string nome = null, string cnpj = null, GrupoPessoa grupo = null, Cidade cidade = null, Pessoa respresentante = null, Pessoa vendedor = null, bool isCliente = true, bool isFuncionario = true, bool isVendedor = true, bool isFornecedor = true, bool isTransportadora = true, bool isRepresentante = true, bool isMotorista = true, DateTime? dataInclusaoI = null, DateTime? dataInclusaoF = null, Indicacao indicacao = null, CargaBusca carga = CargaBusca.Grade)
        {
            List<Pessoa> pessoas = _IPessoaAdo.Listar(empresa, status, nome, cnpj, grupo, cidade, respresentante, vendedor, isCliente, isFuncionario, isVendedor, isFornecedor, isTransportadora, isRepresentante, isMotorista, dataInclusaoI, dataInclusaoF, indicacao, carga);

            // Unlike Carregar, the full list does not fill Autorizados. Each listed person costs
            // several extra queries.
            if (carga == CargaBusca.Completa)
            {
                foreach (Pessoa pessoa in pessoas)
                {
                    if (pessoa.Grupo?.Id > 0)
                    {
                        pessoa.Grupo = new GrupoPessoaDal(_Conexao).Carregar(pessoa.Grupo.Id);
                    }

                    if (pessoa.Representante?.Id > 0)
                    {
                        pessoa.Representante = new PessoaDal(_Conexao).Carregar(pessoa.Representante.Id, CargaBusca.Simples);
                    }

                    if (pessoa.Vendedor?.Id > 0)
                    {
                        pessoa.Vendedor = new PessoaDal(_Conexao).Carregar(pessoa.Vendedor.Id, CargaBusca.Simples);
                    }

                    pessoa.Enderecos = new PessoaEnderecoDal(_Conexao).Listar(pessoa);
                    pessoa.Telefones = new PessoaTelefoneDal(_Conexao).Listar(pessoa);

                    if (pessoa.IsFornecedor)
                    {
                        pessoa.ProdutosFornecidos = new ProdutoFornecedorDal(_Conexao).Listar(null, pessoa, null);
                    }

                    if (pessoa.Indicacao?.Id > 0)
                    {
                        pessoa.Indicacao = new IndicacaoDal(_Conexao).Carregar(pessoa.Indicacao.Id);
                    }
                }
            }

            return pessoas;
        }

        #endregion Métodos públicos

        #region Métodos privados

        private string LogString(Pessoa pessoa)
        {
            StringBuilder texto = new StringBuilder();
            texto.Append($"Id: {pessoa.Id} Empresa: {pessoa.IdEmpresa} Status: {Funcoes.GetEnumDescription(pessoa.Status)} Cliente: {(pessoa.IsCliente ? "Sim" : "Não")}");
            texto.Append("Funcionario: " + (pessoa.IsFuncionario ? "Sim" : "Não") + " Vendedor: " + (pessoa.IsVendedor ? "Sim" : "Não") + " Fornecedor: " + (pessoa.IsFornecedor ? "Sim" : "Não") + " Transportadora: " + (pessoa.IsTransportadora ? "Sim" : "Não"));
            texto.Append("Representante: " + (pessoa.IsRepresentante ? "Sim" : "Não") + " Motorista: " + (pessoa.IsMotorista ? "Sim" : "Não") + " TipoPessoa: " + Funcoes.GetEnumDescription(pessoa.TipoPessoa) + " Regime: " + Funcoes.GetEnumDescription(pessoa.RegimeTributario));
            texto.Append($"Cpf/Cnpj: {pessoa.Cnpj}  RG/Inscrição Estadual: {pessoa.InscricaoEstadual} Nome Completo/Razão Social: {pessoa.RazaoSocial}  Nome Resumido/Nome Fantasia:{pessoa.NomeFantasia}");
            // LimiteFinanceiro uses the current culture's currency format with two decimals, and
            // Comissao uses N2, so 7.5 is written as "7.50%".
            texto.Append($"Contribuinte Icms:{Funcoes.GetEnumDescription(pessoa.ContribuinteIcms)} Repreentante(Pessoa): {pessoa.Representante?.Id} Vendedor(Pessoa): {pessoa.Vendedor?.Id} Limite Financeiro: {pessoa.LimiteFinanceiro:C2}");
            texto.Append($"Observação: {pessoa.Observacao} Comissão: {pessoa.Comissao:N2}% Email:{pessoa.Email}");
            return texto.ToString();
        }

        #endregion Métodos privados
    }
}
