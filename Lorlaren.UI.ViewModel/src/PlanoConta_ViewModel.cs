/*
 * Runs the screen logic for PlanoConta records: search, load for editing, save and delete, each
 * exposed as an ICommand. At construction it reads four access levels from the session; the
 * Permite* flags combine them with IsBusy and, for saving, with the Editando mode. Every command
 * follows the same sequence on a worker thread: guard on IsBusy, set the wait text, raise the
 * before-event so handlers can cancel, call PlanoContaDal over a Conexao that is disposed after
 * use, then record Sucesso or the error message, clear IsBusy, refresh the flags and raise the
 * after-event. InicializarCommand sets Editando, which SalvarCommand later reads to decide which
 * permission a save needs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.UI.ViewModel;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Relies on Base_ViewModel for IsBusy, the wait text, the before/after events,
    /// ComandoCancelado, Sucesso, RespostaComando and property-change notification.
    /// </summary>
    public class PlanoConta_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Each access-level setter also announces the computed Permite* flags that read it,
        /// because those flags have no setters of their own to raise the change.
        /// </summary>
        private bool NivelCadastrar
        {
            get => _NivelCadastrar;
            set {
                if (_NivelCadastrar == value) return;
                _NivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }
        private bool _NivelCadastrar;

        private bool NivelAlterar
        {
            get => _NivelAlterar;
            set {
                if (_NivelAlterar == value) return;
                _NivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        private bool _NivelAlterar;

        private bool NivelVisualizar
        {
            get => _NivelVisualizar;
            set {
                if (_NivelVisualizar == value) return;
                _NivelVisualizar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }
        private bool _NivelVisualizar;

        private bool NivelExcluir
        {
            get => _NivelExcluir;
            set {
                if (_NivelExcluir == value) return;
                _NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        private bool _NivelExcluir;

        /// <summary>
        /// True only after InicializarCommand loads a record whose Id is greater than zero; it
        /// switches PermiteSalvar and the check in SalvarCommandExecute between the alter and
        /// register permissions.
        /// </summary>
        private bool Editando
        {
            get => _Editando;
            set {
                if (_Editando == value) return;
                _Editando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }
        private bool _Editando;

        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;

        public bool PermiteAlterarOuVisualizar => (NivelVisualizar || NivelAlterar) && !IsBusy;

        public bool PermiteExcluir => NivelExcluir && !IsBusy;

        /// <summary>
        /// Example: while editing an existing record with NivelAlterar false and NivelCadastrar
        /// true, the result is false; for a new record the same user gets true.
        /// </summary>
        public bool PermiteSalvar => ((Editando && NivelAlterar) || (!Editando && NivelCadastrar)) && !IsBusy;

        /// <summary>
        /// The access levels are read once here and stay fixed for the life of the view model.
        /// </summary>
        public PlanoConta_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPlanoContaCadastrar);
            NivelVisualizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPlanoContaAlterar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPlanoContaVisualizar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPlanoContaExcluir);
            // NumeroFiltro and IsMovimentacaoFiltro are left null.
            NomeFiltro = string.Empty;
            PlanoContaSelecionado = new PlanoConta();
            PlanosConta = new List<PlanoConta>();
            // The level setters skip notification when the value is unchanged, so a permission
            // that stays false raises nothing; this call announces all four flags regardless.
            CanExecuteAllCommands();
        }

        /// <summary>
        /// Tri-state filter passed as is to PlanoContaDal.Listar.
        /// </summary>
        public bool? IsMovimentacaoFiltro
        {
            get => IsMovimentacaoFiltroPrivado;
            set {
                if (IsMovimentacaoFiltroPrivado == value) return;
                IsMovimentacaoFiltroPrivado = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsMovimentacaoFiltro));
            }
        }
        private bool? IsMovimentacaoFiltroPrivado;

        public string NumeroFiltro
        {
            get => NumeroFiltroPrivado;
            set {
                if (NumeroFiltroPrivado == value) return;
                NumeroFiltroPrivado = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroFiltro));
            }
        }
        private string NumeroFiltroPrivado;

        public string NomeFiltro
        {
            get => NomeFiltroPrivado;
            set {
                if (NomeFiltroPrivado == value) return;
                NomeFiltroPrivado = value;
                Lorlaren_NotifyPropertyChanged(nameof(NomeFiltro));
            }
        }
        private string NomeFiltroPrivado;

        public PlanoConta PlanoContaSelecionado
        {
            get => PlanoContaSelecionadoPrivado;
            set {
                // Assigning the same object again raises no change notification.
                if (Equals(PlanoContaSelecionadoPrivado, value)) return;
                PlanoContaSelecionadoPrivado = value;
                Lorlaren_NotifyPropertyChanged(nameof(PlanoContaSelecionado));
            }
        }
        private PlanoConta PlanoContaSelecionadoPrivado;

        public List<PlanoConta> PlanosConta
        {
            get => _PlanosConta;
            set {
                if (Equals(_PlanosConta, value)) return;
                _PlanosConta = value;
                Lorlaren_NotifyPropertyChanged(nameof(PlanosConta));
            }
        }
        private List<PlanoConta> _PlanosConta;

        /// <summary>
        /// IsBusy is read by every Permite* flag, so after each change to IsBusy this call is
        /// needed for bound controls to re-evaluate them.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarOuVisualizar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
        }

        /// <summary>
        /// Created on first access and then reused.
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));
        private ICommand _PesquisarCommand;

        private async void PesquisarCommandExecute()
        {
            // The busy check and flag are set before Task.Run, so a second invocation arriving
            // before the worker starts returns at once.
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    // Lets handlers of the before and after events tell which command is running.
                    ComandoExecutado = PesquisarCommand;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();

                    // A handler can set ComandoCancelado to stop here; the return still runs the
                    // finally block, so the after-event fires even for a cancelled command.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (var _Conexao = new Conexao())
                    {
                        // The name filter becomes a prefix pattern, e.g. "Caixa" is sent as
                        // "Caixa%"; when Funcoes.IsNull reports it empty, an empty string is sent
                        // instead.
                        PlanosConta = new PlanoContaDal(_Conexao).Listar((Funcoes.IsNull(NomeFiltro) ? string.Empty : NomeFiltro + "%"), IsMovimentacaoFiltro, null);
                    }
                    // The number filter is applied in memory to the list already returned,
                    // replacing PlanosConta a second time.
                    if (!Funcoes.IsNull(NumeroFiltro))
                        PlanosConta = PlanosConta.FindAll(p => Funcoes.Like(p.Numero, NumeroFiltro, true));
                    // Sucesso is set only when every step above completed.
                    Sucesso = true;
                }
                catch (Exception _Ex)
                {
                    // Exceptions are not rethrown; the message goes to RespostaComando and the
                    // exception to the log.
                    RespostaComando = _Ex.Message;
                    Funcoes.GravarLog(_Ex);
                }
                finally
                {
                    // Runs on success, error and cancellation alike, so the busy state is always
                    // released.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand SalvarCommand => _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));
        private ICommand _SalvarCommand;

        private async void SalvarCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _SalvarCommand;
                    // The permission is checked again here, independently of PermiteSalvar.
                    // Example: Editando true and NivelAlterar false throws before any handler or
                    // database call.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Validation happens before a connection is opened; a validation exception
                    // ends up in RespostaComando like any other error.
                    Business.PlanoContaBll.Validar(PlanoContaSelecionado);

                    using (var _Conexao = new Conexao())
                    {
                        new PlanoContaDal(_Conexao).Salvar(PlanoContaSelecionado);
                    }
                    Sucesso = true;
                }
                catch (Exception _Ex)
                {
                    RespostaComando = _Ex.Message;
                    Funcoes.GravarLog(_Ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        public ICommand ExcluirCommand => _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));
        private ICommand _ExcluirCommand;

        private async void ExcluirCommandExecute()
        {
            if (IsBusy) return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    ComandoExecutado = _ExcluirCommand;
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    // Checked before the before-event, so a user without delete permission never
                    // reaches the database call.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (var _Conexao = new Conexao())
                    {
                        // Only the Id of the selected record is sent to the delete.
                        new PlanoContaDal(_Conexao)   .Excluir(PlanoContaSelecionado.Id);
                    }
                    Sucesso = true;
                }
                catch (Exception _Ex)
                {
                    RespostaComando = _Ex.Message;
                    Funcoes.GravarLog(_Ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// The command parameter arrives as plano; the other commands ignore theirs.
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler(plano => InicializarCommandExecute(plano)));
        private ICommand _InicializarCommand;

        private async void InicializarCommandExecute(object plano)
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
                    if (ComandoCancelado) return;

                    // A passed record is reloaded from the database by Id, so editing starts from
                    // the stored values rather than the caller's copy; an Id greater than zero
                    // turns on edit mode.
                    if (plano != null)
                    {
                        using (var _Conexao = new Conexao())
                        {
                            plano = new PlanoContaDal(_Conexao).Carregar((plano as PlanoConta).Id);
                        }
                        Editando = (plano as PlanoConta).Id > 0;
                    }
                    else
                        Editando = false;
                    // With no parameter, a new empty PlanoConta becomes the selection and Editando
                    // stays false, so saving requires the register permission.
                    PlanoContaSelecionado = plano as PlanoConta ?? new PlanoConta();
                    Sucesso = true;
                }
                catch (Exception _Ex)
                {
                    RespostaComando = _Ex.Message;
                    Funcoes.GravarLog(_Ex);
                }
                finally
                {
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
    }
}
