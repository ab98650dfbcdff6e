/*
 * Edits one Obra record in a window that runs either standalone or inside a PantherTabs tab,
 * binding it to an Obra_ViewModel that is created on initialization and seeded with the object in
 * PantherTabs.Instancia.LastTag. The view model raises events before and after each command and
 * when a command needs permission. Before a save, the window reduces phone numbers to digits;
 * after a command, it shows the failure message or closes once a save succeeds; on a permission
 * request, it blocks a worker while a child dialog is open. Buttons and F-keys open lookup windows
 * for Pessoa and Cidade and a phone dialog whose returned Tag feeds the Obra's phone list. Closing
 * uses Close() when AbaUuid is null and otherwise asks PantherTabs to close that tab.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using LorlarenMessageBox;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para ObraCadastro_Window.xaml
    /// </summary>
    public partial class ObraCadastro_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Shared between the permission wait loop and its dispatcher callback: reset to false
        /// before each notification, set to true once ChildLiberacao is seen closed.
        /// </summary>
        private bool FechouChildPermissao = false;
        public ObraCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handlers are attached before InicializarCommand runs, so events raised during
        /// initialization already reach this window; the cast of LastTag to Obra throws
        /// InvalidCastException if it holds another type, while a null LastTag passes through as
        /// null.
        /// </summary>
        public void OnInitialized(object sender, System.Windows.RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtNome);
            Obra_ViewModel contexto = new Obra_ViewModel();
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            contexto.AoSolicitarPermissaoComando += AoSolicitarPermissaoComando;
            DataContext = contexto;
            contexto.InicializarCommand.Execute((Obra)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled up front and set back to unhandled only in the final else,
            // so Escape, F5 and F7 stop here while other keys continue.
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (DataContext as Obra_ViewModel).SalvarCommand.Execute(null);
            }
            else if (e.Key == Key.F7)
            {
                // BtnTelefoneAdicionar is passed as sender, so F7 always takes the add path of the
                // shared handler, never the edit path.
                BtnTelefoneAdicionar_Click(BtnTelefoneAdicionar, e);
            }
            else
            { e.Handled = false; }
        }

        #region Aba
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }
        /// <summary>
        /// The sender must be an Obra_ViewModel or the cast throws; a failed, non-cancelled command
        /// shows RespostaComando, and a successful save closes the window or its tab.
        /// </summary>
        public void AoFecharUmaAba(object sender, System.EventArgs e)
        {
            Obra_ViewModel contexto = (Obra_ViewModel)sender;

            // Cancelled commands and successful ones skip the message; only a failure that was not
            // cancelled reports RespostaComando.
            if (contexto.ComandoCancelado == false && contexto.Sucesso == false)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado");
                return;
            }
            else if (contexto.ComandoExecutado == contexto.SalvarCommand && contexto.Sucesso)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        if (Funcoes.IsNull(AbaUuid))
                        {
                            Close();
                        }
                        else
                        {
                            PantherTabs.Instancia.FecharAba(AbaUuid);
                        }
                    }));
            }
        }
        #endregion

        /// <summary>
        /// For a save, every phone in ObraSelecionada.Telefones is rewritten in place through
        /// Funcoes.OnlyNumber; Dispatcher.Invoke blocks until that runs on the UI thread, so the
        /// numbers are changed before this handler returns.
        /// </summary>
        private void AntesExecutarComando(object sender, System.EventArgs e)
        {
            Obra_ViewModel contexto = (Obra_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        contexto.ObraSelecionada.Telefones.ForEach(_tel =>
                        {
                            _tel.Numero = Funcoes.OnlyNumber(_tel.Numero);
                        });
                    }));
            }
        }

        /// <summary>
        /// Runs after each command: a non-cancelled failure shows RespostaComando and leaves the
        /// window open, a successful save closes it on the UI thread at Background priority, and
        /// any other outcome does nothing.
        /// </summary>
        private void DepoisExecutarComando(object sender, System.EventArgs e)
        {
            Obra_ViewModel contexto = (Obra_ViewModel)sender;

            if (contexto.ComandoCancelado == false && contexto.Sucesso == false)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado");
                return;
            }
            else if (contexto.ComandoExecutado == contexto.SalvarCommand && contexto.Sucesso)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        if (Funcoes.IsNull(AbaUuid))
                        {
                            Close();
                        }
                        else
                        {
                            PantherTabs.Instancia.FecharAba(AbaUuid);
                        }
                    }));
            }
        }

        /// <summary>
        /// Inside FuncoesDesktop.ExecuteSafe, e must be a LorlarenAcessoEventArgs; each
        /// notification is handled in turn, and the loop moves on only after the child dialog for
        /// the current one has closed.
        /// </summary>
        private void AoSolicitarPermissaoComando(object sender, System.EventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(new Action(() =>
            {
                Obra_ViewModel contexto = (Obra_ViewModel)sender;
                LorlarenAcessoEventArgs args = (LorlarenAcessoEventArgs)e;
                
                for (int i = 0; i < args.Notificacoes.Count; i++)
                {
                    FechouChildPermissao = false;
                    Notificacao notificacao = args.Notificacoes[i];
                    using (Conexao conexao = new Conexao())
                    {
                        NotificacaoDal dal = new NotificacaoDal(conexao);
                        // The notification is reloaded by Id, so one that is no longer Pendente in
                        // the database is skipped without opening a dialog.
                        notificacao = dal.Carregar(notificacao.Id);
                    }
                    if (notificacao.Status == StatusNotificacao.Pendente)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                           new Action(() =>
                           {
                               // The child window's content and DataContext are hosted inside
                               // ChildLiberacao, which is made visible and opened on the UI
                               // thread.
                               NotificacaoSolicitarPermissao_Window childWin = new NotificacaoSolicitarPermissao_Window(notificacao);
                               ChildLiberacao.Visibility = System.Windows.Visibility.Visible;
                               ChildLiberacao.DataContext = childWin.DataContext;
                               ChildLiberacao.Content = childWin;
                               ChildLiberacao.IsOpen = true;
                           }));

                        System.Threading.Thread.Sleep(1000);

                        // Each pass blocks until the UI thread checks ChildLiberacao.IsOpen, and
                        // the loop ends only when it reads false, so the calling thread stays here
                        // for as long as the child is open.
                        while (!FechouChildPermissao)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() =>
                                {
                                    if (!ChildLiberacao.IsOpen)
                                    {
                                        FechouChildPermissao = true;
                                    }
                                }));
                        }
                    }
                }
            }));
        }

        private void BtnPessoa_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The list is restricted to Cliente and shown modally; a null Tag afterwards leaves
            // the current Pessoa unchanged.
            PessoaListagem_Window win = new PessoaListagem_Window();
            win._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
            win.ShowDialog();
            if (win.Tag != null)
            {
                (DataContext as Obra_ViewModel).ObraSelecionada.Pessoa = (Pessoa)win.Tag;
            }
        }

        private void BtnCidade_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CidadeListagem_Window win = new CidadeListagem_Window();
            win.ShowDialog();
            if (win.Tag != null)
            {
                // The city is reloaded by the Id of the list's selection, and the loaded object,
                // not the list's own instance, is assigned; Endereco must already be non-null.
                Cidade cidade = new Cidade();
                using (Conexao c = new Conexao())
                {
                    CidadeDal dal = new CidadeDal(c);
                    cidade = dal.Carregar((win.Tag as Cidade).Id);
                }
                (DataContext as Obra_ViewModel).ObraSelecionada.Endereco.Cidade = cidade;
            }
        }

        private void BtnCancelar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Answering No keeps the window open with its edits.
            if (LorlarenBox.Show("Deseja cancelar as alterações?", "Cancelar alterações", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid))
                {
                    Close();
                }
                else
                {
                    PantherTabs.Instancia.FecharAba(AbaUuid);
                }
            }
        }

        /// <summary>
        /// Shared by the add and edit buttons, with sender choosing the path; nothing happens while
        /// the view model IsBusy.
        /// </summary>
        private void BtnTelefoneAdicionar_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Obra_ViewModel contexto = (Obra_ViewModel)DataContext;
            if (contexto.IsBusy) { return; }

            ObraTelefone telefone = new ObraTelefone();

            if (sender == BtnTelefoneAlterar)
            {
                // Editing with no selection falls back to the first row; with an empty grid, the
                // next check returns.
                if (GradeTelefones.SelectedItem == null && GradeTelefones.Items.Count > 0) { GradeTelefones.SelectedItem = GradeTelefones.Items[0]; }

                if (GradeTelefones.SelectedItem == null) { return; }

                // The grid's own object goes to the dialog, so edits made there change that row
                // directly.
                telefone = (ObraTelefone)GradeTelefones.SelectedItem;
            }

            ObraTelefone_Window telefoneWindow = new ObraTelefone_Window();
            telefoneWindow.Tag = telefone ?? new ObraTelefone();
            telefoneWindow.ShowDialog();

            // A null Tag after the dialog ends the method without changing the list.
            if (telefoneWindow.Tag == null) { return; }

            ObraTelefone telefoneSalvo = (ObraTelefone)telefoneWindow.Tag;

            // Only a new phone with Id 0 is appended. An edited row or a non-zero Id is not added again.
            if (sender != BtnTelefoneAlterar && telefoneSalvo.Id == 0)
            {
                contexto.ObraSelecionada.Telefones.Add(telefoneSalvo);
            }

            // Telefones is a List, which raises no change notifications, so the grid is refreshed
            // by hand to show additions or edits.
            GradeTelefones.Items.Refresh();
        }

        /// <summary>
        /// After confirmation, removes the selected phone from ObraSelecionada.Telefones; nothing
        /// happens while busy or with no selection.
        /// </summary>
        private void BtnTelefoneExcluir_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Obra_ViewModel contexto = (Obra_ViewModel)DataContext;
            if (contexto.IsBusy) { return; }

            if (GradeTelefones.SelectedItem == null) { return; }            

            if (LorlarenBox.Show("Deseja remover este telefone?", "Remover Telefone", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
            {
                contexto.ObraSelecionada.Telefones.Remove((ObraTelefone)GradeTelefones.SelectedItem);
                GradeTelefones.Items.Refresh();
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            Obra_ViewModel contexto = (Obra_ViewModel)DataContext;

            // F3 opens the Pessoa or Cidade lookup only from TxtPessoa or TxtCidade; F2 runs
            // BuscaCepCommand from any box wired to this handler.
            if (e.Key == Key.F3)
            {
                if (sender == TxtPessoa) { BtnPessoa_Click(sender, e); }
                else if (sender == TxtCidade) { BtnCidade_Click(sender, e); }
            }
            else if (e.Key == Key.F2)
            {
                contexto.BuscaCepCommand.Execute(null);
            }
        }
    }
}
