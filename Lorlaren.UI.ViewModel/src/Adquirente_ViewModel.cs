/*
 * Backs an acquirer maintenance screen: it reads the session user's four access levels once at
 * construction, and exposes a name filter, the active companies, the selected record and the
 * search results for binding. Four commands search, save, delete and initialise a record, and each
 * runs the same sequence on a worker thread. The sequence is: refuse if already busy, mark busy,
 * check permission, store which command runs, raise the before-event, stop if ComandoCancelado is
 * set, then do the database work through a fresh Conexao. In finally each command clears IsBusy,
 * re-announces the Permite* flags and raises the after-event. Errors are never rethrown; their
 * message goes to RespostaComando and they are logged. The Permite* flags combine the access
 * levels with IsBusy and Editando.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Core.Model;


namespace Lorlaren.UI.ViewModel
{
    public class Adquirente_ViewModel : Base_ViewModel
    {
        private bool _NivelCadastrar;
        /// <summary>
        /// The setter ignores an equal value; otherwise it also announces PermiteCadastrar and
        /// PermiteSalvar, because those are computed from this flag and have no setter of their own
        /// to notify the view.
        /// </summary>
        private bool NivelCadastrar
        {
            get { return _NivelCadastrar; }
            set
            {
                if (_NivelCadastrar == value)
                    return;
                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        private bool _NivelAlterar;
        /// <summary>
        /// A change here affects both PermiteAlterarOuVisualizar and PermiteSalvar, so both are
        /// re-announced.
        /// </summary>
        private bool NivelAlterar
        {
            get { return _NivelAlterar; }
            set
            {
                if (_NivelAlterar == value)
                    return;
                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        private bool _NivelVisualizar;
        /// <summary>
        /// Only PermiteAlterarOuVisualizar reads this flag, so saving is not affected by it.
        /// </summary>
        private bool NivelVisualizar
        {
            get { return _NivelVisualizar; }
            set
            {
                if (_NivelVisualizar == value)
                    return;
                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        private bool _NivelExcluir;
        private bool NivelExcluir
        {
            get { return _NivelExcluir; }
            set
            {
                if (_NivelExcluir == value)
                    return;
                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        private bool _Editando;
        /// <summary>
        /// True once InicializarCommand has reloaded an existing record; it decides whether saving
        /// needs the alter level or the register level.
        /// </summary>
        private bool Editando
        {
            get { return _Editando; }
            set
            {
                if (_Editando == value)
                    return;
                _Editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        /// <summary>
        /// These flags have no backing fields, so the view learns of a change only through the
        /// level setters and CanExecuteAllCommands.
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;
        public bool PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && !IsBusy;
        public bool PermiteExcluir => NivelExcluir && !IsBusy;
        /// <summary>
        /// Worked cases: editing with NivelAlterar true gives true whatever IsBusy is; editing
        /// without NivelAlterar gives false; for a new record it needs NivelCadastrar true and
        /// IsBusy false.
        /// </summary>
        public bool PermiteSalvar => (Editando && NivelAlterar) || (!Editando && NivelCadastrar && !IsBusy);

        /// <summary>
        /// Runs synchronously and opens a database connection to list companies, so building the
        /// view model already touches the database. The levels go through the private setters, so
        /// their dependent notifications fire.
        /// </summary>
        public Adquirente_ViewModel()
        {
            this.NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteCadastrar);
            this.NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteVisualizar);
            this.NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteAlterar);
            this.NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivAdquirenteExcluir);

            this.FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
            using (Conexao cnx = new Conexao())
            {
                Empresas = new EmpresaDal(cnx).Listar(AtivoInativo.Ativo, CargaBusca.Simples);
            }

            // Cria instancia vazia para receber os dados da tela
            this.AdquirenteSelecionado = new Core.Model.Adquirente { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };
            // The list starts empty rather than null, so a bound list has a collection before the
            // first search.
            this.Adquirentes = new List<Core.Model.Adquirente>();
        }

        #region " Binding Properties "

        private string _NomeFiltro;
        public string NomeFiltro
        {
            get
            {
                return this._NomeFiltro;
            }

            set
            {
                // The static String.Equals treats two nulls as equal, so clearing an already null
                // filter raises nothing.
                if (String.Equals(_NomeFiltro, value))
                    return;

                this._NomeFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.NomeFiltro));
            }
        }

        private int? _FiltroEmpresa;
        public List<Empresa> Empresas { get { return _Empresas; } set { if (Object.Equals(_Empresas, value)) { return; } _Empresas = value; Lorlaren_NotifyPropertyChanged(nameof(Empresas)); } }
        private List<Empresa> _Empresas;
        public int? FiltroEmpresa
        {
            get
            {
                return this._FiltroEmpresa;
            }

            set
            {
                // Nullable.Equals compares the values, so assigning the same company Id again
                // raises no notification.
                if (Nullable.Equals(_FiltroEmpresa, value))
                    return;

                this._FiltroEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.FiltroEmpresa));
            }
        }

        private Adquirente _AdquirenteSelecionado;
        public Adquirente AdquirenteSelecionado
        {
            get
            {
                return this._AdquirenteSelecionado;
            }

            set
            {
                // The static object.Equals defers to Adquirente's own Equals, so assigning an
                // equal instance raises no notification.
                if (Equals(_AdquirenteSelecionado, value))
                    return;

                this._AdquirenteSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.AdquirenteSelecionado));
            }
        }

        private List<Adquirente> _Adquirentes;
        public List<Adquirente> Adquirentes
        {
            get
            {
                return this._Adquirentes;
            }

            set
            {
                // List<T> keeps reference equality, so assigning a new list always notifies, while
                // changing the current list in place never does.
                if (Equals(_Adquirentes, value))
                    return;

                this._Adquirentes = value;
                Lorlaren_NotifyPropertyChanged(nameof(this.Adquirentes));
            }
        }

        #endregion

        #region " Commands "

        /// <summary>
        /// Called at the start and end of every command because the four flags read IsBusy, and
        /// this class raises nothing for them when IsBusy changes.
        /// </summary>
        void CanExecuteAllCommands()
        {
            // Notifica a exibição das abas
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterarOuVisualizar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
        }       

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            // Created on first read and cached, so the view always gets the same command instance.
            get { return _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute())); }
        }
        private async void PesquisarCommandExecute()
        {
            // The check and the set run on the calling thread before Task.Run, so a second call
            // arriving before the worker starts sees IsBusy true and returns.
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

                   // Unlike saving and deleting, a denial here writes RespostaComando directly and
                   // returns without logging; the finally block still runs.
                   if (!NivelVisualizar && !NivelAlterar)
                   {
                       RespostaComando = "Usuário sem permissão para excutar esta ação";
                       return;
                   }

                   // Armazena a referencia do comando executado
                   ComandoExecutado = _PesquisarCommand;

                   // Dispara o evento antes do processamento
                   AntesExecutarComandoRaise(this, new EventArgs());

                   // When ComandoCancelado is true after the before-event, the search stops; the
                   // finally block still clears IsBusy and raises the after-event.
                   if (ComandoCancelado)
                       return;

                   using (Conexao cnn = new Conexao())
                   {
                       // Converte o nome do filtro para capitalizado, pois é como o nome está sendo gravado no banco
                       // e a consulta será feita em caso sensitive
                       var nomeFiltroEmMaisculas = NomeFiltro.ToUpper();

                       // The search uses the session company, not FiltroEmpresa.
                       var lista = new AdquirenteDal(cnn)
                                   .Listar(Sessao.Current.Acesso.Empresa, nomeFiltroEmMaisculas);
                       // Assigned from the worker thread; each search returns a new list, so the
                       // setter notifies.
                       this.Adquirentes = lista;
                   }

                   // Sucesso is set only when the work reaches its end; early returns and caught
                   // exceptions leave it as it was.
                   Sucesso = true;
               }
               catch (Exception ex)
               {
                   RespostaComando = ex.Message;
                   Funcoes.GravarLog(ex);
               }
               finally
               {
                   // The finally block runs on every exit from the try, including the permission
                   // return and cancellation, so IsBusy is always cleared and the after-event
                   // always fires.
                   IsBusy = false;
                   CanExecuteAllCommands();
                   DepoisExecutarComandoRaise(this, new EventArgs());
               }
           });
        }

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get { return _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute())); }
        }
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

                    // Armazena a referencia do comando executado
                    ComandoExecutado = _SalvarCommand;

                    // Worked cases: Editando true with NivelAlterar false throws; Editando false
                    // with NivelCadastrar true goes on. The exception is caught below, so its
                    // message reaches RespostaComando and the log.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    // Dispara o evento antes do processamento
                    AntesExecutarComandoRaise(this, new EventArgs());

                    // ComandoExecutado is stored before the before-event, so the reference is
                    // already in place when that event is raised and when cancellation is checked.
                    if (ComandoCancelado)
                        return;

                    // Validar Adquirente
                    AdquirenteBll.Validar(AdquirenteSelecionado);

                    #region Manipulação
                    // Validation has already run outside the connection, so a record it rejects
                    // never reaches the database, and its message ends up in RespostaComando.
                    using (Conexao cnn = new Conexao())
                    {
                        var adquirenteDal = new AdquirenteDal(cnn);
                        // Salva
                        adquirenteDal.Salvar(AdquirenteSelecionado);
                    }
                    #endregion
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
       
        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get { return _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute())); }
        }
        private async void ExcluirCommandExecute()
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

                    // Armazena a referencia do comando executado
                    ComandoExecutado = _ExcluirCommand;

                    // Checked before the before-event, so a user without the delete level never
                    // triggers it.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    // Dispara o evento antes do processamento
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    #region Manipulação
                    using (Conexao cnn = new Conexao())
                    {
                        // Only the Id of the selected record is sent; none of its other fields are
                        // used.
                        var adquirenteDal = new AdquirenteDal(cnn);

                        // Exclui
                        adquirenteDal.Excluir(AdquirenteSelecionado.Id);
                    }
                    #endregion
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
        
        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            // Unlike the other commands, this handler passes the command parameter on to the
            // method.
            get { return _InicializarCommand ?? (_InicializarCommand = new CommandHandler(x => InicializarCommandExecute(x))); }
        }
        /// <summary>
        /// With null, the screen gets a new acquirer for the session company and Editando is set to
        /// false. Otherwise the argument is used only for its Id, and the record is reloaded
        /// from the database.
        /// </summary>
        private async void InicializarCommandExecute(object adquirente)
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

                    // Armazena a referencia do comando executado
                    ComandoExecutado = _InicializarCommand;

                    // Dispara o evento antes do processamento
                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Adquirente informado
                    if (adquirente != null)
                    {
                        using (Conexao cnn = new Conexao())
                        {
                            // The argument is replaced by the record loaded from the database, so
                            // only its Id matters.
                            adquirente = new AdquirenteDal(cnn)
                              .Carregar((adquirente as Adquirente).Id);
                        }

                        // Worked case: an argument with Id 7 is reloaded, and since 7 > 0,
                        // Editando becomes true and saving then needs the alter level.
                        Editando = (adquirente as Adquirente).Id > 0;
                    }
                    else
                        Editando = false;

                    // Seta o Filtro Empresa
                    this.FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;

                    // Seta o adquirente selecionado
                    this.AdquirenteSelecionado = adquirente as Adquirente ?? new Adquirente { IdEmpresa = Sessao.Current.Acesso.Empresa.Id };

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
