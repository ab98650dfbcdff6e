/*
 * Handles the button and lookup clicks of the DF-e form. Every sender arrives at Button_Click,
 * which checks the form's Dfe_ViewModel and edits its selected document, its collections or its
 * grids. Lookups open modal listing windows and read the choice back from their Tag. GerarParcelas
 * rebuilds the bill's duplicates. Imprimir prints or exports the document through DfeRpt and opens
 * a viewer or email tab. Any error thrown in the handlers goes to FuncoesDesktop.ExecuteSafe.
 */
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using Lorlaren.UI.Desktop.Shared;
using Lorlaren.UI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lorlaren.UI.Desktop.Window
{
    public partial class DfeCadastro_Window
    {
        /// <summary>
        /// Serves every button and menu of the form and the F3 lookups of its text boxes; the
        /// sender tells which. The sender is kept in _UltimoComando, so AoFecharUmaAba knows
        /// whether a closing item tab was adding or altering an item.
        /// </summary>
        private void Button_Click(object sender, EventArgs e)
        {
            // The DataContext must be a Dfe_ViewModel. The cast happens before the ExecuteSafe
            // wrapper.
            var contexto = (Dfe_ViewModel)this.DataContext;

            FuncoesDesktop.ExecuteSafe(() =>
            {
                // Clicks while the view model is busy are dropped, and _UltimoComando keeps its
                // previous value.
                if (contexto.IsBusy)
                    return;

                // Recorded for every sender, including ones no branch below handles.
                _UltimoComando = sender;

                if (sender == BtnCadastrar)
                    contexto.CadastrarCommand.Execute(null);
                else if (sender == BtnPesquisar)
                {
                    // IsEmissaoPropria is handed over through LastTag before the listing window is
                    // created.
                    PantherTabs.Instancia.LastTag = contexto.IsEmissaoPropria;
                    var janela = new DfeListagem_Window { SelecionarVarios = false };
                    janela.ShowDialog();
                    // A null Tag means the window closed without a choice. Otherwise the choice
                    // goes to contexto.Tag and CarregarDfeCommand loads it.
                    if (janela.Tag == null) return;
                    contexto.Tag = janela.Tag;
                    contexto.CarregarDfeCommand.Execute(null);
                }
                else if (sender == BtnCarregar)
                {
                    // The load window receives the view model in Tag and returns its result in the
                    // same property.
                    var janela = new DfeCarregar_Window { Tag = contexto };
                    janela.ShowDialog();
                    if (janela.Tag == null) return;
                    contexto.Tag = janela.Tag;
                    contexto.CarregarDfeCommand.Execute(null);
                }
                else if (sender == BtnEntradaEstoque)
                    PantherTabs.Instancia.AbrirAba(typeof(DfeEntradaEstoque_Window), null, contexto.DfeSelecionado);
                else if (sender == BtnEditarNumeracao)
                    ((DfePropria_ViewModel)contexto).NumeracaoCommand.Execute(null);
                else if (sender == BtnEmitente || sender == TxtEmitenteId)
                {
                    // The id text box's content becomes the search text. No choice leaves the
                    // current emitente as it is.
                    var pessoa = SelecionarPessoa(TxtEmitenteId.Text);
                    if (pessoa != null) contexto.DfeSelecionado.Emitente = pessoa;
                }
                else if (sender == BtnDestinatario || sender == TxtDestinatarioId)
                {
                    var pessoa = SelecionarPessoa(TxtDestinatarioId.Text);
                    if (pessoa != null) contexto.DfeSelecionado.Destinatario = pessoa;
                }
                else if (sender == BtnTransportadora || sender == TxtTransportadoraId || sender == TxtTransportadoraRazao)
                {
                    var pessoa = SelecionarPessoa(TxtTransportadoraId.Text);
                    // Assumes DadosTransporte is already set on the document.
                    if (pessoa != null) contexto.DfeSelecionado.DadosTransporte.Transportadora = pessoa;
                }
                else if (sender == BtnNatureza || sender == TxtNatureza)
                {
                    var janela = new NaturezaOperacaoListagem_Window();
                    janela.ShowDialog();
                    if (janela.Tag != null) contexto.DfeSelecionado.NaturezaOperacao = (NaturezaOperacao)janela.Tag;
                }
                else if (sender == BtnCidadeEntrega || sender == TxtCidadeEntrega)
                {
                    var cidade = SelecionarCidade();
                    if (cidade != null) contexto.DfeSelecionado.EnderecoEntrega.Endereco.Cidade = cidade;
                }
                else if (sender == BtnCidadeRetirada || sender == TxtCidadeRetirada)
                {
                    var cidade = SelecionarCidade();
                    if (cidade != null) contexto.DfeSelecionado.EnderecoRetirada.Endereco.Cidade = cidade;
                }
                else if (sender == BtnVolumes_Adicionar)
                {
                    // The new volume is linked back to the document. The grid is refreshed by hand
                    // after each change to the collection.
                    contexto.DfeSelecionado.DadosTransporte.Volumes.Add(new DfeTransporteVolume { Dfe = contexto.DfeSelecionado });
                    GradeVolumes.Items.Refresh();
                }
                else if (sender == BtnVolumes_Remover && GradeVolumes.SelectedItem is DfeTransporteVolume volume)
                {
                    contexto.DfeSelecionado.DadosTransporte.Volumes.Remove(volume);
                    GradeVolumes.Items.Refresh();
                }
                else if (sender == BtnGerarParcelas)
                {
                    // Empty or non-numeric text becomes 0, which makes GerarParcelas throw its
                    // "Informe a quantidade de parcelas" message.
                    GerarParcelas(contexto.DfeSelecionado, Funcoes.StrToIntDef(TxtParcelasCobranca.Text, 0));
                    GradeCobranca.Items.Refresh();
                }
                else if (sender == BtnLimparParcelas)
                {
                    contexto.DfeSelecionado.DadosCobranca.Duplicatas.Clear();
                    GradeCobranca.Items.Refresh();
                }
                else if (sender == BtnPagamentoAdicionar)
                {
                    contexto.DfeSelecionado.DadosPagamento.Detalhes.Add(new DfePagamentoDetalhe { Dfe = contexto.DfeSelecionado });
                    GradePagamentos.Items.Refresh();
                }
                else if (sender == BtnPagamentoRemover && GradePagamentos.SelectedItem is DfePagamentoDetalhe pagamento)
                {
                    contexto.DfeSelecionado.DadosPagamento.Detalhes.Remove(pagamento);
                    GradePagamentos.Items.Refresh();
                }
                else if (sender == BtnDoctoReferenciado_Adicionar)
                {
                    // Adding opens the edit panel on a new record that is not yet in the list.
                    // Saving adds it.
                    contexto.DfeDoctoReferenciadoSelecionado = new DfeDoctoReferenciado { Dfe = contexto.DfeSelecionado };
                    GradeDfeDoctoReferenciado.Visibility = Visibility.Visible;
                }
                else if (sender == BtnDoctoReferenciado_Alterar && GradeDocumentosRefereciados.SelectedItem is DfeDoctoReferenciado alterar)
                {
                    contexto.DfeDoctoReferenciadoSelecionado = alterar;
                    GradeDfeDoctoReferenciado.Visibility = Visibility.Visible;
                }
                else if (sender == BtnDoctoReferenciado_Remover && GradeDocumentosRefereciados.SelectedItem is DfeDoctoReferenciado remover)
                {
                    contexto.DfeSelecionado.DocumentosReferenciados.Remove(remover);
                    GradeDocumentosRefereciados.Items.Refresh();
                }
                else if (sender == BtnDoctoReferenciado_Salvar && contexto.DfeDoctoReferenciadoSelecionado != null)
                {
                    // Saving an existing record is a no-op on the list, which prevents a duplicate
                    // when altering.
                    if (!contexto.DfeSelecionado.DocumentosReferenciados.Contains(contexto.DfeDoctoReferenciadoSelecionado))
                        contexto.DfeSelecionado.DocumentosReferenciados.Add(contexto.DfeDoctoReferenciadoSelecionado);
                    GradeDfeDoctoReferenciado.Visibility = Visibility.Collapsed;
                    GradeDocumentosRefereciados.Items.Refresh();
                }
                else if (sender == BtnDoctoReferenciado_Cancelar)
                {
                    // Only drops the reference. A new record that was never saved is discarded.
                    contexto.DfeDoctoReferenciadoSelecionado = null;
                    GradeDfeDoctoReferenciado.Visibility = Visibility.Collapsed;
                }
                else if (sender == BtnProduto_Adicionar || sender == BtnProduto_Alterar || sender == BtnProduto_Visualizar)
                {
                    // The item tab takes this view model through LastTag and edits the item in Tag;
                    // a new item when adding.
                    if (sender != BtnProduto_Adicionar && contexto.DfeItemSelecionado == null)
                        return;
                    // A null Tag tells the item tab to create a new item. Otherwise the selected
                    // item is passed along.
                    contexto.Tag = sender == BtnProduto_Adicionar ? null : contexto.DfeItemSelecionado;
                    // The tab is kept in AbasAguardando so that, on closing, AoFecharUmaAba can
                    // match it and use _UltimoComando to decide between add and alter.
                    AbasAguardando.Add(PantherTabs.Instancia.AbrirAba(typeof(DfeItemCadastro_Window), null, contexto));
                }
                else if (sender == MenuImprimir || sender == MenuImprimir_Evento)
                    Imprimir(contexto);
            });
        }

        /// <summary>
        /// Opens the person listing modally. Returns null when nothing, or something other than a
        /// Pessoa, was chosen.
        /// </summary>
        private static Pessoa SelecionarPessoa(string textoPesquisa)
        {
            var janela = new PessoaListagem_Window { TextoPesquisa = textoPesquisa };
            janela.ShowDialog();
            return janela.Tag as Pessoa;
        }

        /// <summary>
        /// Same as SelecionarPessoa but for a city, with no search text.
        /// </summary>
        private static Cidade SelecionarCidade()
        {
            var janela = new CidadeListagem_Window();
            janela.ShowDialog();
            return janela.Tag as Cidade;
        }

        /// <summary>
        /// Splits the net value of the bill into the given number of monthly duplicates, the
        /// first due a month after issue; the cents left by rounding go to the last one.
        /// </summary>
        private static void GerarParcelas(Dfe dfe, int parcelas)
        {
            // Zero or negative counts are rejected before the existing duplicates are touched.
            if (parcelas <= 0)
                throw new ArgumentException("Informe a quantidade de parcelas");

            decimal total = dfe.DadosCobranca.ValorLiquido;
            // Example: a total of 100.00 in 3 parcels gives 33.33 each, and the last becomes
            // 100.00 - 66.66 = 33.34. The duplicates always add up to ValorLiquido.
            decimal valorParcela = Funcoes.Arredondar(total / parcelas, 2);
            // Existing duplicates are discarded and fully regenerated.
            dfe.DadosCobranca.Duplicatas.Clear();
            for (int i = 1; i <= parcelas; i++)
            {
                // Numbers are zero-padded ("001", "002"). Due dates use AddMonths, so an issue on
                // 31 January falls due on the last day of February.
                dfe.DadosCobranca.Duplicatas.Add(new DfeCobrancaDuplicata
                {
                    Dfe = dfe,
                    NumeroDuplicata = i.ToString("000"),
                    Vencimento = dfe.DataHoraEmissao.Date.AddMonths(i),
                    Valor = i < parcelas ? valorParcela : total - valorParcela * (parcelas - 1)
                });
            }
        }

        private void Imprimir(Dfe_ViewModel contexto)
        {
            // An unsaved document (Id 0) cannot be printed.
            if (contexto.DfeSelecionado == null || contexto.DfeSelecionado.Id == 0)
                throw new ArgumentException("Selecione um documento para continuar");

            // The user picks the action. Cancelar ends without creating the report.
            var acao = FuncoesDesktop.GetAcaoRelatorio();
            if (acao == AcaoRelatorio.Cancelar)
                return;

            using (DfeRpt rel = new DfeRpt())
            {
                // PDF export asks for a path. Email gets a generated PDF path named after the
                // document number.
                if (acao == AcaoRelatorio.ExportarPdf)
                    rel.PathExportar = FuncoesDesktop.SalvarArquivo("PDF");
                else if (acao == AcaoRelatorio.EnviarEmail)
                    rel.PathExportar = FuncoesDesktop.GetNovoPathPdfEmail($"DFe no. {contexto.DfeSelecionado.Numero:N0}");
                // A cancelled save dialog leaves the path empty and aborts the export.
                if (acao == AcaoRelatorio.ExportarPdf && Funcoes.IsNull(rel.PathExportar)) return;
                rel.Acao = acao;
                rel.Imprimir(contexto.DfeSelecionado);
                // Preview opens a viewer tab on the prepared file. Email opens a tab with the
                // recipient's email and the exported PDF attached. The report is disposed once
                // these tabs have been opened.
                if (rel.Acao == AcaoRelatorio.Visualizar)
                    PantherTabs.Instancia.AbrirAba(typeof(VisualizadorRelatorio_Window), $"DFe no. {contexto.DfeSelecionado.Numero:N0} - Impressão", rel.PathPrepared);
                else if (acao == AcaoRelatorio.EnviarEmail)
                    PantherTabs.Instancia.AbrirAba(typeof(Email_Window), $"Enviar Email - DFe no. {contexto.DfeSelecionado.Numero:N0}", new Email_Window.AtributosEnvioEmail
                    {
                        Destinatario = contexto.DfeSelecionado.Destinatario?.Email,
                        Assunto = $"[{Sessao.Current.Acesso.Empresa.NomeFantasia}] DFe no. {contexto.DfeSelecionado.Numero:N0}",
                        Anexos = new List<string> { rel.PathExportar }
                    });
            }
        }
    }
}
