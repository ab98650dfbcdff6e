/*
 * Edits a Conta through a Conta_ViewModel, which is initialized from
 * PantherTabs.Instancia.LastTag. The API password is moved by code in both directions: it is
 * copied into TxtSenhaApi after initialization and copied back into the model just before saving.
 * A successful save closes the window, or the tab named by AbaUuid when one is set. Separate
 * dialogs pick the holder's city and add users to the Permissoes list, and the grid is refreshed
 * by hand after each change.
 */
using System;

using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for ContaCadastro_Window.xaml
    /// </summary>
    public partial class ContaCadastro_Window : MetroWindow, IPantherWindow
    {
        #region Inicio e Cancelar tela

        public ContaCadastro_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// LastTag is cast directly, so a null tag reaches InicializarCommand as null and any
        /// non-Conta object throws. Because the handlers are attached before Execute,
        /// DepoisExecutarComando also refreshes the password box after initialization.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(Txtnome);

            //Carrega os dados de contexto
            var viewModel = new Conta_ViewModel { };
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = viewModel;

            viewModel.InicializarCommand.Execute((Conta)PantherTabs.Instancia.LastTag);

            //cria a senha oculta
            TxtSenhaApi.Password = viewModel.ContaSelecionada.ApiPassword;
        }

        /// <summary>
        /// Escape goes through the cancel confirmation and F5 runs SalvarCommand; any other key is
        /// left unhandled.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
                return;
            }

            if (e.Key == Key.F5)
            {
                (DataContext as Conta_ViewModel).SalvarCommand.Execute(null);
                return;
            }

            e.Handled = false;
        }

        public string AbaUuid { get; set; }

        public System.Collections.Generic.List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        { }

        #endregion

        #region ViewModel

        /// <summary>
        /// Copies the typed password into the model so the save includes it; other commands are
        /// ignored.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = sender as Conta_ViewModel;

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                contexto.ContaSelecionada.ApiPassword = TxtSenhaApi.Password;
                return;
            }
        }

        /// <summary>
        /// A failure that was not cancelled is reported and stops here, so the save and initialize
        /// branches below only follow success or cancellation.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = sender as Conta_ViewModel;

            if (!contexto.ComandoCancelado && !contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                if (contexto.Sucesso)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                        new Action(() =>
                        {
                            // When Funcoes.IsNull reports AbaUuid as empty the window closes
                            // itself; otherwise the tab identified by AbaUuid is closed through
                            // PantherTabs.
                            if (Funcoes.IsNull(AbaUuid))
                            {
                                Close();
                                return;
                            }

                            PantherTabs.Instancia.FecharAba(AbaUuid);
                        }));
                }
            }

            if (contexto.ComandoExecutado == contexto.InicializarCommand)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() =>
                    {
                        //cria a senha oculta
                        TxtSenhaApi.Password = contexto.ContaSelecionada.ApiPassword;
                    }));
            }
        }
        #endregion

        #region funcoes
        /// <summary>
        /// A non-null Tag from the city dialog replaces TitularCidade; a null Tag keeps the current
        /// city.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            //Busca por Cidade:
            var listagem = new CidadeListagem_Window();
            listagem.ShowDialog();

            if (listagem.Tag != null)
                (DataContext as Conta_ViewModel).ContaSelecionada.TitularCidade = (Cidade)listagem.Tag;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // F3 opens the city search; Handled is not set, so the key still reaches the text box.
            if (e.Key == Key.F3)
                Button_Click(sender, e);
        }

        private void UsuarioAdicionar_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (Conta_ViewModel)DataContext;

            //Carrega nova tela
            var listagem = new UsuarioListagem_Window();
            listagem.ShowDialog();

            if (listagem.Tag != null)
            {
                var usuario = (Usuario)listagem.Tag;

                //Verificar se eu tenho o usuário vinculado
                if (!viewModel.ContaSelecionada.Permissoes.Exists(p =>p.Usuario.Id == usuario.Id))
                {
                    viewModel.ContaSelecionada.Permissoes.Add(new ContaPermissao
                    {
                        Usuario = usuario
                    });
                }
            }

            // Runs even when the dialog returned nothing; the grid only re-reads Permissoes after
            // this call.
            GradeUsuarios.Items.Refresh();
        }

        private void UsuarioRemover_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (Conta_ViewModel)DataContext;

            // Does nothing when no row is selected.
            if (GradeUsuarios.SelectedItem == null)
                return;

            var usuario = (ContaPermissao)GradeUsuarios.SelectedItem;

            viewModel.ContaSelecionada.Permissoes.Remove(usuario);
            
            GradeUsuarios.Items.Refresh();
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes discards the edits, without saving, closing the window or its tab as in the
            // save path; No leaves the form open.
            if (LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?",
                "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid))
                {
                    Close();
                    return;
                }

                PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }

        #endregion
    }
}
