/*
 * Drives a screen that searches sample-controlled units, shows the location history of one unit,
 * and transfers the marked units to another company. Access flags are read once from the session
 * in the constructor and decide whether the search may run, whether the company filter applies and
 * whether transfers are allowed. Each of the four commands follows the same cycle: it refuses to
 * start while busy, runs its body on a background task, raises the before event and stops if it
 * was cancelled, does its database work inside a Conexao, reports failures through RespostaComando
 * and the log, and in finally clears IsBusy, refreshes the derived properties and raises the after
 * event. InicializarCommand fills the company lists, PesquisarCommand fills Unidades, and
 * TransferirCommand acts on the units in Unidades whose IsDestacadoProxy mark is set.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// ViewModel do formulário de transferência entre lojas de unidades controladas por amostra
    /// </summary>
    public sealed class AmostraTransferencia_ViewModel : Base_ViewModel
    {
        #region ---------------| Private Variables |---------------

        /// <summary>Nivel de acesso do usuário para visualizar</summary>
        private Boolean _nivelVisualizar;

        /// <summary>Nivel de acesso do usuário para visualizar outras empresas</summary>
        private Boolean _nivelVisualizarOutrasEmpresas;

        /// <summary>Nivel de acesso do usuário para transferir entre lojas</summary>
        private Boolean _nivelTransferir;

        /// <summary>Unidades pesquisadas</summary>
        private List<AmostraItemLocalizacao> _unidades;

        /// <summary>Unidade selecionada no grid de unidades</summary>
        private AmostraItemLocalizacao _unidadeSelecionada;

        /// <summary>Histórico de transferências e localizações da unidade selecionada</summary>
        private List<AmostraItemLocalizacao> _historico;

        /// <summary>Lista de empresas (filtro da pesquisa)</summary>
        private List<Empresa> _empresas;

        /// <summary>Lista de empresas destino da transferência</summary>
        private List<Empresa> _empresasDestino;

        /// <summary>Empresa destino da transferência</summary>
        private Empresa _empresaDestino;

        /// <summary>Empresa filtro da pesquisa</summary>
        private Empresa _filtroEmpresa;

        /// <summary>Produto filtro da pesquisa</summary>
        private Produto _filtroProduto;


        /// <summary>Observação da transferência</summary>
        private string _observacaoTransferencia = String.Empty;

        /// <summary>UUID filtro da pesquisa</summary>
        private string _filtroUuid = String.Empty;

        #endregion

        #region ---------------| Construtor |---------------

        /// <summary>
        /// Construtor padrão
        /// </summary>
        public AmostraTransferencia_ViewModel()
        {
            // Both the view level and the transfer level codes are passed to PermiteAcessos. The
            // result is checked only when PesquisarCommandExecute runs.
            NivelVisualizar = Sessao.Current.PermiteAcessos(new Int32[] { NivelAcessoBll.NivAmostraTransferenciaVisualizar, NivelAcessoBll.NivAmostraTransferir });
            NivelVisualizarOutrasEmpresas = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivControleAmostraVisualizarOutrasEmpresas);
            NivelTransferir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAmostraTransferir);

            // The lists start empty rather than null, so Total, TotalSelecionadas and the bound
            // grids have values before the first command runs. InicializarCommand later replaces
            // both company lists.
            Unidades = new List<AmostraItemLocalizacao>();
            Historico = new List<AmostraItemLocalizacao>();
            Empresas = new List<Empresa>();
            EmpresasDestino = new List<Empresa>();
        }

        #endregion

        #region ---------------| Propriedades |---------------

        /// <summary>Nivel de acesso do usuário para visualizar</summary>
        private Boolean NivelVisualizar
        {
            get { return _nivelVisualizar; }
            set
            {
                // The equality guard stops repeated assignments of the same value from raising
                // notifications again.
                if (_nivelVisualizar == value) return;

                _nivelVisualizar = value;

                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        /// <summary>Nivel de acesso do usuário para visualizar outras empresas</summary>
        private Boolean NivelVisualizarOutrasEmpresas
        {
            get { return _nivelVisualizarOutrasEmpresas; }
            set
            {
                if (_nivelVisualizarOutrasEmpresas == value) return;

                _nivelVisualizarOutrasEmpresas = value;

                // PermiteVisualizarOutrasEmpresas is computed from this flag, so the binding for
                // it has to be refreshed as well.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizarOutrasEmpresas));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizarOutrasEmpresas));
            }
        }

        /// <summary>Nivel de acesso do usuário para transferir entre lojas</summary>
        private Boolean NivelTransferir
        {
            get { return _nivelTransferir; }
            set
            {
                if (_nivelTransferir == value) return;

                _nivelTransferir = value;

                // PermiteTransferir is computed from this flag together with IsNotBusy, the marked
                // units and the destination, so it is notified here too.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteTransferir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelTransferir));
            }
        }

        /// <summary>Indica se o usuário pode visualizar outras empresas (de niveis de acesso)</summary>
        public Boolean PermiteVisualizarOutrasEmpresas => NivelVisualizarOutrasEmpresas && IsNotBusy;

        /// <summary>Indica se o usuário pode transferir as unidades marcadas da pesquisa para a empresa destino</summary>
        public Boolean PermiteTransferir => NivelTransferir && IsNotBusy && (Unidades?.Any(x => x.IsDestacadoProxy) == true) && (EmpresaDestino?.Id > 0);

        /// <summary>Unidades pesquisadas</summary>
        public List<AmostraItemLocalizacao> Unidades
        {
            get { return _unidades; }
            set
            {
                // List does not override Equals, so this compares references. Assigning a new list
                // always notifies, but changing the current list in place, or changing an item's
                // mark, does not go through this setter.
                if (Equals(_unidades, value)) return;

                _unidades = value;

                // Total, TotalSelecionadas and PermiteTransferir are all computed from Unidades.
                // This class does not watch the items, so after a unit is marked the counts only
                // update when the list is replaced or CanExecuteAllCommands runs.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteTransferir));
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(TotalSelecionadas));
                Lorlaren_NotifyPropertyChanged(nameof(Unidades));
            }
        }

        /// <summary>Unidade selecionada no grid de unidades</summary>
        public AmostraItemLocalizacao UnidadeSelecionada
        {
            get { return _unidadeSelecionada; }
            set
            {
                if (Equals(_unidadeSelecionada, value)) return;

                _unidadeSelecionada = value;

                Lorlaren_NotifyPropertyChanged(nameof(UnidadeSelecionada));
            }
        }

        /// <summary>Histórico de transferências e localizações da unidade selecionada</summary>
        public List<AmostraItemLocalizacao> Historico
        {
            get { return _historico; }
            set
            {
                if (Equals(_historico, value)) return;

                _historico = value;

                Lorlaren_NotifyPropertyChanged(nameof(Historico));
            }
        }

        /// <summary>Lista de empresas (filtro da pesquisa)</summary>
        public List<Empresa> Empresas
        {
            get { return _empresas; }
            set
            {
                if (Equals(_empresas, value)) return;

                _empresas = value;

                Lorlaren_NotifyPropertyChanged(nameof(Empresas));
            }
        }

        /// <summary>Lista de empresas destino da transferência</summary>
        public List<Empresa> EmpresasDestino
        {
            get { return _empresasDestino; }
            set
            {
                if (Equals(_empresasDestino, value)) return;

                _empresasDestino = value;

                Lorlaren_NotifyPropertyChanged(nameof(EmpresasDestino));
            }
        }

        /// <summary>Empresa destino da transferência</summary>
        public Empresa EmpresaDestino
        {
            get { return _empresaDestino; }
            set
            {
                // PermiteTransferir needs EmpresaDestino?.Id > 0. A null destination makes that
                // comparison false, so choosing or clearing the destination has to refresh it.
                if (Equals(_empresaDestino, value)) return;

                _empresaDestino = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteTransferir));
                Lorlaren_NotifyPropertyChanged(nameof(EmpresaDestino));
            }
        }

        /// <summary>Observação da transferência</summary>
        public string ObservacaoTransferencia
        {
            get { return _observacaoTransferencia; }
            set
            {
                // The comparison is ordinal, so a change in letter case counts as a change, and
                // null is treated as different from the empty string.
                if (String.Equals(_observacaoTransferencia, value, StringComparison.Ordinal)) return;

                _observacaoTransferencia = value;

                Lorlaren_NotifyPropertyChanged(nameof(ObservacaoTransferencia));
            }
        }

        /// <summary>Total de unidades pesquisadas</summary>
        public int Total => Unidades?.Count ?? 0;

        /// <summary>Total de unidades marcadas no grid</summary>
        public int TotalSelecionadas => Unidades?.Count(x => x.IsDestacadoProxy) ?? 0;

        /// <summary>Empresa filtro da pesquisa</summary>
        public Empresa FiltroEmpresa
        {
            get { return _filtroEmpresa; }
            set
            {
                if (Equals(_filtroEmpresa, value)) return;

                _filtroEmpresa = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        /// <summary>Produto filtro da pesquisa</summary>
        public Produto FiltroProduto
        {
            get { return _filtroProduto; }
            set
            {
                if (Equals(_filtroProduto, value)) return;

                _filtroProduto = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto));
            }
        }

        /// <summary>UUID filtro da pesquisa</summary>
        public string FiltroUuid
        {
            get { return _filtroUuid; }
            set
            {
                if (String.Equals(_filtroUuid, value, StringComparison.Ordinal)) return;

                _filtroUuid = value;

                Lorlaren_NotifyPropertyChanged(nameof(FiltroUuid));
            }
        }

        #endregion

        #region ---------------| Métodos auxiliares |---------------

        /// <summary>
        /// Forçar o status CanExecute de todos os comandos
        /// </summary>
        public void CanExecuteAllCommands()
        {
            // Raises change notifications for every property computed from IsBusy, Unidades or the
            // access flags. It does not touch the ICommand objects themselves. Each command calls
            // it in its finally block after IsBusy is cleared, so IsNotBusy is already true again
            // when the values are read.
            Lorlaren_NotifyPropertyChanged(nameof(PermiteVisualizarOutrasEmpresas));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteTransferir));
            Lorlaren_NotifyPropertyChanged(nameof(Total));
            Lorlaren_NotifyPropertyChanged(nameof(TotalSelecionadas));
            Lorlaren_NotifyPropertyChanged(nameof(Unidades));
            Lorlaren_NotifyPropertyChanged(nameof(Historico));
        }

        #endregion

        #region ---------------| Comando para Inicializar |---------------

        /// <summary>
        /// Comando para inicializar a view
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler(() => InicializarCommandExecute()));

        /// <summary>
        /// The handler is created once on first access and then reused. Because the instance stays
        /// the same, ComandoExecutado can be compared with it by reference.
        /// </summary>
        private ICommand _InicializarCommand;

        /// <summary>
        /// Executa o comando inicializar
        /// </summary>
        private async void InicializarCommandExecute()
        {
            // The check and the assignment that follows run on the caller's thread before the
            // await. A second trigger during the background run therefore returns here, and IsBusy
            // stays set until the finally block inside the task.
            if (IsBusy) return;

            IsBusy = true;
            // The whole body is inside the lambda's try, so no exception escapes this async void
            // method. A return inside the lambda only leaves the lambda, and the finally block
            // still runs.
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    // ComandoExecutado is set before the before event is raised, so handlers can
                    // tell which command is starting and can set ComandoCancelado.
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // On cancel, Sucesso is not set, but finally still clears IsBusy and raises
                    // the after event.
                    if (ComandoCancelado) return;

                    //===> Carregar o filtro de empresas
                    using (var connLocal = new Conexao())
                    {
                        // Only active companies are listed. Without the other-companies level,
                        // Empresas holds just the session company. For example, with session
                        // company Id 3 it holds that one entry, or nothing if company 3 is
                        // inactive, and FiltroEmpresa then ends up null. With the level, Empresas
                        // and EmpresasDestino are the same list instance.
                        EmpresasDestino = new EmpresaDal(connLocal).Listar(AtivoInativo.Ativo);
                        Empresas = NivelVisualizarOutrasEmpresas ? EmpresasDestino : EmpresasDestino.Where(x => x.Id == Sessao.Current.Acesso.Empresa.Id).ToList();
                        // SingleOrDefault throws if two companies share the session Id. The catch
                        // below turns that into a message in RespostaComando.
                        FiltroEmpresa = Empresas.SingleOrDefault(x => x.Id == Sessao.Current.Acesso.Empresa.Id);
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown. Its message is exposed to the view through
                    // RespostaComando and it is also written to the log.
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                }
                finally
                {
                    // IsBusy is cleared before CanExecuteAllCommands so that the Permite
                    // properties, which depend on IsNotBusy, are re-evaluated with the new value.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region ---------------| Comando para Pesquisar |---------------

        /// <summary>
        /// Comando para pesquisar
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));

        private ICommand _PesquisarCommand;

        /// <summary>
        /// Executa o comando pesquisar
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            if (IsBusy) return;

            // Uses the same busy guard and background cycle as InicializarCommandExecute.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    ComandoExecutado = PesquisarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    //===> Verificar a permissão do usuário
                    if (!NivelVisualizar) throw new ArgumentException("Usuário sem permissão para visualizar a transferência de amostras");

                    // Without the other-companies level, FiltroEmpresa is ignored and the session
                    // company is always searched, whatever the combo shows.
                    var empresa = NivelVisualizarOutrasEmpresas ? FiltroEmpresa : Sessao.Current.Acesso.Empresa;
                    // Only a complete GUID is sent to the database. Otherwise uuid stays null, the
                    // query is not narrowed by UUID, and the next step keeps only the units whose
                    // UuidCurtoProxy starts with the trimmed, upper-cased filter text. For
                    // example, "ab12 " keeps the short UUIDs that begin with "AB12".
                    Guid? uuid = Guid.TryParse(FiltroUuid, out Guid guid) ? guid : (Guid?)null;

                    using (var connLocal = new Conexao())
                        Unidades = new AmostraItemLocalizacaoDal(connLocal).Listar(null, empresa, uuid, true, FiltroProduto);

                    //===> Se o UUID não é um GUID válido, refina pelo início do UUID curto
                    if (!uuid.HasValue && FiltroUuid.IsNotNull())
                        Unidades = Unidades.Where(x => x.UuidCurtoProxy.StartsWith(FiltroUuid.Trim().ToUpper())).ToList();

                    // The previous selection and its history may belong to a unit that is no
                    // longer in the new results, so both are cleared.
                    UnidadeSelecionada = null;
                    Historico = new List<AmostraItemLocalizacao>();

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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

        #region ---------------| Comando para Carregar o Histórico |---------------

        /// <summary>
        /// Comando para carregar o histórico da unidade selecionada
        /// </summary>
        public ICommand CarregarHistoricoCommand => _CarregarHistoricoCommand ?? (_CarregarHistoricoCommand = new CommandHandler(() => CarregarHistoricoCommandExecute()));

        private ICommand _CarregarHistoricoCommand;

        /// <summary>
        /// Executa o comando para carregar o histórico
        /// </summary>
        private async void CarregarHistoricoCommandExecute()
        {
            if (IsBusy) return;

            // Uses the same busy guard and background cycle as the other commands.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, carregando o histórico...";
                    ComandoExecutado = CarregarHistoricoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // With no unit selected, the history is emptied and the command still counts
                    // as successful instead of reporting an error.
                    if (UnidadeSelecionada == null)
                    {
                        Historico = new List<AmostraItemLocalizacao>();
                        Sucesso = true;
                        return;
                    }

                    // The query is narrowed only by the unit's Uuid, with no company argument, so
                    // the history can include locations in any company.
                    using (var connLocal = new Conexao())
                        Historico = new AmostraItemLocalizacaoDal(connLocal).Listar(null, null, UnidadeSelecionada.Uuid);

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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

        #region ---------------| Comando para Transferir |---------------

        /// <summary>
        /// Comando para transferir as unidades marcadas para a empresa destino
        /// </summary>
        public ICommand TransferirCommand => _TransferirCommand ?? (_TransferirCommand = new CommandHandler(() => TransferirCommandExecute()));

        private ICommand _TransferirCommand;

        /// <summary>
        /// Executa o comando transferir
        /// </summary>
        private async void TransferirCommandExecute()
        {
            if (IsBusy) return;
            // Uses the same busy guard and background cycle as the other commands.
            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, transferindo...";
                    ComandoExecutado = TransferirCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    //===> Verificar a permissão do usuário
                    if (!NivelTransferir) throw new ArgumentException("Usuário sem permissão para transferir amostras entre lojas");

                    // This repeats the destination part of PermiteTransferir, because the command
                    // body can run whatever that property says. A null destination gives a null
                    // comparison, which counts as false and throws here.
                    if (!(EmpresaDestino?.Id > 0)) throw new ArgumentException("Selecione a empresa de destino");

                    // The marked units are copied into a separate list, so the count and the loop
                    // below work on the same set even if Unidades is replaced in the meantime.
                    var lista = Unidades.Where(x => x.IsDestacadoProxy).ToList();

                    if (!lista.Any()) throw new ArgumentException("Marque pelo menos uma unidade para transferir");

                    // If any marked unit is already in the destination, the whole batch is
                    // rejected. For example, three units marked for destination Id 5, one of them
                    // already in company 5, means none are transferred.
                    if (lista.Any(x => x.Empresa.Id == EmpresaDestino.Id)) throw new ArgumentException("Existe unidade marcada que já está na empresa de destino");

                    using (var connLocal = new Conexao())
                    {
                        // All transfers share one transaction. If any Transferir call throws,
                        // Commit is skipped and the exception goes to the catch block, so the
                        // shown code never commits part of a batch.
                        connLocal.StartTransaction();
                        var dal = new AmostraItemLocalizacaoDal(connLocal);

                        foreach (var item in lista)
                            dal.Transferir(item.Uuid, EmpresaDestino, Sessao.Current.Acesso.Usuario, ObservacaoTransferencia);

                        connLocal.Commit();
                    }

                    // N0 formats the count with the current culture's group separator, for example
                    // 1200 becomes "1,200" or "1.200". Unidades is not reloaded here, so the grid
                    // keeps showing each unit's previous company until the next search.
                    RespostaComando = $"{lista.Count:N0} unidade(s) transferida(s) para {EmpresaDestino.NomeFantasia}!";
                    // Only the note is cleared after a successful transfer. The destination and
                    // the marks on the units stay as they were.
                    ObservacaoTransferencia = String.Empty;

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                }
                finally
                {
                    // Clearing IsBusy and then calling CanExecuteAllCommands re-evaluates
                    // PermiteTransferir against the current marks and destination.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion
    }
}
