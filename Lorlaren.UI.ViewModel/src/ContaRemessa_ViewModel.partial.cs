/*
 * Backs a screen of bank remittance batches for an account. Filter fields, lists and selections
 * are bindable properties that raise change notifications through the base view model. Two
 * permission flags, read from the session at construction, gate the delete and group commands
 * together with the base busy state. Each of those two commands runs on a worker thread: it sets
 * IsBusy, the status text and the executed command, raises the before-run event (which may
 * cancel), and does its database work in one transaction. In finally it clears IsBusy and raises
 * the after-run event; errors go to RespostaComando and the log instead of being rethrown.
 */
using Lorlaren.Boleto;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lorlaren.UI.ViewModel
{
    public partial class ContaRemessa_ViewModel : Base_ViewModel
    {
        private bool _nivelExcluir;
        private bool _nivelAgrupar;
        private Conta _filtroConta;
        private DateTime _filtroDataI;
        private DateTime _filtroDataF;
        private List<ContaRemessa> _remessas;
        private ContaRemessa _remessaSelecionada;
        private List<FaturaBoleto> _boletos;
        private FaturaBoleto _boletoSelecionado;
        private List<ContaRetorno> _retornos;
        private ContaRetorno _retornoSelecionado;
        private System.Windows.Input.ICommand _PesquisarCommand;
        private System.Windows.Input.ICommand _ExcluirRemessaCommand;
        private System.Windows.Input.ICommand _AgruparRemessaCommand;

        #region Controle de níveis
        /// <summary>
        /// Private flag set once from the session permission. Its setter also notifies
        /// PermiteExcluirRmessa, because that bound property is computed from it and would not
        /// refresh otherwise.
        /// </summary>
        private bool NivelExcluir
        {
            get => _nivelExcluir;
            set
            {
                if (_nivelExcluir == value) return;
                _nivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluirRmessa)); Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>
        /// Same pattern as NivelExcluir, feeding PermiteAgruparRemessas.
        /// </summary>
        private bool NivelAgrupar
        {
            get => _nivelAgrupar;
            set
            {
                if (_nivelAgrupar == value) return;
                _nivelAgrupar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAgruparRemessas)); Lorlaren_NotifyPropertyChanged(nameof(NivelAgrupar));
            }
        }
        #endregion

        /// <summary>
        /// True only while no command is running and the user holds the delete permission; both
        /// parts must hold.
        /// </summary>
        public bool PermiteExcluirRmessa => IsNotBusy && NivelExcluir;

        public bool PermiteAgruparRemessas => IsNotBusy && NivelAgrupar;

        /// <summary>
        /// Conta may be null, leaving the account filter empty. Both dates start at today, so the
        /// default range covers a single day. Permissions are checked here only, not on each
        /// command run.
        /// </summary>
        public ContaRemessa_ViewModel(Conta conta = null)
        {
            FiltroConta = conta;
            FiltroDataI = DateTime.Today;
            FiltroDataF = DateTime.Today;
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContaExcluirRemessa);
            NivelAgrupar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContaAgruparRemessa);
        }

        #region Filtro
        public Conta FiltroConta
        {
            get => _filtroConta;
            set
            {
                // Setters return early on an equal value so bindings are not notified for no
                // change; the same guard repeats in every property below.
                if (Equals(_filtroConta, value)) return;
                _filtroConta = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroConta));
            }
        }

        public DateTime FiltroDataI
        {
            get => _filtroDataI;
            set
            {
                if (DateTime.Equals(_filtroDataI, value)) return;
                _filtroDataI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }

        public DateTime FiltroDataF
        {
            get => _filtroDataF;
            set
            {
                if (DateTime.Equals(_filtroDataF, value)) return;
                _filtroDataF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }
        #endregion

        public List<ContaRemessa> Remessas
        {
            get => _remessas;
            set
            {
                if (Equals(_remessas, value)) return;
                _remessas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Remessas));
            }
        }

        public ContaRemessa RemessaSelecionada
        {
            get => _remessaSelecionada;
            set
            {
                if (Equals(_remessaSelecionada, value)) return;
                _remessaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(RemessaSelecionada));
            }
        }
        
        public List<FaturaBoleto> Boletos
        {
            get => _boletos;
            set
            {
                if (Equals(_boletos, value)) return;
                _boletos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Boletos));
            }
        }

        public FaturaBoleto BoletoSelecionado
        {
            get => _boletoSelecionado;
            set
            {
                if (Equals(_boletoSelecionado, value)) return;
                _boletoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(BoletoSelecionado));
            }
        }

        public List<ContaRetorno> Retornos
        {
            get => _retornos;
            set
            {
                if (Equals(_retornos, value)) return;
                _retornos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Retornos));
            }
        }

        public ContaRetorno RetornoSelecionado
        {
            get => _retornoSelecionado;
            set
            {
                if (Equals(_retornoSelecionado, value)) return;
                _retornoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(RetornoSelecionado));
            }
        }

        #region Comandos
        /// <summary>
        /// Refreshes only the delete flag binding after a command finishes, since IsBusy has
        /// changed and the flag depends on it.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluirRmessa));
        }

        /// <summary>
        /// Created lazily and cached in the field, so every binding gets the same command instance.
        /// </summary>
        public System.Windows.Input.ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));

        private async void PesquisarCommandExecute()
        {
            if (IsBusy) return;
            // Only checks IsBusy; it does not set it. PesquisarRemessas runs off the calling
            // thread.
            await Task.Run(new Action(PesquisarRemessas));
        }

        public System.Windows.Input.ICommand ExcluiRemessaCommand => _ExcluirRemessaCommand ?? (_ExcluirRemessaCommand = new CommandHandler(() => ExcluirRemessaCommandExecute()));

        private async void ExcluirRemessaCommandExecute()
        {
            if (IsBusy) return;
            // Set before Task.Run so that a second click arriving before the worker starts is
            // rejected by the check above.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    Sucesso = false;
                    // Recorded before the before-run event is raised, so handlers reading it see
                    // this command.
                    ComandoExecutado = _ExcluirRemessaCommand;
                    TextoAguardar = "Aguarde, excluindo...";
                    // Thrown as ArgumentException so it lands in the catch below. Its message
                    // becomes RespostaComando and Sucesso stays false.
                    if (!NivelExcluir) throw new ArgumentException("Usuário sem permissão para excluir remessas");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs finally, so IsBusy is cleared and the after-run
                    // event fires even on cancel.
                    if (ComandoCancelado) return;
                    var conta = RemessaSelecionada.Conta;
                    using (var conn = new Conexao())
                    {
                        conn.StartTransaction();
                        // Boletos of the batch are handled before the batch row itself is deleted
                        // at the end.
                        var boletos = new FaturaBoletoDal(conn).Listar(RemessaSelecionada);
                        foreach (var boleto in boletos)
                        {
                            new FaturaBoletoDal(conn).Excluir(boleto.Fatura);
                            // With no boleto left after the delete, the invoice is marked as not
                            // issued again, so a new boleto can be issued for it.
                            if (new FaturaBoletoDal(conn).Carregar(boleto.Fatura) == null) new FaturaDal(conn).EmitirBoleto(boleto.Fatura.Id, false);
                        }
                        // Runs only after every boleto of the batch was handled; Commit is reached
                        // only if no step above threw.
                        new ContaRemessaDal(conn).Excluir(RemessaSelecionada.Id);
                        conn.Commit();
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
                    // Runs on success, failure and cancel alike, so the screen never stays busy.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public System.Windows.Input.ICommand AgruparRemessaCommand => _AgruparRemessaCommand ?? (_AgruparRemessaCommand = new CommandHandler(() => AgruparRemessaCommandExecute()));

        private async void AgruparRemessaCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    Sucesso = false;
                    ComandoExecutado = _AgruparRemessaCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    // Called before the checks so the delete flag binding reflects the busy state
                    // set above.
                    CanExecuteAllCommands();
                    if (!NivelAgrupar) throw new ArgumentException("Usuário sem permissão para agrupar remessas");
                    // Deferred LINQ query: each later Any, Select, foreach or First re-filters
                    // Remessas by IsSelecionadoProxy.
                    var selecionadas = Remessas.Where(rem => rem.IsSelecionadoProxy);
                    if (!selecionadas.Any()) throw new ArgumentException("Selecione ao menos uma remessa para continuar");
                    // Example: selected batches with Conta.Id 5, 5 and 7 give distinct ids {5, 7},
                    // count 2, so grouping is refused. Ids 5 and 5 give count 1 and pass.
                    if (selecionadas.Select(rem => rem.Conta.Id).Distinct().Count() > 1) throw new ArgumentException("Selecione apenas remessas da mesma conta para agrupar");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;
                    using (var conn = new Conexao())
                    {
                        conn.StartTransaction();
                        // Armazena a fatura dos boletos das remessas
                        var faturas = new List<Fatura>();
                        // Gathers the invoices of every boleto in each selected batch into one
                        // list, deleting each batch after its boletos are read.
                        foreach (var remessa in selecionadas)
                        {
                            // Obtém fatura dos boletos das remessas
                            foreach (var boleto in new FaturaBoletoDal(conn).Listar(remessa))
                            {
                                faturas.Add(boleto.Fatura);
                                new FaturaBoletoDal(conn).Carregar(boleto.Fatura);
                            }
                            // Exclui remessa
                            new ContaRemessaDal(conn).Excluir(remessa.Id);
                        }
                        // Gera uma remessa para os boletos agrupados
                        var nova = BoletoBll.GerarRemessa(selecionadas.First().Conta, faturas, conn);
                        // Grava log
                        var log = new Log { Origem = "Remessa Bancária", Operacao = TipoOperacaoLog.Alteracao, Codigo = 0, Descricao = $"Usuário excluiu as remessas {string.Join(", ", selecionadas.Select(rem => rem.Id))} e gerou a remessa {nova.Id} via agrupamento de remessas" };
                        new LogDal(conn).Salvar(log);
                        // Deleting the old batches, generating the new one and saving the log
                        // commit together.
                        conn.Commit();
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

        #endregion
    }
}
