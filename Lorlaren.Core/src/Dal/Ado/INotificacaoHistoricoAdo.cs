/*
 * Declares an internal contract for NotificacaoHistorico records keyed by long ids, listed per
 * Notificacao with a CargaBusca argument.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface INotificacaoHistoricoAdo
    {
        void Salvar(NotificacaoHistorico notificacaoHistorico);
        void Excluir(long id);
        NotificacaoHistorico Carregar(long id);
        List<NotificacaoHistorico> Listar(Notificacao notificacao,
            CargaBusca carga);
    }
}
