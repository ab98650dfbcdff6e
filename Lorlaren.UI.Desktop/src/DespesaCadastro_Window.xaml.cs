/*
 * Edits one Despesa, taken from PantherTabs.Instancia.LastTag when the form starts, and closes its
 * own tab, or the window when AbaUuid is empty, after a successful save or a confirmed cancel. The
 * supplier is typed into TxtPessoaId as an id or an 11- or 14-digit number and looked up in the
 * database when focus leaves the field. If that lookup fails, or F3 or BtnPessoa is used, a
 * PessoaListagem_Window dialog limited to suppliers is shown and its Tag result is taken. Every
 * handler returns early while the view model IsBusy.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using LorlarenMessageBox;
using Lorlaren.Business;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para DespesaCadastro_Window.xam
    /// </summary>
    public partial class DespesaCadastro_Window : MetroWindow, IPantherWindow
    {

        public DespesaCadastro_Window()
        {
            InitializeComponent();
        }

        //--TEMPLATE ALTERAR--

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // DepoisExecutarComando is subscribed before InicializarCommand runs, so the outcome
            // of initialization is also reported.
            Despesa_ViewModel VM = new Despesa_ViewModel();

            VM.DepoisExecutarComando += DepoisExecutarComando;

            DataContext = VM;

            (DataContext as Despesa_ViewModel).InicializarCommand.Execute((Despesa)PantherTabs.Instancia.LastTag);

            AbasAguardando = new System.Collections.Generic.List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            Despesa_ViewModel vm = DataContext as Despesa_ViewModel;

            // While busy, the key is left unhandled and Escape does not offer to cancel.
            if (vm != null && vm.IsBusy) return;

            e.Handled = true;

            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(BtnCancelar, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // When this form's own tab closes, it unsubscribes so a closed form no longer reacts
            // to other tabs.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            Despesa_ViewModel vm = DataContext as Despesa_ViewModel;
            if (vm.IsBusy) return;
            string sTexto = (e as PantherEventArgs).Texto;
            if (AbasAguardando.Contains(sTexto))
            {
                AbasAguardando.Remove(sTexto);
                vm.PesquisarCommand.Execute(null);
            }
        }

        public string AbaUuid { get; set; }

        public System.Collections.Generic.List<string> AbasAguardando { get; set; }

        //--FIM--

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Despesa_ViewModel vm = (Despesa_ViewModel)sender;

            // Cancelled commands are ignored and failures only show RespostaComando; only a
            // successful SalvarCommand closes the form.
            if (vm.ComandoCancelado) return;

            if (!vm.Sucesso)
            {
                LorlarenBox.Show(vm.RespostaComando, "Ação não executada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (vm.ComandoExecutado == vm.SalvarCommand)
            {
                // Closing is queued at Background priority rather than done inside the command
                // callback.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (Funcoes.IsNull(AbaUuid)) Close();
                    else PantherTabs.Instancia.FecharAba(AbaUuid);
                }));
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var vm = (Despesa_ViewModel)DataContext;
            // Handled is set before the busy check, so every key is swallowed while the view model
            // is busy.
            e.Handled = true;
            if (vm.IsBusy) return;

            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var vm = (Despesa_ViewModel)DataContext;
            if (vm.IsBusy) return;

            if (sender == TxtPessoaId)
            {
                Pessoa oPessoa = null;

                if (TxtPessoaId.Text.IsNotNull())
                {
                    // Only all-digit text is tried against the database. Example: "42" loads
                    // person id 42. "12345678901" tries it as an id first and then by that
                    // 11-digit number. "12.3" goes straight to the lookup dialog.
                    if (TxtPessoaId.Text.OnlyNumber() == TxtPessoaId.Text.Trim())
                    {
                        using (Conexao conxTemp = new Conexao())
                        {
                            oPessoa = new PessoaDal(conxTemp).Carregar(Funcoes.StrToLongDef(TxtPessoaId.Text, 0L));

                            var sNumero = TxtPessoaId.Text.OnlyNumber();
                            if (oPessoa == null)
                            {
                                if (sNumero.Length == 11 || sNumero.Length == 14)
                                {
                                    oPessoa = new PessoaDal(conxTemp).Carregar(sNumero);
                                }
                            }
                        }
                    }

                    // Non-empty text that matched no person opens the search dialog prefilled with
                    // the typed text. Empty text leaves the current Pessoa unchanged.
                    if (oPessoa == null)
                    {
                        Button_Click(sender, e);
                        return;
                    }

                    vm.DespesaSelecionada.Pessoa = oPessoa;
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var vm = (Despesa_ViewModel)DataContext;
            if (vm.IsBusy) return;

            // Only TxtPessoaId and BtnPessoa open the supplier lookup; other senders do nothing.
            var buttons = new object[] { TxtPessoaId, BtnPessoa };
            if (buttons.Contains(sender))
            {
                PessoaListagem_Window window = new PessoaListagem_Window();
                window._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Fornecedor;
                window.TextoPesquisa = TxtPessoaId.Text;

                // ShowDialog blocks until the list closes; a null Tag means the user left without
                // choosing, so the current Pessoa is kept.
                window.ShowDialog();
                if (window.Tag != null)
                {
                    vm.DespesaSelecionada.Pessoa = (Pessoa)window.Tag;
                }
            }
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Unsaved changes are dropped only after a Yes, and the form closes the same way as
            // after saving.
            if (LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid)) Close();
                else PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }
    }
}
