/*
 * Backs a screen for listing, editing, deleting and invoicing a person's commission entries. The
 * constructor reads the session's access rights into the Nivel* flags, and the Permite* properties
 * combine them with IsNotBusy for the view to bind to. Each command checks IsBusy, then runs its
 * work on a worker thread. It records itself in ComandoExecutado, raises the before event and
 * honours ComandoCancelado. It writes through a Conexao transaction and reports failures in
 * RespostaComando, then clears IsBusy and raises the after event. InicializarCommand sets
 * ComissaoSelecionada and IsEditando, which SalvarCommand and ExcluirCommand then act on.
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
    public partial class PessoaComissao_ViewModel : Base_ViewModel
    {
        #region Propriedade

        /// <summary>
        /// Access right to create entries; it feeds PermiteCadastrar, PermiteSalvar and
        /// PermiteFaturarComissao, so a change raises all three along with itself.
        /// </summary>
        private bool NivelCadastrar
        {
            get { return mNivelCadastrar; }
            set
            {
                // The equality guard keeps a repeated assignment from raising change notifications
                // again.
                if (mNivelCadastrar == value)
                {
                    return;
                }

                mNivelCadastrar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteFaturarComissao));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }

        /// <summary>
        /// Access right to change existing entries; it feeds PermiteAlterar and, while IsEditando
        /// is true, PermiteSalvar.
        /// </summary>
        private bool NivelAlterar
        {
            get { return mNivelAlterar; }
            set
            {
                if (mNivelAlterar == value)
                {
                    return;
                }

                mNivelAlterar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }

        /// <summary>
        /// Access right to delete entries; only PermiteExcluir depends on it.
        /// </summary>
        private bool NivelExcluir
        {
            get { return mNivelExcluir; }
            set
            {
                if (mNivelExcluir == value)
                {
                    return;
                }

                mNivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }

        /// <summary>
        /// Access right taken from the payables create level; PermiteFaturarComissao needs it
        /// together with NivelCadastrar.
        /// </summary>
        private bool NivelCadastrarFatura
        {
            get { return mNivelCadastrarFatura; }
            set
            {
                if (mNivelCadastrarFatura == value)
                {
                    return;
                }

                mNivelCadastrarFatura = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteFaturarComissao));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrarFatura));
            }
        }

        /// <summary>
        /// Access right to print; only PermiteImprimir depends on it.
        /// </summary>
        private bool NivelImprimir
        {
            get { return mNivelImprimir; }
            set
            {
                if (mNivelImprimir == value)
                {
                    return;
                }

                mNivelImprimir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }

        /// <summary>
        /// Access right to see other sellers' commissions; only PermiteVerOutroVendedor depends on
        /// it.
        /// </summary>
        private bool NivelOutroVendedor
        {
            get { return mNivelOutroVendedor; }
            set
            {
                if (mNivelOutroVendedor == value)
                {
                    return;
                }

                mNivelOutroVendedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteVerOutroVendedor));
                Lorlaren_NotifyPropertyChanged(nameof(NivelOutroVendedor));
            }
        }

        /// <summary>
        /// True when ComissaoSelecionada was loaded from the database by InicializarCommand. It
        /// decides whether saving is checked against NivelAlterar or NivelCadastrar, so
        /// PermiteSalvar is re-raised when it changes.
        /// </summary>
        public bool IsEditando
        {
            get { return mIsEditando; }
            set
            {
                if (mIsEditando == value)
                {
                    return;
                }

                mIsEditando = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
            }
        }

        /// <summary>
        /// The Permite* getters are computed with no backing field, so the view only sees new
        /// values when a notification names them, for example after IsBusy changes via
        /// CanExecuteAllCommands.
        /// </summary>
        public bool PermiteCadastrar
        {
            get { return NivelCadastrar && IsNotBusy; }
        }

        public bool PermiteAlterar
        {
            get { return NivelAlterar && IsNotBusy; }
        }

        public bool PermiteExcluir
        {
            get { return NivelExcluir && IsNotBusy; }
        }

        public bool PermiteSalvar
        {
            get
            {
                // Example: editing with NivelAlterar true and NivelCadastrar false gives true, but
                // the same rights on a new entry (IsEditando false) give false.
                return IsNotBusy && ((IsEditando && NivelAlterar) || (!IsEditando && NivelCadastrar));
            }
        }

        public bool PermiteImprimir
        {
            get { return NivelImprimir && IsNotBusy; }
        }

        public bool PermiteVerOutroVendedor
        {
            get { return NivelOutroVendedor && IsNotBusy; }
        }

        public bool PermiteFaturarComissao
        {
            // Invoicing creates both a Fatura and a commission entry, so both create rights are
            // required.
            get { return NivelCadastrarFatura && NivelCadastrar && IsNotBusy; }
        }

        public List<PessoaComissao> Comissoes
        {
            get { return mComissoes; }
            set
            {
                // List<T> does not override Equals, so this compares references; assigning the
                // same list instance again raises nothing.
                if (Equals(mComissoes, value))
                {
                    return;
                }

                mComissoes = value;
                Lorlaren_NotifyPropertyChanged(nameof(Comissoes));
            }
        }

        public PessoaComissao ComissaoSelecionada
        {
            get { return mComissaoSelecionada; }
            set
            {
                if (Equals(mComissaoSelecionada, value))
                {
                    return;
                }

                mComissaoSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(ComissaoSelecionada));
            }
        }

        /// <summary>
        /// Raised by CanExecuteAllCommands after every command, so the view re-reads it even when
        /// no new value was assigned.
        /// </summary>
        public decimal SaldoDisponivel
        {
            get { return mSaldoDisponivel; }
            set
            {
                if (decimal.Equals(mSaldoDisponivel, value))
                {
                    return;
                }

                mSaldoDisponivel = value;
                Lorlaren_NotifyPropertyChanged(nameof(SaldoDisponivel));
            }
        }

        public Pessoa FiltroPessoa
        {
            get { return mFiltroPessoa; }
            set
            {
                if (Equals(mFiltroPessoa, value))
                {
                    return;
                }

                mFiltroPessoa = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroPessoa));
            }
        }

        /// <summary>
        /// Start of the search period; together with FiltroDataF and FiltroPessoa it forms the
        /// filter state the search uses.
        /// </summary>
        public DateTime FiltroDataI
        {
            get { return mFiltroDataI; }
            set
            {
                if (DateTime.Equals(mFiltroDataI, value))
                {
                    return;
                }

                mFiltroDataI = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }

        public DateTime FiltroDataF
        {
            get { return mFiltroDataF; }
            set
            {
                if (DateTime.Equals(mFiltroDataF, value))
                {
                    return;
                }

                mFiltroDataF = value;
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }

        #endregion

        #region Construtor

        /// <summary>
        /// Permissions are read once here, so rights changed later in the session take effect only
        /// on a new instance.
        /// </summary>
        public PessoaComissao_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaComissaoCadastrar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaComissaoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaComissaoExcluir);
            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaComissaoImprimir);
            NivelOutroVendedor = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivPessoaComissaoVerOutrosVendedores);
            NivelCadastrarFatura = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivContasPagarCadastrar);

            // Starts with an empty entry rather than null, so SalvarCommand and ExcluirCommand can
            // read its members before InicializarCommand has run.
            ComissaoSelecionada = new PessoaComissao();
            Comissoes = new List<PessoaComissao>();

            // The period defaults to the first day of the current month at midnight; on the 17th,
            // for instance, it covers the 1st through now.
            FiltroDataI = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // Uses Now rather than Today, so the end bound includes the current time of day.
            FiltroDataF = DateTime.Now;

            // Defaults the person filter to the logged-in user's seller, which GerarFaturaCommand
            // invoices.
            FiltroPessoa = Sessao.Current.Acesso.Usuario.Vendedor;
        }

        #endregion

        #region Metodo

        /// <summary>
        /// Re-raises the busy-dependent flags and the balance after IsBusy changes. PermiteAlterar,
        /// PermiteVerOutroVendedor and PermiteFaturarComissao are not among the names raised here.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
            Lorlaren_NotifyPropertyChanged("PermiteImprimir");
            Lorlaren_NotifyPropertyChanged("SaldoDisponivel");
        }

        #endregion

        #region Comandos

        /// <summary>
        /// The command is created on first access and cached in _PesquisarCommand, so the same
        /// instance is returned every time.
        /// </summary>
        public ICommand PesquisarCommand => _PesquisarCommand ?? (_PesquisarCommand = new CommandHandler(() => PesquisarCommandExecute()));

        private async void PesquisarCommandExecute()
        {
            if (IsBusy)
            {
                return; // Se está ocupado, não faz nada
            }
            // The search runs on a worker thread; IsBusy is not set here before it starts.
            await Task.Run(() => PesquisarCommandExecuteMetodo());
        }

        public ICommand SalvarCommand => _SalvarCommand ?? (_SalvarCommand = new CommandHandler(() => SalvarCommandExecute()));

        private async void SalvarCommandExecute()
        {
            if (IsBusy)
            {
                return;
            }
            // IsBusy is set on the calling thread before Task.Run, so a second click that arrives
            // before the worker starts is already rejected by the guard above.
            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    //Processando o comando
                    IsBusy = true;
                    // Wait text shown by the view while IsBusy is true.
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    // Lets the before and after event handlers tell which command raised them.
                    ComandoExecutado = _SalvarCommand;

                    // Repeats the PermiteSalvar rule without the busy part, so a call that
                    // bypasses the bound CanExecute state is still refused.
                    if ((IsEditando && !NivelAlterar) || (!IsEditando && !NivelCadastrar))
                    {
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    }

                    // Handlers may set ComandoCancelado; the early return still passes through
                    // finally, so IsBusy is cleared and the after event is raised.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    } // Se algum evento cancelou o comando, não faz nada

                    // Entries tied to a saved Fatura are refused. A null Fatura passes, because
                    // the null-conditional yields null and null > 0 is false.
                    if (ComissaoSelecionada.Fatura?.Id > 0)
                    {
                        throw new Exception("Não é possivel alterar uma comissão que não tenha sido lançada manualmente");
                    }

                    //Validando
                    PessoaComissaoBll.Validar(ComissaoSelecionada);

                    //Salvar
                    using (var mCon = new Conexao())
                    {
                        // If Salvar throws, Commit is skipped and the using block disposes the
                        // connection, so only a fully saved entry is committed.
                        mCon.StartTransaction();
                        PessoaComissaoBll.Salvar(ComissaoSelecionada, mCon);
                        mCon.Commit();
                    }

                    //Finalizando
                    Sucesso = true;
                    return;
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown, which matters in an async void method; the
                    // message goes to RespostaComando for the view, and the exception is logged.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
                }
                finally
                {
                    // Runs on every path, whether success, cancel or error, so the view is never
                    // left busy.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// The parameter passed from the view is the closing date, converted inside
        /// GerarFaturaCommandExecute.
        /// </summary>
        public ICommand GerarFaturaCommand => _GerarFaturaCommand ?? (_GerarFaturaCommand = new CommandHandler(datafechamento => GerarFaturaCommandExecute(datafechamento)));

        private async void GerarFaturaCommandExecute(object datafechamento)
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
                    //Processando o comando
                    IsBusy = true;
                    TextoAguardar = "Aguarde, gerando fatura...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _GerarFaturaCommand;

                    // Same rule as PermiteFaturarComissao, checked again on the worker thread.
                    if (!NivelCadastrar || !NivelCadastrarFatura)
                    {
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    }

                    //Montando datas
                    var dataFech = Convert.ToDateTime(datafechamento).Date.AddHours(23.999);

                    var saldo = 0.00M;
                    using (var mCon = new Conexao())
                    {
                        // Balance for FiltroPessoa up to the end of the closing day. If
                        // FiltroPessoa is null, reading RazaoSocial on the next line throws, and
                        // the catch reports it.
                        saldo = new PessoaComissaoDal(mCon).GetSaldo(FiltroPessoa, (DateTimeOffset)dataFech);
                        // Filled before the before event, so a handler can show the person, day
                        // and amount and cancel via ComandoCancelado.
                        AvisosComando = $"Pessoa: {FiltroPessoa.RazaoSocial} Dia {dataFech:dd/MM/yyyy} Valor: {saldo:C2}";
                    }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    } // Se algum evento cancelou o comando, não faz nada

                    //Montando a fatura

                    var fat = new Fatura()
                    {
                        Tipo = FaturaTipo.ContasReceber,
                        IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                        Pessoa = FiltroPessoa,
                        Vencimento = DateTime.Today.AddDays(Configuracao.Current.ConfiguracaoFinanceiro.DiasComissao),
                        FormaCobranca = Configuracao.Current.ConfiguracaoFinanceiro.FormaCobrancaComissao,
                        Documento = "Comissão",
                        Descricao = $"Pagamento de Comissão - {dataFech:dd/MM/yyyy}",
                        Valor = saldo,
                        PlanoConta = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasComissao,
                        IsFiscal = true
                    };

                    //Salvando
                    using (var mCon = new Conexao())
                    {
                        // The receivable Fatura and its offsetting commission entry share one
                        // transaction, so neither is committed without the other. The Fatura is
                        // due DiasComissao days after today and carries the whole balance as its
                        // value.
                        mCon.StartTransaction();

                        // The commission entry below is built after this call and reads fat.Id and
                        // fat.Lancamento, so it picks up whatever values the save left in them.
                        FaturaBll.Salvar(fat, mCon, true);

                        //Fazendo o comissionamento
                        PessoaComissaoBll.Salvar(new PessoaComissao()
                        {
                            DataHora = dataFech,
                            Pessoa = fat.Pessoa,
                            Fatura = fat,
                            Valor = -(fat.Valor), //É negativa pq esta sendo feito na hora de pagar a comissao
                            Origem = "Pagamento de Comissão",
                            Descricao = $"Lançamento automático na geração da fatura para pagamento. Lançado em: {fat.Lancamento:dd/MM/yyyy HH:mm} Fatura Id.: {fat.Id:N0}"
                        }, mCon);

                        // If either save throws, this is skipped and the connection is disposed
                        // without commit. Example: a balance of 150.00 yields a Fatura of 150.00
                        // and an entry of -150.00.
                        mCon.Commit();
                    }

                    //Finalizando
                    Sucesso = true;
                    return;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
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
        /// Deletes ComissaoSelecionada as set by InicializarCommand.
        /// </summary>
        public ICommand ExcluirCommand => _ExcluirCommand ?? (_ExcluirCommand = new CommandHandler(() => ExcluirCommandExecute()));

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
                    //Processando o comando
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _ExcluirCommand;

                    // Permission is checked before the before event is raised, unlike the Fatura
                    // check below, which runs after handlers have had the chance to cancel.
                    if (!NivelExcluir)
                    {
                        throw new Exception("Usuário sem permissão para executar esta ação");
                    }

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    } // Se algum evento cancelou o comando, não faz nada

                    // The same rule as in saving: entries linked to a saved Fatura cannot be
                    // deleted here.
                    if (ComissaoSelecionada.Fatura?.Id > 0)
                    {
                        throw new Exception("Não é possivel excluir uma comissão que não tenha sido lançada manualmente");
                    }

                    //Excluindo
                    using (var mCon = new Conexao())
                    {
                        mCon.StartTransaction();
                        // Deletes by Id alone; with the empty default entry, the Id is whatever a
                        // new PessoaComissao holds.
                        PessoaComissaoBll.Excluir(ComissaoSelecionada.Id, mCon);
                        mCon.Commit();
                    }

                    //Finalizando
                    Sucesso = true;
                    return;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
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
        /// The parameter is the entry chosen in the view, or null or a non-PessoaComissao value for
        /// a new entry.
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler(comissao => InicializarCommandExecute(comissao)));

        private async void InicializarCommandExecute(object comissao)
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
                    //Processando o comando
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                    {
                        return;
                    } // Se algum evento cancelou o comando, não faz nada

                    // A saved entry (Id > 0) is reloaded from the database, replacing the object
                    // passed in, so edits start from the stored values.
                    if ((comissao as PessoaComissao)?.Id > 0)
                    {
                        using (var mCon = new Conexao())
                        {
                            comissao = new PessoaComissaoDal(mCon).Carregar((comissao as PessoaComissao).Id);
                        }
                    }
                    // Computed after the reload: if Carregar returns null, this is false and the
                    // next line falls back to a new, empty entry.
                    IsEditando = (comissao as PessoaComissao)?.Id > 0;

                    // Anything that is not a PessoaComissao, including null, becomes a new empty
                    // entry, so ComissaoSelecionada is never set to null here.
                    ComissaoSelecionada = comissao as PessoaComissao ?? new PessoaComissao();

                    Sucesso = true;
                    return;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                    return;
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

        #region Atributo

        /// <summary>
        /// Backing fields for the properties above; the constructor and the commands assign through
        /// the properties so that change notifications are raised.
        /// </summary>
        private bool mNivelCadastrar;
        private bool mNivelAlterar;
        private bool mNivelExcluir;
        private bool mNivelImprimir;
        private bool mNivelOutroVendedor;
        private bool mNivelCadastrarFatura;
        private bool mIsEditando;
        private List<PessoaComissao> mComissoes;
        private PessoaComissao mComissaoSelecionada;
        private decimal mSaldoDisponivel;
        private Pessoa mFiltroPessoa;
        private DateTime mFiltroDataI;
        private DateTime mFiltroDataF;

        /// <summary>
        /// Caches for the lazily created commands; ComandoExecutado is compared against these
        /// instances by event handlers.
        /// </summary>
        private ICommand _PesquisarCommand;
        private ICommand _SalvarCommand;
        private ICommand _GerarFaturaCommand;
        private ICommand _ExcluirCommand;
        private ICommand _InicializarCommand;

        #endregion
    }
}
