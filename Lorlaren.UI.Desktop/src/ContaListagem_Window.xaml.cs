/*
 * Lists bank accounts through a Conta_ViewModel, in one of two modes chosen by AbaUuid. With
 * AbaUuid set it runs as a management tab with create, edit, delete, bank-file and boleto buttons.
 * Without it, it is a picker whose selected account is handed back in Tag when it closes. The
 * window hooks the view model's before and after command events to confirm deletes, keep the
 * selection across searches, apply TipoFiltro, ask for a start date and build boleto PDFs. Callers
 * must set TextoPesquisa, SomenteAtivos, TipoFiltro and _FormaEmissaoBoleto before OnInitialized
 * runs, because that method reads them once.
 */
using MahApps.Metro.Controls;
using MaterialDesignThemes.Wpf;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using LorlarenMessageBox;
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
    /// Interaction logic for ContaListagem_Window.xaml
    /// </summary>
    public partial class ContaListagem_Window : MetroWindow, IPantherWindow
    {
        /// <summary>
        /// When this has a value before OnInitialized, it becomes the view model's
        /// FiltroFormaEmissaoBoleto and the matching combo is locked.
        /// </summary>
        public FormaEmissaoBoleto? _FormaEmissaoBoleto = null;
        public ContaListagem_Window()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Applied after every search by removing accounts whose Tipo differs, so a null value
        /// keeps all results.
        /// </summary>
        public TipoConta? TipoFiltro { get; set; }

        /// <summary>
        /// When true, OnInitialized forces FiltroStatus to Ativo and disables the status combo so
        /// the user cannot widen it.
        /// </summary>
        public bool SomenteAtivos { get; set; }

        /// <summary>
        /// Initial search text. When it is not empty, OnInitialized runs a search right away.
        /// </summary>
        public string TextoPesquisa { get; set; }

        #region Properties and Data Members
        /// <summary>
        /// Id of the account that was selected before the last search, or -1 for none, in which
        /// case DepoisExecutarComando selects the first result instead.
        /// </summary>
        private int _ContaId = -1;
        #endregion


        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // A set AbaUuid means the window is hosted as a tab, so the management buttons show
            // and Selecionar and Sair are hidden; with no AbaUuid the reverse holds.
            this.BtnCadastrar.Visibility = (!Funcoes.IsNull(this.AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnAlterar.Visibility = (!Funcoes.IsNull(this.AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnExcluir.Visibility = (!Funcoes.IsNull(this.AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnArquivosBanco.Visibility = (!Funcoes.IsNull(this.AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnBoletosApi.Visibility = (!Funcoes.IsNull(this.AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnConsultarLiquidados.Visibility = (!Funcoes.IsNull(this.AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;

            this.BtnSelecionar.Visibility = (Funcoes.IsNull(this.AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            this.BtnSair.Visibility = (Funcoes.IsNull(this.AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;

            //Verifica se pode visualizar
            if ((!Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivContaAlterar)) && (Lorlaren.Business.Sessao.Current.PermiteAcesso(Lorlaren.Business.NivelAcessoBll.NivContaVisualizar)))
            {
                // Users who may view but not alter see the alter button relabelled as Visualizar,
                // with a magnifier icon.
                this.BtnAlterar_Icone.Kind = PackIconKind.MagnifyPlusOutline;
                this.BtnAlterar_Texto.Text = "Visualizar";
            }

            // A fresh view model is created on each initialization, and the two handlers
            // subscribed next are how the window takes part in its commands.
            this.DataContext = new Conta_ViewModel();

            (this.DataContext as Conta_ViewModel).AntesExecutarComando += this.AntesExecutarComando;
            (this.DataContext as Conta_ViewModel).DepoisExecutarComando += this.DepoisExecutarComando;

            // Created before subscribing to tab closing, because AoFecharUmaAba reads this list.
            this.AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += new EventHandler<EventArgs>(this.AoFecharUmaAba);

            //Atribui as strings de pesquisa
            (this.DataContext as Conta_ViewModel).ParametroBusca = this.TextoPesquisa;

            if (this.SomenteAtivos)
            {
                (this.DataContext as Conta_ViewModel).FiltroStatus = AtivoInativo.Ativo;
                this.CmbAtivoInativo.IsEnabled = false;
            }

            // Runs only after ParametroBusca and the status filter are set, so this first search
            // already uses them.
            if (!Funcoes.IsNull(this.TextoPesquisa))
            {
                (this.DataContext as Conta_ViewModel).PesquisarCommand.Execute(null);
            }

            //Define o contexto dos menus de consulta de liquidados
            this.MenuConsultaDataEspecifica.DataContext = this.DataContext as Conta_ViewModel;
            // Context menus are not part of the window's visual tree and do not inherit its
            // DataContext, so the view model is assigned to these items explicitly.
            this.MenuConsultaUltimos7Dias.DataContext = this.DataContext as Conta_ViewModel;

            FuncoesDesktop.SetarFoco(this.TxtPesquisa);

            //Verifica se veio a forma de emissao de boleto do filtro da tela pai
            if (this._FormaEmissaoBoleto != null && this._FormaEmissaoBoleto.HasValue)
            {
                (this.DataContext as Conta_ViewModel).FiltroFormaEmissaoBoleto = this._FormaEmissaoBoleto;
                this.CmbFormaEmissaoBoleto.IsEnabled = false;
            }
        }

        #region Métodos IPantherWindow
        /// <summary>
        /// F5, F6 and Escape are always marked handled, even when the target button is hidden or
        /// disabled; any other key is passed on.
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                // Passing BtnCadastrar as the sender makes BtnCadastrar_Click open an empty
                // new-record tab. That method also checks the button's visibility itself.
                this.BtnCadastrar_Click(this.BtnCadastrar, e);
                return;
            }

            if (e.Key == Key.F6)
            {
                if ((this.BtnSelecionar.IsEnabled) && (this.BtnSelecionar.IsVisible))
                    this.BtnSelecionar_Click(this.BtnSelecionar, e);
                return;
            }

            if (e.Key == Key.Escape)
            {
                if ((this.BtnSair.IsEnabled) && (this.BtnSair.IsVisible))
                    this.BtnSair_Click(this.BtnSair, e);
                return;
            }

            e.Handled = false;
        }
        #endregion

        #region Métodos PantherTabs
        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// When this window's own tab closes, it unsubscribes from the PantherTabs singleton so it
        /// no longer receives events. When a tab it opened closes, it searches again and stops
        /// waiting for that tab; any other tab is ignored.
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= this.AoFecharUmaAba;
                return;
            }
            String uuid = (e as PantherEventArgs).Texto;
            if (this.AbasAguardando.Contains(uuid))
            {
                (this.DataContext as Conta_ViewModel).PesquisarCommand.Execute(null);
                this.AbasAguardando.Remove(uuid);
                FuncoesDesktop.SetarFoco(this.TxtPesquisa);
            }
        }
        #endregion

        /// <summary>
        /// Runs before each view model command and can stop it by setting ComandoCancelado. A
        /// delete needs a selected account with a nonzero Id and then a Yes answer.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            Conta_ViewModel contexto = (Conta_ViewModel)sender;
            if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                if ((contexto.ContaSelecionada == null) || (contexto.ContaSelecionada.Id == 0))
                {
                    LorlarenBox.Show("Selecione uma conta para continuar", "Nenhuma departamento selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    contexto.ComandoCancelado = true;
                }

                // Skipped once cancelled, so a null selection is never read for its Nome.
                if (!contexto.ComandoCancelado)
                {
                    contexto.ComandoCancelado = (LorlarenBox.Show("Você realmente deseja excluir a departamento \"" + contexto.ContaSelecionada.Nome + "\"?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes);
                }
            }
            else if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                //Guarda o ID da ultima conta selecionada
                this._ContaId = -1;
                // With no selection, the null-conditional comparison is false and _ContaId stays
                // -1.
                if (contexto.ContaSelecionada?.Id > 0)
                {
                    this._ContaId = contexto.ContaSelecionada.Id;
                }

                //Limpa a seleção 
                contexto.ContaSelecionada = null;
            }

            //Se for consultar os boletos liquidados pede a data inicial para consulta
            if (contexto.ComandoExecutado == contexto.ConsultarBoletosLiquidadosCommand)
            {
                // Dispatcher.Invoke runs the prompt on the UI thread and blocks until it returns,
                // so Tag holds the typed date text before the command goes on.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    contexto.Tag = LorlarenInputBox.Show("Formato (DD/MM/AAAA)", "Digite a data inicial para consulta dos boletos liquidados até hoje", MessageBoxImage.Asterisk, DateTime.Now.ToString("dd/MM/yyyy"));
                }));
            }
        }

        /// <summary>
        /// Runs after each command. Cancelled commands stop here, while failures show
        /// RespostaComando and still fall through to the branches below.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            Conta_ViewModel contexto = (Conta_ViewModel)sender;
            if (contexto.ComandoCancelado)
            {
                return;
            }

            if (!contexto.Sucesso)
            {
                LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                if (!contexto.ComandoCancelado)
                {
                    // A new search follows the delete. The deleted account is still selected, so
                    // its Id is stored, Find returns null and nothing ends up selected. For
                    // example, deleting Id 12 leaves no selection.
                    contexto.PesquisarCommand.Execute(sender);
                }
            }
            else if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                //Verifica se tem filtro de Tipo de Conta
                if (this.TipoFiltro != null)
                {
                    // Filters the list in place, so for example with TipoFiltro set, every account
                    // of any other Tipo disappears from the results.
                    contexto.Contas.RemoveAll(c => c.Tipo != this.TipoFiltro.Value);
                }

                //Senão selecionou, pega o primeiro resultado da pesquisa
                if (this._ContaId != -1)
                {
                    // If the stored account is missing from the new results, Find gives null and
                    // the selection stays empty, with no fallback to the first row.
                    contexto.ContaSelecionada = contexto.Contas.Find(cid => cid.Id == this._ContaId);
                }
                else if (contexto.Contas.Any())
                {
                    contexto.ContaSelecionada = contexto.Contas.First();
                }
            }
            else if (Funcoes.IsIn(contexto.ComandoExecutado, contexto.ConsultarBoletosLiquidadosCommand, contexto.ConsultarBoletosLiquidadosUltimos7DiasCommand))
            {
                //Gera os PDFs de cada fatura para ficar salvo no banco
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // Tag is expected to hold the liquidated boletos; if it holds anything else,
                    // the cast gives null and no PDFs are made.
                    List<FaturaBoleto> ListagemFatura = contexto.Tag as List<FaturaBoleto>;
                    if (ListagemFatura != null)
                    {
                        foreach (FaturaBoleto item in ListagemFatura)
                        {
                            // Each boleto gets its own report and connection, disposed afterwards.
                            // The company and person are loaded fully and the invoice simply, then
                            // the PDF is built, kept in Arquivo and saved for that invoice. All of
                            // this runs on the UI thread.
                            using (BoletoRpt boletoRpt = new BoletoRpt())
                            using (Conexao conexao = new Conexao())
                            {
                                Empresa empresa = new EmpresaDal(conexao).Carregar(item.Fatura.IdEmpresa, CargaBusca.Completa);
                                Pessoa pessoa = new PessoaDal(conexao).Carregar(item.Fatura.Pessoa.Id, CargaBusca.Completa);
                                item.Fatura = new FaturaDal(conexao).Carregar(item.Fatura.Id, CargaBusca.Simples);
                                item.Arquivo = boletoRpt.GerarPdf(item, empresa, pessoa);
                                new FaturaBoletoDal(conexao).SalvarArquivo(item.Fatura.Id, item.Arquivo);
                            }
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// A double-click acts as Selecionar only in picker mode, where that button is visible.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if ((this.BtnSelecionar.IsEnabled) && (this.BtnSelecionar.IsVisible))
            {
                this.BtnSelecionar_Click(sender, e);
            }
        }

        /// <summary>
        /// Shared by create and alter, with the sender deciding which. It does nothing while the
        /// view model is busy or while BtnCadastrar is hidden, which covers picker mode.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            Conta_ViewModel contexto = this.DataContext as Conta_ViewModel;
            if ((contexto == null) || (contexto.IsBusy))
            {
                return;
            }

            if ((!this.BtnCadastrar.IsEnabled) || (!this.BtnCadastrar.IsVisible))
            {
                return;
            }

            Conta conta = null;
            if (sender == this.BtnAlterar)
            {
                conta = contexto.ContaSelecionada;
                if ((conta == null) || (conta.Id == 0))
                {
                    LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // A null conta opens an empty form. The returned uuid is recorded so that closing that
            // tab refreshes this list.
            String uuid = PantherTabs.Instancia.AbrirAba(typeof(ContaCadastro_Window), null, conta);
            this.AbasAguardando.Add(uuid);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            Conta conta = (this.DataContext as Conta_ViewModel).ContaSelecionada;
            if ((conta == null) || (conta.Id == 0))
            {
                LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Tag carries the chosen account back to the opener; BtnSair_Click sets it to null to
            // signal no selection.
            this.Tag = conta;
            this.Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = null;
            this.Close();
        }

        /// <summary>
        /// Shared key handler for the search box and the filter combos. Delete clears the filter of
        /// the combo that raised it. Ctrl+Enter in the search box moves into the grid. Other keys
        /// are left unhandled.
        /// </summary>
        private void TxtPesquisa_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            //Controla a tecla delete, para limpar o campo de busca 
            if ((sender == this.CmbEmpresa) && (e.Key == Key.Delete))
            {
                (this.DataContext as Conta_ViewModel).FiltroEmpresa = null;
                // The company combo's selection is also cleared here, and the key stays marked
                // handled.
                this.CmbEmpresa.SelectedItem = null;
            }
            else if (e.Key == Key.Delete)
            {
                if (sender == this.CmbAtivoInativo)
                {
                    (this.DataContext as Conta_ViewModel).FiltroStatus = null;
                    return;
                }

                if (sender == this.CmbFormaEmissaoBoleto)
                {
                    (this.DataContext as Conta_ViewModel).FiltroFormaEmissaoBoleto = null;
                    return;
                }
            }
            else if ((sender == this.TxtPesquisa) && (e.KeyboardDevice.Modifiers == ModifierKeys.Control) && (e.Key == Key.Return))
            {
                if (this.GradeResultado.Items.Count > 0)
                {
                    this.GradeResultado.Focus();
                    // Moves keyboard focus to the first column of the first row. When the grid is
                    // empty, the key is passed on unhandled.
                    this.GradeResultado.CurrentCell = new DataGridCellInfo(this.GradeResultado.Items[0], this.GradeResultado.Columns[0]);
                    this.GradeResultado.BeginEdit();
                    this.GradeResultado.CommitEdit();
                }
                else
                {
                    e.Handled = false;
                }
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// A normal click opens the button's context menu, whose items hold the view model as
        /// DataContext.
        /// </summary>
        private void BtnConsultarLiquidados_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsOpen = true;
        }

        private void BtnArquivosBanco_Click(object sender, RoutedEventArgs e)
        {
            Conta_ViewModel contexto = this.DataContext as Conta_ViewModel;
            if ((contexto == null) || (contexto.IsBusy))
            {
                return;
            }

            // The current selection, which may be null, is passed to the new tab. The tab is not
            // added to AbasAguardando, so closing it does not refresh this list.
            PantherTabs.Instancia.AbrirAba(typeof(ContaRemessaListagem_Window), null, contexto.ContaSelecionada);
        }

        private void BtnBoletosApi_Click(object sender, RoutedEventArgs e)
        {
            Conta_ViewModel contexto = this.DataContext as Conta_ViewModel;
            if (contexto != null)
            {
                if ((contexto == null) || (contexto.IsBusy))
                {
                    return;
                }

                // Opens the API boleto emissions listing for the current selection, unless the
                // view model is busy; the tab is not tracked in AbasAguardando.
                PantherTabs.Instancia.AbrirAba(typeof(ContaEmissoesBoletoApiListagem_Window), null, contexto.ContaSelecionada);
            }
        }
    }
}
