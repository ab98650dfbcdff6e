/*
 * Edits a single commission entry for a person, in a window that can be shown on its own or hosted
 * as a PantherTabs tab. OnInitialized builds a PessoaComissao_ViewModel, subscribes to its
 * DepoisExecutarComando event, and initializes it from PantherTabs.Instancia.LastTag. From then
 * on, keyboard shortcuts and buttons drive the view model's commands. The person is picked by
 * typing an Id or an 11 or 14 digit number in TxtPessoaId, or through the PessoaListagem_Window
 * search dialog. Whether AbaUuid is empty decides whether finishing closes the window or closes
 * its tab.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class PessoaComissaoCadastro_Window : MetroWindow, IPantherWindow
    {
        public PessoaComissaoCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtPessoaId);

            var vModel = new PessoaComissao_ViewModel();
            // The handler is attached before the view model becomes the DataContext and before
            // InicializarCommand runs, so the outcome of initialization already reaches
            // DepoisExecutarComando.
            vModel.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = vModel;

            // LastTag must hold a PessoaComissao or null, because any other type makes this cast
            // throw InvalidCastException.
            vModel.InicializarCommand.Execute((Lorlaren.Core.Model.PessoaComissao)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var vModel = (DataContext as PessoaComissao_ViewModel);

            // The key is marked handled up front and reset in the last branch, so only Escape
            // (cancel with confirmation) and F5 (save) are swallowed.
            e.Handled = true;

            if (e.Key == Key.Escape) { BtnCancelar_Click(sender, e); }
            else if (e.Key == Key.F5) { vModel.SalvarCommand.Execute(null); }
            else { e.Handled = false; }
        }

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var vModel = (sender as PessoaComissao_ViewModel);

            // A command that was not cancelled and failed shows RespostaComando. A successful save
            // closes the editor, and any other outcome leaves it open.
            if (!vModel.ComandoCancelado && !vModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(vModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if ((vModel.ComandoExecutado == vModel.SalvarCommand) && vModel.Sucesso)
            {
                // The close runs through the dispatcher at Background priority instead of inline
                // inside the command's after-event.
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() =>
                    {
                        // An empty AbaUuid means the window was opened on its own, so it closes
                        // itself. Otherwise the hosting tab is closed by its id.
                        if (Funcoes.IsNull(AbaUuid)) { this.Close(); }
                        else                         { PantherTabs.Instancia.FecharAba(AbaUuid);  }                        
                    })
                );                
            }
        }

        private void TxtPessoaId_LostFocus(object sender, RoutedEventArgs e)
        {
            var vModel = (DataContext as PessoaComissao_ViewModel);
            // While an existing record is being edited the person cannot be changed, so the lookup
            // is skipped.
            if (vModel.IsEditando) { return; }

            Lorlaren.Core.Model.Pessoa pessoa = null;
            if (!Funcoes.IsNull(TxtPessoaId.Text))
            {
                using (var cnx = new Conexao())
                {
                    // The text is tried as a numeric Id only when the OnlyNumber result equals the
                    // trimmed text; for example, typing 42 loads person 42.
                    if (Funcoes.OnlyNumber(TxtPessoaId.Text, false, false) == TxtPessoaId.Text.Trim())
                    {
                        pessoa = new PessoaDal(cnx).Carregar(Funcoes.StrToLongDef(TxtPessoaId.Text, 0), Core.Model.CargaBusca.Simples);
                    }

                    var vlNR = Funcoes.OnlyNumber(TxtPessoaId.Text, false, false);
                    // If no person was found by Id, a digit string of exactly 11 or 14 characters
                    // is tried through the string overload of Carregar.
                    if (pessoa == null && (vlNR.Length == 11 || vlNR.Length == 14))
                    {
                        pessoa = new PessoaDal(cnx).Carregar(vlNR, Core.Model.CargaBusca.Simples);
                    }
                }

                if (pessoa != null)
                {
                    // An inactive person is rejected with a message, and the entry's current
                    // person stays unchanged.
                    if (!pessoa.IsAtivo)
                    {
                        LorlarenMessageBox.LorlarenBox.Show("A pessoa selecionado não está ativa", "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                    vModel.ComissaoSelecionada.Pessoa = pessoa;
                }
                else
                {
                    // When nothing is found, the search dialog opens prefilled with the typed
                    // text. Focus returns to the field if the user closes it without picking
                    // anyone.
                    Button_Click(sender, e);
                    if (vModel.ComissaoSelecionada.Pessoa == null) { FuncoesDesktop.SetarFoco(TxtPessoaId); }
                }
            }
            else { vModel.ComissaoSelecionada.Pessoa = null; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var vModel = (DataContext as PessoaComissao_ViewModel);

            // Reached from LostFocus with TxtPessoaId as sender, or from F3 and the button with
            // BtnPessoa. The dialog lists only active sellers or representatives, and a non-null
            // Tag carries the chosen person.
            if (sender.Equals(TxtPessoaId) || sender.Equals(BtnPessoa))
            {
                if (vModel.IsEditando) { return; }

                var vTela = new PessoaListagem_Window();
                vTela.TextoPesquisa = TxtPessoaId.Text;
                vTela.SomenteAtivos = true;
                vTela._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.VendedorOuRepresentante;
                vTela.ShowDialog();
                if (vTela.Tag != null) { vModel.ComissaoSelecionada.Pessoa = (Lorlaren.Core.Model.Pessoa)vTela.Tag; }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var vModel = (DataContext as PessoaComissao_ViewModel);

            e.Handled = true;

            if (e.Key == Key.F3)
            {
                if (sender.Equals(TxtPessoaId)) { Button_Click(BtnPessoa, e); }
                else                            { e.Handled = false;          }
            }
            else { e.Handled = false; }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer closes, in the same way a successful save does, and unsaved
            // changes are discarded.
            var resposta = LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

            if (resposta == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid)) { this.Close(); }
                else                         { PantherTabs.Instancia.FecharAba(AbaUuid);  }
            }
        }
    }
}
