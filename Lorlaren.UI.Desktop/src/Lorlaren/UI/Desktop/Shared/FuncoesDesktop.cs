using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.Reports.ReportClass;
using Lorlaren.Tools;
using LorlarenMessageBox;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Lorlaren.UI.Desktop.Shared
{
    /// <summary>
    /// Helpers the windows share: focus, safe execution, file and folder choice, report action
    /// choice, images and the visual settings.
    /// </summary>
    public static class FuncoesDesktop
    {
        /// <summary>
        /// Pending notifications of the logged user, refreshed by the main window's poll.
        /// </summary>
        public static List<Notificacao> Pendencias { get; set; } = new List<Notificacao>();

        #region Tela

        /// <summary>
        /// Gives focus to the element once the pending layout has run, so it works during Loaded.
        /// A text box gets its text selected.
        /// </summary>
        public static void SetarFoco(this UIElement elemento)
        {
            if (elemento == null) return;
            elemento.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                elemento.Focus();
                Keyboard.Focus(elemento);
                (elemento as TextBox)?.SelectAll();
            }));
        }

        /// <summary>
        /// Re-reads every binding of the element from its source, for values changed without a
        /// change notice.
        /// </summary>
        public static void AtualizarElemento(UIElement elemento)
        {
            if (elemento == null) return;
            var propriedades = elemento.GetLocalValueEnumerator();
            while (propriedades.MoveNext())
            {
                BindingOperations.GetBindingExpressionBase(elemento, propriedades.Current.Property)?.UpdateTarget();
            }
        }

        /// <summary>
        /// Runs the work queued on the dispatcher, so the screen catches up before a long step.
        /// </summary>
        public static void DoEvents()
        {
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        /// <summary>Every descendant of the given type in the visual tree, depth first.</summary>
        public static IEnumerable<T> GetChildren<T>(this DependencyObject pai)
        {
            if (pai == null) yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(pai); i++)
            {
                var filho = VisualTreeHelper.GetChild(pai, i);
                if (filho is T encontrado)
                    yield return encontrado;
                foreach (var neto in GetChildren<T>(filho))
                    yield return neto;
            }
        }

        /// <summary>
        /// The items of a grid in the order shown. With apenasChecados, the records of the checked
        /// ClasseSource rows.
        /// </summary>
        public static List<T> GetItemsOrdenados<T>(this ItemCollection itens, bool apenasChecados = false)
        {
            if (apenasChecados)
                return ClasseSource.GetContent<T>(itens, true);
            return itens.OfType<T>().ToList();
        }

        /// <summary>The records wrapped as grid rows, as ClasseSource.GetSource.</summary>
        public static List<ClasseSource> GetSource<T>(this IEnumerable<T> lista, bool checado = false) => ClasseSource.GetSource(lista, checado);

        /// <summary>The records of grid rows, as ClasseSource.GetContent.</summary>
        public static List<T> GetContent<T>(this System.Collections.IEnumerable itens, bool apenasChecados = false) => ClasseSource.GetContent<T>(itens, apenasChecados);

        public static void CenterWindowOnScreen(System.Windows.Window janela)
        {
            janela.Left = (SystemParameters.WorkArea.Width - janela.Width) / 2 + SystemParameters.WorkArea.Left;
            janela.Top = (SystemParameters.WorkArea.Height - janela.Height) / 2 + SystemParameters.WorkArea.Top;
        }

        /// <summary>
        /// Puts the colours of the local visual settings into the application resources read by
        /// PantherTabs: CorDeFundo/CorDosTextos for the selected tab, FundoDestaque/TextoDestaque
        /// for the others.
        /// </summary>
        public static void AplicarVisual()
        {
            bool escuro = ConfiguracaoLocal.Current.ConfiguracaoVisual.ModoEscuro;
            var recursos = Application.Current.Resources;
            recursos["CorDeFundo"] = new SolidColorBrush(escuro ? Color.FromRgb(45, 45, 48) : Colors.White);
            recursos["CorDosTextos"] = new SolidColorBrush(escuro ? Colors.White : Colors.Black);
            recursos["FundoDestaque"] = new SolidColorBrush(escuro ? Color.FromRgb(30, 30, 30) : Color.FromRgb(65, 177, 225));
            recursos["TextoDestaque"] = new SolidColorBrush(Colors.White);
        }

        #endregion

        #region Execução

        /// <summary>
        /// Runs the action; an exception is logged and shown to the user instead of escaping.
        /// </summary>
        public static void ExecuteSafe(Action acao)
        {
            try
            {
                acao();
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                LorlarenBox.Show(ex.Message, "Falha ao executar a operação", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// As ExecuteSafe(Action), for asynchronous work: exceptions after an await are caught too.
        /// </summary>
        public static async void ExecuteSafe(Func<Task> acao)
        {
            try
            {
                await acao();
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                LorlarenBox.Show(ex.Message, "Falha ao executar a operação", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion

        #region Arquivos

        /// <summary>
        /// The dialog filter for a description and extensions, e.g. "Imagem (*.png;*.jpg)|*.png;*.jpg".
        /// No extension gives every file.
        /// </summary>
        public static string MontarFiltro(string descricao, params string[] extensoes)
        {
            var mascaras = (extensoes ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => "*." + x.Trim().TrimStart('*', '.').ToLowerInvariant()).ToList();
            if (!mascaras.Any())
                mascaras.Add("*.*");
            var lista = string.Join(";", mascaras);
            return $"{(string.IsNullOrWhiteSpace(descricao) ? "Arquivos" : descricao)} ({lista})|{lista}";
        }

        /// <summary>
        /// Asks where to save a file of the given extension. Null when the user cancels.
        /// </summary>
        public static string SalvarArquivo(string extensao, string nomeSugerido = null)
        {
            var dialogo = new SaveFileDialog
            {
                Filter = MontarFiltro(extensao?.ToUpperInvariant(), extensao),
                DefaultExt = extensao?.ToLowerInvariant(),
                AddExtension = true,
                FileName = nomeSugerido ?? string.Empty
            };
            return dialogo.ShowDialog() == true ? dialogo.FileName : null;
        }

        /// <summary>Asks for one file. Null when the user cancels.</summary>
        public static string SelecionarArquivo(string descricao = "Arquivos", params string[] extensoes)
        {
            var dialogo = new OpenFileDialog { Filter = MontarFiltro(descricao, extensoes), Multiselect = false };
            return dialogo.ShowDialog() == true ? dialogo.FileName : null;
        }

        /// <summary>Asks for one or more files. Empty when the user cancels.</summary>
        public static string[] SelecionarArquivos(string descricao = "Arquivos", params string[] extensoes)
        {
            var dialogo = new OpenFileDialog { Filter = MontarFiltro(descricao, extensoes), Multiselect = true };
            return dialogo.ShowDialog() == true ? dialogo.FileNames : new string[0];
        }

        /// <summary>Asks for a folder. Null when the user cancels.</summary>
        public static string SelecionarDiretorio()
        {
            var dialogo = new OpenFolderDialog();
            return dialogo.ShowDialog() == true ? dialogo.FolderName : null;
        }

        /// <summary>Asks for a printer. Null when the user cancels.</summary>
        public static string SelecionarImpressora()
        {
            var dialogo = new PrintDialog();
            return dialogo.ShowDialog() == true ? dialogo.PrintQueue?.FullName : null;
        }

        /// <summary>
        /// A new path, in a folder of its own under the session temp folder, for a PDF that will be
        /// attached to an e-mail; the file keeps the given name, with characters a file name cannot
        /// hold replaced by '_'.
        /// </summary>
        public static string GetNovoPathPdfEmail(string nome)
        {
            var nomeArquivo = new string((nome ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray()).Trim();
            if (nomeArquivo.Length == 0)
                nomeArquivo = "Documento";
            var pasta = Path.Combine(Sessao.Current.Temp, "Email", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            return Path.Combine(pasta, nomeArquivo + ".pdf");
        }

        #endregion

        #region Relatórios

        /// <summary>
        /// Asks what to do with a report: view, print, save as PDF or send by e-mail. Closing the
        /// dialog gives Cancelar.
        /// </summary>
        public static AcaoRelatorio GetAcaoRelatorio()
        {
            var acao = AcaoRelatorio.Cancelar;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var janela = new System.Windows.Window
                {
                    Title = "Relatório",
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false
                };
                var painel = new StackPanel { Margin = new Thickness(10) };
                painel.Children.Add(new TextBlock { Text = "O que deseja fazer com o relatório?", Margin = new Thickness(0, 0, 0, 10) });
                var opcoes = new[]
                {
                    (Texto: "Visualizar", Acao: AcaoRelatorio.Visualizar),
                    (Texto: "Imprimir", Acao: AcaoRelatorio.Imprimir),
                    (Texto: "Salvar em PDF", Acao: AcaoRelatorio.ExportarPdf),
                    (Texto: "Enviar por e-mail", Acao: AcaoRelatorio.EnviarEmail)
                };
                foreach (var opcao in opcoes)
                {
                    var botao = new Button { Content = opcao.Texto, Margin = new Thickness(0, 0, 0, 5), MinWidth = 200, Padding = new Thickness(5) };
                    botao.Click += (s, e) => { acao = opcao.Acao; janela.DialogResult = true; };
                    painel.Children.Add(botao);
                }
                var cancelar = new Button { Content = "Cancelar", IsCancel = true, MinWidth = 200, Padding = new Thickness(5) };
                painel.Children.Add(cancelar);
                janela.Content = painel;
                janela.Loaded += (s, e) => SetarFoco(painel.Children[1]);
                janela.ShowDialog();
            }));
            return acao;
        }

        /// <summary>
        /// Turns a bank slip kept as HTML into a PDF of its text: one line per row, block or line
        /// break of the HTML, cells of a row side by side.
        /// </summary>
        public static byte[] BoletoHtmlToPdf(byte[] html)
        {
            return TextoParaPdf(HtmlParaLinhas(Encoding.UTF8.GetString(html ?? new byte[0])));
        }

        /// <summary>The text lines of an HTML document, without tags, scripts or styles.</summary>
        public static List<string> HtmlParaLinhas(string html)
        {
            var texto = Regex.Replace(html ?? string.Empty, @"<(script|style|head)[^>]*>.*?</\1\s*>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            texto = Regex.Replace(texto, @"[\r\n\t]+", " ");
            texto = Regex.Replace(texto, @"<\s*(br|/p|/div|/tr|/h[1-6]|/li|/table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            texto = Regex.Replace(texto, @"<\s*/t[dh]\s*>", "  ", RegexOptions.IgnoreCase);
            texto = Regex.Replace(texto, @"<[^>]*>", string.Empty);
            texto = WebUtility.HtmlDecode(texto).Replace('\u00A0', ' ');
            return texto.Split('\n').Select(l => Regex.Replace(l, @" {3,}", "  ").Trim()).Where(l => l.Length > 0).ToList();
        }

        /// <summary>
        /// A PDF of A4 pages holding the lines in Helvetica 9, 80 lines a page; characters outside
        /// Latin-1 become '?'.
        /// </summary>
        public static byte[] TextoParaPdf(IList<string> linhas)
        {
            const int linhasPorPagina = 80;
            var paginas = new List<List<string>>();
            for (int i = 0; i < Math.Max(1, linhas.Count); i += linhasPorPagina)
                paginas.Add(linhas.Skip(i).Take(linhasPorPagina).ToList());

            var objetos = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", paginas.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {paginas.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            foreach (var (pagina, i) in paginas.Select((p, i) => (p, i)))
            {
                var conteudo = new StringBuilder("BT /F1 9 Tf 10 TL 36 806 Td\n");
                foreach (var linha in pagina)
                    conteudo.Append('(').Append(linha.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
                conteudo.Append("ET");
                objetos.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
                objetos.Add($"<< /Length {Encoding.Latin1.GetByteCount(conteudo.ToString())} >>\nstream\n{conteudo}\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var posicoes = new List<int>();
            for (int i = 0; i < objetos.Count; i++)
            {
                posicoes.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objetos[i]}\nendobj\n");
            }
            int xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objetos.Count + 1}\n0000000000 65535 f \n");
            foreach (var p in posicoes)
                pdf.Append(p.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objetos.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(new string(pdf.ToString().Select(c => c > '\u00FF' ? '?' : c).ToArray()));
        }

        #endregion

        #region Imagens

        /// <summary>An image for WPF from the bytes of a picture file; null when there are none.</summary>
        public static BitmapImage GetBitmap(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0) return null;
            var imagem = new BitmapImage();
            using (var stream = new MemoryStream(bytes))
            {
                imagem.BeginInit();
                imagem.CacheOption = BitmapCacheOption.OnLoad;
                imagem.StreamSource = stream;
                imagem.EndInit();
            }
            imagem.Freeze();
            return imagem;
        }

        /// <summary>The picture as PNG bytes.</summary>
        public static byte[] ImageToByte(System.Drawing.Bitmap imagem)
        {
            using (var stream = new MemoryStream())
            {
                imagem.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public static System.Drawing.Bitmap BitmapSource2Bitmap(BitmapSource origem)
        {
            using (var stream = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(origem));
                encoder.Save(stream);
                return new System.Drawing.Bitmap(new System.Drawing.Bitmap(stream));
            }
        }

        public static BitmapSource Bitmap2BitmapSource(System.Drawing.Bitmap imagem)
        {
            return imagem == null ? null : GetBitmap(ImageToByte(imagem));
        }

        #endregion
    }
}
