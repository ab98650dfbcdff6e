/*
 * Code-behind for the freight document (ConhecimentoTransporte) editing screen, which forwards
 * most actions to ConhecimentoTransporte_ViewModel. The view model fires AntesExecutarComando
 * before each command, where this window can set ComandoCancelado or place input in Tag. It fires
 * DepoisExecutarComando afterwards, where the window reports the outcome or opens a follow-up tab.
 * Lookup dialogs and the emitente text box fill the document's emitente, cities and dfe list. When
 * a new emitente must be registered, a separate PessoaCadastro tab opens and a background task
 * waits until AoFecharUmaAba sees that tab close.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using Lorlaren.Reports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Lorlaren.Core.Dal;
using LorlarenMessageBox;
using Lorlaren.Tools;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Implementação de tela para cadastro de um ctr
    /// </summary>
    public partial class ConhecimentoCadastro_Window : MetroWindow, IPantherWindow
    {
        #region Contrutores
        ///<summary>
        ///Construtor padrão
        ///</summary>
        public ConhecimentoCadastro_Window()
        {
            InitializeComponent();
        }

        #endregion

        #region Auxiliares

        /// <summary>
        /// Indica se a tela está aguardando o fechamento de uma aba
        /// </summary>
        private volatile bool _aguardandoAba;
        /// <summary>
        /// Set by the emitente-registration flow and cleared by AoFecharUmaAba. A background task
        /// polls it, and volatile makes each read see the latest write from the UI thread.
        /// </summary>
        private bool AguardandoAba { get { return _aguardandoAba; } set { _aguardandoAba = value; } }

        #endregion Auxiliares

        #region Eventos de Tela
        ///<summary>
        ///Evento de inicialização da tela
        ///</summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            FuncoesDesktop.SetarFoco(TxtSerie);

            // Both handlers are attached before the view model runs InicializarCommand, so they
            // also see that first command.
            var viewModel = new ConhecimentoTransporte_ViewModel();
            viewModel.AntesExecutarComando += AntesExecutarComando;
            viewModel.DepoisExecutarComando += DepoisExecutarComando;

            DataContext = viewModel;

            // The menu items get the view model directly instead of relying on inheriting the
            // window's DataContext.
            MenuImportarXml.DataContext = DataContext;
            MenuAlterar.DataContext = DataContext;
            MenuGerarFaturas.DataContext = DataContext;
            MenuRatearValorFrete.DataContext = DataContext;
            MenuExcluir.DataContext = DataContext;

            //Recupera Conhecimento da aba
            var conhecimento = (ConhecimentoTransporte)PantherTabs.Instancia.LastTag;
            viewModel.InicializarCommand.Execute(conhecimento);

            // An Id of 0 marks a document that has not been saved yet, so the screen opens in edit
            // mode.
            if (conhecimento != null && conhecimento.Id == 0)
            {
                viewModel.IsEditando = true;
            }

            // This subscription lets the emitente-registration wait in Button_Click end when its
            // tab closes.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }

        /// <summary>
        /// Evento de acionar um atalho na janela
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            var contexto = (ConhecimentoTransporte_ViewModel)DataContext;
            // Shortcuts are ignored while a command or the emitente-registration wait is running.
            if (contexto.IsBusy)
            {
                return;
            }

            // The key is marked handled in advance and released at the end if neither F5 case
            // applied. F5 saves while editing and starts a new document otherwise, but only if
            // PermiteCadastrar is set.
            e.Handled = true;
            if (contexto.IsEditando && e.Key == Key.F5)
            {
                contexto.SalvarCommand.Execute(null);
                return;
            }
            if (contexto.IsNotEditando && e.Key == Key.F5 && contexto.PermiteCadastrar)
            {
                contexto.CadastrarCommand.Execute(null);
                return;
            }

            e.Handled = false;
        }

        #endregion

        #region Eventos Auxiliares

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            var contexto = (ConhecimentoTransporte_ViewModel)DataContext;
            var uuid = ((PantherEventArgs)e).Texto;
            // Only tabs listed in AbasAguardando end the wait, so closing an unrelated tab leaves
            // the background task polling.
            if (AbasAguardando.Contains(uuid))
            {
                contexto.Tag = null;
                AguardandoAba = false;
            }
        }

        /// <summary>
        /// Runs before a view-model command. Setting ComandoCancelado here stops the command, and
        /// DepoisExecutarComando then returns early.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = (ConhecimentoTransporte_ViewModel)sender;

            if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // Answering No to the confirmation cancels the deletion. Yes lets it proceed.
                contexto.ComandoCancelado =
                    LorlarenMessageBox.LorlarenBox.Show("Deseja excluir este documento?", "Excluir Conhecimento", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No;
                return;
            }

            if (contexto.ComandoExecutado == contexto.GerarFaturasCommand)
            {
                // Before this step the view model has put a list of faturas in Tag. If that list
                // is not empty, generation is cancelled and the existing faturas are opened in a
                // listing tab instead.
                if (((List<Fatura>)contexto.Tag).Any())
                {
                    contexto.ComandoCancelado = true;
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(()
                        =>
                    {
                        PantherTabs.Instancia.AbrirAba(typeof(FaturaListagem_Window), "Contas a Pagar", FaturaTipo.ContasPagar, contexto.ConhecimentoSelecionado);
                    }));

                    return;
                }
            }
            else if (contexto.ComandoExecutado == contexto.ImportarXmlCommand)
            {
                // Dispatcher.Invoke runs the file picker synchronously on the UI thread, so Tag is
                // filled before the command continues. If the chosen path is null or empty, the
                // import is cancelled.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(()
                        =>
                {
                    contexto.Tag = FuncoesDesktop.SelecionarArquivo("Arquivo Xml", new string[] { "xml"});
                    contexto.ComandoCancelado = Funcoes.IsNull((contexto.Tag).ToString());
                }));
            }

        }

        /// <summary>
        /// Runs after a view-model command. A cancelled command shows nothing, and a failed one
        /// shows RespostaComando. Only a successful command reaches the per-command actions below.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (ConhecimentoTransporte_ViewModel)sender;

            //Se a execução foi cancelada não delve executar o procedimento abaixo
            if (contexto.ComandoCancelado)
            {
                return;
            }

            //Se o comando executado não for um sucesso notifica o erro na tela
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (contexto.ComandoExecutado == contexto.SalvarCommand)
            {
                LorlarenMessageBox.LorlarenBox.Show("Conhecimento salvo com sucesso", "Salvar CTe", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                LorlarenMessageBox.LorlarenBox.Show("Conhecimento excluído com sucesso", "Excluir CTe", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else if (contexto.ComandoExecutado == contexto.GerarFaturasCommand)
            {
                // Once faturas have been generated, the installments screen opens for the same
                // document.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(()
                        =>
                {
                    PantherTabs.Instancia.AbrirAba(typeof(FaturaGerarParcelas_Window), "Contas a Pagar", FaturaTipo.ContasPagar, contexto.ConhecimentoSelecionado);
                }));
            }
            else if (contexto.ComandoExecutado == contexto.RatearValorFreteCommand)
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(()
                       =>
                {
                    //Atualizar grade de dfe após o rateio
                    GradeDfe.Items.Refresh();
                }));
            }
            
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F3 routes the focused text box into Button_Click as sender. This opens the lookup
            // dialog that belongs to that box (emitente, origin city or destination city).
            e.Handled = true;
            if (e.Key == Key.F3)
            {
                Button_Click(sender, e);
                return;
            }

            e.Handled = false;
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var contexto = (ConhecimentoTransporte_ViewModel)DataContext;

            // Only TxtEmitenteId is handled. Nothing happens outside edit mode or while busy.
            if (!contexto.IsEditando || contexto.IsBusy)
            {
                return;
            }

            if (sender == TxtEmitenteId)
            {
                if (Funcoes.IsNotNull(TxtEmitenteId.Text))
                {
                    Pessoa pessoaEncontrada = null;

                    using (var conexao = new Conexao())
                    {
                        // When the trimmed text equals its OnlyNumber form, it is first tried as a
                        // person Id. If no person is found and the OnlyNumber result has 11 or 14
                        // characters, it is tried again as a CPF/CNPJ. For example, an 11-digit
                        // entry goes through both lookups if no person has that Id.
                        if (Funcoes.OnlyNumber(TxtEmitenteId.Text) == TxtEmitenteId.Text.Trim())
                        {
                            var pessoaDal = new PessoaDal(conexao);
                            pessoaEncontrada = pessoaDal.Carregar(Funcoes.StrToLongDef(TxtEmitenteId.Text, 0));
                        }

                        var cpfCnpj = Funcoes.OnlyNumber(TxtEmitenteId.Text);

                        if (pessoaEncontrada == null)
                        {
                            if ((cpfCnpj.Length == 11 || cpfCnpj.Length == 14))
                            {
                                var pessoaDal = new PessoaDal(conexao);
                                pessoaEncontrada = pessoaDal.Carregar(cpfCnpj);
                            }
                        }
                    }
                    

                    if (pessoaEncontrada != null)
                    {
                        // An inactive person is rejected with a warning. The previous emitente is
                        // kept and no picker opens.
                        if (!pessoaEncontrada.IsAtivo)
                        {
                            LorlarenMessageBox.LorlarenBox.Show("A pessoa selecionado não está ativa",
                                "Operação não realizada", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        contexto.ConhecimentoSelecionado.Emitente = pessoaEncontrada;
                        return;
                    }

                    // If no person matched, the person picker opens prefilled with the typed text,
                    // because sender is TxtEmitenteId.
                    Button_Click(sender, e);

                    //Caso volte nulo deve retornar o foco
                    if (contexto.ConhecimentoSelecionado.Emitente == null)
                    {
                        // The picker was closed without choosing anyone, so focus returns to the
                        // field.
                        FuncoesDesktop.SetarFoco(TxtEmitenteId);
                        return;
                    }
                }
                else
                {
                    // Clearing the text clears the emitente.
                    contexto.ConhecimentoSelecionado.Emitente = null;
                }
            }
        }

        /// <summary>
        /// Evento de clique dos botões da tela
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (ConhecimentoTransporte_ViewModel)DataContext;
            // All button actions are ignored while busy, including the wait for a new emitente's
            // registration tab.
            if (contexto.IsBusy)
            {
                return;
            }

            //Seleção de Pessoa para Emitente
            if (sender == BtnEmitente || sender == TxtEmitenteId)
            {
                // The chosen person becomes the emitente; its name shows through the binding.
                var window = new PessoaListagem_Window();
                window.TextoPesquisa = TxtEmitenteId.Text;
                window.ShowDialog();

                if (window.Tag != null)
                {
                    var pessoa = (Pessoa)window.Tag;
                    contexto.ConhecimentoSelecionado.Emitente = pessoa;
                }
            }

            //Seleção de Cidade de Origem
            if (sender == BtnCidadeOrigem || sender == TxtCidadeOrigem)
            {
                // If the picker closes without a selection, Tag stays null and the current city is
                // kept.
                var window = new CidadeListagem_Window();
                window.ShowDialog();

                if (window.Tag != null)
                {
                    contexto.ConhecimentoSelecionado.CidadeOrigem = (Cidade)window.Tag;
                }
            }

            //Seleção de Cidade de Destino
            if (sender == BtnCidadeDestino || sender == TxtCidadeDestino)
            {
                // The else-if chain below hangs off this if. Because each branch compares sender
                // with a different control, at most one branch runs.
                var window = new CidadeListagem_Window();
                window.ShowDialog();

                if (window.Tag != null)
                {
                    contexto.ConhecimentoSelecionado.CidadeDestino = (Cidade)window.Tag;
                    return;
                }
            }

            //Seleção de Ctr
            else if (sender == BtnCarregar)
            {
                // The view model is handed to the load dialog through its Tag. That dialog returns
                // a ConhecimentoTransporte holding emitente, série and número, or null if
                // cancelled. CarregarCommand then reads the returned value from contexto.Tag.
                contexto.Tag = null;
                var window = new ConhecimentoCarregar_Window();
                window.Tag = DataContext;
                window.ShowDialog();

                if (window.Tag == null)
                {
                    return;
                }

                contexto.Tag = window.Tag;
                contexto.CarregarCommand.Execute(null);
            }

            //Pesquisa de Conhecimento
            else if (sender == BtnPesquisar)
            {
                // The listing dialog returns the chosen document in its Tag, and CarregarCommand
                // loads it from contexto.Tag.
                var window = new ConhecimentoListagem_Window();
                window.ShowDialog();

                if (window.Tag == null)
                {
                    return;
                }

                contexto.Tag = window.Tag;
                contexto.CarregarCommand.Execute(null);
            }

            //Pesquisa e Adiciona Dfe no Conhecimento
            else if (sender == BtnDfe_Adicionar)
            {
                // LastTag is set to false before the dfe listing opens.
                PantherTabs.Instancia.LastTag = false;
                var window = new DfeListagem_Window();
                window.SelecionarVarios = true;
                window.ShowDialog();

                if (window.Tag != null)
                {
                    //Alimenta o dfe novo na lista atual do conhecimento
                    var dfesDoConhecimento = new List<DfeConhecimentoTransporte>();
                    if (contexto.ConhecimentoSelecionado.DfesProxy != null)
                        dfesDoConhecimento.AddRange(contexto.ConhecimentoSelecionado.DfesProxy);

                    foreach (var item in window.Tag as List<Dfe>)
                    {
                        var dfeConhecimento = new DfeConhecimentoTransporte { Conhecimento = contexto.ConhecimentoSelecionado, Dfe = item};
                        dfesDoConhecimento.Add(dfeConhecimento);
                    }

                    contexto.ConhecimentoSelecionado.DfesProxy = dfesDoConhecimento;

                    //Efetua o rateio de frete nos dfes
                    contexto.RatearValorFreteCommand.Execute(null);                 
                }
            }

            //Remove Dfe da Lista
            else if (sender == BtnDfe_Remover)
            {
                // Removal needs a selected grid row and a Yes confirmation. After removal the
                // freight is shared out again over the remaining dfes.
                if (GradeDfe.SelectedItem == null)
                {
                    return;
                }

                var result = LorlarenMessageBox.LorlarenBox.Show("Deseja remover o dfe selecionado?",
                                                    "Remover Dfe",
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    contexto.ConhecimentoSelecionado.DfesProxy.Remove((DfeConhecimentoTransporte)GradeDfe.SelectedItem);
                                        
                    //Reenvia para rateio de valores
                    contexto.RatearValorFreteCommand.Execute(null);
                }
            }

            //Captura o evento de click ao cadastrar no emitente
            else if (sender == BtnEmitenteCadastrar)
            {
                //Abre uma nova aba de pessoa, como não há como procurar o tab aberto
                //que esta esperando acaba fechando todas as tab abertas. Para resolver
                //isso criamos uma lista de identificadores de abas esperando esse retorno.
                if (contexto.ConhecimentoSelecionado.Emitente != null && contexto.ConhecimentoSelecionado.Emitente.Id == 0)
                {
                    string uuidAba = PantherTabs.Instancia.AbrirAba(typeof(PessoaCadastro_Window), null, contexto.ConhecimentoSelecionado.Emitente);
                    // IsBusy blocks shortcuts and buttons until the task below finishes.
                    // AbasAguardando then holds only this tab's id.
                    contexto.IsBusy = true;
                    AbasAguardando.Clear();
                    AbasAguardando.Add(uuidAba);
                    AguardandoAba = true;
                    Task.Run(() =>
                    {
                        // Loops until AoFecharUmaAba clears AguardandoAba for this tab.
                        do { } while (AguardandoAba == true);

                        var retorno = PantherTabs.Instancia.LastTag;
                        // The emitente is replaced only when the closing tab left in LastTag a
                        // Pessoa with an Id above 0, meaning it was saved. Either way the busy
                        // state is then released.
                        if (retorno is Pessoa && (retorno as Pessoa).Id > 0)
                        {
                            contexto.ConhecimentoSelecionado.Emitente = (Pessoa)retorno;
                        }
                        contexto.IsBusy = false;
                    });
                }
            }
        }


        private void BtnOutrasOperacaoes_Click(object sender, RoutedEventArgs e)
        {
            // A click opens the button's context menu, which holds the extra operations.
            BtnOutrasOperacaoes.ContextMenu.IsOpen = true;
        }

        #endregion Eventos
    }
}
