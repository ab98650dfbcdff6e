/*
 * Holds the state and commands of an account-movement screen: filter fields, the list of
 * movements, the selected movement, and permission flags that feed the Permite* properties the
 * view binds to. Selecting a movement clears the Alterar, Excluir and Conciliar flags, then sets
 * them from the current user's entry in that movement's account permission list. The account is
 * loaded and cached on first use. Every command except the search sets IsBusy and runs on a
 * thread-pool task. It raises the before-command event, whose handler may set ComandoCancelado,
 * then does its work. In a finally block it clears IsBusy, refreshes the Permite* notifications
 * and raises the after-command event. The save, delete, reconciliation and transfer commands make
 * their database calls inside one transaction that is committed at the end. Exceptions are not
 * rethrown: their message goes to RespostaComando and they are logged.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public partial class ContaMovimentacao_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Veja mais em PermiteAlterar
        /// </summary>
        private Boolean NivelAlterar
        {
            get => _NivelAlterar;
            set
            {
                // Returning early on an unchanged value keeps repeated resets to false, as in the
                // MovimentacaoSelecionada setter, from raising notifications.
                if (_NivelAlterar == value) return;
                _NivelAlterar = value;
                // PermiteAlterar and PermiteSalvar are computed from this flag and have no setter
                // of their own, so bindings only re-read them when these notifications fire.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        private Boolean _NivelAlterar;

        /// <summary>
        /// Veja mais em PermiteAlterar
        /// </summary>
        private Boolean NivelExcluir
        {
            get => _NivelExcluir;
            set
            {
                if (_NivelExcluir == value) return;
                _NivelExcluir = value;
                // PermiteExcluir is derived from this flag, so it must be re-announced whenever
                // the flag changes.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        private Boolean _NivelExcluir;

        /// <summary>
        /// Veja mais em PermiteAlterar
        /// </summary>
        private Boolean NivelConciliar
        {
            get => _NivelConciliar;
            set
            {
                if (_NivelConciliar == value) return;
                _NivelConciliar = value;
                // The reconciliation toggle's availability, PermiteAlterarConciliado, depends only
                // on this flag and IsBusy.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarConciliado));
                Lorlaren_NotifyPropertyChanged(nameof(NivelConciliar));
            }
        }
        private Boolean _NivelConciliar;

        /// <summary>
        /// Veja mais em PermiteAlterar
        /// </summary>
        private Boolean NivelVerTodasContas
        {
            get => _NivelVerTodasContas;
            set
            {
                if (_NivelVerTodasContas == value) return;
                _NivelVerTodasContas = value;
                // In this code no Permite* property reads this flag, so only the flag itself is
                // announced.
                Lorlaren_NotifyPropertyChanged(nameof(NivelVerTodasContas));
            }
        }
        private Boolean _NivelVerTodasContas;

        /// <summary>
        /// Veja mais em PermiteAlterar
        /// </summary>
        private Boolean NivelImprimir
        {
            get => _NivelImprimir;
            set
            {
                if (_NivelImprimir == value) return;
                _NivelImprimir = value;
                // Set once in the constructor from the session's print permission; PermiteImprimir
                // follows it.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }
        private Boolean _NivelImprimir;

        /// <summary>
        /// Veja mais em PermiteSalvar
        /// </summary>
        private Boolean Editando
        {
            get => _Editando;
            set
            {
                if (_Editando == value) return;
                _Editando = value;
                // PermiteSalvar is (!Editando || NivelAlterar) && !IsBusy. For example, with
                // Editando true and NivelAlterar false it is false; with Editando false (a new
                // record) it is true whatever NivelAlterar is.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }
        private Boolean _Editando;

        /// <summary>
        /// Define se a tela permite executar o comando salvar
        /// </summary>
        public Boolean PermiteCadastrar => !IsBusy;

        /// <summary>
        /// Define se a tela permite executar o comando alterar
        /// </summary>
        public Boolean PermiteAlterar => NivelAlterar && !IsBusy;

        /// <summary>
        /// Define se a tela permite executar o comando excluir
        /// </summary>
        public Boolean PermiteExcluir => NivelExcluir && !IsBusy;

        /// <summary>
        /// Define se a tela permite executar o comando salvar
        /// </summary>
        public Boolean PermiteSalvar => (!Editando || NivelAlterar) && !IsBusy;

        /// <summary>
        /// Define se a tela permite executar o comando alterar conciliado
        /// </summary>
        public Boolean PermiteAlterarConciliado => NivelConciliar && !IsBusy;

        /// <summary>
        /// Define se a tela permite executar o comando imprimir
        /// </summary>
        public Boolean PermiteImprimir => NivelImprimir && !IsBusy;

        /// <summary>
        /// Both date filters start at the moment the view model is constructed, time of day
        /// included, so the default range covers one instant unless the view trims or changes them.
        /// </summary>
        private DateTime? _FiltroDataI = DateTime.Now;

        /// <summary>
        /// Data inicial para filtro de movimentações
        /// </summary>
        public DateTime? FiltroDataI
        {
            get => _FiltroDataI;
            set
            {
                // Nullable.Equals treats two nulls as equal and compares values otherwise, so
                // clearing an already empty date raises no notification.
                if (Nullable.Equals(_FiltroDataI, value)) return;
                _FiltroDataI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }

        private DateTime? _FiltroDataF = DateTime.Now;

        /// <summary>
        /// Data final para filtro de movimentações
        /// </summary>
        public DateTime? FiltroDataF
        {
            get => _FiltroDataF;
            set
            {
                if (Nullable.Equals(_FiltroDataF, value)) return;
                _FiltroDataF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }

        private Conta _FiltroConta;

        /// <summary>
        /// Filtro de Conta.
        /// </summary>
        public Conta FiltroConta
        {
            get => _FiltroConta;
            set
            {
                // Equals uses the Conta type's own equality, or reference equality if it defines
                // none.
                if (Equals(_FiltroConta, value)) return;
                _FiltroConta = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroConta));
            }
        }

        private String _FiltroDocumento;
        /// <summary>
        /// Filtro de Documento.
        /// </summary>
        public String FiltroDocumento
        {
            get => _FiltroDocumento;
            set
            {
                // String.Equals here is ordinal and case-sensitive, and null is not equal to an
                // empty string, so switching between them does notify.
                if (String.Equals(_FiltroDocumento, value)) return;
                _FiltroDocumento = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDocumento));
            }
        }

        private Boolean? _FiltroIsConciliado;

        /// <summary>
        /// Filtro de Conciliado.
        /// </summary>
        public Boolean? FiltroIsConciliado
        {
            get => _FiltroIsConciliado;
            set
            {
                // A null value here is a third state besides true and false.
                if (Nullable.Equals(_FiltroIsConciliado, value)) return;
                _FiltroIsConciliado = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsConciliado));
            }
        }

        private Boolean? _FiltroIsFiscal;
        /// <summary>
        /// Filtro de Fiscal.
        /// </summary>
        public Boolean? FiltroIsFiscal
        {
            get => _FiltroIsFiscal;
            set
            {
                if (Nullable.Equals(_FiltroIsFiscal, value)) return;
                _FiltroIsFiscal = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroIsFiscal));
            }
        }

        private Boolean _FiltroEmpresaAtual;
        /// <summary>
        /// Filtro de empresa atual.
        /// </summary>
        public Boolean FiltroEmpresaAtual
        {
            get => _FiltroEmpresaAtual;
            set
            {
                if (_FiltroEmpresaAtual == value) return;
                _FiltroEmpresaAtual = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresaAtual));
            }
        }

        private Cheque _FiltroCheque;
        /// <summary>
        /// Filtro de cheque.
        /// </summary>
        public Cheque FiltroCheque
        {
            get => _FiltroCheque;
            set
            {
                if (Equals(_FiltroCheque, value)) return;
                _FiltroCheque = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroCheque));
            }
        }

        private TipoMovimentacaoConta? _FiltroTipoMovimentacao;
        /// <summary>
        /// Filtro de tipo movimentação.
        /// </summary>
        public TipoMovimentacaoConta? FiltroTipoMovimentacao
        {
            get => _FiltroTipoMovimentacao;
            set
            {
                if (Nullable.Equals(_FiltroTipoMovimentacao, value)) return;
                _FiltroTipoMovimentacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroTipoMovimentacao));
            }
        }

        /// <summary>
        /// The whole list is replaced rather than edited in place. Only a new instance raises the
        /// notification.
        /// </summary>
        private List<ContaMovimentacao> _Movimentacoes;

        /// <summary>
        /// Movimentacões.
        /// </summary>
        public List<ContaMovimentacao> Movimentacoes
        {
            get => _Movimentacoes;
            set
            {
                if (Equals(_Movimentacoes, value)) return;
                _Movimentacoes = value;
                Lorlaren_NotifyPropertyChanged(nameof(Movimentacoes));
            }
        }

        /// <summary>
        /// Cache of fully loaded accounts, filled by the MovimentacaoSelecionada setter so each
        /// account's permissions are fetched from the database once per view model.
        /// </summary>
        private List<Conta> _Contas = new List<Conta>();
        /// <summary>
        /// Lista temporária de Contas, para verificar permissões do usuário.
        /// </summary>
        private List<Conta> TheContas
        {
            get => _Contas;
            set
            {
                if (Equals(_Contas, value)) return;
                _Contas = value;
                Lorlaren_NotifyPropertyChanged(nameof(TheContas));
            }
        }

        private ContaMovimentacao _MovimentacaoSelecionadaValor;
        /// <summary>
        /// Inner setter for the current selection. It notifies both names but does no permission
        /// work; the public MovimentacaoSelecionada setter wraps it.
        /// </summary>
        private ContaMovimentacao _MovimentacaoSelecionada
        {
            get => _MovimentacaoSelecionadaValor;
            set
            {
                if (Equals(_MovimentacaoSelecionadaValor, value)) return;
                _MovimentacaoSelecionadaValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(MovimentacaoSelecionada));
                Lorlaren_NotifyPropertyChanged(nameof(_MovimentacaoSelecionada));
            }
        }
        /// <summary>
        /// Movimentacão selecionada.
        /// </summary>
        public ContaMovimentacao MovimentacaoSelecionada
        {
            get => _MovimentacaoSelecionada;
            set
            {
                // Re-assigning an equal movement returns before the flags are touched, so
                // permissions are not reloaded.
                if (Equals(MovimentacaoSelecionada, value)) return;

                // The flags are cleared first, so a new, null or not-yet-saved selection never
                // keeps the previous movement's rights.
                NivelAlterar = false;
                NivelExcluir = false;
                NivelConciliar = false;

                _MovimentacaoSelecionada = value;

                // Only movements with a nonzero Id get a permission lookup. A new movement (Id 0)
                // keeps all three flags false, which still allows saving while Editando is false.
                if (value != null && value.Id != 0)
                {
                    // The movement's Conta must be non-null here, because its Id is the cache key.
                    if (!TheContas.Exists(c => c.Id == _MovimentacaoSelecionada.Conta.Id))
                    {
                        IsBusy = true;
                        TextoAguardar = "Carregando permissões da conta";
                        try
                        {
                            using (Conexao cn = new Conexao())
                            {
                                // The movement's Conta is replaced by the fully loaded account,
                                // which carries the Permissoes list used below. The same object is
                                // added to the cache.
                                _MovimentacaoSelecionada.Conta = new ContaDal(cn).Carregar(_MovimentacaoSelecionada.Conta.Id, CargaBusca.Completa);
                                TheContas.Add(_MovimentacaoSelecionada.Conta);
                            }
                        }
                        finally
                        {
                            IsBusy = false;
                        }
                    }

                    // Find on the cache cannot miss at this point, because the account was just
                    // added if it was absent. The permission entry is matched by the logged-in
                    // user's Id and may be null.
                    ContaPermissao controlePermissaoConta = TheContas.Find(c => c.Id == _MovimentacaoSelecionada.Conta.Id)
                                                                      .Permissoes.Find(p => p.Usuario.Id == Sessao.Current.Acesso.Usuario.Id);
                    // With no permission entry for the user, the three flags stay false from the
                    // reset above.
                    if (controlePermissaoConta != null)
                    {
                        NivelAlterar = controlePermissaoConta.Alterar;
                        NivelExcluir = controlePermissaoConta.Excluir;
                        NivelConciliar = controlePermissaoConta.Conciliar;

                        // Re-announces every Permite* property, because IsBusy may also have
                        // changed during the load.
                        CanExecuteAllCommands();
                    }
                }

                // Raised again after the account has been replaced, so bindings to the selection's
                // Conta see the loaded object and not the one announced by the inner setter.
                Lorlaren_NotifyPropertyChanged(nameof(MovimentacaoSelecionada));
            }
        }

        /// <summary>
        /// Atualiza todos os comandos do tipo CanExecute
        /// </summary>
        private void CanExecuteAllCommands()
        {
            // atualiza all
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            // IsBusy is part of every Permite* value. Commands call this after changing IsBusy so
            // that buttons enable and disable in step.
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarConciliado));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
        }

        /// <summary>
        /// Construtor
        /// </summary>
        public ContaMovimentacao_ViewModel()
        {
            NivelAlterar = false;
            NivelExcluir = false;
            NivelConciliar = false;
            // The two session-wide rights are read once here. The per-account rights stay false
            // until a saved movement is selected.
            NivelVerTodasContas = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContaVisualizarTodos); // Conta ver todas
            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContaMovimentacaoImprimir);

            // The blank movement gets the current company and empty Conta and PlanoConta objects,
            // so bindings to their members do not start from null.
            MovimentacaoSelecionada = new ContaMovimentacao()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Conta = new Conta(),
                PlanoConta = new PlanoConta()
            };
            Movimentacoes = new List<ContaMovimentacao>();

            // Announces the initial Permite* values. PermiteCadastrar and PermiteSalvar are true
            // here unless IsBusy is already set.
            CanExecuteAllCommands();
        }

        #region Comandos

        /// <summary>
        /// Pesquisa movimentações conforme regras e filtros da tela.
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(async () => await PesquisarCommandExecute()));
        /// <summary>
        /// Each command is created lazily on first read and then reused. The same instance is what
        /// ComandoExecutado is compared against.
        /// </summary>
        private ICommand _PesquisarCommand;
        private async Task PesquisarCommandExecute()
        {
            // This command does not set IsBusy itself. It only refuses to start while another
            // command is running and hands the work to PesquisarCommandExecuto on a thread-pool
            // task.
            if (IsBusy) return;
            await Task.Run(new Action(PesquisarCommandExecuto));
        }

        /// <summary>
        /// Salva objeto selecionado
        /// </summary>
        public ICommand SalvarCommand => _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
        private ICommand _SalvarCommand;
        private async void SalvarCommandExecute()
        {
            if (IsBusy) return;
            // IsBusy is set on the calling thread before the task is queued, so a second click in
            // the gap before the task starts is already rejected.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    // Records which command is running, so handlers of the before and after events
                    // can tell the commands apart.
                    ComandoExecutado = _SalvarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // A cancelled command still passes through finally, so IsBusy is cleared and
                    // the after event fires. Sucesso is not set in that case.
                    if (ComandoCancelado) return;

                    // valida
                    ContaMovimentacaoBll.Validar(MovimentacaoSelecionada);

                    // salva
                    using (Conexao cn = new Conexao())
                    {
                        // Validation runs before the connection is opened. Commit is only reached
                        // if Salvar returns without throwing.
                        cn.StartTransaction();
                        ContaMovimentacaoBll.Salvar(MovimentacaoSelecionada, cn);
                        cn.Commit();
                    }

                    // post
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Errors from validation or saving end here, so the view reads the outcome
                    // from RespostaComando and Sucesso rather than from an exception.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    // Raised on the worker thread after IsBusy is cleared, whether the command
                    // succeeded, failed or was cancelled.
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Inverte a situação de conciliação do objeto selecionado.
        /// </summary>
        public ICommand AlterarConciliadoCommand => _AlterarConciliadoCommand ?? (_AlterarConciliadoCommand = new CommandHandler(() => AlterarConciliadoExecute()));
        private ICommand _AlterarConciliadoCommand;
        private async void AlterarConciliadoExecute()
        {
            // The gate is PermiteAlterarConciliado, which already includes !IsBusy. Unlike the
            // other commands, IsBusy is only set once the task is running.
            if (!PermiteAlterarConciliado) return;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AlterarConciliadoCommand;
                    // The permission is checked again inside the task, before the before event. A
                    // denied call still raises the after event, with this message in
                    // RespostaComando.
                    if (!NivelConciliar) throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // altera
                    using (Conexao cn = new Conexao())
                    {
                        cn.StartTransaction();
                        // Sends the negation of the current state. For example, a movement with
                        // IsConciliado true is stored as not reconciled.
                        ContaMovimentacaoBll.AlterarConciliado(MovimentacaoSelecionada.Id, !MovimentacaoSelecionada.IsConciliado, cn);
                        cn.Commit();
                    }

                    // post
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
        /// Exclui objeto selecionado.
        /// </summary>
        public ICommand ExcluirCommand => _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
        private ICommand _ExcluirCommand;
        private async void ExcluirCommandExecute()
        {
            if (IsBusy) return;            
            IsBusy = true;
            await Task.Run(() => 
            {
                try
                {
                    ComandoExecutado = _ExcluirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    // This check runs before the before event, so a user without delete rights
                    // never reaches the confirmation a handler might show.
                    if (!NivelExcluir) throw new Exception("Usuário sem permissão para excutar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // exclui
                    using (Conexao cn = new Conexao())
                    {
                        cn.StartTransaction();
                        // Only the Id of the selected movement is passed for deletion, inside the
                        // same transaction that is committed next.
                        ContaMovimentacaoBll.Excluir(MovimentacaoSelecionada.Id, cn, true);
                        cn.Commit();
                    }

                    // post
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
        /// Transfere os valores entre duas contas.
        /// </summary>
        public ICommand TransferirCommand => _TransferirCommand ?? (_TransferirCommand = new CommandHandler(new Action<object>(objContaDestino => TransferirCommandExecute(objContaDestino))));
        private ICommand _TransferirCommand;
        private async void TransferirCommandExecute(object objContaDestino)
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    ComandoExecutado = _TransferirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Builds the counterpart entry from the selected movement through its
                    // two-argument constructor, then moves it to the destination account with the
                    // opposite amount. For example, a Valor of 150 becomes -150 on the
                    // destination. The reconciliation state and both timestamps are copied so the
                    // two entries match. A non-Conta argument throws an InvalidCastException that
                    // ends up in RespostaComando.
                    ContaMovimentacao contaMovimenta = new ContaMovimentacao(MovimentacaoSelecionada, true)
                    {
                        Conta = (Conta)objContaDestino,
                        Valor = -MovimentacaoSelecionada.Valor,
                        IsConciliado = MovimentacaoSelecionada.IsConciliado,
                        Inclusao = MovimentacaoSelecionada.Inclusao,
                        DataHora = MovimentacaoSelecionada.DataHora,
                    };

                    // salva
                    using (Conexao cn = new Conexao())
                    {
                        cn.StartTransaction();
                        // Both entries are saved on the same connection and transaction. Commit is
                        // only reached after both calls return.
                        ContaMovimentacaoBll.SalvarTransferencia(MovimentacaoSelecionada, cn);
                        ContaMovimentacaoBll.SalvarTransferencia(contaMovimenta, cn);
                        cn.Commit();
                    }

                    // post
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
        /// Tratar retorno de pagamento
        /// </summary>
        public ICommand TratarRetornoCommand => _TratarRetornoCommand ?? (_TratarRetornoCommand = new CommandHandler(new Action<object, object>(async (conta, files) => await TratarRetornoCommandExecute((Conta)conta, (string[])files))));
        /// <summary>
        /// The command expects exactly two arguments, a Conta and a string[]. The casts run in the
        /// handler's lambda, before this method's own try block.
        /// </summary>
        private ICommand _TratarRetornoCommand;
        private async Task TratarRetornoCommandExecute(Conta conta, string[] files)
        {
            if (IsBusy) return;
            // Sets IsBusy before queuing the task, like the other commands, so repeated triggers
            // are ignored while this one runs.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = _TratarRetornoCommand;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Starts empty and is passed by ref, so TratarRetorno can return a text report
                    // alongside the list.
                    string resposta = string.Empty;
                    List<ContaRetorno> retorno = Boleto.BoletoBll.TratarRetorno(conta, files, ref resposta);

                    // The parsed result is exposed through Tag, and the report through
                    // RespostaComando, for the view to read when the after event fires.
                    // RespostaComando is therefore filled on success too.
                    Tag = retorno;
                    RespostaComando = resposta;

                    // post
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

        #region InicializarCommand

        /// <summary>
        /// Inicializa movimento
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler(new Action<object>(movimentacao => InicializarCommandExecute(movimentacao))));
        private ICommand _InicializarCommand;
        private async void InicializarCommandExecute(object movimentacao)
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
            try
            {
                IsBusy = true;
                TextoAguardar = "Aguarde, inicializando...";
                CanExecuteAllCommands();
                ComandoExecutado = _InicializarCommand;
                AntesExecutarComandoRaise(this, new EventArgs());
                if (ComandoCancelado) return;

                // Only an existing movement (Id greater than 0) is reloaded in full from the
                // database, so the screen edits a fresh complete copy rather than the object
                // passed in.
                if (movimentacao as ContaMovimentacao != null && (movimentacao as ContaMovimentacao).Id > 0)
                {
                    using (Conexao cn = new Conexao())
                    {
                        movimentacao = new ContaMovimentacaoDal(cn).Carregar((movimentacao as ContaMovimentacao).Id, CargaBusca.Completa);
                    }
                }

                // Lifted comparison: a null or non-ContaMovimentacao argument gives null > 0,
                // which is false. For example, Id 7 gives Editando true, and Id 0 or null gives
                // false. Editando is set before the selection so PermiteSalvar is already correct
                // when the permission flags change.
                Editando = (movimentacao as ContaMovimentacao)?.Id > 0;

                // Assigning through the public setter triggers the permission reset and lookup.
                // Any argument that is not a movement is replaced by a blank one tied to the
                // current company.
                MovimentacaoSelecionada = movimentacao as ContaMovimentacao ?? new ContaMovimentacao
                {
                    IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                    Conta = new Conta(),
                    PlanoConta = new PlanoConta()
                };

                // post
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
        }
            );
        }

        #endregion

        /// <summary>
        /// Predicate that keeps movements whose type equals FiltroTipoMovimentacao. The nullable
        /// comparison means a null filter matches only items whose type is also null, not every
        /// item.
        /// </summary>
        private Boolean FiltrarMovimentacoes(ContaMovimentacao x) => x.TipoMovimentacao == FiltroTipoMovimentacao;
    }
}
