using MaterialDesignThemes.Wpf;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for CondicaoPagamentoCadastro_Window.xaml
    /// </summary>
    public partial class CondicaoPagamentoCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        public CondicaoPagamentoCadastro_Window()
        {
            InitializeComponent();
        }

        public string AbaUuid
        {
            get; set;
        }

        public List<string> AbasAguardando
        {
            get; set;
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(Txtnome);
            // Enviar ao controle
            CondicaoPagamento_ViewModel vm = new CondicaoPagamento_ViewModel();
            // Subscribed before InicializarCommand runs, so a failure while loading the term also
            // reaches DepoisExecutarComando and is reported.
            vm.DepoisExecutarComando += DepoisExecutarComando;

            // Colocando o ViewModel da condição de pagamento como a origem dos dados a Window
            this.DataContext = vm;

            // The tab host passes the term in LastTag; "as" gives null when the tag holds anything
            // other than a CondicaoPagamento.
            vm.InicializarCommand.Execute(PantherTabs.Instancia.LastTag as CondicaoPagamento);
        }

        /// <summary>
        /// Evento do botão de confirmar, verifica os dados antes de enviar para a função Salvar do ViewModel 
        /// </summary>
        /// <param name="sender">objeto que veio o evento controle ou botao</param>
        /// <param name="e">argumentos da origem do evento (origem)</param>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set first so Escape and F5 stop here, and reset at the end so every other
            // key still reaches the focused control.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                // Respondendo ao botão cancelar, ele chama a mesma funçao e passa todos os parametros necessarios
                this.BtnCancelar_Click(sender, e);
                return;
            }
            else if( e.Key == Key.F5)
            {
                // Respondendo ao botão de Salvar, ele chama a mesma funçao Salvar do ViewModel 
                (this.DataContext as CondicaoPagamento_ViewModel).SalvarCommand.Execute(null);
                return;
            }

            e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        
        }

        #region Processos de Validações e Controles dos Botões

        /// <summary>
        /// Evento que ocorre ao finalizar a execução dos comandos. Aqui irá validar se houveram sucesso ou Falha.
        /// Se caso a variavel de Sucesso for false e o comando não for cancelado irá mostrar uma mensagem de erro
        /// caso for true e o comando tenha sido finalizado, irá fechar a tela.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var pagamento_ViewModel = (CondicaoPagamento_ViewModel)sender;

            // A warning appears only for a failed command that was not cancelled. The form closes
            // only after a successful SalvarCommand, so other commands such as InicializarCommand
            // leave it open.
            if (!pagamento_ViewModel.ComandoCancelado && !pagamento_ViewModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(pagamento_ViewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else if (pagamento_ViewModel.ComandoExecutado == pagamento_ViewModel.SalvarCommand && pagamento_ViewModel.Sucesso)
            {
                // The close is queued through the dispatcher at Background priority, so it runs
                // only after pending higher-priority work such as rendering and input. Invoke
                // still waits for it before returning.
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {

                    // Without a tab id the form closes as a window; otherwise the tab holding it
                    // is closed by its id.
                    if (Funcoes.IsNull(AbaUuid))
                    {
                        this.Close();
                        return;
                    }

                    PantherTabs.Instancia.FecharAba(AbaUuid);

                }));
            }
        }

        /// <summary>
        /// Evento do botão cancelar. Verifica se a operção foi cancelada ou não e fecha ou finaliza o comando
        /// </summary>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Fazendo uma pergunta se foi realmente um cancelamento
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação",
                MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {

                // Funcçao fecha a janela
                if (Funcoes.IsNull(AbaUuid))
                {
                    this.Close();
                    return;
                }

                PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }

        #endregion
    }
}
