/*
 * Exposes paint-colour catalogue queries and a semicolon-separated text import to a view as
 * commands. Every command follows the same sequence: it returns if IsBusy is set, marks the view
 * model busy, and on a thread-pool thread sets TextoAguardar and raises the before-event. It stops
 * if ComandoCancelado is true, otherwise does its work through SherwinWilliamsDal on a new
 * Conexao, and in finally clears IsBusy, refreshes PermiteImportarTxt and raises the after-event.
 * The query commands replace Lista, narrowed by the filter properties where the command uses them.
 * The import reads every file in Arquivos, picks a column layout from MarcaTinta, and saves all
 * rows inside one transaction that is committed only after the last line. Errors are not rethrown
 * to the view; their message lands in RespostaComando and the exception is logged.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public class SherwinWilliams_ViewModel : Base_ViewModel
    {
        #region Commands        

        /// <summary>
        /// The command is created on first read and cached in the backing field, so every read
        /// returns the same instance; the execute method stores that instance in ComandoExecutado,
        /// where it can be compared with this property.
        /// </summary>
        public ICommand ListarCatalogoCommand => _ListarCatalogoCommand ?? (_ListarCatalogoCommand = new CommandHandler(() =>
        {
            ListarCatalogoCommandExecute();
        }));
        private ICommand _ListarCatalogoCommand;
        /// <summary>
        /// Nothing awaits this async void method, and the try inside the task catches every
        /// exception, so a failing query is reported only through RespostaComando and the log.
        /// </summary>
        private async void ListarCatalogoCommandExecute()
        {
            // Ignores the call while another command of this view model is running. IsBusy is set
            // before the task starts.
            if (IsBusy)
                return;
            IsBusy = true;

            // The query runs on a thread-pool thread, so TextoAguardar, Lista and the other
            // properties set inside raise their change notifications from that thread.
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    // Set before the before-event is raised, so handlers of both the before-event
                    // and the after-event can tell which command is running.
                    ComandoExecutado = _ListarCatalogoCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    // IsBusy is already true here, so this refresh turns PermiteImportarTxt off
                    // for the length of any query, not only during an import.
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Checked right after the before-event. Returning here still runs finally, so
                    // IsBusy is cleared and the after-event is raised, but Sucesso is not set.
                    if (ComandoCancelado)
                        return;

                    // A filter for which IsNull() is true is passed as null; any other value gets
                    // a trailing %, so a ProdutoFiltro of "ACR" is passed as "ACR%" and acts as a
                    // starts-with pattern.
                    using (var cx = new Conexao())
                        Lista = new SherwinWilliamsDal(cx).ListarCatalogo
                            (
                             ProdutoFiltro.IsNull() ? null : ProdutoFiltro + "%",
                             BaseFiltro.IsNull() ? null : BaseFiltro + "%",
                             EmbalagemFiltro.IsNull() ? null : EmbalagemFiltro + "%",
                             CodCorFiltro.IsNull() ? null : CodCorFiltro + "%",
                             NomeCorFiltro.IsNull() ? null : NomeCorFiltro + "%",
                             ColecaoFiltro.IsNull() ? null : ColecaoFiltro + "%"
                             );
                    // Reached only when the query finished without an exception.
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // If the DAL call throws, the assignment to Lista never happens, so the view
                    // keeps the previous result beside the error message.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Cleared before the after-event, so its handlers see the view model idle and
                    // a new command will pass the IsBusy check.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand ListarProdutosCommand => _ListarProdutosCommand ?? (_ListarProdutosCommand = new CommandHandler(() =>
        {
            ListarProdutosCommandExecute();
        }));
        private ICommand _ListarProdutosCommand;
        /// <summary>
        /// Loads every product row and narrows it in memory, unlike ListarCatalogoCommandExecute,
        /// which passes its filters to the DAL.
        /// </summary>
        private async void ListarProdutosCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _ListarProdutosCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Lista is assigned twice when ProdutoFiltro is set: first the full list, then
                    // a new list from FindAll. Both are new instances, so the view is notified for
                    // each.
                    using (var cx = new Conexao())
                        Lista = new SherwinWilliamsDal(cx).ListarProdutos();

                    // Uses the same trailing-% pattern as the catalogue query; "ACR" becomes
                    // "ACR%" and is matched against each row's Produto.
                    if (!ProdutoFiltro.IsNull())
                        Lista = Lista.FindAll(x => x.Produto.Like(ProdutoFiltro + "%", true));

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand ListarBasesCommand => _ListarBasesCommand ?? (_ListarBasesCommand = new CommandHandler(() =>
        {
            ListarBasesCommandExecute();
        }));
        private ICommand _ListarBasesCommand;
        /// <summary>
        /// Same run sequence as the catalogue query, but with no filters; the DAL result replaces
        /// Lista whole.
        /// </summary>
        private async void ListarBasesCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _ListarBasesCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (var cx = new Conexao())
                        Lista = new SherwinWilliamsDal(cx).ListarBases();

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand ListaEmbalagensCommand => _ListaEmbalagensCommand ?? (_ListaEmbalagensCommand = new CommandHandler(() =>
        {
            ListaEmbalagensCommandExecute();
        }));
        private ICommand _ListaEmbalagensCommand;
        /// <summary>
        /// Same sequence as ListarBasesCommandExecute; only the DAL call differs, and it also
        /// replaces Lista.
        /// </summary>
        private async void ListaEmbalagensCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _ListaEmbalagensCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (var cx = new Conexao())
                        Lista = new SherwinWilliamsDal(cx).ListarEmbalagens();

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand ListarCorantesCommand => _ListarCorantesCommand ?? (_ListarCorantesCommand = new CommandHandler(() =>
        {
            ListarCorantesCommandExecute();
        }));
        private ICommand _ListarCorantesCommand;
        /// <summary>
        /// Same sequence again, with no filtering; Sucesso is set only once the list has been
        /// assigned.
        /// </summary>
        private async void ListarCorantesCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _ListarCorantesCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (var cx = new Conexao())
                        Lista = new SherwinWilliamsDal(cx).ListarCorantes();

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand ImportarTxtCommand => _ImportarTxtCommand ?? (_ImportarTxtCommand = new CommandHandler(() =>
        {
            ImportarTxtCommandExecute();
        }));
        private ICommand _ImportarTxtCommand;
        /// <summary>
        /// Reads all selected files, then writes their rows inside a single transaction. Any
        /// failure, from a missing permission to one bad field, leaves the import uncommitted and
        /// reports the message through RespostaComando.
        /// </summary>
        private async void ImportarTxtCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _ImportarTxtCommand;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Runs after the before-event and inside the try, so a user without the
                    // permission gets the message in RespostaComando instead of an unhandled
                    // exception.
                    if (!NivelImportarTxt)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    // All files are read completely, in the order of Arquivos, before any
                    // connection is opened. If Arquivos is null the foreach throws, and this is
                    // reported like any other error.
                    var linhas = new List<string>();
                    foreach (var file in Arquivos)
                        linhas.AddRange(File.ReadLines(file, System.Text.CodePagesEncodingProvider.Instance.GetEncoding("windows-1252")).ToList());
                    // Drops the lines that Like matches against "RecordId", using the same second
                    // argument as the other Like calls here.
                    linhas.RemoveAll(x => x.Like("RecordId", true));
                    // Checked after the removal, so files holding only the lines removed above
                    // also count as empty.
                    if (!linhas.Any())
                        throw new ArgumentException("O arquivo selecionado não contem dados");

                    using (var cx = new Conexao())
                    {
                        // The delete and every Salvar call share this transaction. An exception
                        // anywhere skips Commit, and the connection is then disposed by the using
                        // block.
                        cx.StartTransaction();
                        // Counts only the lines that are processed and feeds the progress text;
                        // the Maestria branch also logs it as the failing index.
                        int i = 0;

                        // The SherwinWilliams layout replaces the whole data set of that brand.
                        // Any other MarcaTinta value runs the second layout, which deletes nothing
                        // and saves rows marked as Maestria.
                        if (MarcaTinta == MarcaTinta.SherwinWilliams)
                        {
                            // Limpar todas as cores
                            new SherwinWilliamsDal(cx).ExcluirTodos(MarcaTinta);
                            foreach (var linha in linhas)
                            {
                                // When the file has a header, IndexOf returns the first equal line,
                                // so this skips the first line and also any later line whose text is
                                // identical to it. For that reason i counts only the lines that are
                                // processed.
                                if (ArquivoTemCabecalho && linhas.IndexOf(linha) == 0)
                                    continue;

                                // N0 formats without decimals, using the current culture's group
                                // separator. linhas.Count still holds the header line, so with a
                                // header of 100 lines the last message reads [99/100].
                                TextoAguardar = $@"Importando [{++i:N0}/{linhas.Count:N0}]...";
                                // Quotes are stripped before splitting, so a field written as
                                // "ACR" is stored as ACR. The layout needs at least 11 fields; a
                                // shorter line throws IndexOutOfRangeException and aborts the
                                // whole import.
                                var dados = linha.Replace("\"", string.Empty).Split(';');

                                // Capacidade and Mls are parsed with en-US culture, so "0.25"
                                // becomes 0.25. A value that cannot be parsed throws
                                // FormatException, which also aborts the import.
                                var record = new SherwinWilliams
                                {
                                    MarcaTinta = MarcaTinta.SherwinWilliams,
                                    Colecao = dados[0],
                                    CodCor = dados[1],
                                    NomeCor = dados[2],
                                    MsgAviso = dados[3],
                                    Produto = dados[4],
                                    Base = dados[5],
                                    Embalagem = dados[6],
                                    Capacidade = decimal.Parse(dados[7], new CultureInfo("en-US")),
                                    Corante = dados[8],
                                    Oncas = dados[9],
                                    Mls = decimal.Parse(dados[10], new CultureInfo("en-US"))
                                };

                                // Each line of this layout produces exactly one saved row; a new
                                // DAL object is created per call on the same connection and
                                // transaction.
                                new SherwinWilliamsDal(cx).Salvar(record);
                            }
                        }
                        else
                        {
                            // Quotes are not stripped in this layout, and the line needs at least
                            // 17 fields, because Colecao is read from index 16.
                            foreach (var linha in linhas)
                            {
                                // Declared outside the try so the catch can log it; it is still
                                // null if the failure happens before the object is built.
                                SherwinWilliams record = null;
                                try
                                {
                                    // Uses the same header rule as the other layout.
                                    if (ArquivoTemCabecalho && linhas.IndexOf(linha) == 0)
                                        continue;

                                    TextoAguardar = $@"Importando [{++i:N0}/{linhas.Count:N0}]...";
                                    var dados = linha.Split(';');

                                    // Embalagem and Capacidade both come from field 3. For
                                    // example, "3,6" gives Embalagem "3,6 L", and Capacidade is
                                    // converted by StrToDecimalDef with 0 as its argument.
                                    record = new SherwinWilliams
                                    {
                                        MarcaTinta = MarcaTinta.Maestria,
                                        Colecao = dados[16],
                                        NomeCor = dados[1],
                                        CodCor = dados[0],
                                        Base = dados[2],
                                        Embalagem = dados[3] + " L",
                                        Capacidade = dados[3].StrToDecimalDef(0),
                                        Produto = dados[4]
                                    };

                                    // Colourant amounts sit in fields 6, 8, 10, 12 and 14, each
                                    // paired with its name in the field before it. They are parsed
                                    // as pt-BR, so "12,5" is 12.5, and a field for which
                                    // IsNotNull() is false counts as 0.
                                    decimal corante1 = dados[6].IsNotNull() ? decimal.Parse(dados[6], new CultureInfo("pt-BR")) : 0;
                                    decimal corante2 = dados[8].IsNotNull() ? decimal.Parse(dados[8], new CultureInfo("pt-BR")) : 0;
                                    decimal corante3 = dados[10].IsNotNull() ? decimal.Parse(dados[10], new CultureInfo("pt-BR")) : 0;
                                    decimal corantex = dados[12].IsNotNull() ? decimal.Parse(dados[12], new CultureInfo("pt-BR")) : 0;
                                    decimal coranteX = dados[14].IsNotNull() ? decimal.Parse(dados[14], new CultureInfo("pt-BR")) : 0;

                                    // Only a positive amount saves a row, so one line yields from
                                    // zero to five rows. The same record object is changed and
                                    // passed to Salvar again each time; only Mls and Corante
                                    // differ between those calls.
                                    if (corante1 > 0)
                                    {
                                        record.Mls = corante1;
                                        record.Corante = dados[5];
                                        new SherwinWilliamsDal(cx).Salvar(record);
                                    }
                                    if (corante2 > 0)
                                    {
                                        record.Mls = corante2;
                                        record.Corante = dados[7];
                                        new SherwinWilliamsDal(cx).Salvar(record);
                                    }
                                    if (corante3 > 0)
                                    {
                                        record.Mls = corante3;
                                        record.Corante = dados[9];
                                        new SherwinWilliamsDal(cx).Salvar(record);
                                    }
                                    if (corantex > 0)
                                    {
                                        record.Mls = corantex;
                                        record.Corante = dados[11];
                                        new SherwinWilliamsDal(cx).Salvar(record);
                                    }
                                    if (coranteX > 0)
                                    {
                                        record.Mls = coranteX;
                                        record.Corante = dados[13];
                                        new SherwinWilliamsDal(cx).Salvar(record);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Logs the processed-line count and the record as JSON before
                                    // the exception itself; a null record is serialized as "null".
                                    Funcoes.GravarLog($"Idx:{i}{Environment.NewLine}{Newtonsoft.Json.JsonConvert.SerializeObject(record)}");
                                    Funcoes.GravarLog(ex);
                                    // Rethrown so that the outer catch sets RespostaComando and
                                    // Commit is never reached for the partly imported data.
                                    throw;
                                }

                            }
                        }
                        // Reached only after every line of every file has been processed without
                        // an exception.
                        cx.Commit();
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        /// <summary>
        /// PermiteImportarTxt is the only command state derived from IsBusy, so notifying it is
        /// enough to refresh the import button when the busy state changes.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("PermiteImportarTxt");
        }
        #endregion

        #region Propriedades

        /// <summary>
        /// Private and set only in the constructor. Its setter also notifies PermiteImportarTxt,
        /// because that value is derived from it.
        /// </summary>
        private bool NivelImportarTxt
        {
            get => _NivelImportarTxt; set
            {
                if (_NivelImportarTxt == value)
                    return;
                _NivelImportarTxt = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImportarTxt));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImportarTxt));
            }
        }
        private bool _NivelImportarTxt;

        /// <summary>
        /// True only when the user has the import permission and no command is running; for
        /// example, with the permission and a query in progress it is false.
        /// </summary>
        public bool PermiteImportarTxt => NivelImportarTxt && this.IsNotBusy;

        /// <summary>
        /// Compared ordinally, so a change in letter case alone still counts as a change and raises
        /// a notification.
        /// </summary>
        public string CaminhoArquivo
        {
            get => _CaminhoArquivo; set
            {
                if (string.Equals(_CaminhoArquivo, value, StringComparison.Ordinal))
                    return;
                _CaminhoArquivo = value;
                Lorlaren_NotifyPropertyChanged(nameof(CaminhoArquivo));
            }
        }
        private string _CaminhoArquivo;

        /// <summary>
        /// Equals on a List compares references, so assigning a new list with the same paths still
        /// notifies, while adding to the current list in place raises no notification.
        /// </summary>
        public List<string> Arquivos
        {
            get => _Arquivos; set
            {
                if (Equals(_Arquivos, value))
                    return;
                _Arquivos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Arquivos));
            }
        }
        private List<string> _Arquivos;

        /// <summary>
        /// When true, both import layouts skip the first line of the combined lines, and any line
        /// identical to it.
        /// </summary>
        public bool ArquivoTemCabecalho
        {
            get => _ArquivoTemCabecalho; set
            {
                if (_ArquivoTemCabecalho == value)
                    return;
                _ArquivoTemCabecalho = value;
                Lorlaren_NotifyPropertyChanged(nameof(ArquivoTemCabecalho));
            }
        }
        private bool _ArquivoTemCabecalho;

        /// <summary>
        /// Read by both the catalogue query, where it goes to the DAL, and the product list, where
        /// it is applied in memory.
        /// </summary>
        public string ProdutoFiltro
        {
            get => _ProdutoFiltro; set
            {
                if (string.Equals(_ProdutoFiltro, value, StringComparison.Ordinal))
                    return;
                _ProdutoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoFiltro));
            }
        }
        private string _ProdutoFiltro;

        /// <summary>
        /// Like the other filters below, it only affects ListarCatalogoCommand; the property itself
        /// holds the text without the trailing %.
        /// </summary>
        public string BaseFiltro
        {
            get => _BaseFiltro; set
            {
                if (string.Equals(_BaseFiltro, value, StringComparison.Ordinal))
                    return;
                _BaseFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(BaseFiltro));
            }
        }
        private string _BaseFiltro;

        public string EmbalagemFiltro
        {
            get => _EmbalagemFiltro; set
            {
                if (string.Equals(_EmbalagemFiltro, value, StringComparison.Ordinal))
                    return;
                _EmbalagemFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(EmbalagemFiltro));
            }
        }
        private string _EmbalagemFiltro;

        public string CodCorFiltro
        {
            get => _CodCorFiltro; set
            {
                if (string.Equals(_CodCorFiltro, value, StringComparison.Ordinal))
                    return;
                _CodCorFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(CodCorFiltro));
            }
        }
        private string _CodCorFiltro;

        public string NomeCorFiltro
        {
            get => _NomeCorFiltro; set
            {
                if (string.Equals(_NomeCorFiltro, value, StringComparison.Ordinal))
                    return;
                _NomeCorFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeCorFiltro));
            }
        }
        private string _NomeCorFiltro;

        public string ColecaoFiltro
        {
            get => _ColecaoFiltro; set
            {
                if (string.Equals(_ColecaoFiltro, value, StringComparison.Ordinal))
                    return;
                _ColecaoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(ColecaoFiltro));
            }
        }
        private string _ColecaoFiltro;

        /// <summary>
        /// Holds the row selected in the view; none of the commands read it.
        /// </summary>
        public SherwinWilliams ItemSelecionado
        {
            get => _ItemSelecionado; set
            {
                if (Equals(_ItemSelecionado, value))
                    return;
                _ItemSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(ItemSelecionado));
            }
        }
        private SherwinWilliams _ItemSelecionado;

        /// <summary>
        /// Every command replaces this list with a new instance, which the reference check in
        /// Equals lets through, so the view is notified each time.
        /// </summary>
        public List<SherwinWilliams> Lista
        {
            get => _Lista; set
            {
                if (Equals(_Lista, value))
                    return;
                _Lista = value;
                Lorlaren_NotifyPropertyChanged(nameof(Lista));
            }
        }
        private List<SherwinWilliams> _Lista;

        /// <summary>
        /// Chooses the import layout: SherwinWilliams deletes and reloads that brand's data, and
        /// every other value runs the Maestria column layout.
        /// </summary>
        public MarcaTinta MarcaTinta
        {
            get => _MarcaTinta; set
            {
                if (_MarcaTinta == value)
                    return;
                _MarcaTinta = value;
                Lorlaren_NotifyPropertyChanged(nameof(MarcaTinta));
            }
        }
        private MarcaTinta _MarcaTinta;
        #endregion

        #region Construtores
        /// <summary>
        /// Sets the defaults the view starts with: an empty path rather than null, and files
        /// expected to have a header line.
        /// </summary>
        public SherwinWilliams_ViewModel()
        {
            // The permission is read once here, so a later change in the session does not affect
            // this instance.
            NivelImportarTxt = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivSherwinWilliamsImportarTxt);
            CaminhoArquivo = string.Empty;
            ArquivoTemCabecalho = true;
        }
        #endregion
    }
}
