/*
 * Shows a release request for one notification inside a child window and closes it when the
 * request is resolved. The request can be resolved by a local cancel, by a release with a typed
 * password, or remotely, when the stored notification reaches Concluida. The constructor wires the
 * view model's before- and after-command events and starts a background poll of the database. Both
 * the after-command path and the poll close the window through Fechar.
 */
using MahApps.Metro.SimpleChildWindow;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class NotificacaoSolicitarPermissao_Window : UserControl
    {
        /// <summary>
        /// Polling starts at once and is not awaited, so the constructor returns while it runs.
        /// </summary>
        public NotificacaoSolicitarPermissao_Window(Notificacao _notificacao)
        {
            InitializeComponent();

            var contexto = new Notificacao_ViewModel();
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;

            DataContext = contexto;
            contexto.InicializarCommand.Execute(_notificacao);

            AguardarLiberacaoRemota(_notificacao);
        }

        /// <summary>
        /// Runs on the thread pool. After a 1-second wait, it reloads the notification by Id about
        /// once a second. Errors are logged and the loop keeps going; it ends only when the status
        /// is Concluida.
        /// </summary>
        private async void AguardarLiberacaoRemota(Notificacao notificacao)
        {
            await Task.Run(async () =>
            {
                await Task.Delay(1000);

                bool concluido = false;
                while (true)
                {
                    try
                    {
                        // Carregando Notifição
                        using (var con = new Conexao())
                        {
                            notificacao = new NotificacaoDal(con).Carregar(notificacao.Id);
                        }

                        concluido = notificacao.Status == StatusNotificacao.Concluida;
                        if (concluido)
                            break;
                    }
                    catch (Exception ex)
                    {
                        Funcoes.GravarLog(ex);
                    }
                    finally
                    {
                        // The wait is skipped once the notification is complete, so the loop exits
                        // without a further delay.
                        if (!concluido)
                            await Task.Delay(1000);
                    }
                }

                // Fechando a Notificação
                if (concluido)
                {
                    Fechar();
                }
            });
        }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Notificacao_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.CancelarCommand)
            {
                // Answering No flags the command as cancelled, and DepoisExecutarComando then
                // returns without closing.
                if (LorlarenBox.Show("Tem certeza que cancelar a solicitação de liberação?", "Cancelar Solicitação", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    contexto.ComandoCancelado = true;
            }
            else if (contexto.ComandoExecutado == contexto.LiberarCommand)
            {
                // Copies the typed password from the PasswordBox into the view model on the UI
                // thread before the release runs.
                Application.Current.Dispatcher.Invoke(
                DispatcherPriority.Background,
                new Action(() =>
                {
                    contexto.SenhaLiberacao = TxtSenha.Password;
                }));
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Notificacao_ViewModel)sender;

            if (contexto.ComandoCancelado)
                return;

            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Operação não executada");
                return;
            }

            // A successful cancel or release closes the window. Failures show the response message
            // and keep the window open.
            if (contexto.ComandoExecutado == contexto.CancelarCommand || contexto.ComandoExecutado == contexto.LiberarCommand)
            {
                Fechar();
            }
        }

        /// <summary>
        /// Closes only when the parent is a ChildWindow; in any other host, nothing happens.
        /// </summary>
        private void Fechar()
        {
            var pai = Parent;
            if (pai is ChildWindow)
            {
                Application.Current.Dispatcher.Invoke(
                    DispatcherPriority.Background,
                    new Action(() => (pai as ChildWindow).IsOpen = false));
            }
        }
    }
}
