/*
 * The main desktop window keeps a status bar and a notification badge up to date through two
 * endless background polling loops. It enables menu entries and home-screen shortcut buttons from
 * the logged-in session's permissions, and opens each feature as a tab through
 * PantherTabs.Instancia.AbrirAba. The loops run on thread-pool threads, read the shared
 * Sessao.Current and FuncoesDesktop.Pendencias state, and send every control change to the UI
 * thread with Dispatcher.Invoke. Notifications go through a chain of handlers: the badge button
 * loads pending items into a flyout list, clicking an item fills a child window and stores the
 * item in its Tag, and the action buttons read that Tag to write a history record and close the
 * item in one transaction. DesenharTela dereferences Sessao.Current.Acesso.Usuario, so both
 * OnInitialized and the logout-then-login path call it only once a session with an access record
 * exists.
 */
using MahApps.Metro.Controls;
using Lorlaren.Boleto;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.Desktop.Window;
using Lorlaren.UI.ViewModel;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Lorlaren.UI.Desktop
{
    public partial class MainWindow_Content : MetroWindow
    {

        /// <summary>
        /// Holds the last navigation button passed to Navegacao_Click. It is null until the first
        /// click and is typed as object, so it is cast back to Button when its submenu groups are
        /// closed.
        /// </summary>
        object _MenuAnterior;
        /// <summary>
        /// Only builds the XAML-defined controls; the polling loops and the permission drawing
        /// start later, in OnInitialized.
        /// </summary>
        public MainWindow_Content()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// Schedules two fire-and-forget polling loops and then draws permissions synchronously.
        /// The loops are never awaited or cancelled and have no exit condition, so each keeps
        /// running while the process lives. A second call to this method would start a second pair
        /// of loops alongside the first.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Status-bar loop, every 3 seconds. It checks the session on the worker thread and
            // pushes text and module visibility to the UI thread. An exception from either Invoke
            // call, including one thrown inside the delegate, is rethrown on this thread, logged
            // below, and the loop carries on.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        // The delegates below read Sessao.Current again when the dispatcher runs
                        // them; they do not use values captured at this check.
                        if (Sessao.Current.IsLogado)
                        {
                            // Dispatcher.Invoke is synchronous: the worker waits until the UI
                            // thread has run the delegate. Background priority puts the refresh
                            // below input and rendering, and because the worker waits, one pass
                            // never overlaps the next.
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() =>
                                {
                                    // The whole line is rebuilt on every pass so the clock moves.
                                    // The time is formatted HH:mm, so it changes at most once a
                                    // minute even though the loop runs every 3 seconds. Example: a
                                    // pass at 14:05:58 shows 14:05 and the next one, at 14:06:01,
                                    // shows 14:06. Host, port and database come from the local
                                    // connection configuration, not from the session.
                                    LblStatus.Text = $"{Sessao.Current.Acesso.Empresa.NomeFantasia}   |   {Sessao.Current.Acesso.Usuario.Nome}   |   " +
                                                     $"{DateTime.Now.ToLongDateString()} {DateTime.Now:HH:mm}   |   {Sessao.Current.Acesso.NomeMaquina}   |    " +
                                                     $"Versão: {Configuracao.Current.VersaoApp}   |   " +
                                                     $"Host: {ConfiguracaoLocal.Current.ConexaoConfiguracao.Servidor}:{ConfiguracaoLocal.Current.ConexaoConfiguracao.Porta}   |   " +
                                                     $"Database: {ConfiguracaoLocal.Current.ConexaoConfiguracao.Banco}";
                                }));

                            // Module menus are shown or collapsed on every pass, so a module
                            // permission reported by Sessao.Current.PermiteModulo takes effect
                            // within about 3 seconds without reopening the window. The per-button
                            // IsEnabled values set by DesenharTela are not refreshed here.
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() =>
                                {
                                    MenuModuloAdministrativo.Visibility = Sessao.Current.PermiteModulo(Modulo.Administrativo) ? Visibility.Visible : Visibility.Collapsed;
                                    MenuModuloFinanceiro.Visibility = Sessao.Current.PermiteModulo(Modulo.Financeiro) ? Visibility.Visible : Visibility.Collapsed;
                                    MenuModuloFiscal.Visibility = Sessao.Current.PermiteModulo(Modulo.Fiscal) ? Visibility.Visible : Visibility.Collapsed;
                                    MenuModuloComercialCompra.Visibility = Sessao.Current.PermiteModulo(Modulo.ComercialCompra) ? Visibility.Visible : Visibility.Collapsed;
                                    MenuModuloComercialVenda.Visibility = Sessao.Current.PermiteModulo(Modulo.ComercialVenda) ? Visibility.Visible : Visibility.Collapsed;
                                    MenuModuloFiscal.Visibility = Sessao.Current.PermiteModulo(Modulo.Fiscal) ? Visibility.Visible : Visibility.Collapsed;
                                    MenuModuloEstoque.Visibility = Sessao.Current.PermiteModulo(Modulo.Estoque) ? Visibility.Visible : Visibility.Collapsed;
                                    MenuModuloGerencial.Visibility = Sessao.Current.PermiteModulo(Modulo.Gerencial) ? Visibility.Visible : Visibility.Collapsed;
                                    MenuModuloConfiguracao.Visibility = Sessao.Current.PermiteModulo(Modulo.Configuracao) ? Visibility.Visible : Visibility.Collapsed;
                                }));
                        }
                        else
                        {
                            // When nobody is logged in only the status text is cleared. The module
                            // menus keep whatever visibility the last logged-in pass gave them.
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() =>
                                {                                   
                                    LblStatus.Text = string.Empty;
                                }));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every exception is logged and swallowed so that a single failed pass
                        // does not end the loop; the delay below still runs before the next
                        // attempt.
                        Funcoes.GravarLog(ex);
                    }

                    // Task.Delay frees the thread between passes. The 3 seconds count from the end
                    // of a pass, so each pass starts later by however long the previous one took.
                    await Task.Delay(3000);
                }
            });

            // Notification loop, every 5 seconds. It queries pending items on the worker thread,
            // publishes them to the shared FuncoesDesktop.Pendencias list, and then updates the
            // badge colour and count on the UI thread.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        if (Sessao.Current.IsLogado)
                        {
                            // A new connection is opened on each pass and disposed by the using
                            // block before the UI update, so no connection is held during the
                            // 5-second wait.
                            using (Conexao conn = new Conexao(false))
                            {
                                // The OrderBy key is 0 for Liberacao items and 1 for all other
                                // types, so approval requests come first. OrderBy is stable, so
                                // the query's own order is kept inside each group. Example:
                                // [Notificacao A, Liberacao B, Notificacao C] becomes [B, A, C].
                                // The static list is replaced by a new reference rather than
                                // edited in place.
                                FuncoesDesktop.Pendencias = new NotificacaoDal(conn).ListarPendencias(Sessao.Current.Acesso.Empresa, Sessao.Current.Acesso.Usuario,
                                    CargaBusca.Simples).OrderBy(pend => pend.Tipo != NotificacaoTipo.Liberacao ? 1 : 0).ToList();
                            }

                            // The badge reads the list this pass just assigned: red when there is
                            // at least one pending item, green when there are none, with the count
                            // written as plain text.
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() =>
                                {
                                    // Any() and Count are read on the UI thread from the same list
                                    // reference, so colour and number agree for a given pass.
                                    LblAvisosCor.Background = FuncoesDesktop.Pendencias.Any() ? Brushes.Red : Brushes.Green;
                                    LblAvisosQuantidade.Text = FuncoesDesktop.Pendencias.Count.ToString();
                                }));
                        }
                        else
                        {
                            // When logged out, the badge is reset to green and "0" directly.
                            // FuncoesDesktop.Pendencias keeps the last list from the logged-in
                            // period.
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() =>
                                {
                                    LblAvisosCor.Background = Brushes.Green;
                                    LblAvisosQuantidade.Text = "0";
                                }));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in the query or in the UI delegate is logged, and the loop
                        // continues after the delay.
                        Funcoes.GravarLog(ex);
                    }

                    await Task.Delay(5000);
                }
            });

            // Runs on the calling thread while both loops are only scheduled, so the first
            // permission drawing does not wait for a poll. It needs Sessao.Current.Acesso.Usuario
            // to be present at this point.
            DesenharTela();
        }

        /// <summary>
        /// Opens the notification flyout with a fresh query that uses CargaBusca.Grade. This is a
        /// separate list from the badge poll's CargaBusca.Simples result, and it does not get the
        /// poll's Liberacao-first ordering. The query runs on the UI thread, so the window waits
        /// for it.
        /// </summary>
        private void BtnNotificacao_Click(object sender, RoutedEventArgs e)
        {
            // Declared outside the using block so the list outlives the connection that produced
            // it.
            List<Notificacao> lstNotificacoes;

            // Uses Conexao's parameterless constructor, unlike the poll's Conexao(false).
            using (Conexao conn = new Conexao())
            {
                lstNotificacoes = new NotificacaoDal(conn).ListarPendencias(Sessao.Current.Acesso.Empresa, Sessao.Current.Acesso.Usuario,
                                CargaBusca.Grade);
            }

            // ItemsSource must hold a List<Notificacao>. The mark, unmark and bulk-read handlers
            // cast ItemsSource back to that concrete type.
            ListaNotificacao.ItemsSource = lstNotificacoes;
            PanelNotificacoes.IsOpen = true;
        }

        /// <summary>
        /// Moves the selected notification from the flyout into the detail child window; nothing
        /// happens when no item is selected.
        /// </summary>
        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ListaNotificacao.SelectedItem == null)
                return;

            // The cast relies on every list item being a Notificacao, which holds while
            // ItemsSource is the list returned by ListarPendencias.
            Notificacao notificacao = (Notificacao)ListaNotificacao.SelectedItem;

            // Tag passes the notification on to AcaoLiberacao and BtnLiberacaoEmail_Click, which
            // cast it back without a null check. Those buttons therefore depend on this handler
            // having run first.
            ChildNotificacao.Tag = ListaNotificacao.SelectedItem;
            ChildNotificacao.Visibility = Visibility.Visible;
            ChildNotificacao.IsOpen = true;
            // Closing the flyout leaves only the detail window open.
            PanelNotificacoes.IsOpen = false;
            // The type label shows the text Funcoes.GetEnumDescription returns for the type value.
            LblNotificacaoTipo.Text = Funcoes.GetEnumDescription(notificacao.Tipo);
            LblNotificacaoUsuario.Text = notificacao.Usuario.Nome;
            LblNotificacaoTitulo.Text = notificacao.Titulo;
            TxtNotificacaoOrigem.Text = notificacao.Origem;
            TxtNotificacaoId1.Text = notificacao.Id1.ToString();
            TxtNotificacaoDescricao.Text = notificacao.Descricao;
            // The buttons offered depend on the type. A Liberacao item offers Bloquear and
            // Liberar; any other type offers only Lido. Exactly one of the two groups is visible.
            BtnLiberacaoLido.Visibility = notificacao.Tipo != NotificacaoTipo.Liberacao ? Visibility.Visible : Visibility.Collapsed;
            BtnLiberacaoBloquear.Visibility = notificacao.Tipo == NotificacaoTipo.Liberacao ? Visibility.Visible : Visibility.Collapsed;
            BtnLiberacaoLiberar.Visibility = notificacao.Tipo == NotificacaoTipo.Liberacao ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shared click handler for the Lido, Bloquear and Liberar buttons. The button that raised
        /// the event picks both the suggested reason text and the history type. Any other sender
        /// falls back to "Ignorado" and NotificacaoHistoricoTipo.Ignorado.
        /// </summary>
        private void AcaoLiberacao(object sender, RoutedEventArgs e)
        {
            try
            {
                // Reads the notification stored by TextBlock_PreviewMouseDown. The cast is inside
                // the try, so a failure here is shown and logged like any other.
                Notificacao notificacao = (Notificacao)ChildNotificacao.Tag;
                // The reason dialog is pre-filled with the word matching the button, for example
                // "Bloqueado" for BtnLiberacaoBloquear, and the user can change it.
                string motivo = LorlarenMessageBox.LorlarenInputBox.Show("Informe um motivo", "Motivo", MessageBoxImage.Question, defaultResponse:
                        sender == BtnLiberacaoLido ? "Lido" : (sender == BtnLiberacaoBloquear ? "Bloqueado" : (sender == BtnLiberacaoLiberar ? "Liberado" : "Ignorado")));

                // When Funcoes.IsNull accepts the reason, nothing is saved. The return still
                // passes through finally, so the detail window closes.
                if (Funcoes.IsNull(motivo))
                    return;

                using (Conexao conn = new Conexao())
                {
                    // The history insert and the status update share one transaction, so Commit
                    // makes them permanent together. If either Salvar throws, Commit is skipped
                    // and control goes to the catch.
                    conn.StartTransaction();
                    NotificacaoHistorico notificacaoHistorico = new NotificacaoHistorico()
                    {
                        Notificacao = notificacao,
                        Tipo = sender == BtnLiberacaoLiberar ? NotificacaoHistoricoTipo.Liberado :
                                                           (sender == BtnLiberacaoBloquear ? NotificacaoHistoricoTipo.Bloqueado :
                                                             (sender == BtnLiberacaoLido ? NotificacaoHistoricoTipo.Lido : NotificacaoHistoricoTipo.Ignorado)),
                        Usuario = Sessao.Current.Acesso.Usuario,
                        Observacao = motivo
                    };

                    // The history row is saved first, before the notification's status changes.
                    new NotificacaoHistoricoDal(conn).Salvar(notificacaoHistorico);

                    // Every outcome except Ignorado sets the notification to Concluida and saves
                    // it. An Ignorado record leaves the notification's status as it was.
                    if (notificacaoHistorico.Tipo != NotificacaoHistoricoTipo.Ignorado)
                    {
                        // Tag holds the same object as the flyout list's selected item, so that
                        // in-memory item shows Concluida even before any reload.
                        notificacao.Status = StatusNotificacao.Concluida;
                        new NotificacaoDal(conn).Salvar(notificacao);
                    }

                    // Reached only when both saves succeed.
                    conn.Commit();
                }
            }
            catch (Exception ex)
            {
                // The error message is shown first and then logged; the finally block closes the
                // detail window either way.
                LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Falha ao executar a ação", MessageBoxButton.OK, MessageBoxImage.Error);
                Funcoes.GravarLog(ex);
            }
            finally
            {
                // Runs on success, on failure and on the early return. The flyout list and the
                // badge are not refreshed here; the badge catches up on the next 5-second poll.
                ChildNotificacao.IsOpen = false;
            }
        }

        /// <summary>
        /// Accordion behaviour for the side menu. The clicked button's parent StackPanel holds the
        /// button and its nested StackPanel groups, which are toggled together; then the groups of
        /// the previously clicked button are hidden. The sender must be a Button placed directly
        /// inside a StackPanel, otherwise the as casts yield null.
        /// </summary>
        private void Navegacao_Click(object sender, RoutedEventArgs e)
        {
            StackPanel parent = (sender as Button).Parent as StackPanel;

            // needChange stays null until the first nested StackPanel is found. That panel's
            // IsVisible decides the new state for all of them, so panels that were out of step end
            // up matching. Example: first group collapsed and second visible gives true, and both
            // become Visible.
            bool? needChange = null;
            foreach (var child in parent.Children)
            {
                // Other children, such as the clicked button itself, are left as they are.
                if (child is StackPanel)
                {
                    if (!needChange.HasValue)
                        needChange = !(child as StackPanel).IsVisible;

                    (child as StackPanel).Visibility = needChange.Value ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            // -----------------------------------------------
            // Fechar o anterior
            if (_MenuAnterior != null && sender != _MenuAnterior)
            {
                // Runs only when a different button was clicked before. The earlier button's
                // groups are set to Hidden, which keeps their layout space, whereas the toggle
                // above uses Collapsed.
                StackPanel menuParent = (_MenuAnterior as Button).Parent as StackPanel;
                foreach (var child in menuParent.Children)
                {
                    // Only the nested StackPanels are hidden; the earlier button itself stays
                    // visible.
                    if (child is StackPanel)
                        (child as StackPanel).Visibility = Visibility.Hidden;
                }
            }

            // The sender is recorded even when it just closed its own groups. Clicking the same
            // button again skips the closing block and only toggles its own groups.
            _MenuAnterior = sender;
        }

        /// <summary>
        /// Prepares an email tab from the notification in the detail window: blank recipient, no
        /// attachments, subject from the type's enum description, body from Descricao.
        /// </summary>
        private void BtnLiberacaoEmail_Click(object sender, RoutedEventArgs e)
        {
            // Tag must have been set by TextBlock_PreviewMouseDown; the cast runs without a guard.
            Notificacao notificacao = (Notificacao)ChildNotificacao.Tag;
            Email_Window.AtributosEnvioEmail atributos = new Email_Window.AtributosEnvioEmail();
            atributos.Destinatario = string.Empty;
            atributos.Anexos = new List<string>();
            // The ?? turns a null description into an empty subject. The tab title below uses the
            // description without that fallback, but string interpolation writes a null as empty
            // text anyway.
            atributos.Assunto = Funcoes.GetEnumDescription(notificacao.Tipo) ?? "";
            atributos.Mensagem = notificacao.Descricao;

            // The attributes object goes to AbrirAba as the tab's argument, together with the
            // window type and the title.
            PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - {Funcoes.GetEnumDescription(notificacao.Tipo)}", atributos);
        }

        /// <summary>
        /// Most menu handlers from here on give PantherTabs.Instancia.AbrirAba a window type and
        /// nothing else. They make no permission check of their own; access is gated by the
        /// IsEnabled state DesenharTela puts on the matching buttons.
        /// </summary>
        private void MenuGrupoPessoa_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(GrupoPessoaListagem_Window));
        }
        private void MenuPessoa_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(PessoaListagem_Window));
        }
        private void MenuUsuario_Click(object sender, RoutedEventArgs e)
        {         
            PantherTabs.Instancia.AbrirAba(typeof(UsuarioListagem_Window));
        }
        private void MenuEmpresa_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(EmpresaListagem_Window));
        }
        private void MenuCidade_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(CidadeListagem_Window));
        }
        private void MenuMarca_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(MarcaListagem_Window));
        }
        private void Departamento_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DepartamentoListagem_Window));
        }
        private void GrupoProduto_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(GrupoProdutoListagem_Window));
        }
        private void UnidadeMedida_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(UnidadeMedidaListagem_Window));
        }
        private void MenuPromocao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(PromocaoListagem_Window));
        }
        private void MenuNaturezaOperacao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(NaturezaOperacaoListagem_Window));
        }
        private void MenuTabelaFiscal_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(TabelaFiscalListagem_Window));
        }
        private void MenuTabelaNcm_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(TabelaNcmListagem_Window));
        }
        private void MenuTabelaCest_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(TabelaCestListagem_Window));
        }
        private void MenuProduto_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(ProdutoListagem_Window));
        }
        private void MenuDepositos_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DepositoListagem_Window));
        }
        private void MenuProdutoAlteracaoMassa_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(ProdutoAlteracaoMassa_Window));
        }
        private void MenuTintasSherwinWilliams_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(SherwinWilliams_Window));
        }
        private void MenuFormaCobranca_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(FormaCobrancaListagem_Window));
        }
        private void MenuCondicaoPagamento_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(CondicaoPagamentoListagem_Window));
        }
        private void MenuCompraPedido_Click(object sender, RoutedEventArgs e)
        {
            // The purchase order menu opens the entry (Cadastro) window directly, while the search
            // entry below opens the listing window.
            PantherTabs.Instancia.AbrirAba(typeof(CompraPedidoCadastro_Window));
        }
        private void MenuCompraPedidoPesquisar_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(CompraPedidoListagem_Window));
        }

        private void MenuDevolucaoFornecedor_Click(object sender, RoutedEventArgs e)
        {
            // Supplier returns follow the same pattern: this entry opens the entry window and the
            // next opens the listing.
            PantherTabs.Instancia.AbrirAba(typeof(DevolucaoFornecedorCadastro_Window));
        }
        private void MenuDevolucaoFornecedorPesquisa_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DevolucaoFornecedorListagem_Window));
        }
        private void MenuVenda_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(VendaCadastro_Window));
        }
        private void MenuVendaPesquisa_Click(object sender, RoutedEventArgs e)
        {
            // Unlike its neighbours, this call passes a null title and a third argument of true.
            PantherTabs.Instancia.AbrirAba(typeof(VendaListagem_Window), null, true);
        }
        private void MenuVendaItemPesquisa_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(VendaItemListagem_Window));
        }
        private void MenuDevolucao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DevolucaoCadastro_Window));
        }
        private void MenuDevolucaoPesquisa_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DevolucaoListagem_Window));
        }
        private void Romaneio_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(RomaneioEntregaListagem_Window));
        }
        private void MenuCentroCusto_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(CentroCustoListagem_Window));
        }
        private void MenuPlanoContas_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(PlanoContaListagem_Window));
        }
        private void MenuContasReceber_Click(object sender, RoutedEventArgs e)
        {
            // Receivables and payables open the same listing window; only the FaturaTipo argument
            // and the title tell them apart.
            PantherTabs.Instancia.AbrirAba(typeof(FaturaListagem_Window), "Contas a Receber", FaturaTipo.ContasReceber);
        }
        private void MenuContasPagar_Click(object sender, RoutedEventArgs e)
        {
            // Same window as the receivables menu, here with FaturaTipo.ContasPagar.
            PantherTabs.Instancia.AbrirAba(typeof(FaturaListagem_Window), "Contas a Pagar", FaturaTipo.ContasPagar);
        }
        private void MenuAdquirente_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(AdquirenteListagem_Window));
        }
        private void MenuAdquirenteMovimentacao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(AdquirenteMovimentacaoListagem_Window));
        }
        private void MenuConta_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(ContaListagem_Window));
        }
        private void MenuContaMovimentacao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(ContaMovimentacaoListagem_Window));
        }
        private void MenuChequeMovimentacao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(ChequeListagem_Window));
        }
        private void MenuConsultarNSus_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DfeNfeNsu_Window));
        }
        private void MenuDfeSaidaConsultarLancamentos_Click(object sender, RoutedEventArgs e)
        {
            // The DFe listing and entry windows take a boolean after their title: true with the
            // "Próprios" listing and the issuing screen, false with the "Terceiros" listing and
            // the incoming invoice entry.
            PantherTabs.Instancia.AbrirAba(typeof(DfeListagem_Window), "DFe Próprios - Listagem", true);
        }
        private void MenuDfeEntradaConsultarLancamentos_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DfeListagem_Window), "DFe Terceiros - Listagem", false);
        }
        private void MenuNfEntrada_Click(object sender, RoutedEventArgs e)
        {
            // Incoming invoice entry reuses DfeCadastro_Window with false; the manual issuing menu
            // below opens the same window with true.
            PantherTabs.Instancia.AbrirAba(typeof(DfeCadastro_Window), "Entrada de Nota Fiscal", false);
        }
        private void MenuDfeSaidaEmissaoManual_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DfeCadastro_Window), "Emissão de Documento Fiscal", true);
        }
        private void BtnMenuDfeInutilizacao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DfeInutilizacaoListagem_Window));
        }
        private void MenuPessoaComissao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(PessoaComissaoListagem_Window));
        }
        private void BtnConhecimentoTransporte_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(ConhecimentoCadastro_Window));
        }
        private void BtnEntradaEstoque_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DfeEntradaEstoque_Window));
        }
        private void MenuInventario_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(Inventario_Window));
        }
        private void MenuHistorico_Click(object sender, RoutedEventArgs e)
        {
            // The history menu opens Log_Window, whose button is gated by LogVisualizar in
            // DesenharTela.
            PantherTabs.Instancia.AbrirAba(typeof(Log_Window));
        }        
        private void MenuCentralNotificacao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(NotificacaoCentral_Window));
        }
        private void MenuDfeNumeracao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DfeNumeracao_Window));
        }
        private void Ocorrencia_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(OcorrenciaListagem_Window));
        }
        private void MenuRelatorioComercialVenda_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(RelatorioComercialVenda_Window));
        }
        /// <summary>
        /// Password change opens as a modal dialog instead of a tab; ShowDialog blocks this handler
        /// until that window closes.
        /// </summary>
        private void BtnMenuAlterarSenha_Click(object sender, RoutedEventArgs e)
        {
            new UsuarioAlterarSenha_Window().ShowDialog();
        }
        private void BtnMenuEstoqueMovimentacao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(EstoqueMovimentacaoListagem_Window));
        }
        private void BtnMenuEstoqueTransferencia_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(EstoqueTransferenciaCadastro_Window));
        }
        private void BtnMenuSac_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(SacCadastro_Window));
        }
        private void BtnMenuItensAbaixoEstoqueMinimo_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(ItensEstoqueAbaixoMinimoListagem_Window));
        }
        private void BtnMenuSugestaoCompra_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(SugestaoCompraListagem_Window));
        }
        private void MenuRelatorioEstoque_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(RelatorioEstoque_Window));
        }
        private void MenuRelatorioFinanceiro_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(RelatorioFinanceiro_Window));
        }
        private void MenuGerencialRelatorio_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(RelatorioGerencial_Window));
        }
        private void BtnMenuEstoqueContagem_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(EstoqueCotagemListagem_Window));
        }
        private void MenuSpedConversao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(TabelaSpedConversaoListagem_Window));
        }
        private void MenuSpedEquivalencia_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(TabelaSpedEquivalenciaListagem_Window));
        }
        private void MenuCompraRelatorio_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(RelatorioComercialCompra_Window));
        }
        private void BtnMenuRelatorioFiscal_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(RelatorioFiscal_Window));
        }
        /// <summary>
        /// Opens BonificacaoCadastro_Window; BtnMenuBonificacao_Click further down opens the same
        /// window.
        /// </summary>
        private void MenuBonificacao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(BonificacaoCadastro_Window));
        }
        private void BtnMenuEscrituracaoFiscal_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(Escrituracao_Window));
        }
        private void MenuConfiguracao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(Configuracao_Window));
        }
        private void MenuConfiguracaoLocal_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(ConfiguracaoLocal_Window));
        }
        private void MenuDespesa_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DespesaListagem_Window));
        }
        private void BtnSpedContaAnalitica_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(TabelaSpedContaAnaliticaListagem_Window));
        }
        /// <summary>
        /// Same window as MenuBonificacao_Click, reached from another menu entry.
        /// </summary>
        private void BtnMenuBonificacao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(BonificacaoCadastro_Window));
        }
        private void MenuTabelaCfop_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(TabelaCfopListagem_Window));
        }
        private void MenuDashboard_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(Dashboard_Window));
        }
        private void MenuGrupoDespesa_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(GrupoDespesaListagem_Window));
        }
        void MenuSimilaridade_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(SimilaridadeListagem_Window));
        }
        private void BtnMenuVeiculo_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(VeiculoListagem_Window));
        }

        private void BtnMenuCrmTipo_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(CrmTipoListagem_Window));
        }

        private void BtnMenuCrm_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(CrmListagem_Window));
        }
        private void BtnMenuObra_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(ObraListagem_Window));
        }
        private void MenuIndicacao_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(IndicacaoListagem_Window));
        }

        private void MenuControleAmostra_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(ControleAmostras_Window));
        }

        private void MenuOcorrenciaAmostra_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(OcorrenciaAmostraListagem_Window));
        }

        private void MenuAmostraEntrada_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(AmostraListagem_Window));
        }

        private void MenuAmostraTransferencia_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(AmostraTransferencia_Window));
        }

        /// <summary>
        /// async void so it can be wired as a click handler. The directory is chosen before the
        /// try, so an empty choice returns before the wait panel is shown.
        /// </summary>
        private async void MenuBackup_Click(object sender, RoutedEventArgs e)
        {
            // The directory chooser comes from FuncoesDesktop, and its result is checked with
            // Funcoes.IsNull before anything else happens.
            string diretorio = FuncoesDesktop.SelecionarDiretorio();

            if (Funcoes.IsNull(diretorio))
                return;

            try
            {
                // The wait panel is shown on the UI thread before the backup moves to the thread
                // pool.
                PanelAguardar.Visibility = Visibility.Visible;
                PanelAguardar.SetarTexto("Fazendo Backup dos dados...");

                bool sucesso = false;

                // The backup runs off the UI thread so the window can keep painting the wait
                // panel. The await resumes on the UI thread, where the message box and panel can
                // be touched.
                await Task.Run(() =>
                {
                    string destino = string.Empty;

                    // Conexao.Backup is static and takes the connection's Configuracao. The
                    // instance supplies that configuration and is disposed once the backup
                    // returns.
                    using (Conexao conn = new Conexao())
                    {
                        // sucesso is captured by the lambda, written on the worker and read after
                        // the await; waiting for the task to finish makes that write visible here.
                        sucesso = Conexao.Backup(conn.Configuracao, diretorio, ref destino);
                    }
                });

                // A false result shows a warning. Exceptions take the catch path and show an
                // exclamation message instead.
                LorlarenMessageBox.LorlarenBox.Show(sucesso ? $"Processo finalizado. Confira o tamanho do arquivo e o arquivo de Log para sua segurança."
                     : "Falha ao fazer backup, consulte os logs", "Backup dos dados", MessageBoxButton.OK, sucesso ? MessageBoxImage.Information : MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                LorlarenMessageBox.LorlarenBox.Show(ex.Message, "Falha ao fazer backup", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            finally
            {
                // Collapses the wait panel on every path once a directory was chosen.
                PanelAguardar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Logoff is refused while more than one tab is open; a single remaining tab is allowed.
        /// After logoff, a modal login window blocks here, and then permissions are drawn again for
        /// whatever session it leaves.
        /// </summary>
        private void MenuLogout_Click(object sender, RoutedEventArgs e)
        {
            // Items.Count counts every tab in the PantherTabs tab control.
            if (PantherTabs.Instancia.tabControl.Items.Count > 1)
            {
                LorlarenMessageBox.LorlarenBox.Show("Feche todas as abas abertas para fazer logoff", "A operação não pode ser realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Sessao.Logoff();

            // ShowDialog blocks this handler until the login window closes; the polling loops keep
            // running on their own threads in the meantime.
            Login_Window login = new Login_Window();
            login.ShowDialog();

            // DesenharTela reads Sessao.Current.Acesso.Usuario, so it needs the login dialog to
            // have left an active session. Module menu visibility is updated separately by the
            // 3-second loop.
            DesenharTela();
        }

        private void ToogleModoEscuro_IsCheckedChanged(object sender, EventArgs e)
        {
            bool modoEscuro = false;

            ConfiguracaoLocal.Current.ConfiguracaoVisual.ModoEscuro = modoEscuro;

            FuncoesDesktop.AplicarVisual();
        }

        private void MenuRelatorioAdministrativo_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(RelatorioAdministrativo_Window));
        }

        /// <summary>
        /// Applies permissions to the main menu and then to the home-screen shortcut buttons. Each
        /// menu button's IsEnabled is the result of Sessao.Current.PermiteAcessos for the routine
        /// codes listed, each cast from RotinaDesktop to int. It runs only from OnInitialized and
        /// after logout. Permission changes show up on the next run, unlike module visibility,
        /// which the 3-second loop refreshes.
        /// </summary>
        void DesenharTela()
        {
            // ----------------------------------------
            // Modulo Administrativo
            BtnMenuPessoa.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.PessoaListagemInserir,
                                            (int)RotinaDesktop.PessoaListagemAlterar, (int)RotinaDesktop.PessoaListagemExcluir, (int)RotinaDesktop.PessoaListagemImportar);

            // The administrative block checks the usual Inserir, Alterar, Excluir and Importar
            // routines of each listing together.
            BtnGrupoPessoas.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.PessoaGrupoListagemInserir,
                                            (int)RotinaDesktop.PessoaGrupoListagemAlterar, (int)RotinaDesktop.PessoaGrupoListagemExcluir, (int)RotinaDesktop.PessoaGrupoListagemImportar);

            BtnCidades.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.CidadeListagemInserir,
                                            (int)RotinaDesktop.CidadeListagemAlterar, (int)RotinaDesktop.CidadeListagemExcluir, (int)RotinaDesktop.CidadeListagemImportar);
            BtnIndicacao.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.IndicacaoListagemInserir,
                (int)RotinaDesktop.IndicacaoListagemAlterar, (int)RotinaDesktop.IndicacaoListagemExcluir, (int)RotinaDesktop.IndicacaoListagemImportar);

            BtnMenuProduto.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.ProdutoListagemInserir,
                                            (int)RotinaDesktop.ProdutoListagemAlterar, (int)RotinaDesktop.ProdutoListagemExcluir, (int)RotinaDesktop.ProdutoListagemImportar,
                                            (int)RotinaDesktop.ProdutoListagemTabelaPreco);

            BtnMenuGrupoProduto.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.ProdutoGrupoInserir,
                                            (int)RotinaDesktop.ProdutoGrupoAlterar, (int)RotinaDesktop.ProdutoGrupoExcluir, (int)RotinaDesktop.ProdutoGrupoImportar);

            BtnMenuMarca.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.MarcaListagemInserir,
                                            (int)RotinaDesktop.MarcaListagemAlterar, (int)RotinaDesktop.MarcaListagemExcluir, (int)RotinaDesktop.MarcaListagemImportar);

            BtnMenuDepartamento.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DepartamentoListagemInserir,
                                            (int)RotinaDesktop.DepartamentoListagemAlterar, (int)RotinaDesktop.DepartamentoListagemExcluir, (int)RotinaDesktop.DepartamentoListagemImportar);

            BtnMenuSimilaridade.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.SimilaridadeListagemInserir,
                                            (int)RotinaDesktop.SimilaridadeListagemAlterar, (int)RotinaDesktop.SimilaridadeListagemExcluir, (int)RotinaDesktop.SimilaridadeListagemImportar);

            BtnMenuUnidadeMedida.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.UnidadeMedidaListagemInserir,
                                            (int)RotinaDesktop.UnidadeMedidaListagemAlterar, (int)RotinaDesktop.UnidadeMedidaListagemExcluir, (int)RotinaDesktop.UnidadeMedidaListagemImportar);

            // Single-code checks like this one gate tools that have one routine code rather than
            // an insert, change and delete set.
            BtnMenuAlteracaoEmMassa.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.ProdutoAlteracaoMassa);

            BtnMenuPromocaoProduto.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.PromocaoListagemInserir, (int)RotinaDesktop.PromocaoListagemAlterar, (int)RotinaDesktop.PromocaoListagemExcluir
                , (int)RotinaDesktop.PromocaoListagemAlterarEmMassa);

            BtnMenuTintaSherwinWilliams.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.SherwinWilliamsListagem);

            // The sample tools each check their own routine code, one or two per button.
            BtnMenuControleAmostra.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.ControleAmostraListagem);
            BtnMenuOcorrenciaAmostra.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.OcorrenciaAmostraListagem);
            BtnMenuAmostraEntrada.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.AmostraListagemInserir);
            BtnMenuAmostraTransferencia.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.AmostraTransferenciaInserir, (int)RotinaDesktop.AmostraTransferenciaListagem);

            BtnMenuVeiculo.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.VeiculoListagemInserir, (int)RotinaDesktop.VeiculoListagemAlterar,
                (int)RotinaDesktop.VeiculoListagemExcluir, (int)RotinaDesktop.EmpresaListagemImportar);

            BtnMenuFormaCobranca.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.FormaCobrancaListagemInserir,
                                            (int)RotinaDesktop.FormaCobrancaListagemAlterar, (int)RotinaDesktop.FormaCobrancaListagemExcluir, (int)RotinaDesktop.FormaCobrancaListagemImportar);

            BtnMenuCondicaoPagamento.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.CondicaoPagamentoListagemInserir,
                                            (int)RotinaDesktop.CondicaoPagamentoListagemAlterar, (int)RotinaDesktop.CondicaoPagamentoListagemExcluir, (int)RotinaDesktop.CondicaoPagamentoListagemImportar);

            BtnMenuCentroCusto.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.CentroCustoListagemInserir,
                                            (int)RotinaDesktop.CentroCustoListagemAlterar, (int)RotinaDesktop.CentroCustoListagemExcluir, (int)RotinaDesktop.CentroCustoListagemImportar);

            BtnMenuPlanoContas.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.PlanoContaListagemInserir, (int)RotinaDesktop.PlanoContaListagemAlterar,
                                            (int)RotinaDesktop.PlanoContaListagemExcluir, (int)RotinaDesktop.PlanoContaListagemImportar);

            BtnMenuAdquirente.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.AdquirenteListagemInserir,
                                            (int)RotinaDesktop.AdquirenteListagemAlterar, (int)RotinaDesktop.AdquirenteListagemExcluir);

            BtnMenuContaCaixa.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.ContaBancariaListagemInserir,
                                            (int)RotinaDesktop.ContaBancariaListagemAlterar, (int)RotinaDesktop.ContaBancariaListagemExcluir);

            // The receivables menu passes eight Fatura routines; the payables menu below uses six
            // from the CompraFatura family.
            BtnMenuReceber.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.FaturaListagemInserir,
                                            (int)RotinaDesktop.FaturaListagemAlterar, (int)RotinaDesktop.FaturaListagemCancelar, (int)RotinaDesktop.FaturaListagemImprimir,
                                            (int)RotinaDesktop.FaturaListagemExcluir, (int)RotinaDesktop.FaturaListagemBoleto, (int)RotinaDesktop.FaturaListagemRenegociar, (int)RotinaDesktop.FaturaListagemEmailRetorno);

            BtnMenuPagar.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.CompraFaturaListagemInserir,
                                            (int)RotinaDesktop.CompraFaturaListagemAlterar, (int)RotinaDesktop.CompraFaturaListagemCancelar, (int)RotinaDesktop.CompraFaturaListagemImprimir,
                                            (int)RotinaDesktop.CompraFaturaListagemExcluir, (int)RotinaDesktop.CompraFaturaListagemRenegociar);

            BtnMenuAdquirenteMovimentacao.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.AdquirenteMovimentacaoInserir,
                                            (int)RotinaDesktop.AdquirenteMovimentacaoAlterar, (int)RotinaDesktop.AdquirenteMovimentacaoExcluir,
                                            (int)RotinaDesktop.AdquirenteMovimentacaoImprimir, (int)RotinaDesktop.AdquirenteMovimentacaoExcluir, (int)RotinaDesktop.AdquirenteMovimentacaoReapresentar);

            // Account movement is enabled for every user without a permission check, and its
            // home-screen button copies this value below.
            BtnMenuContaMovimentacao.IsEnabled = true;

            BtnMenuCheque.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.ContaChequeMovimentacaoInserir, (int)RotinaDesktop.ContaChequeMovimentacaoAlterar, (int)RotinaDesktop.ContaChequeMovimentacaoExcluir,
                                            (int)RotinaDesktop.ContaChequeMovimentacaoReapresentar, (int)RotinaDesktop.ContaChequeMovimentacaoDevolver, (int)RotinaDesktop.ContaChequeMovimentacaoCompensar,
                                            (int)RotinaDesktop.ContaChequeMovimentacaoCancelar, (int)RotinaDesktop.ContaChequeMovimentacaoImprimir, (int)RotinaDesktop.ContaChequeMovimentacaoImportar,
                                            (int)RotinaDesktop.ContaChequeMovimentacaoHistorico);

            BtnMenuPessoaComissao.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.PessoaComissaoListagemInserir, (int)RotinaDesktop.PessoaComissaoListagemAlterar,
                                            (int)RotinaDesktop.PessoaComissaoListagemExcluir, (int)RotinaDesktop.PessoaComissaoListagemReverter, (int)RotinaDesktop.PessoaComissaoListagemTitulo);
            // A second commission menu entry mirrors the first, so this line must stay after the
            // one that sets BtnMenuPessoaComissao.
            BtnMenuPessoaComissao2.IsEnabled = BtnMenuPessoaComissao.IsEnabled;

            // ----------------------------------------
            // Modulo Fiscal
            BtnMenuNaturezaOperacao.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.NaturezaOperacaoListagemInserir,
                                            (int)RotinaDesktop.NaturezaOperacaoListagemAlterar, (int)RotinaDesktop.NaturezaOperacaoListagemExcluir, (int)RotinaDesktop.NaturezaOperacaoListagemImportar);

            BtnMenuTabelasFiscais.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.TabelaFiscalListagemInserir,
                                            (int)RotinaDesktop.TabelaFiscalListagemAlterar, (int)RotinaDesktop.TabelaFiscalListagemExcluir, (int)RotinaDesktop.TabelaFiscalListagemImportar);

            // The NCM and CEST tables are gated only by their Alterar routine.
            BtnMenuTabelaNCM.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.TabelaNcmListagemAlterar);
            BtnMenuTabelaCEST.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.TabelaCestListagemAlterar);

            BtnMenuAjustarNumeracao.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DfeNumeracaoListagem, (int)RotinaDesktop.TabelaNcmListagemAlterar);

            BtnSpedConversao.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.TabelaSpedConversaoListagemInserir, (int)RotinaDesktop.TabelaSpedConversaoListagemAlterar,
                                            (int)RotinaDesktop.TabelaSpedConversaoListagemExcluir);

            BtnSpedEquivalencia.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.TabelaSpedEquivalenciaListagemInserir, (int)RotinaDesktop.TabelaSpedEquivalenciaListagemAlterar,
                                            (int)RotinaDesktop.TabelaSpedEquivalenciaListagemExcluir);


            // The CFOP menu uses the TabelasFiscais routine family, distinct from the TabelaFiscal
            // family used for BtnMenuTabelasFiscais above.
            BtnMenuTabelaCFOP.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.TabelasFiscaisListagemInserir,
                                        (int)RotinaDesktop.TabelasFiscaisListagemAlterar, (int)RotinaDesktop.TabelasFiscaisListagemExcluir, (int)RotinaDesktop.TabelasFiscaisListagemImportar);

            BtnMenuGerenciarDFes.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DfeSaidaListagem, (int)RotinaDesktop.DfeSaidaListagemConsultar,
                                            (int)RotinaDesktop.DfeSaidaListagemProcessar, (int)RotinaDesktop.DfeSaidaListagemCancelar, (int)RotinaDesktop.DfeSaidaListagemCartaCorrecao, (int)RotinaDesktop.DfeSaidaListagemExcluir, (int)RotinaDesktop.DfeSaidaListagemInserir);

            BtnMenuDfeInutilizacao.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DfeInutilizacaoListagem, (int)RotinaDesktop.DfeInutilizacaoListagemInserir);
            // The standalone DFe entry mirrors the manage-DFes state, which has to be computed on
            // the line above first.
            BtnMenuDfeAvulso.IsEnabled = BtnMenuGerenciarDFes.IsEnabled;
            // The fiscal bookkeeping menu is gated by DfeListagemTela alone.
            BtnMenuEscrituracaoFiscal.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DfeListagemTela);

            // ----------------------------------------
            // Modulo Comercial - Compra
            BtnMenuProdutosVendidos.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.VendaListagemItem);

            // The purchase order menu passes six Compra routines, including
            // CompraListagemFinalizar.
            BtnMenuPedidoCompra.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.CompraListagem, (int)RotinaDesktop.CompraListagemInserir,
                                            (int)RotinaDesktop.CompraListagemAlterar, (int)RotinaDesktop.CompraListagemExcluir, (int)RotinaDesktop.CompraListagemFinalizar, (int)RotinaDesktop.CompraListagemListar);

            BtnMenuDevolucaoFornecedor.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DevolucaoFornecedorListagem,
                                            (int)RotinaDesktop.DevolucaoFornecedorListagemInserir, (int)RotinaDesktop.DevolucaoFornecedorListagemAlterar, (int)RotinaDesktop.DevolucaoFornecedorListagemExcluir);
            // The supplier-return search entry passes only the listing routine; the main entry
            // above passes the listing routine together with insert, change and delete.
            BtnMenuDevolucaoFornecedorPesquisa.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DevolucaoFornecedorListagem);


            BtnMenuDFeEntradaConsultaEntradas.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DfeEntradaListagemTela, (int)RotinaDesktop.DfeEntradaListagemConsultar,
                                            (int)RotinaDesktop.DfeEntradaListagemProcessar);

            BtnMenuConsultarNsus.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DfeEntradaListagemInserir, (int)RotinaDesktop.DfeEntradaListagemCancelar, (int)RotinaDesktop.DfeEntradaListagemNsu);
            // Manual entry combines DfeEntrada routines with CompraFaturaListagemInserir from the
            // payables family.
            BtnMenuEntradaManual.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DfeEntradaListagemTela, (int)RotinaDesktop.DfeEntradaListagemProcessar, (int)RotinaDesktop.DfeEntradaListagemConsultar, (int)RotinaDesktop.CompraFaturaListagemInserir);
            BtnMenuConhecimentoTransporte.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.ConhecimentoListagem, (int)RotinaDesktop.ConhecimentoListagemInserir, (int)RotinaDesktop.ConhecimentoListagemAlterar,
                (int)RotinaDesktop.ConhecimentoListagemImportar);
            // The stock-entry menu has a single routine, DfeEntradaListagemInserirDFeEstoque.
            BtnMenuEntradaEstoque.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DfeEntradaListagemInserirDFeEstoque);
            // ----------------------------------------
            // Modulo Comercial - Venda
            BtnMenuVender.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.VendaListagemTela, (int)RotinaDesktop.VendaListagemInserir,
                                    (int)RotinaDesktop.VendaListagemAlterar, (int)RotinaDesktop.VendaListagemPermutar, (int)RotinaDesktop.VendaListagemCancelar,
                                    (int)RotinaDesktop.VendaListagemAutorizar, (int)RotinaDesktop.VendaListagemEmitir, (int)RotinaDesktop.VendaListagemExcluir,
                                    (int)RotinaDesktop.VendaListagemComissao, (int)RotinaDesktop.VendaListagemImprimir);

            // The returns menu passes six Devolucao routines, from the screen itself to Emitir.
            BtnMenuDevolver.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DevolucaoListagemTela, (int)RotinaDesktop.DevolucaoListagemInserir,
                                    (int)RotinaDesktop.DevolucaoListagemAlterar, (int)RotinaDesktop.DevolucaoListagemAutorizar, (int)RotinaDesktop.DevolucaoListagemCancelar,
                                    (int)RotinaDesktop.DevolucaoListagemEmitir);

            BtnMenuBonificacao.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.BonificacaoListagemInserir, (int)RotinaDesktop.BonificacaoListagemAlterar,
                                    (int)RotinaDesktop.BonificacaoListagemExcluir, (int)RotinaDesktop.BonificacaoListagemPermutar, (int)RotinaDesktop.BonificacaoListagemCancelar);

            BtnMenuRomaneio.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.RomaneioEntregaListagem, (int)RotinaDesktop.RomaneioEntregaInserir,
                                        (int)RotinaDesktop.RomaneioEntregaListagemAlterar, (int)RotinaDesktop.RomaneioEntregaListagemExcluir,
                                        (int)RotinaDesktop.RomaneioEntregaImprimir, (int)RotinaDesktop.RomaneioEntregaListagemEncerrar, (int)RotinaDesktop.RomaneioEntregaListagemCheque,
                                        (int)RotinaDesktop.RomaneioEntregaListagemReabrir);

            BtnMenuOcorrencia.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.OcorrenciaListagem, (int)RotinaDesktop.OcorrenciaListagemInserir,
                                        (int)RotinaDesktop.OcorrenciaListagemAlterar, (int)RotinaDesktop.OcorrenciaListagemImprimir, (int)RotinaDesktop.OcorrenciaListagemAlterarRomaneio,
                                        (int)RotinaDesktop.OcorrenciaListagemExcluir, (int)RotinaDesktop.OcorrenciaListagemEncerrar);

            BtnMenuCrmTipo.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.CrmTipoListagem, (int)RotinaDesktop.CrmTipoListagemInserir, (int)RotinaDesktop.CrmTipoListagemAlterar);
            BtnMenuCrm.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.CrmListagem, (int)RotinaDesktop.CrmListagemInserir, (int)RotinaDesktop.CrmListagemAlterar,
                                     (int)RotinaDesktop.CrmListagemConcluir, (int)RotinaDesktop.CrmListagemCancelar, (int)RotinaDesktop.CrmListagemAgenda, (int)RotinaDesktop.CrmListagemExcluir,
                                     (int)RotinaDesktop.CrmListagemReabrir, (int)RotinaDesktop.CrmListagemSituacao);

            BtnMenuObra.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.ObraListagem, (int)RotinaDesktop.ObraListagemInserir,
                                        (int)RotinaDesktop.ObraListagemAlterar);


            // ----------------------------------------
            // Modulo Comercial - Estoque
            BtnMenuDeposito.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.DepositoListagem, (int)RotinaDesktop.DepositoListagemInserir,
                                            (int)RotinaDesktop.DepositoListagemAlterar, (int)RotinaDesktop.DepositoListagemExcluir, (int)RotinaDesktop.DepositoListagemImportar);

            // Stock block: each menu is gated by its own routine family, most with a listing
            // routine plus insert and change.
            BtnMenuInventario.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.InventarioListagem, (int)RotinaDesktop.InventarioListagemInserir,
                                            (int)RotinaDesktop.InventarioListagemAlterar);

            BtnMenuEstoqueContagem.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.EstoqueContagemInserir, (int)RotinaDesktop.EstoqueContagemAlterar,
                                            (int)RotinaDesktop.EstoqueContagemListagem);

            BtnMenuEstoqueTransferencia.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.EstoqueTransferenciaInserir, (int)RotinaDesktop.EstoqueTransferenciaAlterar,
                                             (int)RotinaDesktop.EstoqueTransferenciaListagem, (int)RotinaDesktop.EstoqueTransferenciaConfirmar, (int)RotinaDesktop.EstoqueTransferenciaParcial);

            BtnMenuSac.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.SacCadastroCadastrar, (int)RotinaDesktop.SacCadastroAlterar,
                                    (int)RotinaDesktop.SacCadastroCancelar);

            BtnMenuItensAbaixoEstoqueMinimo.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.EstoqueItensAbaixoMinimoListagem);


            BtnMenuSugestaoCompra.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.EstoqueSugestaoCompraListagem);

            // ----------------------------------------
            // Modulo Gerencial

            BtnMenuDashboard.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.Dashboard);
            BtnMenuHistoricoLogs.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.LogVisualizar);
            // The notification centre also accepts the routines for ignoring and reverting pending
            // items alongside the screen routine.
            BtnMenuCentralNotificacao.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.NotificacaoCentralTela,
                (int)RotinaDesktop.NotificacaoCentralIgnorarPendencia, (int)RotinaDesktop.NotificacaoCentralReverterPendencia);

            // ----------------------------------------
            // Modulo Configuração
            BtnMenuEmpresaSistema.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.EmpresaListagemInserir, (int)RotinaDesktop.EmpresaListagemAlterar,
                                            (int)RotinaDesktop.EmpresaListagemExcluir, (int)RotinaDesktop.EmpresaListagemImportar);
            // The user menu includes the permissions-editing routine UsuarioListagemPermissoes.
            BtnMenuUsuarioSistema.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.UsuarioListagemInserir, (int)RotinaDesktop.UsuarioListagemAlterar,
                                            (int)RotinaDesktop.UsuarioListagemExcluir, (int)RotinaDesktop.UsuarioListagemPermissoes);
            BtnMenuConfiguracoesGerais.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.ConfiguracaoListagem);
            // Local configuration has its own routine, separate from the general configuration
            // one.
            BtnMenuConfiguracaoLocal.IsEnabled = Sessao.Current.PermiteAcessos((int)RotinaDesktop.ConfiguracaoListagemLocal);

            // ----------------------------------------
            // Menus ocultos
            BtnPessoa.IsEnabled = BtnMenuPessoa.IsEnabled;
            // Home-screen shortcuts copy the enabled state of their menu counterparts, so this
            // block must come after every menu assignment above. If it were moved earlier, it
            // would copy values from the previous run or from the XAML defaults.
            BtnProduto.IsEnabled = BtnMenuProduto.IsEnabled;
            BtnReceber.IsEnabled = BtnMenuReceber.IsEnabled;
            BtnPagar.IsEnabled = BtnMenuPagar.IsEnabled;
            BtnContaMovimentacao.IsEnabled = BtnMenuContaMovimentacao.IsEnabled;
            BtnAdquirenteMovimentacao.IsEnabled = BtnMenuAdquirenteMovimentacao.IsEnabled;
            BtnCheque.IsEnabled = BtnMenuCheque.IsEnabled;
            BtnGerenciarDFes.IsEnabled = BtnMenuGerenciarDFes.IsEnabled;
            BtnDfeAvulso.IsEnabled = BtnMenuDfeAvulso.IsEnabled;
            BtnPedidoCompra.IsEnabled = BtnMenuPedidoCompra.IsEnabled;
            // Not every pairing matches by name: the NSU shortcut follows BtnMenuConsultarNsus,
            // the items-sold shortcut follows BtnMenuProdutosVendidos, and the sample shortcut
            // follows BtnMenuControleAmostra.
            BtnDFeEntradaConsultaNsu.IsEnabled = BtnMenuConsultarNsus.IsEnabled;
            BtnEntradaManual.IsEnabled = BtnMenuEntradaManual.IsEnabled;
            BtnEntradaEstoque.IsEnabled = BtnMenuEntradaEstoque.IsEnabled;
            BtnVenda.IsEnabled = BtnMenuVender.IsEnabled;
            BtnDevolucao.IsEnabled = BtnMenuDevolver.IsEnabled;
            BtnRomaneio.IsEnabled = BtnMenuRomaneio.IsEnabled;
            BtnOcorrencia.IsEnabled = BtnMenuOcorrencia.IsEnabled;
            BtnItensVendidos.IsEnabled = BtnMenuProdutosVendidos.IsEnabled;
            BtnSac.IsEnabled = BtnMenuSac.IsEnabled;
            BtnBonificacao.IsEnabled = BtnMenuBonificacao.IsEnabled;
            BtnCrm.IsEnabled = BtnMenuCrm.IsEnabled;
            BtnAmostraControle.IsEnabled = BtnMenuControleAmostra.IsEnabled;


            #region Botões da Tela Inicial

            // A null BotoesDesktop is replaced by an empty array and written back on the session's
            // user, so later readers see an empty array. With no codes, every shortcut below is
            // collapsed.
            Sessao.Current.Acesso.Usuario.BotoesDesktop = Sessao.Current.Acesso.Usuario.BotoesDesktop ?? new int[] { };

            // Visibility comes only from the user's chosen codes and enablement only from
            // permissions, so a shortcut can be visible yet disabled. Contains here is the LINQ
            // extension over int[], which scans the array.
            var codigosBotoesTelaInicial = Sessao.Current.Acesso.Usuario.BotoesDesktop;
            BtnPessoa.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoPessoa) ? Visibility.Visible : Visibility.Collapsed;
            BtnProduto.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoProduto) ? Visibility.Visible : Visibility.Collapsed;
            BtnReceber.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoContaAReceber) ? Visibility.Visible : Visibility.Collapsed;
            BtnPagar.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoContaAPagar) ? Visibility.Visible : Visibility.Collapsed;
            BtnContaMovimentacao.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoContaMovimentacaoBancaria) ? Visibility.Visible : Visibility.Collapsed;
            BtnAdquirenteMovimentacao.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoAdquirenteMovimentacao) ? Visibility.Visible : Visibility.Collapsed;
            BtnCheque.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoContaChequeMovimentacao) ? Visibility.Visible : Visibility.Collapsed;
            BtnGerenciarDFes.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoDfeGerenciar) ? Visibility.Visible : Visibility.Collapsed;
            BtnDfeAvulso.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoDfeAvulso) ? Visibility.Visible : Visibility.Collapsed;
            BtnPedidoCompra.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoCompraPedidoCompra) ? Visibility.Visible : Visibility.Collapsed;
            BtnDFeEntradaConsultaNsu.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoDfeConsultarNSU) ? Visibility.Visible : Visibility.Collapsed;
            BtnEntradaManual.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoDfeEntradaManual) ? Visibility.Visible : Visibility.Collapsed;
            BtnEntradaEstoque.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoDfeEntradaEstoque) ? Visibility.Visible : Visibility.Collapsed;
            BtnVenda.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoVendaCadastro) ? Visibility.Visible : Visibility.Collapsed;
            BtnDevolucao.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoDevolucaoCadastro) ? Visibility.Visible : Visibility.Collapsed;
            BtnRomaneio.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoRomaneioEntregaListagem) ? Visibility.Visible : Visibility.Collapsed;
            BtnOcorrencia.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoOcorrenciaListagem) ? Visibility.Visible : Visibility.Collapsed;
            // The items-sold shortcut is shown for the code BotaoItensVolumeCadastro.
            BtnItensVendidos.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoItensVolumeCadastro) ? Visibility.Visible : Visibility.Collapsed;
            BtnSac.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoSacCadastro) ? Visibility.Visible : Visibility.Collapsed;
            BtnBonificacao.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoBonificacaoCadastro) ? Visibility.Visible : Visibility.Collapsed;
            // The CRM shortcut is shown for the code BotaoCrmAgenda.
            BtnCrm.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoCrmAgenda) ? Visibility.Visible : Visibility.Collapsed;
            BtnAmostraControle.Visibility = codigosBotoesTelaInicial.Contains((int)BotaoDesktop.BotaoAmostraControle) ? Visibility.Visible : Visibility.Collapsed;

            #endregion
        }

        /// <summary>
        /// Marks only items of type Notificacao for bulk reading through IsLendoProxy; Liberacao
        /// items are left untouched. ItemsSource must already hold the List&lt;Notificacao&gt; set
        /// by BtnNotificacao_Click. Before that it is null, and Where throws on a null source.
        /// </summary>
        private void BtnMarcarNotificacoes_Click(object sender, RoutedEventArgs e)
        {
            ((List<Notificacao>)ListaNotificacao.ItemsSource).Where(x => x.Tipo == NotificacaoTipo.Notificacao).ToList().ForEach(x => x.IsLendoProxy = true);
        }

        /// <summary>
        /// Clears the mark on every item whatever its type, including Liberacao items, which the
        /// marking handler never sets.
        /// </summary>
        private void BtnDesmarcarNotificacoes_Click(object sender, RoutedEventArgs e)
        {
            ((List<Notificacao>)ListaNotificacao.ItemsSource).ForEach(x => x.IsLendoProxy = false);
        }

        /// <summary>
        /// Bulk read: after confirmation, every marked Notificacao-type item gets a Lido history
        /// record and status Concluida in one transaction, and then the flyout list is reloaded.
        /// </summary>
        private void BtnLerNotificao_Click(object sender, RoutedEventArgs e)
        {
            // Only a No answer cancels; any other result goes ahead.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja marcar as notificações selecionadas como lidas?", "Ler notificações", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            // The query is deferred. It is evaluated by the foreach inside the delegate against
            // the list as it is then. The type filter keeps Liberacao items out even if they were
            // marked.
            var notificacoes = ((List<Notificacao>)ListaNotificacao.ItemsSource).Where(x => x.IsLendoProxy && x.Tipo == NotificacaoTipo.Notificacao);

            // The save runs through FuncoesDesktop.ExecuteSafe, and the reload below follows once
            // that call returns.
            FuncoesDesktop.ExecuteSafe(() =>
            {
                // One connection and one transaction cover the whole batch.
                using (Conexao conn = new Conexao())
                {
                    conn.StartTransaction();
                    // With no marked items the loop body never runs and Commit is called on an
                    // empty transaction.
                    foreach (var notificacao in notificacoes)
                    {
                        // The status is set before the history record is built. Both are saved on
                        // the same connection, history first, and Commit makes them permanent
                        // together.
                        notificacao.Status = StatusNotificacao.Concluida;

                        NotificacaoHistorico notificacaoHistorico = new NotificacaoHistorico()
                        {
                            Notificacao = notificacao,
                            Usuario = Sessao.Current.Acesso.Usuario,
                            Tipo = NotificacaoHistoricoTipo.Lido,
                            Observacao = "Lido (multiplos)"
                        };
                        // Each item gets its own history row with the fixed observation "Lido
                        // (multiplos)", whereas AcaoLiberacao stores the reason the user typed.
                        new NotificacaoHistoricoDal(conn).Salvar(notificacaoHistorico);
                        new NotificacaoDal(conn).Salvar(notificacao);
                    }                   
                    // Commit is called once after the loop, so an exception on any item means
                    // Commit is never reached for any of them.
                    conn.Commit();
                }
            });

            // Reloaded with CargaBusca.Grade, like BtnNotificacao_Click, so the flyout shows the
            // current query result. The badge count is not touched here and changes on the next
            // 5-second poll.
            List<Notificacao> lstNotificacoes;
            using (Conexao conn = new Conexao())
            {
                lstNotificacoes = new NotificacaoDal(conn).ListarPendencias(Sessao.Current.Acesso.Empresa, Sessao.Current.Acesso.Usuario,
                                CargaBusca.Grade);
            }
            // Replaces ItemsSource with another List<Notificacao>, keeping the concrete type that
            // the casts in these handlers need.
            ListaNotificacao.ItemsSource = lstNotificacoes;
        }
    }
}
