/*
 * Lists acquirer movements in a grid and drives the actions on them: search, add or edit in a
 * separate tab, print or email a report, and compensate movements against an account. On
 * initialization the window creates its AdquirenteMovimentacao_ViewModel and hooks its before and
 * after command events. Those hooks remember the selected movement before a search and reselect it
 * afterwards. Tabs opened from here are tracked by uuid, and the global tab-close event reruns the
 * search when one of them closes. Compensation runs in two flows: manually from the grid's rows,
 * or from a spreadsheet reviewed in a conciliation window. Both end by executing CompensarCommand
 * with the movements and an edited ContaMovimentacao.
 */
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for AdquirenteMovimentacaoListagem_Window.xaml
    /// </summary>
    public partial class AdquirenteMovimentacaoListagem_Window : MetroWindow, Shared.IPantherWindow
    {
        /// <summary>
        /// Id of the movement selected when a search starts, kept by AntesExecutarComando so
        /// DepoisExecutarComando can reselect the same record in the new results.
        /// </summary>
        private Int64? MovimentacaoId;

        public AdquirenteMovimentacaoListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ação para quando a janela for inicializada
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // AbaUuid must already be assigned when this runs. With a tab uuid the editing buttons
            // show and Sair is collapsed; without one only Sair remains.
            BtnCadastrar.Visibility = !AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility   = !AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility   = !AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility      =  AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;

            FuncoesDesktop.SetarFoco(TxtAdquirente);

            // Every handler below casts DataContext to this view model, so it has to exist before
            // any command, key or button event fires.
            this.DataContext = new AdquirenteMovimentacao_ViewModel();

            (this.DataContext as AdquirenteMovimentacao_ViewModel).AntesExecutarComando  += AntesExecutarComando;
            (this.DataContext as AdquirenteMovimentacao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
            (this.DataContext as AdquirenteMovimentacao_ViewModel).FiltroSomenteEmpresaAtual = false;

            // A user who may view but not alter movements gets the Alterar button relabelled as
            // Visualizar; its click handler is unchanged.
            if(!Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteMovimentacaoAlterar) && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteMovimentacaoVisualizar))
            {
                BtnAlterar_Icone.Kind  = PackIconKind.CommentSearch;
                BtnAlterar_Texto.Text  = "Visualizar";
            }

            // Must be created before BtnCadastrar_Click can add uuids to it and before
            // AoFecharUmaAba reads it.
            AbasAguardando = new List<String>();

            // PantherTabs.Instancia raises this for every tab that closes, not only tabs opened
            // here, so the handler filters by uuid.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            if ((e as Shared.PantherEventArgs).Texto == AbaUuid)
            {
                // When this window's own tab closes, the handler detaches itself so the shared tab
                // instance stops calling back into the closed window.
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            String uuid_fechada = ((Shared.PantherEventArgs)e).Texto;

            // Only tabs opened from this window trigger a refresh. Each uuid is removed after its
            // first refresh, so one closed cadastro tab causes exactly one new search.
            if (AbasAguardando.Contains(uuid_fechada))
            {
                (this.DataContext as AdquirenteMovimentacao_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(uuid_fechada);
            }
        }

        public String AbaUuid { get; set; }

        public List<String> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            AdquirenteMovimentacao_ViewModel contexto = (AdquirenteMovimentacao_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Clearing the selection before the search makes the id saved here the only link
                // to the previous row. For example, id 15 selected before, found at position 3
                // afterwards, gives SelectedIndex 3.
                MovimentacaoId = contexto.MovimentacaoSelecionada?.Id;
                contexto.MovimentacaoSelecionada = null;
            }
        }

        /// <summary>
        /// Ação ao terminar de executar os comandos
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            AdquirenteMovimentacao_ViewModel contexto = (AdquirenteMovimentacao_ViewModel)sender;

            // A cancelled command ends silently; a failed one shows the view model's
            // RespostaComando and skips the grid refresh.
            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // The grid update is marshalled onto the application's dispatcher at background
                // priority, wrapping the results in ClasseSource rows for the grid.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate
                {
                    GradeResultado.ItemsSource = ClasseSource.GetSource(contexto.Movimentacoes);

                    int idx = 0;

                    if (contexto.Movimentacoes.Any())
                    {
                        idx = 0;
                    }

                    if (MovimentacaoId.HasValue && MovimentacaoId.Value > 0)
                    {
                        // FindIndex returns -1 when the remembered id is not in the new results,
                        // which leaves the grid with no selection; with no remembered id the first
                        // row (index 0) is selected.
                        idx = contexto.Movimentacoes.FindIndex(v => v.Id == MovimentacaoId.Value);
                    }

                    GradeResultado.SelectedIndex = idx;
                }));
            }
        }

        /// <summary>
        /// Ação ao pressionar uma tecla
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled up front, and Handled goes back to false for every key
            // this method does not consume, so other keys keep their normal behaviour.
            e.Handled = true;

            AdquirenteMovimentacao_ViewModel contexto = this.DataContext as AdquirenteMovimentacao_ViewModel;

            if (e.Key == Key.Delete)
            {
                if (sender == TxtAdquirente)
                {
                    // Delete empties the field's filter in the view model instead of editing the
                    // text.
                    contexto.FiltroAdquirente = null;
                    return;
                }
                else if (sender == CmbTipo)
                {
                    contexto.FiltroTipo = null;
                    return;
                }

                e.Handled = false;
                return;
            }
            else if (e.Key == Key.F3)
            {
                // F3 reuses the button handler with the text box as sender; only TxtAdquirente
                // matches a branch there, so F3 elsewhere is swallowed without action.
                Button_Click(sender, e);
                return;
            }

            e.Handled = false;
        }

        /// <summary>
        /// Ação para ir a outra janela
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            AdquirenteMovimentacao_ViewModel contexto = this.DataContext as AdquirenteMovimentacao_ViewModel;

            //se foi no campo de adquirente ou se apertou o botão de adquirente
            if (sender == TxtAdquirente || sender == BtnAdquirente)
            {
                // The acquirer list is modal and returns its choice through Tag; a null Tag leaves
                // the current filter untouched.
                AdquirenteListagem_Window win = new AdquirenteListagem_Window();

                win.ShowDialog();

                if (win.Tag != null)
                {
                    contexto.FiltroAdquirente = (Adquirente)win.Tag;
                }
            }

            if (sender == BtnImprimir)
            {
                // Printing is ignored while the view model is busy.
                if (contexto.IsBusy)
                {
                    return;
                }

                //a lista de movimentações está com opções de seleção
                //pegar os selecionados na ordem da grade
                List<AdquirenteMovimentacao> Movimentacoes = GradeResultado.Items.GetItemsOrdenados<ClasseSource>().Where(x => x.Checado).ToList().GetContent<AdquirenteMovimentacao>();

                // The report prints only the checked rows, in the order the grid currently shows
                // them; if none are checked the list is empty.
                using (AdquirenteMovimentacaoRpt report = new AdquirenteMovimentacaoRpt())
                {
                    String filtros = string.Empty;

                    // Both FiltroDataI and FiltroDataF must have values here. Each part ends with
                    // " | " and Trim removes only the final space, so the text ends with "|".
                    filtros += $"Período: {contexto.FiltroDataI.Value:dd/MM/yyyy} a {contexto.FiltroDataF.Value:dd/MM/yyyy} | ";

                    // A null acquirer makes the comparison false, so the acquirer is left out of
                    // the filter text.
                    if (contexto.FiltroAdquirente?.Id > 0)
                    {
                        filtros += $"Adquirente: {contexto.FiltroAdquirente.Nome} | ";
                    }

                    if (contexto.FiltroTipo != null)
                    {
                        filtros += $"Tipo: {contexto.FiltroTipo.GetEnumDescription()} | ";
                    }

                    report.SetarParametro("Titulo", "Listagem de Adquirente Movimentação");
                    report.SetarParametro("Filtros", filtros.Trim());

                    // Cancel stops before anything is printed, and an empty path from the PDF save
                    // dialog also aborts.
                    var acao = FuncoesDesktop.GetAcaoRelatorio();
                    if (acao == Reports.ReportClass.AcaoRelatorio.Cancelar)
                    {
                        return;
                    }

                    if (acao == AcaoRelatorio.ExportarPdf)
                    {
                        report.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                        if (Funcoes.IsNull(report.PathExportar)) return;
                    }
                    else if (acao == AcaoRelatorio.EnviarEmail) 
                    {
                        report.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail("Adquirente Movimentação");
                    }

                    report.Acao = acao;

                    // After printing, Visualizar opens the prepared file in a viewer tab, while
                    // EnviarEmail opens an email tab with the exported PDF attached and a subject
                    // prefixed with the company's trade name.
                    report.ImprimirMovimentacoes(Movimentacoes);

                    if (report.Acao == AcaoRelatorio.Visualizar)
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Adquirente Movimentação - Relatório", report.PathPrepared);
                    }
                    else if (acao == AcaoRelatorio.EnviarEmail)
                    {
                        var atrib = new Email_Window.AtributosEnvioEmail();
                        atrib.Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] Adquirente Movimentação";
                        atrib.Anexos = new List<string>() { report.PathExportar };

                        PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Adquirente Movimentação", atrib);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the header checkbox state to every row's Checado; if ItemsSource is not a
        /// List&lt;ClasseSource&gt; nothing changes.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            //pegar todos os registros e setar a opção de todos
            (GradeResultado.ItemsSource as List<ClasseSource>)?.ForEach(f => f.Checado = (sender as CheckBox).IsChecked.Value);
        }

        /// <summary>
        /// Ação ao clicar no botão
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // Shared by Cadastrar and Alterar, with the sender choosing the mode. The guard checks
            // BtnCadastrar's state even when the sender is BtnAlterar.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
            {
                return;
            }

            AdquirenteMovimentacao_ViewModel View = this.DataContext as AdquirenteMovimentacao_ViewModel;

            if (sender == BtnAlterar)
            {
                if (GradeResultado.SelectedItem != null)
                {
                    // The grid's current row overrides the view model's selection. Without a grid
                    // selection the earlier MovimentacaoSelecionada stays, though each search
                    // clears it.
                    View.MovimentacaoSelecionada = ((GradeResultado.SelectedItem as ClasseSource).Content as AdquirenteMovimentacao);
                }

                if (View.MovimentacaoSelecionada == null)
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Movements already conciliated cannot be edited, so no tab opens for them.
                if (View.MovimentacaoSelecionada.IsConciliado)
                {
                    LorlarenBox.Show("Não é possível alterar uma movimentação já conciliada", "Movimentação conciliada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            //obter uuid da aba aberta para quando ela ser fechada, filtrar novamente
            String uuid = PantherTabs.Instancia.AbrirAba(typeof(AdquirenteMovimentacaoCadastro_Window), null, sender == BtnAlterar ? View.MovimentacaoSelecionada : null);

            // The uuid returned by AbrirAba is recorded so AoFecharUmaAba reruns the search when
            // that tab closes. Cadastrar passes null data, Alterar passes the selected movement.
            AbasAguardando.Add(uuid);
        }

        /// <summary>
        /// Ação ao clicar no botão sair
        /// </summary>
        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Tag is cleared before closing, so whoever reads this window's Tag after it closes
            // gets null.
            this.Tag = null;

            this.Close();
        }

        /// <summary>
        /// Ação ao clicar em compensar 
        /// </summary>
        private void BtnCompensarManual_Click(object sender, RoutedEventArgs e)
        {
            AdquirenteMovimentacao_ViewModel View = this.DataContext as AdquirenteMovimentacao_ViewModel;

            // With no search run yet, an empty list replaces the null ItemsSource, so the code
            // reaches the "none selected" message instead of failing.
            var movimentacoes = (GradeResultado.ItemsSource ?? new List<ClasseSource>()).GetContent<AdquirenteMovimentacao>(true);

            if (!movimentacoes.Any())
            {
                LorlarenBox.Show("Nenhuma movimentação selecionada", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            ContaMovimentacaoCadastro_Window conta_win = new ContaMovimentacaoCadastro_Window();
            // The account window starts with the sum of the movements' Valor converted to double.
            // Its Tag returns the edited ContaMovimentacao, and a null Tag means the flow was
            // abandoned.
            conta_win.TxtValor.Value = (double)movimentacoes.Sum(m => m.Valor);
            conta_win.GravarMovimentacao = false;

            conta_win.ShowDialog();

            if (conta_win.Tag == null)
            {
                return;
            }

            (View.CompensarCommand as CommandHandler).Execute(movimentacoes, (ContaMovimentacao)conta_win.Tag);
        }

        /// <summary>
        /// Ação ao clicar em compensar, enviando arquivo onde contém os dados a serem validados
        /// </summary>
        private async void BtnCompensarExcel_Click(object sender, RoutedEventArgs e)
        {
            AdquirenteMovimentacao_ViewModel contexto = this.DataContext as AdquirenteMovimentacao_ViewModel;

            //esta é usada no async, pois retorna e obter um erro, por isso variável
            List<AdquirenteMovimentacao> movimentacoes;

            try
            {
                // IsBusy is set first, and the finally block resets it on every exit, including
                // the early returns below.
                contexto.IsBusy = true;
                contexto.TextoAguardar = "Aguarde, carregando...";

                // LerRecebimentos reads the spreadsheet for a specific acquirer, so the flow
                // requires one in the filter.
                if (contexto.FiltroAdquirente == null || contexto.FiltroAdquirente.Id == 0)
                {
                    LorlarenBox.Show("Selecione um adquirente para continuar", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Left null so that a missing or nonexistent file, which makes the task return
                // early, reaches the "none found" message below.
                movimentacoes = null;

                await Task.Run(() =>
                {
                    // File selection and reading both run inside a thread-pool task, and the
                    // method resumes here after the await.
                    var arquivo = FuncoesDesktop.SelecionarArquivo("Planilha", new string[] { "xlsx", "xls", "csv" });

                    if (!File.Exists(arquivo))
                    {
                        return;
                    }

                    movimentacoes = AdquirenteBll.LerRecebimentos(contexto.FiltroAdquirente, arquivo);
                });

                if (movimentacoes == null || !movimentacoes.Any())
                {
                    LorlarenBox.Show("Nenhuma movimentação localizada", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // The conciliation window receives the read movements through Tag and returns the
                // list to compensate the same way; a null Tag means it was cancelled, and an empty
                // list shows a message.
                AdquirenteMovimentacaoConciliar_Window win = new AdquirenteMovimentacaoConciliar_Window();

                //enviando como parâmetro as movimentações que irão ser validdas 
                win.Tag = movimentacoes;
                win.ShowDialog();

                if (win.Tag == null)
                {
                    return;
                }

                movimentacoes = (List<AdquirenteMovimentacao>)win.Tag;

                if (!movimentacoes.Any())
                {
                    LorlarenBox.Show("Nenhuma movimentação localizada", "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                //guardando a conta para ser aberta depois
                ContaMovimentacao conta = new ContaMovimentacao()
                {
                    IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                    IsFiscal = true,
                    Valor = movimentacoes.Sum(m => m.Valor),
                    Documento = "Conciliação Cartões",
                    Observacao = $"Conciliação do adquirente {contexto.FiltroAdquirente.Nome} Id: {contexto.FiltroAdquirente.Id}"
                };

                //salva no lasttag e não no tag para não atrapalhar quando fechar a janela
                PantherTabs.Instancia.LastTag = conta;

                //abrindo a conta para vincular os sub-lançamentos
                ContaMovimentacaoCadastro_Window conta_win = new ContaMovimentacaoCadastro_Window();
                // The prefilled account is handed over through PantherTabs.Instancia.LastTag. For
                // example, movements of 100.00 and 50.50 give Valor 150.50, marked fiscal, for the
                // current company.
                conta_win.GravarMovimentacao = false;
                conta_win.ShowDialog();

                if (conta_win.Tag == null)
                {
                    return;
                }

                // The busy flag is dropped before CompensarCommand runs, with the movements and
                // the account edited in the previous window; finally clears it again.
                contexto.IsBusy = false;

                //comando que irá realizar a compensação das movimentações, enviando as movs e a conta que foi editada na tela anterior
                (contexto.CompensarCommand as CommandHandler).Execute(movimentacoes, (ContaMovimentacao)conta_win.Tag);
            }
            finally
            {
                contexto.IsBusy = false;
            }
        }
    }
}
