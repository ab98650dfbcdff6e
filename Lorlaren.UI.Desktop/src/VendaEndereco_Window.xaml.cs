/*
 * Lets the user choose the ClienteEndereco and the Obra for a Venda passed in through Tag. On
 * initialization it creates a VendaEndereco_ViewModel, subscribes to its command-completed and
 * permission-request events, and runs InicializarCommand. DepoisExecutarComando then loads the
 * Obra and address lists on a worker thread and pushes them to the combos through the dispatcher.
 * Permission notifications appear one at a time in the ChildLiberacao overlay, with a worker loop
 * polling until each is closed. Lookup keys and buttons open listing dialogs, and choosing an
 * address can offer a switch to an Obra with the same CEP and number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using BoletoNetCore.Util;
using Lorlaren.Tools;
using MahApps.Metro.Controls;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using static LorlarenMessageBox.LorlarenBox;
using Clipboard = System.Windows.Clipboard;

namespace Lorlaren.UI.Desktop.Window
{

    public partial class VendaEndereco_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Shared between the waiting thread and the UI thread: reset to false before each
        /// notification and set to true by the dispatcher poll once ChildLiberacao is no longer
        /// open.
        /// </summary>
        bool FechouChildPermissao;

        public VendaEndereco_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The caller must put the Venda in Tag before this runs; it becomes the parameter of
        /// InicializarCommand.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
            var contexto = new VendaEndereco_ViewModel();
            DataContext = contexto;

            // Both handlers are attached before InicializarCommand executes, so its completion
            // already reaches DepoisExecutarComando.
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            contexto.AoSolicitarPermissaoComando += AoSolicitarPermissaoComando;

            contexto.InicializarCommand.Execute((Venda)Tag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Handles the notifications in order, so each one waits until the previous overlay has
        /// been closed.
        /// </summary>
        private void AoSolicitarPermissaoComando(object sender, EventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                VendaEndereco_ViewModel contexto = (VendaEndereco_ViewModel)sender;

                LorlarenAcessoEventArgs eventArgs = (LorlarenAcessoEventArgs)e;

                for (int i = 0; i < eventArgs.Notificacoes.Count; i++)
                {
                    FechouChildPermissao = false;
                    Notificacao notificacao = eventArgs.Notificacoes[i];

                    using (Conexao conexao = new Conexao())
                    {
                        // Reloads the notification by Id so the status check sees its current
                        // database state rather than the copy carried by the event.
                        notificacao = new NotificacaoDal(conexao).Carregar(notificacao.Id);
                    }

                    if (notificacao.Status == StatusNotificacao.Pendente)
                    {
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            var NovaAba = new NotificacaoSolicitarPermissao_Window(notificacao);


                            ChildLiberacao.Visibility = Visibility.Visible;
                            ChildLiberacao.DataContext = NovaAba.DataContext;
                            ChildLiberacao.Content = NovaAba;
                            ChildLiberacao.IsOpen = true;
                        }));

                        System.Threading.Thread.Sleep(1000);

                        // Busy-waits on this thread, sending an IsOpen check to the dispatcher on
                        // each pass, until the user closes the overlay; only then does the loop
                        // move to the next notification.
                        while (!FechouChildPermissao)
                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                           {
                               if (!ChildLiberacao.IsOpen)
                               {
                                   FechouChildPermissao = true;
                               }
                           }));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Branches on which command just finished; nothing runs when the view model reports the
        /// command as cancelled.
        /// </summary>
        private async void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (VendaEndereco_ViewModel)sender;

            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (contexto.ComandoExecutado == contexto.InicializarCommand)
            {
                contexto.IsBusy = true;

                // Database work runs on the thread pool, and every control update is sent back
                // through Dispatcher.Invoke.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    using (Conexao conexao = new Conexao())
                    {
                        // Starts with the client's own Obras; for any client other than the
                        // configured consumer client, the consumer's Obras are appended too, while
                        // the consumer client's list is loaded only once.
                        List<Obra> obras = new ObraDal(conexao).Listar(null, contexto.VendaSelecionada.Cliente, null, Sessao.Current.Acesso.Empresa, false);

                        if (contexto.VendaSelecionada.Cliente.Id != Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor.Id)
                        {
                            obras.AddRange(new ObraDal(conexao).Listar(null, Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor, null, Sessao.Current.Acesso.Empresa, false));
                        }

                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            // Clearing ItemsSource first makes the combo drop its old items before
                            // it binds the sorted copy.
                            ComboObra.ItemsSource = null;
                            ComboObra.ItemsSource = obras.OrderBy(x => x.Nome).ToList();
                        }));

                        // When the sale has no Obra yet, the company's default Obra is used.
                        contexto.VendaSelecionada.Obra = contexto.VendaSelecionada.Obra ?? Sessao.Current.Acesso.Empresa.Obra;

                        if (contexto.VendaSelecionada.Obra.Concluido)
                        {
                            LorlarenMessageBox.LorlarenBox.Show("A obra selecionada está concluída, selecione outra obra finalizar o processo", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning, null);
                            // This return leaves only the Task lambda, so the address combo stays
                            // unfilled, but IsBusy is still reset afterwards.
                            return;
                        }

                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => FuncoesDesktop.AtualizarElemento(ComboObra)));
                    }

                    using (Conexao conexao = new Conexao())
                    {
                        // Replaces any earlier address choice with an empty PessoaEndereco, so the
                        // user must pick an address again.
                        contexto.VendaSelecionada.ClienteEndereco = new PessoaEndereco();

                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            ComboEndereco.ItemsSource = null;

                            // Changes the client's own Enderecos list in place, dropping entries
                            // whose Endereco.MostraNaVenda is false before the list is bound.
                            contexto.VendaSelecionada.Cliente.Enderecos.RemoveAll(x => !x.Endereco.MostraNaVenda);

                            ComboEndereco.ItemsSource = contexto.VendaSelecionada.Cliente.Enderecos;
                            FuncoesDesktop.AtualizarElemento(ComboEndereco);
                        }));
                    }
                }
                );

                // IsBusy stays true until both combos are filled, so CmbEnderecoEntrega_Changed
                // ignores the selection events those updates raise.
                contexto.IsBusy = false;
            }
            else if (contexto.ComandoExecutado == contexto.ConcluirCommand)
            {
                // On failure the window stays open and shows the view model's RespostaComando.
                if (!contexto.Sucesso)
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    LorlarenMessageBox.LorlarenBox.Show("Endereço e obra selecionados com sucesso", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }));
            }
            else if (contexto.ComandoExecutado == contexto.BuscaCepCommand)
            {
                // When the CEP lookup returns a CrmIdProxy, the Crm's Obra is selected; if that
                // Obra is not in the combo, the company default is selected instead, and if
                // neither is found the selection becomes null.
                if (contexto.VendaEndereco.Endereco.CrmIdProxy > 0)
                {
                    long crmId = contexto.VendaEndereco.Endereco.CrmIdProxy.Value;
                    using (Conexao conexao = new Conexao())
                    {
                        Crm crm = new CrmDal(conexao).Carregar(crmId, CargaBusca.Completa);
                        // Reads the sorted List<Obra> that initialization assigned to ComboObra.
                        List<Obra> Obras = ComboObra.ItemsSource as List<Obra>;
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            ComboObra.SelectedItem = Obras.Find(x => x.Id == crm.Obra.Id) ?? Obras.Find(x => x.Id == Sessao.Current.Acesso.Empresa.Obra.Id);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// F3 works like the lookup button for the sending control, and F2 in TxtCep runs the CEP
        /// search; any other key has Handled set back to false so normal typing still works.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            VendaEndereco_ViewModel contexto = (VendaEndereco_ViewModel)this.DataContext;

            e.Handled = true;

            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
            }
            else if (e.Key == Key.F2 && sender == TxtCep)
            {
                contexto.BuscaCepCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// The sender decides which listing dialog opens. This window is hidden while the modal
        /// dialog is shown and restored afterwards, and a null Tag from the dialog leaves the
        /// current value unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            VendaEndereco_ViewModel contexto = (VendaEndereco_ViewModel)this.DataContext;
            // TxtCep opens the city listing here, the same dialog as the city controls.
            if (sender == TxtCep)
            {
                this.Visibility = Visibility.Hidden;
                CidadeListagem_Window child = new CidadeListagem_Window();
                child.ShowDialog();
                if (child.Tag != null)
                {
                    contexto.VendaEndereco.Endereco.Cidade = (Cidade)child.Tag;
                }

                this.Visibility = Visibility.Visible;
            }
            else if (sender == ComboObra)
            {
                this.Visibility = Visibility.Hidden;
                ObraListagem_Window child = new ObraListagem_Window();
                // Filters the Obra listing by the sale's client.
                child._FiltroPessoa = contexto.VendaSelecionada.Cliente;
                child.ShowDialog();
                if (child.Tag != null)
                {
                    contexto.VendaSelecionada.Obra = (Obra)child.Tag;
                }

                this.Visibility = Visibility.Visible;
            }
            else if (sender == TxtCidade || sender == BtnCidade)
            {
                CidadeListagem_Window child = new CidadeListagem_Window();
                this.Visibility = Visibility.Hidden;
                child.ShowDialog();
                if (child.Tag != null)
                {
                    contexto.VendaEndereco.Endereco.Cidade = (Cidade)child.Tag;
                }

                this.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Ignored while the combos are being filled. Finds the selected address by Id in the
        /// combo's list and, when it has both CEP and number, looks for an Obra at the same place.
        /// For example, CEPs "12345-678" and "12345678" match once OnlyNumber leaves only digits.
        /// </summary>
        private void CmbEnderecoEntrega_Changed(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (DataContext is VendaEndereco_ViewModel contexto)
            {
                if (contexto.IsBusy)
                {
                    return;
                }

                if (contexto.VendaSelecionada.ClienteEndereco != null)
                {
                    PessoaEndereco endereco = (ComboEndereco.ItemsSource as List<PessoaEndereco>).Find(x => x.Id == contexto.VendaSelecionada.ClienteEndereco.Id);

                    if (endereco == null)
                    {
                        // Skips the check when the selected Id is not in the bound list, such as
                        // the empty PessoaEndereco set during initialization.
                        return;
                    }

                    if (!endereco.Endereco.Cep.IsNullOrEmpty() && !endereco.Endereco.Numero.IsNullOrEmpty())
                    {
                        List<Obra> obras = ComboObra.ItemsSource as List<Obra>;

                        // Skips the check when the Obra combo is unbound or empty.
                        if ((obras?.Count ?? 0) > 0)
                        {
                            Obra obra = obras.Find(x => x.Endereco.Cep.OnlyNumber() == endereco.Endereco.Cep.OnlyNumber() && x.Endereco.Numero == endereco.Endereco.Numero);

                            if (obra != null)
                            {
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                                {
                                    // Asks only when the matching Obra differs from the current
                                    // one, and switches only after the user answers Yes.
                                    if (obra.Id != contexto.VendaSelecionada.Obra?.Id && LorlarenMessageBox.LorlarenBox.Show("Foi encontrada uma obra com o mesmo endereço. Deseja alterar a obra selecionada?", "Alterar Obra", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                    {
                                        ComboObra.SelectedItem = obras.Find(x => x.Id == obra.Id);
                                    }
                                }));
                            }
                        }
                    }
                }
            }
        }
    }
}
