/*
 * Edits one user record in a WPF window: email password, companies, modules, desktop shortcut
 * buttons, access levels and vendor. OnInitialized creates a Usuario_ViewModel, hooks its
 * before/after command events, makes it the DataContext and runs InicializarCommand. Before
 * SalvarCommand runs, AntesExecutarComando copies the state of the hand-filled controls into
 * UsuarioSelecionado. After initialization or a clone, DepoisExecutarComando copies the model back
 * into those controls and rebuilds the permission grid through Filtrar. Permission checkboxes edit
 * NiveisAcesso directly, and the _clonando flag lets BtnClonar_Click reuse the refresh path.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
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
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for UsuarioCadastro_Window.xaml
    /// </summary>
    public partial class UsuarioCadastro_Window : MahApps.Metro.Controls.MetroWindow, IPantherWindow
    {
        /// <summary>
        /// Only builds the XAML controls; the view model and its data are set up later in
        /// OnInitialized.
        /// </summary>
        public UsuarioCadastro_Window()
        {

            InitializeComponent();
        }

        /// <summary>
        /// Subscribing both handlers before calling Execute means the initialization run cannot
        /// raise its events before anyone listens. DepoisExecutarComando then fills the controls
        /// from the loaded user.
        /// </summary>
        public void OnInitialized(Object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtNome);

            Usuario_ViewModel viewModel = new Usuario_ViewModel();
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            DataContext = viewModel;

            // The tab tag is hard-cast to Usuario. A null tag passes through as null, but any
            // other object throws InvalidCastException.
            viewModel.InicializarCommand.Execute((Usuario)PantherTabs.Instancia.LastTag);
        }

        /// <summary>
        /// Handled is set first and reset to false only for keys not listed, so Escape and F5 stop
        /// routing here while every other key goes on to the focused control.
        /// </summary>
        public void PantherPreviewKeyDown(Object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                // Escape goes through the same Yes/No confirmation as the cancel button rather
                // than closing at once.
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (DataContext as Usuario_ViewModel).SalvarCommand.Execute(null);
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Empty or null (as judged by Funcoes.IsNull) means the window runs on its own and is
        /// closed with Close. Otherwise the tab with this id is closed through PantherTabs.
        /// </summary>
        public String AbaUuid { get; set; }

        public List<String> AbasAguardando { get; set; }

        /// <summary>
        /// True only while BtnClonar_Click calls DepoisExecutarComando directly; it makes that
        /// method skip the cancel and failure checks and always refresh the controls.
        /// </summary>
        private Boolean _clonando;

        public void AoFecharUmaAba(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Acts only when the command about to run is SalvarCommand. Dispatcher.Invoke (not
        /// BeginInvoke) waits for the delegate, so UsuarioSelecionado holds the control values
        /// before this handler returns.
        /// </summary>
        private void AntesExecutarComando(Object sender, EventArgs e)
        {
            Usuario_ViewModel contexto = (Usuario_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action
                ( () =>
                {
                    // PasswordBox.Password is not a dependency property in WPF, so the password is
                    // carried between box and model by hand here and in DepoisExecutarComando.
                    contexto.UsuarioSelecionado.EmailConfiguracao.Senha = TxtEmailSenha.Password;
                    // Empresas becomes the Ids of the checked rows of the grid built in
                    // DepoisExecutarComando. With no row checked it is an empty list.
                    contexto.UsuarioSelecionado.Empresas = ((GradeEmpresas.ItemsSource as List<ClasseSource>).Where(c => c.Checado == true))
                        .Select(x => (x.Content as Empresa).Id).ToList();

                    // The module list is rebuilt, not merged: for example, with only Estoque and
                    // Fiscal ticked it ends as [Estoque, Fiscal]. IsChecked.Value requires every
                    // box to be true or false; a null (indeterminate) state throws
                    // InvalidOperationException.
                    contexto.UsuarioSelecionado.Modulos = new List<Modulo>();

                    if (ChbModuloAdministrativo.IsChecked.Value)
                        contexto.UsuarioSelecionado.Modulos.Add(Modulo.Administrativo);

                    if (ChbModuloComercialCompra.IsChecked.Value)
                        contexto.UsuarioSelecionado.Modulos.Add(Modulo.ComercialCompra);

                    if (ChbModuloComercialVenda.IsChecked.Value)
                        contexto.UsuarioSelecionado.Modulos.Add(Modulo.ComercialVenda);

                    if (ChbModuloConfiguracao.IsChecked.Value)
                        contexto.UsuarioSelecionado.Modulos.Add(Modulo.Configuracao);

                    if (ChbModuloEstoque.IsChecked.Value)
                        contexto.UsuarioSelecionado.Modulos.Add(Modulo.Estoque);

                    if (ChbModuloFinanceiro.IsChecked.Value)
                        contexto.UsuarioSelecionado.Modulos.Add(Modulo.Financeiro);

                    if (ChbModuloFiscal.IsChecked.Value)
                        contexto.UsuarioSelecionado.Modulos.Add(Modulo.Fiscal);

                    if (ChbModuloGestao.IsChecked.Value)
                        contexto.UsuarioSelecionado.Modulos.Add(Modulo.Gerencial);

                    
                    // Desktop - Botões

                    List<int> botoesDesktop = new List<int>();

                    // Toggles BotaoDesktop1 to BotaoDesktop22 map by position to BotaoDesktop enum
                    // values, stored as ints in toggle order. For example, 1 and 3 ticked gives
                    // [(int)BotaoPessoa, (int)BotaoContaAReceber]. The same mapping must stay in
                    // step with the reload in DepoisExecutarComando.
                    if (BotaoDesktop1.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoPessoa);

                    if (BotaoDesktop2.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoProduto);

                    if (BotaoDesktop3.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoContaAReceber);

                    if (BotaoDesktop4.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoContaAPagar);

                    if (BotaoDesktop5.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoContaMovimentacaoBancaria);

                    if (BotaoDesktop6.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoAdquirenteMovimentacao);

                    if (BotaoDesktop7.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoContaChequeMovimentacao);

                    if (BotaoDesktop8.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoDfeGerenciar);

                    if (BotaoDesktop9.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoDfeAvulso);

                    if (BotaoDesktop10.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoCompraPedidoCompra);

                    if (BotaoDesktop11.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoDfeConsultarNSU);

                    if (BotaoDesktop12.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoDfeEntradaManual);

                    if (BotaoDesktop13.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoDfeEntradaEstoque);

                    if (BotaoDesktop14.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoVendaCadastro);

                    if (BotaoDesktop15.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoDevolucaoCadastro);

                    if (BotaoDesktop16.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoRomaneioEntregaListagem);

                    if (BotaoDesktop17.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoOcorrenciaListagem);

                    if (BotaoDesktop18.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoItensVolumeCadastro);

                    if (BotaoDesktop19.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoSacCadastro);

                    if (BotaoDesktop20.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoBonificacaoCadastro);

                    if (BotaoDesktop21.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoCrmAgenda);

                    if (BotaoDesktop22.IsChecked.Value)
                        botoesDesktop.Add((int)BotaoDesktop.BotaoAmostraControle);

                    // Overwrites the stored buttons. With nothing ticked it saves an empty array,
                    // which the reload below treats as "leave toggles as they are".
                    contexto.UsuarioSelecionado.BotoesDesktop = botoesDesktop.ToArray();
                }
                ));
            }
        }

        /// <summary>
        /// Chooses between three outcomes: silent return, a warning box, or a UI update. Cancel and
        /// failure checks are skipped while _clonando is set, because the clone path calls this
        /// without a real command result.
        /// </summary>
        private void DepoisExecutarComando(Object sender, EventArgs e)
        {
            Usuario_ViewModel contexto = (Usuario_ViewModel)sender;

            if (!_clonando && contexto.ComandoCancelado)
                return;

            if (!_clonando && !contexto.Sucesso)
            {
                // RespostaComando carries the view model's message explaining why the command did
                // not succeed.
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Refresh path: after initialization, or after a clone where the model's collections
            // were just replaced.
            if (_clonando || contexto.ComandoExecutado == contexto.InicializarCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action
                (() =>
                {
                    TxtEmailSenha.Password = contexto.UsuarioSelecionado.EmailConfiguracao.Senha;
                    ChbModuloAdministrativo.IsChecked = contexto.UsuarioSelecionado.Modulos.Contains(Modulo.Administrativo);
                    ChbModuloComercialCompra.IsChecked = contexto.UsuarioSelecionado.Modulos.Contains(Modulo.ComercialCompra);
                    ChbModuloComercialVenda.IsChecked = contexto.UsuarioSelecionado.Modulos.Contains(Modulo.ComercialVenda);
                    ChbModuloConfiguracao.IsChecked = contexto.UsuarioSelecionado.Modulos.Contains(Modulo.Configuracao);
                    ChbModuloEstoque.IsChecked = contexto.UsuarioSelecionado.Modulos.Contains(Modulo.Estoque);
                    ChbModuloFinanceiro.IsChecked = contexto.UsuarioSelecionado.Modulos.Contains(Modulo.Financeiro);
                    ChbModuloFiscal.IsChecked = contexto.UsuarioSelecionado.Modulos.Contains(Modulo.Fiscal);
                    ChbModuloGestao.IsChecked = contexto.UsuarioSelecionado.Modulos.Contains(Modulo.Gerencial);

                    List<ClasseSource> source;

                    // The company grid is rebuilt from active companies in the database. The
                    // connection is disposed by the using block before the list is bound.
                    using (Conexao conexao = new Conexao())
                    {
                        source = ClasseSource.GetSource(new EmpresaDal(conexao).Listar(AtivoInativo.Ativo, CargaBusca.Grade), false);
                    }

                    // Rows are checked by matching Ids. An Id in Empresas with no active company
                    // has no row, so the next save, which rebuilds Empresas from this grid, leaves
                    // it out.
                    source.ForEach(x => x.Checado = contexto.UsuarioSelecionado.Empresas.Contains((x.Content as Empresa).Id));

                    GradeEmpresas.ItemsSource = source;

                    int[] customButtons = contexto.UsuarioSelecionado.BotoesDesktop;

                    // A null or empty array leaves the toggles in their current state instead of
                    // clearing them, both on first load and when cloning.
                    if (customButtons != null && customButtons.Any())
                    {
                        BotaoDesktop1.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoPessoa);
                        BotaoDesktop2.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoProduto);
                        BotaoDesktop3.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoContaAReceber);
                        BotaoDesktop4.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoContaAPagar);
                        BotaoDesktop5.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoContaMovimentacaoBancaria);
                        BotaoDesktop6.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoAdquirenteMovimentacao);
                        BotaoDesktop7.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoContaChequeMovimentacao);
                        BotaoDesktop8.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoDfeGerenciar);
                        BotaoDesktop9.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoDfeAvulso);
                        BotaoDesktop10.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoCompraPedidoCompra);
                        BotaoDesktop11.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoDfeConsultarNSU);
                        BotaoDesktop12.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoDfeEntradaManual);
                        BotaoDesktop13.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoDfeEntradaEstoque);
                        BotaoDesktop14.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoVendaCadastro);
                        BotaoDesktop15.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoDevolucaoCadastro);
                        BotaoDesktop16.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoRomaneioEntregaListagem);
                        BotaoDesktop17.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoOcorrenciaListagem);
                        BotaoDesktop18.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoItensVolumeCadastro);
                        BotaoDesktop19.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoSacCadastro);
                        BotaoDesktop20.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoBonificacaoCadastro);
                        BotaoDesktop21.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoCrmAgenda);
                        BotaoDesktop22.IsChecked = customButtons.Contains((int)BotaoDesktop.BotaoAmostraControle);
                    }
                    
                    // Rebuilds the permission grid so its checkmarks reflect the NiveisAcesso just
                    // loaded or cloned.
                    Filtrar();
                }
                ));
            }
            else if (contexto.ComandoExecutado == contexto.SalvarCommand && contexto.Sucesso)
            {
                // A successful save closes the window or its tab the same way BtnCancelar_Click
                // does.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action
                 (() =>
                 {
                     if (Funcoes.IsNull(AbaUuid))
                         Close();
                     else
                         PantherTabs.Instancia.FecharAba(AbaUuid);
                 }
                 ));
            }
        }

        /// <summary>
        /// Closes only on Yes, without saving; the model changes made so far are simply dropped
        /// with the window. No keeps the editor open.
        /// </summary>
        private void BtnCancelar_Click(Object sender, RoutedEventArgs e)
        {
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação",
                         MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid))
                    Close();
                else
                    PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }

        /// <summary>
        /// Select-all checkbox for the permission grid: applies to every row now shown, so rows
        /// hidden by the current filter are untouched. For example, with three rows shown and the
        /// user holding one of them, checking adds the other two.
        /// </summary>
        private void CheckBox_Checked_1(Object sender, RoutedEventArgs e)
        {
            Usuario_ViewModel contexto = (DataContext as Usuario_ViewModel);

            List<NivelAcesso> niveis = new List<NivelAcesso>();

            // Collects the levels shown before changing NiveisAcesso. The Where clauses below
            // enumerate this separate list, so adding to or removing from NiveisAcesso inside the
            // loops does not disturb the enumeration.
            foreach (var item in GradePermissoes.Items)
            {
                niveis.Add((item as ClasseSource).Content as NivelAcesso);
            }

            if ((sender as CheckBox).IsChecked.Value)
            {
                foreach (var nivel in niveis.Where(n => !contexto.UsuarioSelecionado.NiveisAcesso.Exists(a => a.Id == n.Id)))
                {
                    contexto.UsuarioSelecionado.NiveisAcesso.Add(nivel);
                }
            }
            else
            {
                foreach (var nivel in niveis.Where(n => contexto.UsuarioSelecionado.NiveisAcesso.Exists(a => a.Id == n.Id)))
                {
                    // Removes by Id through Find, since the grid's level object may not be the
                    // same instance as the one in the user's list.
                    contexto.UsuarioSelecionado.NiveisAcesso.Remove(
                        contexto.UsuarioSelecionado.NiveisAcesso.Find(n => n.Id == nivel.Id) );
                }
            }

            // Redraws the grid so every row's checkmark matches the updated NiveisAcesso.
            Filtrar();
        }

        /// <summary>
        /// Opens a modal search limited to active vendors. A null Tag after closing means nothing
        /// was chosen and the current vendor stays.
        /// </summary>
        private void BtnVendedor_Click(Object sender, RoutedEventArgs e)
        {
            PessoaListagem_Window winPessoa = new PessoaListagem_Window();
            winPessoa.SomenteAtivos = true;
            winPessoa._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Vendedor;
            winPessoa.ShowDialog();

            if (winPessoa.Tag != null)
            {
                (DataContext as Usuario_ViewModel).UsuarioSelecionado.Vendedor = (Pessoa)winPessoa.Tag;
            }
        }

        /// <summary>
        /// Keyboard shortcuts for the form: Delete clears setor or vendor, F3 opens the vendor
        /// search, and Space toggles the selected row in either grid. A company row toggled here
        /// only changes its flag; it reaches the model at the next save via AntesExecutarComando.
        /// </summary>
        private void TextBox_KeyDown(Object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.Delete && sender == CmbSetor)
            {
                CmbSetor.SelectedItem = null;
            }
            else if (e.Key == Key.Delete && sender == TxtVendedor)
            {
                (DataContext as Usuario_ViewModel).UsuarioSelecionado.Vendedor = null;
            }
            else if (e.Key == Key.F3 && sender == TxtVendedor)
            {
                BtnVendedor_Click(sender, e);
            }
            else if (sender == GradePermissoes && e.Key == Key.Space
                && GradePermissoes.SelectedItem != null
                && GradePermissoes.SelectedItem is ClasseSource)
            {
                (GradePermissoes.SelectedItem as ClasseSource).Checado = !(GradePermissoes.SelectedItem as ClasseSource).Checado;
                CheckBox_Checked(sender, e);
            }
            else if (sender == GradeEmpresas && e.Key == Key.Space
                && GradeEmpresas.SelectedItem != null
                && GradeEmpresas.SelectedItem is ClasseSource)
            {
                (GradeEmpresas.SelectedItem as ClasseSource).Checado = !(GradeEmpresas.SelectedItem as ClasseSource).Checado;
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Re-applies the name and setor filters to the permission grid on demand.
        /// </summary>
        private void BtnFiltrarPemissao_Click(Object sender, RoutedEventArgs e)
        {
            Filtrar();
        }

        /// <summary>
        /// Lists the levels from NivelAcessoBll.Niveis that pass two filters, each skipped when
        /// empty. The name filter uses Funcoes.Like when the text box has text. The setor filter
        /// applies only when the combo has items and a non-empty shown selection. For example, with
        /// text "venda" and setor Estoque, only Estoque levels whose Descricao matches "venda"
        /// remain.
        /// </summary>
        private void Filtrar()
        {
            Usuario_ViewModel contexto = DataContext as Usuario_ViewModel;

            var source = ClasseSource.GetSource(NivelAcessoBll.Niveis.FindAll(x =>
                ( Funcoes.IsNull(TxtPermissaoNome.Text) || Funcoes.Like(x.Descricao, TxtPermissaoNome.Text, true)) &&
                ( CmbSetor.ItemsSource == null || CmbSetor.SelectionBoxItem == null || 
                CmbSetor.SelectionBoxItem.ToString() == String.Empty || x.Modulo == (Modulo)CmbSetor.SelectedItem)

                    ), false);
            
            // Checkmarks come from the user's NiveisAcesso matched by Id, so they survive
            // rebuilding the grid with new row objects.
            source.ForEach(n => n.Checado = 
                contexto.UsuarioSelecionado.NiveisAcesso.Exists(nu => nu.Id == (n.Content as NivelAcesso).Id ));

            GradePermissoes.ItemsSource = source;
        }

        /// <summary>
        /// Row checkbox handler that uses the grid's SelectedItem as the row, so it only has effect
        /// when a row is selected and the sender is a CheckBox.
        /// </summary>
        private void CheckBox_Checked(Object sender, RoutedEventArgs e)
        {
            if (GradePermissoes.SelectedItem == null || !(sender is CheckBox)) return;

            Usuario_ViewModel contexto = (DataContext as Usuario_ViewModel);
            NivelAcesso nivel = (NivelAcesso)(GradePermissoes.SelectedItem as ClasseSource).Content;
            Boolean estaChecado = (sender as CheckBox).IsChecked.Value;
            Boolean jaInserido = contexto.UsuarioSelecionado.NiveisAcesso.Exists(n => n.Id == nivel.Id);

            // Adds only when checked and absent and removes only when unchecked and present, so
            // NiveisAcesso never gets a duplicate Id; the other two cases do nothing.
            if (estaChecado && !jaInserido)
                contexto.UsuarioSelecionado.NiveisAcesso.Add(nivel);
            else if (!estaChecado && jaInserido)
                contexto.UsuarioSelecionado.NiveisAcesso.Remove(
                    contexto.UsuarioSelecionado.NiveisAcesso.Find(n => n.Id == nivel.Id));
        }

        /// <summary>
        /// Copies the permission-related data of another user onto the one being edited, then
        /// refreshes the screen.
        /// </summary>
        private void BtnClonar_Click(Object sender, RoutedEventArgs e)
        {
            Usuario_ViewModel contexto = (Usuario_ViewModel)DataContext;

            // Does nothing if there is no view model or it is still running a command.
            if (contexto is null || contexto.IsBusy)
                return;

            UsuarioListagem_Window winListagem = new UsuarioListagem_Window();
            winListagem.ShowDialog();

            if (winListagem.Tag != null)
            {
                Usuario usuarioCarregado = (Usuario)winListagem.Tag;

                using (Conexao conexao = new Conexao())
                {
                    // Reloaded with CargaBusca.Completa so the collections copied below come from
                    // the full load, not from the listing row.
                    usuarioCarregado = new UsuarioDal(conexao).Carregar(usuarioCarregado.Id, CargaBusca.Completa);
                }

                // Only these four collections are copied; name, email settings, vendor and other
                // fields of the edited user stay as they are.
                contexto.UsuarioSelecionado.NiveisAcesso = usuarioCarregado.NiveisAcesso;
                contexto.UsuarioSelecionado.Empresas = usuarioCarregado.Empresas;
                contexto.UsuarioSelecionado.BotoesDesktop = usuarioCarregado.BotoesDesktop;
                contexto.UsuarioSelecionado.Modulos = usuarioCarregado.Modulos;

                // The screen is refreshed whatever the view model's last command was.
                _clonando = true;
                // The finally block resets the flag even if the refresh throws; otherwise later
                // commands would bypass the cancel and failure checks.
                try
                {
                    // Passes the click's RoutedEventArgs as the EventArgs; DepoisExecutarComando
                    // only reads the sender.
                    DepoisExecutarComando(contexto, e);
                }
                finally
                {
                    _clonando = false;
                }
            }
        }
    }
}
