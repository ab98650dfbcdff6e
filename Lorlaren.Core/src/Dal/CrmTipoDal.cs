using System;
using System.Collections.Generic;
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Classe para acesso ao database na entidade CrmTipo
    /// </summary>
    public sealed class CrmTipoDal : ClasseDal
    {
        /// <summary>
        /// Tabela de origem usada no Log do sistema
        /// </summary>
        public const string TabelaOrigem = "CRM - Tipo";

        /// <summary>
        /// Interface para acesso em ADO
        /// </summary>
        private ICrmTipoAdo _ICrmTipoAdo;

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="conexao">Objeto de conexão com o database</param>
        public CrmTipoDal(Conexao conexao) : base(conexao)
        {
            // Only the PostgreSQL model has an ADO implementation. Any other configured model
            // throws here, at construction.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _ICrmTipoAdo = new CrmTipoAdoPg(_Conexao);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Este método salva ou altera um tipo de CRM
        /// </summary>
        /// <param name="tipo">Objeto com as informações do tipo do CRM, se a propriedade Id for
        /// igual a zero será efetuada uma inserção caso contrário um alteração</param>
        public void Salvar(CrmTipo tipo)
        {
            _Conexao.StartTransaction();

            CrmTipo tipoAntigo = null;

            //Se for alteração carrega o objeto atual do database para save no Log depois
            if (tipo.Id > 0 && !_Conexao.DesativarLogs)
            {
                tipoAntigo = _ICrmTipoAdo.Carregar(tipo.Id);
            }

            _ICrmTipoAdo.Salvar(tipo);

            // The log is built after the save, so it records the Id the type holds once saved. An
            // Id with no stored row is logged as an insertion.
            if (!_Conexao.DesativarLogs)
            {
                String logString = String.Empty;

                if (tipoAntigo == null)
                {
                    logString = $"Inseriu o tipo de CRM Id: {tipo.Id}{Environment.NewLine}{LogString(tipo)}";
                }
                else
                {
                    logString = $"Alterou o tipo de CRM Id: {tipoAntigo.Id}{Environment.NewLine}" +
                        $"[Antes]{Environment.NewLine}{LogString(tipoAntigo)}{Environment.NewLine}[Depois]{Environment.NewLine}{LogString(tipo)}";
                }

                Log log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = tipoAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = tipo.Id,
                    Descricao = logString
                };

                // The log goes through the same Conexao, inside the transaction started above.
                new LogDal(_Conexao).Salvar(log);
            }

            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Este método exclui um tipo de CRM
        /// </summary>
        /// <param name="id">Código do tipo de CRM</param>
        public void Excluir(int id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                //Carrega o tipo de CRM atual para depois salvar no Log
                CrmTipo tipo = _ICrmTipoAdo.Carregar(id);
                // A missing Id writes no log, but the delete below still runs.
                if (tipo != null)
                {
                    Log log = new Log()
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = tipo.Id,
                        Descricao = $"Excluiu o tipo de CRM Id: {tipo.Id}{Environment.NewLine}[Antes]{LogString(tipo)}"
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            // The delete comes after the log because the row must still exist to be loaded above.
            _ICrmTipoAdo.Excluir(id);
            if (InTransaction)
                _Conexao.Commit();
        }

        /// <summary>
        /// Este método retorna as informações do tipo de CRM
        /// </summary>
        /// <param name="id">Código do tipo de CRM</param>
        /// <returns>Objeto contendo as informações do tipo de CRM caso ele não exista será null</returns>
        public CrmTipo Carregar(int id)
        {
            // This is a plain pass-through. Unlike CrmDal.Carregar, no related entities are
            // loaded.
            return _ICrmTipoAdo.Carregar(id);
        }

        /// <summary>
        /// Este método lista os tipos de CRM
        /// </summary>
        /// <param name="nome">Parte ou totalidade do nome</param>
        /// <param name="isativo">Ativo ou não</param>
        /// <returns>Objeto contendo a listagem dos tipos de CRM</returns>
        public List<CrmTipo> Listar(String nome, Boolean? isativo = true)
        {
            // isativo defaults to true, not null, so callers that omit it pass true to the ADO.
            return _ICrmTipoAdo.Listar(nome, isativo);
        }

        /// <summary>
        /// Este método retorna uma string de log
        /// </summary>
        /// <param name="tipo">Objeto contendo as informações do tipo de Crm</param>
        public static String LogString(CrmTipo tipo)
        {
            // Booleans print as Sim or Não.
            return $"Id: {tipo.Id} Nome: {tipo.Nome} Ativo: {(tipo.IsAtivo ? "Sim" : "Não")} Exige cliente: {(tipo.ExigeCliente ? "Sim" : "Não")}";
        }
    }
}
