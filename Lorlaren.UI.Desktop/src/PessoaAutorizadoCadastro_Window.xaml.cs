/*
 * Edits one PessoaAutorizado, either inside a PantherTabs tab or as a standalone window.
 * OnInitialized reads the record from PantherTabs.Instancia.LastTag and builds a
 * PessoaAutorizado_ViewModel for its Pessoa. It then hooks the view model's before and after
 * command events and runs InicializarCommand with the record. Before SalvarCommand, Cpf and
 * Telefone are passed through Funcoes.OnlyNumber. After any failed command they are rewritten
 * through FormatoCpfCnpj and FormatoTelefone, and the response is shown unless the command was
 * cancelled. A successful save, or a confirmed cancel, closes the tab when AbaUuid is set and
 * closes the window otherwise.
 */
using MahApps.Metro.Controls;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para PessoaAutorizadoCadastro_Window.xam
    /// </summary>
    public partial class PessoaAutorizadoCadastro_Window : MetroWindow, IPantherWindow
    {
        public PessoaAutorizadoCadastro_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(Txtnome);

            // LastTag must hold a PessoaAutorizado when this runs, or the cast throws. The listing
            // window supplies either the selected record or a new one bound to its Pessoa.
            var viewModel = new ViewModel.PessoaAutorizado_ViewModel(((Core.Model.PessoaAutorizado)PantherTabs.Instancia.LastTag).Pessoa);
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;
            DataContext = viewModel;

            // The handlers are attached before InicializarCommand runs, so they also fire for it,
            // and a failed initialisation shows its response like any other command.
            viewModel.InicializarCommand.Execute((Core.Model.PessoaAutorizado)PantherTabs.Instancia.LastTag);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape and F5 are consumed here. Any other key has Handled reset, so it keeps
            // routing to the focused control.
            e.Handled = true;
            if (e.Key == Key.Escape)
            {
                BtnCancelar_Click(sender, e);
            }
            else if (e.Key == Key.F5)
            {
                (DataContext as ViewModel.PessoaAutorizado_ViewModel).SalvarCommand.Execute(null);
            }
            else
            {
                e.Handled = false;
            }
        }

        #region Implementation Panther
        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e) { }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            ViewModel.PessoaAutorizado_ViewModel contexto = sender as ViewModel.PessoaAutorizado_ViewModel;
            // Only the save is affected. Dispatcher.Invoke runs the rewrite on the UI thread and
            // blocks until it finishes, so both fields are rewritten before this handler returns.
            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                //Preenchendo...
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    contexto.PessoaAutorizadoSelecionado.Cpf = Funcoes.OnlyNumber(contexto.PessoaAutorizadoSelecionado.Cpf, false, false);
                    contexto.PessoaAutorizadoSelecionado.Telefone = Funcoes.OnlyNumber(contexto.PessoaAutorizadoSelecionado.Telefone, false, false);
                }));
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            ViewModel.PessoaAutorizado_ViewModel contexto = sender as ViewModel.PessoaAutorizado_ViewModel;
            // Runs for every command that reports no success, including a cancelled one. The
            // fields are always re-masked, but the message is skipped for cancellations.
            if (!contexto.Sucesso)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    //Mascarando...
                    contexto.PessoaAutorizadoSelecionado.Cpf = Funcoes.FormatoCpfCnpj(Funcoes.OnlyNumber(contexto.PessoaAutorizadoSelecionado.Cpf, false, false));
                    contexto.PessoaAutorizadoSelecionado.Telefone = Funcoes.FormatoTelefone(Funcoes.OnlyNumber(contexto.PessoaAutorizadoSelecionado.Telefone, false, false));
                }));

                if (!contexto.ComandoCancelado)
                {
                    LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation, null);
                }
            }

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                if (contexto.Sucesso)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        // When AbaUuid is set, the tab is closed through PantherTabs; otherwise
                        // the window itself is closed. The cancel button makes the same choice.
                        if (Funcoes.IsNull(AbaUuid))
                            Close();
                        else
                            PantherTabs.Instancia.FecharAba(AbaUuid);
                    }));
                }
            }
        }
        #endregion

        #region Eventos Client
        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Any answer other than Yes leaves the window open with its edits.
            if (LorlarenMessageBox.LorlarenBox.Show("Deseja cancelar a edição (as informações alteradas serão perdidadas)?", "Cancelar Operação", MessageBoxButton.YesNo, MessageBoxImage.Information, null) == MessageBoxResult.Yes)
            {
                if (Funcoes.IsNull(AbaUuid))
                    Close();
                else
                    PantherTabs.Instancia.FecharAba(AbaUuid);
            }
        }
        #endregion
    }
}
