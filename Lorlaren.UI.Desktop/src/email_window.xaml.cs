/*
 * Window for composing and sending an e-mail through the view model's send command. On
 * initialization it picks the sender SMTP configuration, first from the logged-in user and then
 * from the company. It fills the view model with recipients, subject, message and attachments
 * taken from the tab system's LastTag. Before a command runs, it asks for a file when adding an
 * attachment and cancels a removal when nothing is selected. After a command, it reports failures,
 * refreshes the attachment list and closes the window or its tab once the e-mail is sent; F5 sends
 * and Escape cancels.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class Email_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Atributos para o envio do email
        /// </summary>
        public AtributosEnvioEmail _AtributosEnvioEmail { get; set; }
        /// <summary>
        /// Values handed in through PantherTabs.Instancia.LastTag to prefill the e-mail;
        /// Destinatario goes straight into the view model's Destinatarios.
        /// </summary>
        public class AtributosEnvioEmail
        {
            /// <summary>
            /// <CASO SEJA VARIOS OS EMAILS A DESTINO, ESPERA SE UM TEXTO COM TODOS EMAIL SEPARADOS POR PONTO E VIRGULA ";"/>
            /// </summary>
            public string Destinatario { get; set; }
            public string Assunto { get; set; }
            public string Mensagem { get; set; }

            public List<string> Anexos { get; set; }
        }

        public Email_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Valida e-mail SMTP para envio
            var emailConfiguracao = Sessao.Current.Acesso.Usuario.EmailConfiguracao;

            // The user's own SMTP configuration wins, and the company's is consulted only when the
            // user's Smtp is null. When both are missing, a warning is shown and the window or tab
            // is closed.
            if(emailConfiguracao.Smtp.IsNull())
            {
                emailConfiguracao = Sessao.Current.Acesso.Empresa.EmailConfiguracao;

                if(emailConfiguracao.Smtp.IsNull())
                {
                    LorlarenMessageBox.LorlarenBox.Show("O usuário/empresa logada não tem um e-mail de envio pré-configurado",
                        "E-mail não configurado", MessageBoxButton.OK, MessageBoxImage.Warning);

                    BtnCancelar_Click(sender, e);
                }
            }

            // The caller's attributes are taken from LastTag only when it is set.
            if (PantherTabs.Instancia.LastTag != null) _AtributosEnvioEmail = (AtributosEnvioEmail)PantherTabs.Instancia.LastTag;

            DataContext = new Email_ViewModel(emailConfiguracao);

            (DataContext as Email_ViewModel).Destinatarios = _AtributosEnvioEmail.Destinatario;
            (DataContext as Email_ViewModel).Assunto = _AtributosEnvioEmail.Assunto;
            (DataContext as Email_ViewModel).Mensagem = _AtributosEnvioEmail.Mensagem;
            (DataContext as Email_ViewModel).Anexos = _AtributosEnvioEmail.Anexos;

            (DataContext as Email_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Email_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set first and cleared at the end, so only F5 and Escape are consumed and
            // any other key passes on to other handlers.
            e.Handled = true;

            if (e.Key == Key.F5) { (DataContext as Email_ViewModel).EnviarEmailCommand.Execute(null); return; }
            if (e.Key == Key.Escape) { BtnCancelar_Click(sender, e); return; }

            e.Handled = false;
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        public void AoFecharUmaAba(object sender, EventArgs e) { }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var vm = (Email_ViewModel)sender;

            // Remover anexo
            if(vm.ComandoExecutado == vm.RemoverAnexoCommmand)
            {
                // Removing with no attachment selected shows a warning and marks the command
                // cancelled, so DepoisExecutarComando returns without doing anything.
                if(vm.AnexoSelecionado.IsNull())
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um anexo para remover", "Remover anexo", MessageBoxButton.OK, MessageBoxImage.Warning);
                    vm.ComandoCancelado = true;
                    return;
                }
            }

            // Adicionar anexo
            if (vm.ComandoExecutado == vm.AdicionarAnexoCommmand)
            {
                // The chosen path is stored on the view model before the command runs, and a null
                // result cancels the command.
                vm.PathAnexoAdicionando = FuncoesDesktop.SelecionarArquivo();

                if (vm.PathAnexoAdicionando.IsNull())
                {
                    vm.ComandoCancelado = true;
                    return;
                }
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var vm = (Email_ViewModel)sender;

            if (vm.ComandoCancelado) { return; }

            if (!vm.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(vm.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Both attachment commands refresh the list on the UI thread at Background priority,
            // so it shows the changed attachments.
            if (vm.ComandoExecutado == vm.AdicionarAnexoCommmand || vm.ComandoExecutado == vm.RemoverAnexoCommmand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        ListaAnexos.Items.Refresh();
                    }));
            }

            // After a successful send, the window closes itself when it has no AbaUuid; otherwise
            // its tab is closed through PantherTabs.
            if (vm.ComandoExecutado == vm.EnviarEmailCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        // FECHA MODAL E ABA
                        if (AbaUuid.IsNull()) { this.Close(); return; }
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                    }));
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // A null AbaUuid means the window is not tied to a tab, so it closes directly;
            // otherwise the tab with that id is closed.
            if (AbaUuid.IsNull()) { this.Close(); return; }
            PantherTabs.Instancia.FecharAba(AbaUuid);
        }
    }
}
