/*
 * Declares an internal contract for Notificacao records keyed by long ids, with a short
 * ListarPendencias query and a wide Listar query that also takes Historico criteria.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface INotificacaoAdo
    {
        void Salvar(Notificacao notificacao);
        void Excluir(long id);
        Notificacao Carregar(long id);
        List<Notificacao> ListarPendencias(Empresa empresa, Usuario usuario, CargaBusca carga);
        /// <summary>
        /// datai and dataf are plain DateTime values, so every call must supply both; every other
        /// filter is nullable or a reference type.
        /// </summary>
        List<Notificacao> Listar(
            DateTime datai,
            DateTime dataf,
            StatusNotificacao? status,
            Empresa empresa,
            Usuario usuario,
            NotificacaoTipo? tipo,
            string origem,
            long? id1,
            long? id2,
            string titulo,
            string descricao,
            Usuario usuarioHistorico,
            DateTime? dataiHistorico,
            DateTime? datafHistorico,
            NotificacaoHistoricoTipo? tipoHistorico);
    }
}
