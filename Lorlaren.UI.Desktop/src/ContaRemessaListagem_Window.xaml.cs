/*
 * Lists bank remittances ("remessas") for one account, and their boletos and return files
 * ("retornos"), with a ContaRemessa_ViewModel as DataContext. On initialization the view model is
 * built from the Conta in PantherTabs.Instancia.LastTag, the before and after command events are
 * hooked, and a search runs. The before handler asks the user to confirm delete and group by
 * setting ComandoCancelado; the after handler reads that flag, Sucesso and RespostaComando to show
 * an error or re-run the search. The other handlers load full records through a short-lived
 * Conexao and DAL objects only when an action needs them, then produce reports, PDF files or raw
 * return files.
 */
using MahApps.Metro.Controls;
using OpenAC.Net.Core.Extensions;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

namespace Lorlaren.UI.Desktop.Window
{
    /// <summary>
    /// Interaction logic for ContaRemessaListagem_Window.xaml
    /// </summary>
    public partial class ContaRemessaListagem_Window : MetroWindow, IPantherWindow
    {
        #region Construtores

        public ContaRemessaListagem_Window()
        {
            this.InitializeComponent();
        }

        #endregion Construtores

        #region Propriedades

        public string AbaUuid { get; set; }
        public List<string> AbasAguardando { get; set; }

        #endregion Propriedades

        #region Eventos

