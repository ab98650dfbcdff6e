using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe para acesso ao database na entidade Departamento
    /// </summary>
    public sealed class DepartamentoDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem usada no Log do sistema
        /// </summary>
        public const string TabelaOrigem = "Departamento";

        /// <summary>
        /// Interface para acesso em ADO
        /// </summary>
        private IDepartamentoAdo _IDepartamentoAdo;

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="conexao">Objeto de conexão com o database</param>
        public DepartamentoDal(Conexao conexao) : base(conexao)
        {
            // Only the PostgreSQL model has an ADO implementation. Any other configured model
            // throws here, at construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _IDepartamentoAdo = new DepartamentoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Este método salva ou altera um departamento
        /// </summary>
        /// <param name="departamento">Objeto com as informações do departamento, se a propriedade Id for
        /// igual a zero será efetuada uma inserção caso contrário um alteração</param>
        public void Salvar(Departamento departamento)
        {
            _Conexao.StartTransaction();

            Departamento departamentoAntigo = null;

            //Se for alteração carrega o objeto atual do database para save no Log depois
            if (departamento.Id > 0 && !_Conexao.DesativarLogs)
            {
                departamentoAntigo = _IDepartamentoAdo.Carregar(departamento.Id);
            }

            _IDepartamentoAdo.Salvar(departamento);

            // The log is built after the save, so it records the Id the department holds once
            // saved. An Id above zero with no stored row is logged as an insertion.
            if (!_Conexao.DesativarLogs)
            {
                String logString = String.Empty;

                if (departamentoAntigo == null)
                {
                    logString = $"Inseriu o departamento Id: {departamento.Id}{Environment.NewLine}{LogString(departamento)}";
                }
                else
                {
                    logString = $"Alterou o departamento Id: {departamentoAntigo.Id}{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(departamentoAntigo)}{Environment.NewLine}[Depois]{Environment.NewLine}{LogString(departamento)}";
                }

                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = departamentoAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = departamento.Id,
                    Descricao = logString
                };

                // The log goes through the same Conexao, inside the transaction started above, so
                // it shares that transaction with the change.
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Este método exclui um departamento
        /// </summary>
        /// <param name="id">Código do departamento</param>
        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                //Carrega o Departamento atual para depois salvar no Log
                Departamento departamento = _IDepartamentoAdo.Carregar(id);
                // A missing Id writes no log, but the delete below still runs.
                if (departamento != null)
                {
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = departamento.Id,
                        Descricao = $"Excluiu o departamento Id: {departamento.Id})" +
                        $"[Antes]{Environment.NewLine}{LogString(departamento)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete comes after the log because the row must still exist to be loaded above.
            _IDepartamentoAdo.Excluir(id);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Este método retorna as informações do departamento
        /// </summary>
        /// <param name="id">Código do departamento</param>
        /// <returns>Objeto contendo as informações do departamento caso ele não exista será null</returns>
        public Departamento Carregar(int id)
        {
            // This is a plain pass-through with no related loads. It returns null when the Id does
            // not exist.
            return _IDepartamentoAdo.Carregar(id);
        }

        /// <summary>
        /// Este método lista os departamentos
        /// </summary>
        /// <param name="nome">Parte ou totalidade do nome</param>
        /// <returns>Objeto contendo a listagem dos departamentos</returns>
        public List<Departamento> Listar(String nome)
        {
            // The name filter is passed to the ADO unchanged, including null.
            return _IDepartamentoAdo.Listar(nome);
        }

        /// <summary>
        /// Este método retorna uma string de log
        /// </summary>
        /// <param name="departamento">Objeto contendo as informações do departamento</param>
        private String LogString(Departamento departamento)
        {
            // Only Id and Nome are logged, so a change to any other field shows identical [Antes]
            // and [Depois] text.
            return $"Id: {departamento.Id} Nome: {departamento.Nome}";
        }
    }
}
