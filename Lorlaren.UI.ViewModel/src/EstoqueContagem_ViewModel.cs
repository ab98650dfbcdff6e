/*
 * Manages stock counts: it searches counts by filter, saves one count, and processes or cancels a
 * batch of counts. The constructor reads the user's permissions from the session once, and each
 * Permite flag combines one permission with IsNotBusy for the view to bind to.
 * CanExecuteAllCommands announces those flags and Divergencias again whenever a command starts or
 * ends. Search results land in Contagens, from which Divergencias is derived. SalvarCommand works
 * on ContagemSelecionada, while ProcessarCommand and CancelarCommand read their batch from Tag as
 * a list of counts and write through Conexao, EstoqueContagemDal and EstoqueContagemBll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel {
    public class EstoqueContagem_ViewModel : Base_ViewModel {

        #region Construtores 

        /// <summary>
        /// Permissions are fixed for the model's lifetime; nothing in this class reads the session
        /// again after construction.
        /// </summary>
        public EstoqueContagem_ViewModel() {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueContagemCadastrar);
            NivelProcessar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueContagemProcessar);
            NivelCancelar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEstoqueContagemCancelar);
            ContagemSelecionada = new EstoqueContagem();
        }

        #endregion

        #region Propriedades (públicas)

        private bool _NivelCadastrar;
        private bool _NivelProcessar;
        private bool _NivelCancelar;

        /// <summary>
        /// Private, yet its setter still notifies, because PermiteCadastrar depends on it; the same
        /// holds for NivelProcessar and NivelCancelar.
        /// </summary>
        private bool NivelCadastrar {
            get { return _NivelCadastrar; }
            set {
                if (_NivelCadastrar == value)
                    return;
                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        private bool NivelProcessar {
            get { return _NivelProcessar; }
            set {
                if (_NivelProcessar == value)
                    return;
                _NivelProcessar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteProcessar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelProcessar));
            }
        }

        private bool NivelCancelar {
            get { return _NivelCancelar; }
            set {
                if (_NivelCancelar == value)
                    return;
                _NivelCancelar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCancelar));
            }
        }

        /// <summary>
        /// True only when the user has the permission and no command is running, so it drops to
        /// false for the duration of every command.
        /// </summary>
        public bool PermiteCadastrar {
            get { return NivelCadastrar && IsNotBusy; }
        }

        public bool PermiteProcessar {
            get { return NivelProcessar && IsNotBusy; }
        }

        public bool PermiteCancelar {
            get { return NivelCancelar && IsNotBusy; }
        }

        /// <summary>
        /// Both filter dates start as today's date at midnight.
        /// </summary>
        private DateTime _FiltroDataI = DateTime.Today;

        public DateTime FiltroDataI {
            get { return _FiltroDataI; }
            set {
                if (DateTime.Equals(_FiltroDataI, value))
                    return;
                _FiltroDataI = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private DateTime _FiltroDataF = DateTime.Today;

        public DateTime FiltroDataF {
            get { return _FiltroDataF; }
            set {
                if (DateTime.Equals(_FiltroDataF, value))
                    return;
                _FiltroDataF = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private Produto _FiltroProduto;

        public Produto FiltroProduto {
            get { return _FiltroProduto; }
            set {
                if (Equals(_FiltroProduto, value))
                    return;
                _FiltroProduto = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private string _FiltroLote;

        public string FiltroLote {
            get { return _FiltroLote; }
            set {
                if (string.Equals(_FiltroLote, value, StringComparison.Ordinal))
                    return;
                _FiltroLote = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private Deposito _FiltroDeposito;

        public Deposito FiltroDeposito {
            get { return _FiltroDeposito; }
            set {
                if (Equals(_FiltroDeposito, value))
                    return;
                _FiltroDeposito = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private StatusContagem? _FiltroStatus;

        public StatusContagem? FiltroStatus {
            get { return _FiltroStatus; }
            set {
                if (Nullable.Equals(_FiltroStatus, value))
                    return;
                _FiltroStatus = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        private List<EstoqueContagem> _Contagens;

        public List<EstoqueContagem> Contagens {
            get { return _Contagens; }
            set {
                if (Equals(_Contagens, value))
                    return;
                _Contagens = value;
                // Divergencias is computed from Contagens, so replacing the list must also
                // announce it. Equals on lists compares references, so changing the same list in
                // place raises nothing.
                Lorlaren_NotifyPropertyChanged(nameof(Divergencias));
                Lorlaren_NotifyPropertyChanged();
            }
        }

        public List<EstoqueContagem> Divergencias {
            // A new list is built on every read. A null Contagens gives an empty list, and only
            // counts still Pendente with a nonzero Diferenca are kept. A pending count with
            // Diferenca -2 is listed; one with Diferenca 0, or with any status other than
            // Pendente, is not.
            get { return Contagens == null ? new List<EstoqueContagem>() : Contagens.Where(c => c.Status == StatusContagem.Pendente && c.Diferenca != 0).ToList(); }
        }

        private EstoqueContagem _ContagemSelecionada;

        public EstoqueContagem ContagemSelecionada {
            get { return _ContagemSelecionada; }
            set {
                if (Equals(_ContagemSelecionada, value))
                    return;
                _ContagemSelecionada = value;
                Lorlaren_NotifyPropertyChanged();
            }
        }

        #endregion

        #region Propriedades (privadas)

        #endregion

        #region Métodos (privados)

        #endregion

        #region Métodos (protegidos)

        /// <summary>
        /// Called at the start and in the finally block of each command, because the Permite flags
        /// follow IsNotBusy and statuses shown through Divergencias may have changed.
        /// </summary>
        protected void CanExecuteAllCommands() {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteProcessar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
            Lorlaren_NotifyPropertyChanged(nameof(Divergencias));
        }

        #endregion

        #region Comandos 

        private ICommand _PesquisarCommand;
        private ICommand _SalvarCommand;
        private ICommand _ProcessarCommand;
        private ICommand _CancelarCommand;

        public ICommand PesquisarCommand {
            get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute())); }
        }

        private async void PesquisarCommandExecute() {
            if (IsBusy)
                return;

            // Set before the task is scheduled, so a repeated invocation is rejected by the guard
            // above.
            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() => {
                try {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _PesquisarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // The filters, including null ones, pass straight to the query; the result
                    // replaces Contagens, which also refreshes Divergencias.
                    Contagens = EstoqueContagemBll.BuscarContagensPor(FiltroDataI, FiltroDataF, FiltroProduto, FiltroLote, FiltroDeposito, FiltroStatus);
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand SalvarCommand {
            get { return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute())); }
        }

        private async void SalvarCommandExecute() {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() => {
                try {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // Id 0 marks a new count. It is refused when a pending count already exists for
                    // the product, deposit and lot, with a null lot compared as an empty string.
                    if (ContagemSelecionada.Id == 0) {
                        // Each step here opens its own Conexao, so the duplicate check, the status
                        // change and the save below do not share a transaction.
                        using (var cx = new Conexao())
                            if (new EstoqueContagemDal(cx).Listar(status: new[] { StatusContagem.Pendente }, produto: ContagemSelecionada.Produto, deposito: ContagemSelecionada.Deposito)
                                    .Exists(c => (c.Lote ?? string.Empty) == (ContagemSelecionada.Lote ?? string.Empty)))
                                throw new ArgumentException("Produto já contado, o depósito " + ContagemSelecionada.Deposito?.Nome + " já tem contagem pendente para o produto");
                    } else
                        using (var cx = new Conexao())
                            new EstoqueContagemDal(cx).AlterarStatus(ContagemSelecionada.Id, StatusContagem.Pendente);
                    // Validation runs after the status reset of an existing count and before
                    // Salvar; an exception from either skips Sucesso, and its message becomes
                    // RespostaComando.
                    EstoqueContagemBll.Validar(ContagemSelecionada);
                    using (var cx = new Conexao())
                        new EstoqueContagemDal(cx).Salvar(ContagemSelecionada);
                    Console.WriteLine(ContagemSelecionada.Id);
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand ProcessarCommand {
            get { return _ProcessarCommand ?? (_ProcessarCommand = new CommandHandler(() => ProcessarCommandExecute())); }
        }

        private async void ProcessarCommandExecute() {
            if (IsBusy)
                return;
            IsBusy = true;

            await System.Threading.Tasks.Task.Run(() => {
                try {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ProcessarCommand;
                    // The permission is checked before the before-event is raised, so a user
                    // without it gets the message before listeners see the command start; the
                    // finally block still raises the after-event.
                    if (!NivelProcessar)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // The batch comes from Tag, which must hold a List<EstoqueContagem>; a
                    // non-null value of another type makes the cast throw, and the message ends up
                    // in RespostaComando.
                    var contagens = (List<EstoqueContagem>)Tag;
                    // The whole batch is refused before anything is written if even one count is
                    // not Pendente.
                    if (contagens.Exists(c => c.Status != StatusContagem.Pendente))
                        throw new ArgumentException($"Todas as contagens devem estar com status \"{Funcoes.GetEnumDescription(StatusContagem.Pendente)}\" para fazer o processamento");
                    using (var cm = new Conexao()) {
                        // All counts are processed on one connection inside one transaction;
                        // Commit is reached only if every Processar call returns without throwing.
                        cm.StartTransaction();
                        foreach (var eco in contagens) {
                            if (eco.Diferenca > 0 || eco.Diferenca < 0) // APENAS ALERTA
                                new ArgumentException($"A quantidade contada do produto {eco.Produto.Nome} é diferente a anterior. Antes: {eco.EstoqueAnterior:N0} | Depois: {eco.Quantidade:N0}");
                            EstoqueContagemBll.Processar(eco, cm);
                        }
                        cm.Commit();
                    }
                    Sucesso = true;
                } catch (Exception ex) {
                    // Sucesso is cleared here, unlike in the search and save commands, so a failed
                    // batch does not keep a true value from an earlier run.
                    Sucesso = false;
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand CancelarCommand {
            get { return _CancelarCommand ?? (_CancelarCommand = new CommandHandler(() => CancelarCommandExecute())); }
        }

        private async void CancelarCommandExecute() {
            if (IsBusy)
                return;

            IsBusy = true;
            await System.Threading.Tasks.Task.Run(() => {
                try {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, cancelando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _CancelarCommand;
                    // As in processing, the permission check comes before the before-event.
                    if (!NivelCancelar)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // Same batch source and same all-Pendente rule as processing, so a single
                    // count in another status blocks the whole cancel.
                    var contagens = (List<EstoqueContagem>)Tag;
                    if (contagens.Exists(c => c.Status != StatusContagem.Pendente))
                        throw new ArgumentException($"Todas as contagens devem estar com status \"{Funcoes.GetEnumDescription(StatusContagem.Pendente)}\" para fazer o processamento");
                    using (var cm = new Conexao()) {
                        // Every status change shares one transaction, which is committed only
                        // after all counts have been marked Cancelado.
                        cm.StartTransaction();
                        foreach (var eco in contagens)
                            new EstoqueContagemDal(cm).AlterarStatus(eco.Id, StatusContagem.Cancelado);
                        cm.Commit();
                    }
                    Sucesso = true;
                } catch (Exception ex) {
                    Sucesso = false;
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion
    }
}
