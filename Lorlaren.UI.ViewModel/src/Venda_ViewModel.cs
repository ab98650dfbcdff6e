using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Core.Utils;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// Classe de visão do objeto venda
    /// </summary>
    public class Venda_ViewModel : Base_ViewModel
    {
        #region Metódos e Eventos

        /// <summary>
        /// Evento acionado quando um orçamento é transformado em uma venda
        /// </summary>
        public event EventHandler<EventArgs> AoTransformarOrcamentoEmVenda;
        /// <summary>
        /// Invokes the quote-to-sale handlers with the sender it is given. The null test matters
        /// because an event with no subscribers holds null, and invoking it would throw
        /// NullReferenceException.
        /// </summary>
        void AoTransformarOrcamentoEmVendaRaise(object sender, EventArgs e)
        {
            if (this.AoTransformarOrcamentoEmVenda != null)
                this.AoTransformarOrcamentoEmVenda(sender, e);
        }

        #endregion

        #region Sobrepostos
        /// <summary>
        /// Each nivel* field holds one access right read from the session in the constructor, and
        /// nothing else in this class writes them. The public Permite* properties combine these raw
        /// rights with IsBusy, the edit state and the selected sale.
        /// </summary>
        bool nivelVender;
        private bool NivelVender
        {
            get { return this.nivelVender; }
            set
            {
                // An equal value returns early, so no change notifications are raised. Every
                // setter in this class has the same guard, which is why assigning an unchanged
                // value never refreshes bindings.
                if (this.nivelVender == value)
                    return;

                this.nivelVender = value;
                // Every Permite* flag that depends on this level must be listed here, or bound
                // controls will not refresh when the level changes.
                this.Lorlaren_NotifyPropertyChanged("PermiteVender");
                this.Lorlaren_NotifyPropertyChanged("PermiteClonarVenda");
                this.Lorlaren_NotifyPropertyChanged("NivelVender");
            }
        }

        /// <summary>
        /// Feeds PermiteAlterar, the flag the view uses to enable reopening a saved sale or quote
        /// for changes.
        /// </summary>
        bool nivelAlterar;
        private bool NivelAlterar
        {
            get { return this.nivelAlterar; }
            set
            {
                if (this.nivelAlterar == value)
                    return;

                this.nivelAlterar = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteAlterar");
                this.Lorlaren_NotifyPropertyChanged("NivelAlterar");
            }
        }

        /// <summary>
        /// Feeds PermiteCancelar and is also checked inside CancelarVenda, so a user without the
        /// right gets an error message even when the command is run directly.
        /// </summary>
        bool nivelCancelar;
        private bool NivelCancelar
        {
            get { return this.nivelCancelar; }
            set
            {
                if (this.nivelCancelar == value)
                    return;

                this.nivelCancelar = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteCancelar");
                this.Lorlaren_NotifyPropertyChanged("NivelCancelar");
            }
        }
        
        /// <summary>
        /// Feeds PermiteFaturar and is checked again inside Faturar, after the reload and before
        /// any database write.
        /// </summary>
        bool nivelFaturar;
        private bool NivelFaturar
        {
            get { return this.nivelFaturar; }
            set
            {
                if (this.nivelFaturar == value)
                    return;

                this.nivelFaturar = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteFaturar");
                this.Lorlaren_NotifyPropertyChanged("NivelFaturar");
            }
        }

        /// <summary>
        /// Feeds PermiteReceber, which also requires the selected sale to be invoiced already. No
        /// command in this class reads it directly.
        /// </summary>
        bool nivelReceber;
        private bool NivelReceber
        {
            get { return this.nivelReceber; }
            set
            {
                if (this.nivelReceber == value)
                    return;

                this.nivelReceber = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteReceber");
                this.Lorlaren_NotifyPropertyChanged("NivelReceber");
            }
        }

        /// <summary>
        /// Has no Permite* counterpart, which is why its setter notifies only its own name. Faturar
        /// requires it before writing anything, and Retirar requires it only when the sale still
        /// has goods to pick up.
        /// </summary>
        bool nivelRetirada;
        private bool NivelRetirada
        {
            get { return this.nivelRetirada; }
            set
            {
                if (this.nivelRetirada == value)
                    return;

                this.nivelRetirada = value;
                this.Lorlaren_NotifyPropertyChanged("NivelRetirada");
            }
        }
        
        /// <summary>
        /// Feeds PermiteImprimir, which ignores the edit state and the selection, so printing is
        /// enabled whenever the user has the right and no command is running.
        /// </summary>
        bool nivelImprimir;
        private bool NivelImprimir
        {
            get { return this.nivelImprimir; }
            set
            {
                if (this.nivelImprimir == value)
                    return;

                this.nivelImprimir = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteImprimir");
                this.Lorlaren_NotifyPropertyChanged("NivelImprimir");
            }
        }
        
        /// <summary>
        /// Feeds PermiteAlterarObservacaoEntrega and is checked inside AlterarObservacaoEntrega
        /// before the before-execute event is raised.
        /// </summary>
        bool nivelAlterarObservacaoEntrega;
        private bool NivelAlterarObservacaoEntrega
        {
            get { return this.nivelAlterarObservacaoEntrega; }
            set
            {
                if (this.nivelAlterarObservacaoEntrega == value)
                    return;

                this.nivelAlterarObservacaoEntrega = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteAlterarObservacaoEntrega");
                this.Lorlaren_NotifyPropertyChanged("NivelAlterarObservacaoEntrega");
            }
        }
        
        /// <summary>
        /// Feeds PermiteVerOutrasEmpresas. The company filter itself starts at the logged-in
        /// company, whatever this flag holds.
        /// </summary>
        bool nivelVerOutrasEmpresas;
        private bool NivelVerOutrasEmpresas
        {
            get { return this.nivelVerOutrasEmpresas; }
            set
            {
                if (this.nivelVerOutrasEmpresas == value)
                    return;

                this.nivelVerOutrasEmpresas = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteVerOutrasEmpresas");
                this.Lorlaren_NotifyPropertyChanged("NivelVerOutrasEmpresas");
            }
        }


        /// <summary>
        /// Feeds PermiteGerarDfe and is checked inside GerarDFe. The notification string must match
        /// that property's exact casing, which differs from this flag's name.
        /// </summary>
        bool nivelGerarDFe;
        private bool NivelGerarDFe
        {
            get { return this.nivelGerarDFe; }
            set
            {
                if (this.nivelGerarDFe == value)
                    return;

                this.nivelGerarDFe = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteGerarDfe");
                this.Lorlaren_NotifyPropertyChanged("NivelGerarDFe");
            }
        }

        /// <summary>
        /// Feeds PermiteResultados. The notified name must stay equal to that property's name,
        /// which differs from this flag's name.
        /// </summary>
        bool nivelVerResultados;
        private bool NivelVerResultados
        {
            get { return this.nivelVerResultados; }
            set
            {
                if (this.nivelVerResultados == value)
                    return;

                this.nivelVerResultados = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteResultados");
                this.Lorlaren_NotifyPropertyChanged("NivelVerResultados");
            }
        }

        /// <summary>
        /// Drives PermiteVerVendaOutrosVendedores. The constructor uses it to pin the commission
        /// filter, and CarregarVenda uses it to refuse sales the user takes no part in.
        /// </summary>
        bool nivelVerVendaOutrosVendedores;
        private bool NivelVerVendaOutrosVendedores
        {
            get { return this.nivelVerVendaOutrosVendedores; }
            set
            {
                if (this.nivelVerVendaOutrosVendedores == value)
                    return;

                this.nivelVerVendaOutrosVendedores = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteVerVendaOutrosVendedores");
                this.Lorlaren_NotifyPropertyChanged("NivelVerVendaOutrosVendedores");
            }
        }

        /// <summary>
        /// Feeds PermiteAnalise, which, like PermiteVender, also needs the view model idle and
        /// outside an edit.
        /// </summary>
        bool nivelAnalise;
        private bool NivelAnalise
        {
            get { return this.nivelAnalise; }
            set
            {
                if (this.nivelAnalise == value)
                    return;

                this.nivelAnalise = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteAnalise");
                this.Lorlaren_NotifyPropertyChanged("NivelAnalise");
            }
        }

        /// <summary>
        /// Feeds PermiteDevolver and is checked again inside DevolverVenda after the before-execute
        /// event.
        /// </summary>
        bool nivelDevolucao;
        private bool NivelDevolucao
        {
            get { return this.nivelDevolucao; }
            set
            {
                if (this.nivelDevolucao == value)
                    return;

                this.nivelDevolucao = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteDevolver");
                this.Lorlaren_NotifyPropertyChanged("NivelDevolucao");
            }
        }
        
        /// <summary>
        /// Checked only inside AlterarEnderecoVendaFaturada. PermiteAlterarEnderecoVendaFaturada
        /// does not read it, so its setter notifies only its own name.
        /// </summary>
        bool nivelAlterarEnderecoVendaFaturada;
        private bool NivelAlterarEnderecoVendaFaturada
        {
            get { return this.nivelAlterarEnderecoVendaFaturada; }
            set
            {
                if (this.nivelAlterarEnderecoVendaFaturada == value)
                    return;

                this.nivelAlterarEnderecoVendaFaturada = value;
                this.Lorlaren_NotifyPropertyChanged("NivelAlterarEnderecoVendaFaturada");
            }
        }

        /// <summary>
        /// Unlike the other Permite* flags, this one ignores IsBusy and the edit state, because it
        /// governs which sales may be seen rather than an action.
        /// </summary>
        public bool PermiteVerVendaOutrosVendedores { get { return this.NivelVerVendaOutrosVendedores;} }
        /// <summary>
        /// The actions are allowed only when the user has the permission level, no command is
        /// running and no edit is open.
        /// </summary>
        public bool PermiteVender { get { return this.NivelVender && !this.IsBusy && !this.EmEdicao; } }
        public bool PermiteAlterar { get { return this.NivelAlterar && !this.IsBusy && !this.EmEdicao; } }
        public bool PermiteCancelar { get { return this.NivelCancelar && !this.IsBusy && !this.EmEdicao; } }
        public bool PermiteAnalise { get { return this.NivelAnalise && !this.IsBusy && !this.EmEdicao; } }
        public bool PermiteDevolver {
            get
            {
                // Return is allowed only for a saved sale whose status is Faturada.
                if (this.NivelDevolucao && !this.IsBusy && !this.EmEdicao)
                    if (this.VendaSelecionada?.Id > 0)
                        return this.VendaSelecionada.Status == StatusVenda.Faturado;

                // Reached when the right, idle or edit condition fails, or when no saved sale is
                // selected. A null selection also ends here, because the lifted comparison null >
                // 0 is false.
                return false;
            }
        }

        public bool PermiteFaturar
        {
            // Requires all of these: the right, an idle view model, no open edit, a selection, and
            // that selection being a sale rather than a quote and still pending. Faturar repeats
            // the type and status checks on a fresh database copy.
            get { return this.NivelFaturar && this.IsNotBusy && !this.EmEdicao && this.VendaSelecionada != null && this.VendaSelecionada.IsVenda && this.VendaSelecionada.IsPendente; }
        }

        public bool PermiteReceber
        {
            // Requires the selected record to be invoiced already, so pending or cancelled sales
            // keep the receive action disabled.
            get { return this.NivelReceber && this.IsNotBusy && !this.EmEdicao && this.VendaSelecionada != null && this.VendaSelecionada.IsFaturado; }
        }

        /// <summary>
        /// Cloning reuses the sell right and needs a saved record, because ClonarVenda reloads the
        /// original from the database by company and Id.
        /// </summary>
        public bool PermiteClonarVenda { get { return this.NivelVender && this.IsNotBusy && !this.EmEdicao && this.VendaSelecionada?.Id > 0; } }

        /// <summary>
        /// Only the right and the idle state count here. PermiteVerOutrasEmpresas, PermiteGerarDfe
        /// and PermiteResultados below follow the same two-part rule.
        /// </summary>
        public bool PermiteImprimir { get { return this.NivelImprimir && this.IsNotBusy; } }

        /// <summary>
        /// Needs a selection, but not a saved one. The command itself then refuses a record whose
        /// Id is 0.
        /// </summary>
        public bool PermiteAlterarObservacaoEntrega { get { return this.NivelAlterarObservacaoEntrega && this.IsNotBusy && this.VendaSelecionada != null; } }

        public bool PermiteVerOutrasEmpresas { get { return this.NivelVerOutrasEmpresas && this.IsNotBusy; } }
        
        public bool PermiteGerarDfe { get { return this.NivelGerarDFe && this.IsNotBusy; } }
        
        public bool PermiteResultados { get { return this.NivelVerResultados && this.IsNotBusy; } }

        /// <summary>
        /// Depends only on a saved selection and the edit state, not on any right or on IsBusy. The
        /// right and the invoiced status are checked when the command runs.
        /// </summary>
        public bool PermiteAlterarEnderecoVendaFaturada { get { return this.VendaSelecionada?.Id > 0 && !this.EmEdicao; } }

        #endregion
        /// <summary>
        /// Rights are read first, because PermiteVerVendaOutrosVendedores, used below, reads one of
        /// them. The session must already hold an access record: its company is read by a field
        /// initializer, and its user is read when the commission filter is pinned.
        /// </summary>
        public Venda_ViewModel()
        {
            this.NivelVender = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaVender); // vender
            this.NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaAlterar); // alterar
            this.NivelCancelar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaCancelar); // cancelar
            this.NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaImprimir); // imprimir
            this.NivelFaturar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaFaturar); // fatura
            this.NivelReceber = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivFaturaBaixa_ContasReceber_Salvar); // receber - financeiro
            this.NivelRetirada = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaRetirada); // retirada
            this.NivelAlterarObservacaoEntrega = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaAlterarObseracaoEntrega); // alterar observação para o romaneio
            this.NivelVerOutrasEmpresas = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaVerOutrasEmpresas); // Permite ver vendas de outras empresas
            this.NivelVerResultados = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaVerResultados); // Permitir ver os resultados
            this.NivelGerarDFe = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaEmitir); // DFe Emitir
            this.NivelVerVendaOutrosVendedores = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaVerOutrosVendedores); // Mostrar vendas de todos
            this.NivelAnalise = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaAnalise); // Analise
            this.NivelDevolucao = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDevolucaoCadastrar); // Devolução
            this.NivelAlterarEnderecoVendaFaturada = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivVendaAlterarEnderecoVendaFaturada); // Alterar endereço de venda faturada

            // Both flags already hold false by default, so these setters return without notifying.
            // The CanExecuteAllCommands call at the end raises the derived names instead.
            this.Editando = false;
            this.IsAlterandoItem = false;

            // Starting with an empty list rather than null gives a bound grid a valid source
            // before the first search.
            this.ListaVendas = new List<Venda>();

            // Users who cannot see other salespeople's sales have the commission filter fixed to
            // their own salesperson.
            if (!this.PermiteVerVendaOutrosVendedores)
                this.ComissionadoFiltro = Sessao.Current.Acesso.Usuario.Vendedor;

            this.CancelarEdicaoCommandExecute();
            // Raises every derived flag and total once, so the view reads the state computed from
            // the rights just loaded.
            this.CanExecuteAllCommands();
        }
        #region Propriedades

        /// <summary>
        /// The setter compares with object.Equals, which for List&lt;Venda&gt; is reference
        /// equality. Assigning a new list, as the search does, notifies; adding to or removing from
        /// the same list raises nothing.
        /// </summary>
        private List<Venda> _ListaVendas;
        public List<Venda> ListaVendas
        {
            get { return this._ListaVendas; }
            set
            {
                if (object.Equals(this._ListaVendas, value))
                    return;

                this._ListaVendas = value;
                this.Lorlaren_NotifyPropertyChanged("ListaVendas");
            }
        }

        /// <summary>
        /// Passed to the database search unchanged, so any time part set here is kept in the lower
        /// bound.
        /// </summary>
        private DateTime? _DataInicialFiltro;
        public DateTime? DataInicialFiltro
        {
            get { return this._DataInicialFiltro; }
            set
            {
                if (Nullable.Equals(this._DataInicialFiltro, value))
                    return;

                this._DataInicialFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("DataInicialFiltro");
            }
        }

        /// <summary>
        /// The search turns this into the last tick of the chosen day with
        /// Date.AddDays(1).AddTicks(-1). A sale made at any time on the final day is therefore
        /// included, whatever time part this value carries.
        /// </summary>
        private DateTime? _DataFinalFiltro;
        public DateTime? DataFinalFiltro
        {
            get { return this._DataFinalFiltro; }
            set
            {
                if (Nullable.Equals(this._DataFinalFiltro, value))
                    return;

                this._DataFinalFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("DataFinalFiltro");
            }
        }

        /// <summary>
        /// The delivery-forecast range is passed unchanged. Unlike the sale-date range, its end is
        /// not widened to the end of the day.
        /// </summary>
        private DateTime? _PrevisaoInicialFiltro;
        public DateTime? PrevisaoInicialFiltro
        {
            get { return this._PrevisaoInicialFiltro; }
            set
            {
                if (Nullable.Equals(this._PrevisaoInicialFiltro, value))
                    return;

                this._PrevisaoInicialFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("PrevisaoInicialFiltro");
            }
        }

        private DateTime? _PrevisaoFinalFiltro;
        public DateTime? PrevisaoFinalFiltro
        {
            get { return this._PrevisaoFinalFiltro; }
            set
            {
                if (Nullable.Equals(this._PrevisaoFinalFiltro, value))
                    return;

                this._PrevisaoFinalFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("PrevisaoFinalFiltro");
            }
        }

        /// <summary>
        /// Quote-validity range, passed to the database search unchanged in both bounds.
        /// </summary>
        private DateTime? _ValidadeIncialFiltro;
        public DateTime? ValidadeIncialFiltro
        {
            get { return this._ValidadeIncialFiltro; }
            set
            {
                if (Nullable.Equals(this._ValidadeIncialFiltro, value))
                    return;

                this._ValidadeIncialFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("ValidadeIncialFiltro");
            }
        }

        private DateTime? _ValidadeFinalFiltro;
        public DateTime? ValidadeFinalFiltro
        {
            get { return this._ValidadeFinalFiltro; }
            set
            {
                if (Nullable.Equals(this._ValidadeFinalFiltro, value))
                    return;

                this._ValidadeFinalFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("ValidadeFinalFiltro");
            }
        }

        /// <summary>
        /// Nullable filters such as this one and the two status filters below are forwarded to the
        /// database search as they are.
        /// </summary>
        private TipoVenda? _TipoVendaFiltro;
        public TipoVenda? TipoVendaFiltro
        {
            get { return this._TipoVendaFiltro; }
            set
            {
                if (Nullable.Equals(this._TipoVendaFiltro, value))
                    return;

                this._TipoVendaFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("TipoVendaFiltro");
            }
        }

        private StatusVenda? _StatusVendaFiltro;
        public StatusVenda? StatusVendaFiltro
        {
            get { return this._StatusVendaFiltro; }
            set
            {
                if (Nullable.Equals(this._StatusVendaFiltro, value))
                    return;

                this._StatusVendaFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("StatusVendaFiltro");
            }
        }

        private StatusOrcamento? _StatusOrcamentoFiltro;
        public StatusOrcamento? StatusOrcamentoFiltro
        {
            get { return this._StatusOrcamentoFiltro; }
            set
            {
                if (Nullable.Equals(this._StatusOrcamentoFiltro, value))
                    return;

                this._StatusOrcamentoFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("StatusOrcamentoFiltro");
            }
        }

        /// <summary>
        /// Reference filters are compared with object.Equals, so whether picking the same person
        /// again notifies depends on Pessoa's own equality.
        /// </summary>
        private Pessoa _ClienteFiltro;
        public Pessoa ClienteFiltro
        {
            get { return this._ClienteFiltro; }
            set
            {
                if (object.Equals(this._ClienteFiltro, value))
                    return;

                this._ClienteFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("ClienteFiltro");
            }
        }

        /// <summary>
        /// For users without the right to see other salespeople's sales, the constructor sets this
        /// to the user's own salesperson before any search runs.
        /// </summary>
        private Pessoa _ComissionadoFiltro;
        public Pessoa ComissionadoFiltro
        {
            get { return this._ComissionadoFiltro; }
            set
            {
                if (object.Equals(this._ComissionadoFiltro, value))
                    return;

                this._ComissionadoFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("ComissionadoFiltro");
            }
        }

        private GrupoPessoa _GrupoPessoaFiltro;
        public GrupoPessoa GrupoPessoaFiltro
        {
            get { return this._GrupoPessoaFiltro; }
            set
            {
                if (object.Equals(this._GrupoPessoaFiltro, value))
                    return;

                this._GrupoPessoaFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("GrupoPessoaFiltro");
            }
        }

        private Produto _ProdutoFiltro;
        public Produto ProdutoFiltro
        {
            get { return this._ProdutoFiltro; }
            set
            {
                if (object.Equals(this._ProdutoFiltro, value))
                    return;

                this._ProdutoFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("ProdutoFiltro");
            }
        }

        private Indicacao _IndicacaoFiltro;
        public Indicacao IndicacaoFiltro
        {
            get { return this._IndicacaoFiltro; }
            set
            {
                if (object.Equals(this._IndicacaoFiltro, value))
                    return;

                this._IndicacaoFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("IndicacaoFiltro");
            }
        }

        private Obra _ObraFiltro;
        public Obra ObraFiltro
        {
            get { return this._ObraFiltro; }
            set
            {
                if (object.Equals(this._ObraFiltro, value))
                    return;

                this._ObraFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("ObraFiltro");
            }
        }

        /// <summary>
        /// The company filter defaults to the logged-in company.
        /// </summary>
        private int? _FiltroEmpresa = Sessao.Current.Acesso.Empresa.Id;
        /// <summary>
        /// Field initializers run before the constructor body, so the company is read from the
        /// session when the object is created. A null value here makes the search send no company
        /// at all.
        /// </summary>
        public int? FiltroEmpresa
        {
            get { return this._FiltroEmpresa; }
            set
            {
                if (Nullable.Equals(this._FiltroEmpresa, value))
                    return;

                this._FiltroEmpresa = value;
                this.Lorlaren_NotifyPropertyChanged("FiltroEmpresa");
            }
        }

        /// <summary>
        /// Applied in memory after the database search. String.Equals here is ordinal, so a change
        /// of letter case alone still notifies.
        /// </summary>
        private string _ObservacaoFiltro;
        public string ObservacaoFiltro
        {
            get { return this._ObservacaoFiltro; }
            set
            {
                if (String.Equals(this._ObservacaoFiltro, value))
                    return;

                this._ObservacaoFiltro = value;
                this.Lorlaren_NotifyPropertyChanged("ObservacaoFiltro");
            }
        }

        /// <summary>
        /// Buyer filter, also applied in memory after the database search and skipped when blank.
        /// </summary>
        private string _FiltroComprador;
        public string FiltroComprador
        {
            get { return this._FiltroComprador; }
            set
            {
                if (string.Equals(this._FiltroComprador, value))
                    return;

                this._FiltroComprador = value;
                this.Lorlaren_NotifyPropertyChanged("FiltroComprador");
            }
        }

        /// <summary>
        /// Three-state filter: null keeps every result, true keeps only justified records, and
        /// false keeps only records not justified.
        /// </summary>
        private bool? _FiltroJustificado;
        public bool? FiltroJustificado
        {
            get { return this._FiltroJustificado; }
            set
            {
                if (Nullable.Equals(this._FiltroJustificado, value))
                    return;

                this._FiltroJustificado = value;
                this.Lorlaren_NotifyPropertyChanged("FiltroJustificado");
            }
        }

        /// <summary>
        /// Edit mode. NovaVenda, AlterarVenda and ClonarVenda set it; SalvarVenda and
        /// CancelarEdicao clear it; SalvarItem, ExcluirItem and the commissioned-person methods run
        /// only while it is set.
        /// </summary>
        bool editando;
        bool Editando
        {
            get { return this.editando; }
            set
            {
                if (this.editando == value)
                    return;

                this.editando = value;
                // Every flag that reads Editando must be notified here.
                this.Lorlaren_NotifyPropertyChanged("EmEdicao");
                this.Lorlaren_NotifyPropertyChanged("PermiteVender");
                this.Lorlaren_NotifyPropertyChanged("PermiteAlterar");
                this.Lorlaren_NotifyPropertyChanged("PermiteCancelar");
                this.Lorlaren_NotifyPropertyChanged("PermiteAnalise");
                this.Lorlaren_NotifyPropertyChanged("PermiteDevolver");
                this.Lorlaren_NotifyPropertyChanged("PermiteFaturar");
                this.Lorlaren_NotifyPropertyChanged("PermiteReceber");
                this.Lorlaren_NotifyPropertyChanged("PermiteClonarVenda");
                this.Lorlaren_NotifyPropertyChanged("PermiteAlterarEnderecoVendaFaturada");
                this.Lorlaren_NotifyPropertyChanged("NotEmEdicao");
                this.Lorlaren_NotifyPropertyChanged("NotEmEdicaoOrcamento");
                this.Lorlaren_NotifyPropertyChanged("Editando");
            }
        }
        /// <summary>
        /// While a command runs, EmEdicao is false and NotEmEdicao is true, even in the middle of
        /// an edit.
        /// </summary>
        public bool EmEdicao { get { return this.Editando && !this.IsBusy; } }
        /// <summary>
        /// This is exactly the negation of EmEdicao, so the two never agree. Guards use whichever
        /// one reads more naturally.
        /// </summary>
        public bool NotEmEdicao { get { return !this.Editando || this.IsBusy; } }

        /// <summary>
        /// True from AlterarItem until SalvarItem or CancelarEdicaoItem. SalvarItem reads it to
        /// choose between replacing the selected line and appending a new one.
        /// </summary>
        private bool _IsAlterandoItem;
        public bool IsAlterandoItem
        {
            get { return this._IsAlterandoItem; }
            set
            {
                if (this._IsAlterandoItem == value)
                    return;

                this._IsAlterandoItem = value;
                this.Lorlaren_NotifyPropertyChanged("IsNotAlterandoItem");
                this.Lorlaren_NotifyPropertyChanged("IsAlterandoItem");
            }
        }
        public bool IsNotAlterandoItem { get { return !this.IsAlterandoItem; } }

        /// <summary>
        /// Set only while ExcluirItem runs, which lets the view tell a removal apart from other
        /// busy work.
        /// </summary>
        private bool _IsExcluindoItem;
        public bool IsExcluindoItem
        {
            get { return this._IsExcluindoItem; }
            set
            {
                if (this._IsExcluindoItem == value)
                    return;

                this._IsExcluindoItem = value;
                this.Lorlaren_NotifyPropertyChanged("IsExcluindoItem");
            }
        }

        public bool NotEmEdicaoOrcamento
        {
            // Reads as (not editing or busy) ? is quote : false. It is false when no record is
            // selected, because a null Tipo never equals Orcamento.
            get { return !this.Editando || this.IsBusy ? this.VendaSelecionada?.Tipo == TipoVenda.Orcamento : false; }
        }

        /// <summary>
        /// Changes made inside the same sale object, such as items added to its list, do not pass
        /// through this setter. The totals are refreshed after such changes by the
        /// CanExecuteAllCommands call in each command.
        /// </summary>
        private Venda _VendaSelecionada;
        public Venda VendaSelecionada
        {
            get { return this._VendaSelecionada; }
            set
            {
                if (object.Equals(this._VendaSelecionada, value))
                    return;

                // Changing the selection refreshes every flag and total derived from the selected
                // sale.
                this._VendaSelecionada = value;
                this.Lorlaren_NotifyPropertyChanged("PermiteDevolver");
                this.Lorlaren_NotifyPropertyChanged("PermiteFaturar");
                this.Lorlaren_NotifyPropertyChanged("PermiteReceber");
                this.Lorlaren_NotifyPropertyChanged("PermiteClonarVenda");
                this.Lorlaren_NotifyPropertyChanged("PermiteAlterarObservacaoEntrega");
                this.Lorlaren_NotifyPropertyChanged("PermiteAlterarEnderecoVendaFaturada");
                this.Lorlaren_NotifyPropertyChanged("NotEmEdicaoOrcamento");
                this.Lorlaren_NotifyPropertyChanged("Vendedores");
                this.Lorlaren_NotifyPropertyChanged("Representantes");
                this.Lorlaren_NotifyPropertyChanged("Total");
                this.Lorlaren_NotifyPropertyChanged("TotalPuro");
                this.Lorlaren_NotifyPropertyChanged("TotalPorcentagemDesconto");
                this.Lorlaren_NotifyPropertyChanged("TotalJurosCondicao");
                this.Lorlaren_NotifyPropertyChanged("TotalFreteEAcrescimo");
                this.Lorlaren_NotifyPropertyChanged("TotalDesconto");
                this.Lorlaren_NotifyPropertyChanged("VendaSelecionada");
            }
        }

        /// <summary>
        /// The row chosen in the item grid. AlterarItem copies it, SalvarItem finds it by reference
        /// to replace it, and ExcluirItem removes it by reference.
        /// </summary>
        private VendaItem _VendaItemSelecionado;
        public VendaItem VendaItemSelecionado
        {
            get { return this._VendaItemSelecionado; }
            set
            {
                if (object.Equals(this._VendaItemSelecionado, value))
                    return;

                this._VendaItemSelecionado = value;
                this.Lorlaren_NotifyPropertyChanged("VendaItemSelecionado");
            }
        }

        /// <summary>
        /// The item being typed or edited, kept apart from the sale's list until SalvarItem puts it
        /// in. After that, a fresh item takes its place.
        /// </summary>
        private VendaItem _ItemLancando;
        public VendaItem ItemLancando
        {
            get { return this._ItemLancando; }
            set
            {
                if (object.Equals(this._ItemLancando, value))
                    return;

                this._ItemLancando = value;
                this.Lorlaren_NotifyPropertyChanged("ItemLancando");
            }
        }
        
        /// <summary>
        /// Forwarded from the selected sale, and null when nothing is selected. SalvarComissionado
        /// and RemoverComissionado raise these names by hand after changing the list in place.
        /// </summary>
        public List<VendaComissionado> Vendedores { get { return this.VendaSelecionada?.Vendedores; } }

        public List<VendaComissionado> Representantes { get { return this.VendaSelecionada?.Representantes; } }

        #region POCOs
        /// <summary>
        /// The totals read 0 when there are no items, even if the sale object holds a different
        /// value.
        /// </summary>
        public decimal Total { get { return this.VendaSelecionada?.Itens?.Any() ?? false ? this.VendaSelecionada.Total : 0; } }
        /// <summary>
        /// Gross value at the base price, rounded per item. Example: 3 × 33.335 gives 100.01.
        /// </summary>
        public decimal TotalPuro { get { return this.VendaSelecionada?.Itens?.Any() ?? false ? this.VendaSelecionada.Itens.Sum(i => Funcoes.Arredondar(i.Quantidade * i.ValorVendaBase, 2)) : 0; } }
        /// <summary>
        /// Interest from the payment terms, per item: quantity × (price with interest − catalogue
        /// price).
        /// </summary>
        public decimal TotalJurosCondicao { get { return this.VendaSelecionada?.Itens?.Any() ?? false ? this.VendaSelecionada.Itens.Sum(i => Funcoes.Arredondar(i.Quantidade * (i.ValorComJuros - i.ValorVendaCadastro), 2)) : 0; } }
        /// <summary>
        /// Each item's freight and surcharge are added and rounded to 2 places before summing.
        /// Example: items with 3.331 + 1.00 and 2.00 + 0 give 4.33 + 2.00 = 6.33.
        /// </summary>
        public decimal TotalFreteEAcrescimo { get { return this.VendaSelecionada?.Itens?.Any() ?? false ? this.VendaSelecionada.Itens.Sum(i => Funcoes.Arredondar(i.Frete + i.Acrescimo, 2)) : 0; } }
        /// <summary>
        /// Sum of the item discounts as amounts. SalvarItem stores each discount as a currency
        /// value, not as a rate.
        /// </summary>
        public decimal TotalDesconto { get { return this.VendaSelecionada?.Itens?.Any() ?? false ? this.VendaSelecionada.Itens.Sum(i => Funcoes.Arredondar(i.Desconto, 2)) : 0; } }

        public string TotalPorcentagemDesconto
        {
            get
            {
                // Example: discount 15.00 over a gross value of 150.00 gives "10,00% ". The
                // computed text follows the current culture, while the fallback text is fixed.
                return this.TotalDesconto > 0 && this.TotalPuro > 0 ? string.Format("{0:N2}% ", (this.TotalDesconto / this.TotalPuro) * 100) : "0,00% ";
            }
        }
        #endregion

        #endregion

        #region Comandos

        /// <summary>
        /// Derived flags and totals have no setters of their own, so they are refreshed by raising
        /// their names here after each command changes state.
        /// </summary>
        private void CanExecuteAllCommands()
        {
            this.Lorlaren_NotifyPropertyChanged("Vendedores");
            this.Lorlaren_NotifyPropertyChanged("Representantes");
            this.Lorlaren_NotifyPropertyChanged("EmEdicao");
            this.Lorlaren_NotifyPropertyChanged("NotEmEdicao");
            this.Lorlaren_NotifyPropertyChanged("NotEmEdicaoOrcamento");
            this.Lorlaren_NotifyPropertyChanged("PermiteVender");
            this.Lorlaren_NotifyPropertyChanged("PermiteAlterar");
            this.Lorlaren_NotifyPropertyChanged("PermiteCancelar");
            this.Lorlaren_NotifyPropertyChanged("PermiteClonarVenda");
            this.Lorlaren_NotifyPropertyChanged("PermiteFaturar");
            this.Lorlaren_NotifyPropertyChanged("PermiteReceber");
            this.Lorlaren_NotifyPropertyChanged("PermiteDevolver");
            this.Lorlaren_NotifyPropertyChanged("Total");
            this.Lorlaren_NotifyPropertyChanged("TotalPuro");
            this.Lorlaren_NotifyPropertyChanged("TotalJurosCondicao");
            this.Lorlaren_NotifyPropertyChanged("TotalFreteEAcrescimo");
            this.Lorlaren_NotifyPropertyChanged("TotalDesconto");
            this.Lorlaren_NotifyPropertyChanged("TotalPorcentagemDesconto");
            this.Lorlaren_NotifyPropertyChanged("PermiteImprimir");
            this.Lorlaren_NotifyPropertyChanged("PermiteGerarDfe");
            this.Lorlaren_NotifyPropertyChanged("PermiteAlterarObservacaoEntrega");
            this.Lorlaren_NotifyPropertyChanged("PermiteVerOutrasEmpresas");
            this.Lorlaren_NotifyPropertyChanged("PermiteVerVendaOutrosVendedores");
            this.Lorlaren_NotifyPropertyChanged("PermiteAlterarEnderecoVendaFaturada");
        }

        private ICommand _NovaVendaCommand;
        public ICommand NovaVendaCommand
        {
            get
            {
                // The command is built on first read and then cached, so the backing field that
                // ComandoExecutado receives is the same instance the view executed.
                return this._NovaVendaCommand ?? (this._NovaVendaCommand = new CommandHandler(() => this.NovaVendaCommandExecute()));
            }
        }
        /// <summary>
        /// Every command follows the same pattern. It does nothing while busy, runs on a worker
        /// thread, and sets ComandoExecutado before AntesExecutar so handlers know which command is
        /// running. Errors never propagate: the message goes to RespostaComando and Sucesso is not
        /// set.
        /// </summary>
        private async void NovaVendaCommandExecute()
        {
            // Refused while a command runs or while an edit is already open, so an unsaved edit is
            // never replaced by a new sale.
            if (this.IsBusy || this.EmEdicao)
                return;

            // Because the method is async void, control returns to the caller at this await.
            // Callers cannot await the command and learn its outcome only through Sucesso,
            // RespostaComando and the after-execute event.
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    // Raising the derived names right after IsBusy turns true disables the
                    // Permite* actions and hides EmEdicao for the length of the run.
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._NovaVendaCommand;
                    // Nothing has been loaded or written when this event is raised, so stopping at
                    // this point leaves no partial change.
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    // A return here still passes through finally, so IsBusy is cleared and
                    // DepoisExecutar fires even for a cancelled command.
                    if (this.ComandoCancelado)
                        return;
                    
                    // The exception type makes no difference here: any exception ends in the catch
                    // below, which keeps only its message.
                    if (!this.NivelVender)
                        throw new NotImplementedException("Usuário sem permissão para executar esta ação");

                    // One connection loads the configured default client, charge method and
                    // payment terms. Validity is today plus 14 days and the delivery forecast is
                    // today plus 30; IsFiscal is false only when the logged-in company's Id is 1.
                    using (Conexao conexao = new Conexao())
                    this.VendaSelecionada = new Venda
                    {
                        IdEmpresa = Business.Sessao.Current.Acesso.Empresa.Id,
                        Cliente = new PessoaDal(conexao).Carregar(Core.Model.Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor.Id, CargaBusca.Simples),
                        ValidadeOrcamento = DateTime.Today.AddDays(14),
                        PrevisaoEntrega = DateTime.Today.AddDays(30),
                        FormaCobranca = new FormaCobrancaDal(conexao).Carregar(Configuracao.Current.ConfiguracaoVenda.FormaCobrancaVenda.Id),
                        CondicaoPagamento = new CondicaoPagamentoDal(conexao).Carregar(Configuracao.Current.ConfiguracaoVenda.CondicaoPagamentoVenda.Id),
                        IsFiscal = Business.Sessao.Current.Acesso.Empresa.Id != 1,
                    };

                    // When the new sale already has items, the next entry takes the Ambiente of
                    // the last one, the same rule SalvarItem applies after each item.
                    this.ItemLancando = new VendaItem
                    {
                        Produto = null,
                        Ambiente = this.VendaSelecionada.Itens.Any() ? this.VendaSelecionada.Itens.Last().Ambiente : string.Empty
                    };

                    // Entering edit mode enables saving and item entry, and it blocks NovaVenda,
                    // CarregarVenda and AlterarVenda until the edit is saved or cancelled.
                    this.Editando = true;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // This runs on success, failure and cancellation alike, so the view is never
                    // left busy by this command.
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _CancelarEdicaoCommand;
        public ICommand CancelarEdicaoCommand
        {
            get
            {
                return this._CancelarEdicaoCommand ?? (this._CancelarEdicaoCommand = new CommandHandler(() => this.CancelarEdicaoCommandExecute()));
            }
        }
        private async void CancelarEdicaoCommandExecute()
        {
            // Runs only during an edit. Outside one, NotEmEdicao is true and the call does
            // nothing.
            if (this.IsBusy || this.NotEmEdicao)
                return;

            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._CancelarEdicaoCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // An empty sale replaces the one being edited and discards unsaved changes in
                    // memory. Nothing is written to the database.
                    this.VendaSelecionada = new Venda
                    {
                        Cliente = null,
                        FormaCobranca = null,
                        CondicaoPagamento = null,
                    };
                    // The item selection is cleared as well, so no old row stays selected for
                    // AlterarItem or ExcluirItem.
                    this.VendaItemSelecionado = null;
                    this.ItemLancando = new VendaItem
                    {
                        Produto = null,
                        Ambiente = string.Empty
                    };

                    // Leaving edit mode re-enables NovaVenda, CarregarVenda and AlterarVenda.
                    this.Editando = false;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        private ICommand _SalvarVendaCommand;
        public ICommand SalvarVendaCommand
        {
            get
            {
                return this._SalvarVendaCommand ?? (this._SalvarVendaCommand = new CommandHandler(() => this.SalvarVendaCommandExecute()));
            }
        }
        private async void SalvarVendaCommandExecute()
        {
            // Saving needs an open edit. Outside one, the call does nothing.
            if (this.IsBusy || this.NotEmEdicao)
                return;

            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, salvando venda...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._SalvarVendaCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;
                    
                    // Sem caso venda fechada não gravar mesmo com as permissões pois vai haver retorno para o financeiro e estoque
                    if (this.VendaSelecionada.IsFaturado)
                        throw new ArgumentException($"Venda já faturada. Não é possível fazer alterações na venda.{Environment.NewLine}Faça uma devolução e crie uma nova venda.");

                    // Whatever VendaBll.Salvar returns is handed to the view through Tag.
                    Tag = VendaBll.Salvar(this.VendaSelecionada);

                    // Edit mode is left only after the save succeeds. When the save throws,
                    // Editando stays true, so the user can correct the data and save again.
                    this.Editando = false;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _CarregarVendaCommand;
        public ICommand CarregarVendaCommand
        {
            get
            {
                // This is the only command here that takes a parameter: the view passes the Id of
                // the record to open.
                return this._CarregarVendaCommand ?? (this._CarregarVendaCommand = new CommandHandler((id) => this.CarregarVendaCommandExecute(id)));
            }
        }
        private async void CarregarVendaCommandExecute(object id)
        {
            // Loading is refused during an edit, so an open edit is never replaced by a loaded
            // record.
            if (this.IsBusy || this.EmEdicao)
                return;

            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._CarregarVendaCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    var venda = new Venda();
                    // Convert.ToInt64 turns a null parameter into 0 and throws on text that is not
                    // a number. The load uses the logged-in company rather than FiltroEmpresa.
                    using (Conexao conexao = new Conexao())
                        venda = new VendaDal(conexao).Carregar(Business.Sessao.Current.Acesso.Empresa, Convert.ToInt64(id), CargaBusca.Completa);

                    // A missing record reaches the view as a message rather than as a null
                    // selection.
                    if (venda == null)
                        throw new ArgumentException($"Venda/Orçamento não localizado na base de dados");

                    // Without the permission to see other salespeople's sales, the user must be
                    // listed among the sale's Vendedores. A user with no linked salesperson is
                    // always refused, and a place among the Representantes does not count.
                    if (!this.PermiteVerVendaOutrosVendedores)
                    {
                        var existeVendedor = false;
                        if(Business.Sessao.Current.Acesso.Usuario.Vendedor?.Id > 0)
                        existeVendedor = venda.Vendedores.Exists(x => x.Pessoa.Id == Business.Sessao.Current.Acesso.Usuario.Vendedor.Id);

                        if (!existeVendedor)
                            throw new ArgumentException($"Vendedor sem permissão para ver esta venda pois não participa da mesma");
                    }

                    // The loaded record becomes the selection for viewing only. Editando stays
                    // false until AlterarVenda opens it.
                    this.VendaSelecionada = venda;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        private ICommand _AlterarVendaCommand;
        public ICommand AlterarVendaCommand
        {
            get
            {
                return this._AlterarVendaCommand ?? (this._AlterarVendaCommand = new CommandHandler(() => this.AlterarVendaCommandExecute()));
            }
        }
        private async void AlterarVendaCommandExecute()
        {
            if (this.IsBusy || this.EmEdicao)
                return;

            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._AlterarVendaCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // Only a saved record can be reopened, and an unsaved selection has Id 0.
                    if (this.VendaSelecionada == null || this.VendaSelecionada.Id == 0)
                        throw new ArgumentException($"Venda/Orçamento não está disponível. Carregue a venda/orçamento para alterar");

                    // A simple reload gives the stored status, validity and justification, which
                    // may differ from the copy on screen.
                    Venda venda;
                    using (Conexao conexao = new Conexao())
                        venda = new VendaDal(conexao).Carregar(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id, CargaBusca.Simples);

                    // The checks use the stored copy. Only a pending record can be changed, a
                    // quote may not be past its validity date, and a quote may not be justified.
                    if (venda.Status != StatusVenda.Pendente)
                        throw new ArgumentException($"O status da venda/orçamento é diferente de \"Pendente\".{Environment.NewLine}Para venda, faça uma devolução, em caso de orçamento, duplique o mesmo.");

                    // A quote whose validity is today can still be changed, because only dates
                    // before today count as expired.
                    if (venda.IsOrcamento && venda.ValidadeOrcamento < DateTime.Today)
                        throw new ArgumentException($"O orçamento tem a validade \"Vencida\".{Environment.NewLine}Não é possível alterar o orçamento, duplique o mesmo.");

                    if (venda.IsOrcamento && venda.IsJustificado)
                        throw new ArgumentException($"Orçamento \"Justificado\".{Environment.NewLine}Não é possível alterar o orçamento.");

                    // Reopening resets the dates. Example: on the 10th, validity becomes the 24th
                    // (14 days) and the delivery forecast 30 days ahead.
                    this.VendaSelecionada.DataHora = DateTime.Now;
                    this.VendaSelecionada.ValidadeOrcamento = DateTime.Today.AddDays(14);
                    this.VendaSelecionada.PrevisaoEntrega = DateTime.Today.AddDays(30);
                    // The stored address is kept only if its Endereco has MostraNaVenda set.
                    // Otherwise an empty address is used.
                    if (this.VendaSelecionada.ClienteEndereco != null)
                        this.VendaSelecionada.ClienteEndereco = this.VendaSelecionada.ClienteEndereco.Endereco.MostraNaVenda ? this.VendaSelecionada.ClienteEndereco : new PessoaEndereco();
                    else
                        this.VendaSelecionada.ClienteEndereco = new PessoaEndereco();

                    // The date and address changes above are made only on the in-memory selection.
                    // They are stored when SalvarVenda runs.
                    this.Editando = true;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        private ICommand _AlterarObservacaoEntregaCommand;
        public ICommand AlterarObservacaoEntregaCommand
        {
            get
            {
                return this._AlterarObservacaoEntregaCommand ?? (this._AlterarObservacaoEntregaCommand = new CommandHandler(() => this.AlterarObservacaoEntregaCommandExecute()));
            }
        }
        private async void AlterarObservacaoEntregaCommandExecute()
        {
            // Allowed only outside an edit, since a single field is stored directly.
            if (this.IsBusy || this.EmEdicao)
                return;

            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._AlterarObservacaoEntregaCommand;
                    // This command checks the permission before AntesExecutar is raised, so a
                    // denied user never reaches the handlers.
                    if (!this.NivelAlterarObservacaoEntrega)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // The note belongs to a saved record, so an Id of 0 is refused.
                    if (this.VendaSelecionada == null || this.VendaSelecionada.Id == 0)
                        throw new ArgumentException($"Venda/Orçamento não está disponível. Carregue a venda/orçamento para alterar");

                    using (Conexao conexao = new Conexao())
                    {
                        // The view must put the new note text in Tag before executing. A null Tag
                        // makes ToString throw, and the message goes to RespostaComando. Only this
                        // note is stored.
                        this.VendaSelecionada.ObservacaoRomaneio = this.Tag.ToString();
                        // Only the note is stored, through its own DAL call. This method makes no
                        // status check before storing it.
                        new VendaDal(conexao).SalvarObservacaoRomaneio(this.VendaSelecionada);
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
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
                
        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                return this._PesquisarCommand ?? (this._PesquisarCommand = new CommandHandler(() => this.PesquisarCommandExecute()));
            }
        }
        private async void PesquisarCommandExecute()
        {
            if (this.IsBusy)
                return;

            // IsBusy is raised before the worker starts, so a second click that arrives meanwhile
            // hits the guard above. It is set again inside the worker, as in the other commands.
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, pesquisando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando

                    this.ComandoExecutado = this._PesquisarCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // The database filter runs first. The note, buyer and justified filters below
                    // are applied in memory to its result, and all filters must match together.
                    using (Conexao conexao = new Conexao())
                        this.ListaVendas = new VendaDal(conexao).Listar(
                            empresa: this.FiltroEmpresa == null ? null : new Empresa { Id = this.FiltroEmpresa.Value },
                            datai: this.DataInicialFiltro,
                            dataf: this.DataFinalFiltro?.Date.AddDays(1).AddTicks(-1),
                            previsaoI: this.PrevisaoInicialFiltro,
                            previsaoF: this.PrevisaoFinalFiltro,
                            tipo: this.TipoVendaFiltro,
                            status: this.StatusVendaFiltro,
                            statusOrcamento: this.StatusOrcamentoFiltro,
                            validadeI: this.ValidadeIncialFiltro,
                            validadeF: this.ValidadeFinalFiltro,
                            cliente: this.ClienteFiltro,
                            comissionado: this.ComissionadoFiltro,
                            grupoPessoa: this.GrupoPessoaFiltro,
                            produto: this.ProdutoFiltro,
                            indicacao: this.IndicacaoFiltro,
                            obra: this.ObraFiltro,
                            carga: CargaBusca.Grade);

                    // Blank or whitespace text filters are skipped. The note text matches if it is
                    // found in any of the three note fields.
                    if (!String.IsNullOrWhiteSpace(this.ObservacaoFiltro))
                        this.ListaVendas = this.ListaVendas.FindAll(v =>
                            Funcoes.Like(v.ObservacaoCompra, this.ObservacaoFiltro, true) ||
                            Funcoes.Like(v.ObservacaoFinanceiro, this.ObservacaoFiltro, true) ||
                            Funcoes.Like(v.ObservacaoRomaneio, this.ObservacaoFiltro, true));

                    // Each in-memory filter narrows the previous result with FindAll, which
                    // returns a new list, so the ListaVendas setter notifies once for each filter
                    // applied.
                    if (!String.IsNullOrWhiteSpace(this.FiltroComprador))
                        this.ListaVendas = this.ListaVendas.FindAll(v => Funcoes.Like(v.Comprador, this.FiltroComprador, true));

                    // A null FiltroJustificado means no filter.
                    if (this.FiltroJustificado.HasValue)
                        this.ListaVendas = this.ListaVendas.FindAll(x => x.IsJustificado == this.FiltroJustificado);

                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        private ICommand _FaturarCommand;
        public ICommand FaturarCommand
        {
            get
            {
                return this._FaturarCommand ?? (this._FaturarCommand = new CommandHandler(() => this.FaturarCommandExecute()));
            }
        }
        private async void FaturarCommandExecute()
        {
            // The guard tests only IsBusy. The other conditions of PermiteFaturar are checked
            // inside, against a fresh copy.
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, faturando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._FaturarCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // A null selection is refused before the reload below, which reads its company
                    // and Id.
                    if (this.VendaSelecionada == null)
                        throw new ArgumentException("Nenhuma venda selecionada");

                    // Type and status are checked on a fresh copy from the database, because the
                    // copy on screen may be stale. The installments and totals still come from the
                    // copy on screen.
                    Venda venda;
                    using (Conexao conexao = new Conexao())
                        venda = new VendaDal(conexao).Carregar(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id, CargaBusca.Simples);

                    // The test uses the reloaded copy, while the message names the type from the
                    // copy on screen.
                    if (!venda.IsVenda)
                        throw new ArgumentException($"Não é possível faturar um \"{Funcoes.GetEnumDescription(this.VendaSelecionada.Tipo)}\"");

                    if (!venda.IsPendente)
                        throw new ArgumentException($"A venda selecionada não está pendente de faturamento");

                    // An invoice needs at least one installment, and the installments come from
                    // the copy on screen.
                    if (!this.VendaSelecionada.Faturas.Any())
                        throw new ArgumentException($"A venda selecionada não tem nenhuma fatura");

                    // Invoicing also performs the pickup, so both permissions are required.
                    if (!this.NivelFaturar)
                        throw new ArgumentException("Usuário sem permissão para faturar");

                    if (!this.NivelRetirada)
                        throw new ArgumentException("Usuário sem permissão para fazer retirada");

                    // The totals are compared after rounding to 2 places, so sub-cent differences
                    // do not block invoicing. Example: 100.004 and 100.00 both become 100.00.
                    if (Math.Round(this.VendaSelecionada.Total, 2) != Math.Round(this.VendaSelecionada.TotalFaturas, 2))
                        throw new ArgumentException($"O total das faturas \"{this.VendaSelecionada.TotalFaturas:C2}\" não pode ser diferente do total da venda \"{this.VendaSelecionada.Total:C2}\".");

                    // All installments, the receivables, the commissions, the status change and
                    // the pickup share one transaction. Commit runs only after every one of them
                    // has succeeded.
                    using (Conexao conexao = new Conexao())
                    {
                        conexao.StartTransaction();

                        // Each sale installment is saved first so that it has an Id. LinkarFatura
                        // then uses that Id to tie the installment to the receivable created for
                        // it.
                        foreach (var fatura in this.VendaSelecionada.Faturas)
                        {
                            new VendaFaturaDal(conexao).Salvar(fatura);

                            // The document is the sale Id and the installment number with 3
                            // digits, for example sale 1234, installment 2 gives "1234/002". The
                            // description shows installment and count with 2 digits, for example
                            // "02/03".
                            var fatur = new Fatura
                            {
                                Tipo = FaturaTipo.ContasReceber,
                                IdEmpresa = this.VendaSelecionada.IdEmpresa,
                                Pessoa = this.VendaSelecionada.Cliente,
                                Vencimento = fatura.Vencimento,
                                FormaCobranca = fatura.FormaCobranca,
                                Documento = $"{this.VendaSelecionada.Id}/{fatura.Parcela.ToString("000")}",
                                Parcela = fatura.Parcela,
                                Descricao = $"Fatura referente à parcela {fatura.Parcela.ToString("00")}/{this.VendaSelecionada.Faturas.Count.ToString("00")} parcela da Venda {this.VendaSelecionada.Id} da Empresa {this.VendaSelecionada.IdEmpresa}",
                                Valor = fatura.Valor,
                                PlanoConta = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasVenda,
                                IsFiscal = this.VendaSelecionada.IsFiscal,
                            };

                            // Salvar must run first because it gives the receivable its Id, and
                            // DefinirFiscal and LinkarFatura both use that Id.
                            FaturaBll.Salvar(fatur, conexao, true);
                            new FaturaDal(conexao).DefinirFiscal(fatur.Id, fatur.IsFiscal);

                            new VendaFaturaDal(conexao).LinkarFatura(fatura.Id, fatur);

                            // One commission row is written per commissioned person for every
                            // installment. Example: 3 installments and 2 people give 6 rows.
                            foreach (var comissionado in this.VendaSelecionada.Comissionados)
                            {
                                // A representative always has 100% participation. Salespeople of
                                // the same type split it evenly, rounded to 4 places, so 3
                                // salespeople get 33.3333 each.
                                var fatComissao = new FaturaComissao
                                {
                                    Fatura = fatur,
                                    Pessoa = comissionado.Pessoa,
                                    Tipo = comissionado.Tipo,
                                    ComissaoPorcentagem = comissionado.ComissaoAliquota,
                                    ParticipacaoPorcentagem = comissionado.Tipo == ComissionadoTipo.Representante ? 100 : 
                                                    Funcoes.Arredondar(100m / this.VendaSelecionada.Comissionados.Where(c => c.Tipo == comissionado.Tipo).Count(), 4),
                                };

                                // One commission row is written per person for each installment,
                                // and every row refers to the receivable just saved.
                                new FaturaComissaoDal(conexao).Salvar(fatComissao);
                            }
                        }

                        // The status is changed in memory before Retirar is called, because
                        // Retirar rejects a sale that is still pending.
                        this.VendaSelecionada.Status = StatusVenda.Faturado;
                        // The fiscal flag is stored together with the new status, so the stored
                        // sale matches the in-memory one that Retirar reads.
                        new VendaDal(conexao).DefinirFiscal(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id, this.VendaSelecionada.IsFiscal);
                        new VendaDal(conexao).AlterarStatus(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id, this.VendaSelecionada.Status);

                        // Retirar receives the in-memory selection, whose status was just set to
                        // Faturado. The pickup and any fiscal receipt join this same transaction.
                        this.Retirar(this.VendaSelecionada, conexao);
                        conexao.Commit();
                    }

                    // Sucesso is set only after Commit. If Retirar issued a receipt, Tag now holds
                    // it.
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        private ICommand _RetiradaCommand;
        public ICommand RetiradaCommand
        {
            get
            {
                return this._RetiradaCommand ?? (this._RetiradaCommand = new CommandHandler(() => this.RetiradaCommandExecute()));
            }
        }
        private async void RetiradaCommandExecute()
        {
            // Pickup applies only to a sale already saved.
            if (this.IsBusy || !(this.VendaSelecionada?.Id > 0))
                return;

            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, retirando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._RetiradaCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    if (this.VendaSelecionada == null)
                        throw new ArgumentException("Nenhuma venda selecionada");

                    Venda venda = new Venda();
                    using (Conexao conexao = new Conexao())
                    {
                        conexao.StartTransaction();

                        // The sale is read inside the transaction, so Retirar sees the stored
                        // status.
                        venda = new VendaDal(conexao).Carregar(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id, CargaBusca.Simples);
                        // Retirar checks type, pending status and pickup state on this reloaded
                        // copy, but it builds the stock movement and the receipt from
                        // VendaSelecionada.
                        this.Retirar(venda, conexao);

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
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        private ICommand _JustificarOrcamentoCommand;
        public ICommand JustificarOrcamentoCommand
        {
            get
            {
                return this._JustificarOrcamentoCommand ?? (this._JustificarOrcamentoCommand = new CommandHandler(() => this.JustificarOrcamentoCommandExecute()));
            }
        }
        private async void JustificarOrcamentoCommandExecute()
        {
            // Refused during an edit. The justification text must already be in the selection's
            // Justificativa.
            if (this.IsBusy || this.EmEdicao)
                return;

            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._JustificarOrcamentoCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // A record already justified is refused. The justification text comes from the
                    // copy on screen.
                    if (this.VendaSelecionada?.IsJustificado ?? false)
                        throw new ArgumentException("Não é possível justificar um orçamento já justificado!");

                    // Writes the justification for the selected record's company and Id. The
                    // in-memory selection is not changed here.
                    using (Conexao conexao = new Conexao())
                        new VendaDal(conexao).MarcarJustificado(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id, this.VendaSelecionada.Justificativa);

                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Efetuar retirada da venda
        /// </summary>
        /// <param name="_venda"></param>
        /// <param name="conexao"></param>
        private void Retirar(Venda _venda, Conexao conexao)
        {
            // A null sale is ignored. A quote or a pending sale is rejected.
            if (_venda == null)
                return;

            // The type, pending and pickup checks read the sale passed in. The items, client, Id
            // and charge method used below come from VendaSelecionada; callers pass either that
            // object itself or a copy reloaded from it.
            if (!_venda.IsVenda)
                throw new ArgumentException($"Não é possível retirar de um \"{Funcoes.GetEnumDescription(this.VendaSelecionada.Tipo)}\"");

            // A pending sale has not been invoiced yet, which is why Faturar sets the status to
            // Faturado in memory before calling here.
            if (_venda.IsPendente)
                throw new ArgumentException($"A venda selecionada está pendente de faturamento");

            // A sale already picked up is left as is, so the stock movement and the receipt are
            // not repeated. The permission is required only when there is something to pick up.
            if (!_venda.IsRetirado)
            {
                if (!this.NivelRetirada)
                    throw new ArgumentException("Usuário sem permissão para retirada");

                // Only items marked IsRetirada leave stock, and each one is handled by
                // VendaItemBll.Retirar inside the caller's transaction.
                foreach (var item in this.VendaSelecionada.Itens.Where(i => i.IsRetirada))
                    VendaItemBll.Retirar(item, conexao);

                // Marking the sale as picked up makes a later call that reads the stored state
                // skip this block.
                new VendaDal(conexao).MarcarRetirado(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id);

                // A receipt is issued only for a fiscal sale that has at least one pickup item.
                // Items without IsRetirada are left out of both the stock movement and the
                // receipt.
                if (_venda.IsFiscal)
                    if (this.VendaSelecionada.Itens.Exists(i => i.IsRetirada))
                    {
                        // The receipt is created for the logged-in company, not from the sale's
                        // IdEmpresa, and the numbering below uses dfe.IdEmpresa.
                        var dfe = DfeBll.Novo(Sessao.Current.Acesso.Empresa.Id, true);
                        dfe.Destinatario = this.VendaSelecionada.Cliente;
                        dfe.Modelo = DfeModelo.NFCe;
                        // Formats the sale Id with group separators. For example, 1234 gives 1,234
                        // or 1.234, depending on the current culture.
                        dfe.InformacoesComplementares = $"Referente a venda no. {this.VendaSelecionada.Id:N0}";

                        // The buyer's tax id and name are printed only when the client is not the
                        // configured consumer client.
                        if (this.VendaSelecionada.Cliente.Id != Configuracao.Current.ConfiguracaoVenda.ClienteConsumidor.Id)
                        {
                            dfe.CnpjCupom = Funcoes.OnlyNumber(this.VendaSelecionada.Cliente.Cnpj, false, false);
                            dfe.NomeCupom = this.VendaSelecionada.Cliente.RazaoSocial;
                        }

                        foreach (var item in this.VendaSelecionada.Itens.Where(i => i.IsRetirada))
                        {
                            // The unit of measure is reloaded so that the fiscal item is built
                            // with the complete record.
                            item.Produto.UnidadeMedida = new UnidadeMedidaDal(conexao).Carregar(item.Produto.UnidadeMedida.Id);

                            var dfeItem = DfeItemBll.Novo(dfe, item.Produto);
                            dfeItem.Quantidade = item.Quantidade;
                            // Unit price, discount, freight and surcharge are copied as the sale
                            // item holds them, so a discount created by SalvarItem appears as a
                            // discount value on the receipt.
                            dfeItem.ValorUnitario = item.ValorUnitario;

                            dfeItem.DescontoValor = item.Desconto;
                            dfeItem.FreteValor = item.Frete;
                            dfeItem.OutrasDespesasValor = item.Acrescimo;

                            // Taxes are computed per item from the fiscal table that matches that
                            // item, after its quantity and values have been filled in.
                            var tabelaFiscalItem = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(dfeItem, conexao);
                            Business.DfeItemBll.CalcularImpostosItem(dfeItem, "Produto", tabelaFiscalItem);

                            // Only pickup items are added, so the receipt covers what leaves stock
                            // now, not the whole sale.
                            dfe.Itens.Add(dfeItem);
                        }

                        // Totals must be computed after all items are added and before the payment
                        // is built, because the payment amount is taken from these totals.
                        Business.DfeBll.CalcularTotais(dfe);

                        // The charge method is reloaded to read its FormaFiscal, which becomes the
                        // payment form on the receipt.
                        var forma = new FormaCobrancaDal(conexao).Carregar(this.VendaSelecionada.FormaCobranca.Id);
                        // A single payment entry covers the whole amount, using the fiscal payment
                        // form of the sale's charge method.
                        dfe.DadosPagamento = new Core.Model.DfePagamento
                        {
                            Detalhes = new List<DfePagamentoDetalhe>
                            {
                                new DfePagamentoDetalhe
                                {
                                    FormaPagamento = forma.FormaFiscal,
                                    ValorPagamento = dfe.Totais.IcmsTotal.TotalValor,
                                }
                            }
                        };

                        // The number is taken inside the same transaction that saves the receipt.
                        var numeracao = Business.DfeNumeracaoBll.Incrementar(dfe.IdEmpresa, dfe.Modelo, conexao);
                        // Series and number come from the incremented counter, inside the caller's
                        // transaction.
                        dfe.Serie = numeracao.Serie;
                        dfe.Numero = numeracao.Numero;

                        // The receipt is saved inside the caller's transaction, so it is committed
                        // only together with the invoicing or pickup that triggered it.
                        DfeBll.Salvar(dfe, conexao);

                        // The receipt is handed to the caller through Tag.
                        this.Tag = dfe;
                    }
            }
        }
        
        private ICommand _CancelarVendaCommand;
        public ICommand CancelarVendaCommand
        {
            get
            {
                return this._CancelarVendaCommand ?? (this._CancelarVendaCommand = new CommandHandler(() => this.CancelarVendaCommandExecute()));
            }
        }
        private async void CancelarVendaCommandExecute()
        {
            if (this.IsBusy)
                return;

            // IsBusy is raised before the worker starts, as in the search, so a repeated click is
            // ignored.
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, cancelando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._CancelarVendaCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    if (this.VendaSelecionada == null)
                        throw new ArgumentException("Nenhuma venda selecionada");

                    // The right is checked after the before-execute event, so handlers run even
                    // for a user who will then be refused.
                    if (!this.NivelCancelar)
                        throw new ArgumentException("Usuário sem permissão para cancelar a venda/orçamento");

                    using (Conexao conexao = new Conexao())
                    {
                        conexao.StartTransaction();

                        // The sale is reloaded inside the transaction before it is cancelled.
                        VendaBll.Cancelar(new VendaDal(conexao).Carregar(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id, CargaBusca.Simples), conexao);

                        conexao.Commit();
                    }

                    // The selection on screen is not changed here, so it shows the old status
                    // until the record is loaded again.
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        private ICommand _ClonarVendaCommand;
        public ICommand ClonarVendaCommand
        {
            get
            {
                return this._ClonarVendaCommand ?? (this._ClonarVendaCommand = new CommandHandler(() => this.ClonarVendaCommandExecute()));
            }
        }
        private async void ClonarVendaCommandExecute()
        {
            // Only IsBusy is tested here. PermiteClonarVenda carries the right, idle, edit and
            // saved-record conditions.
            if (this.IsBusy)
                return;

            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, clonando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._ClonarVendaCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // The full record is reloaded, so the clone starts from stored data rather
                    // than from the copy on screen.
                    Venda venda;
                    using (Conexao conexao = new Conexao())
                        venda = new VendaDal(conexao).Carregar(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id, CargaBusca.Completa);

                    // Clearing the Ids makes the later save insert new records. A clone always
                    // starts as a pending, non-fiscal quote with fresh dates.
                    venda.Id = 0;
                    venda.Tipo = TipoVenda.Orcamento;
                    venda.Status = StatusVenda.Pendente;
                    venda.DataHora = DateTime.Now;
                    venda.PrevisaoEntrega = DateTime.Today.AddDays(30);
                    venda.ValidadeOrcamento = DateTime.Today.AddDays(14);
                    venda.IsFiscal = false;

                    // Cloned items are reset to order items with no depot, no pickup, no discount
                    // and no surcharge, then recalculated.
                    foreach (var item in venda.Itens)
                    {
                        item.Id = 0;
                        // Each cloned item points back at the clone, not at the original.
                        item.Venda = venda;
                        item.Encomenda = true;
                        item.Deposito = null;
                        item.IsRetirada = false;
                        item.Desconto = 0;
                        item.Acrescimo = 0;

                        // CalcularCarregando recalculates each item after its discount and
                        // surcharge have been cleared.
                        VendaItemBll.CalcularCarregando(item);
                    }

                    venda.Comissionados.ForEach(c => c.Venda = this.VendaSelecionada);

                    // Zera as faturas
                    venda.Faturas.ForEach(f => f.Id = 0);
                    // The installments are recalculated for the clone after their Ids are cleared.
                    using (Conexao conexao = new Conexao())
                        VendaBll.CalcularFaturas(venda, conexao);

                    // A second, simple reload reads the original's current type and status to
                    // decide whether it should be cancelled.
                    Venda orig_venda_test;
                    using (Conexao conexao = new Conexao())
                        orig_venda_test = new VendaDal(conexao).Carregar(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id, CargaBusca.Simples);

                    // Only a pending quote is cancelled when it is cloned, and any other original
                    // is left untouched. This cancellation is committed in its own transaction
                    // before the clone is saved. The clone lives only in memory until SalvarVenda.
                    if (orig_venda_test.Tipo == TipoVenda.Orcamento && orig_venda_test.Status == StatusVenda.Pendente)
                        using (var conexao = new Conexao())
                        {
                            conexao.StartTransaction();
                            VendaBll.Cancelar(orig_venda_test, conexao);
                            conexao.Commit();
                        }

                    this.VendaSelecionada = venda;

                    // Cloning opens an edit, so the copy is stored only by SalvarVenda and
                    // discarded by CancelarEdicao.
                    this.Editando = true;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _SalvarItemCommand;
        public ICommand SalvarItemCommand
        {
            get
            {
                return this._SalvarItemCommand ?? (this._SalvarItemCommand = new CommandHandler(() => this.SalvarItemCommandExecute()));
            }
        }
        private async void SalvarItemCommandExecute()
        {
            // Adding or replacing an item needs an open edit.
            if (this.IsBusy || this.NotEmEdicao)
                return;

            // The lambda is async so that the freight split can be awaited in finally.
            await Task.Run(async () =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._SalvarItemCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // A unit price typed below the price with interest is turned into a discount,
                    // and the unit price is put back to the price with interest. Example:
                    // ValorComJuros 50.00, typed 45.00, quantity 3 gives Desconto 150.00 − 135.00
                    // = 15.00 and ValorUnitario 50.00. A price at or above ValorComJuros is kept
                    // as typed, with no discount.
                    if (this.ItemLancando.ValorUnitario < this.ItemLancando.ValorComJuros)
                    {
                        this.ItemLancando.Desconto = (this.ItemLancando.Quantidade * this.ItemLancando.ValorComJuros) - (this.ItemLancando.Quantidade * this.ItemLancando.ValorUnitario);
                        this.ItemLancando.ValorUnitario = this.ItemLancando.ValorComJuros;
                    }
                    else
                        this.ItemLancando.Desconto = 0;

                    // Validation runs after the discount has been normalised, so it sees the final
                    // unit price and discount.
                    using (var conexao = new Conexao())
                        Business.VendaItemBll.Validar(this.ItemLancando, this.VendaSelecionada, conexao, true);

                    // IsAlterandoItem chooses between replacing the line being edited and
                    // appending a new one.
                    if (this.IsAlterandoItem)
                    {
                        // The item is matched by reference to VendaItemSelecionado. If that item
                        // is no longer in the list, FindIndex returns −1, the assignment throws,
                        // and the message goes to RespostaComando.
                        var indiceDoItem = this.VendaSelecionada.Itens.FindIndex(i => i == this.VendaItemSelecionado);
                        this.VendaSelecionada.Itens[indiceDoItem] = this.ItemLancando;
                    }
                    else
                    {
                        // Existing items are rebuilt through the VendaItem copy constructor. After
                        // this, a previously selected item reference no longer points into the
                        // list.
                        var listaTemporaria = new List<VendaItem>();
                        foreach (var i in this.VendaSelecionada.Itens)
                            listaTemporaria.Add(new VendaItem(i));
                        
                        // The new item is appended after the copies, so it becomes the last item
                        // and receives any rounding remainder in the freight split.
                        listaTemporaria.Add(this.ItemLancando);

                        this.VendaSelecionada.Itens = null;
                        this.VendaSelecionada.Itens = listaTemporaria;
                    }

                    // The next entry inherits the Ambiente of the last item, so consecutive items
                    // keep the same value without retyping it.
                    this.ItemLancando = new VendaItem
                    {
                        Produto = null,
                        Ambiente = this.VendaSelecionada.Itens.Any() ? this.VendaSelecionada.Itens.Last().Ambiente : string.Empty
                    };

                    // Clearing the flag sends the next SalvarItem back to appending.
                    this.IsAlterandoItem = false;

                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // IsBusy must be false before this await, because RatearFreteAcrescimo returns
                    // immediately while busy.
                    this.IsBusy = false;
                    await this.RatearFreteAcrescimo();
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _AlterarItemCommand;
        public ICommand AlterarItemCommand
        {
            get
            {
                return this._AlterarItemCommand ?? (this._AlterarItemCommand = new CommandHandler(() => this.AlterarItemComandExecute()));
            }
        }
        private async void AlterarItemComandExecute()
        {
            // Refused while busy or while another item is already being edited. The sale's edit
            // state is not tested here.
            if (this.IsBusy || this.IsAlterandoItem)
                return;

            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._AlterarItemCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // The item is edited on a copy, so the line in the sale stays unchanged until
                    // SalvarItem swaps it in.
                    this.ItemLancando = new VendaItem(this.VendaItemSelecionado);

                    // A zero quantity with a positive discount makes the decimal division throw
                    // DivideByZeroException, and that message goes to RespostaComando.
                    if (this.ItemLancando.Desconto > 0)
                    {
                        // This reverses the split made when the item was saved, so the edit form
                        // shows the net unit price. Example: ValorComJuros 50.00, Desconto 15.00,
                        // quantity 3 gives 50.00 − 5.00 = 45.00, and the discount goes back to 0.
                        this.ItemLancando.ValorUnitario = Funcoes.Arredondar(this.ItemLancando.ValorComJuros - (this.ItemLancando.Desconto / this.ItemLancando.Quantidade), 2);
                        this.ItemLancando.Desconto = 0;
                    }

                    this.IsAlterandoItem = true;

                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        private ICommand _CancelarEdicaoItemCommand;
        public ICommand CancelarEdicaoItemCommand
        {
            get
            {
                return this._CancelarEdicaoItemCommand ?? (this._CancelarEdicaoItemCommand = new CommandHandler(() => this.CancelarEdicaoItemCommandExecute()));
            }
        }
        private async void CancelarEdicaoItemCommandExecute()
        {
            // Meaningful only while an item edit is open.
            if (this.IsBusy || this.IsNotAlterandoItem)
                return;

            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._CancelarEdicaoItemCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // Unlike SalvarItem, this fresh entry starts with an empty Ambiente instead of
                    // the last item's.
                    this.ItemLancando = new VendaItem
                    {
                        Produto = null,
                        Ambiente = string.Empty
                    };
                    // The sale's list was never touched during the item edit, so dropping the copy
                    // is all that is needed.
                    this.IsAlterandoItem = false;

                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        private ICommand _ExcluirItemCommand;
        public ICommand ExcluirItemCommand
        {
            get
            {
                return this._ExcluirItemCommand ?? (this._ExcluirItemCommand = new CommandHandler(() => this.ExcluirItemCommandExecute()));
            }
        }
        private async void ExcluirItemCommandExecute()
        {
            // Removing an item needs an open edit.
            if (this.IsBusy || this.NotEmEdicao)
                return;

            await Task.Run(async () =>
            {
                try
                {
                    this.IsBusy = true;
                    // IsExcluindoItem is raised together with IsBusy and cleared with it in
                    // finally.
                    this.IsExcluindoItem = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._ExcluirItemCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // Removal is by reference. If the selected item is not in the list, nothing
                    // changes.
                    this.VendaSelecionada.Itens.Remove(this.VendaItemSelecionado);
                    // The removed item's freight and surcharge leave with it, and the finally
                    // block re-spreads what remains.
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.IsExcluindoItem = false;
                    // This overload sums the freight and surcharge of the items that remain, so
                    // the removed item's share leaves the total. Example: 3.00 freight on each of
                    // three items with one removed gives 6.00, spread over the two left.
                    await this.RatearFreteAcrescimo();
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        private ICommand _GerarDFeCommand;
        public ICommand GerarDFeCommand
        {
            get
            {
                return this._GerarDFeCommand ?? (this._GerarDFeCommand = new CommandHandler(() => this.GerarDFeCommandExecute()));
            }
        }
        private async void GerarDFeCommandExecute()
        {
            if (this.IsBusy)
                return;

            // IsBusy is raised before the worker starts, as in the search.
            this.IsBusy = true;
            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, gerando documento...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._GerarDFeCommand;
                    // The right is checked before the before-execute event, so a user without it
                    // never reaches the handlers.
                    if (!this.NivelGerarDFe)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");
                    
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // Tag must hold a List<Venda>. Any other type fails the cast, and an empty
                    // list is rejected.
                    var vendas = (List<Venda>)this.Tag;
                    // An empty list is refused before a connection or transaction is opened.
                    if (!vendas.Any())
                        throw new ArgumentException($"Nenhuma venda selecionada");

                    Dfe dfe;
                    using (Conexao conexao = new Conexao())
                    {
                        conexao.StartTransaction();
                        
                        // The document is built from the whole list of sales inside one
                        // transaction, which is committed only if creation succeeds.
                        dfe = DfeBll.Novo(vendas, conexao, true);

                        conexao.Commit();
                    }

                    // Success text for the view, with the document number formatted with group
                    // separators.
                    this.AvisosComando = $"Documento gerado com sucesso. Número {dfe.Numero:N0}";
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        private ICommand _DevolverVendaCommand;
        public ICommand DevolverVendaCommand
        {
            get
            {
                return this._DevolverVendaCommand ?? (this._DevolverVendaCommand = new CommandHandler(() => this.DevolverVendaCommandExecute()));
            }
        }
        private async void DevolverVendaCommandExecute()
        {
            // Needs a saved selection, because an unsaved one has nothing stored to return.
            if (this.IsBusy || this.VendaSelecionada == null || this.VendaSelecionada.Id == 0)
                return;

            await Task.Run(() =>
            {
                try
                {
                    this.IsBusy = true;
                    this.TextoAguardar = "Aguarde, processando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._DevolverVendaCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    // The right is checked after the before-execute event and before the reload.
                    if (!this.NivelDevolucao)
                        throw new NotImplementedException("Usuário sem permissão para executar esta ação");

                    Venda venda;
                    using (Conexao conexao = new Conexao())
                        venda = new VendaDal(conexao).Carregar(this.VendaSelecionada.IdEmpresa, this.VendaSelecionada.Id, CargaBusca.Simples);

                    // Only an invoiced sale can be returned. Status is read from the stored copy.
                    if (venda.Status != StatusVenda.Faturado)
                        throw new NotImplementedException($"Não é possível devolver uma venda com status \"{Funcoes.GetEnumDescription(venda.Status)}\".");

                    Devolucao devolucao;
                    using (Conexao conexao = new Conexao())
                    {
                        conexao.StartTransaction();
                        // Order inside the transaction: build the return from the sale, validate
                        // it, delete stored items no longer present (only when the return already
                        // has an Id), save the header, then save each item with its cost entry.
                        devolucao = DevolucaoBll.FromVenda(venda, conexao);

                        // Validar
                        DevolucaoBll.Validar(devolucao);
                        foreach (var i in devolucao.Itens)
                        {
                            i.Devolucao = devolucao;
                            // Every item is validated before the delete and save steps below.
                            DevolucaoItemBll.Validar(i);
                        }

                        // Excluir itens
                        if (devolucao.Id > 0)
                            foreach (var i in new DevolucaoItemDal(conexao).Listar(devolucao).FindAll(a => !devolucao.Itens.Exists(d => d.Id == a.Id)))
                                new DevolucaoItemDal(conexao).Excluir(i.Id);

                        // The header is saved before its items so that each item can reference it.
                        new DevolucaoDal(conexao).Salvar(devolucao);

                        foreach (var item in devolucao.Itens)
                        {
                            item.Devolucao = devolucao;
                            // Linking each item to the saved header gives it the header's Id
                            // before the item is written.
                            new DevolucaoItemDal(conexao).Salvar(item);

                            // Se o produto foi devolvido, devolve para o custo o custo do produto na venda original
                            var entrada = new ProdutoCustoMedio();
                            entrada.Produto = item.Produto;
                            entrada.QuantidadeEntrada = item.Quantidade;
                            // Returned goods re-enter average cost at the unit cost recorded on
                            // the original sale item.
                            entrada.CustoEntrada = item.VendaItem.CustoUnitario;
                            // Example: return 15, company 7 and client 42 give "Devoluçao: 15
                            // Empresa: 007 Cliente: 42 - " followed by the client's name. D3 pads
                            // the company Id to three digits.
                            entrada.Descricao = $"Devoluçao: {devolucao.Id:N0} Empresa: {devolucao.IdEmpresa:D3} Cliente: {devolucao.Cliente.Id:N0} - {devolucao.Cliente.RazaoSocial}";

                            // The cost entry is written in the same transaction as the return, so
                            // both are committed together.
                            ProdutoCustoMedioBll.CarregarESalvar(entrada, conexao);
                        }

                        conexao.Commit();
                    }
                    // The saved return is handed to the view through Tag.
                    this.Tag = devolucao;
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.IsBusy = false;
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        private ICommand _AlterarEnderecoVendaFaturadaCommand;
        public ICommand AlterarEnderecoVendaFaturadaCommand
        {
            get
            {
                return this._AlterarEnderecoVendaFaturadaCommand ?? (this._AlterarEnderecoVendaFaturadaCommand = new CommandHandler(() => this.AlterarEnderecoVendaFaturadaCommandExecute()));
            }
        }
        private async void AlterarEnderecoVendaFaturadaCommandExecute()
        {
            // Only IsBusy is tested, and this command does not set IsBusy itself.
            if (this.IsBusy)
                return;

            await Task.Run(() =>
            {
                try
                {
                    // No data is written in this method. It checks the right and the invoiced
                    // status and then reports Sucesso; a null selection makes the status check
                    // throw, and that message goes to RespostaComando.
                    this.TextoAguardar = "Aguarde, salvando...";
                    this.CanExecuteAllCommands();

                    // Execução do comando
                    this.ComandoExecutado = this._AlterarEnderecoVendaFaturadaCommand;
                    this.AntesExecutarComandoRaise(this, new EventArgs());
                    if (this.ComandoCancelado)
                        return;

                    if (!this.NivelAlterarEnderecoVendaFaturada)
                        throw new NotImplementedException("Usuário sem permissão para executar esta ação");

                    if (!this.VendaSelecionada.IsFaturado)
                        throw new NotImplementedException("A venda precisa estar faturada para alterar o endereço");
                    
                    this.Sucesso = true;
                }
                catch (Exception ex)
                {
                    this.RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    this.CanExecuteAllCommands();
                    this.DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        
        #endregion

        #region Métodos e Funções

        /// <summary>
        /// Adiciona a pessoa como comissionado caso ainda não esteja na lista.
        /// </summary>
        /// <param name="pessoa"></param>
        public void SalvarComissionado(Pessoa pessoa)
        {
            // Ignored outside an edit, while busy, or for a person not yet saved. A person already
            // in the list is not added twice.
            if (pessoa == null || pessoa.Id == 0 || !this.EmEdicao || this.IsBusy)
                return;

            // Duplicates are found by person Id, not by reference, so a different Pessoa instance
            // for the same person is also skipped.
            if (this.VendaSelecionada.Comissionados.Exists(x => x.Pessoa.Id == pessoa.Id))
                return;

            // The type comes from IsRepresentante and the rate from the person's own commission.
            this.VendaSelecionada.Comissionados.Add(new VendaComissionado
            {
                Venda = this.VendaSelecionada,
                Pessoa = pessoa,
                Tipo = pessoa.IsRepresentante ? ComissionadoTipo.Representante : ComissionadoTipo.Vendedor,
                ComissaoAliquota = pessoa.Comissao
            });

            // The list is changed in place, so the forwarded Vendedores and Representantes names
            // are raised by hand.
            this.Lorlaren_NotifyPropertyChanged("Vendedores");
            this.Lorlaren_NotifyPropertyChanged("Representantes");
        }

        /// <summary>
        /// Remove a pessoa da lista de comissionados caso esteja nela.
        /// </summary>
        /// <param name="pessoa"></param>
        public void RemoverComissionado(Pessoa pessoa)
        {
            // Same guard as SalvarComissionado: an edit must be open and nothing may be running.
            if (pessoa == null || pessoa.Id == 0 || !this.EmEdicao || this.IsBusy)
                return;

            if (!this.VendaSelecionada.Comissionados.Exists(x => x.Pessoa.Id == pessoa.Id))
                return;

            // Removes the first entry with this person's Id.
            this.VendaSelecionada.Comissionados.Remove(this.VendaSelecionada.Comissionados.Find(x => x.Pessoa.Id == pessoa.Id));

            this.Lorlaren_NotifyPropertyChanged("Vendedores");
            this.Lorlaren_NotifyPropertyChanged("Representantes");
        }

        /// <summary>
        /// Called from the finally blocks of SalvarItem and ExcluirItem after IsBusy has been
        /// cleared. It needs a selected sale with an item list, because both sums read them.
        /// </summary>
        public async Task RatearFreteAcrescimo()
        {
            // The totals are read from the items as they are now, so the same sums are spread
            // again over the current item list. After an add or a removal, the overall freight and
            // surcharge stay the same and only the shares shift.
            var frt = this.VendaSelecionada.Itens.Sum(i=>i.Frete);
            var aum = this.VendaSelecionada.Itens.Sum(i => i.Acrescimo);

            // Passes the current sums to the overload, which spreads them by item value and then
            // recalculates the installments.
            await RatearFreteAcrescimo(frt,aum);
        }

        /// <summary>
        /// Rateia o frete e o acréscimo entre os itens da venda
        /// </summary>
        /// <returns></returns>
        public async Task RatearFreteAcrescimo(decimal frete, decimal acrescimo)
        {
            // Runs only while editing and not busy. Callers must clear IsBusy before awaiting
            // this, or it returns without redistributing.
            if (!this.VendaSelecionada.Itens.Any() || !this.EmEdicao || this.IsBusy)
                return;

            try
            {
                // IsBusy stays set during the split, so CalcularFatura and other guarded calls
                // return early until finally clears it.
                this.IsBusy = true;
                await Task.Run(() =>
                {
                    // Each item gets a share in proportion to its net value (unit price × quantity
                    // − discount, rounded to 2 places). The divisor is the sum of those net
                    // values; when it is zero, the last item takes the whole amount.
                    var total = this.VendaSelecionada.Itens.Sum(i => Funcoes.Arredondar((i.ValorUnitario * i.Quantidade) - i.Desconto, 2));
                    // Example: freight 10.00 and two items with net values 30.00 and 70.00 give
                    // 3.00 and 7.00.
                    foreach (var item in this.VendaSelecionada.Itens)
                    {
                        var itemTotal = Funcoes.Arredondar((item.ValorUnitario * item.Quantidade) - item.Desconto, 2);

                        item.Acrescimo = Funcoes.Arredondar(acrescimo * (total == 0 ? 0 : itemTotal / total), 2);
                        item.Frete = Funcoes.Arredondar(frete * (total == 0 ? 0 : itemTotal / total), 2);
                    }

                    // Per-item rounding can leave the sum off by a few cents, and the last item
                    // absorbs that remainder. Example: freight 10.00 over three items of 10.00
                    // each gives 3.33 + 3.33 + 3.33 = 9.99, so the last item becomes 3.34 and the
                    // sum is exactly 10.00.
                    this.VendaSelecionada.Itens.Last().Frete += frete - this.VendaSelecionada.Itens.Sum(i => i.Frete);
                    this.VendaSelecionada.Itens.Last().Acrescimo += acrescimo - this.VendaSelecionada.Itens.Sum(i => i.Acrescimo);
                });
            }
            catch (Exception ex)
            {
                // Unlike the commands, this method logs and then rethrows, so the caller's await
                // sees the exception.
                Funcoes.GravarLog(ex);
                throw;
            }
            finally
            {
                // IsBusy is cleared before recalculating the installments, because CalcularFatura
                // also returns early while busy. Because this sits in finally, the installments
                // are recalculated even when the split throws.
                this.IsBusy = false;
                this.CanExecuteAllCommands();
                // The installments are recalculated after every split, whether it succeeded or
                // failed.
                await this.CalcularFatura();
            }
        }

        /// <summary>
        /// Gera as parcelas levando em consideração todos os dados da venda selecionada
        /// </summary>
        /// <returns></returns>
        public async Task CalcularFatura()
        {
            // Runs only while editing and not busy. IsBusy stays set during the calculation so
            // that nested calls return early.
            if (!this.EmEdicao || this.IsBusy)
                return;

            try
            {
                this.IsBusy = true;
                await Task.Run(() =>
                {
                    // A connection is opened just for this calculation, which
                    // VendaBll.CalcularFaturas runs on the in-memory selection.
                    using (Conexao conexao = new Conexao())
                        VendaBll.CalcularFaturas(this.VendaSelecionada, conexao);
                });
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                // Logged and rethrown, so callers such as RatearFreteAcrescimo see the failure.
                throw;
            }
            finally
            {
                // Cleared in finally, so a failed calculation does not leave the view busy.
                this.IsBusy = false;
                this.CanExecuteAllCommands();
            }
        }

        #endregion
    }
}
