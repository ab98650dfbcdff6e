/*
 * Lists CRM attendances through a shared Crm_ViewModel that also serves as the data context of the
 * edit form. The form is shown inside the _Child flyout. The window turns checkbox, combo and
 * lookup input into the view model's filters. It starts searches and register/edit, prints or
 * exports the rows the user has highlighted, and reacts to the view model's AntesExecutarComando
 * and DepoisExecutarComando events around each command. A search stores the current selection's Id
 * in _Crm before it runs and restores it from _Crm afterwards. Saving or deleting closes the
 * flyout where needed and searches again, so the grid always reflects the last change.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lorlaren.Business;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for CrmListagem_Window.xaml
    /// </summary>
    public partial class CrmListagem_Window : MahApps.Metro.Controls.MetroWindow, Shared.IPantherWindow
    {
        #region Atributos .........................................................
        /// <summary>
        /// Id of the attendance selected when a search starts. After the search it is used to
        /// select the same row again, if that row is still in the results.
        /// </summary>
        long? _Crm;
        #endregion Atributos

        #region Construtores ......................................................
        public CrmListagem_Window()
        {
            InitializeComponent();
        }//CrmListagem_Window
        #endregion Construtores

        #region Propriedades ......................................................
        public bool SelecionarVarias { get; set; }
        #endregion Propriedades

        #region Metodos ...........................................................
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Register, edit and delete are offered only when AbaUuid is set; when it is null only
            // the exit button is shown.
            BtnCadastrar.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnAlterar.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir.Visibility = AbaUuid.IsNotNull() ? Visibility.Visible : Visibility.Collapsed;
            BtnSair.Visibility = AbaUuid.IsNull() ? Visibility.Visible : Visibility.Collapsed;

            // When the last tag is a Crm_ViewModel it is reused as the context, so the event
            // handlers are attached to it before the search below runs.
            var contexto = (Crm_ViewModel)PantherTabs.Instancia.LastTag ?? new Crm_ViewModel();
            contexto.AntesExecutarComando += AntesExecutarComando;
            contexto.DepoisExecutarComando += DepoisExecutarComando;
            this.DataContext = contexto;

            // Here ultimoFiltro is the same object as contexto whenever it is not null. A reused
            // context gets a wide default filter and is searched at once; a new one runs
            // InicializarCommand, whose result sets the checkboxes in DepoisExecutarComando.
            var ultimoFiltro = PantherTabs.Instancia.LastTag as Crm_ViewModel;
            if (ultimoFiltro != null)
            {
                // Cancelado is left unchecked, matching the three statuses placed in FiltroStatus
                // below.
                CheckStatusPendente.IsChecked = true;
                CheckStatusEmAndamento.IsChecked = true;
                CheckStatusConcluido.IsChecked = true;

                ultimoFiltro.FiltroPeriodo = CrmFiltroData.Data;
                // MinValue to MaxValue leaves the date range with no effective bounds.
                ultimoFiltro.FiltroDataInicial = DateTime.MinValue;
                ultimoFiltro.FiltroDataFinal = DateTime.MaxValue;
                ultimoFiltro.FiltroStatus = new List<CrmStatus>() { CrmStatus.Pendente, CrmStatus.EmAndamento, CrmStatus.Concluido };
                ultimoFiltro.PesquisarCommand.Execute(null);
            }
            else
                contexto.InicializarCommand.Execute(null);

            Shared.FuncoesDesktop.ExecuteSafe(() =>
            {
                Shared.FuncoesDesktop.SetarFoco(TxtClienteId);
            });
        }//OnInitialized

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled up front and released again in the final else, so only F5
            // and Escape are consumed.
            e.Handled = true;
            if (e.Key == Key.F5)
            {
                // BtnCadastrar is passed as sender, so BtnCadastrar_Click takes its new-record
                // branch. It does nothing if that button is hidden or disabled.
                this.BtnCadastrar_Click(this.BtnCadastrar, e);
            }
            else if (e.Key == Key.Escape)
            {
                this.BtnSair_Click(sender, e);
            }
            else
                e.Handled = false;
        }//PantherPreviewKeyDown

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // The closed tab's text is matched against AbasAguardando. A match triggers one new
            // search, and the entry is removed so later closings of other tabs do not search
            // again.
            string texto = (e as PantherEventArgs).Texto;
            if ((this.AbasAguardando.Contains(texto)))
            {
                (this.DataContext as Crm_ViewModel).PesquisarCommand.Execute(null);
                this.AbasAguardando.Remove(texto);
                Shared.FuncoesDesktop.SetarFoco(TxtClienteId);
            }
        }//AoFecharUmaAba

        public string AbaUuid
        {
            get;
            set;
        }

        public List<string> AbasAguardando
        {
            get;
            set;
        }
        #endregion Metodos

        #region Eventos ...........................................................
        /// <summary>
        /// Shared key handler for the filter fields and the grid. F3 opens the lookup tied to the
        /// sender, Delete clears that field's filter, and Space on the grid toggles the selected
        /// row's highlight.
        /// </summary>
        void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var contexto = this.DataContext as Crm_ViewModel;
            if (contexto == null || contexto.IsBusy) return;
            e.Handled = true;

            if (e.Key == Key.F3)
            {
                this.Button_Click(sender, e);
            }
            else if (e.Key == Key.Delete)
            {
                if (sender == TxtClienteId)
                {
                    contexto.FiltroCliente = null;
                }
                else if (sender == ComboTipo)
                {
                    // Only the combo is cleared here; FiltroTipo is rebuilt from the combo's
                    // selection before each search in AntesExecutarComando.
                    this.ComboTipo.SelectedItem = null;
                }
                else if (sender == ComboSucesso)
                {
                    contexto.FiltroSucesso = null;
                }
                else if (sender == TxtResposnsavelId)
                {
                    contexto.FiltroResponsavel = null;
                }
                else if (sender == CmbEmpresa)
                {
                    contexto.FiltroEmpresa = null;
                }
                else if (sender == TxtObra)
                {
                    contexto.FiltroObra = null;
                }
                else e.Handled = false;
            }
            else if (sender == GradeResultado && e.Key == Key.Space && this.GradeResultado.SelectedItem != null)
            {
                (GradeResultado.SelectedItem as ModelBase).IsDestacadoProxy = !(GradeResultado.SelectedItem as ModelBase).IsDestacadoProxy;
            }
            else e.Handled = false;

            // Runs for every F3 or Delete from a UIElement, even when the Delete branch matched no
            // known field and left the event unhandled.
            if ((e.Key).IsIn(Key.F3, Key.Delete) && sender is UIElement)
            {
                Shared.FuncoesDesktop.AtualizarElemento(sender as UIElement);
            }
        }

        /// <summary>
        /// Resolves typed client text to a Pessoa in up to three steps: by numeric id, then by an
        /// 11- or 14-digit number, then through the lookup dialog. Empty text clears the client
        /// filter.
        /// </summary>
        private void TxtClienteId_LostFocus(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as Crm_ViewModel;
            if (contexto == null || contexto.IsBusy)
                return;

            Pessoa p = null;
            if (!TxtClienteId.Text.IsNull())
            {
                using (Conexao cnx = new Conexao())
                {
                    // The id lookup is tried only when the trimmed text has no non-digit
                    // characters. Example: "123.456.789-01" reduces to "12345678901", which
                    // differs from the text, so this step is skipped. The 11-digit number is then
                    // searched with the string overload.
                    if (TxtClienteId.Text.OnlyNumber() == TxtClienteId.Text.Trim())
                    {
                        p = new PessoaDal(cnx).Carregar(TxtClienteId.Text.StrToLongDef(), CargaBusca.Simples);
                    }

                    string numero = TxtClienteId.Text.OnlyNumber();
                    if (p == null)
                    {
                        // Only digit counts of 11 or 14 are tried by number; any other length
                        // falls through to the lookup dialog.
                        if (new int[] { 11, 14 }.Contains(numero.Length))
                        {
                            p = new PessoaDal(cnx).Carregar(numero, CargaBusca.Simples);
                        }
                    }
                }
                if (p != null)
                {
                    contexto.FiltroCliente = p;
                    return;
                }

                // The connection is already disposed at this point. The dialog opens seeded with
                // the typed text, and focus returns to the field if it still yields no client.
                this.Button_Click(BtnCliente, e);
                if (contexto.FiltroCliente == null)
                {
                    Shared.FuncoesDesktop.SetarFoco(TxtClienteId);
                }
            }
            else
            {
                contexto.FiltroCliente = null;
            }
        }//TxtClienteId_LostFocus

        /// <summary>
        /// Same three-step resolution as TxtClienteId_LostFocus, writing FiltroResponsavel instead;
        /// the dialog here searches employees.
        /// </summary>
        private void TxtResponsavelId_LostFocus(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as Crm_ViewModel;
            if (contexto == null || contexto.IsBusy)
                return;

            Pessoa p = null;
            if (!TxtResposnsavelId.Text.IsNull())
            {
                using (Conexao cnx = new Conexao())
                {
                    if (TxtResposnsavelId.Text.OnlyNumber() == TxtResposnsavelId.Text.Trim())
                    {
                        p = new PessoaDal(cnx).Carregar(TxtResposnsavelId.Text.StrToLongDef(), CargaBusca.Simples);
                    }

                    string numero = TxtResposnsavelId.Text.OnlyNumber();
                    if (p == null)
                    {
                        if (new int[] { 11, 14 }.Contains(numero.Length))
                        {
                            p = new PessoaDal(cnx).Carregar(numero, CargaBusca.Simples);
                        }
                    }
                }
                if (p != null)
                {
                    contexto.FiltroResponsavel = p;
                    return;
                }

                this.Button_Click(BtnResponsavel, e);
                if (contexto.FiltroResponsavel == null)
                {
                    Shared.FuncoesDesktop.SetarFoco(TxtResposnsavelId);
                }
            }
            else
            {
                contexto.FiltroResponsavel = null;
            }
        }//TxtResponsavelId_LostFocus

        /// <summary>
        /// Opens the lookup dialog for the sender's field, either the button or its text box. The
        /// choice comes back in the dialog's Tag, and a null Tag leaves the current filter
        /// unchanged.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as Crm_ViewModel;
            if (contexto == null || contexto.IsBusy) return;

            if (sender == BtnCliente || sender == TxtClienteId)
            {
                var f = new PessoaListagem_Window();
                // The typed text seeds the search, and only active people are listed.
                f.TextoPesquisa = TxtClienteId.Text;
                f._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Cliente;
                f.SomenteAtivos = true;
                f.ShowDialog();
                if (f.Tag != null)
                {
                    contexto.FiltroCliente = (Pessoa)f.Tag;
                }
            }
            else if (sender == BtnResponsavel || sender == TxtResposnsavelId)
            {
                var f = new PessoaListagem_Window();
                f.TextoPesquisa = TxtResposnsavelId.Text;
                f._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.Funcionario;
                f.SomenteAtivos = true;
                f.ShowDialog();
                if (f.Tag != null)
                {
                    contexto.FiltroResponsavel = (Pessoa)f.Tag;
                }
            }
            else if (sender == BtnObra || sender == TxtObra)
            {
                // The work lookup gets no seed text, unlike the people lookups.
                var f = new ObraListagem_Window();
                f.ShowDialog();
                if (f.Tag != null)
                {
                    contexto.FiltroObra = (Obra)f.Tag;
                }
            }
        }//Button_Click

        /// <summary>
        /// Prepares AtendimentoAlterando and shows the edit form for it. BtnAlterar or MenuAlterar
        /// as sender means edit; any other sender means a new record.
        /// </summary>
        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = DataContext as Crm_ViewModel;
            if (contexto == null || contexto.IsBusy)
                return;

            // This check also applies to the edit path, so editing is blocked whenever the
            // register button is hidden or disabled.
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible)
                return;

            if (sender.IsIn(BtnAlterar, MenuAlterar))
            {
                // The null-conditional lets a missing selection pass this check and be reported by
                // the next one instead.
                if (contexto.AtendimentoSelecionado?.Status == CrmStatus.Concluido || contexto.AtendimentoSelecionado?.Status == CrmStatus.Cancelado)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Não é possível alterar um atendimento com status Concluido ou Cancelado", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (contexto.AtendimentoSelecionado == null || contexto.AtendimentoSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhum registro selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                using (var cnx = new Conexao())
                {
                    // The record is reloaded in full from the database rather than editing the
                    // grid row, which may hold less data.
                    contexto.AtendimentoAlterando = new CrmDal(cnx).Carregar(contexto.AtendimentoSelecionado.Id, CargaBusca.Completa);
                }
            }
            else
                contexto.AtendimentoAlterando = new Crm { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };

            // The edit window is never shown itself. Its content is moved into the _Child flyout
            // and shares this context, so its SalvarCommand reaches DepoisExecutarComando here,
            // which closes the flyout.
            var f = new CrmCadastro_Window
            {
                DataContext = contexto
            };

            _Child.Content = f.Content;
            _Child.Visibility = Visibility.Visible;
            _Child.IsOpen = true;
        }//BtnCadastrar_Click

        /// <summary>
        /// Prints every highlighted row, not just the selected one. The user chooses view, PDF
        /// export or e-mail, and cancelling that choice or the PDF save dialog stops before any
        /// report is produced.
        /// </summary>
        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as Crm_ViewModel;
            if (contexto == null || contexto.IsBusy) return;

            var selecionados = contexto.Atendimentos.Where(x => x.IsDestacadoProxy).ToList();
            if (!selecionados.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione pelo menos um item para continuar a impressão", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            AcaoRelatorio acaoRelatorio;
            if ((acaoRelatorio = FuncoesDesktop.GetAcaoRelatorio()) == AcaoRelatorio.Cancelar) return;

            using (var rel = new CrmRpt())
            {
                if (acaoRelatorio == AcaoRelatorio.ExportarPdf)//Pdf
                {
                    rel.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                    // A cancelled save dialog leaves no path, and nothing is printed.
                    if (rel.PathExportar.IsNull()) return;
                }
                else if (acaoRelatorio == AcaoRelatorio.EnviarEmail)
                {
                    // The file name uses the selected row, not the highlighted list. Example:
                    // IdEmpresa 7 and Id 1234 give "Crm_007-1,234" under a culture whose group
                    // separator is a comma.
                    rel.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail(String.Format("Crm_{0:D3}-{1:N0}", contexto.AtendimentoSelecionado.IdEmpresa, contexto.AtendimentoSelecionado.Id));
                }

                // Acao is set before Listagem so the report knows whether to prepare, export or
                // attach.
                rel.Acao = acaoRelatorio;
                rel.Listagem(selecionados);

                if (rel.Acao == AcaoRelatorio.Visualizar)
                {
                    // Viewing opens the prepared report in a new tab instead of a dialog.
                    Shared.PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "CRM - Impressão", rel.PathPrepared);
                }
                else if (acaoRelatorio == AcaoRelatorio.EnviarEmail)//Email
                {
                    // The subject and tab title use the selected row's company and id, and the
                    // exported PDF is the only attachment.
                    var attr = new Email_Window.AtributosEnvioEmail
                    {
                        Assunto = String.Format("[{0}]  N. {1:D3}/{2:N0}", Sessao.Current.Acesso.Empresa.NomeFantasia, contexto.AtendimentoSelecionado.IdEmpresa, contexto.AtendimentoSelecionado.Id),
                        Anexos = new List<string> { rel.PathExportar }
                    };
                    Shared.PantherTabs.Instancia.AbrirAba(typeof(Email_Window), String.Format("Enviar Email - CRM N. {0:D3}/{1:N0}", contexto.AtendimentoSelecionado.IdEmpresa, contexto.AtendimentoSelecionado.Id), attr);
                }
            }
        }//BtnImprimir_Click

        /// <summary>
        /// The highlighted rows go to the view model through contexto.Tag, and the chosen xlsx path
        /// goes as the command parameter. A cancelled save dialog exports nothing.
        /// </summary>
        private void BtnExportar_Click(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as Crm_ViewModel;
            if (contexto == null || contexto.IsBusy) return;

            var selecionados = contexto.Atendimentos.Where(x => x.IsDestacadoProxy).ToList();
            if (!selecionados.Any())
            {
                LorlarenMessageBox.LorlarenBox.Show("Selecione pelo menos um item para continuar a exportação", "Comando não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            string destino;
            if ((destino = FuncoesDesktop.SalvarArquivo("xlsx")).IsNull()) return;

            contexto.Tag = selecionados;
            contexto.ExportarExcelCommand.Execute(destino);
        }//BtnExportar_Click
        #endregion Eventos

        /// <summary>
        /// Sets the highlight of every row to the checkbox's state, as a select-all or clear-all.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as Crm_ViewModel;
            if (contexto == null || contexto.IsBusy) return;

            contexto.Atendimentos.ForEach(x => x.IsDestacadoProxy = (sender as CheckBox).IsChecked.Value);
        }//CheckBox_Checked

        /// <summary>
        /// Preview handler, so Space toggles the selected row's highlight before the grid handles
        /// the key itself; other keys pass through.
        /// </summary>
        private void GradeResultado_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var contexto = this.DataContext as Crm_ViewModel;
            if (contexto == null || contexto.IsBusy) return;

            e.Handled = true;
            if (e.Key == Key.Space && contexto.AtendimentoSelecionado != null)
            {
                contexto.AtendimentoSelecionado.IsDestacadoProxy = !contexto.AtendimentoSelecionado.IsDestacadoProxy;
            }
            else e.Handled = false;
        }

        /// <summary>
        /// Runs before each view-model command. For a search it saves and clears the selection and
        /// copies the checkbox and combo state into the filters. For a delete it can veto the
        /// command through ComandoCancelado.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var contexto = sender as Crm_ViewModel;
            if (contexto.ComandoExecutado.IsIn(contexto.PesquisarCommand))
            {
                _Crm = contexto.AtendimentoSelecionado?.Id;
                contexto.AtendimentoSelecionado = null;

                // Dispatcher.Invoke waits for the delegate, so the filters are complete before the
                // search proceeds. Example: with only Pendente and Concluido checked, FiltroStatus
                // becomes [Pendente, Concluido].
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                {
                    contexto.FiltroStatus = new List<CrmStatus>();
                    if (CheckStatusPendente.IsChecked.Value)
                        contexto.FiltroStatus.Add(CrmStatus.Pendente);
                    if (CheckStatusEmAndamento.IsChecked.Value)
                        contexto.FiltroStatus.Add(CrmStatus.EmAndamento);
                    if (CheckStatusConcluido.IsChecked.Value)
                        contexto.FiltroStatus.Add(CrmStatus.Concluido);
                    if (CheckStatusCancelado.IsChecked.Value)
                        contexto.FiltroStatus.Add(CrmStatus.Cancelado);
                    // No combo selection gives a null FiltroTipo rather than an empty list.
                    contexto.FiltroTipo = ComboTipo.SelectedItem != null ? new List<CrmTipo>() { (CrmTipo)ComboTipo.SelectedItem } : null;
                }));
            }
            else if (contexto.ComandoExecutado == contexto.ExcluirCommand)
            {
                // A missing or unsaved selection cancels the delete without asking.
                if (contexto.AtendimentoSelecionado == null || contexto.AtendimentoSelecionado.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um atendimento para continuar", "Nenhuma atendimento selecionada", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    contexto.ComandoCancelado = true;
                }

                if (!contexto.ComandoCancelado)
                {
                    // Any answer other than Yes cancels the delete.
                    contexto.ComandoCancelado = !(LorlarenMessageBox.LorlarenBox.Show(String.Format("Você realmente deseja excluir esse atendimento \"{0}\" do tipo \"{1}\"?", contexto.AtendimentoSelecionado.Id, contexto.AtendimentoSelecionado.Tipo.Nome), "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
                }
            }
        }//AntesExecutarComando

        /// <summary>
        /// Runs after each view-model command. A cancelled command does nothing, and a failed one
        /// shows RespostaComando; otherwise the outcome depends on which command ran.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var contexto = (Crm_ViewModel)sender;
            if (contexto.ComandoCancelado)
                return;

            if (!contexto.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(contexto.RespostaComando, "Falha ao executar o comando", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            if (contexto.ComandoExecutado.IsIn(contexto.InicializarCommand))
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                {
                    // Mirrors FiltroStatus from initialization back onto the four status
                    // checkboxes.
                    CheckStatusPendente.IsChecked = contexto.FiltroStatus.Contains(CrmStatus.Pendente);
                    CheckStatusEmAndamento.IsChecked = contexto.FiltroStatus.Contains(CrmStatus.EmAndamento);
                    CheckStatusConcluido.IsChecked = contexto.FiltroStatus.Contains(CrmStatus.Concluido);
                    CheckStatusCancelado.IsChecked = contexto.FiltroStatus.Contains(CrmStatus.Cancelado);
                }));
            }
            else if (contexto.ComandoExecutado == contexto.PesquisarCommand)
            {
                // Restores the row stored in _Crm by AntesExecutarComando, falling back to the
                // first result. The selection stays null only when the search returned nothing.
                contexto.AtendimentoSelecionado = _Crm.HasValue ? contexto.Atendimentos.Find(p => p.Id == _Crm) : null;
                if (contexto.AtendimentoSelecionado == null)
                {
                    contexto.AtendimentoSelecionado = contexto.Atendimentos.FirstOrDefault();
                }

                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                {
                    if (contexto.AtendimentoSelecionado != null)
                    {
                        this.GradeResultado.Focus();
                        // Focuses the grid and makes the restored row's cell in column index 1
                        // current. The edit is opened and committed at once without changing any
                        // value.
                        this.GradeResultado.CurrentCell = new DataGridCellInfo(contexto.AtendimentoSelecionado, GradeResultado.Columns[1]);
                        this.GradeResultado.BeginEdit();
                        this.GradeResultado.CommitEdit();
                    }
                }));
            }
            else if (contexto.ComandoExecutado.IsIn(contexto.SalvarCommand, contexto.ExcluirCommand))
            {
                if (contexto.ComandoExecutado.IsIn(contexto.SalvarCommand))
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                    {
                        // A successful save closes the flyout that BtnCadastrar_Click opened.
                        this._Child.Visibility = Visibility.Hidden;
                        this._Child.Content = null;
                        this._Child.IsOpen = false;
                    }));
                }

                // Search again after a save or delete. AntesExecutarComando then stores the
                // current selection so it can be restored.
                contexto.PesquisarCommand.Execute(sender);
            }
        }//DepoisExecutarComando

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // A null Tag reads as no selection, the same way Button_Click treats the Tag of lookup
            // windows.
            this.Tag = null;
            this.Close();
        }
        private void BtnObra_Click(object sender, RoutedEventArgs e)
        {
            var contexto = this.DataContext as Crm_ViewModel;
            if (contexto != null)
            {
                if (contexto.IsBusy) return;
                if (contexto.AtendimentoSelecionado == null) return;

                // A null Obra makes the comparison false, so only attendances linked to a work
                // with a positive Id open the sales listing.
                if (contexto.AtendimentoSelecionado.Obra?.Id > 0)
                {
                    Shared.PantherTabs.Instancia.AbrirAba(typeof(VendaListagem_Window), null, contexto.AtendimentoSelecionado.Obra);
                }
            }
        }//BtnObra_Click
    }//class
}//namespace
