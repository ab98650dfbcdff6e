/*
 * Lists a person's credits in a WPF window and, from it, opens tabs to add or edit a credit, open
 * a credit's return, or print, export or email a return report. On load it takes the person and an
 * optional invoice type from the values PantherTabs last stored, builds a PessoaCredito_ViewModel,
 * hooks its before and after command events and runs its initialize command. The identifiers of
 * edit tabs opened here are kept in AbasAguardando, and when PantherTabs reports one of them
 * closed, the list is refreshed. Before delete or return commands the window asks the user and may
 * cancel them, and after init, delete or return succeeds it refreshes the list.
 */
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
using LorlarenMessageBox;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class PessoaCreditoListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// When null, the credit type is derived from the person; when the window is hosted in a
        /// tab it comes from PantherTabs.Instancia.LastTag2.
        /// </summary>
        public FaturaTipo? _TipoFatura;

        public PessoaCreditoListagem_Window()
        {
            InitializeComponent();
        }

        // Método que acontece quando a janela é carregada logo após o construtor.
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Pega propriedade oculta "AbaUuid" para ver se foi aberto em aba.
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            // Sair is the inverse of the other buttons, so the Escape shortcut, which checks its
            // visibility, can close only a window that is not hosted in a tab.
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            Pessoa Pessoa = null;
            if (!Funcoes.IsNull(AbaUuid))
            {
                // The person and optional type are read from the values the tab system last stored
                // for the tab being opened.
                Pessoa = (Pessoa)PantherTabs.Instancia.LastTag;
                _TipoFatura = (FaturaTipo?)PantherTabs.Instancia.LastTag2;
            }

            // Cria novo contexto de dados e inclui na janela.
            PessoaCredito_ViewModel Contexto = new();
            // Handlers are attached before InicializarCommand runs, so the initial load also goes
            // through DepoisExecutarComando and, on success, triggers AtualizarCommand.
            Contexto.AntesExecutarComando += AntesExecutarComando;
            Contexto.DepoisExecutarComando += DepoisExecutarComando;
            // Example: with no explicit type, a customer gets ContasReceber and a supplier-only
            // person gets ContasPagar; a person who is both starts as ContasReceber and PnTipo is
            // shown so the type can be switched.
            Contexto.Tipo = _TipoFatura != null ? _TipoFatura.Value : Pessoa.IsCliente ? FaturaTipo.ContasReceber : FaturaTipo.ContasPagar;
            Contexto.PessoaSelecionada = Pessoa;

            this.DataContext = Contexto;
            Contexto.InicializarCommand.Execute(null);

            // Permite filtro de tipo somente se a pessoa for cliente e fornecedor
            PnTipo.Visibility = (_TipoFatura == null && Pessoa.IsCliente && Pessoa.IsFornecedor) ? Visibility.Visible : Visibility.Collapsed;

            // Configura eventos
            AbasAguardando = new();
            // This subscription is removed only when the event reports this window's own tab
            // closing.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }

        // Método que acontece ao fechar uma aba
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // The event text carries the uuid of the closed tab; if it is this window's own tab,
            // the handler detaches itself and does nothing else.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            var Contexto = (PessoaCredito_ViewModel)DataContext;
            var Uuid = ((PantherEventArgs)e).Texto;

            // Only tabs opened from this window cause a refresh, and each uuid is removed after
            // its refresh so a repeated close event for it refreshes nothing.
            if (AbasAguardando.Contains(Uuid))
            {
                Contexto.AtualizarCommand.Execute(null);
                AbasAguardando.Remove(Uuid);
            }
        }

        /// <summary>
        /// F2 refreshes, F5 goes through BtnCadastrar_Click (whose guard ignores it when the button
        /// is hidden) and Escape closes only when Sair is usable; any other key is left unhandled
        /// so it reaches the focused control.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Previne comportamento de tecla precionada.
            e.Handled = true;

            // Completa tecla precionada
            if (e.Key == Key.F2)
                ((PessoaCredito_ViewModel)DataContext).AtualizarCommand.Execute(null);
            else if (e.Key == Key.F5)
                BtnCadastrar_Click(BtnCadastrar, e);
            else if (e.Key == Key.Escape && BtnSair.IsEnabled && BtnSair.IsVisible)
                BtnSair_Click(BtnSair, e);
            else
                e.Handled = false;
        }

        /// <summary>
        /// Set by the tab system when the window is hosted in a tab; when Funcoes.IsNull reports it
        /// empty, the window behaves as a standalone window.
        /// </summary>
        public string AbaUuid { get; set; }

        /// <summary>
        /// Created in OnInitialized, so it is null until then.
        /// </summary>
        public List<string> AbasAguardando { get; set; }

        // Método que antes da execução do comando
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var Contexto = (PessoaCredito_ViewModel)sender;
            if (Contexto.ComandoExecutado == Contexto.ExcluirCommand)
            {
                // Verifica se não existe registro selecionado.
                if (Contexto.CreditoSelecionado == null || Contexto.CreditoSelecionado.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Once cancelled here, the conditional below keeps it cancelled and skips the
                    // confirmation, so Descricao is never read from a missing selection;
                    // DepoisExecutarComando then returns without any message.
                    Contexto.ComandoCancelado = true;
                }

                // Confirma a exclusão.
                Contexto.ComandoCancelado = (Contexto.ComandoCancelado) ? true
                                           : MessageBoxResult.Yes != LorlarenBox.Show("Você realmente deseja excluir este registro \"" + Contexto.CreditoSelecionado.Descricao + "\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question);
            }
            else if (Contexto.ComandoExecutado == Contexto.DevolverCommand)
            {
                // Invoke blocks until the dialog closes, so ComandoCancelado and Tag are set
                // before this handler returns to the view model.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => {
                    // Abre tela para informar valor de devolução e histórico.
                    var janela = new ContaMovimentacaoCadastro_Window();
                    // The dialog is prefilled with the negated total, for example TotalCreditos
                    // 150 becomes -150; with GravarMovimentacao false the entered data is handed
                    // back through janela.Tag, and a null Tag means the dialog was closed without
                    // confirming.
                    janela.TxtValor.Value = (double)Contexto.TotalCreditos * -1;
                    janela.GravarMovimentacao = false;
                    janela.ShowDialog();

                    // Verifica se fechou sem confirmar
                    if (janela.Tag == null)
                        Contexto.ComandoCancelado = true;

                    // Se for cancelado, cancela ação.
                    if (Contexto.ComandoCancelado)
                        return;

                    // Passa a informação coletada para o contexto.
                    Contexto.Tag = janela.Tag;
                }));
            }
        }

        // Método que depois da execução do comando
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var Contexto = (PessoaCredito_ViewModel)sender;

            // Verifica se executou ou foi cancelado
            if (Contexto.ComandoCancelado)
                return;

            // Verifica se houve sucesso
            if (!(Contexto.Sucesso))
            {
                // Shows the view model's RespostaComando text as the reason the command failed.
                LorlarenBox.Show(Contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Ações executadas depois da gravação com sucesso.
            var ListComandos = new object[] { Contexto.InicializarCommand, Contexto.ExcluirCommand, Contexto.DevolverCommand };
            // AtualizarCommand is not in this list, so its own completion does not trigger another
            // refresh.
            if (ListComandos.Contains(Contexto.ComandoExecutado))
            {
                Contexto.AtualizarCommand.Execute(null);
            }
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // Shared by BtnCadastrar, BtnAlterar (told apart by sender) and the F5 key, so the
            // guard stops F5 when the buttons are hidden in a standalone window.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible) return;

            var Contexto = DataContext as PessoaCredito_ViewModel;

            // Verifica o crédito selecionado
            PessoaCredito Selecionado = null;
            if (sender == BtnAlterar)
            {
                Selecionado = Contexto.CreditoSelecionado;
                if (Selecionado == null || Selecionado.Id == 0)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma pessoa selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            // Without a selection from BtnAlterar, a new credit is prepared with the session's
            // company and the person and type currently shown in the list.
            var credito = Selecionado ?? new PessoaCredito() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id, Pessoa = (DataContext as PessoaCredito_ViewModel).PessoaSelecionada, Tipo = (DataContext as PessoaCredito_ViewModel).Tipo };

            // Abre o cadastro em nova aba
            var uuid = PantherTabs.Instancia.AbrirAba(typeof(PessoaCreditoCadastro_Window), null, credito);

            // Grava Uuid na lista
            AbasAguardando.Add(uuid);
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;
            Close();
        }

        private async void MenuDevolucao_Click(object sender, RoutedEventArgs e)
        {
            var Contexto = (DataContext as PessoaCredito_ViewModel);
            // Acts only when the selected credit has a saved return, the same rule
            // ContextMenu_Opened uses to enable the menu item.
            if (Contexto.CreditoSelecionado.Devolucao?.Id > 0)
            {
                var Acao = FuncoesDesktop.GetAcaoRelatorio();
                // Choosing no action aborts before anything is loaded.
                if (Acao == AcaoRelatorio.Nenhuma) return;

                // Recarrega dados da devolução completa
                try
                {
                    await Task.Run(() => {
                        Contexto.IsBusy = true;
                        Contexto.TextoAguardar = "Aguarde, carregando...";
                        using (Core.Dal.Conexao conexao = new Core.Dal.Conexao())
                        {
                            // The return is reloaded with full data, using the credit's company
                            // when the return's IdEmpresa is 0, for example IdEmpresa 0 on the
                            // return and 3 on the credit loads with company 3.
                            Contexto.CreditoSelecionado.Devolucao = new Core.Dal.DevolucaoDal(conexao).Carregar(Contexto.CreditoSelecionado.Devolucao.IdEmpresa == 0 ? Contexto.CreditoSelecionado.IdEmpresa : Contexto.CreditoSelecionado.Devolucao.IdEmpresa, Contexto.CreditoSelecionado.Devolucao.Id, Core.Model.CargaBusca.Completa);
                        }
                    });
                }
                catch (Exception ex)
                {
                    // A failed load is shown as ExecuteSafe shows it, and nothing is printed.
                    Funcoes.GravarLog(ex);
                    LorlarenBox.Show(ex.Message, "Falha ao executar a operação", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                finally
                {
                    // Runs on both success and failure, so the busy indicator is always cleared.
                    Contexto.IsBusy = false;
                }

                using (var Relatorio = new DevolucaoRpt())
                {
                    if (Acao == AcaoRelatorio.ExportarPdf)
                        Relatorio.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    else if (Acao == AcaoRelatorio.EnviarEmail)
                        Relatorio.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail(string.Format("Devolucao_{0}", Contexto.CreditoSelecionado.Devolucao.Id));
                    // If the user cancels the PDF save dialog, nothing is printed; the email path
                    // is generated, so email always proceeds.
                    if (Acao == AcaoRelatorio.ExportarPdf && Funcoes.IsNull(Relatorio.PathExportar)) return;
                    Relatorio.Acao = Acao;
                    Relatorio.Imprimir(Contexto.CreditoSelecionado.Devolucao);

                    // Previewing opens the prepared report in a viewer tab; emailing opens an
                    // email tab addressed to the return's customer with the exported PDF attached
                    // and the return number formatted with N0, for example 1234 shown as "1,234"
                    // under an English culture.
                    if (Relatorio.Acao == AcaoRelatorio.Visualizar)
                        PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Créditos - Relatório", Relatorio.PathPrepared);
                    else if (Acao == AcaoRelatorio.EnviarEmail)
                    {
                        var DadosEnvio = new Email_Window.AtributosEnvioEmail
                        {
                            Destinatario = Contexto.CreditoSelecionado.Devolucao.Cliente.Email,
                            Assunto = $"[{ Sessao.Current.Acesso.Empresa.NomeFantasia}] Devolução N. {Contexto.CreditoSelecionado.Devolucao.Id:N0}",
                            Anexos = new() { Relatorio.PathExportar }
                        };
                        PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - Devolução N. {Contexto.CreditoSelecionado.Devolucao.Id:N0}", DadosEnvio);
                    }
                }
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            var Contexto = (this.DataContext as PessoaCredito_ViewModel);

            // Habilita ver devolução deste crédito
            MenuDevolucao.IsEnabled = Contexto.CreditoSelecionado?.Devolucao?.Id > 0;
        }

        private void BtnDevolucao_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (PessoaCredito_ViewModel)DataContext;
            var devolucaoSelecionada = contexto.CreditoSelecionado?.Devolucao;
            // Returns silently when the selected credit has no saved return, instead of showing a
            // warning.
            if (devolucaoSelecionada == null || devolucaoSelecionada.Id == 0)
                return;

            // Abre o panel para devolução somente visualização.
            var devolucao = contexto.CreditoSelecionado.Devolucao;
            PantherTabs.Instancia.AbrirAba(typeof(DevolucaoCadastro_Window), null, devolucao);
        }
    }
}
