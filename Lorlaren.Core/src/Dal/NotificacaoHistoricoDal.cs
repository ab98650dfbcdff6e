using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.Ado.Postgresql;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    /// <summary>
    /// Data access for notification history entries. Each save and delete also writes an audit Log
    /// on the same connection transaction, unless the connection has DesativarLogs set.
    /// </summary>
    public sealed class NotificacaoHistoricoDal : ClasseDal
    {
        #region Private fields

        public const string TabelaOrigem = "Notificação-Histórico";

        private INotificacaoHistoricoAdo _INotificacaoHistoricoAdo;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// Construtor da classe NotificacaoHistoricoDal
        /// </summary>
        /// <param name="conexao">Conexão com o database</param>
        public NotificacaoHistoricoDal(Conexao conexao) : base(conexao)
        {
            // Only PostgreSQL has an implementation. Any other ModeloDatabase fails here, at
            // construction, not on first use.
            switch (_Conexao.Configuracao.ModeloDatabase)
            {
                case ModeloDatabase.AdoPostgreSQL:
                    _INotificacaoHistoricoAdo = new NotificacaoHistoricoAdoPg(_Conexao);
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Salva uma nova Notificação Histórico ou atualiza os dados de uma Notificação Histórico já registrada no database
        /// </summary>
        /// <param name="notificacaoHistorico">Notificação Histórico a ser salva ou atualizada</param>
        public void Salvar(NotificacaoHistorico notificacaoHistorico)
        {
            _Conexao.StartTransaction();

            // The stored version is read before the save so the log can show the state prior to
            // the update. It stays null for Id 0 and when logging is off, and then no lookup is
            // made.
            NotificacaoHistorico oldNotificacaoHistorico = null;
            if (notificacaoHistorico.Id > 0 && !_Conexao.DesativarLogs)
                oldNotificacaoHistorico = _INotificacaoHistoricoAdo.Carregar(notificacaoHistorico.Id);

            _INotificacaoHistoricoAdo.Salvar(notificacaoHistorico);


            if (!_Conexao.DesativarLogs)
            {
                string description = string.Empty;
                // Insertion versus change depends on whether a stored row was found, not on the Id
                // alone. An Id above zero with no stored row is logged as an insertion. The Id
                // logged is the one the entry holds after the save.
                if (oldNotificacaoHistorico == null)
                    description = string.Format("Inseriu o histórico da notificação ID {0}.{1}{2}", notificacaoHistorico.Id, Environment.NewLine, LogString(notificacaoHistorico));
                else
                    description = string.Format("Alterou o histórico da notificação ID {0}.{1}", oldNotificacaoHistorico.Id, Environment.NewLine) +
                                    "[Antes]" + Environment.NewLine + LogString(oldNotificacaoHistorico) + Environment.NewLine +
                                    "[Depois]" + Environment.NewLine + LogString(notificacaoHistorico);

                // Codigo is the parent notification's Id and Codigo2 the entry's own Id, so
                // Notificacao must be set on the entry.
                Log log = new Log
                {
                    Origem = TabelaOrigem,
                    Operacao = oldNotificacaoHistorico == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = notificacaoHistorico.Notificacao.Id,
                    Codigo2 = notificacaoHistorico.Id,
                    Descricao = description
                };
                new LogDal(_Conexao).Salvar(log);

            }

            // An exception thrown above skips this commit.
            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Exclui uma Notificação Histórico do database
        /// </summary>
        /// <param name="id">Id da Notificação Histórico a ser excluída</param>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                // The entry is read before the delete because afterwards there is nothing to load
                // for the log. When no row exists, no log is written but the delete still runs.
                NotificacaoHistorico notificacaoHistorico = _INotificacaoHistoricoAdo.Carregar(id);
                if (notificacaoHistorico != null)
                {
                    Log log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = notificacaoHistorico.Notificacao.Id,
                        Codigo2 = notificacaoHistorico.Id,
                        Descricao = string.Format("Excluiu o histórico da notificação ID {0}.{1}", notificacaoHistorico.Id, Environment.NewLine) +
                                    "[Antes]" + Environment.NewLine + LogString(notificacaoHistorico)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }

            _INotificacaoHistoricoAdo.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// Carrega os dados de uma Notificação Histórico
        /// </summary>
        /// <param name="id">Id da Notificação Histórico a ser carregada</param>
        /// <param name="carga">Tipo de carregamento da Notificação Histórico</param>
        /// <returns>Dados da Notificação Histórico</returns>
        public NotificacaoHistorico Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            NotificacaoHistorico notificacaoHistorico = _INotificacaoHistoricoAdo.Carregar(id);
            // Only the complete load replaces Usuario with a simple UsuarioDal load. Usuario must
            // already hold an Id from the ADO load.
            if (notificacaoHistorico != null && carga == CargaBusca.Completa)
                notificacaoHistorico.Usuario = new UsuarioDal(_Conexao).Carregar(notificacaoHistorico.Usuario.Id, CargaBusca.Simples);

            return notificacaoHistorico;
        }

        /// <summary>
        /// Lista as Notificação Histórico com base em seus parâmetros
        /// </summary>
        /// <param name="notificacao">Notificação</param>
        /// <param name="carga">Tipo de carregamento</param>
        /// <returns>Lista das Notificação Histórico encontradas</returns>
        public List<NotificacaoHistorico> Listar(Notificacao notificacao, CargaBusca carga = CargaBusca.Grade)
        {
            List<NotificacaoHistorico> notificacaoHistoricoList = _INotificacaoHistoricoAdo.Listar(notificacao, carga);

            // The list is used without a null check, so a null result from the ADO would throw
            // here for Completa.
            if (carga == CargaBusca.Completa)
            {
                // This is one UsuarioDal lookup per entry. A user shared by several entries is
                // fetched once for each.
                foreach (NotificacaoHistorico notificacaoHistorico in notificacaoHistoricoList)
                    notificacaoHistorico.Usuario = new UsuarioDal(_Conexao).Carregar(notificacaoHistorico.Usuario.Id, CargaBusca.Simples);
            }
            return notificacaoHistoricoList;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Converte os dados de um NotificacaoHistorico para exibição no log
        /// </summary>
        /// <param name="notificacaoHistorico">NotificacaoHistorico a ser convertido</param>
        /// <returns>Dados do NotificacaoHistorico formatados para exibição no log</returns>
        private string LogString(NotificacaoHistorico notificacaoHistorico)
        {
            // Notificacao and Usuario must be non-null. In Salvar they come from the caller's
            // object, so Titulo and Nome appear only as far as the caller filled them.
            return string.Format("Id: {0} Notificação: {1} Usuário: {2}{3}", notificacaoHistorico.Id, notificacaoHistorico.Notificacao.Titulo, notificacaoHistorico.Usuario.Nome, Environment.NewLine) +
                    "Tipo: " + Funcoes.GetEnumDescription(notificacaoHistorico.Tipo) + Environment.NewLine +
                    "Observação: " + notificacaoHistorico.Observacao;
        }

        #endregion Private methods
    }
}
