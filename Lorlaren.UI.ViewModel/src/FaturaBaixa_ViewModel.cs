/*
 * Prepares and saves the settlement of one or more invoices of a single type, receivable or
 * payable, gating both actions on the session's access levels for that type. The constructor reads
 * those access levels and starts every list empty. InicializarCommand takes the invoices, reads
 * the person's credit balance, builds one payment set to the total open amount, and merges the
 * invoices' cost-centre splits into one set of percentages. SalvarTransacaoCommand checks these
 * values and hands invoices, payments and cost centres to FaturaBaixaBll inside one database
 * transaction, keeping the returned id. Both commands run on a background task, share the IsBusy
 * guard, raise the before and after events, and report failures through RespostaComando.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Bound state for the invoice-settlement screen; the command bodies change it from a worker
    /// thread.
    /// </summary>
    public class FaturaBaixa_ViewModel : Base_ViewModel
    {
        /// <summary>
        /// Access flags read once in the constructor; each is combined with IsBusy in the Permite
        /// properties.
        /// </summary>
        private Boolean __NivelSalvar;
        private Boolean __NivelExcluir;
        private FaturaTipo __FaturaTipo;
        private List<FaturaBaixa> __Baixas;
        private FaturaBaixa __BaixaSelecionada;
        private List<Fatura> __Faturas;
        private Fatura __FaturaSelecionada;
        /// <summary>
        /// Set only by a successful save; zero until then.
        /// </summary>
        private Int64 __IdTransacao;
        private List<ContaMovimentacaoCentroCusto> __CentrosCusto;
        private ContaMovimentacaoCentroCusto __CentroCustoSelecionado;
        private Decimal __CreditoDisponivel;

        #region Nivel de acesso
        /// <summary>
        /// Also raises PermiteSalvar, because that property is computed from this flag and has no
        /// setter of its own to notify.
        /// </summary>
        private Boolean NivelSalvar
        {
            get { return __NivelSalvar; }
            set {
                if (__NivelSalvar == value)
                    return;

                __NivelSalvar = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelSalvar));
            }
        }
        private Boolean NivelExcluir
        {
            get { return __NivelExcluir; }
            set {
                if (__NivelExcluir == value)
                    return;

                __NivelExcluir = value;
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        #endregion
        #region Permissions
        /// <summary>
        /// Computed on read, so bindings see a change in IsBusy only after CanExecuteAllCommands
        /// raises these names again.
        /// </summary>
        public Boolean PermiteSalvar => NivelSalvar && !IsBusy;
        public Boolean PermiteExcluir => NivelExcluir && !IsBusy;
        #endregion

        public FaturaBaixa_ViewModel(FaturaTipo tipo)
        {
            // Must run before the access checks below, since IsContasReceber reads FaturaTipo to
            // pick the receivable or payable permission key.
            FaturaTipo = tipo;
            NivelSalvar = Sessao.Current.PermiteAcesso(IsContasReceber ? NivelAcessoBll.NivFaturaBaixa_ContasReceber_Salvar : NivelAcessoBll.NivFaturaBaixa_ContasPagar_Salvar);
            NivelExcluir = Sessao.Current.PermiteAcesso(IsContasReceber ? NivelAcessoBll.NivFaturaBaixa_ContasReceber_Excluir : NivelAcessoBll.NivFaturaBaixa_ContasPagar_Excluir);
            // Starting with empty lists keeps the Total properties at zero instead of throwing
            // before InicializarCommand has run.
            Faturas = new List<Fatura>();
            Baixas = new List<FaturaBaixa>();
            CentrosCusto = new List<ContaMovimentacaoCentroCusto>();
            CentroCustoSelecionado = new ContaMovimentacaoCentroCusto();

            CanExecuteAllCommands();
        }

        #region Tipos de lançamentos
        public Boolean IsContasReceber => FaturaTipo == FaturaTipo.ContasReceber;
        public Boolean IsContasPagar => FaturaTipo == FaturaTipo.ContasPagar;
        #endregion

        #region Translate Business Objects
        public FaturaTipo FaturaTipo
        {
            get { return __FaturaTipo; }
            set
            {
                if (__FaturaTipo == value)
                    return;

                __FaturaTipo = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsContasReceber));
                Lorlaren_NotifyPropertyChanged(nameof(IsContasPagar));
                Lorlaren_NotifyPropertyChanged(nameof(FaturaTipo));
            }
        }
        public List<FaturaBaixa> Baixas
        {
            get { return __Baixas; }
            set
            {
                // For a List, Equals compares references, so adding to or removing from the same
                // list raises no notification; only assigning a new list does.
                if (Equals(__Baixas, value))
                    return;

                __Baixas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Baixas));
            }
        }
        public FaturaBaixa BaixaSelecionada
        {
            get { return __BaixaSelecionada; }
            set
            {
                if (Equals(__BaixaSelecionada, value))
                    return;

                __BaixaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(BaixaSelecionada));
            }
        }

        /// <summary>
        /// The four totals are computed from this list, so replacing it also raises their names.
        /// </summary>
        public List<Fatura> Faturas
        {
            get { return __Faturas; }
            set
            {
                if (Equals(__Faturas, value))
                    return;

                __Faturas = value;

                Lorlaren_NotifyPropertyChanged(nameof(TotalPuro));
                Lorlaren_NotifyPropertyChanged(nameof(TotalJuros));
                Lorlaren_NotifyPropertyChanged(nameof(TotalDesconto));
                Lorlaren_NotifyPropertyChanged(nameof(TotalSaldo));
                Lorlaren_NotifyPropertyChanged(nameof(Faturas));
            }
        }
        public Fatura FaturaSelecionada
        {
            get { return __FaturaSelecionada; }
            set
            {
                if (Equals(__FaturaSelecionada, value))
                    return;

                __FaturaSelecionada = value;
                Lorlaren_NotifyPropertyChanged(nameof(FaturaSelecionada));
            }
        }

        public Int64 IdTransacao
        {
            get { return __IdTransacao; }
            private set
            {
                if (__IdTransacao == value)
                    return;

                __IdTransacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdTransacao));
            }
        }

        public List<ContaMovimentacaoCentroCusto> CentrosCusto
        {
            get { return __CentrosCusto; }
            set
            {
                if (Equals(__CentrosCusto, value))
                    return;

                __CentrosCusto = value;
                Lorlaren_NotifyPropertyChanged(nameof(CentrosCusto));
            }
        }
        public ContaMovimentacaoCentroCusto CentroCustoSelecionado
        {
            get { return __CentroCustoSelecionado; }
            set
            {
                if (Equals(__CentroCustoSelecionado, value))
                    return;

                __CentroCustoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(CentroCustoSelecionado));
            }
        }

        public Decimal CreditoDisponivel
        {
            get { return __CreditoDisponivel; }
            set
            {
                if (Decimal.Equals(__CreditoDisponivel, value))
                    return;

                __CreditoDisponivel = value;
                Lorlaren_NotifyPropertyChanged(nameof(CreditoDisponivel));
            }
        }
        #endregion
        #region Simple BO
        /// <summary>
        /// Amount still owed before interest and discount. For invoices with Valor 100 and 50 and
        /// ValorBaixado 30 and 0, the result is 150 - 30 = 120.
        /// </summary>
        public Decimal TotalPuro => Faturas.Sum(f => f.Valor) - Faturas.Sum(f => f.ValorBaixado);
        public Decimal TotalJuros => Faturas.Sum(f => f.Juros);
        public Decimal TotalDesconto => Faturas.Sum(f => f.Desconto);
        public Decimal TotalSaldo => Faturas.Sum(f => f.ValorAberto);
        #endregion

        #region Commands
        /// <summary>
        /// Raises the computed permission and total properties again; each command calls it as the
        /// busy state starts and ends.
        /// </summary>
        public void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            Lorlaren_NotifyPropertyChanged(nameof(TotalPuro));
            Lorlaren_NotifyPropertyChanged(nameof(TotalJuros));
            Lorlaren_NotifyPropertyChanged(nameof(TotalDesconto));
            Lorlaren_NotifyPropertyChanged(nameof(TotalSaldo));
        }

        #region Inicializar
        private ICommand _InicializarCommand;
        /// <summary>
        /// Created on first read and then reused; the command parameter is the invoice list, and
        /// null is always passed as the payment, so a new payment is built.
        /// </summary>
        public ICommand InicializarCommand => _InicializarCommand ?? (_InicializarCommand = new CommandHandler(_faturas => InicializarCommandExecute(_faturas, null)));
        private async void InicializarCommandExecute(Object _faturas, Object _baixa)
        {
            // IsBusy is set here on the calling thread, before the task starts, so a second click
            // in that gap is rejected.
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, inicializando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _InicializarCommand;
                    // Thrown inside the try, so the message goes to RespostaComando and the
                    // finally block still clears IsBusy and raises the after event.
                    if (!NivelSalvar) throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    // Returning here still runs the finally block, but Sucesso is not set.
                    if (ComandoCancelado) return;

                    var baixa = (FaturaBaixa)_baixa;
                    // A parameter that is not a List<Fatura> throws InvalidCastException, and an
                    // empty list makes First() below throw; both are caught and reported.
                    var faturas = (List<Fatura>)_faturas;

                    #region Carregar dados da Fatura
                    using (var cnx = new Conexao())
                    {
                        if (baixa?.Id > 0) baixa = new FaturaBaixaDal(cnx).Carregar(baixa.Id, CargaBusca.Completa);

                        // The credit balance is looked up only for the first invoice's Pessoa and
                        // Tipo.
                        CreditoDisponivel = new PessoaCreditoDal(cnx).Saldo(faturas.First().Pessoa, faturas.First().Tipo);
                    }

                    Faturas = faturas;
                    #endregion
                    #region Carregar dados das baixas
                    // Holds exactly one payment. A new one takes the sum of open amounts, for
                    // example 40 + 60 = 100, and copies the document number only when there is
                    // exactly one invoice.
                    Baixas = new List<FaturaBaixa>
                    {
                        baixa ?? new FaturaBaixa
                        {
                            IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                            DocumentoProxy = Faturas.Count == 1 ? Faturas.FirstOrDefault().Documento : String.Empty,
                            Valor = Faturas.Sum(f => f.ValorAberto)
                        }
                    };
                    BaixaSelecionada = Baixas.FirstOrDefault();

                    // A payment with no movement type gets the account-movement type by default.
                    if (!BaixaSelecionada.TipoMovimentacaoProxy.HasValue)
                        BaixaSelecionada.TipoMovimentacaoProxy = FaturaBaixaTipoMovimentacao.ContaMovimentacao;
                    #endregion
                    #region Carregar dados dos CCusto
                    // Assigning new instances raises notifications now, while the list is still
                    // empty; the Add calls below raise none.
                    CentrosCusto = new List<ContaMovimentacaoCentroCusto>();
                    CentroCustoSelecionado = new ContaMovimentacaoCentroCusto();

                    // Maps cost-centre id to an amount, each being the invoice Valor times the
                    // centre's percentage over 100, rounded to 4 places and summed across
                    // invoices. Invoice A (200, split 50/50 between centres 1 and 2) plus invoice
                    // B (100, all to centre 1) gives {1: 200, 2: 100}.
                    var distribuicao = new Dictionary<Int64, Decimal>();
                    CentrosCusto.Clear();
                    using (var cnx = new Conexao())
                    {
                        foreach (var fat in faturas)
                        {
                            foreach (var cc in new FaturaCentroCustoDal(cnx).Listar(fat, CargaBusca.Simples))
                            {
                                var valor = Funcoes.Arredondar((fat.Valor * cc.Porcentagem) / 100, 4);
                                if (distribuicao.ContainsKey(cc.CentroCusto.Id))
                                {
                                    distribuicao[cc.CentroCusto.Id] += valor;
                                }
                                else
                                {
                                    distribuicao.Add(cc.CentroCusto.Id, valor);
                                }
                            }
                        }
                    }
                    // With no cost-centre rows on any invoice, CentrosCusto stays empty and the
                    // remainder step below is skipped.
                    if (distribuicao.Count > 0)
                    {
                        // Each share is rounded to 4 places as a fraction and then scaled to a
                        // percentage: 200/300 gives 66.67, and 100/300 gives 33.33.
                        var total = distribuicao.Values.Sum();
                        using (var cnx = new Conexao())
                        {
                            foreach (var cc in distribuicao.Keys)
                            {
                                CentrosCusto.Add(new ContaMovimentacaoCentroCusto
                                {
                                    CentroCusto = new CentroCustoDal(cnx).Carregar((Int32)cc),
                                    Porcentagem = Funcoes.Arredondar(distribuicao[cc] / total, 4) * 100
                                });
                            }
                        }
                        // The last entry takes the rounding remainder so the percentages add up to
                        // exactly 100. Three equal shares of 33.33 total 99.99, so the last one
                        // becomes 33.34.
                        CentrosCusto.LastOrDefault().Porcentagem += 100 - CentrosCusto.Sum(m => m.Porcentagem);
                    }

                    #endregion

                    // Reached only when every step above completed without an exception.
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    RespostaComando = ex.Message;
                    ex.GravarLog();
                }
                finally
                {
                    // Runs on the worker thread after success, failure or cancellation, so the
                    // permissions are refreshed and the after event is raised in every case.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion
        #region Salvar Transação
        private ICommand _SalvarTransacaoCommand;
        /// <summary>
        /// The command parameter is ignored; the save uses the lists already loaded by
        /// InicializarCommand.
        /// </summary>
        public ICommand SalvarTransacaoCommand => _SalvarTransacaoCommand ?? (_SalvarTransacaoCommand = new CommandHandler(baixasObj => SalvarTransacaoCommandExecute()));
        private async void SalvarTransacaoCommandExecute()
        {
            if (this.IsBusy)
                return;
            IsBusy = true;

            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();
                    ComandoExecutado = _SalvarTransacaoCommand;
                    if (!NivelSalvar) throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // At least one invoice must still have a positive open amount.
                    if (!Faturas.Exists(f => f.ValorAberto > 0)) throw new Exception("Nenhuma fatura em aberto para baixar");
                    // SalvarTransacao would skip a payment without a positive amount and store nothing for it.
                    if (Baixas.Exists(b => b.ValorProxy <= 0)) throw new Exception("O valor de cada pagamento deve ser maior que zero");

                    using (var cnx = new Conexao())
                    {
                        // Commit is reached only if SalvarTransacao returns normally; an exception
                        // skips it and goes straight to the catch block.
                        cnx.StartTransaction();
                        // The returned id is kept in IdTransacao, the only place it is assigned.
                        IdTransacao = FaturaBaixaBll.SalvarTransacao(Faturas, Baixas, CentrosCusto, cnx);
                        cnx.Commit();
                    }

                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Only the exception message reaches the screen; GravarLog is called with the
                    // full exception.
                    RespostaComando = ex.Message;
                    ex.GravarLog();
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
