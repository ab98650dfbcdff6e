using MaterialDesignThemes.Wpf;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for CondicaoPagamentoListagem_Window.xaml
    /// </summary>
    public partial class CondicaoPagamentoListagem_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Id of the term selected before the last search, or -1 when there was none; only Ids
        /// greater than zero are ever stored.
        /// </summary>
        private int _FormaId = -1;

        public CondicaoPagamentoListagem_Window()
        {
            InitializeComponent();

            this.IsVendaFiltro = false; // Padrao de carregamento é mostrar a pesquisa geral
        }

        public string TextoPesquisa
        {
            get; set;
        }

        public bool IsVendaFiltro
        {
            get;set;
        }

        public string AbaUuid
        {
            get; set;
        }

        public List<string> AbasAguardando
        {
            get; set;
        }

        /// <summary>
        /// Método de quando a janela é finalulizada todo o processo de inicialização.
        /// </summary>
        /// <param name="sender">origem do evento (controle, botão)</param>
        /// <param name="e">argumentos de evento (quando eu apertei, quando eu cliquei, o que eu cliquei)</param>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // With a tab id the list offers create, edit and delete; without one it only offers
            // Selecionar and Sair.
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            BtnSelecionar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            // Iniciar com a janela focado no TXTPesquisa
            FuncoesDesktop.SetarFoco(TxtPesquisa);

            this.DataContext = new CondicaoPagamento_ViewModel();

            (DataContext as CondicaoPagamento_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as CondicaoPagamento_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            // When the first permission code is denied but the second is granted, the edit button
            // is relabelled to view; it still opens the same form.
            if(!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCondicaoPagamentoAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCondicaoPagamentoVisualizar))
            {
                this.BtnAlterar_Icone.Kind = PackIconKind.EyeOutline;
                this.BtnAlterar_Texto.Text = "Visualizar";
            }
           
            // Created here because both BtnCadastrar_Click and AoFecharUmaAba use it.
            AbasAguardando = new List<string>();

            // Atribuindo o evento para fechar uma aba da minha tela
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            (DataContext as CondicaoPagamento_ViewModel).NomeFiltro = TextoPesquisa;

            // A search runs on load only when a search text was passed in.
            if (!Funcoes.IsNull(TextoPesquisa))
            {
                (DataContext as CondicaoPagamento_ViewModel).PesquisarCommand.Execute(null);
            }
        }


        /// <summary>
        /// Método de quando apertar as teclas no KeyBoard
        /// </summary>
        /// <param name="sender">origem do evento (controle, botão)</param>
        /// <param name="e">argumentos de evento (quando eu apertei, quando eu cliquei, o que eu cliquei)</param>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set first so F5, F6 and Escape stop here, and reset at the end for every
            // other key.
            e.Handled = true;

            // Botão F5 = Cadastrar
            // Chama o método clicado no botão Cadastrar
            if (e.Key == Key.F5)
            {
                // The button is passed as sender so BtnCadastrar_Click opens a new term. Only a
                // sender equal to BtnAlterar makes it an edit.
                this.BtnCadastrar_Click(BtnCadastrar, e);
                return;
            }

            // Botão F6 = Selecionar
            // Chama o método clicado no botão Selecionar
            if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    this.BtnSelecionar_Click(BtnSelecionar, e);
                return;
            }

            // Botão esc
            // Chama o método clicado no botão Sair
            if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    this.BtnSair_Click(BtnSair, e);
                return;
            }

            e.Handled = false;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            var args = (PantherEventArgs)e;
            var uuid = args.Texto;
            // The handler is attached to the shared PantherTabs instance, so only ids recorded in
            // AbasAguardando trigger a reload. The selection is kept through _FormaId.
            if (AbasAguardando.Contains(uuid))
            {
                (DataContext as CondicaoPagamento_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(uuid);
                FuncoesDesktop.SetarFoco(TxtPesquisa);
            }
        }

        #region Processos de Validações e Controles dos Botões

        /// <summary>
        /// Evento que ocorre antes de executar os comandos do ViewModel. Aqui irá validar tanto se um comando 
        /// pode continuar como irá setar o DataContext para a tela anterior para evitar controles vazios
        /// </summary>
        /// <param name="sender">origem do objeto (depende de quem foi definido no controle)</param>
        /// <param name="e">argumentos de evento (quando eu apertei, quando eu cliquei, o que eu cliquei)</param>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var condicaoPagamento_ViewModel = (CondicaoPagamento_ViewModel)sender;

            if (condicaoPagamento_ViewModel.ComandoExecutado == condicaoPagamento_ViewModel.ExcluirCommand)
            {
                // An Id of 0 counts as no selection; the flag set here also skips the confirmation
                // below.
                if (condicaoPagamento_ViewModel.CondicaoPagamentoSelecionada == null || condicaoPagamento_ViewModel.CondicaoPagamentoSelecionada.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    condicaoPagamento_ViewModel.ComandoCancelado = true;
                }

                if (!condicaoPagamento_ViewModel.ComandoCancelado)
                {
                    // Any answer other than Yes cancels the delete.
                    condicaoPagamento_ViewModel.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show($"Você realmente deseja excluir este registro \"{condicaoPagamento_ViewModel.CondicaoPagamentoSelecionada.Nome}\"?",
                        "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
            else if (condicaoPagamento_ViewModel.ComandoExecutado == condicaoPagamento_ViewModel.PesquisarCommand)
            {
                // The selected Id is remembered and the selection cleared before searching, so
                // DepoisExecutarComando can reselect the same term by Id in the reloaded list. -1
                // means nothing was selected.
                _FormaId = -1;

                if (condicaoPagamento_ViewModel.CondicaoPagamentoSelecionada?.Id > 0)
                {
                    _FormaId = condicaoPagamento_ViewModel.CondicaoPagamentoSelecionada.Id;
                }
                condicaoPagamento_ViewModel.CondicaoPagamentoSelecionada = null;
            }
        }

        /// <summary>
        /// Evento que ocorre ao finalizar a execução dos comandos. Aqui irá validar se houveram sucesso ou Falha.
        /// Se caso a variavel de Sucesso for false e o comando não for cancelado irá mostrar uma mensagem de erro
        /// caso for true e o comando tenha sido finalizado, irá fechar a tela.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var condicaoPagamento_ViewModel = (CondicaoPagamento_ViewModel)sender;

            if (condicaoPagamento_ViewModel.ComandoExecutado == condicaoPagamento_ViewModel.ExcluirCommand)
            {
                if (!condicaoPagamento_ViewModel.ComandoCancelado && !condicaoPagamento_ViewModel.Sucesso)
                {
                    LorlarenMessageBox.LorlarenBox.Show(condicaoPagamento_ViewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // Unless cancelled, the list reloads after a delete attempt, even a failed one.
                if (!condicaoPagamento_ViewModel.ComandoCancelado)
                {
                    condicaoPagamento_ViewModel.PesquisarCommand.Execute(null);
                }
            }
            else if (condicaoPagamento_ViewModel.ComandoExecutado == condicaoPagamento_ViewModel.PesquisarCommand)
            {
                if(IsVendaFiltro)
                {
                    // The sale-only filter is applied after every search, so reloads after a
                    // delete or a closed tab also keep only terms with ExibeNaVenda.
                    condicaoPagamento_ViewModel.CondicoesPagamento = condicaoPagamento_ViewModel.CondicoesPagamento.FindAll(x=> x.ExibeNaVenda && IsVendaFiltro == true);
                } 

                // If the remembered Id is not in the new list, Find returns null and no row is
                // selected; in that case there is no fallback to the first row.
                if (_FormaId != -1)
                {
                    condicaoPagamento_ViewModel.CondicaoPagamentoSelecionada = condicaoPagamento_ViewModel.CondicoesPagamento.Find(cid => cid.Id == _FormaId);
                }
                else if (condicaoPagamento_ViewModel.CondicoesPagamento.Any())
                {
                    condicaoPagamento_ViewModel.CondicaoPagamentoSelecionada = condicaoPagamento_ViewModel.CondicoesPagamento.First();
                }
            }
        }

        /// <summary>
        /// Evento de duplo clique, faz o mesmo do evento do botão Selecionar
        /// </summary>
        /// <param name="sender">origem do evento (controle, botão)</param>
        /// <param name="e">argumentos de evento (quando eu apertei, quando eu cliquei, o que eu cliquei)</param>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
            }
        }

        private void ComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Limpando o filtro com Delete
            e.Handled = true;

            if (e.Key == Key.Delete)
            {
                (DataContext as CondicaoPagamento_ViewModel).StatusFiltro = null;
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Evento do botão de Criar um cadastro novo
        /// </summary>
        /// <param name="sender">origem do evento (controle, botão)</param>
        /// <param name="e">argumentos de evento (quando eu apertei, quando eu cliquei, o que eu cliquei)</param>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // Guards the F5 shortcut: when the button is collapsed, the key does nothing.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
            {
                return;
            }

            // ViewModel da minha tela autal para pegar os registros para editar
            var condicaoPagamento_ViewModel = DataContext as CondicaoPagamento_ViewModel;
            // Stays null for a new term; for an edit it carries the selected term to the form.
            CondicaoPagamento condicaoPagamento = null;

            // Caso o click for do botão de editar
            if (sender == this.BtnAlterar)
            {
                // Pegar o registro selecionado para poder editar
                condicaoPagamento = condicaoPagamento_ViewModel.CondicaoPagamentoSelecionada;

                // Se o registro for nulo apresentar uma mensagem
                if (condicaoPagamento == null || condicaoPagamento.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            // Passar para a tela de cadastro com os parametros
            var uuid = PantherTabs.Instancia.AbrirAba(typeof(CondicaoPagamentoCadastro_Window), null, condicaoPagamento);
            // The tab id is recorded so that closing that tab reloads this list.
            AbasAguardando.Add(uuid);
        }

        /// <summary>
        /// Evento do botão selecionar, irá retornar o registro selecionado para a tag e encerrar a tela atual
        /// </summary>
        /// <param name="sender">origem do evento (controle, botão)</param>
        /// <param name="e">argumentos de evento (quando eu apertei, quando eu cliquei, o que eu cliquei)</param>
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            var ContasBancaria = (DataContext as CondicaoPagamento_ViewModel).CondicaoPagamentoSelecionada;
            if (ContasBancaria == null || ContasBancaria.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione uma deposito para continuar", "Nenhuma deposito selecionada", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Tag carries the chosen term back to the caller; Sair sets it to null instead.
            Tag = ContasBancaria;

            this.Close();
        }

        /// <summary>
        /// Evento do botão Sair, fecha a tela sem selecionar um registro e sem alterar a Tag
        /// </summary>
        /// <param name="sender">origem do evento (controle, botão)</param>
        /// <param name="e">argumentos de evento (quando eu apertei, quando eu cliquei, o que eu cliquei)</param>
        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            Tag = null;

            this.Close();
        }

        /// <summary>
        /// Evento de entrar no grade, seleciona o um registro e entra automaticamente na edição de modificação do status
        /// </summary>
        /// <param name="sender">origem do evento (controle, botão)</param>
        /// <param name="e">argumentos de evento (quando eu apertei, quando eu cliquei, o que eu cliquei)</param>
        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter moves from the search box into the grid, selecting the first row when
            // none is selected.
            if (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (GradeResultado.Items.Count > 0)
                {
                    if (GradeResultado.SelectedItem == null)
                        GradeResultado.SelectedItem = GradeResultado.Items[0];

                    GradeResultado.Focus();
                    // SelectedIndex is valid here because a row was ensured selected above; the
                    // current cell is the first column of that row.
                    GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                    GradeResultado.BeginEdit();
                    GradeResultado.CommitEdit();

                    e.Handled = true;
                }
            }
        }
    }

    #endregion
}
