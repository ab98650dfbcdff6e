/*
 * Lists inutilização records and exports the XML of chosen ones. A successful PesquisarCommand
 * fills the grid with the view model's Inutilizacoes wrapped as ClasseSource rows, each carrying a
 * Checado flag. The header checkbox sets that flag on every row. The export button unwraps the
 * checked rows, asks for a folder and hands both to ExportarXmlCommand: the rows go through the
 * view model's Tag and the folder as the command parameter. The after-command handler shows
 * failures and export warnings. Pressing Delete clears the company or model filter, the register
 * button opens the registration window as a tab, and Escape or Sair closes this window.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para DfeInutilizacaoListagem_Window.xaml
    /// </summary>
    public partial class DfeInutilizacaoListagem_Window : MahApps.Metro.Controls.MetroWindow, Lorlaren.UI.Desktop.Shared.IPantherWindow
    {
        public DfeInutilizacaoListagem_Window()
        {
            InitializeComponent();
        }

        public bool Selecionar { get; set; } = false;

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Both command events are hooked here. The window also registers on the PantherTabs
            // tab-closed event, and AbasAguardando starts as an empty list.
            this.DataContext = new DfeInutilizacao_ViewModel(null);
            (this.DataContext as DfeInutilizacao_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as DfeInutilizacao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
            AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Same pattern as elsewhere: only Escape is marked handled, and it is routed to
            // BtnSair_Click with BtnSair as sender.
            e.Handled = true;
            if (e.Key == Key.Escape)
                BtnSair_Click(BtnSair, e);
            else
                e.Handled = false;
        }

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
          
        }

        private void AntesExecutarComando(object? sender, EventArgs e)
        {
            DfeInutilizacao_ViewModel contexto = (DfeInutilizacao_ViewModel)sender!;
            
        }

        private void DepoisExecutarComando(object? sender, EventArgs e)
        {
            DfeInutilizacao_ViewModel contexto = (DfeInutilizacao_ViewModel)sender!;

            // Cancellation is checked before success, so a cancelled command shows nothing even if
            // Sucesso is false.
            if (contexto.ComandoCancelado)
                return;

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // After a search, the grid gets the wrapped source on the UI thread. The header
            // checkbox and the export button both read the grid back through this
            // List<ClasseSource>.
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    GradeResultado.ItemsSource = ClasseSource.GetSource<DfeInutilizacao>(contexto.Inutilizacoes);
                }));

            else if(contexto.ComandoExecutado == contexto.ExportarXmlCommand)
            {
                // A successful export can still carry warnings, and these are shown only when
                // AvisosComando is not null.
                if (Funcoes.IsNotNull(contexto.AvisosComando))
                    LorlarenMessageBox.LorlarenBox.Show(contexto.AvisosComando, "Avisos", MessageBoxButton.OK, MessageBoxImage.Exclamation);

            }
        }

        /// <summary>
        /// Copies the header checkbox state to every row. Does nothing until the grid holds a
        /// List&lt;ClasseSource&gt; from a search.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ((this.GradeResultado.ItemsSource as List<ClasseSource>))?.ForEach(c => c.Checado = (sender as CheckBox).IsChecked.Value);
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DfeInutilizacao_ViewModel contexto = (DfeInutilizacao_ViewModel)this.DataContext;
            // Delete in the company or model box sets that filter to null. Other keys and senders
            // pass through, because e.Handled is never set here.
            if (e.Key == Key.Delete)
            {
                if (sender == this.CmbEmpresa)
                    contexto.FiltroEmpresa = null;
                else if (sender == CmbModelo)
                    contexto.FiltroModelo = null;
            }
        }
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            PantherTabs.Instancia.AbrirAba(typeof(DfeInutilizacaoCadastro_Window));
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Tag is cleared before the window or tab is closed.
            Tag = null;
            if (Funcoes.IsNull(AbaUuid))
                Close();
            else
                PantherTabs.Instancia.FecharAba(AbaUuid);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Before any search, the grid's ItemsSource isn't a List<ClasseSource>, so the cast
            // yields null. The empty sequence is used instead, and the warning below is shown.
            DfeInutilizacao_ViewModel contexto = (DfeInutilizacao_ViewModel)this.DataContext;

            // Obtendo os itens selecionados
            List<DfeInutilizacao> itensSelecionados = ClasseSource.GetContent<DfeInutilizacao>((this.GradeResultado.ItemsSource as List<ClasseSource>)?.Where(x => x.Checado) ?? Enumerable.Empty<ClasseSource>());

            // Verifica se ha itens selecionados
            if (!itensSelecionados.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione ao menos uma faixa para continuar", "Exportar Xmls", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            string pasta = FuncoesDesktop.SelecionarDiretorio();

            // Any returned path that isn't an existing directory, an empty one included, ends the
            // action without exporting.
            if (!Directory.Exists(pasta))
                return;

            // Tag must hold the selected records before Execute runs. The result comes back
            // through DepoisExecutarComando.
            contexto.Tag = itensSelecionados;
            contexto.ExportarXmlCommand.Execute(pasta);
        }
    }
}
