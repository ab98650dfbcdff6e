/*
 * Backs a cheque screen. It holds the search filters, the selected cheque and the result list, and
 * exposes commands that query, load, save and delete cheques, change their state (Baixar,
 * Devolver, Inutilizar, the two Estornar actions) and move them between cash accounts. The
 * constructor reads the session's access levels into private Nivel* flags. Each public Permite*
 * flag combines those levels with IsBusy so the view can enable actions. Every command refuses to
 * start while IsBusy, runs its work in Task.Run, raises the Antes and Depois events around it, and
 * reports failure through RespostaComando.
 */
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
    /// <summary>
    /// The state that binds to the view lives in this class. Transactions are opened per command
    /// through Conexao, and the cheque rules are delegated to ChequeBll and the Dal classes.
    /// </summary>
    public class Cheque_ViewModel : Base_ViewModel
    {
        #region Níveis
        /// <summary>
        /// Each Nivel* flag is private and set once, in the constructor, from Sessao.Current. Its
        /// setter raises PropertyChanged for every Permite* property that reads it, as well as for
        /// itself. A later change to the session's permissions is not picked up by an instance that
        /// already exists.
        /// </summary>
        private bool _NivelCadastrar;
        private bool NivelCadastrar {
            get => _NivelCadastrar;
            set {
                if (_NivelCadastrar == value) return;
                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar)); Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }
        /// <summary>
        /// NivelAlterar feeds two derived flags: PermiteAlterarOuVisualizar and PermiteSalvar. Both
        /// must be re-announced when it changes.
        /// </summary>
        private bool _NivelAlterar;
        private bool NivelAlterar {
            get => _NivelAlterar;
            set {
                if (_NivelAlterar == value) return;
                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar)); Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar)); Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        /// <summary>
        /// NivelVisualizar affects only PermiteAlterarOuVisualizar. It does not affect saving,
        /// which depends on NivelAlterar or NivelCadastrar.
        /// </summary>
        private bool _NivelVisualizar;
        private bool NivelVisualizar {
            get => _NivelVisualizar;
            set {
                if (_NivelVisualizar == value) return;
                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar)); Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }
        private bool _NivelExcluir;
        private bool NivelExcluir {
            get => _NivelExcluir;
            set {
                if (_NivelExcluir == value) return;
                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir)); Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        private bool _NivelBaixar;
        private bool NivelBaixar {
            get => _NivelBaixar;
            set {
                if (_NivelBaixar == value) return;
                _NivelBaixar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteBaixar)); Lorlaren_NotifyPropertyChanged(nameof(NivelBaixar));
            }
        }
        private bool _NivelDevolver;
        private bool NivelDevolver {
            get => _NivelDevolver;
            set {
                if (_NivelDevolver == value) return;
                _NivelDevolver = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteDevolver)); Lorlaren_NotifyPropertyChanged(nameof(NivelDevolver));
            }
        }
        private bool _NivelEstornarBaixa;
        private bool NivelEstornarBaixa {
            get => _NivelEstornarBaixa;
            set {
                if (_NivelEstornarBaixa == value) return;
                _NivelEstornarBaixa = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteEstornarBaixa)); Lorlaren_NotifyPropertyChanged(nameof(NivelEstornarBaixa));
            }
        }
        private bool _NivelEstornarDevolucao;
        private bool NivelEstornarDevolucao {
            get => _NivelEstornarDevolucao;
            set {
                if (_NivelEstornarDevolucao == value) return;
                _NivelEstornarDevolucao = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteEstornarDevolucao)); Lorlaren_NotifyPropertyChanged(nameof(NivelEstornarDevolucao));
            }
        }
        private bool _NivelImprimir;
        private bool NivelImprimir {
            get => _NivelImprimir;
            set {
                if (_NivelImprimir == value) return;
                _NivelImprimir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir)); Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }
        private bool _NivelInutilizar;
        private bool NivelInutilizar {
            get => _NivelInutilizar;
            set {
                if (_NivelInutilizar == value) return;
                _NivelInutilizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteInutilizar)); Lorlaren_NotifyPropertyChanged(nameof(NivelInutilizar));
            }
        }



        /// <summary>
        /// True when ChequeSelecionado was reloaded from storage with an Id above zero by
        /// InicializarCommand. It decides which level SalvarCommand requires and which branch
        /// PermiteSalvar uses.
        /// </summary>
        private bool _IsEditando;
        public bool IsEditando {
            get => _IsEditando;
            set {
                if (_IsEditando == value) return;
                _IsEditando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar)); Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
            }
        }
        

        /// <summary>
        /// Most Permite* flags are a single level ANDed with not-busy. While a command runs they
        /// all read false, so bound buttons disable until the finally block clears IsBusy and
        /// re-announces them.
        /// </summary>
        public bool PermiteCadastrar { get => NivelCadastrar && !IsBusy; }
        /// <summary>
        /// Either level is enough. A user with NivelVisualizar true and NivelAlterar false still
        /// gets true here when not busy.
        /// </summary>
        public bool PermiteAlterarOuVisualizar { get => (NivelVisualizar || NivelAlterar) && !IsBusy; }
        public bool PermiteExcluir { get => NivelExcluir && !IsBusy; }
        /// <summary>
        /// Two branches. When editing, PermiteSalvar is simply NivelAlterar. When creating, it
        /// needs NivelCadastrar and not busy. Example: IsEditando false, NivelCadastrar true,
        /// IsBusy false gives true. The same values with IsEditando true and NivelAlterar false
        /// give false.
        /// </summary>
        public bool PermiteSalvar { get => (IsEditando && NivelAlterar) || (!IsEditando && NivelCadastrar && !IsBusy); }
        public bool PermiteBaixar { get => NivelBaixar && !IsBusy; }
        public bool PermiteDevolver { get => NivelDevolver && !IsBusy; }
        public bool PermiteEstornarBaixa { get => NivelEstornarBaixa && !IsBusy; }
        public bool PermiteEstornarDevolucao { get => NivelEstornarDevolucao && !IsBusy; }
        public bool PermiteImprimir { get => NivelImprimir && !IsBusy; }
        public bool PermiteInutilizar { get => NivelInutilizar && IsNotBusy; }
        #endregion

        /// <summary>
        /// Requires Sessao.Current with a loaded Acesso.Empresa. The constructor reads its Id for
        /// the blank cheque and queries every level through PermiteAcesso.
        /// </summary>
        public Cheque_ViewModel()
        {
            // Each assignment goes through the Nivel* setter. A level that is granted raises
            // notifications right away. A level that is denied equals the default false and
            // returns early.
            this.NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeCadastrar);
            this.NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeVisualizar);
            this.NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeAlterar);
            this.NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeExcluir);
            this.NivelBaixar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeBaixar);
            this.NivelDevolver = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeDevolver);
            this.NivelEstornarBaixa = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeEstornarBaixa);
            this.NivelEstornarDevolucao = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeEstornarDevolucao);
            this.NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeImprimir);
            this.NivelInutilizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivChequeInutilizar);

            // Starts with a blank cheque bound to the current company, and an empty list rather
            // than null, so bindings have objects to read before any command runs.
            ChequeSelecionado = new Cheque() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };
            Cheques = new List<Cheque>();
            // Announces every Permite* flag once. Levels that stayed false raised nothing in their
            // setters, so this makes sure the view reads the initial state of all of them.
            CanExecuteAllCommands();
        }


        /// <summary>
        /// When true, PesquisarCommand passes the session's current company to ChequeDal.Listar.
        /// When false, it passes null in that position.
        /// </summary>
        private bool _FiltroEmpresaAtual;
        public bool FiltroEmpresaAtual {
            get => _FiltroEmpresaAtual;
            set {
                if (_FiltroEmpresaAtual == value)
                    return;
                _FiltroEmpresaAtual = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresaAtual));
            }
        }

        /// <summary>
        /// Only a Pessoa with Id above zero is sent to the search. Null, or an unsaved Pessoa with
        /// Id 0, is replaced by null in the query.
        /// </summary>
        private Pessoa _FiltroPessoa;
        public Pessoa FiltroPessoa {
            get => _FiltroPessoa;
            set {
                if (Equals(_FiltroPessoa, value))
                    return;
                _FiltroPessoa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoa));
            }
        }

        /// <summary>
        /// Passed straight to Listar. Null means no status value is sent.
        /// </summary>
        private StatusCheque? _FiltroStatus;
        public StatusCheque? FiltroStatus {
            get => _FiltroStatus;
            set {
                if (Equals(_FiltroStatus, value))
                    return;
                _FiltroStatus = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus));
            }
        }

        /// <summary>
        /// The date filters come in I/F pairs. PesquisarCommand sends each start as its .Date,
        /// which drops the time part. Each end is extended to the last tick of its day. Either side
        /// may be null on its own.
        /// </summary>
        private DateTime? _FiltroLancamentoDataI;
        public DateTime? FiltroLancamentoDataI {
            get => _FiltroLancamentoDataI;
            set {
                if (Equals(_FiltroLancamentoDataI, value))
                    return;
                _FiltroLancamentoDataI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroLancamentoDataI));
            }
        }
        /// <summary>
        /// Example: an end value of 15:00 on some day becomes .Date, which is 00:00 of that day.
        /// AddDays(1) moves it to 00:00 of the next day. AddTicks(-1) brings it back to
        /// 23:59:59.9999999 of the same day.
        /// </summary>
        private DateTime? _FiltroLancamentoDataF;
        public DateTime? FiltroLancamentoDataF {
            get => _FiltroLancamentoDataF;
            set {
                if (Equals(_FiltroLancamentoDataF, value))
                    return;
                _FiltroLancamentoDataF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroLancamentoDataF));
            }
        }

        private DateTime? _FiltroDataChequeI;
        public DateTime? FiltroDataChequeI {
            get => _FiltroDataChequeI;
            set {
                if (Equals(_FiltroDataChequeI, value))
                    return;
                _FiltroDataChequeI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataChequeI));
            }
        }
        private DateTime? _FiltroDataChequeF;
        public DateTime? FiltroDataChequeF {
            get => _FiltroDataChequeF;
            set {
                if (Equals(_FiltroDataChequeF, value))
                    return;
                _FiltroDataChequeF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataChequeF));
            }
        }

        private DateTime? _FiltroVencimentoI;
        public DateTime? FiltroVencimentoI {
            get => _FiltroVencimentoI;
            set {
                if (Equals(_FiltroVencimentoI, value))
                    return;
                _FiltroVencimentoI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroVencimentoI));
            }
        }
        private DateTime? _FiltroVencimentoF;
        public DateTime? FiltroVencimentoF {
            get => _FiltroVencimentoF;
            set {
                if (Equals(_FiltroVencimentoF, value))
                    return;
                _FiltroVencimentoF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroVencimentoF));
            }
        }

        /// <summary>
        /// Same I/F handling as the other date pairs. The time part typed into these properties is
        /// discarded by PesquisarCommand before querying.
        /// </summary>
        private DateTime? _FiltroDataHoraBaixaI;

        public DateTime? FiltroDataHoraBaixaI {
            get => _FiltroDataHoraBaixaI;
            set {
                if (Equals(_FiltroDataHoraBaixaI, value))
                    return;
                _FiltroDataHoraBaixaI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataHoraBaixaI));
            }
        }
        private DateTime? _FiltroDataHoraBaixaF;

        public DateTime? FiltroDataHoraBaixaF {
            get => _FiltroDataHoraBaixaF;
            set {
                if (Equals(_FiltroDataHoraBaixaF, value))
                    return;
                _FiltroDataHoraBaixaF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataHoraBaixaF));
            }
        }

        /// <summary>
        /// Same I/F handling: the start is sent at midnight, and the end is sent at the last tick
        /// of its day.
        /// </summary>
        private DateTime? _FiltroDataHoraCompensadoI;
        public DateTime? FiltroDataHoraCompensadoI {
            get => _FiltroDataHoraCompensadoI;
            set {
                if (Equals(_FiltroDataHoraCompensadoI, value))
                    return;
                _FiltroDataHoraCompensadoI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataHoraCompensadoI));
            }
        }
        private DateTime? _FiltroDataHoraCompensadoF;
        public DateTime? FiltroDataHoraCompensadoF {
            get => _FiltroDataHoraCompensadoF;
            set {
                if (Equals(_FiltroDataHoraCompensadoF, value))
                    return;
                _FiltroDataHoraCompensadoF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataHoraCompensadoF));
            }
        }

        /// <summary>
        /// Text filters compare with StringComparison.Ordinal, so a change in letter case alone
        /// still counts as a change and notifies. PesquisarCommand replaces any value for which
        /// Funcoes.IsNull is true with null before querying.
        /// </summary>
        private String _FiltroTitularNome;
        public String FiltroTitularNome {
            get => _FiltroTitularNome;
            set {
                if (String.Equals(_FiltroTitularNome, value, StringComparison.Ordinal))
                    return;
                _FiltroTitularNome = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroTitularNome));
            }
        }
        private String _FiltroTitularCnpj;
        public String FiltroTitularCnpj {
            get => _FiltroTitularCnpj;
            set {
                if (String.Equals(_FiltroTitularCnpj, value, StringComparison.Ordinal))
                    return;
                _FiltroTitularCnpj = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroTitularCnpj));
            }
        }
        private String _FiltroBanco;
        public String FiltroBanco {
            get => _FiltroBanco;
            set {
                if (String.Equals(_FiltroBanco, value, StringComparison.Ordinal))
                    return;
                _FiltroBanco = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroBanco));
            }
        }
        private String _FiltroAgencia;
        public String FiltroAgencia {
            get => _FiltroAgencia;
            set {
                if (String.Equals(_FiltroAgencia, value, StringComparison.Ordinal))
                    return;
                _FiltroAgencia = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroAgencia));
            }
        }
        private String _FiltroConta;
        public String FiltroConta {
            get => _FiltroConta;
            set {
                if (String.Equals(_FiltroConta, value, StringComparison.Ordinal))
                    return;
                _FiltroConta = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroConta));
            }
        }
        private String _FiltroNumeroCheque;
        public String FiltroNumeroCheque {
            get => _FiltroNumeroCheque;
            set {
                if (String.Equals(_FiltroNumeroCheque, value, StringComparison.Ordinal))
                    return;
                _FiltroNumeroCheque = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroNumeroCheque));
            }
        }
        private String _FiltroObservacao;
        public String FiltroObservacao {
            get => _FiltroObservacao;
            set {
                if (String.Equals(_FiltroObservacao, value, StringComparison.Ordinal))
                    return;
                _FiltroObservacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroObservacao));
            }
        }

        /// <summary>
        /// Sent to the search only when it has an Id above zero, like FiltroPessoa. Otherwise null
        /// goes in that position.
        /// </summary>
        private Conta _FiltroCaixaLocalizacao;
        public Conta FiltroCaixaLocalizacao {
            get => _FiltroCaixaLocalizacao;
            set {
                if (Equals(_FiltroCaixaLocalizacao, value))
                    return;
                _FiltroCaixaLocalizacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroCaixaLocalizacao));
            }
        }

        /// <summary>
        /// Account used by BaixarLoteCommand as the Conta of every movement it builds. It must be
        /// set before that command runs. Nothing else in this class reads it.
        /// </summary>
        private Conta _ContaBaixaLote;
        public Conta ContaBaixaLote {
            get => _ContaBaixaLote;
            set {
                if (Equals(_ContaBaixaLote, value))
                    return;
                _ContaBaixaLote = value;
                Lorlaren_NotifyPropertyChanged(nameof(ContaBaixaLote));
            }
        }

        /// <summary>
        /// The cheque that SalvarCommand, ExcluirCommand, BaixarCommand, DevolverCommand,
        /// InutilizarChequeCommand and both Estornar commands act on. Assigning the same instance
        /// again raises no notification, because object.Equals returns true for one reference.
        /// </summary>
        private Cheque _ChequeSelecionado;
        public Cheque ChequeSelecionado {
            get => _ChequeSelecionado;
            set {
                if (Equals(_ChequeSelecionado, value))
                    return;
                _ChequeSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(ChequeSelecionado));
            }
        }






        /// <summary>
        /// PesquisarCommand replaces this list as a whole. Only a new list raises a notification,
        /// because changes made inside the same List&lt;T&gt; instance are not reported.
        /// </summary>
        private List<Cheque> _Cheques;
        public List<Cheque> Cheques {
            get => _Cheques;
            set {
                if (Equals(_Cheques, value))
                    return;
                _Cheques = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cheques));
            }
        }




        /// <summary>
        /// The Permite* flags read IsBusy, which the commands toggle. Raising all ten names here
        /// makes bound controls re-read them at the start and at the end of every command.
        /// </summary>
        private void CanExecuteAllCommands() {

            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteBaixar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteDevolver));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteEstornarBaixa));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteEstornarDevolucao));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteInutilizar));
        }


        #region Commands
        /// <summary>
        /// Each command is created lazily on first get and then reused. The same instance is later
        /// stored in ComandoExecutado, so its identity stays stable for the object's lifetime.
        /// </summary>
        private System.Windows.Input.ICommand _PesquisarCommand;
        public System.Windows.Input.ICommand PesquisarCommand {
            get {
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
            }
        }
        /// <summary>
        /// PesquisarCommand checks no access level. It only honours IsBusy and cancellation, then
        /// loads Cheques from ChequeDal.Listar using the filter properties.
        /// </summary>
        private async void PesquisarCommandExecute() {
            // Guards against re-entry. A second click while a command is running returns at once,
            // without raising any event.
            if (IsBusy)
                return;
            // IsBusy is set before Task.Run so that a call arriving before the worker starts
            // already sees it. It is set again inside the worker, where the rest of the pattern
            // begins.
            IsBusy = true;
            // The body runs on a thread-pool thread. Property notifications, Cheques assignment
            // and the Antes/Depois event handlers all run there, not on the caller's thread.
            await Task.Run(() => {
                try {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _PesquisarCommand;
                    // Raised before any data access. A handler can set ComandoCancelado to stop
                    // the command.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs the finally block below. IsBusy is cleared and
                    // DepoisExecutarComandoRaise fires, while Sucesso is not set by this method.
                    if (ComandoCancelado)
                        return;

                    // Every end date covers its whole day; text filters left blank are not applied.
                    using (var conexao = new Conexao())
                        Cheques = new ChequeDal(conexao).Listar(FiltroEmpresaAtual ? Sessao.Current.Acesso.Empresa : null, FiltroPessoa?.Id > 0 ? FiltroPessoa : null, FiltroStatus, null,
                            FiltroCaixaLocalizacao?.Id > 0 ? FiltroCaixaLocalizacao : null, Funcoes.IsNull(FiltroTitularNome) ? null : FiltroTitularNome,
                            Funcoes.IsNull(FiltroTitularCnpj) ? null : FiltroTitularCnpj, Funcoes.IsNull(FiltroBanco) ? null : FiltroBanco, Funcoes.IsNull(FiltroAgencia) ? null : FiltroAgencia,
                            Funcoes.IsNull(FiltroConta) ? null : FiltroConta, Funcoes.IsNull(FiltroNumeroCheque) ? null : FiltroNumeroCheque, Funcoes.IsNull(FiltroObservacao) ? null : FiltroObservacao,
                            FiltroLancamentoDataI?.Date, FiltroLancamentoDataF?.Date.AddDays(1).AddTicks(-1), FiltroDataChequeI?.Date, FiltroDataChequeF?.Date.AddDays(1).AddTicks(-1), FiltroVencimentoI?.Date, FiltroVencimentoF?.Date.AddDays(1).AddTicks(-1),
                            FiltroDataHoraBaixaI?.Date, FiltroDataHoraBaixaF?.Date.AddDays(1).AddTicks(-1), FiltroDataHoraCompensadoI?.Date, FiltroDataHoraCompensadoF?.Date.AddDays(1).AddTicks(-1));
                    // Reached only when Listar returned without throwing. The fourth argument of
                    // that call is always null here, and each blank text filter was replaced by
                    // null before the call.
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                } finally {
                    // Runs on success, failure and cancellation alike, so the screen always leaves
                    // the busy state and always gets the Depois event.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }


        private System.Windows.Input.ICommand _SalvarCommand;
        public System.Windows.Input.ICommand SalvarCommand {
            get {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
            }
        }
        /// <summary>
        /// Saves ChequeSelecionado. The level it requires depends on IsEditando: NivelAlterar when
        /// editing, NivelCadastrar when creating.
        /// </summary>
        private async void SalvarCommandExecute() {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() => {
                try {
                    IsBusy = true;
                    ComandoExecutado = _SalvarCommand;
                    TextoAguardar = "Aguarde, salvando...";
                    CanExecuteAllCommands();
                    // The permission is checked before the Antes event, so a user without the
                    // required level never reaches the handlers. The error text ends up in
                    // RespostaComando.
                    if ((IsEditando && !NivelAlterar) || (!IsEditando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // Validation runs before any connection is opened. A validation exception
                    // skips the transaction entirely.
                    ChequeBll.Validar(this.ChequeSelecionado);
                    // Save and commit share one transaction. If ChequeBll.Salvar throws, Commit is
                    // not reached and the exception goes to the catch block.
                    using (Conexao conn = new Conexao()) {
                        conn.StartTransaction();
                        ChequeBll.Salvar(this.ChequeSelecionado, conn);
                        conn.Commit();
                    }
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private System.Windows.Input.ICommand _ExcluirCommand;
        public System.Windows.Input.ICommand ExcluirCommand {
            get {
                return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
            }
        }
        /// <summary>
        /// Deletes by ChequeSelecionado.Id within one transaction, after checking NivelExcluir.
        /// </summary>
        private async void ExcluirCommandExecute() {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() => {
                try {
                    IsBusy = true;
                    ComandoExecutado = _ExcluirCommand;
                    TextoAguardar = "Aguarde, excluindo...";
                    CanExecuteAllCommands();
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    using (Conexao conn = new Conexao()) {
                        conn.StartTransaction();
                        // Only the Id is passed to ChequeBll.Excluir, not the selected object.
                        ChequeBll.Excluir(ChequeSelecionado.Id, conn);
                        conn.Commit();
                    }
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private System.Windows.Input.ICommand _BaixarCommand;
        public System.Windows.Input.ICommand BaixarCommand {
            get {
                return _BaixarCommand ?? (_BaixarCommand = new CommandHandler((movimentacao) => BaixarCommandExecute(movimentacao)));
            }
        }
        /// <summary>
        /// Applies Baixar to ChequeSelecionado using a movement object supplied as the command
        /// parameter.
        /// </summary>
        private async void BaixarCommandExecute(object parametroMovimentacao) {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() => {
                try {
                    IsBusy = true;
                    ComandoExecutado = _BaixarCommand;
                    TextoAguardar = "Aguarde, baixando...";
                    CanExecuteAllCommands();
                    if (!NivelBaixar)
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The parameter must be a ContaMovimentacao. Any other type throws
                    // InvalidCastException, which the catch block reports.
                    var movimentacao = (ContaMovimentacao)parametroMovimentacao;

                    // Cost-centre entries already on the movement are discarded. They are rebuilt
                    // from the cheque's own ChequeCentroCusto rows, keeping each Porcentagem.
                    movimentacao.CentrosCusto.Clear();
                    List<ChequeCentroCusto> chequeCentrosCusto;
                    // The cost centres are read on a separate, short-lived connection before the
                    // transaction opens, so the read is not part of the Baixar transaction.
                    using (var conn = new Conexao()) {
                        chequeCentrosCusto = new ChequeCentroCustoDal(conn).Listar(ChequeSelecionado, CargaBusca.Completa);
                    }
                    foreach (var cc in chequeCentrosCusto) {
                        movimentacao.CentrosCusto.Add(new ContaMovimentacaoCentroCusto() {
                            Movimentacao = movimentacao,
                            CentroCusto = cc.CentroCusto,
                            Porcentagem = cc.Porcentagem
                        });
                    }

                    // The ChequeBll.Baixar call and its commit run in their own transaction.
                    using (Conexao conn = new Conexao()) {
                        conn.StartTransaction();
                        ChequeBll.Baixar(this.ChequeSelecionado, movimentacao, conn);
                        conn.Commit();
                    }
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private System.Windows.Input.ICommand _BaixarLoteCommand;
        public System.Windows.Input.ICommand BaixarLoteCommand {
            get {
                return _BaixarLoteCommand ?? (_BaixarLoteCommand = new CommandHandler((selecionados) => BaixarLoteCommandExecute(selecionados)));
            }
        }
        /// <summary>
        /// Batch Baixar. The parameter must be a List&lt;Cheque&gt;. Each cheque is settled into
        /// ContaBaixaLote, and the list of movements created is stored in Tag on success.
        /// </summary>
        private async void BaixarLoteCommandExecute(object objSelecionados) {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() => {
                try {
                    IsBusy = true;
                    ComandoExecutado = _BaixarLoteCommand;
                    TextoAguardar = "Aguarde, baixando...";
                    CanExecuteAllCommands();
                    if (!NivelBaixar)
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    var selecionados = (List<Cheque>)objSelecionados;
                    List<ContaMovimentacao> lancamentos = new List<ContaMovimentacao>();

                    // Cheques are processed in list order. An empty list creates no movements: Tag
                    // becomes an empty list and Sucesso is set.
                    for (int i = 0; i < selecionados.Count; i++) {
                        var cheque = selecionados[i];

                        // The cheque is reloaded by Id with CargaBusca.Simples. The movement is
                        // built from the stored values, not from the copy held in the selection
                        // list.
                        using (var conn = new Conexao())
                            cheque = new ChequeDal(conn).Carregar(cheque.Id, Lorlaren.Core.Model.CargaBusca.Simples);


                        // The movement copies company, fiscal flag, chart-of-accounts entry and
                        // amount from the reloaded cheque. It is marked as reconciled. Documento
                        // and Observacao embed the cheque number, the holder name and the Id.
                        var movimentacao = new ContaMovimentacao() {
                            Conta = this.ContaBaixaLote,
                            IdEmpresa = cheque.IdEmpresa,
                            IsFiscal = cheque.IsFiscal,
                            PlanoConta = cheque.PlanoConta,
                            Valor = cheque.Valor,
                            Documento = "Cheque " + cheque.Numero,
                            IsConciliado = true,
                            Observacao = string.Format("Baixa do cheque {0} do titular {1}. Id {2}", cheque.Numero, cheque.TitularNome, cheque.Id),
                        }; 

                        // The movement is new, so clearing it has no visible effect here. Cost
                        // centres are then copied from the reloaded cheque, as in BaixarCommand.
                        movimentacao.CentrosCusto.Clear();
                        List<ChequeCentroCusto> chequeCentrosCusto;
                        using (var conn = new Conexao()) {
                            chequeCentrosCusto = new ChequeCentroCustoDal(conn).Listar(cheque, CargaBusca.Completa);
                        }
                        foreach (var cc in chequeCentrosCusto) {
                            movimentacao.CentrosCusto.Add(new ContaMovimentacaoCentroCusto() {
                                Movimentacao = movimentacao,
                                CentroCusto = cc.CentroCusto,
                                Porcentagem = cc.Porcentagem
                            });
                        }
                        // Each cheque commits in its own transaction. If a later cheque throws,
                        // the earlier ones stay committed, the loop stops, and Tag is not
                        // assigned.
                        using (Conexao conn = new Conexao()) {
                            conn.StartTransaction();
                            ChequeBll.Baixar(cheque, movimentacao, conn);
                            conn.Commit();
                        }
                        lancamentos.Add(movimentacao);
                    }
                    // Set only after every cheque succeeded. It gives the Depois event handlers
                    // the created movements, in the same order as the selection.
                    Tag = lancamentos;
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }



        private System.Windows.Input.ICommand _TransferirCommand;
        public System.Windows.Input.ICommand TransferirCommand {
            get {
                return _TransferirCommand ?? (_TransferirCommand = new CommandHandler((chequesObj, caixaDestinoObj) => TransferirCommandExecute(chequesObj, caixaDestinoObj)));
            }
        }
        /// <summary>
        /// Moves a list of cheques to another cash account. It takes the cheque list and the
        /// destination Conta as its two parameters.
        /// </summary>
        private async void TransferirCommandExecute(object chequesObj, object caixaDestinoObj) {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() => {
                try {
                    IsBusy = true;
                    ComandoExecutado = _TransferirCommand;
                    TextoAguardar = "Aguarde, transferindo...";
                    CanExecuteAllCommands();
                    // Transfer is gated by NivelBaixar. It has no level of its own in this class.
                    if (!NivelBaixar)
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The cast requires a List<Cheque>. The first item's CaixaLocalizacao becomes
                    // the origin against which all the others are checked.
                    var selecionados = (List<Cheque>)chequesObj;
                    // Valida a origem se o usuário tem a permissão, e se todos os itens possuem o mesmo caixa
                    var caixaOrigem = selecionados.FirstOrDefault().CaixaLocalizacao;
                    // Every selected cheque must share the origin's CaixaLocalizacao.Id. Example:
                    // Ids 5, 5 and 7 fail here, before any permission check on the destination.
                    if (selecionados.Exists(c => c.CaixaLocalizacao.Id != caixaOrigem.Id))
                        throw new Exception("A origem dos cheques devem ser de apenas um caixa");
                    // The user must be allowed to transfer for both the origin and the destination
                    // account. The error message names the account by Id.
                    if (!ContaPermissaoBll.PermiteTransferirCheque(caixaOrigem, Sessao.Current.Acesso.Usuario))
                        throw new Exception(string.Format("O usuário não tem permissão para transferir do/para o caixa {0}", caixaOrigem.Id));

                    // Valida o destino se o usuário tem a permissão
                    var caixaDestino = (Conta)caixaDestinoObj;
                    if (!ContaPermissaoBll.PermiteTransferirCheque(caixaDestino, Sessao.Current.Acesso.Usuario))
                        throw new Exception(string.Format("O usuário não tem permissão para transferir do/para o caixa {0}", caixaDestino.Id));

                    // Runs after both permission checks. Origin and destination with the same Id
                    // are rejected.
                    if (caixaOrigem.Id == caixaDestino.Id)
                        throw new Exception("Não é possível transferir para o mesmo caixa");

                    // Unlike the batch Baixar, all location changes share one transaction and one
                    // commit. Either every cheque moves or the commit is not reached.
                    using (Conexao conn = new Conexao()) {
                        conn.StartTransaction();

                        // Transferir todos os cheques
                        foreach (var cheque in selecionados) {
                            new ChequeDal(conn).AlterarLocalizacao(cheque.Id, caixaDestino);
                        }

                        conn.Commit();
                    }

                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }




        private System.Windows.Input.ICommand _DevolverCommand;
        public System.Windows.Input.ICommand DevolverCommand {
            get {
                return _DevolverCommand ?? (_DevolverCommand = new CommandHandler(() => DevolverCommandExecute()));
            }
        }
        /// <summary>
        /// Applies ChequeBll.Devolver to ChequeSelecionado in one transaction, after checking
        /// NivelDevolver.
        /// </summary>
        private async void DevolverCommandExecute() {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() => {
                try {
                    IsBusy = true;
                    ComandoExecutado = _DevolverCommand;
                    TextoAguardar = "Aguarde, devolvendo...";
                    CanExecuteAllCommands();
                    if (!NivelDevolver)
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    using (Conexao conn = new Conexao()) {
                        conn.StartTransaction();
                        ChequeBll.Devolver(this.ChequeSelecionado, conn);
                        conn.Commit();
                    }
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private System.Windows.Input.ICommand _InutilizarChequeCommand;
        public System.Windows.Input.ICommand InutilizarChequeCommand {
            get {
                return _InutilizarChequeCommand ?? (_InutilizarChequeCommand = new CommandHandler(() => InutilizarChequeCommandExecute()));
            }
        }
        /// <summary>
        /// Applies ChequeBll.Inutilizar to ChequeSelecionado in one transaction, after checking
        /// NivelInutilizar.
        /// </summary>
        private async void InutilizarChequeCommandExecute() {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() => {
                try {
                    IsBusy = true;
                    ComandoExecutado = _InutilizarChequeCommand;
                    TextoAguardar = "Aguarde, inutilizando...";
                    CanExecuteAllCommands();
                    if (!NivelInutilizar)
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    using (Conexao conn = new Conexao()) {
                        conn.StartTransaction();
                        ChequeBll.Inutilizar(this.ChequeSelecionado, conn);
                        conn.Commit();
                    }
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private System.Windows.Input.ICommand _EstornarBaixaCommand;
        public System.Windows.Input.ICommand EstornarBaixaCommand {
            get {
                return _EstornarBaixaCommand ?? (_EstornarBaixaCommand = new CommandHandler(() => EstornarBaixaCommandExecute()));
            }
        }
        /// <summary>
        /// Reverses a Baixar for ChequeSelecionado, passing only its Id, the connection and true to
        /// ChequeBll.EstornarBaixa.
        /// </summary>
        private async void EstornarBaixaCommandExecute() {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() => {
                try {
                    IsBusy = true;
                    ComandoExecutado = _EstornarBaixaCommand;
                    TextoAguardar = "Aguarde, estornando...";
                    CanExecuteAllCommands();
                    if (!NivelEstornarBaixa)
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    using (Conexao conn = new Conexao()) {
                        conn.StartTransaction();
                        ChequeBll.EstornarBaixa(this.ChequeSelecionado.Id, conn, true);
                        conn.Commit();
                    }
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }


        private System.Windows.Input.ICommand _EstornarDevolucaoCommand;
        public System.Windows.Input.ICommand EstornarDevolucaoCommand {
            get {
                return _EstornarDevolucaoCommand ?? (_EstornarDevolucaoCommand = new CommandHandler(() => EstornarDevolucaoCommandExecute()));
            }
        }
        /// <summary>
        /// Reverses a Devolver. ChequeBll.EstornarDevolucao receives the whole selected cheque, the
        /// connection and true, unlike EstornarBaixa, which receives only the Id.
        /// </summary>
        private async void EstornarDevolucaoCommandExecute() {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() => {
                try {
                    IsBusy = true;
                    ComandoExecutado = _EstornarDevolucaoCommand;
                    TextoAguardar = "Aguarde, estornando...";
                    CanExecuteAllCommands();
                    if (!NivelEstornarDevolucao)
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    using (Conexao conn = new Conexao()) {
                        conn.StartTransaction();
                        ChequeBll.EstornarDevolucao(this.ChequeSelecionado, conn, true);
                        conn.Commit();
                    }
                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                } finally {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }



        private System.Windows.Input.ICommand _InicializarCommand;
        public System.Windows.Input.ICommand InicializarCommand {
            get {
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((cheque) => InicializarCommandExecute(cheque)));
            }
        }
        /// <summary>
        /// Prepares ChequeSelecionado for the form. It reloads an existing cheque or starts a new
        /// one, and sets IsEditando to match. No access level is checked.
        /// </summary>
        private async void InicializarCommandExecute(object cheque) {
            if (IsBusy)
                return;
            IsBusy = true;
            await Task.Run(() => {
                try {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    var regime = (cheque as Cheque);
                    // Reset first, so a previous editing state never carries over to a new cheque.
                    IsEditando = false;
                    // Only a Cheque with Id above zero is reloaded. Null, a non-Cheque object or
                    // Id 0 skip this block, and IsEditando stays false.
                    if (regime?.Id > 0) {
                        // Reloads through ChequeDal.Carregar so the form gets the stored state,
                        // not the object passed in.
                        using (var conn = new Conexao())
                            cheque = new ChequeDal(conn).Carregar(regime.Id);
                        // IsEditando follows the reloaded cheque's Id, which turns on NivelAlterar
                        // for saving.
                        IsEditando = (cheque as Cheque).Id > 0;
                    }
                    // Resolves the final selection. A null parameter gives a new cheque for the
                    // current company. A Cheque with Id 0 is kept as passed. A Cheque with Id
                    // above zero has already been replaced by the reloaded copy.
                    this.ChequeSelecionado = ((cheque ?? new Cheque() { IdEmpresa = Sessao.Current.Acesso.Empresa.Id }) as Cheque);

                    Sucesso = true;
                } catch (Exception ex) {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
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
