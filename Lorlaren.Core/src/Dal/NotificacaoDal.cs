/*
 * Audited data access for Notificacao, with extra loading of its user and NotificacaoHistorico
 * entries. Salvar and Excluir follow the same pattern as the other Dals. They start a transaction
 * on the shared Conexao, read a snapshot when logs are on, write a Log entry through LogDal and
 * commit only when InTransaction is true. The reads differ in how much they reload after the Ado
 * query. Carregar adds history. ListarPendencias adds the user and history only on a full load.
 * Listar reloads the user for every row.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal
{
    public sealed class NotificacaoDal : ClasseDal
    {
        public const string TabelaOrigem = "Notificação";
        Dal.Ado.INotificacaoAdo _INotificacaoAdo;

        public NotificacaoDal(Conexao conexao) : base(conexao)
        {
            if (_Conexao.Configuracao.ModeloDatabase == ModeloDatabase.AdoPostgreSQL)
                _INotificacaoAdo = new Ado.Postgresql.NotificacaoAdoPg(_Conexao);
            else
                throw new NotImplementedException();
        }

        public void Salvar(Notificacao notificacao)
        {
            _Conexao.StartTransaction();
            Notificacao notificacaoAntigo = null;

            // A positive Id with logs on reads the stored copy. If none is found, or the Id is 0
            // or less, the entry is logged as Inclusao.
            if (notificacao.Id > 0 && !_Conexao.DesativarLogs)
                notificacaoAntigo = _INotificacaoAdo.Carregar(notificacao.Id);

            _INotificacaoAdo.Salvar(notificacao);

            if (!_Conexao.DesativarLogs)
            {
                string descricao = string.Empty;
                if (notificacaoAntigo == null) descricao = $"Inseriu a notificação ID {notificacao.Id}.{Environment.NewLine}{LogString(notificacao)}";
                else descricao = string.Format("Alterou a notificação ID {0}.{1}", notificacaoAntigo.Id, Environment.NewLine) +
                                 "[Antes]" + Environment.NewLine + LogString(notificacaoAntigo) + Environment.NewLine +
                                 "[Depois]" + Environment.NewLine + LogString(notificacao);

                var log = new Log()
                {
                    Origem = TabelaOrigem,
                    Operacao = notificacaoAntigo == null ? TipoOperacaoLog.Inclusao : TipoOperacaoLog.Alteracao,
                    Codigo = notificacao.Id,
                    Descricao = descricao
                };
                new LogDal(_Conexao).Salvar(log);
            }


            if (InTransaction) _Conexao.Commit();
        }

        /// <summary>
        /// The snapshot is read and logged before the delete. With logs on, an unknown id writes
        /// no log entry, but the delete still runs.
        /// </summary>
        public void Excluir(long id)
        {
            _Conexao.StartTransaction();

            if (!_Conexao.DesativarLogs)
            {
                Notificacao notificacaoAntigo = _INotificacaoAdo.Carregar(id);
                if (notificacaoAntigo != null)
                {
                    var log = new Log
                    {
                        Origem = TabelaOrigem,
                        Operacao = TipoOperacaoLog.Exclusao,
                        Codigo = notificacaoAntigo.Id,
                        Descricao = string.Format("Excluiu a notificação ID {0}.{1}", notificacaoAntigo.Id, Environment.NewLine) + "[Antes]" + Environment.NewLine + LogString(notificacaoAntigo)
                    };
                    new LogDal(_Conexao).Salvar(log);
                }
            }


            _INotificacaoAdo.Excluir(id);

            if (InTransaction) _Conexao.Commit();
        }

        public Notificacao Carregar(long id, CargaBusca carga = CargaBusca.Completa)
        {
            Notificacao notificacao = _INotificacaoAdo.Carregar(id);
            // History is loaded with a simple load only when a full load is asked for and the row
            // exists. Otherwise Historico is whatever the Ado set.
            if (carga == CargaBusca.Completa && notificacao != null)
            {
                notificacao.Historico = new NotificacaoHistoricoDal(_Conexao).Listar(notificacao, CargaBusca.Simples);
            }

            return notificacao;
        }

        public List<Notificacao> ListarPendencias(Empresa empresa, Usuario usuario, CargaBusca carga = CargaBusca.Grade)
        {
            // carga also goes to the Ado query. Here, the user and Grade-level history are
            // reloaded only on a full load.
            var notificacoes = _INotificacaoAdo.ListarPendencias(empresa, usuario, carga);
            if (carga == CargaBusca.Completa)
            {
                foreach (var notificacao in notificacoes)
                {
                    notificacao.Usuario = new UsuarioDal(_Conexao).Carregar(notificacao.Usuario.Id, CargaBusca.Simples);
                    notificacao.Historico = new NotificacaoHistoricoDal(_Conexao).Listar(notificacao, CargaBusca.Grade);
                }
            }
            return notificacoes;
        }

        /// <summary>
        /// The Historico-suffixed filters go to the Ado together with the notification filters. id1
        /// and id2 default to 0 rather than null.
        /// </summary>
        public List<Notificacao> Listar(DateTime datai, DateTime dataf, StatusNotificacao? status, Empresa empresa = null, Usuario usuario = null, NotificacaoTipo? tipo = null, string origem = null, long? id1 = 0, long? id2 = 0,
            string titulo = null, string descricao = null,
            Usuario usuarioHistorico = null, DateTime? dataiHistorico = null, DateTime? datafHistorico = null, NotificacaoHistoricoTipo? tipoHistorico = null)
        {
            List<Notificacao> notificacoes = _INotificacaoAdo.Listar(datai, dataf, status,
                empresa, usuario, tipo, origem, id1, id2, titulo, descricao,
                    usuarioHistorico, dataiHistorico, datafHistorico, tipoHistorico);

            // Every row gets its user reloaded with a simple load, whatever the filters. History
            // is reloaded at full level only for rows whose Historico the Ado left non-null.
            foreach (Notificacao notificacoe in notificacoes)
            {
                notificacoe.Usuario = new UsuarioDal(_Conexao).Carregar(notificacoe.Usuario.Id, CargaBusca.Simples);
                if (notificacoe.Historico != null)
                    notificacoe.Historico = new NotificacaoHistoricoDal(_Conexao).Listar(notificacoe, CargaBusca.Completa);
            }

            return notificacoes;
        }

        string LogString(Notificacao notificacao)
        {
            // The summary is built from three formatted parts joined with no separator; for
            // example, an Id1 of 5 runs straight into the next part as "ID 1: 5Id 2: ...". It
            // reads Empresa.RazaoSocial and Usuario.Nome, so both must be set on the object.
            return string.Format("Id: {0} Empresa: {1} Usuário: {2} Tipo: {3}", notificacao.Id, notificacao.Empresa.RazaoSocial, notificacao.Usuario.Nome, notificacao.Tipo.GetEnumDescription()) +
                   string.Format("Pemissão: {0} Status: {1} Origem: {2} ID 1: {3}", notificacao.Permissao, notificacao.Status.GetEnumDescription(), notificacao.Origem, notificacao.Id1) +
                   string.Format("Id 2: {0} Título: {1} Descrição: {2} DataHora: {3}", notificacao.Id2, notificacao.Titulo, notificacao.Descricao, notificacao.DataHora);
        }
    }
}
