using Lorlaren.Core.Model;
using MahApps.Metro.Controls;
using Lorlaren.UI.Desktop.Shared;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Lorlaren.Tools;
using Lorlaren.UI.ViewModel;
using System.Collections.Generic;
using LorlarenMessageBox;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para DespesaListagem_Window.xaml
    /// </summary>
    public partial class DespesaListagem_Window : MetroWindow, IPantherWindow
    {
        #region "Construtor"

        public DespesaListagem_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region "Eventos"

        // Evento inicializador.
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Condição não é nula, esta tela foi aberta com uma aba.
            BtnCadastrar.Visibility = Funcoes.IsNotNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            // AbaUuid must be set before Loaded, since visibility is decided only once here. Null
            // means the window was opened as a lookup, which shows only Selecionar and Sair.
            BtnAlterar.Visibility = Funcoes.IsNotNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = Funcoes.IsNotNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            // Condição é nula, esta tela foi aberta como background.
            BtnSelecionar.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = Funcoes.IsNull(this.AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            //
            // Setando a DataContext com DespesaViewModel e suas propriedades.
            var viewModel = new Despesa_ViewModel();
            // Handlers are attached before the DataContext is set and before InicializarCommand
            // runs, so any before/after events it raises reach this window.
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = viewModel;
            // Executando todos Commands básicos, a tela já será carregada com os dados.
            viewModel.InicializarCommand.Execute(null);
            //
            // Setando as abas aguardando vazia.
            this.AbasAguardando = new List<string>();
            // Abrindo o tab control das telas básicas.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }
        // Evento que registra as teclas pressionadas para ações.
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled is set first and cleared only for keys other than F5, so F5 is consumed here
            // and never reaches the focused control.
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                // F5 passes BtnCadastrar as sender, so it always opens a blank form, and the click
                // handler's own visibility check ignores it when the window is a lookup.
                this.BtnCadastrar_Click(this.BtnCadastrar, e);
                return;
            }
            e.Handled = false;
        }
        // Evento para ver se alguma aba foi fechada.
        public void AoFecharUmaAba(object sender, System.EventArgs e)
        {
            // A tab-hosted window gets no Closed event, so closing its own tab removes this
            // handler from the shared tab host.
            if ((e as PantherEventArgs).Texto == this.AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            // Capturando a viewmodel.
            var despesa = this.DataContext as Despesa_ViewModel;
            // Condiçáo ao estar ocupada.
            if (despesa.IsBusy)
            {
                // While busy, the closed tab stays in AbasAguardando and the grid is not
                // refreshed.
                return;
            }
            // Capturando a propriedade que informa qual a aba esta sendo fechada.
            var uuid = (e as PantherEventArgs).Texto;
            // Condição ao fechar uma aba que estava aguardando.
            if (this.AbasAguardando.Contains(uuid))
            {
                // Removendo da lista a aba fechada.
                this.AbasAguardando.Remove(uuid);
                // Atualizando a lista.
                despesa.PesquisarCommand.Execute(null);
            }
        }
        // Propriedade para poder atualizar a grade.
        public string AbaUuid { get; set; }
        // Lista para poder atualizar a grade caso haja alguma nova janela aberta e fechada.
        public List<string> AbasAguardando { get; set; }
        // Evento aos comandos da ViewModel que serão executados
        private void AntesExecutarComando(object sender, System.EventArgs e)
        {
            // Capturando a ViewModel
            var viewModel = (Despesa_ViewModel)sender;
            // Capturando codigo do registro selecionado
            if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
            {
                // Condição nenhum registro selecionado para excluir
                if (viewModel.DespesaSelecionada == null ||
                    viewModel.DespesaSelecionada.Id == 0)
                {
                    LorlarenBox.Show("Selecione uma despesa para continuar", "Nenhuma despesa selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    viewModel.ComandoCancelado = true;
                }
                // Condição se o usuario quer realmente excluir
                if (!viewModel.ComandoCancelado)
                {
                    // Runs only when a valid record is selected, because a null selection has
                    // already set ComandoCancelado and this line reads its Id. Any answer other
                    // than Yes cancels the delete.
                    viewModel.ComandoCancelado = LorlarenBox.Show($"Você realmente deseja excluir a despesa \"{viewModel.DespesaSelecionada.Id}\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
            // Condição para executar o comando pesquisar de novo.
            else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                // Registro veio do cadastro
                long RegistroId = -1;
                // Condição se algum registro foi selecionado
                if (viewModel.DespesaSelecionada?.Id > 0)
                {
                    // A null selection makes the lifted comparison false, which keeps -1.
                    RegistroId = viewModel.DespesaSelecionada.Id;
                }
                // Selection is cleared before the list reloads and is restored by Id afterwards,
                // so it points at an object from the new list.
                viewModel.DespesaSelecionada = null;
                // Captura o registro id para setar na mesma grade
                _DespesaId = RegistroId;
            }
        }

        /// <summary>
        /// Carries the selected Id from before a search to after it; -1 means nothing was selected,
        /// so the first row is chosen instead.
        /// </summary>
        long _DespesaId = -1;
        // Evento ao fim de cada comando executado.
        private void DepoisExecutarComando(object sender, System.EventArgs e)
        {
            // Capturando a ViewModel
            var viewModel = (Despesa_ViewModel)sender;
            // Condição comando cancelado
            if (viewModel.ComandoCancelado)
            {
                // A cancelled command, including a No on the delete prompt, shows nothing and does
                // not refresh.
                return;
            }
            // Condição se não for sucesso.
            if (!viewModel.Sucesso)
            {
                LorlarenBox.Show(viewModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Condição verificar se é o comando de excluir.
            if (viewModel.ComandoExecutado == viewModel.ExcluirCommand)
            {
                // Se ouver sucesso vai executar o comando pesquisar novamente.
                if (!viewModel.ComandoCancelado)
                {
                    // After a successful delete, the search runs again so the grid drops the
                    // removed row.
                    viewModel.PesquisarCommand.Execute(sender);
                }
            }
            // Condição verificar se é o comando pesquisar.
            else if (viewModel.ComandoExecutado == viewModel.PesquisarCommand)
            {
                // Condição se o registro que veio do cadastro é -1 seleciona o primeiro registro da lista
                if (_DespesaId != -1)
                {
                    // When the saved Id is no longer in the list, Find returns null and the
                    // selection stays empty rather than falling back to the first row.
                    viewModel.DespesaSelecionada = viewModel.Despesas.Find(cid => cid.Id == _DespesaId);
                }
                else if (viewModel.Despesas.Any())
                {
                    viewModel.DespesaSelecionada = viewModel.Despesas.First();
                }
            }
        }
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((this.DataContext as Despesa_ViewModel).IsBusy)
            {
                return;
            }
            // A double-click acts only in lookup mode, where it selects the record and closes the
            // window.
            if (this.BtnSelecionar.IsEnabled && this.BtnSelecionar.IsVisible)
            {
                this.BtnSelecionar_Click(sender, e);
            }
        }
        // Evento do botão que vai abrir a tela de cadastro.
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // Capturando a viewmodel.
            var despesa = this.DataContext as Despesa_ViewModel;
            // Condição ao estar ocupada.
            if (despesa.IsBusy)
            {
                return;
            }
            // Condição ao estar desabilitado.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
            {
                return;
            }
            //
            Lorlaren.Core.Model.Despesa _despesa = null;
            // Condição ao clicar no botão de alterar para passar o objeto já selecionado
            if (sender == this.BtnAlterar)
            {
                // Alterar shares this handler and passes the selected record, while Cadastrar
                // passes null for a new one. A record with Id 0 counts as unselected.
                _despesa = despesa.DespesaSelecionada;
                // Condição verificar se foi selecionado algum registro para alterar.
                if (_despesa == null ||
                   _despesa.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            // Abrindo a tela de cadastro com informações detalhadas.
            string uuid = PantherTabs.Instancia.AbrirAba(typeof(DespesaCadastro_Window), null, _despesa, null);
            // Adicionando essa aba na lista de aguardando.
            this.AbasAguardando.Add(uuid);
        }

        // Evento do botão que seleciona o registro.
        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            // Capturando a viewmodel.
            var despesa = this.DataContext as Despesa_ViewModel;
            // Condição ao estar ocupada.
            if (despesa.IsBusy)
            {
                return;
            }
            // Condição verificar se foi selecionado algum registro para continuar.
            var _DespesaSelecionada = despesa.DespesaSelecionada;
            // Id 0 is treated the same as no selection.
            if (_DespesaSelecionada == null ||
               _DespesaSelecionada.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // passando o registro selecionado para tag   
            this.Tag = _DespesaSelecionada;
            // enviando o registro para os controles que chamaram esta tela
            this.Close();
        }
        // Evento do botão que fecha esta janela
        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // para que os formulários que chamaram esta tela não carreguem registro, porque fechou a janela clicando em sair.(isto evita erros de nullexception)
            this.Tag = null;
            this.Close();
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var viewModel = (Despesa_ViewModel)this.DataContext;
            // Delete is always consumed, but only the group combo clears its filter. Other keys
            // pass through.
            e.Handled = true;
            // Quando pressionar o botão delete de algum campo, o campo será limpo
            if (e.Key == Key.Delete)
            {
                if (sender == CmbGrupo) viewModel.FiltroGrupo = null;
                return;
            }
            e.Handled = false;
        }
        #endregion
    }
}
