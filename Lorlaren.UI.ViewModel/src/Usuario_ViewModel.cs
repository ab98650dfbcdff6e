/*
 * Backs a user-maintenance screen. The constructor reads the session's four permission flags once,
 * and the Permite* properties combine them with IsBusy and the edit mode. Search, initialize,
 * save, delete and change-password commands each run their work on a background task behind an
 * IsBusy guard. Once that task starts, each command records ComandoExecutado and TextoAguardar,
 * and in finally it clears IsBusy, refreshes the Permite* notifications and raises the
 * after-command event. Errors are not rethrown: their message goes to RespostaComando and they are
 * logged. Saving diffs the user's stored access levels, modules and companies against the edited
 * ones inside one transaction, and InicializarCommand sets Editando, which decides whether saving
 * needs the change or the register permission.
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
    public class Usuario_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// The four nivel fields hold the session permission results. They are assigned only in the
        /// constructor, so they stay fixed for the life of this view model.
        /// </summary>
        private bool nivelCadastrar;
        private bool nivelAlterar;
        private bool nivelVisualizar;
        private bool nivelExcluir;
        /// <summary>
        /// False until InicializarCommand loads a stored user with Id &gt; 0. It is read both by
        /// PermiteSalvar and by the permission check inside the save command.
        /// </summary>
        private bool editando;
        private string nomeBusca;
        /// <summary>
        /// Tri-state search filter: true maps to AtivoInativo.Ativo, false to AtivoInativo.Inativo,
        /// and null passes no status to the search.
        /// </summary>
        private bool? statusBusca;
        private List<Usuario> usuarios;
        private Usuario usuarioSelecionado;

        /// <summary>
        /// Each Nivel setter returns early when the value is unchanged, then notifies every
        /// Permite* property that reads it so bound controls re-evaluate. NivelCadastrar feeds both
        /// PermiteCadastrar and PermiteSalvar.
        /// </summary>
        private bool NivelCadastrar
        {
            get { return this.nivelCadastrar; }
            set
            {
                if (this.nivelCadastrar.Equals(value))
                    return;

                this.nivelCadastrar = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        private bool NivelAlterar
        {
            get { return this.nivelAlterar; }
            set
            {
                if (this.nivelAlterar.Equals(value))
                    return;

                this.nivelAlterar = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        /// <summary>
        /// NivelVisualizar only feeds PermiteAlterarOuVisualizar, so unlike the others it raises no
        /// PermiteSalvar notification.
        /// </summary>
        private bool NivelVisualizar
        {
            get { return this.nivelVisualizar; }
            set
            {
                if (this.nivelVisualizar.Equals(value))
                    return;

                this.nivelVisualizar = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }

        private bool NivelExcluir
        {
            get { return this.nivelExcluir; }
            set
            {
                if (this.nivelExcluir.Equals(value))
                    return;

                this.nivelExcluir = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                this.Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>
        /// Also notifies PermiteSalvar, because the save rule switches between the change and the
        /// register permission as this flag flips.
        /// </summary>
        public bool Editando
        {
            get { return this.editando; }
            private set
            {
                if (this.editando.Equals(value))
                    return;

                this.editando = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                this.Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        /// <summary>
        /// The Permite* values are computed on every read and are false while IsBusy is set.
        /// CanExecuteAllCommands re-raises their notifications whenever a command changes IsBusy.
        /// </summary>
        public bool PermiteCadastrar { get { return this.NivelCadastrar && (!IsBusy); } }

        public bool PermiteAlterarOuVisualizar { get { return (this.NivelVisualizar || this.NivelAlterar) && (!IsBusy); } }

        public bool PermiteExcluir { get { return this.NivelExcluir && (!IsBusy); } }

        /// <summary>
        /// Example: Editando true, NivelAlterar true, NivelCadastrar false, not busy gives true.
        /// The same flags with Editando false give false, because registering a new user needs
        /// NivelCadastrar.
        /// </summary>
        public bool PermiteSalvar { get { return ((this.Editando && this.NivelAlterar) || (!this.Editando && this.NivelCadastrar)) && (!IsBusy); } }

        /// <summary>
        /// Permissions are assigned through the property setters, so change notifications already
        /// fire during construction. StatusBusca starts at true, so the first search filters on
        /// Ativo, and UsuarioSelecionado starts as a non-null empty Usuario.
        /// </summary>
        public Usuario_ViewModel()
        {
            this.NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivUsuarioCadastrar);
            this.NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivUsuarioVisualizar);
            this.NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivUsuarioAlterar);
            this.NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivUsuarioExcluir);
            this.NomeBusca = string.Empty;
            this.StatusBusca = true;
            this.UsuarioSelecionado = new Usuario();
            this.Usuarios = new List<Usuario>();
        }

        public string NomeBusca
        {
            get { return nomeBusca; }
            set
            {
                // Ordinal comparison, so a change that only alters letter case still counts as a
                // change and notifies.
                if (string.Equals(this.nomeBusca, value, StringComparison.Ordinal)) return; this.nomeBusca = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(NomeBusca));
            }
        }

        public bool? StatusBusca
        {
            get { return statusBusca; }
            set
            {
                // Compares through Nullable Equals, so null against null counts as unchanged and
                // raises no notification.
                if (StatusBusca.Equals(value))
                    return;

                this.statusBusca = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(StatusBusca));
            }
        }

        public List<Usuario> Usuarios
        {
            get { return usuarios; }
            set
            {
                // object.Equals on a list compares references. Assigning a new list, such as the
                // one each search returns, always notifies even if its contents match, while
                // reassigning the same instance does not.
                if (object.Equals(this.usuarios, value)) return; this.usuarios = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Usuarios));
            }
        }

        public Usuario UsuarioSelecionado
        {
            get { return usuarioSelecionado; }
            set
            {
                if (object.Equals(this.usuarioSelecionado, value)) return; this.usuarioSelecionado = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(UsuarioSelecionado));
            }
        }

        /// <summary>
        /// Raises notifications for the four Permite* properties so the UI re-reads them after
        /// IsBusy flips. The commands call it right after setting IsBusy and again in finally.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterarOuVisualizar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
        }

        /// <summary>
        /// Created lazily on first read and cached, so the getter returns the same instance every
        /// time. That cached field is what PesquisarCommandExecute stores in ComandoExecutado, and
        /// it is non-null by the time the command runs.
        /// </summary>
        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                if (this._PesquisarCommand == null)
                {
                    this._PesquisarCommand = new CommandHandler(() => this.PesquisarCommandExecute());
                }
                return this._PesquisarCommand;
            }
        }
        private async void PesquisarCommandExecute()
        {
            if (IsBusy) return;
            await Task.Run(() =>
            {
                try
                {
                    this.ComandoExecutado = _PesquisarCommand;
                    this.TextoAguardar = "Aguarde, pesquisando...";
                    base.IsBusy = true;
                    this.CanExecuteAllCommands();

                    // Example: statusBusca true gives Ativo, false gives Inativo, and null gives a
                    // null AtivoInativo?.
                    AtivoInativo? status = statusBusca != null ? statusBusca.Value == true ? AtivoInativo.Ativo : AtivoInativo.Inativo : default(AtivoInativo?);

                    using (Conexao conexao = new Conexao())
                    {
                        // Usuarios is replaced from the background task, so its change
                        // notification is raised on that thread. The connection is disposed when
                        // the using block ends.
                        this.Usuarios = new UsuarioDal(conexao).Listar(nomeBusca, status, CargaBusca.Completa);
                    }

                    // Sucesso is set only when the search completes. On an exception,
                    // RespostaComando gets the message and Sucesso is not touched.
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Runs after success, failure or an early return: it clears IsBusy, refreshes
                    // the Permite* properties and raises the after-command event.
                    IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }



        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                if (this._SalvarCommand == null)
                {
                    this._SalvarCommand = new CommandHandler(() => this.SalvarCommandExecute());
                }
                return this._SalvarCommand;
            }
        }
        private async void SalvarCommandExecute()
        {
            if (IsBusy) return;
            // IsBusy is set before Task.Run, so a second invocation arriving before the task
            // starts is turned away by the check above.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    this.TextoAguardar = "Aguarde, salvando...";
                    this.CanExecuteAllCommands();
                    this.ComandoExecutado = _SalvarCommand;
                    // Repeats the PermiteSalvar rule on the worker: an edited user needs
                    // NivelAlterar and a new one needs NivelCadastrar. The thrown message ends up
                    // in RespostaComando.
                    if ((this.Editando && !this.NivelAlterar) || (!this.Editando && !this.NivelCadastrar)) throw new Exception("Usuário sem permissão para excutar esta ação");

                    // Handlers may set ComandoCancelado. Returning from the lambda still runs
                    // finally, but nothing is written and Sucesso stays unset.
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;

                    // Validation runs before any connection is opened, so a throw here means no
                    // database work happens.
                    UsuarioBll.Validar(this.UsuarioSelecionado);

                    using (Conexao conexao = new Conexao())
                    {
                        // Every delete, the user save and every insert below share this
                        // transaction. Commit is the last step, so an exception anywhere leaves it
                        // uncalled.
                        conexao.StartTransaction();

                        // niveisAntes holds the access levels stored for this user, and
                        // niveisRemovidos those no longer in its NiveisAcesso list; those are the
                        // ones deleted below. A new user (Id <= 0) skips this and keeps an empty list.
                        List<NivelAcesso> niveisAntes = new List<NivelAcesso>();
                        if (this.UsuarioSelecionado.Id > 0)
                        {
                            niveisAntes = new NivelAcessoDal(conexao).Listar(this.UsuarioSelecionado);
                            // Example: stored level ids {1,2,3} and edited list {2,3,4} give
                            // niveisRemovidos {1}. The insert loop further down then adds 4.
                            List<NivelAcesso> niveisRemovidos = niveisAntes.FindAll(a => (!this.UsuarioSelecionado.NiveisAcesso.Exists(d => (d.Id == a.Id))));

                            for (int i = 0; i < niveisRemovidos.Count; i++)
                            {
                                // A removed level is looked up by Id in the NivelAcessoBll.Niveis
                                // catalog, and one not found there is not deleted.
                                NivelAcesso NivelAcesso = NivelAcessoBll.Niveis.Find(n => (n.Id == niveisRemovidos[i].Id));
                                if (NivelAcesso != null)
                                {
                                    new NivelAcessoDal(conexao).Excluir(this.UsuarioSelecionado, NivelAcesso);
                                }
                            }
                        }

                        List<Modulo> modulosAntes = new List<Modulo>();
                        if (this.UsuarioSelecionado.Id > 0)
                        {
                            modulosAntes = new UsuarioModuloDal(conexao).Listar(this.UsuarioSelecionado);
                            // Modules are compared with ==. A module stored but absent from
                            // UsuarioSelecionado.Modulos is deleted, and the ones that remain are
                            // kept for the insert step.
                            List<Modulo> modulosRemovidos = modulosAntes.FindAll(a => (!this.UsuarioSelecionado.Modulos.Exists(d => (d == a))));

                            foreach (var modulo in modulosRemovidos)
                                new UsuarioModuloDal(conexao).Excluir(this.UsuarioSelecionado, modulo);
                        }

                        List<int> empresasantes = new List<int>();
                        if (this.UsuarioSelecionado.Id > 0)
                        {
                            empresasantes = new UsuarioEmpresaDal(conexao).Listar(this.UsuarioSelecionado);
                            // Companies are plain int ids. Example: stored {10,20} and edited {20}
                            // give empresasRemovidas {10}.
                            List<int> empresasRemovidas = empresasantes.FindAll(a => (!this.UsuarioSelecionado.Empresas.Exists(d => (d == a))));

                            foreach (var empresa in empresasRemovidas)
                                new UsuarioEmpresaDal(conexao).Excluir(this.UsuarioSelecionado, empresa);
                        }

                        if (this.UsuarioSelecionado.Id > 0)
                        {
                            new UsuarioDal(conexao).Carregar(this.UsuarioSelecionado.Id, CargaBusca.Simples);
                        }
                        // The user row is saved after all deletions and before any inserts of
                        // levels, modules and companies.
                        new UsuarioDal(conexao).Salvar(this.UsuarioSelecionado);

                        for (int i = 0; i < UsuarioSelecionado.NiveisAcesso.Count; i++)
                        {
                            // Inserts only levels missing from niveisAntes. For a new user
                            // niveisAntes is empty, so every level in the list is inserted whether
                            // or not Salvar has set an Id.
                            if ((this.UsuarioSelecionado.Id <= 0) || (!niveisAntes.Exists(n => (n.Id == this.UsuarioSelecionado.NiveisAcesso[i].Id))))
                            {
                                NivelAcesso NivelAcesso = NivelAcessoBll.Niveis.Find(n => (n.Id == this.UsuarioSelecionado.NiveisAcesso[i].Id));
                                if (NivelAcesso != null)
                                {
                                    new NivelAcessoDal(conexao).Salvar(this.UsuarioSelecionado, NivelAcesso);
                                }
                            }
                        }

                        // modulosAntes and empresasantes are empty for a new user, so all modules
                        // and companies are inserted. For an existing user, only those not stored
                        // before are inserted.
                        var modulossalvar = this.UsuarioSelecionado.Modulos.FindAll(d => (!modulosAntes.Exists(a => (a == d))));
                        foreach (var item in modulossalvar)
                            new UsuarioModuloDal(conexao).Salvar(this.UsuarioSelecionado, item);

                        var empresasalvar = this.UsuarioSelecionado.Empresas.FindAll(d => (!empresasantes.Exists(a => (a == d))));
                        foreach (var item in empresasalvar)
                            new UsuarioEmpresaDal(conexao).Salvar(this.UsuarioSelecionado, item);

                        conexao.Commit();
                    }
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _AlterarSenhaCommand;
        public ICommand AlterarSenhaCommand
        {
            get
            {
                if (this._AlterarSenhaCommand == null)
                {
                    this._AlterarSenhaCommand = new CommandHandler(() => this.AlterarSenhaCommandExecute());
                }
                return this._AlterarSenhaCommand;
            }
        }
        /// <summary>
        /// Follows the save command's busy, before-event and finally sequence, but runs no
        /// permission check before raising the before-command event.
        /// </summary>
        private async void AlterarSenhaCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    this.TextoAguardar = "Aguarde, salvando...";
                    this.CanExecuteAllCommands();
                    this.ComandoExecutado = _AlterarSenhaCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    // A cancel returns before Sucesso is set, while finally still clears IsBusy
                    // and raises the after-command event.
                    if (this.ComandoCancelado) return;

                    using (Conexao conexao = new Conexao())
                    {

                    }
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get
            {
                if (this._ExcluirCommand == null)
                {
                    this._ExcluirCommand = new CommandHandler(() => this.ExcluirCommandExecute());
                }
                return this._ExcluirCommand;
            }
        }
        private async void ExcluirCommandExecute()
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    this.TextoAguardar = "Aguarde, excluindo...";
                    this.CanExecuteAllCommands();
                    this.ComandoExecutado = _ExcluirCommand;
                    // Checked on the worker even though PermiteExcluir already hides the action
                    // without NivelExcluir.
                    if (!this.NivelExcluir) throw new Exception("Usuário sem permissão para excutar esta ação");

                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;

                    using (Conexao conexao = new Conexao())
                    {
                        // Deletes by the selected user's Id alone, without a transaction, and
                        // leaves UsuarioSelecionado and Usuarios as they are.
                        new UsuarioDal(conexao).Excluir(this.UsuarioSelecionado.Id);
                    }
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get
            {
                if (this._InicializarCommand == null)
                {
                    // The command parameter arrives as object: a Usuario to edit, or null to start
                    // a new one.
                    this._InicializarCommand = new CommandHandler((usuario) => this.InicializarCommandExecute(usuario));
                }
                return this._InicializarCommand;
            }
        }
        private async void InicializarCommandExecute(object usuario)
        {
            if (IsBusy) return;
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    this.TextoAguardar = "Aguarde, inicializando...";
                    this.CanExecuteAllCommands();
                    this.ComandoExecutado = _InicializarCommand;

                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado) return;

                    if (usuario != null)
                    {
                        using (Conexao conexao = new Conexao())
                        {
                            // Reloads the user completely by Id, replacing the passed instance so
                            // editing starts from the stored data. A non-Usuario argument makes
                            // the cast null, and the Id access throws into the catch below.
                            usuario = new UsuarioDal(conexao).Carregar((usuario as Usuario).Id, CargaBusca.Completa);
                        }
                        // Editando is true when a stored user is passed; with a null argument it
                        // is cleared, and it decides which permission applies on save.
                        this.Editando = ((usuario as Usuario).Id > 0);
                    }
                    else
                    {
                        this.Editando = false;
                    }
                    // With a null argument this falls back to a fresh Usuario, so the form starts
                    // empty and save treats it as a new user.
                    this.UsuarioSelecionado = usuario as Usuario ?? new Usuario();

                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
    }
}
