/*
 * Outputs a return to a supplier in two ways. Imprimir renders it through an A4 template. The
 * static ExportarExcel writes it into a spreadsheet with the Escrita helper and saves it to a
 * path. The spreadsheet holds a one-row summary block followed by one row per returned item, and
 * each block sits under its own header row.
 */
namespace Lorlaren.Reports.ReportClass
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;

    using FastReport;

    using Lorlaren.Business;
    using Lorlaren.Core.Model;
    using Lorlaren.Reports.Properties;
    using Lorlaren.Tools;

    /// <summary>
    /// Classe que imprime a devolução de entrada.
    /// </summary>
    public sealed class DevolucaoFornecedorRpt : ReportBase
    {
        #region Public Methods

        public void Imprimir(DevolucaoFornecedor devolucao)
        {
            // Runs before GetReport and takes no report object, so the title is stored before any
            // report exists. D3 pads the company id to three digits, and N0 adds group separators
            // with no decimals. For example, IdEmpresa 7 and Id 12345 give "Devolução ao
            // Fornecedor 007/12.345" under a pt-BR culture.
            this.SetarParametro("Titulo", string.Format("Devolução ao Fornecedor {0:D3}/{1:N0}", devolucao.IdEmpresa, devolucao.Id));

            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(new[] { devolucao }, "DevolucaoFornecedor");
                relBase.GetDataSource("DevolucaoFornecedor").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDevolucaoFornecedor_A4.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDevolucaoFornecedor_A4.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptDevolucaoFornecedor_A4));
                }

                this.Executar(relBase);
            }
        }

        /// <summary>
        /// Static and independent of any template: it needs only the return and a destination file
        /// path. The Escrita instance is disposed once Salvar has run.
        /// </summary>
        public static void ExportarExcel(DevolucaoFornecedor devolucao, string path)
        {
            // Planilhas
            using (var escrita = new Escrita())
            {
                // Iniciar comes before any write, and Finalizar comes before Salvar. The worksheet
                // is named from the return id, so id 42 gives "Devolução 42".
                escrita.Iniciar();
                escrita.RenomearWorksheet($"Devolução {devolucao.Id}");

                // Linha
                int linha = 1;

                // Every Escrever call uses whatever IsCabecalho value was set last. It is switched
                // on for header cells and off for data cells.
                escrita.IsCabecalho = true;
                escrita.Escrever(linha, 1, "Devolução");
                escrita.Escrever(linha, 2, "Data");
                escrita.Escrever(linha, 3, "Status");
                escrita.Escrever(linha, 4, "Fornecedor");
                escrita.Escrever(linha, 5, "CNPJ/CPF");
                escrita.Escrever(linha, 6, "NF-e de devolução");
                escrita.Escrever(linha, 7, "Total");

                escrita.IsCabecalho = false;
                linha++;
                escrita.Escrever(linha, 1, devolucao.Id);
                escrita.Escrever(linha, 2, devolucao.Data.DateTime);
                escrita.Escrever(linha, 3, devolucao.Status.GetEnumDescription());
                // With no supplier, the ?. operators short-circuit the whole chain, so the name
                // and the formatted CNPJ cells both receive null.
                escrita.Escrever(linha, 4, devolucao.Fornecedor?.RazaoSocial);
                escrita.Escrever(linha, 5, devolucao.Fornecedor?.Cnpj.FormatoCpfCnpj());
                escrita.Escrever(linha, 6, devolucao.NumeroNotaProxy);
                escrita.Escrever(linha, 7, devolucao.Total);
                // Skips a row, leaving row 3 blank. The summary header is on row 1 and its data on
                // row 2, so the item header lands on row 4.
                linha += 2;

                escrita.IsCabecalho = true;
                escrita.Escrever(linha, 1, "Código");
                escrita.Escrever(linha, 2, "Produto");
                escrita.Escrever(linha, 3, "Unidade");
                escrita.Escrever(linha, 4, "Quantidade");
                escrita.Escrever(linha, 5, "Unitário");
                escrita.Escrever(linha, 6, "Total");
                escrita.Escrever(linha, 7, "Tipo");
                escrita.Escrever(linha, 8, "NF-e de entrada");
                escrita.Escrever(linha, 9, "Chave de acesso da entrada");

                escrita.IsCabecalho = false;
                foreach (var item in devolucao.Itens)
                {
                    // Flipped once per item, so consecutive item rows alternate. The first item
                    // gets the opposite of whatever value Zebra held before the loop.
                    escrita.Zebra = !escrita.Zebra;
                    // Incremented before writing, so the first item lands on row 5, directly under
                    // the item header.
                    linha++;
                    escrita.Escrever(linha, 1, item.Produto.Id);
                    escrita.Escrever(linha, 2, item.Produto.Nome);
                    escrita.Escrever(linha, 3, item.Produto.UnidadeMedida?.Sigla);
                    escrita.Escrever(linha, 4, item.Quantidade);
                    escrita.Escrever(linha, 5, item.ValorUnitario);
                    escrita.Escrever(linha, 6, item.Total);
                    escrita.Escrever(linha, 7, item.Tipo.GetEnumDescription());
                    // Joins the entry invoice number and series, so 123 and 1 become "123/1". A
                    // null part becomes an empty string, which leaves only the slash and the other
                    // part.
                    escrita.Escrever(linha, 8, $"{item.NumeroNotaEntradaProxy}/{item.SerieNotaEntradaProxy}");
                    // Inserts a space after every four characters except at the very end, so
                    // "12345678" becomes "1234 5678". The lookahead stops a trailing space when
                    // the length is a multiple of four, and a null key yields an empty string.
                    escrita.Escrever(linha, 9, Regex.Replace(item.ChaveAcesso ?? string.Empty, ".{4}(?!$)", "$0 "));
                }

                escrita.Finalizar();

                // Written only after Finalizar has run. The file goes to the given path.
                escrita.Salvar(path);
            }
        }

        #endregion Public Methods
    }
}
