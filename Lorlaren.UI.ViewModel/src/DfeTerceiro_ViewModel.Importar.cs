using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.DFe;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public partial class DfeTerceiro_ViewModel
    {
        /// <summary>
        /// What a shared command run needs: the command, its wait text and whether the work takes
        /// a cancellation token.
        /// </summary>
        private sealed class CommandExec
        {
            public ICommand Command;
            public string Text;
            public bool TokenCancel;
        }

        public bool ExibirMensagemSucesso { get; set; }
        public string MensagemSucesso { get; set; }

        /// <summary>
        /// Runs a command body with the usual steps: busy flag, before-event (which may cancel),
        /// the work, Sucesso, and the after-event in finally. Errors go to RespostaComando.
        /// </summary>
        private void ExecutarComandoCompartilhado(CommandExec exec, Action<CancellationToken> acao)
        {
            try
            {
                IsBusy = true;
                TextoAguardar = exec.Text;
                ExibirMensagemSucesso = false;
                CanExecuteAllCommands();
                ComandoExecutado = exec.Command;
                AntesExecutarComandoRaise(this, new EventArgs());
                if (ComandoCancelado) return;

                using (var cancelar = new CancellationTokenSource())
                    acao(exec.TokenCancel ? cancelar.Token : CancellationToken.None);
                Sucesso = true;
            }
            catch (Exception ex)
            {
                RespostaComando = ex.Message;
                Funcoes.GravarLog(ex);
            }
            finally
            {
                IsBusy = false;
                CanExecuteAllCommands();
                DepoisExecutarComandoRaise(this, new EventArgs());
            }
        }

        /// <summary>
        /// Reads the XML files named in Tag (one path, or several separated by '|') into new
        /// third-party documents. The last one read goes to Tag for the purchase link screen.
        /// </summary>
        private List<Dfe> ImportarXmls(CancellationToken token)
        {
            var dfes = new List<Dfe>();
            using (var nfe = new Nfe(DfeModelo.NFe, Sessao.Current.Acesso.Empresa))
            {
                foreach (var arquivo in (Tag?.ToString() ?? string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries))
                {
                    token.ThrowIfCancellationRequested();
                    var dfe = nfe.CarregarDeXml(File.ReadAllText(arquivo, Encoding.UTF8));
                    dfe.EmissaoPropria = false;
                    dfes.Add(dfe);
                }
            }
            Tag = dfes.LastOrDefault();
            return dfes;
        }
    }
}