        /// <summary>
        /// LastTag is cast straight to Conta, so whoever opens this tab must have set an account
        /// there. The handlers are attached before PesquisarCommand runs, so any before or after
        /// events raised by the first search already reach them.
        /// </summary>
        public void OnInitialized(object sender, RoutedEventArgs e)
        {
            var _conta = (Conta)PantherTabs.Instancia.LastTag;
            this.DataContext = new ContaRemessa_ViewModel(_conta);
            (this.DataContext as ContaRemessa_ViewModel).DepoisExecutarComando += DepoisExecutarComando;
            (this.DataContext as ContaRemessa_ViewModel).AntesExecutarComando += AntesExecutarComando;
            (this.DataContext as ContaRemessa_ViewModel).PesquisarCommand.Execute(null);
        }
        public void PantherPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }
        public void AoFecharUmaAba(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The sender is the view model. ComandoExecutado is compared by reference with the delete
        /// and group commands. For any other command ComandoCancelado is left untouched here.
        /// </summary>
        private void AntesExecutarComando(object sender, EventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)sender;
            if (_viewModel.ComandoExecutado == _viewModel.ExcluiRemessaCommand)
            {
                StringBuilder _msg = new StringBuilder();
                _msg.AppendLine("A T E N Ç Ã O");
                _msg.AppendLine("O processo de EXCLUSÃO NÃO DEVE ser feito em remessas já REGISTRADAS no banco.");
                // The message reads RemessaSelecionada.Id, so a remessa must be selected when
                // delete runs. Answering No sets ComandoCancelado to true and Yes sets it to
                // false.
                _msg.Append($"Este processo NÃO pode ser desfeito pela equipe de suporte, deseja excluir a remessa {_viewModel.RemessaSelecionada.Id}?");
                _viewModel.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show(_msg.ToString(), "A T E N Ç Ã O - Excluir Remessa", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.No;
            }
            else if (_viewModel.ComandoExecutado == _viewModel.AgruparRemessaCommand)
            {
                StringBuilder _msg = new StringBuilder();
                _msg.AppendLine("A T E N Ç Ã O");
                _msg.AppendLine("O processo de AGRUPAMENTO NÃO DEVE ser feito em remessas já REGISTRADAS no banco.");
                // Only a No answer cancels. The same Yes/No warning box is used as for delete.
                _msg.Append($"Este processo NÃO pode ser desfeito pela equipe de suporte, deseja continuar?");
                _viewModel.ComandoCancelado = LorlarenMessageBox.LorlarenBox.Show(_msg.ToString(), "A T E N Ç Ã O - Excluir Remessa", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.No;
            }
        }
        /// <summary>
        /// There are three outcomes. A cancelled command shows nothing. A failed one shows
        /// RespostaComando as a warning. A successful delete or group re-runs the search so the
        /// grid no longer shows removed or merged remessas. Other successful commands get no
        /// follow-up here.
        /// </summary>
        private void DepoisExecutarComando(object sender, EventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)sender;
            if (_viewModel.ComandoCancelado)
            {
                return;
            }
            else if (_viewModel.Sucesso == false)
            {
                LorlarenMessageBox.LorlarenBox.Show(_viewModel.RespostaComando, "Processo não executado", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            else
            {
                var _comandos = new System.Windows.Input.ICommand[]
                {
                    _viewModel.ExcluiRemessaCommand,
                    _viewModel.AgruparRemessaCommand
                };
                // IsIn comes from the OpenAC extensions and tests whether the executed command is
                // one of the two in the array.
                if (_viewModel.ComandoExecutado.IsIn(_comandos))
                {
                    _viewModel.PesquisarCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Handled starts as true and is set back to false on every path except Delete or F3 on
        /// TxtConta. Only those two keys on that box are consumed, and every other key or text box
        /// keeps its default behaviour.
        /// </summary>
        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                // Delete on the account box clears FiltroConta instead of editing the text.
                if (sender == this.TxtConta)
                {
                    (this.DataContext as ContaRemessa_ViewModel).FiltroConta = null;
                }
                else
                {
                    e.Handled = false;
                }
            }
            else if (e.Key == System.Windows.Input.Key.F3)
            {
                if (sender == this.TxtConta)
                {
                    // F3 opens the same account picker as the button. The KeyEventArgs is passed
                    // on as the RoutedEventArgs.
                    Button_Click(this.TxtConta, e);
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
        /// The picker runs modally and returns its choice through Tag. A null Tag, meaning no
        /// account was chosen, leaves the current filter as it is.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)this.DataContext;
            if (_viewModel == null) return;

            if (sender == this.TxtConta || sender == this.BtnConta)
            {
                var _tela = new ContaListagem_Window();
                _tela.ShowDialog();
                if (_tela.Tag != null)
                {
                    _viewModel.FiltroConta = (Conta)_tela.Tag;
                }
            }
        }

        /// <summary>
        /// Boletos is cleared first, so a cleared or changed selection never shows the previous
        /// remessa's boletos. The using declaration keeps the connection open until the method
        /// ends, after the list is loaded.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)this.DataContext;
            _viewModel.Boletos = null;
            if (_viewModel.RemessaSelecionada != null)
            {
                using var _conexao = new Conexao();
                _viewModel.Boletos = new FaturaBoletoDal(_conexao).Listar(_viewModel.RemessaSelecionada);
            }
        }

        /// <summary>
        /// Boletos are fetched only when the remessa has none yet, which assumes the collection is
        /// not null. The account is always reloaded by its Id so the report gets full account data.
        /// Cancelar stops the process before any report object is created.
        /// </summary>
        private void BtnRelatorioRemessa_Click(object sender, RoutedEventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)this.DataContext;
            if (_viewModel.RemessaSelecionada == null) return;

            //carregar dados necessario.
            using (var _conexao = new Conexao())
            {
                if (!_viewModel.RemessaSelecionada.Boletos.Any())
                {
                    _viewModel.RemessaSelecionada.Boletos = new FaturaBoletoDal(_conexao).Listar(_viewModel.RemessaSelecionada);
                }
                _viewModel.RemessaSelecionada.Conta = new ContaDal(_conexao).Carregar(_viewModel.RemessaSelecionada.Conta.Id);
            }
            var _acao = FuncoesDesktop.GetAcaoRelatorio();
            if (_acao == Reports.ReportClass.AcaoRelatorio.Cancelar) return;
            using var _relatorio = new Reports.ReportClass.ContaRemessaRpt();
            _relatorio.Acao = _acao;
            _relatorio.ImprimirRemessa(_viewModel.RemessaSelecionada, null);
            // Imprimir opens the prepared report in a viewer tab. EnviarEmail opens an email tab
            // with the exported file attached and the company's trade name in the subject.
            if (_relatorio.Acao == Reports.ReportClass.AcaoRelatorio.Imprimir)
            {
                PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Remessa Bancária - Impressão", _relatorio.PathPrepared);
            }
            else if (_acao == Reports.ReportClass.AcaoRelatorio.EnviarEmail)
            {
                var _email = new Email_Window.AtributosEnvioEmail();
                _email.Assunto = $"[{Business.Sessao.Current.Acesso.Empresa.NomeFantasia}] Remessa Bancária";
                _email.Anexos = new List<string>() { _relatorio.PathExportar };
                PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Remessa Bancária", _email);
            }
        }


        /// <summary>
        /// The folder is chosen before any database work, and a cancelled or missing folder returns
        /// early. The remessa is then reloaded with CargaBusca.Completa, and the result replaces
        /// RemessaSelecionada in the view model.
        /// </summary>
        private void BtnSalvarRemessa_Click(object sender, RoutedEventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)this.DataContext;
            if (_viewModel.RemessaSelecionada == null) return;

            var _diretorio = FuncoesDesktop.SelecionarDiretorio();
            if (!System.IO.Directory.Exists(_diretorio)) return;

            //carregar os arquivos.
            using (var _conexao = new Conexao())
            {
                _viewModel.RemessaSelecionada = new ContaRemessaDal(_conexao).Carregar(_viewModel.RemessaSelecionada.Id, CargaBusca.Completa);
            }

            // GerarArquivos receives the target folder. Each returned boleto's HTML Arquivo is
            // converted to a PDF named by NomeBoleto plus ".pdf". WriteAllBytes overwrites any
            // existing file with that name.
            var _boletos = Boleto.BoletoBll.GerarArquivos(_viewModel.RemessaSelecionada, _diretorio);
            foreach (var _fatBoleto in _boletos)
            {
                byte[] _bytes = FuncoesDesktop.BoletoHtmlToPdf(_fatBoleto.Arquivo);
                System.IO.File.WriteAllBytes(System.IO.Path.Combine(_diretorio, Business.FaturaBoletoBll.NomeBoleto(_fatBoleto) + ".pdf"), _bytes);
            }
        }

        /// <summary>
        /// The details window is modal and gets the boleto's Fatura through Tag.
        /// </summary>
        private void BtnFaturaDetalhes_Click(object sender, RoutedEventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)this.DataContext;
            if (_viewModel.BoletoSelecionado == null) return;

            var _tela = new FaturaDetalhes_Window();
            _tela.Tag = _viewModel.BoletoSelecionado.Fatura;
            _tela.ShowDialog();
        }
        /// <summary>
        /// The boleto is reloaded from its Fatura before the folder is chosen, so this load also
        /// happens when the user then cancels. The reloaded boleto replaces BoletoSelecionado.
        /// </summary>
        private void BtnFaturaBoletoSalvar_Click(object sender, RoutedEventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)this.DataContext;

            if (_viewModel.BoletoSelecionado == null) return;

            using (var _conexao = new Conexao())
            {
                _viewModel.BoletoSelecionado = new FaturaBoletoDal(_conexao).Carregar(_viewModel.BoletoSelecionado.Fatura);
            }
            var _diretorio = FuncoesDesktop.SelecionarDiretorio();
            if (!System.IO.Directory.Exists(_diretorio)) return;

            byte[] _bytes = FuncoesDesktop.BoletoHtmlToPdf(_viewModel.BoletoSelecionado.Arquivo);
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(_diretorio, Business.FaturaBoletoBll.NomeBoleto(_viewModel.BoletoSelecionado) + ".pdf"), _bytes);
        }
        private void BtnFaturaBoletoImprimir_Click(object sender, RoutedEventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)this.DataContext;

