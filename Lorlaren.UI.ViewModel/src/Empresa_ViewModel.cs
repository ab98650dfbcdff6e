/*
 * Maintains company records: it lists companies by status, fetches data for a CNPJ, loads a full
 * record, saves it together with three child records, and deletes by Id. The four access levels
 * are read from the session once, and the public Permite* flags combine them with IsNotBusy. Those
 * flags have no setters, so each level setter and CanExecuteAllCommands re-raise their
 * notifications. InicializarCommand sets Editando, which decides whether SalvarCommand checks the
 * alter level or the register level. Every command follows the base sequence: busy flag,
 * before-event with cancellation, work on a background task, then the after-event in finally.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.ConsultaPublica;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// View model for the company screen; the permission levels are fixed for its lifetime and the
    /// commands share one busy flag.
    /// </summary>
    public class Empresa_ViewModel : Base_ViewModel
    {
        #region Variaveis
        /// <summary>
        /// Tri-state list filter; the constructor sets it to true.
        /// </summary>
        private bool? _Status;
        private Empresa _EmpresaSelecionada;
        private List<Empresa> _Empresas;

        /// <summary>
        /// Access levels read from the session in the constructor; no other code in this class
        /// assigns them.
        /// </summary>
        private bool _NivelCadastrar;
        private bool _NivelAlterar;
        private bool _NivelVisualizar;
        private bool _NivelExcluir;

        /// <summary>
        /// Becomes true only when InicializarCommand loads a company whose Id is positive.
        /// </summary>
        private bool _Editando;
        #endregion

        #region Propriedades

        /// <summary>
        /// Nivel de acesso ao cadastro
        /// </summary>
        private bool NivelCadastrar
        {
            get
            {
                return _NivelCadastrar;
            }

            set
            {
                if (_NivelCadastrar == value)
                    return;

                _NivelCadastrar = value;

                // The computed flags have no setters, so every property derived from this level is
                // notified here.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        /// <summary>
        /// Nivel de acesso a alteração
        /// </summary>
        private bool NivelAlterar
        {
            get
            {
                return _NivelAlterar;
            }

            set
            {
                if (_NivelAlterar == value)
                    return;

                _NivelAlterar = value;

                // Alter level feeds both the open-record flag and the save flag.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        /// <summary>
        /// Nivel de acesso a visualizar
        /// </summary>
        private bool NivelVisualizar
        {
            get
            {
                return _NivelVisualizar;
            }

            set
            {
                if (_NivelVisualizar == value)
                    return;

                _NivelVisualizar = value;

                // Visualizar alone enables opening a record but never saving it.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        /// <summary>
        /// Nivel de acesso a excluir
        /// </summary>
        private bool NivelExcluir
        {
            get
            {
                return _NivelExcluir;
            }

            set
            {
                if (_NivelExcluir == value)
                    return;

                _NivelExcluir = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        private bool Editando
        {
            get
            {
                return _Editando;
            }

            set
            {
                if (_Editando == value)
                    return;

                _Editando = value;

                // Switching between new and existing records changes which level PermiteSalvar
                // checks.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        /// <summary>
        /// Pode cadastrar
        /// </summary>
        public bool PermiteCadastrar
        {
            get
            {
                // IsNotBusy comes from the base class, so this is false while any command runs;
                // CanExecuteAllCommands refreshes it.
                return NivelCadastrar && IsNotBusy;
            }
        }

        /// <summary>
        /// Pode acessar ao cadastro
        /// </summary>
        public bool PermiteAlterarOuVisualizar
        {
            get
            {
                return (NivelVisualizar || NivelAlterar) && IsNotBusy;
            }
        }

        /// <summary>
        /// Pode excluir
        /// </summary>
        public bool PermiteExcluir
        {
            get
            {
                return NivelExcluir && IsNotBusy;
            }
        }

        /// <summary>
        /// Pode salvar
        /// </summary>
        public bool PermiteSalvar
        {
            get
            {
                // && binds tighter than ||. An existing record with alter rights gives true even
                // without register rights, while a new record without register rights gives false.
                return (Editando && NivelAlterar || !Editando && NivelCadastrar) && IsNotBusy;
            }
        }

        #endregion

        #region Comandos

        public Empresa_ViewModel()
        {
            // Each level is checked once against the current session, before the first command
            // exists.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEmpresaCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEmpresaVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEmpresaAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivEmpresaExcluir);

            // The default filter lists only active companies.
            Status = true;

            // A blank Empresa gives bindings and BuscarCnpjCommand a non-null target before
            // anything is loaded.
            EmpresaSelecionada = new Empresa();

        }

        public bool? Status
        {
            get
            {
                return _Status;
            }
            set
            {
                // Nullable.Equals treats null and null as equal, so choosing "all" twice raises
                // only one notification.
                if (Nullable.Equals(_Status, value))
                    return;
                _Status = value;
                Lorlaren_NotifyPropertyChanged(nameof(Status));
            }
        }

        public Empresa EmpresaSelecionada
        {
            get
            {
                return _EmpresaSelecionada;
            }
            set
            {
                if (Equals(_EmpresaSelecionada, value))
                    return;
                _EmpresaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(EmpresaSelecionada));
            }
        }

        /// <summary>
        /// Lista de resultados
        /// </summary>
        public List<Empresa> Empresas
        {
            get
            {
                return _Empresas;
            }
            set
            {
                if (Equals(_Empresas, value))
                    return;
                _Empresas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Empresas));
            }
        }

        /// <summary>
        /// Atualiza o CanExecute de todos os comandos
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        #region PesquisarCommand
        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
            }
        }
        /// <summary>
        /// Replaces Empresas with the companies matching Status, loaded with the simple load level.
        /// </summary>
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
                    TextoAguardar = "Aguarde, pesquisando...";
                    // Called after IsBusy is set, so the bound controls show as disabled while the
                    // query runs.
                    CanExecuteAllCommands();
                    ComandoExecutado = _PesquisarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Status true lists the active companies, false the inactive ones, null all.
                    using (Conexao _conexaoBd = new Conexao())
                        Empresas = new EmpresaDal(_conexaoBd).Listar(Status == null ? (AtivoInativo?)null : Status.Value ? AtivoInativo.Ativo : AtivoInativo.Inativo, CargaBusca.Simples);

                    // A new list instance is assigned, so the Empresas setter raises its
                    // notification.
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
        public ICommand BuscarCnpjCommand
        {
            get
            {
                return _BuscarCnpjCommand ?? (_BuscarCnpjCommand = new CommandHandler(() => BuscarCnpjCommandExecute()));
            }
        }
        /// <summary>
        /// Sends the selected CNPJ to the lookup service. IsBusy is raised only after the
        /// before-event and the cancel check have run, and finally clears it in every case.
        /// </summary>
        private async void BuscarCnpjCommandExecute()
        {
            if (IsBusy)
                return;

            await Task.Run(() =>
            {
                try
                {
                    // The property getter returns the same cached instance as the field used by
                    // the other commands.
                    ComandoExecutado = BuscarCnpjCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    IsBusy = true;
                    CanExecuteAllCommands();
                    TextoAguardar = "Aguarde, buscando dados na sefaz...";


                    // The CNPJ is checked locally first, so an invalid number never reaches the
                    // lookup service.
                    if (!Funcoes.ValidarCpfCnpj(EmpresaSelecionada.Cnpj, false, false))
                        throw new ArgumentException("O cnpj informado não é válido");

                    // EmpresaSelecionada is passed in and not reassigned here, so the lookup's
                    // results can reach the view only through that same object.
                    CnpjService.ConsultarCnpj(EmpresaSelecionada);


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
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
            }
        }
        /// <summary>
        /// Validates the selected company, then saves it and its certificate, DF-e configuration
        /// and SPED records under one transaction.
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
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _SalvarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The active-company list decides two things below: whether permissions are
                    // enforced and whether logging is disabled.
                    List<Empresa> empresas = null;
                    using (Conexao _conexaoBd = new Conexao())
                    {
                        empresas = new EmpresaDal(_conexaoBd).Listar(AtivoInativo.Ativo, CargaBusca.Simples);
                    }

                    // With no active company, the permission check is skipped and the save goes
                    // ahead for any user.
                    if (empresas.Any())
                    {
                        // Reads as (editing without alter rights) or (creating without register
                        // rights).
                        if (Editando && !NivelAlterar || !Editando && !NivelCadastrar)
                            throw new Exception("Usuário sem permissão para excutar esta ação");
                    }

                    // Validation runs before the transaction opens, so a rejected record causes no
                    // writes.
                    EmpresaBll.Validar(EmpresaSelecionada);
                    using (Conexao _conexaoBd = new Conexao())
                    {
                        // Logging is disabled exactly when no active company existed.
                        _conexaoBd.DesativarLogs = !empresas.Any();
                        // Commit is reached only after all four saves succeed; an exception before
                        // it skips the commit.
                        _conexaoBd.StartTransaction();
                        
                        // The company row is saved first because each child record below reads
                        // EmpresaSelecionada.Id right after this call.
                        new EmpresaDal(_conexaoBd).Salvar(EmpresaSelecionada);

                        // DadosCertificado, ConfiguracaoDfe and DadosSped must be non-null, since
                        // each receives the company Id before it is saved.
                        EmpresaSelecionada.DadosCertificado.IdEmpresa = EmpresaSelecionada.Id;
                        new EmpresaDadosCertificadoDal(_conexaoBd).Salvar(EmpresaSelecionada.DadosCertificado);

                        EmpresaSelecionada.ConfiguracaoDfe.IdEmpresa = EmpresaSelecionada.Id;
                        new EmpresaConfiguracaoDfeDal(_conexaoBd).Salvar(EmpresaSelecionada.ConfiguracaoDfe);

                        EmpresaSelecionada.DadosSped.IdEmpresa = EmpresaSelecionada.Id;
                        new EmpresaDadosSpedDal(_conexaoBd).Salvar(EmpresaSelecionada.DadosSped);

                        _conexaoBd.Commit();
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

        #region ExcluirCommand
        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
            }
        }
        /// <summary>
        /// Deletes the selected company by Id after checking the delete level.
        /// </summary>
        private async void ExcluirCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    ComandoExecutado = _ExcluirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    // Checked before the before-event, so a user without rights triggers no
                    // before-handlers, yet the after-event still fires from finally.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (Conexao _conexaoBd = new Conexao())
                    {
                        // Only the Id is sent; EmpresaSelecionada and Empresas keep their
                        // in-memory contents.
                        new EmpresaDal(_conexaoBd).Excluir(EmpresaSelecionada.Id);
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

        #region InicializarCommand
        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get
            {
                // Unlike the other commands, this one forwards the command parameter, which is
                // expected to be an Empresa or null.
                return _InicializarCommand ?? (_InicializarCommand = new CommandHandler((empresa) => InicializarCommandExecute(empresa)));
            }
        }
        /// <summary>
        /// A non-null argument is reloaded from the database with the complete load level, while
        /// null starts a blank record.
        /// </summary>
        private async void InicializarCommandExecute(object empresa)
        {
            if (IsBusy)
                return;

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
                    if (ComandoCancelado)
                        return;

                    if (empresa != null)
                    {
                        using (Conexao _conexaoBd = new Conexao())
                        {
                            // An argument that is not an Empresa makes the as-cast yield null, so
                            // .Id throws and the catch reports it.
                            empresa = new EmpresaDal(_conexaoBd).Carregar((empresa as Empresa).Id, CargaBusca.Completa);
                        }

                        // Id 7 gives true, so saving needs the alter level; Id 0 gives false, so
                        // it needs the register level. With a null argument this line is skipped
                        // and Editando keeps its previous value.
                        Editando = (empresa as Empresa).Id > 0;
                    }

                    // The reloaded record replaces the selection, or a blank Empresa does when the
                    // argument was null.
                    EmpresaSelecionada = empresa as Empresa ?? new Empresa();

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
        #endregion
    }
}
