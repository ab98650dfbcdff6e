/*
 * View model for vehicle records: it reads the current session's vehicle access levels once, turns
 * them into the Permite* flags a view can bind to, and runs four commands that load, list, save
 * and delete Veiculo rows through VeiculoDal. Each command uses the same pattern. It sets IsBusy
 * before starting the background task, so a second call is refused. It raises
 * AntesExecutarComandoRaise and stops if ComandoCancelado is set. On failure it writes the message
 * to RespostaComando and logs it. In finally it always clears IsBusy, refreshes the Permite* flags
 * and raises DepoisExecutarComandoRaise. VeiculoSelecionado is the record that Inicializar fills
 * and that Salvar and Excluir act on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Lorlaren.Core.Dal;
using Lorlaren.Tools;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Model;
using Lorlaren.UI.ViewModel;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Editing mode is the Editando flag. Inicializar sets it, and PermiteSalvar and Salvar read it
    /// to decide whether the change-level or the create-level permission applies.
    /// </summary>
    public class Veiculo_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Permission levels come from Sessao.Current only here, so a change of rights during the
        /// session is not seen by an open view model. The filter defaults to all plates and active
        /// vehicles only, and VeiculoSelecionado and Veiculos start non-null so bindings have
        /// something to read before any command runs.
        /// </summary>
        public Veiculo_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVeiculoCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVeiculoVisualizar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVeiculoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVeiculoExcluir);

            FiltroPlaca = string.Empty;
            FiltroSomenteAtivos = true;

            VeiculoSelecionado = new Veiculo();
            Veiculos = new List<Veiculo>();
        }

        #region Niveis Acesso Tela

        bool _nivelCadastrar = false;
        /// <summary>
        /// Each Nivel* setter returns early on an unchanged value and otherwise notifies the
        /// derived Permite* properties that read it, because those have no backing field and would
        /// never be refreshed on their own.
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

        bool _nivelAlterar = false;
        protected bool NivelAlterar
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

        bool _nivelVisualizar = false;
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

        bool _nivelExcluir = false;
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

        bool _editando = false;
        /// <summary>
        /// Editando decides whether Salvar is an update (Editando true, checked against
        /// NivelAlterar) or an insert (checked against NivelCadastrar). Inicializar sets it from
        /// the loaded record's Id.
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

        public bool PermiteCadastrar
        {
            get { return NivelCadastrar && !IsBusy; }
        }

        public bool PermiteAlterarOuVisualizar
        {
            // Either visualize or change rights are enough to open a record; both are blocked
            // while a command is busy.
            get { return (NivelVisualizar || NivelAlterar) && !IsBusy; }
        }

        public bool PermiteExcluir
        {
            get { return NivelExcluir && !IsBusy; }
        }

        public bool PermiteSalvar
        {
            // Example: Editando true, NivelAlterar false, NivelCadastrar true gives false, because
            // an existing record needs change rights even when the user may create records.
            get { return ((Editando && NivelAlterar) || (!Editando && NivelCadastrar)) && !IsBusy; }
        }

        #endregion

        #region Variaveis

        string _filtroPlaca;
        public string FiltroPlaca
        {
            get { return _filtroPlaca; }
            set
            {
                // Ordinal comparison, so a change of letter case alone still counts as a new value
                // and is notified.
                if (string.Equals(_filtroPlaca, value, StringComparison.Ordinal))
                    return;

                _filtroPlaca = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPlaca));
            }
        }

        bool _filtroSomenteAtivos;
        public bool FiltroSomenteAtivos
        {
            get { return _filtroSomenteAtivos; }
            set
            {
                if (_filtroSomenteAtivos == value)
                    return;

                _filtroSomenteAtivos = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroSomenteAtivos));
            }
        }

        Veiculo _veiculoSelecionado;
        public Veiculo VeiculoSelecionado
        {
            get { return _veiculoSelecionado; }
            set
            {
                // Equals(object, object) is true for the same instance, so assigning the already
                // selected vehicle sends no notification.
                if (Equals(_veiculoSelecionado, value))
                    return;

                _veiculoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(VeiculoSelecionado));
            }
        }

        List<Veiculo> _veiculos;
        public List<Veiculo> Veiculos
        {
            get { return _veiculos; }
            set
            {
                if (Equals(_veiculos, value))
                    return;

                _veiculos = value;
                Lorlaren_NotifyPropertyChanged(nameof(Veiculos));
            }
        }

        #endregion 

        #region Commands

        /// <summary>
        /// The four Permite* properties all read IsBusy, so every command calls this just after
        /// IsBusy changes to make the view re-read them.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        ICommand _InicializarCommand;
        public ICommand InicializarCommand
        {
            get
            {
                // The handler is created on first read and cached, so the same ICommand instance
                // is returned each time and can be compared with ComandoExecutado.
                return _InicializarCommand ?? (_InicializarCommand = new
                    CommandHandler(veiculo => 
                    InicializarCommandExecute(veiculo
                    )));
            }
        }

        /// <summary>
        /// The argument is either a Veiculo to open or null for a new one. A non-null Veiculo is
        /// reloaded by Id from the database, so the screen gets the stored state rather than the
        /// list row that was passed in.
        /// </summary>
        private async void InicializarCommandExecute(object veiculo)
        {
            if (IsBusy)
                return;

            // Set before Task.Run so a second click arriving before the task starts already sees
            // IsBusy and returns.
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

                    // Returning here still runs finally, so IsBusy is cleared and
                    // DepoisExecutarComandoRaise fires even when a listener cancels.
                    if (ComandoCancelado)
                        return;
                    
                    if(veiculo != null)
                    {
                        Veiculo f = veiculo as Veiculo;
                        using (Conexao conexao = new Conexao())
                        {
                            VeiculoDal dalMarca = new VeiculoDal(conexao);
                            veiculo = dalMarca.Carregar(f.Id);
                        }
                        // Editando follows the loaded record's Id. A null argument clears it
                        // below.
                        Editando = (veiculo as Veiculo).Id > 0;
                    }
                    Veiculo veiculoSel = veiculo as Veiculo;
                    // A null argument, or a value that is not a Veiculo, starts a blank record
                    // with Editando false, so a later Salvar is checked as an insert.
                    if (veiculoSel == null)
                    {
                        Editando = false;
                        veiculoSel = new Veiculo();
                        // Default body and wheel types for a new vehicle: Truck and Aberta.
                        veiculoSel.TipoRodado = VeiculoRodado.Truck;
                        veiculoSel.TipoCarroceria = VeiculoCarroceria.Aberta;
                    }
                    VeiculoSelecionado = veiculoSel;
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

        ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand ?? (_PesquisarCommand = new
                    CommandHandler(() =>
                    PesquisarCommandExecute()
                    ));
            }
        }

        /// <summary>
        /// Replaces Veiculos with a fresh list from VeiculoDal.Listar, filtered by plate prefix and
        /// active status.
        /// </summary>
        protected async void PesquisarCommandExecute()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    ComandoExecutado = PesquisarCommand;
                    TextoAguardar = "Aguarde, pesquisando...";

                    CanExecuteAllCommands();

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    using (Conexao conexao = new Conexao())
                    {
                        VeiculoDal dal = new VeiculoDal(conexao);
                        // The plate filter gets a trailing % so it works as a prefix, for example
                        // "ABC" becomes "ABC%"; when Funcoes.IsNull(FiltroPlaca) holds, an empty
                        // string is passed instead.
                        Veiculos = dal.Listar(Funcoes.IsNull(FiltroPlaca) ? string.Empty : FiltroPlaca + "%", FiltroSomenteAtivos);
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

        ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new
                    CommandHandler(() =>
                    SalvarCommandExecute()
                    ));
            }
        }

        /// <summary>
        /// Persists VeiculoSelecionado through VeiculoDal.Salvar after a permission check and
        /// VeiculoBll.Validar. Both raise exceptions, which end up in RespostaComando.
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

                    // Same rule as PermiteSalvar, checked again here because the command can be
                    // invoked whatever the bound flag shows. The throw lands in the catch below,
                    // so the user sees this message in RespostaComando.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    // Validation runs before the connection is opened, so an invalid record never
                    // reaches the database.
                    VeiculoBll.Validar(VeiculoSelecionado);

                    using (Conexao conexao = new Conexao())
                    {
                        VeiculoDal dalVeiculo = new VeiculoDal(conexao);
                        dalVeiculo.Salvar(VeiculoSelecionado);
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


        ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new
                    CommandHandler(() =>
                    ExcluirCommandExecute()
                    ));
            }
        }

        /// <summary>
        /// Deletes the vehicle whose Id is in VeiculoSelecionado. Nothing here clears the selection
        /// or the Veiculos list afterwards.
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

                    // The permission is checked before the Antes event, so listeners are not
                    // notified of a delete the user may not perform.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());

                    if (ComandoCancelado)
                        return;

                    using (Conexao conexao = new Conexao())
                    {
                        VeiculoDal dal = new VeiculoDal(conexao);
                        dal.Excluir(VeiculoSelecionado.Id);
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
    }
}
