/*
 * Drives the invoice list and detail screens for either receivable or payable invoices: it keeps
 * the search filters, the search result, the selected invoice and a set of permission flags, and
 * exposes commands that load, save, cancel, reactivate, discount, reverse settlements and handle
 * boletos. The flags are read from Sessao.Current once in the constructor, and most public
 * Permite* properties combine one flag with IsNotBusy. Most commands follow the same order: guard,
 * AntesExecutarComando, ComandoCancelado check, permission check, database work on a Conexao with
 * writes inside one transaction, then cleanup in finally. Bulk commands receive the invoices as a
 * List<Fatura> argument, except MarcarNaoEmitido, which reads them from Tag. The boleto commands
 * call PesquisarCommandExecute at the end to refresh the list.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Boleto;
using System.Text;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Screen logic for one FaturaTipo, fixed when the object is built. Every command runs on the
    /// thread pool and returns at once when IsBusy is set. It reports through RespostaComando,
    /// AvisosComando and Sucesso, and it raises AntesExecutarComando before the work and
    /// DepoisExecutarComando in finally.
    /// </summary>
    public class Fatura_ViewModel : Base_ViewModel
    {
        #region [ CAMPOS ]

        /// <summary>
        /// Raw per-action permission flags. They are filled only in the constructor through the
        /// private Nivel* setters and nothing in this class assigns them later, so they stay fixed
        /// for the life of the object. Bindings use the public Permite* wrappers, which also turn
        /// false while a command runs.
        /// </summary>
        private bool _nivelCadastrar;
        private bool _nivelAlterar;
        private bool _nivelCancelar;
        private bool _nivelReceber;
        private bool _nivelNegociar;
        private bool _nivelEmitirBoletoRemessa;
        private bool _nivelDesemitirBoleto;
        private bool _nivelDescontar;
        private bool _nivelEstornarDescontar;
        private bool _nivelExcluirBaixa;
        private bool _nivelImprimir;
        /// <summary>
        /// Always true on the payable screen. On the receivable screen it decides whether
        /// FiltroEmpresa may stay null (all companies) or is pinned to the session company.
        /// </summary>
        private bool _nivelOutrasEmpresas;
        /// <summary>
        /// Result of the last search. PesquisarCommandExecute replaces it with a new list each time
        /// instead of editing it in place.
        /// </summary>
        private List<Fatura> _faturas;
        /// <summary>
        /// Starts as an empty invoice of TipoFatura, so it is not null right after construction.
        /// InicializarCommand, CarregarDetalhes and ConsultarBoleto later replace it with whatever
        /// FaturaDal.Carregar returns.
        /// </summary>
        private Fatura _faturaSelecionada;
        /// <summary>
        /// The settlement that ExcluirBaixaComamnd reverses. No command checks it for null before
        /// passing it on.
        /// </summary>
        private FaturaBaixa _baixaSelecionada;
        private FaturaTipo _tipoFatura;
        private bool _editando;
        private List<Log> _logs;
        /// <summary>
        /// Holds the ContaRemessa returned by BoletoBll.GerarRemessa on the remessa path of
        /// EmitirBoletos. The API path leaves it as it was.
        /// </summary>
        private ContaRemessa _remessaGerada;
        /// <summary>
        /// Set to an empty list and a blank Dfe in the constructor, so both are non-null from the
        /// start.
        /// </summary>
        private List<Dfe> _entradaDfes;
        private Dfe _entradaDfeSelecionada;
        private decimal _total2;
        private decimal _totalGeral;
        /// <summary>
        /// Filled only by the API path of EmitirBoletos with what GerarBoletoApiAsync returns. It
        /// keeps that value after the command ends.
        /// </summary>
        private List<FaturaBoleto> _boletosGerados;
        /// <summary>
        /// True only while the API path of EmitirBoletos runs and while its DepoisExecutarComando
        /// handlers run. The last line of that command's finally resets it.
        /// </summary>
        private bool _isBoletoViaApi;
        /// <summary>
        /// Passed unchanged to FaturaDal.Listar together with the FiltroDataI/FiltroDataF range.
        /// </summary>
        private FaturaFiltroData _filtroFaturaData;
        /// <summary>
        /// Either end of the range may be null. PesquisarCommandExecute widens a null start to
        /// DateTime's default and a null end to the last day DateTime can hold.
        /// </summary>
        private DateTime? _filtroDataI;
        private DateTime? _filtroDataF;
        private decimal _saldoCreditos;
        private decimal _saldoCheques;
        private Pessoa _filtroPessoa;
        /// <summary>
        /// Like the other bool? filters below (BoletoEmitido, IsFiscal, IsDescontado, Protestados),
        /// it is handed to FaturaDal.Listar as it stands, so null reaches the query as its own
        /// value and is not turned into false.
        /// </summary>
        private bool? _filtroBaixado;
        private string _filtroDocumento;
        private Venda _filtroVenda;
        private Pessoa _filtroVendedor;
        private FormaCobranca _filtroFormaCobranca;
        private PlanoConta _filtroPlanoContas;
        private GrupoPessoa _filtroGrupoPessoa;
        private Conta _filtroContaBoleto;
        /// <summary>
        /// A null value is only possible for a user with NivelOutrasEmpresas. Otherwise the
        /// constructor pins it to the session company and InicializarCommandExecute refuses any
        /// other value.
        /// </summary>
        private int? _filtroEmpresa;
        private bool? _filtroBoletoEmitido;
        private bool? _filtroIsFiscal;
        private bool? _filtroIsDescontado;
        private bool _filtroSomenteParceiros;
        private bool? _filtroProtestados;
        private FaturaStatus _filtroFaturaStatus;
        private Dfe _filtroDfe;
        private ConhecimentoTransporte _filtroConhecimento;
        private List<FaturaAlteracaoValorBoleto> _faturasAlteracaoValorBoleto;

        #endregion

        #region [ ENUMS - NÍVEIS ACESSOS ]

        /// <summary>
        /// Se o usuário tem permissão para salvar novos registros
        /// </summary>
        private bool NivelCadastrar
        {
            get
            {
                return this._nivelCadastrar;
            }
            // Also raises the Permite* properties that depend on this flag. The same pattern is
            // used by every Nivel* setter below.
            set
            {
                // The equality guard means assigning the current value raises nothing. Because a
                // new object starts with every flag false, a denied permission raises nothing
                // here, and CanExecuteAllCommands at the end of the constructor covers that case.
                if (this._nivelCadastrar == value)
                    return;

                this._nivelCadastrar = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                // PermiteSalvar is raised as well because, when Editando is false, it reads this
                // flag through PermiteCadastrar.
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        /// <summary>
        /// Se o Usuário tem permissão para alterar registros
        /// </summary>
        private bool NivelAlterar
        {
            get
            {
                return this._nivelAlterar;
            }
            set
            {
                if (this._nivelAlterar == value)
                    return;

                this._nivelAlterar = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                // PermiteSalvar depends on this flag through PermiteAlterar whenever Editando is
                // true, so it is refreshed here too.
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        /// <summary>
        /// Se o Usuário tem permissão para cancelar registros
        /// </summary>
        private bool NivelCancelar
        {
            get
            {
                return this._nivelCancelar;
            }
            set
            {
                if (this._nivelCancelar == value)
                    return;

                this._nivelCancelar = value;

                // Both cancellation and reactivation check this one flag.
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelCancelar));
            }
        }

        /// <summary>
        /// Se o Usuário tem permissão para dar baixa nos registros
        /// </summary>
        private bool NivelReceber
        {
            get
            {
                return this._nivelReceber;
            }
            set
            {
                if (this._nivelReceber == value)
                    return;

                this._nivelReceber = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteReceber));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelReceber));
            }
        }

        /// <summary>
        /// Se o Usuário tem permissão para fazer negociações dos registros
        /// </summary>
        private bool NivelNegociar
        {
            get
            {
                return this._nivelNegociar;
            }
            set
            {
                if (this._nivelNegociar == value)
                    return;

                this._nivelNegociar = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteNegociar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelNegociar));
            }
        }

        /// <summary>
        /// Se o Usuário tem permissão para Emitir Boletos dos registros
        /// </summary>
        private bool NivelEmitirBoletoRemessa
        {
            get
            {
                return this._nivelEmitirBoletoRemessa;
            }
            set
            {
                if (this._nivelEmitirBoletoRemessa == value)
                    return;

                this._nivelEmitirBoletoRemessa = value;

                // Unlike most flags it has no Permite* wrapper, so it does not turn false while
                // IsBusy is set. CanExecuteAllCommands still raises its name after every command.
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelEmitirBoletoRemessa));
            }
        }
        /// <summary>
        /// Se o Usuário tem permissão para marcar boletos como não emitidos
        /// </summary>
        private bool NivelDesemitirBoleto
        {
            get
            {
                return this._nivelDesemitirBoleto;
            }
            set
            {
                if (this._nivelDesemitirBoleto == value)
                    return;

                this._nivelDesemitirBoleto = value;

                // This flag is not in CanExecuteAllCommands, so this setter is its only source of
                // change notification.
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelDesemitirBoleto));
            }
        }


        /// <summary>
        /// Se o Usuário tem permissão para descontar os registros
        /// </summary>
        private bool NivelDescontar
        {
            get
            {
                return this._nivelDescontar;
            }
            set
            {
                if (this._nivelDescontar == value)
                    return;

                this._nivelDescontar = value;

                // Always false on the payable screen, because the constructor ANDs it with
                // IsContasReceber.
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteDescontar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelDescontar));
            }
        }

        /// <summary>
        /// Se o Usuário tem permissão para estornar o desconto dos registros
        /// </summary>
        private bool NivelEstornarDescontar
        {
            get
            {
                return this._nivelEstornarDescontar;
            }
            set
            {
                if (this._nivelEstornarDescontar == value)
                    return;

                this._nivelEstornarDescontar = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteEstornarDescontar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelEstornarDescontar));
            }
        }

        /// <summary>
        /// Se o Usuário tem permissão para excluir baixas dos registros
        /// </summary>
        private bool NivelExcluirBaixa
        {
            get
            {
                return this._nivelExcluirBaixa;
            }
            set
            {
                if (this._nivelExcluirBaixa == value)
                    return;

                this._nivelExcluirBaixa = value;

                // The payable and receivable screens each check their own access code for this
                // flag.
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluirBaixa));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelExcluirBaixa));
            }
        }


        /// <summary>
        /// Se o Usuário tem permissão para imprimir os registros
        /// </summary>
        private bool NivelImprimir
        {
            get
            {
                return this._nivelImprimir;
            }
            set
            {
                if (this._nivelImprimir == value)
                    return;

                this._nivelImprimir = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }

        /// <summary>
        /// Se o Usuário tem permissão para visualizar outras empresas
        /// </summary>
        private bool NivelOutrasEmpresas
        {
            get
            {
                return this._nivelOutrasEmpresas;
            }
            set
            {
                if (this._nivelOutrasEmpresas == value)
                    return;

                this._nivelOutrasEmpresas = value;

                // Raised together with PermiteOutrasEmpresas, which CanExecuteAllCommands also
                // refreshes after each command.
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteOutrasEmpresas));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelOutrasEmpresas));
            }
        }
        #endregion

        #region [ PROPRIEDADES DE NÍVEIS ]

        public bool PermiteCadastrar
        {
            get
            {
                // Same shape as the other Permite* getters: the stored flag must be true and no
                // command may be running, so every bound control goes inactive while IsBusy is
                // set.
                return this.IsNotBusy && this.NivelCadastrar;
            }
        }

        public bool PermiteAlterar
        {
            get
            {
                return this.IsNotBusy && this.NivelAlterar;
            }
        }

        public bool PermiteCancelar
        {
            get
            {
                return this.IsNotBusy && this.NivelCancelar;
            }
        }

        public bool PermiteReceber
        {
            get
            {
                return this.IsNotBusy && this.NivelReceber;
            }
        }

        public bool PermiteNegociar
        {
            get
            {
                return this.IsNotBusy && this.NivelNegociar;
            }
        }

        /// <summary>
        /// Needs the create permission for a new invoice and the edit permission for a loaded one.
        /// For example, a user who can only create may save a new invoice but not a loaded one.
        /// </summary>
        public bool PermiteSalvar
        {
            get
            {
                // && binds tighter than ||, so this reads (PermiteCadastrar && !Editando) ||
                // (PermiteAlterar && Editando). Example: create-only user, Editando false, not
                // busy → true. The same user after loading a saved invoice (Editando true) →
                // false.
                return (this.PermiteCadastrar && !this.Editando || (this.PermiteAlterar && this.Editando));
            }
        }

        public bool PermiteDescontar
        {
            get
            {
                return this.IsNotBusy && this.NivelDescontar;
            }
        }

        public bool PermiteEstornarDescontar
        {
            get
            {
                return this.IsNotBusy && this.NivelEstornarDescontar;
            }
        }


        public bool PermiteExcluirBaixa
        {
            get
            {
                return this.IsNotBusy && this.NivelExcluirBaixa;
            }
        }

        public bool PermiteImprimir
        {
            get
            {
                return this.IsNotBusy && this.NivelImprimir;
            }
        }
        public bool PermiteOutrasEmpresas
        {
            get
            {
                return this.IsNotBusy && this.NivelOutrasEmpresas;
            }
        }

        /// <summary>
        /// Depends only on the screen type and IsNotBusy, not on any user permission.
        /// </summary>
        public bool PermiteAlterarBoleto
        {
            get { return this.IsContasReceber && this.IsNotBusy; }
        }
        #endregion

        #region [ CONSTRUTOR ]

        /// <summary>
        /// TipoFatura must be set first, because the permission lines below read IsContasReceber.
        /// Receivable and payable screens check separate access codes. The boleto and discount
        /// permissions are always false on the payable screen.
        /// </summary>
        public Fatura_ViewModel(FaturaTipo _faturaTipo)
        {
            this.TipoFatura = _faturaTipo;

            // NÍVEIS DE ACESSOS DO USUÁRIO LOGADO //

            // CADASTRAR //
            this.NivelCadastrar = Sessao.Current.PermiteAcesso(_faturaTipo == FaturaTipo.ContasReceber ? NivelAcessoBll.NivContasReceberCadastrar : NivelAcessoBll.NivContasPagarCadastrar);

            //ALTERAR //
            this.NivelAlterar = Sessao.Current.PermiteAcesso(_faturaTipo == FaturaTipo.ContasReceber ? NivelAcessoBll.NivContasReceberAlterar : NivelAcessoBll.NivContasPagarAlterar);

            // CANCELAR //
            this.NivelCancelar = Sessao.Current.PermiteAcesso(_faturaTipo == FaturaTipo.ContasReceber ? NivelAcessoBll.NivContasReceberCancelar : NivelAcessoBll.NivContasPagarCancelar);

            // RECEBER //
            this.NivelReceber = Sessao.Current.PermiteAcesso(_faturaTipo == FaturaTipo.ContasReceber ? NivelAcessoBll.NivContasReceberReceber : NivelAcessoBll.NivContasPagarPagar);

            // NEGOCIAR //
            this.NivelNegociar = Sessao.Current.PermiteAcesso(_faturaTipo == FaturaTipo.ContasReceber ? NivelAcessoBll.NivContasReceberNegociar : NivelAcessoBll.NivContasPagarNegociar);

            // IsContasReceber is already valid because TipoFatura was set first. On the payable
            // screen the && short-circuits and the session is never asked for the boleto codes.
            this.NivelEmitirBoletoRemessa = (this.IsContasReceber && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasReceberEmitirBoleto));

            this.NivelDesemitirBoleto = (this.IsContasReceber && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasReceberDesemitirBoleto));

            // DESCONTAR //
            this.NivelDescontar = this.IsContasReceber && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasReceberDescontar);

            // ESTORNAR DESCONTO //
            this.NivelEstornarDescontar = this.IsContasReceber && Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasReceberEstornarDescontar);

            // IMPRIMIR //
            this.NivelImprimir = Sessao.Current.PermiteAcesso(_faturaTipo == FaturaTipo.ContasReceber ? NivelAcessoBll.NivContasReceberImprimir : NivelAcessoBll.NivContasPagarImprimir);

            // OUTRAS EMPRESA //
            this.NivelOutrasEmpresas = _faturaTipo == FaturaTipo.ContasReceber ? Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasReceberOutrasEmpresas) : true;

            // EXCLUIR BAIXA //
            this.NivelExcluirBaixa = Sessao.Current.PermiteAcesso(this.IsContasReceber ? NivelAcessoBll.NivFaturaBaixa_ContasReceber_Excluir : NivelAcessoBll.NivFaturaBaixa_ContasPagar_Excluir);

            // Gives FaturaSelecionada an empty invoice of the screen's type, so it is not null
            // before the first command runs.
            this.FaturaSelecionada = new Fatura() { Tipo = this.TipoFatura };

            this.Faturas = new List<Fatura>();

            // A user without access to other companies has the filter fixed to the session
            // company. InicializarCommandExecute rejects any other value.
            this.FiltroEmpresa = !this.NivelOutrasEmpresas ? Sessao.Current.Acesso.Empresa.Id : (int?)null;

            this.EntradaDfes = new List<Dfe>();

            this.EntradaDfeSelecionada = new Dfe();

            // The field already defaults to null, so the setter's guard returns and this
            // assignment raises no notification.
            this.FiltroProtestados = null;

            // Re-raises every Permite* property once the Nivel* values are set, since bindings may
            // already have read them while they were false.
            this.CanExecuteAllCommands();
        }

        #endregion

        #region [ PROPRIEDADES ] 

        public List<Fatura> Faturas
        {
            get
            {
                return this._faturas;
            }
            set
            {
                // Compares references, so a new list with the same items still raises the
                // notification. Changing items inside the current list raises nothing.
                if (object.Equals(this._faturas, value))
                    return;

                this._faturas = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Faturas));
            }
        }

        /// <summary>
        /// Replaced as a whole by several commands. Changes to members of the current invoice, such
        /// as Baixas or Boleto, raise nothing through this setter.
        /// </summary>
        public Fatura FaturaSelecionada
        {
            get
            {
                return this._faturaSelecionada;
            }
            set
            {
                if (object.Equals(this._faturaSelecionada, value))
                    return;

                this._faturaSelecionada = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FaturaSelecionada));
            }
        }

        public FaturaBaixa BaixaSelecionada
        {
            get
            {
                return this._baixaSelecionada;
            }
            set
            {
                if (object.Equals(this._baixaSelecionada, value))
                    return;

                this._baixaSelecionada = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(BaixaSelecionada));
            }
        }

        public FaturaTipo TipoFatura
        {
            get
            {
                return this._tipoFatura;
            }
            // Private and set only in the constructor, so IsContasReceber and IsContasPagar never
            // change for the life of the object. That is why they need no setter of their own.
            private set
            {
                if (this._tipoFatura == value)
                    return;

                this._tipoFatura = value;

                // IsContasReceber, IsContasPagar and PermiteAlterarBoleto are all computed from
                // TipoFatura, so they are raised together with it.
                this.Lorlaren_NotifyPropertyChanged(nameof(IsContasReceber));
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarBoleto));
                this.Lorlaren_NotifyPropertyChanged(nameof(IsContasPagar));
                this.Lorlaren_NotifyPropertyChanged(nameof(TipoFatura));
            }
        }

        public bool IsContasReceber => this.TipoFatura == FaturaTipo.ContasReceber;

        public bool IsContasPagar => this.TipoFatura == FaturaTipo.ContasPagar;

        /// <summary>
        /// True when the invoice opened by InicializarCommandExecute was a saved one (Id &gt; 0).
        /// No other code in this class sets it.
        /// </summary>
        public bool Editando
        {
            get
            {
                return this._editando;
            }
            // Also raises PermiteSalvar and NotEditando, because both are derived from this value.
            private set
            {
                if (this._editando == value)
                    return;

                this._editando = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NotEditando));
                this.Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        public List<Log> Logs
        {
            get
            {
                return this._logs;
            }
            private set
            {
                if (object.Equals(this._logs, value))
                    return;

                this._logs = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Logs));
            }
        }

        public bool NotEditando => !this.Editando;

        public ContaRemessa RemessaGerada
        {
            get
            {
                return this._remessaGerada;
            }
            set
            {
                if (object.Equals(this._remessaGerada, value))
                    return;

                this._remessaGerada = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(RemessaGerada));
            }
        }

        public List<Dfe> EntradaDfes
        {
            get
            {
                return this._entradaDfes;
            }
            set
            {
                if (object.Equals(this._entradaDfes, value))
                    return;

                this._entradaDfes = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(EntradaDfes));
            }
        }

        public Dfe EntradaDfeSelecionada
        {
            get
            {
                return this._entradaDfeSelecionada;
            }
            set
            {
                if (object.Equals(this._entradaDfeSelecionada, value))
                    return;

                this._entradaDfeSelecionada = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(EntradaDfeSelecionada));
            }
        }

        public decimal Total2
        {
            get
            {
                return this._total2;
            }
            set
            {
                if (decimal.Equals(this._total2, value))
                    return;

                this._total2 = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Total2));
            }
        }

        public decimal TotalGeral
        {
            get
            {
                return this._totalGeral;
            }
            set
            {
                if (decimal.Equals(this._totalGeral, value))
                    return;

                this._totalGeral = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(TotalGeral));
            }
        }

        public List<FaturaBoleto> BoletosGerados
        {
            get
            {
                return this._boletosGerados;
            }
            set
            {
                if (object.Equals(this._boletosGerados, value))
                    return;

                this._boletosGerados = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(BoletosGerados));
            }
        }

        public bool IsBoletoViaApi
        {
            get
            {
                return this._isBoletoViaApi;
            }
            set
            {
                if (this._isBoletoViaApi == value)
                    return;

                this._isBoletoViaApi = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(IsBoletoViaApi));
            }
        }

        public FaturaFiltroData FiltroFaturaData
        {
            get
            {
                return this._filtroFaturaData;
            }
            set
            {
                if (this._filtroFaturaData == value)
                    return;

                this._filtroFaturaData = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroFaturaData));
            }
        }

        public DateTime? FiltroDataI
        {
            get
            {
                return this._filtroDataI;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the dates, so
                // choosing the same date again raises nothing.
                if (Nullable.Equals(this._filtroDataI, value))
                    return;


                this._filtroDataI = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }

        /// <summary>
        /// The time of day is dropped at search time: PesquisarCommandExecute moves this value to
        /// the last tick of its date.
        /// </summary>
        public DateTime? FiltroDataF
        {
            get
            {
                return this._filtroDataF;
            }
            set
            {
                if (Nullable.Equals(this._filtroDataF, value))
                    return;

                this._filtroDataF = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }

        public decimal SaldoCreditos
        {
            get
            {
                return this._saldoCreditos;
            }
            private set
            {
                if (decimal.Equals(this._saldoCreditos, value))
                    return;

                this._saldoCreditos = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoCreditos));
            }
        }

        public decimal SaldoCheques
        {
            get
            {
                return this._saldoCheques;
            }
            private set
            {
                if (decimal.Equals(this._saldoCheques, value))
                    return;

                this._saldoCheques = value;

                this.Lorlaren_NotifyPropertyChanged(nameof(SaldoCheques));
            }
        }

        public Pessoa FiltroPessoa
        {
            get
            {
                return this._filtroPessoa;
            }
            set
            {
                if (object.Equals(this._filtroPessoa, value))
                    return;

                this._filtroPessoa = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoa));
            }
        }

        public bool? FiltroBaixado
        {
            get
            {
                return this._filtroBaixado;
            }
            set
            {
                if (this._filtroBaixado == value)
                    return;

                this._filtroBaixado = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroBaixado));
            }
        }

        public string FiltroDocumento
        {
            get
            {
                return this._filtroDocumento;
            }
            set
            {
                // The compare is ordinal, so a change only in letter case still counts as a
                // change. At search time, text that Funcoes.IsNull accepts is sent as null.
                if (string.Equals(this._filtroDocumento, value, StringComparison.Ordinal))
                    return;

                this._filtroDocumento = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroDocumento));
            }
        }

        public Venda FiltroVenda
        {
            get
            {
                return this._filtroVenda;
            }
            set
            {
                if (object.Equals(this._filtroVenda, value))
                    return;

                this._filtroVenda = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroVenda));
            }
        }

        public Pessoa FiltroVendedor
        {
            get
            {
                return this._filtroVendedor;
            }
            set
            {
                if (object.Equals(this._filtroVendedor, value))
                    return;

                this._filtroVendedor = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroVendedor));
            }
        }

        public FormaCobranca FiltroFormaCobranca
        {
            get
            {
                return this._filtroFormaCobranca;
            }
            set
            {
                if (object.Equals(this._filtroFormaCobranca, value))
                    return;

                this._filtroFormaCobranca = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroFormaCobranca));
            }
        }

        public PlanoConta FiltroPlanoContas
        {
            get
            {
                return this._filtroPlanoContas;
            }
            set
            {
                if (object.Equals(this._filtroPlanoContas, value))
                    return;

                this._filtroPlanoContas = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroPlanoContas));
            }
        }

        public GrupoPessoa FiltroGrupoPessoa
        {
            get
            {
                return this._filtroGrupoPessoa;
            }
            set
            {
                if (object.Equals(this._filtroGrupoPessoa, value))
                    return;

                this._filtroGrupoPessoa = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroGrupoPessoa));
            }
        }

        public Conta FiltroContaBoleto
        {
            get
            {
                return this._filtroContaBoleto;
            }
            set
            {
                if (object.Equals(this._filtroContaBoleto, value))
                    return;

                this._filtroContaBoleto = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroContaBoleto));
            }
        }

        public int? FiltroEmpresa
        {
            get
            {
                return this._filtroEmpresa;
            }
            set
            {
                if (Nullable.Equals(this._filtroEmpresa, value))
                    return;

                this._filtroEmpresa = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroEmpresa));
            }
        }

        public bool? FiltroBoletoEmitido
        {
            get
            {
                return this._filtroBoletoEmitido;
            }
            set
            {
                if (this._filtroBoletoEmitido == value)
                    return;

                this._filtroBoletoEmitido = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroBoletoEmitido));
            }
        }

        public bool? FiltroIsFiscal
        {
            get
            {
                return this._filtroIsFiscal;
            }
            set
            {
                if (this._filtroIsFiscal == value)
                    return;

                this._filtroIsFiscal = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroIsFiscal));
            }
        }

        public bool? FiltroIsDescontado
        {
            get
            {
                return this._filtroIsDescontado;
            }
            set
            {
                if (this._filtroIsDescontado == value)
                    return;

                this._filtroIsDescontado = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroIsDescontado));
            }
        }

        public bool FiltroSomenteParceiros
        {
            get
            {
                return this._filtroSomenteParceiros;
            }
            set
            {
                if (this._filtroSomenteParceiros == value)
                    return;

                this._filtroSomenteParceiros = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteParceiros));
            }
        }


        public bool? FiltroProtestados
        {
            get
            {
                return this._filtroProtestados;
            }
            set
            {
                if (this._filtroProtestados == value)
                    return;

                this._filtroProtestados = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroProtestados));
            }
        }

        public FaturaStatus FiltroFaturaStatus
        {
            get
            {
                return this._filtroFaturaStatus;
            }
            set
            {
                if (this._filtroFaturaStatus == value)
                    return;

                this._filtroFaturaStatus = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroFaturaStatus));
            }
        }

        public Dfe FiltroDfe
        {
            get
            {
                return this._filtroDfe;
            }
            set
            {
                if (object.Equals(this._filtroDfe, value))
                    return;

                this._filtroDfe = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroDfe));
            }
        }

        public ConhecimentoTransporte FiltroConhecimento
        {
            get
            {
                return this._filtroConhecimento;
            }
            set
            {
                if (object.Equals(this._filtroConhecimento, value))
                    return;

                this._filtroConhecimento = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FiltroConhecimento));
            }
        }

        /// <summary>
        /// Pairs an invoice with a new boleto amount. It is plain data with auto-properties and
        /// raises no notifications of its own.
        /// </summary>
        public class FaturaAlteracaoValorBoleto
        {
            public Fatura Fatura { get; set; }
            public decimal NovoValor { get; set; }
        }

        public List<FaturaAlteracaoValorBoleto> FaturasAlteracaoValorBoleto
        {
            get
            {
                return this._faturasAlteracaoValorBoleto;
            }
            set
            {
                if (object.Equals(this._faturasAlteracaoValorBoleto, value))
                    return;

                this._faturasAlteracaoValorBoleto = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(FaturasAlteracaoValorBoleto));
            }
        }


        #endregion

        #region [ COMANDOS ]

        /// <summary>
        /// The Permite* values depend on IsNotBusy as well as on the Nivel* flags, so they must be
        /// raised again each time IsBusy changes. Every command calls this after setting IsBusy and
        /// again in finally.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            this.Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            this.Lorlaren_NotifyPropertyChanged("PermiteAlterar");
            this.Lorlaren_NotifyPropertyChanged("PermiteCancelar");
            this.Lorlaren_NotifyPropertyChanged("PermiteReceber");
            this.Lorlaren_NotifyPropertyChanged("PermiteNegociar");
            this.Lorlaren_NotifyPropertyChanged("NivelEmitirBoletoRemessa");
            this.Lorlaren_NotifyPropertyChanged("PermiteSalvar");
            this.Lorlaren_NotifyPropertyChanged("PermiteDescontar");
            this.Lorlaren_NotifyPropertyChanged("PermiteEstornarDescontar");
            // Baixas and BaixaSelecionada are raised too, so anything bound to them reads them
            // again after each command, including after ExcluirBaixa reloads the settlements.
            this.Lorlaren_NotifyPropertyChanged("Baixas");
            this.Lorlaren_NotifyPropertyChanged("BaixaSelecionada");
            this.Lorlaren_NotifyPropertyChanged("PermiteOutrasEmpresas");
        }

        #region [ INICIALIZAR ]

        /// <summary>
        /// Each command is created on the first read of its property and then cached, so the same
        /// ICommand instance is returned every time. The commands store these same fields in
        /// ComandoExecutado.
        /// </summary>
        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get
            {
                // The single command argument is passed on as the invoice to open. Null opens a
                // new invoice of TipoFatura.
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((_fatura) => this.InicializarCommandExecute(_fatura)));
            }
        }

        /// <summary>
        /// async void: the caller cannot await it and gets control back at the await below. The
        /// work inside Task.Run is wrapped in its own try, so its exceptions end up in
        /// RespostaComando.
        /// </summary>
        public async void InicializarCommandExecute(object _fatura)
        {
            // Checked and set on the calling thread before Task.Run, so a second call that arrives
            // before the pool work starts already sees IsBusy true. Every command below repeats
            // this guard.
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, inicializando...";
                    this.CanExecuteAllCommands();
                    // Set before AntesExecutarComando is raised, so handlers of that event can
                    // already see which command started.
                    base.ComandoExecutado = _InicializarCommand;


                    // Runs before AntesExecutarComandoRaise, so a user limited to one company
                    // cannot open the screen once FiltroEmpresa points at another company.
                    if (!this.NivelOutrasEmpresas && this.FiltroEmpresa != Sessao.Current.Acesso.Empresa.Id)
                        throw new ArgumentException("Usuário sem permissão para ver registros de outras empresas");

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    // Returning inside the try still runs the finally block, so IsBusy is reset
                    // and DepoisExecutarComando is raised for cancelled commands too.
                    if (ComandoCancelado)
                        return;

                    // An argument that is not a Fatura throws InvalidCastException here, and the
                    // catch turns it into RespostaComando.
                    Fatura _objFatura = (Fatura)_fatura;

                    if (_objFatura != null)
                    {
                        // A positive Id marks a saved invoice. It is reloaded with
                        // CargaBusca.Completa rather than using the passed object. Id 0 keeps the
                        // passed object as a new invoice.
                        if (_objFatura.Id > 0)
                        {
                            using (Conexao cn = new Conexao())
                            {
                                // The passed object is replaced by the fresh load, so edits made
                                // to it before the call are not kept.
                                _objFatura = new FaturaDal(cn).Carregar(_objFatura.Id, CargaBusca.Completa);
                            }
                        }

                        // Set only when an argument was passed. With a null argument Editando
                        // keeps its last value. When Carregar returns null the ?. gives false, and
                        // a new invoice of TipoFatura is used.
                        this.Editando = (_objFatura?.Id > 0);
                    }

                    // Trace: null argument → new Fatura of TipoFatura, Editando unchanged.
                    // Argument with Id 0 → that same object, Editando false. Argument with Id 5
                    // that Carregar finds → loaded invoice, Editando true.
                    this.FaturaSelecionada = _objFatura ?? new Fatura() { Tipo = TipoFatura };

                    // Nothing in this method sets Sucesso to false. On an exception only
                    // RespostaComando is written.
                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Only the message reaches the screen. The whole exception goes to
                    // Funcoes.GravarLog.
                    base.RespostaComando = ex.Message;

                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Cleared before CanExecuteAllCommands, so the refreshed Permite* values read
                    // IsNotBusy as true.
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    // Raised last, after IsBusy is false, so a handler of this event can start
                    // another command without being stopped by the IsBusy guard.
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion


        #region [ PESQUISAR ]

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                // Takes no argument. Every search criterion comes from the Filtro* properties.
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => this.PesquisarCommandExecute()));
            }
        }

        /// <summary>
        /// Public, and also called directly at the end of EmitirBoletos, ConsultarBoleto and
        /// AlterarBoletoJuros. It raises no AntesExecutarComando and has no ComandoCancelado check,
        /// so that event cannot stop a search.
        /// </summary>
        public async void PesquisarCommandExecute()
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, carregando...";
                    // Clears the previous message first, so an error from an earlier command does
                    // not appear next to the new result.
                    this.RespostaComando = null;
                    this.CanExecuteAllCommands();
                    // Date range example for the call below: if FiltroDataF holds some day at
                    // 14:00, .Date gives midnight, AddDays(1) gives the next midnight, and
                    // AddTicks(-1) gives 23:59:59.9999999 of the chosen day, so invoices from any
                    // time of that day are included.
                    base.ComandoExecutado = _PesquisarCommand;

                    // With no start date the range begins at DateTime's default value (MinValue).
                    // With no end date it runs to the last day DateTime can hold, so an empty date
                    // filter matches every date. Filters left empty are not applied. A null
                    // FiltroEmpresa is only possible when the user has NivelOutrasEmpresas.
                    // Assigns a new list every time, so the Faturas setter always raises its
                    // change notification.
                    using (var conexao = new Conexao())
                        this.Faturas = new FaturaDal(conexao).Listar(this.TipoFatura, this.FiltroEmpresa == null ? null : new Empresa { Id = this.FiltroEmpresa.Value },
                            this.FiltroFaturaStatus, this.FiltroBaixado, this.FiltroFaturaData, this.FiltroDataI ?? new DateTime(), this.FiltroDataF?.Date.AddDays(1).AddTicks(-1) ?? new DateTime(9999, 12, 31),
                            this.FiltroPessoa?.Id > 0 ? this.FiltroPessoa : null, this.FiltroGrupoPessoa?.Id > 0 ? this.FiltroGrupoPessoa : null,
                            this.FiltroFormaCobranca?.Id > 0 ? this.FiltroFormaCobranca : null, Funcoes.IsNull(this.FiltroDocumento) ? null : this.FiltroDocumento,
                            this.FiltroPlanoContas?.Id > 0 ? this.FiltroPlanoContas : null, this.FiltroBoletoEmitido, this.FiltroIsFiscal, this.FiltroIsDescontado,
                            this.FiltroVenda?.Id > 0 ? this.FiltroVenda : null, this.FiltroDfe?.Id > 0 ? this.FiltroDfe : null, this.FiltroConhecimento?.Id > 0 ? this.FiltroConhecimento : null,
                            this.FiltroVendedor?.Id > 0 ? this.FiltroVendedor : null, this.FiltroSomenteParceiros, this.FiltroProtestados,
                            this.FiltroContaBoleto?.Id > 0 ? this.FiltroContaBoleto : null);

                    // Sucesso only reports that the search ran. An empty result is still a
                    // success.
                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion


        #region [ SALVAR ]
        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => this.SalvarCommandExecute()));
            }
        }

        /// <summary>
        /// Saves FaturaSelecionada in the state the screen left it. The method may change the
        /// object itself (IdEmpresa) before validating it.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, salvando...";
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _SalvarCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Checked again here even though PermiteSalvar controls the button, because
                    // the command can be called directly. Which permission applies depends on
                    // Editando, as in PermiteSalvar.
                    if (!this.Editando && !this.NivelCadastrar)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    if (this.Editando && !this.NivelAlterar)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    // A new invoice without a company takes the logged-in company before Validar
                    // runs, so validation sees the final IdEmpresa.
                    if (this.FaturaSelecionada.IdEmpresa == 0)
                        this.FaturaSelecionada.IdEmpresa = Sessao.Current.Acesso.Empresa.Id;

                    // Validar runs before any Conexao is opened, so an invalid invoice throws
                    // without touching the database.
                    FaturaBll.Validar(this.FaturaSelecionada);

                    using (Conexao cn = new Conexao())
                    {
                        // Commit is reached only when Salvar does not throw.
                        cn.StartTransaction();

                        FaturaBll.Salvar(this.FaturaSelecionada, cn, true);

                        cn.Commit();
                    }

                    // Editando is not updated after a save, so a newly saved invoice still counts
                    // as new here until InicializarCommand opens it again.
                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });

        }
        #endregion


        #region [ CancelarFatura ]

        private ICommand _CancelarFaturasCommand;
        public ICommand CancelarFaturasCommand
        {
            get
            {
                // The single command argument is forwarded as the invoice list.
                return _CancelarFaturasCommand ?? (_CancelarFaturasCommand = new CommandHandler((faturas) => CancelarFaturasCommandExecute(faturas)));
            }
        }

        private async void CancelarFaturasCommandExecute(object faturas)
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, cancelando...";
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _CancelarFaturasCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Checked after AntesExecutarComando, so handlers of that event run even for a
                    // user who will be refused here.
                    if (!this.NivelCancelar)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    using (Conexao cn = new Conexao())
                    {

                        cn.StartTransaction();

                        // The argument must be a List<Fatura>. Anything else, including null,
                        // throws, and the catch reports it. All status changes share one
                        // transaction, and Commit is reached only when every change succeeds.
                        foreach (Fatura _fatura in ((List<Fatura>)faturas))
                            FaturaBll.AlterarStatus(_fatura.Id, FaturaStatus.Cancelado, cn);

                        cn.Commit();
                    }
                    // Neither Faturas nor FaturaSelecionada is refreshed, so the list keeps
                    // showing the old status until the next search.
                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion


        #region [ ReativarFatura ]

        private ICommand _ReativarFaturasCommand;
        public ICommand ReativarFaturasCommand
        {
            get
            {
                return _ReativarFaturasCommand ?? (_ReativarFaturasCommand = new CommandHandler((faturas) => ReativarFaturasCommandExecute(faturas)));
            }
        }

        private async void ReativarFaturasCommandExecute(object faturas)
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, reativando...";
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _ReativarFaturasCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Reactivation uses the same NivelCancelar permission as cancellation.
                    if (!this.NivelCancelar)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    using (Conexao cn = new Conexao())
                    {
                        cn.StartTransaction();

                        // Same single-transaction loop as cancellation, but it sets
                        // FaturaStatus.Ativo. A cast failure or an error on any invoice leaves
                        // Commit unreached for the whole batch.
                        foreach (Fatura _fatura in ((List<Fatura>)faturas))
                            FaturaBll.AlterarStatus(_fatura.Id, FaturaStatus.Ativo, cn);

                        cn.Commit();
                    }
                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion


        #region [ AlterarFormaCobranca ]

        private ICommand _AlterarFormaCobrancaCommand;
        public ICommand AlterarFormaCobrancaCommand
        {
            get
            {
                // Two arguments: the invoice list first, then the FormaCobranca to apply to every
                // invoice in it.
                return _AlterarFormaCobrancaCommand ?? (_AlterarFormaCobrancaCommand = new CommandHandler((faturasObj, formacobrancaObj) => AlterarFormaCobrancaCommandExecute(faturasObj, formacobrancaObj)));
            }
        }

        private async void AlterarFormaCobrancaCommandExecute(object faturasObj, object formacobrancaObj)
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, alterando...";
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _AlterarFormaCobrancaCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    if (!this.NivelAlterar)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    // The whole batch is rejected before any write if even one invoice is not
                    // Ativo or is already Baixado.
                    if (((List<Fatura>)faturasObj).Exists(f => f.Status != FaturaStatus.Ativo || f.Baixado))
                        throw new ArgumentException("Não é possível alterar uma fatura que não esteja ativa ou já esteja baixada");

                    using (Conexao cn = new Conexao())
                    {
                        cn.StartTransaction();

                        // formacobrancaObj is cast inside the loop. A non-null value that is not a
                        // FormaCobranca throws on the first invoice, inside the transaction, so
                        // Commit is not reached. A new FaturaDal is built for each invoice on the
                        // same connection.
                        foreach (Fatura _fatura in ((List<Fatura>)faturasObj))
                            new FaturaDal(cn).AlterarFormaCobranca(_fatura.Id, (FormaCobranca)formacobrancaObj);

                        cn.Commit();
                    }
                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion


        #region [ AlterarDiaVencimento ]

        private ICommand _AlterarDiaVencimentoCommand;
        public ICommand AlterarDiaVencimentoCommand
        {
            get
            {
                // Two arguments: the invoice list, then the new day. The day is spliced into text,
                // so its string form is what is used.
                return _AlterarDiaVencimentoCommand ?? (_AlterarDiaVencimentoCommand = new CommandHandler((faturasObj, dia) => AlterarDiaVencimentoCommandExecute(faturasObj, dia)));
            }
        }

        private async void AlterarDiaVencimentoCommandExecute(object faturasObj, object dia)
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, alterando...";
                    this.CanExecuteAllCommands();
                    // Records which command ran for the base class.
                    base.ComandoExecutado = _AlterarDiaVencimentoCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    if (!this.NivelAlterar)
                        throw new ArgumentException("Usuário sem permissão para executar esta ação");

                    // Same rule as AlterarFormaCobranca: the batch is rejected before the
                    // transaction starts.
                    if (((List<Fatura>)faturasObj).Exists(f => f.Status != FaturaStatus.Ativo || f.Baixado))
                        throw new ArgumentException("Não é possível alterar uma fatura que não esteja ativa ou já esteja baixada");

                    using (Conexao cn = new Conexao())
                    {
                        cn.StartTransaction();

                        foreach (Fatura _fatura in ((List<Fatura>)faturasObj))
                        {
                            // Takes the current-culture text of Vencimento, keeps characters 2 to
                            // 9 and puts dia in front, so the result is only a date when that text
                            // begins with a two-digit day. DateTime.Parse reads it back with the
                            // same culture and keeps no time of day. A day that the month lacks
                            // makes Parse throw, and Commit below is then never reached for the
                            // batch.
                            string date = _fatura.Vencimento.ToString();
                            // Example with text of the form dd/MM/yyyy hh:mm:ss: the tail is
                            // "/MM/yyyy", and dia 5 gives "5/MM/yyyy", which Parse reads as day 5
                            // of the same month and year.
                            string tail = date.Substring(2, 8);
                            date = $"{dia}{tail}";

                            // The invoice objects in the passed list are changed in memory as
                            // well, so the caller's list already shows the new date before any
                            // search.
                            _fatura.Vencimento = DateTime.Parse(date);
                            new FaturaDal(cn).AlterarDiaVencimento(_fatura.Id, _fatura.Vencimento);
                        }

                        cn.Commit();
                    }
                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region [ CarregarDetalhes ]

        private ICommand _CarregarDetalhesCommand;
        public ICommand CarregarDetalhesCommand
        {
            get
            {
                return _CarregarDetalhesCommand ?? (_CarregarDetalhesCommand = new CommandHandler(() => this.CarregarDetalhesCommandExecute()));
            }
        }

        private async void CarregarDetalhesCommandExecute()
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, carregando...";
                    // Cleared to an empty string here, while PesquisarCommandExecute clears it to
                    // null.
                    this.RespostaComando = string.Empty;
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _CarregarDetalhesCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Payable invoices are always reloaded, even when Id is 0. Receivable invoices
                    // are reloaded only when Id > 0, so a new unsaved receivable keeps what was
                    // typed in.
                    if (this.IsContasPagar)
                    {
                        using (Conexao conexao = new Conexao())
                        {
                            // Carregar can return null, for example for Id 0. The ?. test below
                            // then skips loading settlements and negotiations.
                            this.FaturaSelecionada = new FaturaDal(conexao).Carregar(this.FaturaSelecionada.Id, CargaBusca.Completa);
                        }
                    }
                    else
                    {
                        if (this.FaturaSelecionada.Id > 0)
                        {
                            using (Conexao conexao = new Conexao())
                            {
                                this.FaturaSelecionada = new FaturaDal(conexao).Carregar(this.FaturaSelecionada.Id, CargaBusca.Completa);
                            }
                        }
                    }

                    // The details also list the invoice's settlements and negotiations.
                    if (this.FaturaSelecionada?.Id > 0)
                    {
                        using (Conexao conexao = new Conexao())
                        {
                            // Settlements are loaded with CargaBusca.Grade and negotiations with
                            // CargaBusca.Completa, both on one connection.
                            this.FaturaSelecionada.Baixas = new FaturaBaixaDal(conexao).Listar(this.FaturaSelecionada, null, null, null, null, null, null, null, CargaBusca.Grade);
                            this.FaturaSelecionada.Negociacoes = new NegociacaoFaturaDal(conexao).Listar(null, this.FaturaSelecionada, null, CargaBusca.Completa);
                        }
                    }

                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;

                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion


        #region [ Descontar ]

        private ICommand _DescontarFaturasCommand;
        public ICommand DescontarFaturasCommand
        {
            get
            {
                return _DescontarFaturasCommand ?? (_DescontarFaturasCommand = new CommandHandler((faturas) => DescontarFaturasCommandExecute(faturas)));
            }
        }

        private async void DescontarFaturasCommandExecute(object faturas)
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, descontando...";
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _DescontarFaturasCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // On the payable screen NivelDescontar is always false, so this throws there
                    // whatever the user's access codes are.
                    if (!this.NivelDescontar)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    using (Conexao cn = new Conexao())
                    {
                        cn.StartTransaction();

                        // Marks each invoice as discounted inside one transaction. A failure on
                        // any invoice leaves Commit unreached for the whole batch.
                        foreach (Fatura _fatura in ((List<Fatura>)faturas))
                            FaturaBll.AlterarDescontado(_fatura.Id, true, cn);

                        cn.Commit();
                    }
                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region [ EstornarDescontar ]

        private ICommand _EstornarDescontarFaturasCommand;
        public ICommand EstornarDescontarFaturasCommand
        {
            get
            {
                return _EstornarDescontarFaturasCommand ?? (_EstornarDescontarFaturasCommand = new CommandHandler((faturas) => EstornarDescontarFaturasCommandExecute(faturas)));
            }
        }

        private async void EstornarDescontarFaturasCommandExecute(object faturas)
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, desfazendo...";
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _EstornarDescontarFaturasCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    if (!this.NivelEstornarDescontar)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    using (Conexao cn = new Conexao())
                    {
                        cn.StartTransaction();

                        // Mirror of Descontar: the same call with false, under the separate
                        // NivelEstornarDescontar permission.
                        foreach (Fatura _fatura in ((List<Fatura>)faturas))
                            FaturaBll.AlterarDescontado(_fatura.Id, false, cn);

                        cn.Commit();
                    }
                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region [ ExcluirBaixa ]

        private ICommand _ExcluirBaixaComamnd;
        public ICommand ExcluirBaixaComamnd
        {
            get
            {
                // The command argument is ignored. The settlement to reverse comes from
                // BaixaSelecionada.
                return _ExcluirBaixaComamnd ?? (_ExcluirBaixaComamnd = new CommandHandler((faturas) => this.ExcluirBaixaComamndExecute()));
            }
        }

        private async void ExcluirBaixaComamndExecute()
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, estornando...";
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _ExcluirBaixaComamnd;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // A null BaixaSelecionada is passed to Estornar unchanged. Whatever Estornar
                    // throws is reported through RespostaComando.
                    if (!this.NivelExcluirBaixa)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    using (Conexao cn = new Conexao())
                    {
                        cn.StartTransaction();
                        // Estornar receives the open connection, so its writes belong to this
                        // transaction and are committed together on the next line.
                        FaturaBaixaBll.Estornar(this.BaixaSelecionada, cn);
                        cn.Commit();
                    }

                    // The payments are reloaded on a new connection after Commit, so the list
                    // reflects the reversal. An exception in Estornar skips both the Commit and
                    // this reload.
                    using (Conexao cn = new Conexao()) {
                        this.FaturaSelecionada.Baixas = new FaturaBaixaDal(cn).Listar(this.FaturaSelecionada, null, null, null, null, null, null, null, CargaBusca.Grade);
                    }

                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region [ EmitirBoletos ]

        private ICommand _EmitirBoletosCommand;

        public ICommand EmitirBoletosCommand
        {
            get
            {
                // Two arguments: the bank Conta first, then the invoice list.
                return _EmitirBoletosCommand ?? (_EmitirBoletosCommand = new CommandHandler((conta, faturas) => EmitirBoletosCommandExecute(conta, faturas)));
            }
        }

        private async void EmitirBoletosCommandExecute(object conta, object faturas)
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            // The lambda is async. Task.Run unwraps the task it returns, so the outer await also
            // waits for the API call to finish.
            await Task.Run(async () =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, gerando arquivos...";
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _EmitirBoletosCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // A conta that is not a Conta skips both paths, and the command still ends
                    // with Sucesso = true.
                    if (conta is Conta _conta)
                    {
                        // Remessa accounts need the screen-level NivelEmitirBoletoRemessa. API
                        // accounts are checked per account and user through ContaPermissaoBll
                        // instead.
                        if (!_conta.IsBoletoViaApi)
                        {
                            if (!this.NivelEmitirBoletoRemessa)
                                throw new Exception("Usuário sem permissão para executar esta ação");

                            if (!this.NivelEmitirBoletoRemessa)
                                throw new Exception($"Usuário sem permissão gerar remessa bancária na conta #{_conta.Id}");

                            using (Conexao cn = new Conexao())
                            {
                                cn.StartTransaction();

                                // The remessa is created and committed as one unit for all
                                // invoices passed in. The argument is cast with as, so a value
                                // that is not a List<Fatura> reaches GerarRemessa as null.
                                this.RemessaGerada = BoletoBll
                                    .GerarRemessa(_conta, faturas as List<Fatura>, cn);

                                cn.Commit();
                            }
                        }
                        else
                        {
                            if (!ContaPermissaoBll.PermiteGerarBoletoApi(_conta, Sessao.Current.Acesso.Usuario))
                                throw new Exception($"Usuário sem permissão gerar boleto via API na conta #{_conta.Id}");

                            // Set before the API call so that IsBoletoViaApi is already true when
                            // the result is reported. The finally block clears it after the
                            // refresh has been started.
                            this.IsBoletoViaApi = true;

                            // The two paths are exclusive: this path leaves RemessaGerada
                            // untouched, and the remessa path leaves BoletosGerados untouched.
                            this.BoletosGerados = await BoletoApiBll.GerarBoletoApiAsync(_conta, faturas as List<Fatura>);
                        }
                    }

                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    // DepoisExecutarComandoRaise fires before IsBoletoViaApi is reset, so its
                    // handlers can still tell whether the API path ran and read BoletosGerados.
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                    // Runs after IsBusy is cleared, or PesquisarCommandExecute would return at its
                    // IsBusy guard. It is async void and not awaited, so the next line runs while
                    // the search is still going.
                    this.PesquisarCommandExecute();
                    this.IsBoletoViaApi = false;
                }
            });
        }

        #endregion

        #region [ MARCAR COMO NÃO EMITIDOS ]

        private ICommand _MarcarNaoEmitidoCommand;
        public ICommand MarcarNaoEmitidoCommand
        {
            get
            {
                // Takes no argument. The invoices come from Tag.
                return _MarcarNaoEmitidoCommand ?? (_MarcarNaoEmitidoCommand = new CommandHandler(() => this.MarcarNaoEmitidoCommandExecute()));
            }
        }

        private async void MarcarNaoEmitidoCommandExecute()
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _MarcarNaoEmitidoCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    if (!this.NivelDesemitirBoleto)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    // Collects one line for each boleto that is skipped. The lines become the
                    // warning after Commit.
                    StringBuilder _sb = new StringBuilder();

                    using (Conexao cn = new Conexao())
                    {
                        cn.StartTransaction();

                        // Works on the items in Tag, not on Faturas. Tag must hold an
                        // IEnumerable<Fatura>, or the cast throws and nothing is changed.
                        foreach (Fatura _fatura in (IEnumerable<Fatura>)this.Tag)
                            if (_fatura.BoletoEmitido)
                            {
                                // Only invoices with BoletoEmitido are handled, and the others are
                                // passed over without a warning line. Each boleto is reloaded
                                // inside the transaction, so the ContaApi test below sees what is
                                // stored for that invoice.
                                _fatura.Boleto = new FaturaBoletoDal(cn).Carregar(_fatura);

                                // A boleto that has a ContaApi is left alone and listed in the
                                // warning. Only remessa boletos go back to not emitted and
                                // BoletoStatus.Emitido, and their stored Arquivo is cleared.
                                if (_fatura.Boleto.ContaApi != null)
                                    _sb.AppendLine($"Fatura #{_fatura.Id} - O boleto não foi gerado via remessa.");
                                else
                                {
                                    new FaturaDal(cn).EmitirBoleto(_fatura.Id, false);

                                    new FaturaDal(cn).AlterarStatusBoleto(_fatura.Id, BoletoStatus.Emitido);

                                    _fatura.Boleto.Arquivo = null;
                                    new FaturaBoletoDal(cn).Salvar(_fatura.Boleto);
                                }
                            }

                        // One Commit covers every boleto reset in the loop. An exception on any
                        // invoice leaves Commit unreached and sets no warning.
                        cn.Commit();
                    }

                    // The warning is set only when at least one boleto was skipped. The others
                    // have been committed by this point.
                    if (Funcoes.IsNotNull(_sb.ToString()))
                    {
                        // A header line followed by one line for each skipped invoice. For
                        // example, two skipped boletos give three lines of warning.
                        base.AvisosComando = $"O seguintes boletos não podem ser marcados como NÃO emitidos:" + Environment.NewLine;
                        base.AvisosComando += _sb.ToString();
                    }

                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        #endregion

        #region [ CONSULTAR BOLETO ]
        private ICommand _ConsultarBoletoComamnd;
        /// <summary>
        /// Comando para consultar o status de um boleto na API, atualizar o nosso número caso tenha recebido
        /// e atualizar o nosso número no sistema, se necessário. 
        /// </summary>
        public ICommand ConsultarBoletoComamnd
        {
            get
            {
                // The command argument is ignored. The query always targets FaturaSelecionada.
                return _ConsultarBoletoComamnd ?? (_ConsultarBoletoComamnd = new CommandHandler((faturas) => this.ConsultarBoletoComamndExecute()));
            }
        }

        private async void ConsultarBoletoComamndExecute()
        {
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            // As in EmitirBoletos, the lambda is async, and the outer await covers the API query
            // too.
            await Task.Run(async () =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, consultando...";
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _ConsultarBoletoComamnd;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Requires a saved invoice with BoletoEmitido. Loading the boleto can still
                    // return null, and that is checked again below.
                    if (!(this.FaturaSelecionada?.Id > 0))
                        throw new ArgumentException("Selecione uma fatura para continuar");

                    // BoletoEmitido is read from the in-memory invoice. The boleto load below
                    // checks what is stored for it as well.
                    if (!this.FaturaSelecionada.BoletoEmitido)
                        throw new ArgumentException("A fatura selecionada não possui boleto vinculado");

                    // The checks use a short connection that is closed before the network call, so
                    // no connection is held open while waiting on the bank API.
                    using (Conexao cn = new Conexao())
                    {
                        // The loaded boleto is attached to the selected invoice in memory, and
                        // this same object is what the API query receives below.
                        this.FaturaSelecionada.Boleto = new FaturaBoletoDal(cn).Carregar(this.FaturaSelecionada);

                        if (this.FaturaSelecionada.Boleto == null)
                            throw new ArgumentException("A fatura selecionada não possui boleto vinculado");

                        // Only boletos created through an API account can be queried. Remessa
                        // boletos stop here.
                        if (!(this.FaturaSelecionada.Boleto.ContaApi?.Id > 0))
                            throw new ArgumentException("A conta bancária vinculada ao boleto deve estar com a Forma de Emissão de Boleto como \"API\" para realizar a consulta");

                        // The permission is checked per account and user on the same short
                        // connection, before any network call.
                        if (!ContaPermissaoBll.PermiteConsultarBoletoApi(
                            this.FaturaSelecionada.Boleto.ContaApi,
                            Sessao.Current.Acesso.Usuario,
                            cn))
                            throw new ArgumentException($"Usuário sem permissão para consultar boleto na conta #{this.FaturaSelecionada.Boleto.ContaApi.Id}");
                    }

                    using (Conexao conexao = new Conexao())
                    {
                        // The connection opened above is not passed to the API query. It is used
                        // only by the two reloads that follow.
                        var avisos = await BoletoApiBll.ConsultarNossoNumeroAsync(this.FaturaSelecionada.Boleto.ContaApi, this.FaturaSelecionada.Boleto);

                        // Messages from the query go to AvisosComando, not RespostaComando, so
                        // they are shown as warnings while Sucesso can still be true.
                        if (Funcoes.IsNotNull(avisos))
                            this.AvisosComando = avisos;

                        // Reloads the invoice and its boleto after the query so the screen shows
                        // what ConsultarNossoNumeroAsync wrote. Boleto.Fatura is linked back by
                        // hand because the two are loaded separately.
                        this.FaturaSelecionada = new FaturaDal(conexao).Carregar(this.FaturaSelecionada.Id, CargaBusca.Simples);

                        this.FaturaSelecionada.Boleto = new FaturaBoletoDal(conexao).Carregar(this.FaturaSelecionada);
                        this.FaturaSelecionada.Boleto.Fatura = this.FaturaSelecionada;
                    }

                    base.Sucesso = true;
                }
                catch (Exception ex)
                {
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());

                    // Only on success: the boleto just reloaded is saved on a fresh connection and
                    // the list is searched again. This runs after DepoisExecutarComandoRaise, so
                    // handlers of that event see the reloaded data before it is saved.
                    if (base.Sucesso)
                    {
                        using (Conexao cn = new Conexao())
                        {
                            // Saved on its own connection, without StartTransaction, before the
                            // list is searched again.
                            new FaturaBoletoDal(cn).Salvar(this.FaturaSelecionada.Boleto);
                        }

                        this.PesquisarCommandExecute();
                    }
                }
            });

        }
        #endregion

        #region [ ALTERAR JUROS DO BOLETO (TAXA/MÊS) ]
 
        private ICommand _AlterarBoletoJurosCommand;

        public ICommand AlterarBoletoJurosCommand
        {
            get
            {
                // Two arguments: the monthly rate first, then the invoice list.
                return _AlterarBoletoJurosCommand ?? (_AlterarBoletoJurosCommand = new CommandHandler((taxajurosmes, faturas) => AlterarBoletoJurosCommandExecute(taxajurosmes, faturas)));
            }
        }

        private async void AlterarBoletoJurosCommandExecute(object taxajurosmes, object faturas)
        {
            if (this.IsBusy)
                return;

            await Task.Run(async () =>
            {
                // The counters live outside the try so the finally block can still read
                // totalSucesso when the loop ends early with an exception.
                var erros = new List<string>();
                int totalProcessados = 0,
                    totalSucesso = 0,
                    totalErros = 0;

                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, alterando juros do boleto...";
                    this.CanExecuteAllCommands();
                    base.ComandoExecutado = _AlterarBoletoJurosCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // A direct cast. A value that is not a List<Fatura> throws
                    // InvalidCastException into the outer catch. Null passes the cast and is
                    // rejected by the Count check.
                    var selecionados = (List<Fatura>)faturas;

                    // The account comes from the list filter, not from each boleto, so every
                    // selected invoice is sent to the bank through that one account.
                    if (!(this.FiltroContaBoleto?.Id > 0))
                        throw new ArgumentException("Para alterar o boleto, selecione uma conta de boleto (Emissão via API) ao filtro de listagem");

                    // selecionados?.Count > 0 is false both for null and for an empty list, so
                    // both get this message.
                    if (!(selecionados?.Count > 0))
                        throw new ArgumentException("Selecione ao menos uma fatura para alterar");

                    // Besides the permission check below, the account must emit by API and belong
                    // to bank number 756.
                    if (this.FiltroContaBoleto.FormaEmissaoBoleto != FormaEmissaoBoleto.Api)
                        throw new ArgumentException("Alteração de boleto disponível apenas para emissão via API");

                    if (this.FiltroContaBoleto.BancoNumero != 756)
                        throw new ArgumentException("Alteração de boleto disponível apenas para banco Sicoob (756)");

                    // Uses its own short connection, which is closed before the rate is parsed and
                    // before any bank call.
                    using (Conexao cn = new Conexao())
                    {
                        if (!ContaPermissaoBll.PermiteAlterarBoletoApi(this.FiltroContaBoleto, Sessao.Current.Acesso.Usuario, cn))
                            throw new ArgumentException($"Usuário sem permissão para alterar boleto na conta #{this.FiltroContaBoleto.Id} - Numero {this.FiltroContaBoleto.ContaNumero}");

                    }

                    // Convert.ToDecimal on a null object gives 0, so a missing rate is caught by
                    // the check below. A string is read with the current culture.
                    decimal jurosMes = Convert.ToDecimal(taxajurosmes);

                    // Zero and negative rates are rejected before any invoice is touched, so the
                    // counters stay at 0 and no search runs afterwards.
                    if (jurosMes <= 0)
                        throw new ArgumentException("O valor do juros deve ser maior que zero");

                    Conta contaapi;
                    using (Conexao cn = new Conexao())
                    {
                        // The account is loaded fully (Formulario) because the bank call needs
                        // more than the filter object holds. A null result is reported below
                        // instead of failing later inside the loop.
                        contaapi = new ContaDal(cn).Carregar(this.FiltroContaBoleto.Id, CargaBusca.Completa);
                    }

                    if (contaapi == null)
                        throw new ArgumentException($"Conta bancária #{this.FiltroContaBoleto.Id} não encontrada");

                    // idx and totalProcessados move together. Both count every invoice the loop
                    // reaches, including the ones skipped with an error.
                    int idx = 0;
                    foreach (var fatura in selecionados)
                    {
                        totalProcessados++;
                        idx++;

                        // Each invoice has its own try, so one failure is recorded in erros and
                        // the loop goes on to the next one. Nothing here is rolled back, and
                        // invoices already changed at the bank stay changed.
                        try
                        {

                            // Shows progress such as "3 de 10". idx counts every invoice,
                            // including the ones skipped below.
                            this.TextoAguardar = $"Aguarde, alterando valor do boleto... {idx} de {selecionados.Count}";

                            // Worked example for the amounts computed below: 3% a month gives a
                            // daily rate of 3/100/30 = 0.001, and an open amount of 1500.00 gives
                            // 1.5000 a day after rounding to four places.
                            FaturaBoleto boleto = null;
                            using (Conexao cn = new Conexao())
                            {
                                // One short connection per invoice, closed before the bank call,
                                // so no connection stays open while waiting on the network.
                                boleto = new FaturaBoletoDal(cn).Carregar(fatura);
                            }

                            // A missing boleto or an empty Documento is counted as an error and
                            // skipped without calling the bank.
                            if (boleto == null)
                            {
                                erros.Add($"Fatura {fatura.Id}: Não possui boleto vinculado");
                                totalErros++;
                                continue;
                            }

                            if (string.IsNullOrWhiteSpace(boleto.Documento))
                            {
                                erros.Add($"Fatura {fatura.Id}: Boleto sem nosso número");
                                totalErros++;
                                continue;
                            }

                            // Taxa diária: taxa mensal / 100 / 30
                            decimal valorJuros = (jurosMes / 100) / 30;

                            // Juros = ValorAberto * Taxa/100/30
                            decimal valorJurosReais = Math.Round(fatura.ValorAberto * valorJuros, 4);

                            // Catches rates that round to zero for small open amounts. For
                            // example, 1% a month on 0.01 gives about 0.0000033, which rounds to
                            // 0.0000.
                            if (valorJurosReais <= 0)
                            {
                                // The message uses N2, so an amount that rounded to zero at four
                                // places prints as zero with the culture's decimal separator.
                                erros.Add($"Fatura {fatura.Id}: Valor calculado de juros inválido (R$ {valorJurosReais:N2})");
                                totalErros++;
                                continue;
                            }

                            // Juros começam 1 dia após o vencimento
                            bool sucesso = await BoletoApiBll.AlterarJurosBoletoAsync(contaapi, boleto, 1, fatura.Vencimento.AddDays(1), valorJurosReais);

                            // A false return is recorded as an error without an exception and is
                            // not logged. An exception thrown by the call goes to the catch below
                            // and is logged too.
                            if (sucesso)
                                totalSucesso++;
                            else
                            {
                                erros.Add($"Fatura {fatura.Id}: Alteração retornou falha");
                                totalErros++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catching here keeps the loop going. The message is added to erros
                            // with the invoice Id, so the summary shows which invoice failed.
                            erros.Add($"Fatura {fatura.Id}: {ex.Message}");
                            totalErros++;

                            Funcoes.GravarLog(ex);
                        }
                    }

                    StringBuilder sb = new StringBuilder();
                    // The summary lists the counts and the rate. jurosMes is formatted with the
                    // current culture.
                    sb.AppendLine($"Processamento concluído:");
                    sb.AppendLine($"• Total processados: {totalProcessados}");
                    sb.AppendLine($"• Sucesso: {totalSucesso}");
                    sb.AppendLine($"• Erros: {totalErros}");
                    sb.AppendLine($"• Taxa de juros aplicada: {jurosMes}% ao mês");

                    // Example: 10 invoices, 7 accepted, 2 without a boleto and 1 refused by the
                    // bank give Processados 10, Sucesso 7, Erros 3, followed by three detail
                    // lines.
                    if (erros.Count > 0)
                    {
                        sb.AppendLine();
                        sb.AppendLine($"Detalhes dos erros:");
                        foreach (var erro in erros)
                            sb.AppendLine($"  - {erro}");
                    }

                    // The summary is put in RespostaComando on success as well, so the caller
                    // shows it in both cases.
                    base.RespostaComando = sb.ToString();

                    // Considerar sucesso se pelo menos uma alteração deu certo
                    base.Sucesso = totalSucesso > 0;
                }
                catch (Exception ex)
                {
                    // Erro geral na execução do comando
                    base.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    // Set to false here explicitly, unlike the other commands, whose catch blocks
                    // leave Sucesso alone.
                    base.Sucesso = false;
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());

                    // Re-runs the search only when at least one boleto changed. IsBusy is already
                    // false here, so the IsBusy guard in PesquisarCommandExecute does not skip it.
                    if (totalSucesso > 0)
                        this.PesquisarCommandExecute();
                }
            });
        }

        #endregion

        #endregion
    }
}