            if (_viewModel.BoletoSelecionado == null) return;

            using (var _conexao = new Conexao())
            {
                _viewModel.BoletoSelecionado = new FaturaBoletoDal(_conexao).Carregar(_viewModel.BoletoSelecionado.Fatura);
            }

            // The PDF goes into the session's Temp folder under the NomeBoleto name. Process.Start
            // is given that file path to open it.
            var _arquivo = System.IO.Path.Combine(Business.Sessao.Current.Temp, Business.FaturaBoletoBll.NomeBoleto(_viewModel.BoletoSelecionado) + ".pdf");
            byte[] _bytes = FuncoesDesktop.BoletoHtmlToPdf(_viewModel.BoletoSelecionado.Arquivo);
            System.IO.File.WriteAllBytes(_arquivo, _bytes);
            if (System.IO.File.Exists(_arquivo))
            {
                System.Diagnostics.Process.Start(_arquivo);
            }
        }

        /// <summary>
        /// SalvarArquivo is passed "rem" and returns the chosen path. The retorno is fully loaded
        /// only when a path came back, and its Arquivo bytes are written unchanged.
        /// </summary>
        private void BtnSalvarRetorno_Click(object sender, RoutedEventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)this.DataContext;
            if (_viewModel.RetornoSelecionado == null) return;


            var _arquivo = FuncoesDesktop.SalvarArquivo("rem");
            if (!_arquivo.IsNull())
            {
                using (var _conexao = new Conexao())
                {
                    _viewModel.RetornoSelecionado = new ContaRetornoDal(_conexao).Carregar(_viewModel.RetornoSelecionado.Id, CargaBusca.Completa);
                }
                System.IO.File.WriteAllBytes(_arquivo, _viewModel.RetornoSelecionado.Arquivo);
            }
        }
        /// <summary>
        /// This works like the remessa report, but the retorno is always reloaded with
        /// CargaBusca.Completa before the action is asked for. It prints through ImprimirRetorno
        /// and uses retorno titles.
        /// </summary>
        private void BtnRelatorioRetorno_Click(object sender, RoutedEventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)this.DataContext;
            if (_viewModel.RetornoSelecionado == null) return;

            //carregar dados necessario.
            using (var _conexao = new Conexao())
            {
                _viewModel.RetornoSelecionado = new ContaRetornoDal(_conexao).Carregar(_viewModel.RetornoSelecionado.Id, CargaBusca.Completa);
            }
            var _acao = FuncoesDesktop.GetAcaoRelatorio();
            if (_acao == Reports.ReportClass.AcaoRelatorio.Cancelar) return;

            using var _relatorio = new Reports.ReportClass.ContaRemessaRpt();
            _relatorio.Acao = _acao;
            _relatorio.ImprimirRetorno(_viewModel.RetornoSelecionado, null);
            if (_relatorio.Acao == Reports.ReportClass.AcaoRelatorio.Imprimir)
            {
                PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), "Retorno Bancário - Impressão", _relatorio.PathPrepared);
            }
            else if (_acao == Reports.ReportClass.AcaoRelatorio.EnviarEmail)
            {
                var _email = new Email_Window.AtributosEnvioEmail();
                _email.Assunto = $"[{Business.Sessao.Current.Acesso.Empresa.NomeFantasia}] Retorno Bancário";
                _email.Anexos = new List<string>() { _relatorio.PathExportar };
                PantherTabs.Instancia.AbrirAba(typeof(Email_Window), "Enviar Email - Retorno Bancário", _email);
            }
        }

        /// <summary>
        /// The header checkbox state is copied to every remessa's IsSelecionadoProxy. Nothing
        /// happens before the DataContext exists or while IsBusy is true. IsChecked.Value assumes a
        /// two-state checkbox.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)this.DataContext;
            if (_viewModel == null || _viewModel.IsBusy) return;

            _viewModel.Remessas.ForEach(rem => rem.IsSelecionadoProxy = (sender as System.Windows.Controls.CheckBox).IsChecked.Value);
        }
        /// <summary>
        /// Space flips the selection flag of the current row. The same DataContext and IsBusy
        /// guards as the header checkbox apply.
        /// </summary>
        private void DataGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            var _viewModel = (ContaRemessa_ViewModel)this.DataContext;
            if (_viewModel == null || _viewModel.IsBusy) return;

            if (e.Key == System.Windows.Input.Key.Space && _viewModel.RemessaSelecionada != null)
            {
                _viewModel.RemessaSelecionada.IsSelecionadoProxy = !_viewModel.RemessaSelecionada.IsSelecionadoProxy;
            }
        }

        #endregion Eventos
    }
}
