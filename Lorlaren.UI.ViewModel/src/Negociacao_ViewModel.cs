/*
 * Produces new installment invoices from a base invoice and saves them, optionally as a
 * renegotiation of existing invoices. GerarParcelasCommand fills FaturasNovas, and SalvarCommand
 * then writes them in one transaction. When FaturasAntes has any items, saving also marks those
 * old invoices as negotiated and records a Negociacao linking old and new. Both commands share the
 * base class's busy guard, before/after events, cancellation and error reporting.
 */
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    public class Negociacao_ViewModel : Base_ViewModel
    {
        private FaturaTipo _TipoDeFatura;
        private List<Fatura> _FaturasAntes;
        private List<Fatura> _FaturasNovas;
        /// <summary>
        /// When set with an Id greater than 0, each new invoice is linked to this document while
        /// saving. Null or an Id of 0 skips the link.
        /// </summary>
        private Dfe _DfeProxy;
        private ConhecimentoTransporte _ConhecimentoProxy;

        /// <summary>
        /// The mode is fixed here: a non-empty faturasAntes makes this a renegotiation, and a null
        /// or empty one makes it a plain installment split.
        /// </summary>
        public Negociacao_ViewModel(FaturaTipo tipofatura, List<Fatura> faturasAntes)
        {
            TipoDeFatura = tipofatura;
            FaturasAntes = faturasAntes;
            FaturasNovas = new List<Fatura>();
        }

        #region "Propriedades"

        public FaturaTipo TipoDeFatura
        {
            get { return _TipoDeFatura; }
            set
            {
                if (this._TipoDeFatura != value)
                {
                    this._TipoDeFatura = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IsContasReceber));
                    Lorlaren_NotifyPropertyChanged(nameof(TipoDeFatura));
                }
            }
        }
        public List<Fatura> FaturasAntes
        {
            get { return _FaturasAntes; }
            set
            {
                if (_FaturasAntes != value)
                {
                    _FaturasAntes = value;
                    Lorlaren_NotifyPropertyChanged(nameof(IsNegociacao));
                    Lorlaren_NotifyPropertyChanged(nameof(IsNotNegociacao));
                    Lorlaren_NotifyPropertyChanged(nameof(FaturasAntes));
                }
            }
        }
        public List<Fatura> FaturasNovas
        {
            get { return _FaturasNovas; }
            set
            {
                if (_FaturasNovas != value)
                {
                    _FaturasNovas = value;
                    Lorlaren_NotifyPropertyChanged(nameof(FaturasNovas));
                }
            }
        }
        public bool IsContasReceber { get { return TipoDeFatura == FaturaTipo.ContasReceber; } }
        /// <summary>
        /// Null is treated as empty, so a null faturasAntes gives IsNegociacao=false and
        /// IsNotNegociacao=true.
        /// </summary>
        public bool IsNegociacao { get { return FaturasAntes != null && FaturasAntes.Any(); } }
        public bool IsNotNegociacao { get { return !IsNegociacao; } }
        public Dfe DfeProxy
        {
            get { return _DfeProxy; }
            set
            {
                if(!Equals(_DfeProxy, value))
                {
                    _DfeProxy = value;
                    Lorlaren_NotifyPropertyChanged(nameof(DfeProxy));
                }
            }
        }
        public ConhecimentoTransporte ConhecimentoProxy
        {
            get { return _ConhecimentoProxy; }
            set
            {
                if (!Equals(_ConhecimentoProxy, value))
                {
                    _ConhecimentoProxy = value;
                    Lorlaren_NotifyPropertyChanged(nameof(ConhecimentoProxy));
                }
            }
        }
        #endregion
        #region Métodos
        /// <summary>
        /// Re-raises the computed flags around each command so that bindings re-read them.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            Lorlaren_NotifyPropertyChanged(nameof(IsContasReceber));
            Lorlaren_NotifyPropertyChanged(nameof(IsNegociacao));
            Lorlaren_NotifyPropertyChanged(nameof(IsNotNegociacao));
        }
        #endregion
        #region Commandos        
        #region "GerarParcelas"        
        ICommand _GerarParcelasCommand;
        public ICommand GerarParcelasCommand
        {
            get
            {
                return this._GerarParcelasCommand ?? (this._GerarParcelasCommand = new CommandHandler((parcelas, faturaBaseObj) => this.GerarParcelasCommandExecute(parcelas, faturaBaseObj)));
            }
        }
        /// <summary>
        /// Both arguments arrive untyped from the view. The first is turned into text with ToString
        /// and the second must be a Fatura.
        /// </summary>
        private async void GerarParcelasCommandExecute(object parcelas, object faturaBaseObj)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.ComandoExecutado = this._GerarParcelasCommand;
                    this.TextoAguardar = "Aguarde, calculando...";
                    this.CanExecuteAllCommands();

                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // A direct cast, so an argument of another type throws InvalidCastException.
                    // The catch block reports it.
                    Fatura faturaBase = (Fatura)faturaBaseObj;

                    // Replaces any installments generated earlier. The Empresa passed carries only
                    // the base invoice's IdEmpresa, and the other values are copied from the base
                    // invoice.
                    FaturasNovas = NegociacaoBll.GerarParcelas(parcelas.ToString(), TipoDeFatura, new Empresa() { Id = faturaBase.IdEmpresa }, faturaBase.Pessoa, faturaBase.FormaCobranca, faturaBase.Documento, faturaBase.Descricao, faturaBase.Valor, faturaBase.PlanoConta, faturaBase.CentrosCusto);

                    this.Sucesso = true;
                }
                catch (Exception erro)
                {
                    this.RespostaComando = erro.Message;
                    erro.GravarLog();
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion "GerarParcelas"        
        #region "Salvar"        
        ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                return this._SalvarCommand ?? (this._SalvarCommand = new CommandHandler((descricao) => this.SalvarCommandExecute(descricao)));
            }
        }
        /// <summary>
        /// The descricao argument is used only as the Negociacao description, so it matters only in
        /// renegotiation mode.
        /// </summary>
        private async void SalvarCommandExecute(object descricao)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.ComandoExecutado = this._SalvarCommand;
                    this.TextoAguardar = "Aguarde, salvando...";
                    this.CanExecuteAllCommands();

                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // Throws before any connection is opened when GerarParcelas has not produced
                    // installments.
                    if (!FaturasNovas.Any())
                        throw new ArgumentException("Nenhuma parcela gerada para salvar");

                    using (Conexao cn = new Conexao())
                    {
                        // Every write below shares this transaction, and it is committed only at
                        // the end. An exception on any step skips Commit.
                        cn.StartTransaction();

                        if (IsNegociacao)
                        {
                            // Called with both lists before any new invoice is validated or saved.
                            NegociacaoBll.CalcularCentroCusto_e_Comissao(FaturasAntes, FaturasNovas);
                        }

                        foreach (Fatura fatNova in FaturasNovas)
                        {
                            FaturaBll.Validar(fatNova);
                            FaturaBll.Salvar(fatNova, cn, true);

                            // The null-conditional gives a null int? when DfeProxy is null, and
                            // null > 0 is false. For example, a null proxy or one with Id 0 adds
                            // no link.
                            if (DfeProxy?.Id > 0)
                                new DfeFaturaDal(cn).Salvar(DfeProxy, fatNova);

                            if(ConhecimentoProxy?.Id > 0)
                                new ConhecimentoTransporteFaturaDal(cn).Salvar(ConhecimentoProxy, fatNova);
                        }

                        // The negotiation record lists each old invoice as Antes and each new one
                        // as Depois, all pointing back to the same Negociacao.
                        if (IsNegociacao)
                        {
                            Negociacao negociacao = new Negociacao();
                            negociacao.FaturaTipo = TipoDeFatura;
                            negociacao.Descricao = descricao.ToString();

                            foreach (Fatura fatNova in FaturasAntes)
                            {
                                // Each old invoice's status is changed to Negociado on the same
                                // connection as the new invoices.
                                FaturaBll.AlterarStatus(fatNova.Id, FaturaStatus.Negociado, cn);
                                negociacao.Faturas.Add(new NegociacaoFatura() { Negociacao = negociacao, Fatura = fatNova, AntesDepois = AntesDepois.Antes });
                            }

                            foreach (Fatura fatNova in FaturasNovas)
                            {
                                negociacao.Faturas.Add(new NegociacaoFatura() { Negociacao = negociacao, Fatura = fatNova, AntesDepois = AntesDepois.Depois });
                            }

                            NegociacaoBll.Salvar(negociacao, cn);
                        }

                        // Reached only after every invoice, link and negotiation write has
                        // succeeded.
                        cn.Commit();
                    }

                    this.Sucesso = true;
                }
                catch (Exception erro)
                {
                    this.RespostaComando = erro.Message;
                    erro.GravarLog();
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion "Salvar"        
        #endregion
    }
}
