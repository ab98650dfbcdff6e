/*
 * Event data that carries the list of Notificacao items passed to subscribers of a command
 * permission request.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.UI.ViewModel
{
    public class LorlarenAcessoEventArgs : EventArgs
    {
        public List<Notificacao> Notificacoes { get; private set; }

        public LorlarenAcessoEventArgs(List<Notificacao> notificacoes)
        {
            Notificacoes = notificacoes;
        }
    }
}
