/*
 * Backs a screen that lists, creates, edits and deletes the authorized-person records tied to the
 * one Pessoa given to the constructor, which also reads four access flags from Sessao.Current.
 * Those flags, the Editando flag and the inherited IsBusy combine into the Permite* properties the
 * view binds to. Each flag setter re-raises the Permite* names that read it. The four commands
 * share one pattern: skip when IsBusy, set IsBusy, run the work on a pool thread, raise the
 * before-event and stop if ComandoCancelado, then in finally clear IsBusy, re-notify the Permite*
 * values and raise the after-event. Failures are not rethrown; their message goes to
 * RespostaComando and is logged. InicializarCommand sets Editando and PessoaAutorizadoSelecionado,
 * and SalvarCommand and ExcluirCommand act on that selection.
 */
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public class PessoaAutorizado_ViewModel : Base_ViewModel
    {
        private bool _nivelCadastrar;
        /// <summary>
        /// Register access flag; a change re-raises PermiteCadastrar and PermiteSalvar because both
        /// read it.
        /// </summary>
        private bool NivelCadastrar
        {
            get
            {
                return _nivelCadastrar;
            }
            set
            {
                if (_nivelCadastrar == value)
                {
                    return;
                }

                _nivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        private bool _nivelAlterar;
        /// <summary>
        /// Alter access flag; a change re-raises PermiteAlterarOuVisualizar and PermiteSalvar,
        /// which both depend on it.
        /// </summary>
        private bool NivelAlterar
        {
            get
            {
                return _nivelAlterar;
            }
            set
            {
                if (_nivelAlterar == value)
                {
                    return;
                }

                _nivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        private bool _nivelVisualizar;
        /// <summary>
        /// Only PermiteAlterarOuVisualizar reads this flag, so PermiteSalvar is not re-raised here.
        /// </summary>
        private bool NivelVisualizar
        {
            get
            {
                return _nivelVisualizar;
            }
            set
            {
                if (_nivelVisualizar == value)
                {
                    return;
                }

                _nivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        private bool _nivelExcluir;
        /// <summary>
        /// Delete access flag, read only by PermiteExcluir and by the permission check in
        /// ExcluirCommandExecute.
        /// </summary>
        private bool NivelExcluir
        {
            get
            {
                return _nivelExcluir;
            }
            set
            {
                if (_nivelExcluir == value)
                {
                    return;
                }

                _nivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>
        /// Computed on each read and never stored; since IsBusy changes outside these setters,
        /// bindings only see a new value after CanExecuteAllCommands or a flag setter raises this
        /// name.
        /// </summary>
        public bool PermiteCadastrar
        {
            get
            {
                return NivelCadastrar && !IsBusy;
            }
        }

        public bool PermiteAlterarOuVisualizar
        {
            get
            {
                // Either view or alter access is enough: with Visualizar true, Alterar false and
                // IsBusy false the result is true.
                return (NivelVisualizar || NivelAlterar) && !IsBusy;
            }
        }

        public bool PermiteExcluir
        {
            get
            {
                return NivelExcluir && !IsBusy;
            }
        }

        private bool _editando;

        /// <summary>
        /// true se estiver editando
        /// </summary>
        private bool Editando
        {
            get
            {
                return _editando;
            }
            set
            {
                if (_editando == value)
                {
                    return;
                }

                // Only InicializarCommandExecute writes this, and it decides whether saving needs
                // the alter or the register level.
                _editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        /// <summary>
        /// Retorna true se não for editando e estiver com o nível de acesso cadastrar
        /// ou 
        /// se estiver editando e estiver com o nível alterar
        /// </summary>
        public bool PermiteSalvar
        {
            get
            {
                // Worked cases: Editando false, NivelCadastrar true and IsBusy true gives false;
                // Editando true and NivelAlterar true gives true whatever IsBusy is, because the
                // first branch does not read it.
                return (Editando && NivelAlterar) || (!Editando && NivelCadastrar && !IsBusy);
            }
        }

        private System.Collections.Generic.List<PessoaAutorizado> _autorizados;
        /// <summary>
        /// <para>Pessoas Autorizadas do Cliente</para>
        /// </summary>
        public System.Collections.Generic.List<PessoaAutorizado> Autorizados
        {
            get
            {
                return _autorizados;
            }
            set
            {
                // List<T> does not override Equals, so this compares references: assigning a new
                // list always notifies, while adding to the current list in place raises nothing.
                if (object.Equals(_autorizados, value))
                {
                    return;
                }

                _autorizados = value;
                Lorlaren_NotifyPropertyChanged(nameof(Autorizados));
            }
        }

        private Lorlaren.Core.Model.PessoaAutorizado _pessoaAutorizadoSelecionado;
        /// <summary>
        /// <para>Pessoa Selecionada no binding da interface.</para>
        /// </summary>
        public Lorlaren.Core.Model.PessoaAutorizado PessoaAutorizadoSelecionado
        {
            get
            {
                return _pessoaAutorizadoSelecionado;
            }
            set
            {
                if (object.Equals(_pessoaAutorizadoSelecionado, value))
                {
                    return;
                }

                _pessoaAutorizadoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(PessoaAutorizadoSelecionado));
            }
        }

        private Lorlaren.Core.Model.Pessoa _pessoaSelecionada;
        /// <summary>
        /// <para>Pessoass Selecionada para vincular com as pessoas autorizadas.</para>
        /// </summary>
        public Lorlaren.Core.Model.Pessoa PessoaSelecionada
        {
            get
            {
                return _pessoaSelecionada;
            }
            // Private so only the constructor sets the owner; every new record and every search is
            // scoped to it.
            private set
            {
                if (object.Equals(_pessoaSelecionada, value))
                {
                    return;
                }

                _pessoaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(PessoaSelecionada));
            }
        }

        private string _nomeFiltro;
        /// <summary>
        /// <para>Valor a ser informado na Pesquisa da view.</para>
        /// </summary>
        public string NomeFiltro
        {
            get
            {
                return _nomeFiltro;
            }
            set
            {
                // Ordinal comparison, so a change only in letter case, such as "ana" to "Ana",
                // still counts as new and notifies.
                if (string.Equals(_nomeFiltro, value, StringComparison.Ordinal))
                {
                    return;
                }

                _nomeFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeFiltro));
            }
        }

        private AtivoInativo? _statusFiltro;
        /// <summary>
        /// <para>Valor a ser informado na Pesquisa da view.</para>
        /// </summary>
        public AtivoInativo? StatusFiltro
        {
            get
            {
                return _statusFiltro;
            }
            set
            {
                // Null means no status filter; PesquisarCommandExecute applies this value in
                // memory after the database query.
                if (Nullable.Equals(_statusFiltro, value))
                {
                    return;
                }

                _statusFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(StatusFiltro));
            }
        }

        public PessoaAutorizado_ViewModel(Pessoa pessoa)
        {
            // Assigned before the check so the check reads through the property; a null person or
            // one with Id 0 throws ArgumentException, while a negative Id passes this test.
            PessoaSelecionada = pessoa;

            if (PessoaSelecionada == null || PessoaSelecionada.Id == 0)
            {
                throw new ArgumentException($"Nenhuma pessoa selecionada para o {nameof(PessoaAutorizado_ViewModel)}");
            }

            // The four flags are only assigned here, so they reflect the session as it was when
            // this instance was built.
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaAutorizadoCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaAutorizadoVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaAutorizadoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaAutorizadoExcluir);

            // Starts with a blank record already bound to the owner and an empty list, so bindings
            // see no null before the first Inicializar or Pesquisar.
            PessoaAutorizadoSelecionado = new PessoaAutorizado() { Pessoa = PessoaSelecionada };
            Autorizados = new System.Collections.Generic.List<PessoaAutorizado>();
        }
        
        /// <summary>
        /// Re-raises all four Permite* names because they read IsBusy, whose changes do not notify
        /// them. Each command calls this after setting IsBusy true and again in finally after
        /// clearing it.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        #region Commands
        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                // Created lazily on first read and cached, so every read returns the same
                // instance, which the execute method later stores in ComandoExecutado.
                return _PesquisarCommand ?? (_PesquisarCommand =
                    new CommandHandler(() => PesquisarCommandExecute()));
            }
        }

        private async void PesquisarCommandExecute()
        {
            if (IsBusy)
            {
                return;
            }

            // Set on the calling thread before Task.Run so a second invocation arriving before the
            // background work starts is rejected by the check above.
            IsBusy = true;
            // The method is async void, so callers cannot await it or observe its failures; the
            // lambda therefore catches every exception itself.
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = PesquisarCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();

                    // Listeners may set ComandoCancelado during this event; returning inside try
                    // still runs finally, so IsBusy is cleared and the after-event fires without
                    // Sucesso being set by this run.
                    AntesExecutarComandoRaise(this, new System.EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    using (Conexao cnn = new Conexao())
                    {
                        // A filter of "Ana" becomes the prefix pattern "Ana%"; when Funcoes.IsNull
                        // reports the filter empty, string.Empty is passed instead.
                        Autorizados = new PessoaAutorizadoDal(cnn).Listar(PessoaSelecionada, Funcoes.IsNull(NomeFiltro) ? string.Empty : $"{NomeFiltro}%");
                    }

                    // StatusFiltro Ativo keeps only active rows, any other non-null value keeps
                    // only Inativo rows, and null keeps the whole loaded list.
                    if (StatusFiltro != null)
                    {
                        if (StatusFiltro == Core.Model.AtivoInativo.Ativo)
                        {
                            Autorizados = Autorizados.FindAll(x => x.Status == AtivoInativo.Ativo);
                        }
                        else
                        {
                            Autorizados = Autorizados.FindAll(x => x.Status == AtivoInativo.Inativo);
                        }
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Only the message reaches the view and Sucesso is not set to true on this
                    // path, so after-event handlers read RespostaComando to learn of the failure.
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

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand =
                    new CommandHandler(() => SalvarCommandExecute()));
            }
        }

        private async void SalvarCommandExecute()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarCommand;

                    // Checked before the before-event, so a denied save never reaches listeners;
                    // the thrown message lands in RespostaComando through the catch. Example:
                    // Editando true with NivelAlterar false is denied even when NivelCadastrar is
                    // true.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                    {
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    }

                    AntesExecutarComandoRaise(this, new System.EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // Runs before the connection opens, so a record that fails validation is never
                    // written and its exception text becomes RespostaComando.
                    PessoaAutorizadoBll.Validar(PessoaAutorizadoSelecionado);

                    using (Conexao cnn = new Conexao())
                    {
                        // Autorizados is not reloaded here, so the list shows the saved change
                        // only after another search.
                        new PessoaAutorizadoDal(cnn).Salvar(PessoaAutorizadoSelecionado);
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

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand =
                    new CommandHandler(() => ExcluirCommandExecute()));
            }
        }

        private async void ExcluirCommandExecute()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ExcluirCommand;

                    // As in the save path, permission is checked before the before-event, and the
                    // exception is turned into RespostaComando by the catch.
                    if (!NivelExcluir)
                    {
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    }

                    AntesExecutarComandoRaise(this, new System.EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    using (Conexao cnn = new Conexao())
                    {
                        // Deletes by the selected record's Id; the in-memory list and the
                        // selection are left unchanged.
                        new PessoaAutorizadoDal(cnn).Excluir((PessoaAutorizadoSelecionado).Id);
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

        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get
            {
                return _InicializarCommand ?? (_InicializarCommand =
                    new CommandHandler(autorizado => InicializarCommandExecute(autorizado)));
            }
        }

        /// <summary>
        /// autorizado is the raw command parameter and may be null or any type.
        /// </summary>
        private async void InicializarCommandExecute(object autorizado)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;

                    AntesExecutarComandoRaise(this, new System.EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    }

                    // Only a PessoaAutorizado with a positive Id is reloaded, so the form edits a
                    // copy read from the database rather than the instance passed in.
                    if ((autorizado as Core.Model.PessoaAutorizado)?.Id > 0)
                    {
                        using (Conexao cnn = new Conexao())
                        {
                            autorizado = new PessoaAutorizadoDal(cnn).Carregar((autorizado as Core.Model.PessoaAutorizado).Id);
                        }

                        // Editando is set here for a stored record; any other parameter clears it
                        // below.
                        Editando = (autorizado as Core.Model.PessoaAutorizado).Id > 0;
                    }
                    else
                    {
                        Editando = false;
                    }

                    // A PessoaAutorizado with Id 0 is kept as passed with Editando false; null or
                    // any other type yields a new record bound to the owner, and saving then needs
                    // the register level.
                    PessoaAutorizadoSelecionado = (autorizado as Core.Model.PessoaAutorizado) ??
                        new PessoaAutorizado()
                        {
                            Pessoa = PessoaSelecionada
                        };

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
