using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para PessoaCadastro_Window.xam
    /// </summary>
    public partial class PessoaCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Quando true, significa que fechou a janela de liberação na mão, e nao foi pelo programa
        /// </summary>
        private bool FechouChildPermissao = false;

        private MahApps.Metro.SimpleChildWindow.ChildWindow _ChildWindow;

        public PessoaCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chamado quando a janela for iniciada, ou seja, depois do construtor.
        /// </summary>
        /// <param name="sender">Objeto móvel que estiver em uso.</param>
        /// <param name="e">Parâmetros do evento.</param>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            Pessoa_ViewModel contexto = new Pessoa_ViewModel();
            // Handlers are hooked up before InicializarCommand runs so the initialization step in
            // DepoisExecutarComando sees it.
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            contexto.AoSolicitarPermissaoComando += AoSolicitarPermissaoComando;
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
            // LastTag carries the Pessoa passed when this tab was opened and is cast straight to
            // Pessoa.
            Pessoa pessoaSelecionada = (Pessoa)PantherTabs.Instancia.LastTag;
            DataContext = contexto;
            contexto.InicializarCommand.Execute(pessoaSelecionada);
        }

        /// <summary>
        /// Evento chamado quando uma tecla de atalho for pressionada. 
        /// </summary>
        /// <param name="sender">Objeto que enviou o evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marked handled up front and set back to false only for keys not listed, so ordinary
            // typing still reaches the focused control.
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                (DataContext as Pessoa_ViewModel).SalvarCommand.Execute(null);
            }
            else if (e.Key == Key.Escape)
            {
                // Goes through the cancel button so the confirmation prompt is shown before
                // closing.
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F6)
            {
                // The Adicionar button is passed as sender so the shared handler opens in add
                // mode, not edit mode.
                BtnEnderecoAdicionar_Click(BtnEnderecoAdicionar, e);
            }
            else if (e.Key == Key.F7)
            {
                BtnTelefoneAdicionar_Click(BtnTelefoneAdicionar, e);
            }
            else if (e.SystemKey == Key.F10)
            {
                (FindResource("ListaUnidade") as System.Windows.Data.ObjectDataProvider).Refresh();
                // CancelEdit comes first because refreshing the items of a DataGrid that is still
                // in an edit transaction throws.
                GradeProduto.CancelEdit();
                GradeProduto.Items.Refresh();
            }
            else
                e.Handled = false;
        }

        private void AoSolicitarPermissaoComando(object sender, EventArgs e)
        {
            FuncoesDesktop.ExecuteSafe(() =>
            {
                Pessoa_ViewModel contexto = (Pessoa_ViewModel)sender;
                LorlarenAcessoEventArgs eventArgs = (LorlarenAcessoEventArgs)e;
                for (int i = 0; i < eventArgs.Notificacoes.Count; i++)
                {
                    // Reset for every notification; otherwise the flag left true by the previous
                    // one would end the wait at once.
                    FechouChildPermissao = false;
                    Notificacao noti = eventArgs.Notificacoes[i];
                    using (Conexao cnx = new Conexao())
                    {
                        // Reloads the notification so that one already answered elsewhere (status
                        // no longer Enviada) is skipped instead of asking the supervisor again.
                        noti = new NotificacaoDal(cnx).Carregar(noti.Id);
                    }
                    if (noti.Status == StatusNotificacao.Pendente)
                    {
                        // ChildLiberacao is a UI element, so it is filled and opened through the
                        // dispatcher rather than from the thread running this handler.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            NotificacaoSolicitarPermissao_Window janela = new NotificacaoSolicitarPermissao_Window(noti);
                            ChildLiberacao.Visibility = Visibility.Visible;
                            ChildLiberacao.DataContext = janela.DataContext;
                            ChildLiberacao.Content = janela;
                            ChildLiberacao.IsOpen = true;
                        }));

                        //Aguarda 1 segundinho para evitar que ele feche por si só sem dar tempo da janela ser desenhada na tela.
                        Thread.Sleep(1000);

                        // This loop blocks the calling thread until ChildLiberacao is closed, so
                        // notifications are shown one at a time, in list order, and the command
                        // only goes on after the last one is answered.
                        while (!FechouChildPermissao)
                        {
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                                if (!ChildLiberacao.IsOpen)
                                    FechouChildPermissao = true;
                            }));
                        }
                    }
                }
            });
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// Chamado quando uma aba tiver fechada alguma aba do PantherTabs.
        /// </summary>
        public void AoFecharUmaAba(object sender, System.EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
        }

        /// <summary>
        /// Antes de executar qualquer comando.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Pessoa_ViewModel contexto = (Pessoa_ViewModel)sender;
            if (contexto.ComandoExecutado == contexto.BuscarCnpjCommand)
            {
                // The Sefaz lookup only applies to a CNPJ, so for a natural person (CPF) the
                // command is cancelled; DepoisExecutarComando then returns without showing an
                // error.
                if (contexto.PessoaSelecionada.TipoPessoa == TipoPessoa.Fisica)
                    contexto.ComandoCancelado = true;
            }
            else if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // CNPJ/CPF, CEP and phone numbers are saved as digits only, e.g.
                    // "12.345.678/0001-90" becomes "12345678000190". InicializarCommand formats
                    // the document number again for display.
                    contexto.PessoaSelecionada.Cnpj = Funcoes.OnlyNumber(contexto.PessoaSelecionada.Cnpj);
                    contexto.PessoaSelecionada.Enderecos.ForEach((_end) => _end.Endereco.Cep = Funcoes.OnlyNumber(_end.Endereco.Cep));
                    contexto.PessoaSelecionada.Telefones.ForEach((_tel) => _tel.Numero = Funcoes.OnlyNumber(_tel.Numero));
                }));
            }
        }

        /// <summary>
        /// Evento executado depois de executar um comando.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Pessoa_ViewModel contexto = (Pessoa_ViewModel)sender;
            // A command cancelled in AntesExecutarComando is neither reported as a failure nor
            // processed.
            if (contexto.ComandoCancelado == true)
                return;
            if (contexto.Sucesso == false)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Falha ao executar comando", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (contexto.ComandoExecutado == contexto.BuscarCnpjCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    GradeEnderecos.Items.Refresh();
                    GradeTelefones.Items.Refresh();
                }));
            }
            else if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // With no AbaUuid the form was opened as a standalone window. The saved Pessoa
                    // goes in Tag so the caller can read it after ShowDialog, as the listing
                    // windows do here.
                    if (Funcoes.IsNull(AbaUuid))
                    {
                        System.Windows.Window win = this;
                        win.Tag = contexto.PessoaSelecionada;
                        win.Close();
                    }
                    else
                        PantherTabs.Instancia.FecharAba(AbaUuid);
                }));

                using (Conexao cnx = new Conexao())
                {
                    // After a customer is saved, a job site is offered only when none exists yet,
                    // pre-filled with a copy of the main address so later edits to either address
                    // stay separate.
                    if (contexto.PessoaSelecionada.IsCliente)
                    {
                        Obra obra = new Obra();
                        if (!new ObraDal(cnx).Listar(pessoa: contexto.PessoaSelecionada).Any())
                        {
                            PessoaEndereco pessoaEndereco = contexto.PessoaSelecionada.EnderecoPrincipal;
                            obra = new Obra()
                            {
                                Pessoa = contexto.PessoaSelecionada,
                                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                                Endereco = new Endereco()
                                {
                                    Logradouro = pessoaEndereco.Endereco.Logradouro,
                                    Numero = pessoaEndereco.Endereco.Numero,
                                    Complemento = pessoaEndereco.Endereco.Complemento,
                                    PontoReferencia = pessoaEndereco.Endereco.PontoReferencia,
                                    Cep = pessoaEndereco.Endereco.Cep,
                                    Bairro = pessoaEndereco.Endereco.Bairro,
                                    Cidade = pessoaEndereco.Endereco.Cidade
                                }
                            };

                            // The window or tab is already closed at this point, so the job-site
                            // form opens as a new tab of its own.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                                PantherTabs.Instancia.AbrirAba(typeof(ObraCadastro_Window), null, obra);
                            }));
                        }
                    }
                }

            }
            else if (contexto.ComandoExecutado == contexto.InicializarCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    // Setting IsChecked to false from the binding raises no Unchecked event when
                    // the box is already unchecked, so the tab's visibility is synced here by hand
                    // after loading.
                    ChbFornecedor_Checked(ChbFornecedor, null);
                }));
                // Stored values are digits only (see the save step), so they are formatted for
                // display here; stripping first keeps an already formatted value from being
                // formatted twice.
                contexto.PessoaSelecionada.Cnpj = Funcoes.FormatoCpfCnpj(Funcoes.OnlyNumber(contexto.PessoaSelecionada.Cnpj));
                contexto.CarregarUltimaAlteracaoCommand.Execute(null);
            }
        }

        /// <summary>
        /// Evento invocado quando um item é selecionado em um ComboBox.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Labels follow the person type; the F2 Sefaz hint is shown only for a legal entity,
            // the only case where the lookup runs.
            bool isJuridica = ((Pessoa_ViewModel)DataContext).PessoaSelecionada.TipoPessoa == TipoPessoa.Juridica;
            LblCnpj.Text = isJuridica ? "Cnpj (F2 - Buscar na Sefaz)" : "CPF";
            LblIe.Text = isJuridica ? "Incrição Estadual" : "RG";
            LblRazaoSocial.Text = isJuridica ? "Razão Social" : "Nome Completo";
            LblNomeFantasia.Text = isJuridica ? "Nome Fantasia" : "Nome Resumido";
        }

        /// <summary>
        /// Evento invocado quando é precisonado uma tecla de atalho dentro de uma TextBox.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The lookup fields are read-only, so Delete is the way to clear them. Indicacao has
            // no Delete case and is changed only through its search.
            if (e.Key == Key.Delete)
            {
                if (sender == TxtGrupo)
                    (DataContext as Pessoa_ViewModel).PessoaSelecionada.Grupo = null;
                else if (sender == TxtRepresentante)
                    (DataContext as Pessoa_ViewModel).PessoaSelecionada.Representante = null;
                else if (sender == TxtVendedor)
                    (DataContext as Pessoa_ViewModel).PessoaSelecionada.Vendedor = null;
            }
            else if (e.Key == Key.F3)
            {
                // F3 opens the same search as the field's button.
                if (sender == TxtGrupo)
                    BtnGrupo_Click(sender, e);
                else if (sender == TxtRepresentante)
                    BtnRepresentante_Click(sender, e);
                else if (sender == TxtVendedor)
                    BtnVendedor_Click(sender, e);
                else if (sender == TxtIndicacao)
                    BtnIndicacao_Click(sender, e);
            }
        }

        /// <summary>
        /// Evento invocado quando o botão Vendedor for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnVendedor_Click(object sender, RoutedEventArgs e)
        {
            PessoaListagem_Window janela = new PessoaListagem_Window();
            janela._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Vendedor;
            janela.ShowDialog();
            // A null Tag means the search was closed without a choice, and the current value is
            // kept.
            if (janela.Tag != null)
                (DataContext as Pessoa_ViewModel).PessoaSelecionada.Vendedor = (Pessoa)janela.Tag;
        }

        /// <summary>
        /// Evento invocado quando o botão Representante for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnRepresentante_Click(object sender, RoutedEventArgs e)
        {
            PessoaListagem_Window janela = new PessoaListagem_Window();
            janela._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Representante;
            janela.ShowDialog();
            if (janela.Tag != null)
                (DataContext as Pessoa_ViewModel).PessoaSelecionada.Representante = (Pessoa)janela.Tag;
        }

        /// <summary>
        /// Evento invocado quando o botão Grupo for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnGrupo_Click(object sender, RoutedEventArgs e)
        {
            GrupoPessoaListagem_Window janela = new GrupoPessoaListagem_Window();
            janela.ShowDialog();
            if (janela.Tag != null)
                (DataContext as Pessoa_ViewModel).PessoaSelecionada.Grupo = (GrupoPessoa)janela.Tag;
        }

        /// <summary>
        /// Evento invocado quando o botão de cancelar for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            if (LorlarenBox.Show("Deseja cancelar as alterações?", "Cancelar alterações", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                // With no AbaUuid the form is a standalone window; otherwise it is closed as a
                // tab.
                if (Funcoes.IsNull(AbaUuid))
                    this.Close();
                else
                    PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }

        /// <summary>
        /// Cria o filho da janela
        /// </summary>
        private void CreateChildWindow()
        {
            _ChildWindow = new MahApps.Metro.SimpleChildWindow.ChildWindow();
            (DataContext as Pessoa_ViewModel).TextoAguardar = "Aguardando...";
            _ChildWindow.IsOpenChanged += _ChildWindow_IsOpenChanged;
            _ChildWindow.Style = (Style)Application.Current.FindResource("StlChildWindow");
            _ChildWindow.SetValue(Grid.RowProperty, 0);
            // A span larger than the row count is clamped by the Grid, so the child covers every
            // row.
            _ChildWindow.SetValue(Grid.RowSpanProperty, int.MaxValue);
            if (!GradeContent.Children.Contains(_ChildWindow))
                GradeContent.Children.Add(_ChildWindow);
            (DataContext as Pessoa_ViewModel).IsBusy = true;
        }

        private void _ChildWindow_IsOpenChanged(object sender, RoutedEventArgs e)
        {
            if (!_ChildWindow.IsOpen)
            {
                // A new child is created for every edit, so the closed one is taken out of the
                // grid and dropped here.
                if (GradeContent.Children.Contains(_ChildWindow))
                    GradeContent.Children.Remove(_ChildWindow);
                _ChildWindow = null;
                GC.Collect();
                (DataContext as Pessoa_ViewModel).IsBusy = false;
                // Focus returns to the IE/RG field after the child closes.
                FuncoesDesktop.SetarFoco(TxtIe);
            }
        }

        /// <summary>
        /// Evento invocado quando o botão de adicionar endereco for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnEnderecoAdicionar_Click(object sender, RoutedEventArgs e)
        {
            if ((DataContext as Pessoa_ViewModel).IsBusy)
                return;
            // Adicionar and Alterar share this handler; the sender decides the mode. For Alterar,
            // the first row is used when none is selected, and nothing happens on an empty grid.
            if (sender == BtnEnderecoAlterar)
            {
                if (GradeEnderecos.SelectedItem == null && GradeEnderecos.Items.Count > 0)
                    GradeEnderecos.SelectedItem = GradeEnderecos.Items[0];
                if (GradeEnderecos.SelectedItem == null)
                    return;
            }
            // Edit mode works on a copy, so closing the child without confirming leaves the listed
            // address unchanged.
            EnderecoCadastro_Window enderecoWindow = new EnderecoCadastro_Window(sender == BtnEnderecoAlterar ? new Endereco((GradeEnderecos.SelectedItem as PessoaEndereco).Endereco) : null);
            (enderecoWindow.DataContext as Endereco_ViewModel).DepoisExecutarComando += Endereco_DepoisExecutarComando;
            CreateChildWindow();
            _ChildWindow.Title = "Endereço";
            _ChildWindow.Content = enderecoWindow;
            _ChildWindow.IsOpen = true;
        }

        /// <summary>
        /// Evento invocado quando o botão de remover endereco for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnEnderecoRemover_Click(object sender, RoutedEventArgs e)
        {
            if ((DataContext as Pessoa_ViewModel).IsBusy)
                return;
            if (GradeEnderecos.SelectedItem == null && GradeEnderecos.Items.Count > 0)
                GradeEnderecos.SelectedItem = GradeEnderecos.Items[0];
            if (GradeEnderecos.SelectedItem == null)
                return;
            // Removal asks for confirmation first; the first row is used when none is selected.
            if (LorlarenBox.Show("Deseja remover este endereço do cadastro?", "Remover endereço", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                (DataContext as Pessoa_ViewModel).PessoaSelecionada.Enderecos.Remove((PessoaEndereco)GradeEnderecos.SelectedItem);
                GradeEnderecos.Items.Refresh();
            }
        }

        /// <summary>
        /// Endereco_DepoisExecutarComando
        /// </summary>
        private void Endereco_DepoisExecutarComando(object sender, EventArgs e)
        {
            Endereco_ViewModel contexto = (Endereco_ViewModel)sender;
            if (contexto.Sucesso == false)
                return;
            if (contexto.ComandoExecutado == contexto.ConfirmarCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (contexto.Editando)
                    {
                        // The selected row is matched by reference. Only its Endereco is replaced,
                        // so the PessoaEndereco entry itself is kept.
                        int indexAlterado = (this.DataContext as Pessoa_ViewModel).PessoaSelecionada.Enderecos.FindIndex((PessoaEndereco end) => { return end == (PessoaEndereco)GradeEnderecos.SelectedItem; });
                        (this.DataContext as Pessoa_ViewModel).PessoaSelecionada.Enderecos[indexAlterado].Endereco = contexto.EnderecoSelecionado;
                    }
                    else
                        (this.DataContext as Pessoa_ViewModel).PessoaSelecionada.Enderecos.Add(new PessoaEndereco() { Endereco = contexto.EnderecoSelecionado });
                    // The lists are plain List<T> with no change notification, so every grid is
                    // refreshed by hand after a change.
                    GradeEnderecos.Items.Refresh();
                    _ChildWindow.IsOpen = false;
                }));
            }
        }

        /// <summary>
        /// Evento invocado quando o botão de adicionar telefone for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnTelefoneAdicionar_Click(object sender, RoutedEventArgs e)
        {
            if ((DataContext as Pessoa_ViewModel).IsBusy)
                return;
            if (sender == BtnTelefoneAlterar)
            {
                if (GradeTelefones.SelectedItem == null && GradeTelefones.Items.Count > 0)
                    GradeTelefones.SelectedItem = GradeTelefones.Items[0];
                if (GradeTelefones.SelectedItem == null)
                    return;
            }
            // The phone is edited on a clone, so cancelling leaves the original untouched.
            TelefoneCadastro_Window telefoneWindow = new TelefoneCadastro_Window((sender == BtnTelefoneAlterar) ? new Telefone().Clonar(GradeTelefones.SelectedItem as Telefone) : null);
            (telefoneWindow.DataContext as Telefone_ViewModel).DepoisExecutarComando += Telefone_DepoisExecutarComando;
            CreateChildWindow();
            _ChildWindow.Title = "Telefones";
            _ChildWindow.Content = telefoneWindow;
            _ChildWindow.IsOpen = true;
        }

        /// <summary>
        /// Evento invocado quando o botão de excluir telefone for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnTelefoneExcluir_Click(object sender, RoutedEventArgs e)
        {
            if ((DataContext as Pessoa_ViewModel).IsBusy)
                return;
            if (GradeTelefones.SelectedItem == null && GradeTelefones.Items.Count > 0)
                GradeTelefones.SelectedItem = GradeTelefones.Items[0];
            if (GradeTelefones.SelectedItem == null)
                return;
            if (LorlarenBox.Show("Deseja remover este telefone do cadastro?", "Remover telefone", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                (DataContext as Pessoa_ViewModel).PessoaSelecionada.Telefones.Remove((Telefone)GradeTelefones.SelectedItem);
                GradeTelefones.Items.Refresh();
            }
        }

        /// <summary>
        /// Telefone_DepoisExecutarComando.
        /// </summary>
        private void Telefone_DepoisExecutarComando(object sender, EventArgs e)
        {
            Telefone_ViewModel contexto = (Telefone_ViewModel)sender;
            if (contexto.Sucesso == false)
                return;
            if (contexto.ComandoExecutado == contexto.ConfirmarCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (contexto.Editando)
                    {
                        // The whole Telefone in the list is replaced by the confirmed copy,
                        // matched by reference to the selected row.
                        int indexAlterado = (this.DataContext as Pessoa_ViewModel).PessoaSelecionada.Telefones.FindIndex((Telefone tel) => { return tel == (Telefone)GradeTelefones.SelectedItem; });
                        (this.DataContext as Pessoa_ViewModel).PessoaSelecionada.Telefones[indexAlterado] = contexto.TelefoneSelecionado;
                    }
                    else
                        (this.DataContext as Pessoa_ViewModel).PessoaSelecionada.Telefones.Add(contexto.TelefoneSelecionado);
                    GradeTelefones.Items.Refresh();
                    _ChildWindow.IsOpen = false;
                }));
            }
        }

        /// <summary>
        /// Evento invocado quando o botão de adicionar produto for precionado para fornecedor.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnProdutoAdicionar_Click(object sender, RoutedEventArgs e)
        {
            ProdutoListagem_Window janela = new ProdutoListagem_Window();
            janela.ShowDialog();
            if (janela.Tag != null)
                (DataContext as Pessoa_ViewModel).PessoaSelecionada.ProdutosFornecidos.Add(new ProdutoFornecedor() { Produto = (Produto)janela.Tag, Fornecedor = (DataContext as Pessoa_ViewModel).PessoaSelecionada });
            GradeProduto.Items.Refresh();
        }

        /// <summary>
        /// Evento invocado quando o botão de excluir produto for precionado para fornecedor.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnProdutoExcluir_Click(object sender, RoutedEventArgs e)
        {
            // IndexOf gives -1 when no row is selected, and that ends the handler.
            int indexSelecionado = (DataContext as Pessoa_ViewModel).PessoaSelecionada.ProdutosFornecidos.IndexOf((ProdutoFornecedor)GradeProduto.SelectedItem);
            if (indexSelecionado == -1)
                return;
            if (LorlarenBox.Show("Deseja remover o registro selecionado?", "Remover", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                (DataContext as Pessoa_ViewModel).PessoaSelecionada.ProdutosFornecidos.RemoveAt(indexSelecionado);
            GradeProduto.Items.Refresh();
        }

        /// <summary>
        /// Evento invocado quando o ChbFornecedor é marcado ou desmarcado (ChbFornecedor_Checked/ChbFornecedor_Unchecked).
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void ChbFornecedor_Checked(object sender, RoutedEventArgs e)
        {
            // Hooked to both Checked and Unchecked, so the tab follows the checkbox either way.
            TabProdutosFornecidos.Visibility = (sender as CheckBox).IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Evento invocado quando o botão de Tirar Foto da Webcam for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnFotografar_Click(object sender, RoutedEventArgs e)
        {
            Pessoa_ViewModel contexto = (Pessoa_ViewModel)DataContext;
            Fotografar_Window janela = new Fotografar_Window();
            janela.ShowDialog();
            // A null Tag means no picture was taken.
            if (janela.Tag == null)
                return;
            contexto.PessoaSelecionada.Foto = new PessoaFoto() { PessoaId = contexto.PessoaSelecionada.Id, Foto = FuncoesDesktop.ImageToByte((Bitmap)janela.Tag) };
        }

        /// <summary>
        /// Evento invocado quando o botão de Alterar a Imagem/Foto do Cliente for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnFotografiaCarregar_Click(object sender, RoutedEventArgs e)
        {
            Pessoa_ViewModel contexto = (Pessoa_ViewModel)DataContext;
            string arquivo = FuncoesDesktop.SelecionarArquivo("Imagem", "png", "jpg", "jpeg", "bmp", "gif");
            // File.Exists is false for a null or empty path, which covers a cancelled file dialog.
            if (!File.Exists(arquivo))
                return;
            // The file bytes are stored as they are, with no conversion; PessoaId takes the
            // current Id of the person.
            contexto.PessoaSelecionada.Foto = new PessoaFoto() { PessoaId = contexto.PessoaSelecionada.Id, Foto = File.ReadAllBytes(arquivo) };
        }

        /// <summary>
        /// Evento invocado quando o botão de Remover a Imagem/Foto do Cliente for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnFotografiaRemover_Click(object sender, RoutedEventArgs e)
        {
            Pessoa_ViewModel contexto = ((Pessoa_ViewModel)DataContext);
            contexto.PessoaSelecionada.Foto = null;
        }

        /// <summary>
        /// Evento invocado quando o botão de adicionar indicação for precionado.
        /// </summary>
        /// <param name="sender">Objeto de origem do evento.</param>
        /// <param name="e">Parâmetros do evento.</param>
        private void BtnIndicacao_Click(object sender, RoutedEventArgs e)
        {
            IndicacaoListagem_Window janela = new IndicacaoListagem_Window();
            janela.ShowDialog();
            if (janela.Tag != null)
                (DataContext as Pessoa_ViewModel).PessoaSelecionada.Indicacao = (Indicacao)janela.Tag;
        }
    }
}
