/*
 * Code-behind for a local settings window: it builds a ConfiguracaoLocal_ViewModel, listens to its
 * before/after command events and makes it the DataContext. After each command, a cancelled
 * command is ignored and a failed one shows the view model's response as a warning. A successful
 * AplicarCommand writes ConfiguracaoLocal.Current to configuracao.json in the application base
 * directory, confirms, and then closes the window or its tab. Button clicks open directory, file
 * or printer pickers, store the choice in the view model's ConfiguracaoAtual, and then refresh
 * every TextBox binding in PanelPrincipal.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using Lorlaren.Business;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Lógica interna para ConfiguracaoLocal_Window.xaml
    /// </summary>
    public partial class ConfiguracaoLocal_Window : MetroWindow, IPantherWindow
    {
        public ConfiguracaoLocal_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // The handlers are attached before InicializarCommand runs, so any before/after events
            // raised by initialization also reach this window.
            var viewModel = new ConfiguracaoLocal_ViewModel();

            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            this.DataContext = viewModel;

            viewModel.InicializarCommand.Execute(null);
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Decides how the window closes: when Funcoes.IsNull accepts it, the window itself is
        /// closed; otherwise the tab with this id is closed through PantherTabs.
        /// </summary>
        public String AbaUuid { get; set; }

        public List<String> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var viewModel = (ConfiguracaoLocal_ViewModel)sender;
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var viewModel = (ConfiguracaoLocal_ViewModel)sender;

            // Cancellation is checked first, so a cancelled command shows neither the warning nor
            // the success message.
            if (viewModel.ComandoCancelado)
                return;

            if (!viewModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(viewModel.RespostaComando, "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Warning, null);
                return;
            }

            // Only AplicarCommand persists anything; any other successful command ends here with
            // no further action.
            if (viewModel.ComandoExecutado == viewModel.AplicarCommand)
            {
                ConfiguracaoLocal configuracaoLocal = ConfiguracaoLocal.Current;

                // The shared ConfiguracaoLocal.Current is serialized, not
                // viewModel.ConfiguracaoAtual, and it is indented so the file stays readable.
                string json = JsonConvert.SerializeObject(configuracaoLocal, Formatting.Indented);

                // WriteAllText replaces any existing configuracao.json next to the executable and
                // writes it as UTF-8.
                System.IO.File.WriteAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configuracao.json"), json, System.Text.Encoding.UTF8);

                LorlarenMessageBox.LorlarenBox.Show("Configuração salva com sucesso", "Salvar configuração", MessageBoxButton.OK, MessageBoxImage.Information, null);

                // The close is dispatched through the application dispatcher at Background
                // priority, after the confirmation call has returned.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(
                    () =>
                    {
                        if (Funcoes.IsNull(this.AbaUuid))
                            this.Close();
                        else
                            PantherTabs.Instancia.FecharAba(this.AbaUuid);
                    }
                )); ;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (ConfiguracaoLocal_ViewModel)base.DataContext;

            // Clicks are ignored when there is no view model or while a command is running, so a
            // picker cannot change settings in the middle of a command.
            if (viewModel == null)
                return;

            if (viewModel.IsBusy)
                return;

            // Buttons are matched by reference, and at most one branch runs. Each path branch
            // assigns only when Funcoes.IsNotNull accepts the returned path; otherwise the current
            // value is kept.
            if (sender == BtnPathRecursos)
            {
                String f_Path = FuncoesDesktop.SelecionarDiretorio();

                if (Funcoes.IsNotNull(f_Path))
                    viewModel.ConfiguracaoAtual.ConexaoConfiguracao.PathRecursos = f_Path;
            }
            else if (sender == BtnPathBackup)
            {
                String f_Path = FuncoesDesktop.SelecionarDiretorio();

                if (Funcoes.IsNotNull(f_Path))
                    viewModel.ConfiguracaoAtual.ConexaoConfiguracao.PathAutoBackup = f_Path;
            }
            else if (sender == BtnPathReports)
            {
                String f_Path = FuncoesDesktop.SelecionarDiretorio();

                if (Funcoes.IsNotNull(f_Path))
                    viewModel.ConfiguracaoAtual.ConfiguracaoImpressao.PathReports = f_Path;
            }
            else if (sender == BtnImpressoraA4)
            {
                var dlg = new EscolherImpressora_Window();

                // The printer dialog returns its choice in Tag, so a null Tag leaves the
                // configured printer unchanged.
                dlg.ShowDialog();

                if (dlg.Tag != null)
                    viewModel.ConfiguracaoAtual.ConfiguracaoImpressao.ImpressoraA4 = dlg.Tag.ToString();
            }
            else if (sender == BtnImpressoraTermica)
            {
                var dlg = new EscolherImpressora_Window();

                dlg.ShowDialog();
                
                if (dlg.Tag != null)
                    viewModel.ConfiguracaoAtual.ConfiguracaoImpressao.ImpressoraTermica = dlg.Tag.ToString();
            }
            else if (sender == BtnPathSchemas)
            {
                String f_Path = FuncoesDesktop.SelecionarDiretorio();

                if (Funcoes.IsNotNull(f_Path))
                    viewModel.ConfiguracaoAtual.ConfiguracaoDfe.PastaSchemas = f_Path;
            }
            else if (sender == BtnPathDllSat)
            {
                // Unlike the other paths, this one is a file, and the picker is filtered to the
                // dll extension.
                String f_Path = FuncoesDesktop.SelecionarArquivo("Arquivo DLL", new string[] { "dll" });

                if (Funcoes.IsNotNull(f_Path))
                    viewModel.ConfiguracaoAtual.ConfiguracaoDfe.CaminhoDllSat = f_Path;
            }
            else if (sender == BtnCancelar)
            {
                // Cancelling closes the same way a successful apply does, but nothing is written
                // to disk.
                if (Funcoes.IsNull(this.AbaUuid))
                    this.Close();
                else
                    PantherTabs.Instancia.FecharAba(this.AbaUuid);
            }

            //força a atualização das binding dos campos de texto
            foreach (TextBox textBox in PanelPrincipal.GetChildren<TextBox>())
            {
                // UpdateTarget reads each bound source value back into its TextBox, and boxes
                // without a Text binding are skipped; this also runs after Cancelar.
                var binding = textBox.GetBindingExpression(TextBox.TextProperty);

                if (binding != null)
                    binding.UpdateTarget();
            }
        }
    }
}
