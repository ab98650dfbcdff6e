/*
 * A WPF window that lists people through a Pessoa_ViewModel and works in two modes, chosen by
 * whether AbaUuid is set. As a tab it shows register, edit, delete, block and partner buttons. As
 * a modal picker it returns the chosen person in Tag and closes. OnInitialized builds the view
 * model, hooks its before and after command events and applies the type, status and text filters.
 * Those command handlers confirm destructive actions, remember and restore the selected row around
 * each search, and search again after delete or status changes. Tabs opened from here are tracked,
 * so closing one refreshes the list. Changing the selection loads that person's CRM records.
 */
using MahApps.Metro.Controls;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interação lógica para PessoaListagem_Window.xaml
    /// </summary>
    public partial class PessoaListagem_Window : Shared.IPantherWindow
    {
        /// <summary>
        /// Tipo de pessoa usada na busca
        /// </summary>
        public enum TipoDePessoaBusca
        {
            Cliente,
            Funcionario,
            Vendedor,
            Fornecedor,
            Transportadora,
            Representante,
            /// <summary>
            /// Turns on both the salesperson and the representative filters in OnInitialized.
            /// </summary>
            VendedorOuRepresentante,
            /// <summary>
            /// Maps to the client filter only.
            /// </summary>
            PessoaContasReceber,
            /// <summary>
            /// Turns on every type filter except the client filter: employee, salesperson,
            /// supplier, carrier, representative and driver.
            /// </summary>
            PessoaContasPagar,
            Motorista
        }

        /// <summary>
        /// Tipo de filtro de pessoa
        /// </summary>
        private enum TipoFiltroPessoa
        {
            Nome,
            /// <summary>
            /// The Description attribute gives this member the display label "CPF/CNPJ" in place of
            /// its member name.
            /// </summary>
            [Description("CPF/CNPJ")]
            Cnpj,
            Grupo,
            Cidade,
            Representante,
            Vendedor
        }

        /// <summary>
        /// Tipo de pessoa usada na busca
        /// </summary>
        public TipoDePessoaBusca? _TipoDePessoaBusca { get; set; } = null;

        /// <summary>
        /// Lista so pessoas ativas
        /// </summary>
        public bool SomenteAtivos { get; set; } = false;

        /// <summary>
        /// Texto da pesquisa preferido
        /// </summary>
        public string TextoPesquisa { get; set; } = null;

        #region Pessoa Panther
        /// <summary>
        /// Identifier of the hosting tab. When Funcoes.IsNull reports it unset, the window behaves
        /// as a selection dialog. AoFecharUmaAba compares it with each closed tab's id to detect
        /// this window's own closing.
        /// </summary>
        public string AbaUuid { get; set; }
        /// <summary>
        /// Id of the person selected before a search. AntesExecutarComando overwrites it at the
        /// start of every search (-1 when nothing usable is selected), and DepoisExecutarComando
        /// reads it to restore that selection.
        /// </summary>
        private long? _Pessoa = 1;
        /// <summary>
        /// Uuids of tabs opened from this window whose closing should trigger a new search. It is
        /// created in OnInitialized, so it is null until that handler runs.
        /// </summary>
        public List<string> AbasAguardando { get; set; }

        /// <summary>
        /// All setup is deferred to OnInitialized, so properties set in an object initializer, such
        /// as _TipoDePessoaBusca, are already in place when it reads them.
        /// </summary>
        public PessoaListagem_Window()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Evento Inicializa
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            BtnCadastrar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnAlterar.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnExcluir.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnAutorizados.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnCredito.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnSelecionar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnSair.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnBloquear.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;
            BtnControleParceiro.Visibility = Funcoes.IsNull(AbaUuid) ? Visibility.Collapsed : Visibility.Visible;

            // Starts collapsed so the panel agrees with the chevron and label that
            // BtnMaisMenosFiltros_Click toggles.
            PanelMaisFiltros.Visibility = Visibility.Collapsed;
            ImageMaisMenosFiltros.Kind = MaterialDesignThemes.Wpf.PackIconKind.ChevronRight;
            TextMaisMenosFiltros.Text = "Mais Filtros";
            DataContext = new Pessoa_ViewModel();
            (DataContext as Pessoa_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as Pessoa_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            #region PANTHER-1309
            // A user allowed to view but not to alter people sees the Alterar button relabelled as
            // Visualizar with a magnifier icon. Only the icon and text change here.
            if (!Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivPessoaAlterar)
                && Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivPessoaVisualizar))
            {
                BtnAlterar_Icone.Kind = MaterialDesignThemes.Wpf.PackIconKind.Magnify;
                BtnAlterar_Texto.Text = "Visualizar";
            }
            #endregion

            // Created before subscribing, because AoFecharUmaAba reads this list as soon as any
            // tab closes.
            AbasAguardando = new List<string>();
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;

            // With a fixed person type the type checkboxes are hidden, and each view-model flag is
            // derived from that type. For example, Vendedor sets only IsVendedorFiltro, while
            // PessoaContasPagar sets every flag except IsClienteFiltro.
            if (_TipoDePessoaBusca.HasValue)
            {
                PanelCheckBox.Visibility = Visibility.Collapsed;
                (DataContext as Pessoa_ViewModel).IsClienteFiltro = _TipoDePessoaBusca.Value == TipoDePessoaBusca.Cliente || _TipoDePessoaBusca.Value == TipoDePessoaBusca.PessoaContasReceber;
                (DataContext as Pessoa_ViewModel).IsFuncionarioFiltro = (_TipoDePessoaBusca.Value == TipoDePessoaBusca.Funcionario) || _TipoDePessoaBusca.Value == TipoDePessoaBusca.PessoaContasPagar;
                (DataContext as Pessoa_ViewModel).IsVendedorFiltro = (_TipoDePessoaBusca.Value == TipoDePessoaBusca.Vendedor) || (_TipoDePessoaBusca.Value == TipoDePessoaBusca.VendedorOuRepresentante) || _TipoDePessoaBusca.Value == TipoDePessoaBusca.PessoaContasPagar;
                (DataContext as Pessoa_ViewModel).IsFornecedorFiltro = _TipoDePessoaBusca.Value == TipoDePessoaBusca.Fornecedor || _TipoDePessoaBusca.Value == TipoDePessoaBusca.PessoaContasPagar;
                (DataContext as Pessoa_ViewModel).IsTransportadoraFiltro = _TipoDePessoaBusca.Value == TipoDePessoaBusca.Transportadora || _TipoDePessoaBusca.Value == TipoDePessoaBusca.PessoaContasPagar;
                (DataContext as Pessoa_ViewModel).IsRepresentanteFiltro = (_TipoDePessoaBusca.Value == TipoDePessoaBusca.Representante) || (_TipoDePessoaBusca.Value == TipoDePessoaBusca.VendedorOuRepresentante) || _TipoDePessoaBusca.Value == TipoDePessoaBusca.PessoaContasPagar;
                (DataContext as Pessoa_ViewModel).IsMotoristaFiltro = _TipoDePessoaBusca.Value == TipoDePessoaBusca.Motorista || _TipoDePessoaBusca.Value == TipoDePessoaBusca.PessoaContasPagar;
            }

            // Forces the status filter to Ativo and disables the combo so the user cannot widen
            // the search.
            if (SomenteAtivos)
            {
                (DataContext as Pessoa_ViewModel).StatusPessoaFiltro = StatusPessoa.Ativo;
                CmbStatusPessoa.IsEnabled = false;
            }

            // A preset text becomes the name filter and runs a search at once. The command
            // handlers are already attached, so the first row gets selected afterwards.
            if (Funcoes.IsNotNull(TextoPesquisa))
            {
                (DataContext as Pessoa_ViewModel).NomeFiltro = TextoPesquisa;
                (DataContext as Pessoa_ViewModel).PesquisarCommand.Execute(null);
            }

            // Puts the cursor in the name search box, wrapped so that a focus failure does not
            // break initialization.
            FuncoesDesktop.ExecuteSafe(() => FuncoesDesktop.SetarFoco(TxtPesquisaNome));
        }

        /// <summary>
        /// Keydown na tela. Padronizado Panther
        /// </summary>
        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks the key as handled up front and resets it only in the final else. F5, F6 and
            // Escape are therefore always consumed, even when their buttons are hidden and nothing
            // happens.
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                // The button is passed as sender, and BtnCadastrar_Click returns early when that
                // button is hidden, so F5 does nothing in dialog mode.
                BtnCadastrar_Click(BtnCadastrar, e);
            }
            else if (e.Key == Key.F6)
            {
                if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
                    BtnSelecionar_Click(BtnSelecionar, e);
            }
            else if (e.Key == Key.Escape)
            {
                if (BtnSair.IsEnabled && BtnSair.IsVisible)
                    BtnSair_Click(BtnSair, e);
            }
            else
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Evento de aba fechada
        /// </summary>
        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // When this window's own tab closes, the handler detaches from the shared tab manager
            // so the manager stops calling into a closed window, then stops.
            if ((e as PantherEventArgs).Texto == AbaUuid)
            {
                PantherTabs.Instancia.AoFecharUmaAba -= AoFecharUmaAba;
                return;
            }
            string uuid = (e as PantherEventArgs).Texto;
            // Only tabs opened from this window trigger a refresh. The uuid is removed so a
            // repeated notification does not search again, and focus returns to the name box.
            if (AbasAguardando.Contains(uuid))
            {
                (DataContext as Pessoa_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(uuid);
                FuncoesDesktop.SetarFoco(TxtPesquisaNome);
            }
        }

        /// <summary>
        /// Evento de comando AntesExecutar
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = sender as Pessoa_ViewModel;
            #region Pesquisar
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Before a search, the selected id is remembered (or -1 when nothing with a
                // positive id is selected) and the selection is cleared ahead of the list being
                // replaced. For example, with person 42 selected, _Pessoa becomes 42, and after
                // the search person 42 is reselected if the results still contain it.
                _Pessoa = -1;
                if (contexto.PessoaSelecionada?.Id > 0)
                {
                    _Pessoa = contexto.PessoaSelecionada.Id;
                }
                contexto.PessoaSelecionada = null;
                return;
            }
            #endregion
            #region Excluir
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // Deleting without a valid selection warns and cancels. Otherwise the user is
                // asked to confirm.
                if (contexto.PessoaSelecionada == null || contexto.PessoaSelecionada.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione uma pessoa para continuar",
                                                        "Nenhuma pessoa selecionada",
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Exclamation);
                    contexto.ComandoCancelado = true;
                }
                if (!contexto.ComandoCancelado)
                {
                    // Any answer other than Yes sets ComandoCancelado, which also makes
                    // DepoisExecutarComando return early.
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show($"Você realmente deseja excluir a pessoa \"{contexto.PessoaSelecionada.RazaoSocial}\"?",
                                                            "Excluir",
                                                            MessageBoxButton.YesNo,
                                                            MessageBoxImage.Question) == MessageBoxResult.Yes ? false : true;
                }
            }
            #endregion
            #region Bloquear
            else if (contexto.ComandoExecutado == contexto.AlterarStatusCommand)
            {
                // Same guard and confirmation as delete, for the status-change command, with a
                // prompt about blocking the person.
                if (contexto.PessoaSelecionada == null || contexto.PessoaSelecionada.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione uma pessoa para continuar",
                                                        "Nenhuma pessoa selecionada",
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Exclamation);
                    contexto.ComandoCancelado = true;
                }
                if (!contexto.ComandoCancelado)
                {
                    contexto.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show($"Você realmente deseja bloquear essa pessoa \"{contexto.PessoaSelecionada.RazaoSocial}\"?",
                                                            "Bloquear",
                                                            MessageBoxButton.YesNo,
                                                            MessageBoxImage.Question) == MessageBoxResult.Yes ? false : true;
                }
            }
            #endregion
        }

        /// <summary>
        ///  Evento de comando DepoisExecutar
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = sender as Pessoa_ViewModel;
            // Cancelled commands end silently. Failed ones show the view model's RespostaComando
            // text and stop before any command-specific step.
            if (contexto.ComandoCancelado)
            {
                return;
            }
            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando,
                                                    "Ação não executada",
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Exclamation);
                return;
            }
            #region Pesquisar
            if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Runs synchronously on the UI dispatcher at Background priority, so it executes
                // after queued work of higher priority, such as data binding, has finished.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, (Action)(delegate ()
                {
                    if (contexto.Pessoas.Any())
                    {
                        // Defaults to the first row, then prefers the remembered id. The ?? keeps
                        // the first row when that id is no longer in the list, for example after a
                        // filter change excluded it.
                        contexto.PessoaSelecionada = contexto.Pessoas.First();
                    }
                    if (_Pessoa.HasValue && _Pessoa.Value > 0)
                    {
                        contexto.PessoaSelecionada = contexto.Pessoas.Find(p => p.Id == _Pessoa.Value) ?? contexto.PessoaSelecionada;
                    }
                }));
                return;
            }
            #endregion
            #region Excluir
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // Searches again after a delete so the grid reflects it. That search passes
                // through AntesExecutarComando, which remembers the deleted person's id, but it is
                // not found, so the first row becomes selected.
                contexto.PesquisarCommand.Execute(sender);
            }
            #endregion
            #region Bloquear
            else if (contexto.ComandoExecutado == contexto.AlterarStatusCommand)
            {
                // Searches again after a status change. The blocked person stays selected if the
                // current filters still return them.
                contexto.PesquisarCommand.Execute(sender);
            }
            #endregion
        }

        /// <summary>
        /// Evento de Shortcut de text box
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var contexto = (Pessoa_ViewModel)DataContext;
            // Keys pass through unhandled while the view model is busy.
            if (contexto is null || contexto.IsBusy)
            {
                return;
            }
            // Handled is set first and cleared in the final else, so only F3, Delete, Ctrl+Enter
            // with rows present, and Space are consumed.
            e.Handled = true;
            if (e.Key == Key.F3)
            {
                // F3 opens the same lookup dialog as the search button, chosen by Button_Click
                // from this same sender.
                Button_Click(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                // Delete clears the filter bound to the control that raised the key. It is
                // consumed even when the sender matches none of these controls.
                if (sender == TxtGrupoPessoa)
                {
                    contexto.GrupoPessoaFiltro = null;
                }
                else if (sender == TxtCidadePessoa)
                {
                    contexto.CidadeFiltro = null;
                }
                else if (sender == TxtRepresentantePessoa)
                {
                    contexto.RepresentanteFiltro = null;
                }
                else if (sender == TxtVendedorPessoa)
                {
                    contexto.VendedorFiltro = null;
                }
                else if (sender == CmbStatusPessoa)
                {
                    contexto.StatusPessoaFiltro = null;
                }
            }
            else if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                // Ctrl+Enter moves into the results. It selects the first row when none is
                // selected, then sets the current cell to the first column of the selected row.
                // BeginEdit and CommitEdit run immediately one after the other.
                if (GradeResultado.SelectedItem == null)
                {
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                }
                GradeResultado.Focus();
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
            }
            else if (e.Key == Key.Space)
            {
                // Space is consumed for every sender, but it toggles the row's Checado flag only
                // when the grid itself raised the key.
                if (sender == GradeResultado && GradeResultado.SelectedItem != null)
                {
                    (GradeResultado.SelectedItem as ClasseSource).Checado = !(GradeResultado.SelectedItem as ClasseSource).Checado;
                }
            }
            else
            {
                e.Handled = false;
            }
        }

        private void TxtPesquisa_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // Same Ctrl+Enter behaviour as in TextBox_PreviewKeyDown. For the status combo only
            // Delete is consumed, clearing the status filter, and every other key passes through.
            if (e.Key == Key.Enter && e.KeyboardDevice.Modifiers == ModifierKeys.Control && GradeResultado.Items.Count > 0)
            {
                if (GradeResultado.SelectedItem == null)
                {
                    GradeResultado.SelectedItem = GradeResultado.Items[0];
                }
                GradeResultado.Focus();
                GradeResultado.CurrentCell = new DataGridCellInfo(GradeResultado.Items[GradeResultado.SelectedIndex], GradeResultado.Columns[0]);
                GradeResultado.BeginEdit();
                GradeResultado.CommitEdit();
                e.Handled = true;
            }
            else if (sender == CmbStatusPessoa)
            {
                e.Handled = true;

                if (e.Key == Key.Delete)
                {
                    (DataContext as Pessoa_ViewModel).StatusPessoaFiltro = null;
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

        #region Botões do CRUD
        /// <summary>
        /// Evento de btn de busca
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Each lookup opens a modal listing and copies its Tag into the matching filter only
            // when the Tag is not null. A cancelled dialog, which sets Tag to null, leaves the
            // current filter unchanged.
            var contexto = (Pessoa_ViewModel)DataContext;
            if (contexto is null || contexto.IsBusy)
            {
                return;
            }
            if (sender == TxtGrupoPessoa || sender == BtnGrupoPessoa)
            {
                var grupo = new GrupoPessoaListagem_Window();
                grupo.ShowDialog();

                if (grupo.Tag != null)
                {
                    contexto.GrupoPessoaFiltro = (grupo.Tag as GrupoPessoa);
                }
            }
            else if (sender == TxtCidadePessoa || sender == BtnCidadePessoa)
            {
                var cidade = new CidadeListagem_Window();
                cidade.ShowDialog();

                if (cidade.Tag != null)
                {
                    contexto.CidadeFiltro = (cidade.Tag as Cidade);
                }
            }
            else if (sender == TxtRepresentantePessoa || sender == BtnRepresentantePessoa)
            {
                // A nested instance of this window with no AbaUuid runs in dialog mode, and its
                // fixed type hides the type checkboxes.
                var representante = new PessoaListagem_Window
                {
                    _TipoDePessoaBusca = TipoDePessoaBusca.Representante
                };
                representante.ShowDialog();

                if (representante.Tag != null)
                {
                    contexto.RepresentanteFiltro = (representante.Tag as Pessoa);
                }
            }
            else if (sender == TxtVendedorPessoa || sender == BtnVendedorPessoa)
            {
                var vendedor = new PessoaListagem_Window
                {
                    _TipoDePessoaBusca = TipoDePessoaBusca.Vendedor
                };
                vendedor.ShowDialog();

                if (vendedor.Tag != null)
                {
                    contexto.VendedorFiltro = (vendedor.Tag as Pessoa);
                }
            }

        }

        /// <summary>
        /// Seleciona o registro duplo Click
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // In dialog mode a double-click acts as Selecionar. In tab mode it loads addresses,
            // phones and authorized people for the selected person over one connection and opens
            // the details panel. The data is reloaded on every double-click.
            if (BtnSelecionar.IsEnabled && BtnSelecionar.IsVisible)
            {
                BtnSelecionar_Click(sender, e);
            }
            else
            {
                if ((DataContext as Pessoa_ViewModel).PessoaSelecionada is null
                || (DataContext as Pessoa_ViewModel).PessoaSelecionada.Id == 0)
                {
                    return;
                }
                Pessoa_ViewModel contexto = (Pessoa_ViewModel)DataContext;
                PanelDetalhes.Header = $"Dados da Pessoa \"{contexto.PessoaSelecionada.NomeFantasia}\"";
                using (Conexao conn = new Conexao())
                {
                    contexto.PessoaSelecionada.Enderecos = new PessoaEnderecoDal(conn).Listar(contexto.PessoaSelecionada, null);
                    contexto.PessoaSelecionada.Telefones = new PessoaTelefoneDal(conn).Listar(contexto.PessoaSelecionada);
                    contexto.PessoaSelecionada.Autorizados = new PessoaAutorizadoDal(conn).Listar(contexto.PessoaSelecionada);
                }
                PanelDetalhes.IsOpen = true;
            }
        }

        /// <summary>
        /// Evento de alteraçao na grid grid
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var contexto = (Pessoa_ViewModel)DataContext;
            // Ignored while busy. The details panel is closed on any other selection change, even
            // when the new selection is empty.
            if (contexto is null || contexto.IsBusy)
            {
                return;
            }
            PanelDetalhes.IsOpen = false;
            #region Atualiza botões
            var pessoa = contexto.PessoaSelecionada;
            if (pessoa is null || pessoa.Id == 0)
            {
                return;
            }
            // Buttons follow the selected person's flags, but only in tab mode. For example, a
            // supplier who is not a client hides Autorizados and shows Crédito.
            BtnAutorizados.Visibility = (pessoa.IsCliente && !Funcoes.IsNull(AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            BtnCredito.Visibility = ((pessoa.IsCliente || pessoa.IsFornecedor) && !Funcoes.IsNull(AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            BtnBloquear.Visibility = (pessoa.IsAtivo && !Funcoes.IsNull(AbaUuid)) ? Visibility.Visible : Visibility.Collapsed;
            #endregion

            #region Atualiza grid de Crm
            // The CRM query runs inside the dispatcher delegate, which executes on the UI thread.
            // Task.Run only posts it to run after the current selection change has been handled.
            Task.Run(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(delegate ()
                {
                    #region GradeCrm
                    List<Crm> ListaCrm;
                    using (Conexao conn = new Conexao())
                    {
                        // Reads PessoaSelecionada when the delegate runs rather than when the
                        // event fired, so a selection changed in between loads the newer person's
                        // CRM records.
                        ListaCrm = new CrmDal(conn).Listar(null, null, null, CrmFiltroData.Data, null, null,
                                                                contexto.PessoaSelecionada);
                    }

                    GradeCrm.ItemsSource = ListaCrm;
                    #endregion
                }));
            });
            #endregion
        }
        #endregion Datagrid

        #region Btns Menus
        /// <summary>
        /// Opens the button's context menu on a normal click.
        /// </summary>
        private void BtnOutros_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsOpen = true;
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            // Checks BtnCadastrar's visibility even when the sender is BtnAlterar. OnInitialized
            // gives both buttons the same visibility.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
            {
                return;
            }
            var contexto = DataContext as Pessoa_ViewModel;
            if (contexto is null || contexto.IsBusy)
            {
                return;
            }
            Pessoa pessoa = null;
            // Serves both new and edit. With BtnAlterar as sender the selected person is passed to
            // the register tab. Otherwise null is passed, so the tab opens empty.
            if (sender == BtnAlterar)
            {
                pessoa = contexto.PessoaSelecionada;
                if (pessoa == null || pessoa.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione uma pessoa para continuar",
                                                        "Nenhuma pessoa selecionada",
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Exclamation);
                    return;
                }
            }
            // The returned tab uuid is tracked so that closing the register tab refreshes this
            // list.
            var uuid = PantherTabs.Instancia.AbrirAba(typeof(PessoaCadastro_Window), objTag: pessoa);
            AbasAguardando.Add(uuid);
        }

        private void BtnAutorizados_Click(object sender, RoutedEventArgs e)
        {
            var pessoaSelecionada = (DataContext as Pessoa_ViewModel).PessoaSelecionada;
            if (pessoaSelecionada is null || pessoaSelecionada.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhum registro selecionado", "Nenhum registor selecionado", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            PantherTabs.Instancia.AbrirAba(typeof(PessoaAutorizadoListagem_Window), objTag: pessoaSelecionada);
        }

        private void BtnCredito_Click(object sender, RoutedEventArgs e)
        {
            var pessoaSelecionada = (DataContext as Pessoa_ViewModel).PessoaSelecionada;
            if (pessoaSelecionada is null || pessoaSelecionada.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Nenhum registro selecionado", "Nenhum registor selecionado", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            PantherTabs.Instancia.AbrirAba(typeof(PessoaCreditoListagem_Window), objTag: pessoaSelecionada);
        }

        private void BtnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            if ((DataContext as Pessoa_ViewModel).PessoaSelecionada is null)
            {
                return;
            }
            // Hands the selection back to the code that called ShowDialog, which reads Tag after
            // the window closes.
            Tag = (DataContext as Pessoa_ViewModel).PessoaSelecionada;
            Close();
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag tells callers such as Button_Click that nothing was chosen.
            Tag = null;
            Close();
        }

        /// <summary>
        /// Evento de btn Mais filtros
        /// </summary>
        private void BtnMaisMenosFiltros_Click(object sender, RoutedEventArgs e)
        {
            // Shows or hides the extra filters. When the panel is shown the chevron points up and
            // the label reads "Menos Filtros".
            PanelMaisFiltros.Visibility = PanelMaisFiltros.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            ImageMaisMenosFiltros.Kind = PanelMaisFiltros.IsVisible ? MaterialDesignThemes.Wpf.PackIconKind.ChevronUp : MaterialDesignThemes.Wpf.PackIconKind.ChevronRight;
            TextMaisMenosFiltros.Text = PanelMaisFiltros.IsVisible ? "Menos Filtros" : "Mais Filtros";
        }

        private void BtnImprimirFicha_Click(object sender, RoutedEventArgs e)
        {
            Pessoa_ViewModel contexto = (Pessoa_ViewModel)DataContext;
            if (contexto is null || contexto.IsBusy)
            {
                return;
            }
            if (contexto.PessoaSelecionada == null || contexto.PessoaSelecionada.Id == 0)
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione uma pessoa para continuar ",
                                                    "Nenhum registro selecionado ",
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Exclamation);
                return;
            }

            #region Carrega ficha cadastral
            // Reloads the full record (CargaBusca.Completa) and replaces the selection with it
            // before the action is asked, so the reload happens even if the user then picks no
            // action.
            using (Conexao conn = new Conexao())
            {
                contexto.PessoaSelecionada = new PessoaDal(conn).Carregar(contexto.PessoaSelecionada.Id, CargaBusca.Completa);
            }
            #endregion

            AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Nenhuma)
            {
                return;
            }

            using (PessoaRpt report = new PessoaRpt())
            {
                if (acao == AcaoRelatorio.ExportarPdf)
                {
                    // Exporting asks for a file path and stops if none is given. Email instead
                    // writes the PDF to the session's temp folder under a fresh GUID file name.
                    report.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    if (Funcoes.IsNull(report.PathExportar))
                    {
                        return;
                    }
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    report.PathExportar = System.IO.Path.Combine(Business.Sessao.Current.Temp, $"{Guid.NewGuid()}.pdf");
                }

                report.Acao = acao;
                report.FichaCadastral(contexto.PessoaSelecionada);
                #region Acao
                if (acao == AcaoRelatorio.Visualizar)
                {
                    // Viewing opens a report viewer tab on the prepared file. N0 formats the id
                    // with the current culture's digit grouping and no decimals.
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), $"Ficha cadastral{contexto.PessoaSelecionada.Id:N0}- Impressão", report.PathPrepared);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    Email_Window.AtributosEnvioEmail atributosEnvioEmail = new Email_Window.AtributosEnvioEmail();
                    // The email tab is pre-filled with the person's email, a subject naming the
                    // company and the record, and the exported PDF as attachment.
                    atributosEnvioEmail.Destinatario = contexto.PessoaSelecionada.Email;
                    atributosEnvioEmail.Assunto = $"[{Business.Sessao.Current.Acesso.Empresa.NomeFantasia}] Ficha cadastral {contexto.PessoaSelecionada.Id:N0}";
                    atributosEnvioEmail.Anexos = new List<string>() { report.PathExportar };
                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - Ficha cadastral {contexto.PessoaSelecionada.Id:N0}", atributosEnvioEmail);
                }
                #endregion
            }
        }

        /// <summary>
        /// Selecionar tudo do check-box
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (GradeCrm.ItemsSource as List<Crm>)?.ForEach(x => x.IsDestacadoProxy = (sender as CheckBox).IsChecked.Value);
        }

        /// <summary>
        /// Evento de btn de impressão
        /// </summary>
        private void BtnImprimirCrm_Click(object sender, RoutedEventArgs e)
        {
            var contexto = (Pessoa_ViewModel)DataContext;
            if (contexto is null || contexto.IsBusy)
            {
                return;
            }
            // Only CRM rows marked with IsDestacadoProxy are printed. An empty grid returns
            // silently, while a grid with no marked row warns the user.
            var gridSource = (List<Crm>)GradeCrm.ItemsSource ?? new List<Crm>();
            if (!gridSource.Any())
            {
                return;
            }
            var items = gridSource.Where(x => x.IsDestacadoProxy).ToList();
            if (!items.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione pelo menos um item para continuar a impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            AcaoRelatorio acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Nenhuma)
            {
                return;
            }

            using (CrmRpt report = new CrmRpt())
            {
                if (acao == AcaoRelatorio.ExportarPdf)
                {
                    report.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    if (Funcoes.IsNull(report.PathExportar)) return;
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    // The email file name uses IdEmpresa padded to three digits with D3, so 7
                    // becomes "007", followed by the person id.
                    report.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"Crm_{contexto.PessoaSelecionada.IdEmpresa:D3}-{contexto.PessoaSelecionada.Id:N0}");
                }
                report.Acao = acao;
                report.Listagem(items);

                #region Acao
                // report.Acao was just set to acao, so this test matches the other branches.
                if (report.Acao == AcaoRelatorio.Visualizar)
                {
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "CRM - Impressão", report.PathPrepared);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    var atributos = new Email_Window.AtributosEnvioEmail();
                    atributos.Assunto = $"[{Business.Sessao.Current.Acesso.Empresa.NomeFantasia}]  CRM {contexto.PessoaSelecionada.IdEmpresa:D3}/{contexto.PessoaSelecionada.Id:N0}";
                    atributos.Anexos = new List<string>() { report.PathExportar };
                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - {contexto.PessoaSelecionada.IdEmpresa:D3}/{contexto.PessoaSelecionada.Id:N0}", atributos);
                }
                #endregion
            }
        }

        /// <summary>
        /// Evento de marcar o crm na barra de Espaço grid
        /// </summary>
        private void GradeCrm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space flips the highlight flag by assigning its negation. The event is not marked
            // handled, so the grid still receives the key.
            if (e.Key == Key.Space && GradeCrm.SelectedItem != null)
            {
                (GradeCrm.SelectedItem as Crm).IsDestacadoProxy = (GradeCrm.SelectedItem as Crm).IsNotDestacadoProxy;
            }
        }
        #endregion Btn menu

        #region Controle parceiro
        private void BtnControleParceiro_Click(object sender, RoutedEventArgs e)
        {
            Pessoa_ViewModel contexto = (Pessoa_ViewModel)DataContext;
            // Opens the partner control tab for the current selection and tracks its uuid, so
            // closing that tab refreshes the list.
            var uuid = PantherTabs.Instancia.AbrirAba(typeof(PessoaControleParceiro_Window), objTag: contexto.PessoaSelecionada);
            AbasAguardando.Add(uuid);
        }
        #endregion 
        #endregion
    }
}
