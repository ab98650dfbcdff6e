/*
 * A WPF view model for editing records of type AdquirenteMovimentacao: it keeps the session's
 * permission flags, search filters, the result list and the selected record, and exposes commands
 * that load, save, delete and "compensate" records. Each command runs its work inside Task.Run and
 * follows the same pattern: it rejects the call while IsBusy, sets the base-class busy text and
 * ComandoExecutado, raises AntesExecutarComandoRaise (and stops if ComandoCancelado is set), does
 * its work, then sets Sucesso. Errors land in RespostaComando and the log. The finally block
 * always clears IsBusy, refreshes the Permite* bindings and raises DepoisExecutarComandoRaise.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public partial class AdquirenteMovimentacao_ViewModel : Base_ViewModel
    {
        #region * Propriedades
        /// <summary>
        /// Each Nivel* setter raises change notifications for the Permite* properties computed from
        /// it, so controls bound to those gates update when a permission flag changes.
        /// </summary>
        private bool NivelCadastrar { get { return _NivelCadastrar; } set { if (_NivelCadastrar != value) { _NivelCadastrar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar)); } } }
        private bool NivelAlterar { get { return _NivelAlterar; } set { if (_NivelAlterar != value) { _NivelAlterar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar)); Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar)); } } }
        private bool NivelVisualizar { get { return _NivelVisualizar; } set { if (_NivelVisualizar != value) { _NivelVisualizar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar)); Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar)); } } }
        private bool NivelExcluir { get { return _NivelExcluir; } set { if (_NivelExcluir != value) { _NivelExcluir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir)); Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir)); } } }
        private bool NivelCompensar { get { return _NivelCompensar; } set { if (_NivelCompensar != value) { _NivelCompensar = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteCompensar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCompensar)); } } }
        private bool NivelImprimir { get { return _NivelImprimir; } set { if (_NivelImprimir != value) { _NivelImprimir = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir)); Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir)); } } }
        /// <summary>
        /// True when the selected record came from the database with a positive Id. This picks
        /// which permission PermiteSalvar and SalvarCommandExecute check: Alterar when editing,
        /// Cadastrar for a new record.
        /// </summary>
        private bool Editando { get { return _Editando; } set { if (_Editando != value) { _Editando = value; Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar)); Lorlaren_NotifyPropertyChanged(nameof(Editando)); } } }

        private bool _NivelCadastrar, _NivelAlterar, _NivelVisualizar, _NivelExcluir, _NivelCompensar, _NivelImprimir, _Editando;

        /// <summary>
        /// The Permite* gates read IsBusy, but nothing here notifies them when IsBusy alone
        /// changes. CanExecuteAllCommands has to be called after each IsBusy change so bindings
        /// re-read them.
        /// </summary>
        public bool PermiteCadastrar { get { return NivelCadastrar && !IsBusy; } }
        public bool PermiteAlterarOuVisualizar { get { return (NivelVisualizar || NivelAlterar) && !IsBusy; } }
        public bool PermiteExcluir { get { return NivelExcluir && !IsBusy; } }
        /// <summary>
        /// Saving an existing record (Editando) needs NivelAlterar. Saving a new record needs
        /// NivelCadastrar and also that no command is running.
        /// </summary>
        public bool PermiteSalvar { get { return (Editando && NivelAlterar) || (!Editando && NivelCadastrar && !IsBusy); } }
        public bool PermiteCompensar { get { return NivelCompensar && !IsBusy; } }
        public bool PermiteImprimir { get { return NivelImprimir && !IsBusy; } }

        private Adquirente _FiltroAdquirente;
        private TipoMovimentacaoAdquirente? _FiltroTipo;
        /// <summary>
        /// Both date filters start at today, so the initial search range covers just the current
        /// day.
        /// </summary>
        private DateTime? _FiltroDataI = DateTime.Today;
        private DateTime? _FiltroDataF = DateTime.Today;
        private string _FiltroNsu = string.Empty;
        /// <summary>
        /// Defaults to true. Null in the nullable filters below means no restriction was chosen in
        /// the view model.
        /// </summary>
        private bool _FiltroSomenteEmpresaAtual = true;
        private bool? _FiltroConciliado;
        private List<AdquirenteMovimentacao> _Movimentacoes;
        private AdquirenteMovimentacao _MovimentacaoSelecionada;
        #endregion * Propriedades

        #region * Construtor
        public AdquirenteMovimentacao_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteMovimentacaoCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteMovimentacaoVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteMovimentacaoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteMovimentacaoExcluir);
            NivelCompensar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteMovimentacaoCompensar);
            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteMovimentacaoImprimir);

            // Starts with a blank credit record for the session's current company, the same
            // default InicializarCommandExecute builds when it is called with null.
            MovimentacaoSelecionada = new AdquirenteMovimentacao { IdEmpresa = Sessao.Current.Acesso.Empresa.Id, Adquirente = new Adquirente(), Tipo = TipoMovimentacaoAdquirente.Credito };
            Movimentacoes = new List<AdquirenteMovimentacao>();

            // Forces bindings to read every Permite* gate once after the permission flags are set.
            CanExecuteAllCommands();
        }
        #endregion * Construtor

        #region * Filtros
        /// <summary>
        /// Filter setters notify only when the value differs under object.Equals, so assigning the
        /// same value again raises nothing.
        /// </summary>
        public Adquirente FiltroAdquirente { get { return _FiltroAdquirente; } set { if (!Equals(_FiltroAdquirente, value)) { _FiltroAdquirente = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroAdquirente)); } } }
        public TipoMovimentacaoAdquirente? FiltroTipo { get { return _FiltroTipo; } set { if (!Equals(_FiltroTipo, value)) { _FiltroTipo = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroTipo)); } } }
        public DateTime? FiltroDataI { get { return _FiltroDataI; } set { if (!Equals(_FiltroDataI, value)) { _FiltroDataI = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI)); } } }
        public DateTime? FiltroDataF { get { return _FiltroDataF; } set { if (!Equals(_FiltroDataF, value)) { _FiltroDataF = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF)); } } }
        public string FiltroNsu { get { return _FiltroNsu; } set { if (!Equals(_FiltroNsu, value)) { _FiltroNsu = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroNsu)); } } }
        public bool FiltroSomenteEmpresaAtual { get { return _FiltroSomenteEmpresaAtual; } set { if (!Equals(_FiltroSomenteEmpresaAtual, value)) { _FiltroSomenteEmpresaAtual = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteEmpresaAtual)); } } }
        public bool? FiltroConciliado { get { return _FiltroConciliado; } set { if (!Equals(_FiltroConciliado, value)) { _FiltroConciliado = value; Lorlaren_NotifyPropertyChanged(nameof(FiltroConciliado)); } } }

        #endregion * Filtros

        #region * Listas
        /// <summary>
        /// List&lt;T&gt; compares by reference, so adding to or removing from the current list
        /// raises no notification. A new list instance must be assigned for bound views to refresh.
        /// </summary>
        public List<AdquirenteMovimentacao> Movimentacoes { get { return _Movimentacoes; } set { if (!Equals(_Movimentacoes, value)) { _Movimentacoes = value; Lorlaren_NotifyPropertyChanged(nameof(Movimentacoes)); } } }
        #endregion * Listas

        #region * Selecionados
        public AdquirenteMovimentacao MovimentacaoSelecionada { get { return _MovimentacaoSelecionada; } set { if (!Equals(_MovimentacaoSelecionada, value)) { _MovimentacaoSelecionada = value; Lorlaren_NotifyPropertyChanged(nameof(MovimentacaoSelecionada)); } } }
        #endregion * Selecionados

        #region * Comandos
        /// <summary>
        /// Despite its name, this only raises PropertyChanged for the six Permite* gates so bound
        /// controls re-evaluate them. It does not touch the ICommand objects.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterarOuVisualizar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
            Lorlaren_NotifyPropertyChanged("PermiteCompensar");
            Lorlaren_NotifyPropertyChanged("PermiteImprimir");
        }

        private ICommand _InicializarCommand;
        /// <summary>
        /// The handler is created lazily on first access and cached, so the same instance is
        /// returned later. ComandoExecutado is compared against that instance.
        /// </summary>
        public ICommand InicializarCommand { get { return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(new Action<object>(delegate (object movimentacao) { InicializarCommandExecute(movimentacao); }))); } }
        private async void InicializarCommandExecute(object movimentacao)
        {
            if (IsBusy)
                return;
            // IsBusy is set before the worker starts so a second click that arrives before
            // Task.Run begins is rejected by the check above.
            IsBusy = true;
            await Task.Run(delegate
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;

                    AntesExecutarComandoRaise(this, EventArgs.Empty);
                    // A return here still runs finally, so a cancelled command still clears IsBusy
                    // and raises the after-event.
                    if (ComandoCancelado)
                        return;

                    // Only the Id of the argument is used. If the argument is not an
                    // AdquirenteMovimentacao, or Carregar returns null, the cast yields null and
                    // the next access throws, which ends in the catch.
                    if (movimentacao != null)
                    {
                        using (Conexao Conn = new Conexao())
                        {
                            // Only the Id of the passed object is used. The record is read again
                            // from the database with CargaBusca.Completa.
                            movimentacao = new AdquirenteMovimentacaoDal(Conn).Carregar((movimentacao as AdquirenteMovimentacao).Id, CargaBusca.Completa);
                        }
                        // A record whose Id is 0 or less is treated as new, even though it was
                        // passed in.
                        Editando = (movimentacao as AdquirenteMovimentacao).Id > 0;
                    }
                    else
                        Editando = false;

                    // The null-coalescing fallback only applies when the argument was null. It
                    // builds the same blank credit record as the constructor.
                    MovimentacaoSelecionada = (movimentacao as AdquirenteMovimentacao) ?? new AdquirenteMovimentacao { IdEmpresa = Sessao.Current.Acesso.Empresa.Id, Adquirente = new Adquirente(), Tipo = TipoMovimentacaoAdquirente.Credito };
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Only the message reaches the UI through RespostaComando. The full exception
                    // goes to Funcoes.GravarLog.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();

                    DepoisExecutarComandoRaise(this, EventArgs.Empty);
                }
            });
        }

        private ICommand _PesquisarCommand;
        /// <summary>
        /// Pesquisar runs entirely on a worker thread. Unlike the other commands, this wrapper does
        /// not set IsBusy before starting it.
        /// </summary>
        public ICommand PesquisarCommand { get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(new Action(delegate { PesquisarCommandExecute(); }))); } }
        private async void PesquisarCommandExecute()
        {
            if (IsBusy)
                return;

            await Task.Run(new Action(Pesquisar));
        }

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand { get { return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(new Action(delegate { SalvarCommandExecute(); }))); } }
        private async void SalvarCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(delegate
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;

                    // The permission check repeats PermiteSalvar's rule and runs before the
                    // before-event. A user without permission never triggers
                    // AntesExecutarComandoRaise.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, EventArgs.Empty);
                    if (ComandoCancelado)
                        return;
                    // Validation runs before any connection is opened, so a validation failure
                    // reaches RespostaComando without touching the database.
                    AdquirenteMovimentacaoBll.Validar(MovimentacaoSelecionada);

                    using (Conexao Conn = new Conexao())
                    {
                        // The save runs inside a transaction committed only after
                        // AdquirenteMovimentacaoBll.Salvar returns. An exception skips Commit and
                        // goes to the catch.
                        Conn.StartTransaction();
                        AdquirenteMovimentacaoBll.Salvar(MovimentacaoSelecionada, Conn);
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

                    DepoisExecutarComandoRaise(this, EventArgs.Empty);
                }
            });
        }

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand { get { return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(new Action(delegate { ExcluirCommandExecute(); }))); } }
        private async void ExcluirCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(delegate
            {
                try
                {
                    ComandoExecutado = _ExcluirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    // Deletion needs only NivelExcluir. It acts on the Id of
                    // MovimentacaoSelecionada, not on an argument.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, EventArgs.Empty);
                    if (ComandoCancelado)
                        return;

                    using (Conexao Conn = new Conexao())
                    {
                        Conn.StartTransaction();
                        AdquirenteMovimentacaoBll.Excluir(MovimentacaoSelecionada.Id, Conn);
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

                    DepoisExecutarComandoRaise(this, EventArgs.Empty);
                }
            });
        }

        private ICommand _CompensarCommand;
        /// <summary>
        /// The command takes two arguments: the list of records to compensate and the
        /// ContaMovimentacao they are linked to.
        /// </summary>
        public ICommand CompensarCommand { get { return _CompensarCommand ?? (_CompensarCommand = new CommandHandler(new Action<object, object>(delegate (object objMovimentacoes, object objDestino) { CompensarCommandExecute(objMovimentacoes, objDestino); }))); } }
        private async void CompensarCommandExecute(object objMovimentacoes, object objDestino)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(delegate 
            {
                try
                {
                    ComandoExecutado = _CompensarCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    if (!NivelCompensar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, EventArgs.Empty);
                    if (ComandoCancelado)
                        return;

                    // A wrong argument type or null makes the cast or Exists throw, which ends in
                    // the catch like any other error.
                    List<AdquirenteMovimentacao> lMovimentacoes = (List<AdquirenteMovimentacao>)objMovimentacoes;
                    // One already reconciled record in the selection rejects the whole operation
                    // before anything is read or written.
                    if (lMovimentacoes.Exists(m => m.IsConciliado))
                        throw new Exception("Existe uma movimentação já conciliada entre as selecionadas");

                    ContaMovimentacao cmDestino = (ContaMovimentacao)objDestino;
                    Dictionary<long, decimal> dRatedio = new Dictionary<long, decimal>();
                    // The destination's existing cost-centre split is discarded. It is rebuilt
                    // below from the selected records' own splits.
                    cmDestino.CentrosCusto.Clear();

                    using (Conexao Conn = new Conexao())
                    {
                        foreach (AdquirenteMovimentacao amDestino in lMovimentacoes)
                        {
                            // This first connection is read-only. It gathers each record's
                            // cost-centre percentages, with no transaction, before the write
                            // connection below is opened.
                            foreach (AdquirenteMovimentacaoCentroCusto amCentroCustoDestino in new AdquirenteMovimentacaoCentroCustoDal(Conn).Listar(amDestino))
                            {
                                // Each share is the record's value times the centre's percentage
                                // over 100, passed through Arredondar(2). Shares for the same
                                // centre Id are added across records. Example: value 100 with
                                // centre 7 at 60% gives 60.00, and a second record of 50 with
                                // centre 7 at 100% raises centre 7 to 110.00.
                                decimal Parcial = (amDestino.Valor * amCentroCustoDestino.Porcentagem / 100).Arredondar(2);
                                if (dRatedio.ContainsKey(amCentroCustoDestino.CentroCusto.Id))
                                    dRatedio[amCentroCustoDestino.CentroCusto.Id] += Parcial;
                                else
                                    dRatedio.Add(amCentroCustoDestino.CentroCusto.Id, Parcial);
                            }
                        }
                    }

                    cmDestino.CentrosCusto = new List<ContaMovimentacaoCentroCusto>();

                    // Soma is the total of all shares. If the shares sum to zero with entries
                    // present, the decimal division below throws and the command fails through the
                    // catch.
                    decimal Soma = dRatedio.Values.Sum();
                    foreach (long IdCentroCusto in dRatedio.Keys)
                    {
                        // Each centre's percentage is its share over Soma, passed through
                        // Arredondar(4), times 100. Example: shares 110 and 40 give Soma 150,
                        // 110/150 becomes 0.7333, so 73.33, and 40/150 becomes 0.2667, so 26.67.
                        // The centre Id is narrowed from long to int.
                        cmDestino.CentrosCusto.Add(new ContaMovimentacaoCentroCusto { Movimentacao = cmDestino, CentroCusto = new CentroCusto { Id = (int)IdCentroCusto }, Porcentagem = (dRatedio[IdCentroCusto] / Soma).Arredondar(4) * 100 });
                    }
                    // The rounded percentages can miss 100. The last entry added absorbs the
                    // difference: three centres of 33.33 each sum to 99.99, so the last becomes
                    // 33.34. With no centres at all the list stays empty.
                    if (cmDestino.CentrosCusto.Any())
                        cmDestino.CentrosCusto.LastOrDefault().Porcentagem += 100 - cmDestino.CentrosCusto.Sum(m => m.Porcentagem);

                    // The destination save and every link are done in one transaction and
                    // committed together after the loop.
                    using (Conexao Conn = new Conexao())
                    {
                        Conn.StartTransaction();

                        ContaMovimentacaoBll.Salvar(cmDestino, Conn);

                        foreach (AdquirenteMovimentacao amDestino in lMovimentacoes)
                        {
                            // Each record gets the same destination instance that was just saved.
                            // LinkarMovimentacao stores the link by the record's Id.
                            amDestino.Movimentacao = (ContaMovimentacao)objDestino;
                            new AdquirenteMovimentacaoDal(Conn).LinkarMovimentacao(amDestino.Id, amDestino.Movimentacao);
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

                    DepoisExecutarComandoRaise(this, EventArgs.Empty);
                }
            });
        }
        #endregion * Comandos
    }
}
