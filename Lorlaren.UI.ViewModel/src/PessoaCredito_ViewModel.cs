/*
 * Backs a screen that loads, lists, saves, deletes and returns credits of one person for one
 * FaturaTipo. Permission flags are read from the current session in the constructor and combined
 * with IsBusy into the Permite properties a view can bind to. Each command runs its work inside
 * Task.Run and follows the same sequence: set IsBusy, record ComandoExecutado, usually raise
 * AntesExecutarComando and stop if ComandoCancelado, do the database work, then clear IsBusy and
 * raise DepoisExecutarComando in finally. Errors are logged and their message is put in
 * RespostaComando. PessoaSelecionada and Tipo must be set before Inicializar or Atualizar runs,
 * since both read them.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public class PessoaCredito_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// The three Nivel flags hold the session's permissions for credits, and Editando tells
        /// whether CreditoSelecionado is an existing record; each setter re-notifies the Permite
        /// properties derived from it.
        /// </summary>
        bool nivelCadastrar;
        bool nivelAlterar;
        bool nivelExcluir;
        bool editando;

        private bool NivelCadastrar
        {
            get => nivelCadastrar;
            set
            {
                if (nivelCadastrar == value)
                    return;

                nivelCadastrar = value;

                // PermiteSalvar is raised too because its branch for a new credit reads
                // NivelCadastrar.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        private bool NivelAlterar
        {
            get => nivelAlterar;
            set
            {
                if (nivelAlterar == value)
                    return;

                nivelAlterar = value;

                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                // PermiteSalvar's branch for an existing credit reads NivelAlterar, so it is
                // notified along with PermiteAlterar.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        private bool NivelExcluir
        {
            get => nivelExcluir;
            set
            {
                if (nivelExcluir == value)
                    return;

                nivelExcluir = value;

                // Only PermiteExcluir depends on this flag, so PermiteSalvar is not raised here.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        private bool Editando
        {
            get => editando;
            set
            {
                if (editando == value)
                    return;

                editando = value;

                // Changing Editando switches which branch of PermiteSalvar applies.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }

        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;

        public bool PermiteAlterar => NivelAlterar && !IsBusy;

        public bool PermiteExcluir => NivelExcluir && !IsBusy;

        /// <summary>
        /// Traced: Editando true, NivelAlterar true and IsBusy true gives true; Editando false,
        /// NivelCadastrar true and IsBusy true gives false.
        /// </summary>
        public bool PermiteSalvar => (Editando && NivelAlterar) || (!Editando && NivelCadastrar && !IsBusy);

        private List<PessoaCredito> _Creditos;
        public List<PessoaCredito> Creditos
        {
            get => _Creditos;
            set
            {
                // List does not override Equals, so this compares references; assigning the same
                // instance after changing its items returns here without notifying.
                if (Equals(_Creditos, value))
                    return;

                _Creditos = value;
                // TotalCreditos is computed from this list, so it is notified whenever the list is
                // replaced.
                Lorlaren_NotifyPropertyChanged(nameof(TotalCreditos));
                Lorlaren_NotifyPropertyChanged(nameof(Creditos));
            }
        }

        private PessoaCredito _CreditoSelecionado;
        public PessoaCredito CreditoSelecionado
        {
            get => _CreditoSelecionado;
            set
            {
                if (Equals(_CreditoSelecionado, value))
                    return;

                _CreditoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(CreditoSelecionado));
            }
        }

        private Pessoa _PessoaSelecionada;
        public Pessoa PessoaSelecionada
        {
            get => _PessoaSelecionada;
            set
            {
                if (Equals(_PessoaSelecionada, value))
                    return;

                _PessoaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(PessoaSelecionada));
            }
        }

        private FaturaTipo _Tipo;
        public FaturaTipo Tipo
        {
            get => _Tipo;
            set
            {
                if (_Tipo == value)
                    return;

                _Tipo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }

        /// <summary>
        /// Summed again on every read; negative values lower the total, e.g. credits of 100 and -30
        /// give 70, and an empty list gives 0.
        /// </summary>
        public decimal TotalCreditos => Creditos.Sum(c => c.Valor);

        public PessoaCredito_ViewModel() : base()
        {
            // Permissions are read once here, so later changes in the session are not reflected in
            // this instance.
            NivelCadastrar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivPessoaCreditoCadastrar);
            NivelAlterar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivPessoaCreditoAlterar);
            NivelExcluir = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivPessoaCreditoExcluir);

            // At this point Tipo still holds its default and PessoaSelecionada is null, so this
            // placeholder carries neither a chosen type nor a person.
            CreditoSelecionado = new PessoaCredito
            {
                IdEmpresa = Business.Sessao.Current.Acesso.Empresa.Id,
                Tipo = this.Tipo,
                Pessoa = this.PessoaSelecionada,
            };

            // Starting with an empty list lets TotalCreditos return 0 before Atualizar has run.
            Creditos = new List<PessoaCredito>();
        }

        /// <summary>
        /// Every Permite property reads IsBusy, so the commands call this after changing IsBusy to
        /// refresh them, together with TotalCreditos after Creditos may have been replaced.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
            Lorlaren_NotifyPropertyChanged(nameof(TotalCreditos));
        }

        #region --- Comandos ---

        #region --- Inicializar ---

        private ICommand _InicializarCommand;
        /// <summary>
        /// Created on first read and reused afterwards; the same instance is stored in
        /// ComandoExecutado so handlers can tell which command ran.
        /// </summary>
        public ICommand InicializarCommand
        {
            get
            {
                if (_InicializarCommand == null)
                    _InicializarCommand = new Tools.CommandHandler(CanBack => InicializarCommandExecute(CanBack));

                return _InicializarCommand;
            }
        }

        /// <summary>
        /// Expects a PessoaCredito or null; any other type fails the cast inside the try block and
        /// ends up in RespostaComando.
        /// </summary>
        private async void InicializarCommandExecute(object _credito)
        {
            if (IsBusy)
                return;

            // This check runs before the try block, so this exception is not turned into
            // RespostaComando like the errors inside Task.Run.
            if (PessoaSelecionada == null || PessoaSelecionada.Id == 0)
                throw new ArgumentException("Nenhuma pessoa selecionada para o PessoaCredito_ViewModel");

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _InicializarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning from inside try still runs finally, so IsBusy is cleared and
                    // DepoisExecutarComando is raised on cancellation, while Sucesso is left
                    // untouched.
                    if (ComandoCancelado) return;

                    PessoaCredito credito = (PessoaCredito)_credito;
                    // A null credit or one with Id 0 is not loaded, and is saved as a new
                    // credit.
                    if (credito?.Id > 0)
                    {
                        using (Conexao c = new Conexao())
                        {
                            // The full record is reloaded by Id, so any unsaved changes on the
                            // object passed in are replaced by the stored values.
                            credito = new PessoaCreditoDal(c).Carregar(credito.Id, CargaBusca.Completa);
                        }

                        Editando = credito.Id > 0;
                    }
                    else
                        Editando = false;

                    // Only a null credit gets a new placeholder; an object with Id 0 is kept as it
                    // was passed, with its own fields.
                    CreditoSelecionado = credito ?? new PessoaCredito()
                    {
                        IdEmpresa = Business.Sessao.Current.Acesso.Empresa.Id,
                        Tipo = this.Tipo,
                        Pessoa = this.PessoaSelecionada,
                    };

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Tools.Funcoes.GravarLog(ex);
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

        #region --- Atualizar ---

        private ICommand _AtualizarCommand;
        public ICommand AtualizarCommand
        {
            get
            {
                if (_AtualizarCommand == null)
                    _AtualizarCommand = new Tools.CommandHandler(() => AtualizarCommandExecute());

                return _AtualizarCommand;
            }
        }

        /// <summary>
        /// This command loads Creditos with the credits of PessoaSelecionada for the current Tipo
        /// and raises DepoisExecutarComando with Sucesso set.
        /// </summary>
        private async void AtualizarCommandExecute()
        {
            if (IsBusy)
                return;

            // Setting IsBusy before Task.Run makes a second call that arrives while the task is
            // being scheduled return at the check above.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _AtualizarCommand;

                    using (Conexao c = new Conexao())
                    {
                        // Replacing the list through the property notifies both Creditos and
                        // TotalCreditos.
                        Creditos = new PessoaCreditoDal(c).Listar(Tipo, PessoaSelecionada);
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Tools.Funcoes.GravarLog(ex);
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

        #region --- Salvar ---

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                if (_SalvarCommand == null)
                    _SalvarCommand = new Tools.CommandHandler(() => SalvarCommandExecute());

                return _SalvarCommand;
            }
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

                    ComandoExecutado = _SalvarCommand;

                    // The permission rule is checked again here, not only through PermiteSalvar;
                    // Editando, set by Inicializar, decides whether the alter or the register
                    // permission applies.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Validation runs before a connection is opened, so a failing credit never
                    // reaches the database.
                    Business.PessoaCreditoBll.Validar(CreditoSelecionado);

                    using (Conexao c = new Conexao())
                    {
                        // Commit is reached only if Salvar returns without throwing; otherwise the
                        // exception leaves the using block first.
                        c.StartTransaction();

                        Business.PessoaCreditoBll.Salvar(CreditoSelecionado, c);

                        c.Commit();
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Tools.Funcoes.GravarLog(ex);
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

        #region --- Devolver ---

        private ICommand _DevolverCommand;
        public ICommand DevolverCommand
        {
            get
            {
                if (_DevolverCommand == null)
                    _DevolverCommand = new Tools.CommandHandler(() => DevolverCommandExecute());

                return _DevolverCommand;
            }
        }

        private async void DevolverCommandExecute()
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

                    ComandoExecutado = _DevolverCommand;

                    // Uses the same mode-dependent permission rule as Salvar.
                    if ((Editando && !NivelAlterar) || (!Editando && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // The account movement comes from Tag, which the view has to fill with a
                    // ContaMovimentacao before running this command.
                    ContaMovimentacao movimentacao = Tag as ContaMovimentacao;

                    // A withdrawal is required: a value of -50 passes, while 0 or 25 are rejected.
                    if (movimentacao.Valor >= 0)
                        throw new ArgumentException("O valor deve ser NEGATIVO, pois trata-se de uma retirada");

                    // The movement and the matching credit are saved in the same transaction, so
                    // they are committed together.
                    using (Conexao c = new Conexao())
                    {
                        c.StartTransaction();

                        Business.ContaMovimentacaoBll.Salvar(movimentacao, c);

                        // The credit takes the movement's negative value, which lowers the
                        // person's total credit by the returned amount.
                        PessoaCredito credito = new PessoaCredito()
                        {
                            IdEmpresa = Business.Sessao.Current.Acesso.Empresa.Id,
                            Pessoa = PessoaSelecionada,
                            Tipo = Tipo,
                            Descricao = "Devolução de créditos",
                            Valor = movimentacao.Valor,
                        };

                        // Each cost center split of the movement is copied with the same
                        // percentage, so the credit is divided the same way.
                        foreach(ContaMovimentacaoCentroCusto cc in movimentacao.CentrosCusto)
                        {
                            credito.CentrosCusto.Add(new PessoaCreditoCentroCusto()
                            {
                                CentroCusto = cc.CentroCusto,
                                Porcentagem = cc.Porcentagem,
                            });
                        }

                        Business.PessoaCreditoBll.Salvar(credito, c);

                        c.Commit();
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Tools.Funcoes.GravarLog(ex);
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

        #region --- Excluir ---

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get
            {
                if (_ExcluirCommand == null)
                    _ExcluirCommand = new Tools.CommandHandler(() => ExcluirCommandExecute());

                return _ExcluirCommand;
            }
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

                    ComandoExecutado = _ExcluirCommand;

                    // Deletion checks only NivelExcluir, whatever the value of Editando.
                    if (!NivelExcluir)
                        throw new Exception("Usuário sem permissão para executar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    using (Conexao c = new Conexao())
                    {
                        c.StartTransaction();

                        // The credit is removed by Id; Creditos is not reloaded here, so the list
                        // stays as it was until Atualizar runs again.
                        Business.PessoaCreditoBll.Excluir(CreditoSelecionado.Id, c);

                        c.Commit();
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Tools.Funcoes.GravarLog(ex);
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
