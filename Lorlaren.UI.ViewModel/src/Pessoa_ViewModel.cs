/*
 * Supplies the screen state and commands for finding, loading, editing, saving, deleting and
 * blocking people records. The constructor reads the session's access rights into private flags,
 * which feed the public Permite* properties that bound controls use. Each command body runs on a
 * background task guarded by IsBusy. It raises the before-event, which a listener can cancel, does
 * its database work, and then in finally clears IsBusy, refreshes the permission notifications and
 * raises the after-event. Outcomes reach the view only through Sucesso and RespostaComando. Saving
 * first rechecks changed CEPs, may ask for release through notifications, and then writes the
 * person with its photo, addresses, phones and supplier links in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.ConsultaPublica;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Every command here follows the same protocol from the base class: set ComandoExecutado,
    /// raise AntesExecutarComandoRaise, stop if ComandoCancelado, then report through Sucesso or
    /// RespostaComando and always raise DepoisExecutarComandoRaise.
    /// </summary>
    public class Pessoa_ViewModel : Base_ViewModel
    {
        #region Fields

        /// <summary>
        /// Permission flags are filled once in the constructor from Sessao.Current.PermiteAcesso
        /// and are never changed elsewhere in this class.
        /// </summary>
        private bool _nivelCadastrar, _nivelAlterar, _nivelVisualizar, _nivelExcluir;
        private bool _nivelImprimirFicha, _nivelBloquear, _nivelHabilitarControleParceiro;
        /// <summary>
        /// True while PessoaSelecionada was loaded with an Id above zero. It decides whether saving
        /// needs the alter or the register permission.
        /// </summary>
        private bool _editando;
        private bool _nivelImprimirCrm;
        /// <summary>
        /// Search criteria bound to the filter panel. Only PesquisarCommand reads them.
        /// </summary>
        private string _nomeFiltro, _cnpjFiltro;
        private GrupoPessoa _grupoPessoaFiltro;
        private Cidade _cidadeFiltro;
        private Pessoa _representanteFiltro, _vendedorFiltro;
        private bool _isClienteFiltro, _isFuncionarioFiltro, _isVendedorFiltro, _isFornecedorFiltro, _isTransportadoraFiltro, _isRepresentanteFiltro, _isMotoristaFiltro;
        private StatusPessoa? _statusPessoaFiltro;
        private DateTime? _dataInicialInclusaoFiltro, _dataFinalInclusaoFiltro;
        private string _telefoneFiltro;
        /// <summary>
        /// Result list of the last successful search. It is replaced as a whole, never modified in
        /// place.
        /// </summary>
        private List<Pessoa> _pessoas;
        private Pessoa _pessoaSelecionada;

        #endregion

        #region Properties

        /// <summary>
        /// Each private permission property raises notifications for the public Permite* properties
        /// computed from it, so bound controls re-read them. The equality guard suppresses
        /// notifications when the value is unchanged.
        /// </summary>
        private bool NivelCadastrar
        {
            get { return _nivelCadastrar; }
            set
            {
                if (_nivelCadastrar == value)
                    return;

                _nivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        /// <summary>
        /// Both PermiteAlterarOuVisualizar and PermiteSalvar read this flag, so both are notified.
        /// </summary>
        private bool NivelAlterar
        {
            get { return _nivelAlterar; }
            set
            {
                if (_nivelAlterar == value)
                    return;

                _nivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        /// <summary>
        /// Viewing alone is enough to enable PermiteAlterarOuVisualizar.
        /// </summary>
        private bool NivelVisualizar
        {
            get { return _nivelVisualizar; }
            set
            {
                if (_nivelVisualizar == value)
                    return;

                _nivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        private bool NivelExcluir
        {
            get { return _nivelExcluir; }
            set
            {
                if (_nivelExcluir == value)
                    return;

                _nivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        private bool NivelImprimirFicha
        {
            get { return _nivelImprimirFicha; }
            set
            {
                if (_nivelImprimirFicha == value)
                    return;

                _nivelImprimirFicha = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimirFicha));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimirFicha));
            }
        }

        /// <summary>
        /// Gates AlterarStatusCommand, which can only set the status to blocked.
        /// </summary>
        private bool NivelBloquear
        {
            get { return _nivelBloquear; }
            set
            {
                if (_nivelBloquear == value)
                    return;

                _nivelBloquear = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteBloquear));
                Lorlaren_NotifyPropertyChanged(nameof(NivelBloquear));
            }
        }

        /// <summary>
        /// HabilitaControleParceiro also depends on the selected person, so PessoaSelecionada's
        /// setter notifies it as well.
        /// </summary>
        private bool NivelHabilitarControleParceiro
        {
            get { return _nivelHabilitarControleParceiro; }
            set
            {
                if (_nivelHabilitarControleParceiro == value)
                    return;

                _nivelHabilitarControleParceiro = value;
                Lorlaren_NotifyPropertyChanged(nameof(HabilitaControleParceiro));
                Lorlaren_NotifyPropertyChanged(nameof(NivelHabilitarControleParceiro));
            }
        }

        private bool NivelImprimirCrm
        {
            get { return _nivelImprimirCrm; }
            set
            {
                if (_nivelImprimirCrm == value)
                    return;

                _nivelImprimirCrm = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimirCrm));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimirCrm));
            }
        }

        /// <summary>
        /// Changing edit mode switches which permission PermiteSalvar checks, so it is notified
        /// here.
        /// </summary>
        private bool Editando
        {
            get { return _editando; }
            set
            {
                if (_editando == value)
                    return;

                _editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        /// <summary>
        /// The public Permite* values combine a permission flag with IsNotBusy, so buttons grey out
        /// while a command runs. CanExecuteAllCommands re-raises them around each command.
        /// </summary>
        public bool PermiteCadastrar
        {
            get { return NivelCadastrar && IsNotBusy; }
        }

        public bool PermiteAlterarOuVisualizar
        {
            get { return (NivelVisualizar || NivelAlterar) && IsNotBusy; }
        }

        public bool PermiteExcluir
        {
            get { return NivelExcluir && IsNotBusy; }
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ?:, an editing session returns NivelAlterar alone,
        /// and a new record returns NivelCadastrar &amp;&amp; IsNotBusy. For example,
        /// Editando=true, NivelAlterar=true and busy gives true.
        /// </summary>
        public bool PermiteSalvar
        {
            get { return (Editando) ? NivelAlterar : NivelCadastrar && IsNotBusy; }
        }

        public bool PermiteImprimirFicha
        {
            get { return NivelImprimirFicha && IsNotBusy; }
        }

        public bool PermiteBloquear
        {
            get { return NivelBloquear && IsNotBusy; }
        }

        /// <summary>
        /// True only when not busy, a person is selected, that person is a representative or a
        /// seller, and the partner-control permission is granted. A plain customer gives false
        /// whatever the permission.
        /// </summary>
        public bool HabilitaControleParceiro
        {
            get
            {
                if (IsNotBusy && PessoaSelecionada != null)
                {
                    if (PessoaSelecionada.IsRepresentante || PessoaSelecionada.IsVendedor)
                        return NivelHabilitarControleParceiro;
                }
                return false;
            }
        }

        public bool PermiteImprimirCrm
        {
            get { return NivelImprimirCrm && IsNotBusy; }
        }

        /// <summary>
        /// Text filters compare ordinally, so changing only letter case, for example "ana" to
        /// "Ana", counts as a change and raises a notification.
        /// </summary>
        public string NomeFiltro
        {
            get { return _nomeFiltro; }
            set
            {
                if (string.Equals(_nomeFiltro, value, StringComparison.Ordinal))
                    return;

                _nomeFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeFiltro));
            }
        }

        public string CnpjFiltro
        {
            get { return _cnpjFiltro; }
            set
            {
                if (string.Equals(_cnpjFiltro, value, StringComparison.Ordinal))
                    return;

                _cnpjFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(CnpjFiltro));
            }
        }

        /// <summary>
        /// Object filters use static object.Equals, which handles null on either side before
        /// calling the instance Equals.
        /// </summary>
        public GrupoPessoa GrupoPessoaFiltro
        {
            get { return _grupoPessoaFiltro; }
            set
            {
                if (Equals(_grupoPessoaFiltro, value))
                    return;

                _grupoPessoaFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(GrupoPessoaFiltro));
            }
        }

        public Cidade CidadeFiltro
        {
            get { return _cidadeFiltro; }
            set
            {
                if (Equals(_cidadeFiltro, value))
                    return;

                _cidadeFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(CidadeFiltro));
            }
        }

        public Pessoa RepresentanteFiltro
        {
            get { return _representanteFiltro; }
            set
            {
                if (Equals(_representanteFiltro, value))
                    return;

                _representanteFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(RepresentanteFiltro));
            }
        }

        public Pessoa VendedorFiltro
        {
            get { return _vendedorFiltro; }
            set
            {
                if (Equals(_vendedorFiltro, value))
                    return;

                _vendedorFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(VendedorFiltro));
            }
        }

        public bool IsClienteFiltro
        {
            get { return _isClienteFiltro; }
            set
            {
                if (_isClienteFiltro == value)
                    return;

                _isClienteFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsClienteFiltro));
            }
        }

        public bool IsFuncionarioFiltro
        {
            get { return _isFuncionarioFiltro; }
            set
            {
                if (_isFuncionarioFiltro == value)
                    return;

                _isFuncionarioFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsFuncionarioFiltro));
            }
        }

        public bool IsVendedorFiltro
        {
            get { return _isVendedorFiltro; }
            set
            {
                if (_isVendedorFiltro == value)
                    return;

                _isVendedorFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsVendedorFiltro));
            }
        }

        public bool IsFornecedorFiltro
        {
            get { return _isFornecedorFiltro; }
            set
            {
                if (_isFornecedorFiltro == value)
                    return;

                _isFornecedorFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsFornecedorFiltro));
            }
        }

        public bool IsTransportadoraFiltro
        {
            get { return _isTransportadoraFiltro; }
            set
            {
                if (_isTransportadoraFiltro == value)
                    return;

                _isTransportadoraFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsTransportadoraFiltro));
            }
        }

        public bool IsRepresentanteFiltro
        {
            get { return _isRepresentanteFiltro; }
            set
            {
                if (_isRepresentanteFiltro == value)
                    return;

                _isRepresentanteFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsRepresentanteFiltro));
            }
        }

        public bool IsMotoristaFiltro
        {
            get { return _isMotoristaFiltro; }
            set
            {
                if (_isMotoristaFiltro == value)
                    return;

                _isMotoristaFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsMotoristaFiltro));
            }
        }

        /// <summary>
        /// Null means no status restriction is passed to the search. The constructor starts it at
        /// Ativo.
        /// </summary>
        public StatusPessoa? StatusPessoaFiltro
        {
            get { return _statusPessoaFiltro; }
            set
            {
                if (Equals(_statusPessoaFiltro, value))
                    return;

                _statusPessoaFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(StatusPessoaFiltro));
            }
        }

        /// <summary>
        /// Equals on boxed nullable dates compares values, and two nulls count as equal, so
        /// clearing an already empty date raises nothing.
        /// </summary>
        public DateTime? DataInicialInclusaoFiltro
        {
            get { return _dataInicialInclusaoFiltro; }
            set
            {
                if (Equals(_dataInicialInclusaoFiltro, value))
                    return;

                _dataInicialInclusaoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataInicialInclusaoFiltro));
            }
        }

        public DateTime? DataFinalInclusaoFiltro
        {
            get { return _dataFinalInclusaoFiltro; }
            set
            {
                if (Equals(_dataFinalInclusaoFiltro, value))
                    return;

                _dataFinalInclusaoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataFinalInclusaoFiltro));
            }
        }

        public string TelefoneFiltro
        {
            get { return _telefoneFiltro; }
            set
            {
                if (string.Equals(_telefoneFiltro, value, StringComparison.Ordinal))
                    return;

                _telefoneFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(TelefoneFiltro));
            }
        }

        /// <summary>
        /// Filled by InicializarCommand with the active companies loaded in simple form.
        /// </summary>
        public List<Empresa> Empresas { get { return _Empresas; } set { if (Object.Equals(_Empresas, value)) { return; } _Empresas = value; Lorlaren_NotifyPropertyChanged(nameof(Empresas)); } }
        private List<Empresa> _Empresas;

        public List<Pessoa> Pessoas
        {
            get { return _pessoas; }
            set
            {
                if (Equals(_pessoas, value))
                    return;

                _pessoas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Pessoas));
            }
        }

        /// <summary>
        /// Setting the selection re-raises HabilitaControleParceiro, whose result depends on the
        /// selected person's representative and seller flags.
        /// </summary>
        public Pessoa PessoaSelecionada
        {
            get { return _pessoaSelecionada; }
            set
            {
                if (Equals(_pessoaSelecionada, value))
                    return;

                _pessoaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(HabilitaControleParceiro));
                Lorlaren_NotifyPropertyChanged(nameof(PessoaSelecionada));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Permissions are read before anything else so that the Permite* properties are correct
        /// from the first binding.
        /// </summary>
        public Pessoa_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaExcluir);
            NivelImprimirFicha = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivRelAdmin_PessoaFichaCadastro);
            NivelBloquear = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaBloquear);
            NivelHabilitarControleParceiro = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivHabilitaPessoaControleParceiro);
            NivelImprimirCrm = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivCrmImprimir);
            
            // Object filters start as new, empty instances instead of null, and every person-type
            // flag starts true, so a first search covers all types with status Ativo.
            NomeFiltro = string.Empty;
            CnpjFiltro = string.Empty;
            GrupoPessoaFiltro = new GrupoPessoa();
            CidadeFiltro = new Cidade();
            RepresentanteFiltro = new Pessoa();
            VendedorFiltro = new Pessoa();
            IsClienteFiltro = true;
            IsFuncionarioFiltro = true;
            IsVendedorFiltro = true;
            IsFornecedorFiltro = true;
            IsTransportadoraFiltro = true;
            IsRepresentanteFiltro = true;
            IsMotoristaFiltro = true;
            StatusPessoaFiltro = StatusPessoa.Ativo;

            // The screen begins with a blank person that has no company, so bindings on
            // PessoaSelecionada never see null before InicializarCommand runs.
            PessoaSelecionada = new Pessoa {IdEmpresa = null };
            
            Pessoas = new List<Pessoa>();
        }

        #endregion

        /// <summary>
        /// Raises change notifications for six of the Permite* properties. It is called after
        /// IsBusy changes so that buttons bound to them re-read IsNotBusy.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof (PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof (PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof (PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof (PermiteSalvar));
            Lorlaren_NotifyPropertyChanged(nameof (PermiteBloquear));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimirFicha));
        }



        #region Commands

        #region InicializarCommand

        private ICommand _InicializarCommand;

        /// <summary>
        /// Created lazily on first access and cached, so the view always binds the same command
        /// instance. The command parameter is the person to open, or null for a blank record.
        /// </summary>
        public ICommand InicializarCommand
        {
            get { return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(pessoa => InicializarCommandExecute(pessoa))); }
        }

        /// <summary>
        /// Sets IsBusy before Task.Run so that a second click cannot pass the IsBusy check while
        /// the background task is still starting.
        /// </summary>
        private async void InicializarCommandExecute(object pessoa)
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
                    // A return inside try still runs finally, so a cancelled command still clears
                    // IsBusy and raises the after-event.
                    if (ComandoCancelado) return;

                    Editando = false;
                    // With a null parameter, Editando stays false and a blank person is selected
                    // below.
                    if (pessoa != null)
                    {
                        // A non-null parameter that is not a Pessoa makes the as-cast yield null,
                        // so reading Id throws. The catch then puts that message into
                        // RespostaComando.
                        if ((pessoa as Pessoa).Id > 0)
                        {
                            using (var conexao = new Conexao())
                            {
                                // A stored person is reloaded from the database together with its
                                // photo, replacing the object that was passed in. The view
                                // therefore edits the current database state, not the caller's
                                // copy.
                                pessoa = new PessoaDal(conexao).Carregar((pessoa as Pessoa).Id);
                                (pessoa as Pessoa).Foto = new PessoaFotoDal(conexao).Carregar((pessoa as Pessoa).Id);
                            }
                        }
                        else
                        {
                            // For an unsaved person whose main address carries an IBGE code but an
                            // unresolved city, the full city is loaded by that code. If any link
                            // in the ?. chain is null, the comparison is false and this step is
                            // skipped.
                            if ((pessoa as Pessoa).EnderecoPrincipal?.Endereco?.Cidade?.Ibge > 0 
                                && (pessoa as Pessoa).EnderecoPrincipal?.Endereco?.Cidade?.Id <= 0)
                            {
                                using (var conexao = new Conexao())
                                {
                                    (pessoa as Pessoa).EnderecoPrincipal.Endereco.Cidade = new CidadeDal(conexao).CarregarIbge((pessoa as Pessoa).EnderecoPrincipal.Endereco.Cidade.Ibge);
                                }
                            }
                        }
                        // Edit mode follows the resolved person: Id 7 gives true, and Id 0 (new)
                        // gives false.
                        Editando = (pessoa as Pessoa).Id > 0;
                    }

                    using (var conexao = new Conexao())
                    {
                        Empresas = new EmpresaDal(conexao).Listar(AtivoInativo.Ativo, CargaBusca.Simples);
                    }

                    // Falls back to a blank person with no company when no Pessoa was given.
                    PessoaSelecionada = pessoa as Pessoa ?? new Pessoa {IdEmpresa = null};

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

        #region BuscarCnpjCommand

        private ICommand _BuscarCnpjCommand;

        /// <summary>
        /// This command is bound without a parameter and always works on PessoaSelecionada.
        /// </summary>
        public ICommand BuscarCnpjCommand
        {
            get { return _BuscarCnpjCommand ?? (_BuscarCnpjCommand = new CommandHandler(() => BuscarCnpjCommandExecute())); }
        }

        private async void BuscarCnpjCommandExecute()
        {
            if (IsBusy) return;

            // Unlike the other commands, IsBusy is set only inside the task, after the
            // before-event, and a cancel still reaches finally.
            await Task.Run(() =>
            {
                try
                {
                    ComandoExecutado = BuscarCnpjCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    IsBusy = true;
                    CanExecuteAllCommands();
                    TextoAguardar = "Aguarde, buscando dados na sefaz...";

                    // The CPF/CNPJ is checked locally first, so an invalid number never triggers
                    // the external lookup.
                    if (!Funcoes.ValidarCpfCnpj(PessoaSelecionada.Cnpj))
                        throw new ArgumentException("O cnpj informado não é válido");

                    // Hands the selected person itself to CnpjService.ConsultarCnpj, so any data
                    // it fills in lands directly in the bound object.
                    CnpjService.ConsultarCnpj(PessoaSelecionada);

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

        #region PesquisarCommand

        private ICommand _PesquisarCommand;

        public ICommand PesquisarCommand
        {
            get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute())); }
        }

        private async void PesquisarCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = PesquisarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Builds the result in a local list and publishes it only at the end, so a
                    // failure leaves the previous Pessoas visible.
                    var pessoas = new List<Pessoa>();
                    using (var conexao = new Conexao())
                    {
                        // A trailing '%' is appended to a non-empty name, so "Ana" is sent as
                        // "Ana%". The CNPJ filter passes through Funcoes.OnlyNumber. Empty inputs
                        // are sent as string.Empty.
                        pessoas = new PessoaDal(conexao).Listar(null,
                                                                    StatusPessoaFiltro,
                                                                    Funcoes.IsNull(NomeFiltro) ? string.Empty : NomeFiltro + "%",
                                                                    Funcoes.IsNull(CnpjFiltro) ? string.Empty : Funcoes.OnlyNumber(CnpjFiltro),
                                                                    GrupoPessoaFiltro,
                                                                    CidadeFiltro,
                                                                    VendedorFiltro,
                                                                    null, 
                                                                    IsClienteFiltro,
                                                                    IsFuncionarioFiltro,
                                                                    IsVendedorFiltro,
                                                                    IsFornecedorFiltro,
                                                                    IsTransportadoraFiltro,
                                                                    IsRepresentanteFiltro,
                                                                    IsMotoristaFiltro,
                                                                    DataInicialInclusaoFiltro,
                                                                    DataFinalInclusaoFiltro);
                        
                        // A numeric name filter is also tried as a person Id. For example, "120"
                        // loads person 120 in full.
                        if (Funcoes.IsNumeric(NomeFiltro))
                        {
                            // If long.Parse throws, the catch reports the message and Pessoas
                            // keeps its earlier contents.
                            var _pessoa = new PessoaDal(conexao).Carregar(long.Parse(NomeFiltro), CargaBusca.Completa);
                            // The Id match is added only when it is not already in the list and
                            // its Status equals StatusPessoaFiltro.
                            if (_pessoa != null && !pessoas.Exists(p => p.Id == _pessoa.Id) && _pessoa.Status == StatusPessoaFiltro)
                                pessoas.Add(_pessoa);
                        }
                        
                        // The phone filter runs last, so it also narrows the person found by Id.
                        // It applies only when the text is present and numeric.
                        if (Funcoes.IsNotNull(TelefoneFiltro) && Funcoes.IsNumeric(TelefoneFiltro))
                        {
                            //Filtrar por telefone
                            var pessoasComFiltro = new List<Pessoa>();
                            foreach (Pessoa p in pessoas)
                            {
                                // A person is kept when any of their phones, reduced by
                                // Funcoes.OnlyNumber, matches TelefoneFiltro through Funcoes.Like.
                                if (p.Telefones.Exists(x => Funcoes.Like(Funcoes.OnlyNumber(x.Numero), TelefoneFiltro)))
                                    pessoasComFiltro.Add(p);
                            }
                            pessoas = pessoasComFiltro;
                        }
                    }

                    // Assigning a new list instance makes the setter's equality check pass and
                    // notifies the grid.
                    Pessoas = pessoas;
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

        #region SalvarCommand

        private ICommand _SalvarCommand;

        public ICommand SalvarCommand
        {
            get { return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(SalvarCommandExecute)); }
        }

        /// <summary>
        /// Save sequence: permission check, business validation, CEP recheck, optional release
        /// request through notifications, and then one transaction writing the person and its
        /// related records.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            if (IsBusy)
                return;
            IsBusy = true;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;

                    // Editing needs the alter permission and a new record needs the register
                    // permission. For example, Editando=false with NivelCadastrar=false throws
                    // before the before-event is raised.
                    if ((Editando && !NivelAlterar) || !Editando && !NivelCadastrar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    // Any exception from PessoaBll.Validar ends the command through the catch,
                    // before any address lookup or write.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Validar
                    PessoaBll.Validar(PessoaSelecionada);

                    // Release requests gathered during the CEP checks are persisted and resolved
                    // before the main save starts.
                    var notificacoes = new List<Notificacao>();

                    // Starta mensagem de erro - Endereco
                    var erroCep = new StringBuilder();
                    // Collects formatted CEPs whose lookup threw. Unlike CEPs that were reported
                    // invalid, these do not block the save outright; they raise a release request
                    // instead.
                    var motivosErrosCep = new List<string>();
                    
                    // The stored addresses are read so that an edited CEP can lose its earlier
                    // validation.
                    var enderecoesantes = new List<PessoaEndereco>();
                    using (var conn = new Conexao())
                    {
                        enderecoesantes = new PessoaEnderecoDal(conn).Listar(PessoaSelecionada);
                    }
                    // Only addresses that exist both in memory and in the database are compared.
                    // New addresses keep whatever IsValidado they carry.
                    foreach (var endereco in PessoaSelecionada.Enderecos.FindAll(a => enderecoesantes.Exists(d => d.Id == a.Id)))
                    {
                        // FirstOrDefault cannot return null here, because the FindAll above kept
                        // only Ids that Exists found in enderecoesantes.
                        if (enderecoesantes.FirstOrDefault(x => x.Id == endereco.Id).Endereco.Cep != endereco.Endereco.Cep)
                        {
                            endereco.IsValidado = false;
                        }
                    }
                    // Each address not yet validated is looked up by CEP. Addresses already
                    // validated and unchanged are not queried again.
                    foreach (var endereco in PessoaSelecionada.Enderecos.Where(x => !x.IsValidado))
                    {
                        // The lookup receives a new Endereco built from the address, not the bound
                        // address object itself.
                        var end = new Endereco(endereco.Endereco);
                        try
                        {
                            // Confere se o endereço é válido
                            var cep = BuscarCepService.ConsultarCep(end);
                            // A false result collects an error message. A true result marks the
                            // address validated, and that mark is saved with the address later.
                            if (!cep)
                            {
                                // Every invalid CEP is listed in one message, and the message is
                                // thrown right after the loop. That throw comes before the
                                // notification step, so no release is requested in that case.
                                erroCep.AppendLine("O Cep informado é inválido - " + endereco.Endereco.Cep + "." + Environment.NewLine);
                            }
                            else
                            {
                                endereco.IsValidado = true;
                            }
                        }
                        catch (Exception)
                        {
                            // The lookup exception is swallowed here. Only the CEP is kept for the
                            // release notification.
                            motivosErrosCep.Add(Funcoes.FormatoCep(endereco.Endereco.Cep));
                        }
                    }
                    //Gerar exceções para historico e liberacao - Endereco
                    if (erroCep.Length > 0)
                        throw new Exception(erroCep.ToString());

                    // Lookup failures become a single release notification that names the customer
                    // and lists every affected CEP, one per line.
                    if (motivosErrosCep.Count() > 0)
                    {
                        // Permissao 1012 is the permission id the release request is filed under.
                        // Id1 ties the notification to the person being saved, which is 0 for a
                        // new person.
                        var notificacaoendereco = new Notificacao
                        {
                            Empresa = Sessao.Current.Acesso.Empresa,
                            Usuario = Sessao.Current.Acesso.Usuario,
                            Tipo = NotificacaoTipo.Liberacao,
                            Permissao = 1012,
                            Origem = "Cadastro de Pessoa",
                            Id1 = PessoaSelecionada.Id,
                            Titulo = "Cep inválido no cadastro",
                            Descricao = "Não foi possível validar se o CEP do cliente é correto." + Environment.NewLine +
                            string.Format("Cliente: {0} (Id: {1}){2}", PessoaSelecionada.NomeFantasia, PessoaSelecionada.Id, Environment.NewLine) +
                            "Cep(s): " + Environment.NewLine + string.Join(Environment.NewLine, motivosErrosCep),
                        };

                        notificacoes.Add(notificacaoendereco);
                    }
                    


                    //Gerar exceções para historico e liberacao - Starta execeçoes
                    if (notificacoes.Any())
                    {
                        // Notifications are committed in their own transaction before asking for
                        // access, so the access handler can find them in the database.
                        using (var conexao = new Conexao())
                        {
                            conexao.StartTransaction();
                            foreach (var notificacao in notificacoes)
                                new NotificacaoDal(conexao).Salvar(notificacao);
                            conexao.Commit();
                        }

                        //Solicita o acesso
                        SolicitarAcessoComandoRaise(this, new LorlarenAcessoEventArgs(notificacoes));

                        //Carrega a notificação
                        using (var conexao = new Conexao())
                        {
                            // Each notification is reloaded by Id with full load so that its
                            // history reflects whatever the access handler recorded.
                            for (int i = 0; i < notificacoes.Count; i++)
                            {
                                notificacoes[i] = new NotificacaoDal(conexao).Carregar(notificacoes[i].Id, CargaBusca.Completa);
                            }
                        }

                        //Caso tenha alguma pendente, cancela
                        var pendentes = notificacoes.Where(n => !n.Historico.Exists(h => h.Tipo == NotificacaoHistoricoTipo.Liberado));
                        // Any notification lacking a Liberado history entry is treated as pending.
                        // One unreleased notification is enough to abort the whole save.
                        if (pendentes.Any())
                        {
                            //Cancela as que estiverem pendentes
                            using (var conexao = new Conexao())
                            {
                                conexao.StartTransaction();
                                foreach (var notificacao in pendentes)
                                {
                                    // Only notifications still in Pendente status get a Cancelado
                                    // history entry and are closed as Concluida. The others are
                                    // left as they are.
                                    if (notificacao.Status == StatusNotificacao.Pendente)
                                    {
                                        var h = new NotificacaoHistorico
                                        {
                                            Usuario = Sessao.Current.Acesso.Usuario,
                                            Notificacao = notificacao,
                                            Tipo = NotificacaoHistoricoTipo.Cancelado,
                                            Observacao = "Usuário desistiu da solicitação",
                                        };
                                        new NotificacaoHistoricoDal(conexao).Salvar(h);

                                        notificacao.Status = StatusNotificacao.Concluida;
                                        new NotificacaoDal(conexao).Salvar(notificacao);
                                    }
                                }
                                conexao.Commit();
                            }
                            // Thrown after the cancellation commit, so the cancellations persist
                            // even though the person is not saved.
                            throw new ArgumentException("A operação não foi autorizada.");
                        }
                    }

                    //Continua o processo de salvar
                    var alterandoCadastroExistente = false;
                    // Holds the stored version of the person, used below to work out deleted
                    // children and unchanged supplier links.
                    Pessoa pessoaBanco = null;
                    using (var conexao = new Conexao())
                    {
                        // Everything from here to Commit, including deletions and child records,
                        // runs in this one transaction.
                        conexao.StartTransaction();

                        //Carregar no banco
                        if (PessoaSelecionada.Id > 0)
                        {
                            // An Id above zero with no matching row leaves
                            // alterandoCadastroExistente false, so the record is handled as new
                            // and every supplier link is saved.
                            pessoaBanco = new PessoaDal(conexao).Carregar(PessoaSelecionada.Id);
                            if (pessoaBanco != null)
                            {
                                // Child rows present in the database but missing from the edited
                                // object are deleted by Id before the save. For example, stored
                                // phones 1, 2 and 3 against edited phones 1 and 3 deletes phone 2.
                                alterandoCadastroExistente = true;

                                //Remover enderecos
                                var enderecosRemoves = pessoaBanco.Enderecos.FindAll(d => !PessoaSelecionada.Enderecos.Exists(x => x.Id == d.Id));
                                foreach (var endereco in enderecosRemoves)
                                    new PessoaEnderecoDal(conexao).Excluir(endereco.Id);

                                //Remover telefones
                                var telefonesRemovidos = pessoaBanco.Telefones.FindAll(d => !PessoaSelecionada.Telefones.Exists(x => x.Id == d.Id));
                                foreach (var telefone in telefonesRemovidos)
                                    new PessoaTelefoneDal(conexao).Excluir(pessoaBanco, telefone.Id);

                                //Caso seja fornecedor, removo os produtos dele
                                if (pessoaBanco.IsFornecedor || PessoaSelecionada.IsFornecedor)
                                {
                                    // The stale supplier links are pruned when either the stored
                                    // or the edited person is a supplier. A person who stops being
                                    // a supplier keeps only the links still in ProdutosFornecidos.
                                    var relacoesBanco = new ProdutoFornecedorDal(conexao).Listar(null, PessoaSelecionada);
                                    var relacoesExcluir = relacoesBanco.FindAll(x => !PessoaSelecionada.ProdutosFornecidos.Exists(y => y.Id == x.Id));
                                    foreach (var relacao in relacoesExcluir)
                                        new ProdutoFornecedorDal(conexao).Excluir(relacao.Id);
                                }

                            }
                        }

                        //Salvar pessoa
                        new PessoaDal(conexao).Salvar(PessoaSelecionada);

                        //Salvar foto
                        if (PessoaSelecionada.Foto?.Foto == null)
                            new PessoaFotoDal(conexao).Excluir(PessoaSelecionada.Id);
                        else
                        {
                            // The photo, address and phone steps all read PessoaSelecionada.Id
                            // after PessoaDal.Salvar, so they must stay after that call. A missing
                            // Foto or empty image deletes the stored photo instead.
                            PessoaSelecionada.Foto.PessoaId = PessoaSelecionada.Id;
                            new PessoaFotoDal(conexao).Salvar(PessoaSelecionada.Foto);
                        }

                        //Salvar enderecos
                        foreach (var endereco in PessoaSelecionada.Enderecos)
                        {
                            // Every address is written again, whether or not it changed.
                            endereco.IdPessoa = PessoaSelecionada.Id;
                            new PessoaEnderecoDal(conexao).Salvar(endereco);
                            // An address linked to a CRM entry reassigns that entry and its work
                            // site to this person inside the same transaction.
                            if (endereco.Endereco.CrmIdProxy != null)
                            {
                                #region Instrucao v9.903
                                //Atualizar o cliente da obra na tabela crm
                                var crm = new CrmDal(conexao).Carregar(endereco.Endereco.CrmIdProxy.Value);
                                // Atualiza o cliente pessoa para obra e para o CRM
                                crm.Obra.Pessoa = PessoaSelecionada;
                                new CrmDal(conexao).AlterarCliente(crm.Id, PessoaSelecionada.Id);
                                new ObraDal(conexao).AlterarPessoaObra(crm.Obra);
                                #endregion
                            }
                        }

                        //Salvar telefones
                        foreach (var telefone in PessoaSelecionada.Telefones)
                        {
                            // Every phone is written again. Deletions were already handled above.
                            new PessoaTelefoneDal(conexao).Salvar(PessoaSelecionada, telefone);
                        }

                        //Caso seja fornecedor
                        if (PessoaSelecionada.IsFornecedor)
                        {
                            // When editing, a link is written only if it is new or
                            // ProdutoFornecedorBll.Comparar reports a difference from the stored
                            // copy. A new record writes all links.
                            if (alterandoCadastroExistente)
                            {
                                //Comparar relacionamentos para atualizar apenas se for preciso
                                foreach (var relacao in PessoaSelecionada.ProdutosFornecidos)
                                {
                                    var relacaoBanco = pessoaBanco.ProdutosFornecidos.Find(ra => ra.Id == relacao.Id);
                                    if (relacaoBanco == null || !ProdutoFornecedorBll.Comparar(relacao, relacaoBanco))
                                        new ProdutoFornecedorDal(conexao).Salvar(relacao);
                                }
                            }
                            else
                            {
                                //Como é inclusão, o banco está zerado, salva tudo
                                foreach (var relacao in PessoaSelecionada.ProdutosFornecidos)
                                    new ProdutoFornecedorDal(conexao).Salvar(relacao);
                            }
                        }

                        //Fim
                        conexao.Commit();
                    }

                    // Reached only after Commit. Any earlier exception leaves Sucesso unset and
                    // fills RespostaComando.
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

        #region ExcluirCommand

        private ICommand _ExcluirCommand;

        public ICommand ExcluirCommand
        {
            get { return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute())); }
        }

        /// <summary>
        /// Deletes PessoaSelecionada by Id. The permission is checked before the before-event, so
        /// an unauthorised user never triggers it.
        /// </summary>
        private async void ExcluirCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, excluindo...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ExcluirCommand;

                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (var conexao = new Conexao())
                    {
                        // Only the person's Id is sent. The screen state, including Pessoas and
                        // PessoaSelecionada, is left unchanged here.
                        new PessoaDal(conexao).Excluir(PessoaSelecionada.Id);
                    }

                    Sucesso = true;
                    CanExecuteAllCommands();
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

        #region AlterarStatusCommand

        private ICommand _AlterarStatusCommand;

        public ICommand AlterarStatusCommand
        {
            get { return _AlterarStatusCommand ?? (_AlterarStatusCommand = new CommandHandler(() => AlterarStatusCommandExecute())); }
        }

        /// <summary>
        /// Always sets the selected person's status to Bloqueado, whatever its current status,
        /// after checking the block permission.
        /// </summary>
        private async void AlterarStatusCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, bloqueando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _AlterarStatusCommand;
                    if (!NivelBloquear)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (var conexao = new Conexao())
                    {
                        // Only the status column is updated by Id. The in-memory PessoaSelecionada
                        // keeps its earlier Status.
                        new PessoaDal(conexao).AlterarStatus(PessoaSelecionada.Id, StatusPessoa.Bloqueado);
                    }

                    Sucesso = true;
                    CanExecuteAllCommands();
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

        #region CarregarUltimaAlteracaoCommand

        private ICommand _CarregarUltimaAlteracaoCommand;

        public ICommand CarregarUltimaAlteracaoCommand
        {
            get { return _CarregarUltimaAlteracaoCommand ?? (_CarregarUltimaAlteracaoCommand = new CommandHandler(() => CarregarUltimaAlteracaoCommandExecute())); }
        }

        private async void CarregarUltimaAlteracaoCommandExecute()
        {
            if (IsBusy) return;

            await Task.Run(() =>
            {


            });
        }

        #endregion

        #endregion
    }
}
