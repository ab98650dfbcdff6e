/*
 * Lists commission entries filtered by person and runs the actions on them: searching, manual
 * entry, deletion, closing commissions into an invoice, opening the linked invoice or return, and
 * printing or emailing a report. All work goes through one PessoaComissao_ViewModel. Its
 * AntesExecutarComando handler asks for confirmation and can cancel a command. Its
 * DepoisExecutarComando handler reports failures and re-runs PesquisarCommand after a successful
 * delete or invoice closing. New entries are edited in PessoaComissaoCadastro_Window tabs whose
 * ids are kept in AbasAguardando, so closing one of those tabs refreshes the list. AbaUuid must be
 * set before OnInitialized, since it decides which buttons are shown.
 */
using Notification.Wpf;
using Lorlaren.Business;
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
using MahApps.Metro.Controls;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class PessoaComissaoListagem_Window : MetroWindow, IPantherWindow
    {
        public PessoaComissaoListagem_Window()
        {
            InitializeComponent();
        }

        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            // Manual entry and delete are offered only when the window is hosted in a tab (AbaUuid
            // set). The exit button is offered only when it is shown as a standalone window.
            BtnCadastrar.Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnExcluir  .Visibility = !Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;
            BtnSair     .Visibility =  Funcoes.IsNull(AbaUuid) ? Visibility.Visible : Visibility.Collapsed;

            DataContext = new PessoaComissao_ViewModel();
            (DataContext as PessoaComissao_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (DataContext as PessoaComissao_ViewModel).DepoisExecutarComando += DepoisExecutarComando;

            AbasAguardando = new List<string>();
            // Subscribing to tab closings on the shared PantherTabs instance lets edits made in
            // other tabs trigger a refresh here.
            PantherTabs.Instancia.AoFecharUmaAba += AoFecharUmaAba;
        }

        public void AoFecharUmaAba(object sender, EventArgs e)
        {
            // The event args must be a PantherEventArgs whose Texto is the closed tab's id. Ids
            // not opened from this list are ignored, and a matched id is removed after one
            // refresh.
            string uuid = (e as PantherEventArgs).Texto;

            if (AbasAguardando.Contains(uuid))
            {
                (DataContext as PessoaComissao_ViewModel).PesquisarCommand.Execute(null);
                AbasAguardando.Remove(uuid);
            }
        }

        public void PantherPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            // F5 goes to BtnCadastrar_Click, which returns early when that button is hidden or
            // disabled. Escape closes the window, and every other key passes through.
            if (e.Key == Key.F5)          { BtnCadastrar_Click (BtnCadastrar, e); }
            else if (e.Key == Key.Escape) { BtnSair_Click      (BtnSair, e);      }
            else                          { e.Handled = false;                    }
        }

        public string AbaUuid { get; set; }

        public List<string> AbasAguardando { get; set; }

        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var vModel = (sender as PessoaComissao_ViewModel);

            if (vModel.ComandoExecutado == vModel.ExcluirCommand)
            {
                // Delete needs a selected entry that is already stored (Id not 0). Otherwise a
                // message is shown and the command is cancelled before the Yes/No question is
                // asked.
                if (vModel.ComissaoSelecionada == null || vModel.ComissaoSelecionada.Id == 0)
                {
                    LorlarenMessageBox.LorlarenBox.Show("Selecione um registro para continuar", "Nenhuma registro selecionado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    vModel.ComandoCancelado = true;
                }

                if (!vModel.ComandoCancelado)
                {
                    vModel.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Você realmente deseja excluir este registro?", "Excluir", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
                }
            }
            else if (vModel.ComandoExecutado == vModel.GerarFaturaCommand)
            {
                // The confirmation for closing shows the view model's AvisosComando under the
                // question, and any answer but Yes cancels.
                vModel.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show("Deseja fazer o fechamento da comissão?" + Environment.NewLine + vModel.AvisosComando, "Fechamento da comissão", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes;
            }
        }

        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var vModel = (sender as PessoaComissao_ViewModel);

            // Cancelled commands show nothing here, because the user already declined or was told
            // why in AntesExecutarComando.
            if (vModel.ComandoCancelado) { return; }

            if (!vModel.Sucesso)
            {
                LorlarenMessageBox.LorlarenBox.Show(vModel.RespostaComando, "Processo não executado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (vModel.ComandoExecutado == vModel.GerarFaturaCommand)
            {
                // After a successful closing or deletion, the list is reloaded so it shows the new
                // state.
                vModel.PesquisarCommand.Execute(null);
            }
            else if (vModel.ComandoExecutado == vModel.ExcluirCommand)
            {
                vModel.PesquisarCommand.Execute(null);
            }
        }


        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var vModel = (DataContext as PessoaComissao_ViewModel);

            e.Handled = true;

            if (e.Key == Key.F3)
            {
                // F3 in the person field opens the person search as if BtnCliente had been
                // clicked.
                if (sender.Equals(TxtPessoaId)) { Button_Click(BtnCliente, e); }
                else                            { e.Handled = false; }
            }
            else { e.Handled = false; }
        }

        /// <summary>
        /// Uses the same lookup as the entry window, trying a numeric Id first and then an 11 or 14
        /// digit number. Here the result only sets FiltroPessoa, inactive people are not rejected,
        /// and an empty field clears the filter.
        /// </summary>
        private void TxtPessoaId_LostFocus(object sender, RoutedEventArgs e)
        {
            Pessoa pessoa = null;

            if (!Funcoes.IsNull(TxtPessoaId.Text))
            {
                using (var cnx = new Conexao())
                {
                    if (Funcoes.OnlyNumber(TxtPessoaId.Text, false, false) == TxtPessoaId.Text.Trim())
                    {
                        pessoa = new PessoaDal(cnx).Carregar(Funcoes.StrToLongDef(TxtPessoaId.Text, 0), Core.Model.CargaBusca.Simples);
                    }

                    var vlNR = Funcoes.OnlyNumber(TxtPessoaId.Text, false, false);
                    if (pessoa == null && (vlNR.Length == 11 || vlNR.Length == 14))
                    {
                        pessoa = new PessoaDal(cnx).Carregar(vlNR, Core.Model.CargaBusca.Simples);
                    }
                }

                if (pessoa != null)
                {
                    (DataContext as PessoaComissao_ViewModel).FiltroPessoa = pessoa;
                }
                else
                {
                    // When nothing matches, the search dialog opens with the typed text. Focus
                    // returns to the field if no person was chosen.
                    Button_Click(BtnCliente, e);
                    if ((DataContext as PessoaComissao_ViewModel).FiltroPessoa == null) { FuncoesDesktop.SetarFoco(TxtPessoaId); }
                }
            }
            else { (DataContext as PessoaComissao_ViewModel).FiltroPessoa = null; }
        }
               
        private void BtnDetalhes_Click(object sender, RoutedEventArgs e)
        {
            var vModel = (DataContext as PessoaComissao_ViewModel);

            // Only entries linked to a stored invoice (Fatura with Id not 0) can show details, and
            // the invoice is handed to the modal dialog through its Tag.
            if (vModel.ComissaoSelecionada == null || vModel.ComissaoSelecionada.Fatura == null || vModel.ComissaoSelecionada.Fatura.Id == 0)
            {
                return;
            }

            var fatura = vModel.ComissaoSelecionada.Fatura;

            var vTela = new FaturaDetalhes_Window();
            vTela.Tag = fatura;
            vTela.ShowDialog();
        }

        private void BtnDevolucao_Click(object sender, RoutedEventArgs e)
        {
            var vModel = (DataContext as PessoaComissao_ViewModel);

            if (vModel.ComissaoSelecionada == null || vModel.ComissaoSelecionada.Devolucao == null || vModel.ComissaoSelecionada.Devolucao.Id == 0)
            {
                return;
            }

            var devolucao = vModel.ComissaoSelecionada.Devolucao;
            // The linked return, when it is stored, opens in a DevolucaoCadastro_Window tab rather
            // than a modal dialog.
            PantherTabs.Instancia.AbrirAba(typeof(DevolucaoCadastro_Window), null, devolucao);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var vModel = (DataContext as PessoaComissao_ViewModel);

            // Checking IsEnabled stops F3 and LostFocus from opening the search while the button
            // is disabled.
            if (sender.Equals(BtnCliente) && BtnCliente.IsEnabled)
            {                
                var vTela = new PessoaListagem_Window();
                vTela.TextoPesquisa = TxtPessoaId.Text;
                vTela.SomenteAtivos = true;
                vTela._TipoDePessoaBusca = PessoaListagem_Window.TipoDePessoaBusca.VendedorOuRepresentante;
                vTela.ShowDialog();
                if (vTela.Tag != null) { vModel.FiltroPessoa = (Lorlaren.Core.Model.Pessoa)vTela.Tag; }
            }
        }

        private void BtnCadastrar_Click(object sender, RoutedEventArgs e)
        {
            var vModel = (DataContext as PessoaComissao_ViewModel);
            if (!BtnCadastrar.IsEnabled || !BtnCadastrar.IsVisible) { return; }

            // A new entry starts with the current filter person, the current time and the manual
            // origin text, and then opens for editing in a tab.
            var registro = new PessoaComissao()
            {
                Pessoa   = vModel.FiltroPessoa,
                DataHora = DateTime.Now,
                Origem   = "Lançamento manual"
            };

            var uuid = PantherTabs.Instancia.AbrirAba(typeof(PessoaComissaoCadastro_Window), null, registro);
            // Remembering the tab id lets AoFecharUmaAba refresh the list when that tab closes.
            AbasAguardando.Add(uuid);
        }

        private void BtnGerarFatura_Click(object sender, RoutedEventArgs e)
        {
            var vModel = (DataContext as PessoaComissao_ViewModel);
            // IsBusy blocks starting a closing while a command is still running.
            if (vModel.IsBusy) { return; }
            
            // The suggested date is the first day of the current month minus one day, which is the
            // last day of the previous month, formatted as dd/MM/yyyy. An empty answer aborts.
            var dtFechamento = LorlarenMessageBox.LorlarenInputBox.Show("Informe a data de fechamento da fatura", "Fechamendo da fatura", MessageBoxImage.Question, new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1).ToString("dd/MM/yyyy"), false, false);
            if (Funcoes.IsNull(dtFechamento)) { return; }

            // TryParse reads the date in the current culture, and an unparsable date is reported
            // without running anything. The parsed DateTime becomes the command parameter, and
            // AntesExecutarComando still asks for confirmation.
            if (!DateTime.TryParse(dtFechamento, out var dtF))
            {
                LorlarenMessageBox.LorlarenBox.Show("Data de fechamento inválida", "Fechamento da fatura", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            vModel.GerarFaturaCommand.Execute(dtF);
        }

        private void BtnImprimir_Click(object sender, RoutedEventArgs e)
        {
            var vModel = (DataContext as PessoaComissao_ViewModel);
            if (vModel.IsBusy) { return; }

            // A report needs at least one listed entry and a stored filter person, because the
            // person's name, Id and email are used in the header and the message.
            if (!vModel.Comissoes.Any() || vModel.FiltroPessoa == null || vModel.FiltroPessoa.Id == 0) { return; }

            var acao = FuncoesDesktop.GetAcaoRelatorio();
            // An action of Nenhuma ends here without building a report.
            if (acao == AcaoRelatorio.Nenhuma) { return; }

            using (var rpt = new PessoaComissaoRpt())
            {
                // The Filtros parameter records the person and the FiltroDataI to FiltroDataF
                // period shown on the report.
                rpt.SetarParametro("Filtros", $"Pessoa: {vModel.FiltroPessoa.RazaoSocial} (Id.: {vModel.FiltroPessoa.Id})  Período: {vModel.FiltroDataI.ToString("dd/MM/yyyy")} a {vModel.FiltroDataF.ToString("dd/MM/yyyy")}");
                rpt.Acao = acao;
                rpt.Imprimir(vModel.Comissoes);

                // Preview opens the file at PathPrepared in a viewer tab. Email opens an
                // Email_Window tab addressed to the filter person, with the file at PathExportar
                // attached and a subject starting with the session company's trade name in
                // brackets.
                if (rpt.Acao == AcaoRelatorio.Visualizar)
                {                    
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Comissões - Relatório", rpt.PathPrepared);
                }
                else if (acao == AcaoRelatorio.EnviarEmail)
                {
                    var param = new Email_Window.AtributosEnvioEmail();

                    param.Destinatario = vModel.FiltroPessoa.Email;
                    param.Assunto      = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] Listagem de Comissão \"{vModel.FiltroPessoa.RazaoSocial}\"";
                    param.Anexos       = new List<string>() { rpt.PathExportar };

                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Listagem de Comissão", param);
                }
            }
        }

        private void BtnSair_Click(object sender, RoutedEventArgs e)
        {
            // Used by the exit button and by Escape, and it leaves no value in Tag once the window
            // has closed.
            this.Tag = null;
            this.Close();
        }
    }
}
