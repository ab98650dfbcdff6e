/*
 * Backs the NCM table screen, with a search by exact number or by name prefix and an import that
 * replaces the stored rows from a semicolon-separated text file. Both commands limit their data to
 * the UF of the city of the session's company. The import deletes the stored rows for that UF and
 * inserts the file's rows inside one transaction, committed after the last line. Here
 * CanExecuteAllCommands re-raises IsBusy and IsNotBusy rather than any permission values.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// A view model for the TabelaNcmView, along with all the logic used by the view.
    /// </summary>
    public class TabelaNcm_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Initializes a new instance of the TabelaNcmViewModel class.
        /// </summary>
        public TabelaNcm_ViewModel()
        {
            // With both fields empty, the first search takes the name branch and passes an empty
            // string to Listar.
            NumeroBusca = string.Empty;
            NomeBusca = string.Empty;
        }

        /// <summary>
        /// Sets and gets Numero on the model.
        /// </summary>
        private string _NumeroBusca;
        public string NumeroBusca
        {
            get { return _NumeroBusca; }
            set
            {
                if (String.Equals(_NumeroBusca, value))
                    return;
                _NumeroBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroBusca));
            }
        }

        /// <summary>
        /// Sets and gets Nome on the model.
        /// </summary>
        private string _NomeBusca;
        public string NomeBusca
        {
            get { return _NomeBusca; }
            set
            {
                if (String.Equals(_NomeBusca, value))
                    return;
                _NomeBusca = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeBusca));
            }
        }

        /// <summary>
        /// Sets and gets TabelaSelecionada on the model.
        /// </summary>
        private TabelaNcm _TabelaSelecionada;
        public TabelaNcm TabelaSelecionada
        {
            get { return _TabelaSelecionada; }
            set
            {
                if (Object.Equals(_TabelaSelecionada, value))
                    return;
                _TabelaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(TabelaSelecionada));
            }
        }

        /// <summary>
        /// Sets and gets Tabelas on the model.
        /// </summary>
        private List<TabelaNcm> _Tabelas;
        public List<TabelaNcm> Tabelas
        {
            get { return _Tabelas; }
            set
            {
                if (Object.Equals(_Tabelas, value))
                    return;
                _Tabelas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Tabelas));
            }
        }

        /// <summary>
        /// Sinaliza que o status dos comandos pode ter mudado
        /// </summary>
        private void CanExecuteAllCommands()
        {
            // Both busy properties are re-notified so that bindings on either one refresh.
            Lorlaren_NotifyPropertyChanged(nameof(IsBusy));
            Lorlaren_NotifyPropertyChanged(nameof(IsNotBusy));
        }

        /// <summary>
        /// Pesquisar Comando
        /// </summary>
        private ICommand _PesquisarCommand;
        /// <summary>
        /// Built once on first read and reused, as is the import command.
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => { PesquisarCommandExecute(); }));
        private async void PesquisarCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;

                    ComandoExecutado = PesquisarCommand;

                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The list is cleared first, so a number that matches nothing leaves an empty
                    // result instead of the previous one.
                    Tabelas = new List<TabelaNcm>();

                    using (Conexao Conn = new Conexao())
                    {
                        // A filled number takes precedence and NomeBusca is ignored; only the
                        // single entry loaded for that UF and number is shown. Otherwise the name
                        // becomes a prefix pattern, for example "Caf" becomes "Caf%".
                        if (!Funcoes.IsNull(NumeroBusca))
                        {
                            var entidade = new TabelaNcmDal(Conn).Carregar(Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf, NumeroBusca);
                            if (entidade != null)
                                Tabelas = new List<TabelaNcm> { entidade };
                        }
                        else
                            Tabelas = new TabelaNcmDal(Conn).Listar(Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf, Funcoes.IsNull(NomeBusca) ? string.Empty : $"{NomeBusca}%");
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
        /// Importar Tabela Comando
        /// </summary>
        private ICommand _ImportarTabelaCommand;
        /// <summary>
        /// The command parameter is the path of the file to import.
        /// </summary>
        public ICommand ImportarTabelaCommand => _ImportarTabelaCommand ?? (_ImportarTabelaCommand = new CommandHandler(param => { ImportarTabelaCommandExecute(param); }));
        private async void ImportarTabelaCommandExecute(object path)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;

                    ComandoExecutado = _ImportarTabelaCommand;

                    TextoAguardar = "Aguarde, importando...";
                    CanExecuteAllCommands();

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // A missing file is reported before anything is deleted.
                    if (!File.Exists(path.ToString()))
                        throw new ArgumentException("Arquivo não localizado");

                    // Lines are decoded with code page 1252, obtained from
                    // CodePagesEncodingProvider.
                    string[] linhasArquivo = File.ReadAllLines(path.ToString(), CodePagesEncodingProvider.Instance.GetEncoding(1252));

                    TextoAguardar = "Importando da tabela IBPT...";

                    using (Conexao Conn = new Conexao())
                    {
                        Conn.StartTransaction();

                        // All stored rows for the company's UF are deleted first, inside the
                        // transaction, and the file's rows are then inserted in their place.
                        new TabelaNcmDal(Conn).Excluir(Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf);

                        for (int i = 0; i < linhasArquivo.Length; i++)
                        {
                            string[] linhaArquivo = linhasArquivo[i].Split(';');

                            // A line is skipped when its first field has no digits, when that
                            // field is "00000000", or when its third field is not "0". A kept line
                            // with fewer than 11 fields throws and ends the import before Commit.
                            if (string.IsNullOrEmpty(Funcoes.OnlyNumber(linhaArquivo[0], false, false).Trim()))
                                continue;

                            if (linhaArquivo[0] == "00000000")
                                continue;

                            if (Funcoes.OnlyNumber(linhaArquivo[2], false, false).Trim() != "0")
                                continue;

                            var tabela = new TabelaNcm
                            {
                                Uf = Sessao.Current.Acesso.Empresa.EnderecoCidade.Uf,
                                Numero = linhaArquivo[0].Length > 12 ? linhaArquivo[0].Substring(1, 12) : linhaArquivo[0],
                                Ex = Funcoes.StrToIntDef(linhaArquivo[1], 0),
                                Descricao = linhaArquivo[3].Replace("\"", string.Empty),
                                Nacional = decimal.Parse(linhaArquivo[4].Replace('.', ',')),
                                Estadual = decimal.Parse(linhaArquivo[6].Replace('.', ',')),
                                Municipal = decimal.Parse(linhaArquivo[7].Replace('.', ',')),
                                Importacao = decimal.Parse(linhaArquivo[5].Replace('.', ',')),
                                Chave = linhaArquivo[10]
                            };

                            new TabelaNcmDal(Conn).Salvar(tabela);

                            // The counter shows the zero-based index of the line just saved
                            // against the line total, so the last line of a 500-line file shows
                            // 499 of 500.
                            TextoAguardar = "Importando... [" + i.ToString("N0") + "/" + linhasArquivo.Length.ToString("N0") + "]";
                        }

                        Conn.Commit();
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
    }
}
