using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe de acesso a dados da tabela «Pessoa-Crédito»
    /// </summary>
    [Serializable]
    public sealed class PessoaCreditoDal : ClasseDal
    {
        /// <summary>
        /// Nome da tabela origem para efeito logs
        /// </summary>
        public const string TabelaOrigem = "Pessoa-Crédito";

        #region Atributos

        private IPessoaCreditoAdo _IPessoaCreditoAdo;

        #endregion Atributos

        /// <summary>
        /// Construtor padrão
        /// </summary>
        /// <param name="conexao">Conexão com o banco de dados</param>
        public PessoaCreditoDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL is supported, so any other database model throws at construction,
            // before any method can be called.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IPessoaCreditoAdo = new PessoaCreditoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        #region Métodos públicos

        /// <summary>
        /// Salva o crédito pessoal
        /// </summary>
        /// <param name="credito">Objeto <see cref="Model.PessoaCredito"/></param>
        public void Salvar(PessoaCredito credito)
        {
            // The transaction is opened before the previous state is read, so the read, the save,
            // the link and the log entry all go through the same transaction on the shared
            // connection.
            _Conexao.StartTransaction();

            PessoaCredito antes = null;

            // A credit with Id 0 or less is treated as new, so nothing is loaded and the entry is
            // logged as an insert. When logs are off, the previous state is not needed and the
            // read is skipped.
            if (credito.Id > 0 && !_Conexao.DesativarLogs)
            {
                antes = _IPessoaCreditoAdo.Carregar(credito.Id);
            }

            // The log below reads credito.Id only after this save call, so an insert records
            // whatever Id the save leaves on the object.
            _IPessoaCreditoAdo.Salvar(credito);

            // A null DevolucaoFornecedor makes the lifted comparison false, so credits without a
            // supplier return are not linked.
            if (credito.DevolucaoFornecedor?.Id > 0)
            {
                _IPessoaCreditoAdo.LinkarDevolucaoFornecedor(credito.Id, credito.DevolucaoFornecedor);
            }

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;

                // antes is null both for new credits and when the previous row was not found, and
                // in both cases the entry is logged as an insert.
                if (antes == null)
                {
                    descricao = $"Inseriu o crédito pessoal ID {credito.Id}.{Environment.NewLine}{LogString(credito)}";
                }
                else
                {
                    descricao = $"Alterou o crédito pessoal ID {antes.Id}.{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(antes)}{Environment.NewLine}" +
                        $"[Depois]{Environment.NewLine}{LogString(credito)}";
                }

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = antes == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = credito.Id,
                    Descricao = descricao
                };

                new LogDal(_Conexao).Salvar(log);
            }

            // The commit happens only when InTransaction holds. Otherwise the work is left
            // uncommitted here.
            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Exclui o crédito pessoal
        /// </summary>
        /// <param name="id">Id do crédito pessoal</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // With logs on, the credit must exist: the loaded object is dereferenced below
                // without a null check. The log is written before the row is deleted, so the old
                // values are still readable.
                PessoaCredito credito = _IPessoaCreditoAdo.Carregar(id);

                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = TipoOperacaoLog.Exclusao,
                    Codigo = credito.Id,
                    Descricao = $"Excluiu o crédito pessoal ID: {credito.Id}{Environment.NewLine}" +
                                                            $"[Antes]{Environment.NewLine}{LogString(credito)}"
                };

                new LogDal(_Conexao).Salvar(log);
            }

            _IPessoaCreditoAdo.Excluir(id);

            if (InTransaction)
            {
                _Conexao.Commit();
            }

        }

        /// <summary>
        /// Linka a devolução ao crédito pessoal
        /// </summary>
        /// <param name="id">Id do credito</param>
        /// <param name="devolucao">Objeto <see cref="Model.Devolucao"/></param>
        public void LinkarDevolucao(long id, Devolucao devolucao)
        {
            _Conexao.StartTransaction();
            _IPessoaCreditoAdo.LinkarDevolucao(id, devolucao);

            if (InTransaction)
            {
                _Conexao.Commit();
            }
        }

        /// <summary>
        /// Verifica o saldo do crédito pessoal
        /// </summary>
        /// <param name="pessoa">Objeto <see cref="Model.Pessoa"/></param>
        /// <param name="tipo">Tipo <see cref="Model.FaturaTipo"/></param>
        public decimal Saldo(Pessoa pessoa, FaturaTipo tipo)
        {
            return _IPessoaCreditoAdo.Saldo(pessoa, tipo);
        }

        /// <summary>
        /// Lista os créidtos pela devolução de fornecedor
        /// </summary>
        /// <param name="devolucao">Devolução do fornecedor <see cref="Model.DevolucaoFornecedor"/></param>
        public List<PessoaCredito> ListarPorDevolucaoFornecedor(DevolucaoFornecedor devolucao)
        {
            return _IPessoaCreditoAdo.ListarPorDevolucaoFornecedor(devolucao);
        }

        /// <summary>
        /// Carrega o crédito pessoal
        /// </summary>
        /// <param name="id">Id do crédito</param>
        /// <param name="carga">Indica o níevel da carga <see cref="Model.CargaBusca"/></param>
        public PessoaCredito Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            PessoaCredito credito = _IPessoaCreditoAdo.Carregar(id);

            // A full load replaces the partial Pessoa from the row with a Simples load and fills
            // the cost centres. Any other level returns the row as read.
            if (credito != null && carga == CargaBusca.Completa)
            {
                credito.Pessoa = new PessoaDal(_Conexao).Carregar(credito.Pessoa.Id, CargaBusca.Simples);
                credito.CentrosCusto = new PessoaCreditoCentroCustoDal(_Conexao).Listar(credito);
            }

            return credito;
        }

        /// <summary>
        /// Lista os crédiotos pessoais com base nos parâmetros
        /// </summary>
        /// <param name="tipo">Tipo do lançamento <see cref="Model.FaturaTipo"/></param>
        /// <param name="pessoa">Filtra por uma pessoa</param>
        /// <param name="devolucao">Filtro por uma devolução</param>
        /// <param name="datai">Filtra pela data/hora inicial</param>
        /// <param name="dataf">Filtra pela data/hora final</param>
        /// <param name="carga">Indica o nível da carga <see cref="Model.CargaBusca"/></param>
        public List<PessoaCredito> Listar(FaturaTipo tipo, Pessoa pessoa = null, Devolucao devolucao = null, DateTimeOffset? datai = null, DateTimeOffset? dataf = null, CargaBusca carga = CargaBusca.Grade)
        {
            List<PessoaCredito> creditos = _IPessoaCreditoAdo.Listar(tipo, pessoa, devolucao, datai, dataf, carga);

            if (carga == CargaBusca.Completa)
            {
                // A full load costs one extra person query per credit. Each person is loaded at
                // Completa level, which in turn loads that person's addresses, phones and other
                // relations.
                foreach (PessoaCredito item in creditos)
                {
                    item.Pessoa = new PessoaDal(_Conexao).Carregar(item.Pessoa.Id, CargaBusca.Completa);
                }
            }

            return creditos;
        }

        #endregion Métodos públicos

        #region Métodos privados

        /// <summary>
        /// The credit's Pessoa must be non-null because its names are read directly. The supplier
        /// return Id may be null and then prints as empty.
        /// </summary>
        private string LogString(PessoaCredito pessoa)
        {
            StringBuilder texto = new StringBuilder();
            texto.Append($"Id: {pessoa.Id} Empresa: {pessoa.IdEmpresa} Pessoa Razão Social: {pessoa.Pessoa.RazaoSocial} Pessoa Nome Fantasia: {pessoa.Pessoa.NomeFantasia}");
            texto.Append($"Tipo: {Funcoes.GetEnumDescription(pessoa.Tipo)} Data Hora: {pessoa.DataHora} Valor: {pessoa.Valor} Descrição: {pessoa.Descricao} Id da Devolução: {pessoa.Devolucao} ");
            texto.Append($"Id da Devolução ao Fornecedor: {pessoa.DevolucaoFornecedor?.Id}");

            return texto.ToString();
        }

        #endregion Métodos privados
    }
}
