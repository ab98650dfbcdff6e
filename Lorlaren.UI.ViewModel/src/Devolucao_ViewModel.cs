/*
 * Drives a screen for product returns (devoluções). It searches stored returns and opens one to
 * view or edit. It builds the return's items from billed sale items of the return's client and
 * saves the return with cost entries. It can also cancel or finalize a return, or issue a fiscal
 * document for it. Seven access levels are read from the session in the constructor and combined
 * with Editando, IsBusy and the selected return's pending state into the Permite* properties.
 * NovaDevolucao or AlteraDevolucao start editing; PesquisarVendas, IncluirItens, LancarItem and
 * ExcluirItem shape the items; Salvar or CancelarEdicao end it. Each command runs on a thread-pool
 * thread, sets IsBusy, raises before and after events, and puts the message of any exception
 * caught from its work into RespostaComando.
 */
using Lorlaren.Business;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lorlaren.UI.ViewModel
{
    /// <summary>
    /// The Nivel* levels are private and assigned only in the constructor, so a change in the
    /// session's access after construction takes effect only in a new instance.
    /// </summary>
    public class Devolucao_ViewModel : Base_ViewModel
    {
        #region Niveis

        #region NivelCadastrar: Permite cadastrar devoluções
        /// <summary>
        /// Backing field for NivelCadastrar; false until the constructor reads the session's
        /// access.
        /// </summary>
        private bool _NivelCadastrar;
        /// <summary>
        /// Permite cadastrar devoluções
        /// </summary>
        private bool NivelCadastrar
        {
            get => _NivelCadastrar;
            set
            {
                // Returning on an unchanged value keeps repeated assignments from raising
                // notifications; every setter in this class uses the same guard.
                if (_NivelCadastrar == value)
                    return;

                _NivelCadastrar = value;
                // PermiteCadastrar and PermiteSalvar are computed from this level, so they are
                // raised too, or the view would keep showing their old values.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }
        #endregion

        #region NivelAlterar: Permite alterar devoluções que estejam Pendentes
        private bool _NivelAlterar;
        /// <summary>
        /// Permite alterar devoluções que estejam Pendentes
        /// </summary>
        private bool NivelAlterar
        {
            get => _NivelAlterar;
            set
            {
                if (_NivelAlterar == value)
                    return;

                _NivelAlterar = value;

                // PermiteSalvar reads both NivelAlterar and NivelCadastrar, so the setters of both
                // levels raise it.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        #endregion

        #region NivelExcluir: Permite excluir devoluções que estejam Pendentes
        private bool _NivelExcluir;
        /// <summary>
        /// Permite excluir devoluções que estejam Pendentes
        /// </summary>
        private bool NivelExcluir
        {
            get => _NivelExcluir;
            set
            {
                if (_NivelExcluir == value)
                    return;

                _NivelExcluir = value;
                // PermiteExcluir is the only computed flag that reads this level.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        #endregion

        #region NivelCancelar: Permite cancelar devoluções que estejam Pendentes
        private bool _NivelCancelar;
        /// <summary>
        /// Permite cancelar devoluções que estejam Pendentes
        /// </summary>
        private bool NivelCancelar
        {
            get => _NivelCancelar;
            set
            {
                if (_NivelCancelar == value)
                    return;

                _NivelCancelar = value;
                // PermiteCancelar also depends on Editando, so the Editando setter raises it as
                // well.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCancelar));
            }
        }
        #endregion

        #region NivelFinalizar: Permite finalizar as devoluções Pendentes
        private bool _NivelFinalizar;
        /// <summary>
        /// Permite finalizar as devoluções Pendentes
        /// </summary>
        private bool NivelFinalizar
        {
            get => _NivelFinalizar;
            set
            {
                if (_NivelFinalizar == value)
                    return;

                _NivelFinalizar = value;
                // PermiteFinalizar also depends on Editando, whose setter raises it too.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar));
                Lorlaren_NotifyPropertyChanged(nameof(NivelFinalizar));
            }
        }
        #endregion

        #region NivelImprimir: Permite imprimir devoluções
        private bool _NivelImprimir;
        /// <summary>
        /// Permite imprimir devoluções
        /// </summary>
        private bool NivelImprimir
        {
            get => _NivelImprimir;
            set
            {
                if (_NivelImprimir == value)
                    return;

                _NivelImprimir = value;
                // PermiteImprimir combines this level only with IsBusy.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }
        #endregion

        #region NivelGerarDFe: Permite Gerar DFe de Devolução
        private bool _NivelGerarDFe;
        /// <summary>
        /// Permite Gerar DFe (NFe, NFCe, etc.) da Devolução
        /// </summary>
        private bool NivelGerarDFe
        {
            get => _NivelGerarDFe;
            set
            {
                if (_NivelGerarDFe == value)
                    return;

                _NivelGerarDFe = value;
                // GerarDFeCommand does not rely on PermiteGerarDfe; it tests NivelGerarDFe again
                // itself before doing any work.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteGerarDfe));
                Lorlaren_NotifyPropertyChanged(nameof(NivelGerarDFe));
            }


        }
        #endregion

        #endregion

        #region Edição

        #region Editando: Alterna o tela em modo de inserção/alteração ou consulta/pesquisa
        /// <summary>
        /// Backing field for Editando; false at construction, so the screen starts in search mode.
        /// </summary>
        private bool _Editando;

        /// <summary>
        /// Indica se os dados do formulário estão em inserção ou alteração de dados
        /// </summary>
        public bool Editando
        {
            get => _Editando;
            // Private, so the view reads the mode but cannot switch it. NovaDevolucao and
            // AlteraDevolucao set it true; CancelarEdicao, Salvar, CancelarDevolucao and
            // FinalizarDevolucao set it false.
            private set
            {
                if (_Editando == value)
                    return;

                _Editando = value;
                // Raises the four properties that read Editando. PermiteAlterar and PermiteExcluir
                // are left out because neither reads Editando.
                Lorlaren_NotifyPropertyChanged(nameof(NotEditando));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar));
                Lorlaren_NotifyPropertyChanged(nameof(Editando));
            }
        }
        #endregion

        #region NotEditando: Indica se os dados do formulário não estão em inserção ou alteração de dados
        /// <summary>
        /// Indica se os dados do formulário não estão em inserção ou alteração de dados
        /// </summary>
        public bool NotEditando => !Editando;
        #endregion

        #region PermiteCadastrar: Indica se o usuário pode cadastrar
        /// <summary>
        /// Indica que o usuário logado pode cadastar um novo registro
        /// </summary>
        public bool PermiteCadastrar => NivelCadastrar && !IsBusy;
        #endregion

        #region PermiteAlterar: Indica se o usuário pode alterar o registro selecionado
        /// <summary>
        /// Indica que o usuário logado pode alterar o registro selecionado
        /// </summary>
        public bool PermiteAlterar => NivelAlterar && !IsBusy && DevolucaoSelecionada != null && DevolucaoSelecionada.IsPendente;
        #endregion

        #region PermiteExcluir: Indica se o usuário pode excluir o registro selecionado
        /// <summary>
        /// Indica que o usuário logado pode excluir o registro selecionado
        /// </summary>
        public bool PermiteExcluir => NivelExcluir && !IsBusy && DevolucaoSelecionada != null && DevolucaoSelecionada.IsPendente;
        #endregion

        #region PermiteSalvar: Indica se o usuário pode Salvar
        /// <summary>
        /// Identifica se o usuário tem permissão para alterar os dados
        /// </summary>
        public bool PermiteSalvar => (Editando && NivelAlterar) || (!Editando && NivelCadastrar && !IsBusy);
        #endregion

        #region PermiteCancelar: Indica se o usuário pode cancelar o registro selecionado
        /// <summary>
        /// Indica que o usuário logado pode cancelar o registro selecionado
        /// </summary>
        public bool PermiteCancelar => NivelCancelar && !Editando && !IsBusy && DevolucaoSelecionada != null && DevolucaoSelecionada.IsPendente;
        #endregion

        #region PermiteFinalizar: Indica se o usuário pode finalizar o registro selecionado
        /// <summary>
        /// Indica que o usuário logado pode finalizar o registro selecionado
        /// </summary>
        public bool PermiteFinalizar => NivelFinalizar && !Editando && !IsBusy && DevolucaoSelecionada != null && DevolucaoSelecionada.IsPendente;
        #endregion

        #region PermiteImprimir: Indica se o usuário pode imprimir documentos
        /// <summary>
        /// Indica que o usuário logado pode imprimir documentos
        /// </summary>
        public bool PermiteImprimir => NivelImprimir && !IsBusy;
        #endregion

        #region PermiteGerarDfe: Indica se o usuário pode Gerar DFes (NFe, NFCe, etc.)
        /// <summary>
        /// Indica que o usuário logado pode Gerar DFes (NFe, NFCe, etc.)
        /// </summary>
        public bool PermiteGerarDfe => NivelGerarDFe && !IsBusy;
        #endregion

        #endregion

        #region Construtor
        /// <summary>
        /// Each level is read once from the current session. NivelGerarDFe comes from
        /// NivDfeSaidaEmitir, not from a NivDevolucao* level. The filter dates are not set here, so
        /// they hold DateTime's default value until the view assigns them.
        /// </summary>
        public Devolucao_ViewModel()
        {
            NivelCadastrar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDevolucaoCadastrar);
            NivelAlterar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDevolucaoAlterar);
            NivelExcluir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDevolucaoExcluir);
            NivelCancelar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDevolucaoCancelar);
            NivelFinalizar = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDevolucaoFinalizar);
            NivelImprimir = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDevolucaoImprimir);
            NivelGerarDFe = Sessao.Current.PermiteAcesso(NivelAcessoBll.NivDfeSaidaEmitir);
        }
        #endregion

        #region DevolucaoSelecionada: Objeto da devolução sendo consultado ou editado
        /// <summary>
        /// Backing field for DevolucaoSelecionada. While it is null, PermiteAlterar,
        /// PermiteExcluir, PermiteCancelar and PermiteFinalizar are false and TotalDevolucao is 0.
        /// </summary>
        private Devolucao _DevolucaoSelecionada;

        /// <summary>
        /// objeto da devolução sendo consultado ou editado
        /// </summary>
        public Devolucao DevolucaoSelecionada
        {
            get => _DevolucaoSelecionada;
            set
            {
                // Equals(object, object) accepts null on either side, so setting null when the
                // value is already null raises nothing.
                if (Equals(_DevolucaoSelecionada, value))
                    return;

                _DevolucaoSelecionada = value;

                // Raises every property that reads the selected return. Changes made inside the
                // same object, such as items added to Itens, do not go through this setter;
                // CanExecuteAllCommands re-raises those.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar));
                Lorlaren_NotifyPropertyChanged(nameof(TotalDevolucao));
                Lorlaren_NotifyPropertyChanged(nameof(DevolucaoSelecionada));
            }
        }
        #endregion

        #region ListaDevolucoes: Lista de devoluções para exibir no grid
        /// <summary>
        /// Result of PesquisarCommand. Each search assigns a new List, so the Equals guard lets it
        /// through and the grid refreshes.
        /// </summary>
        private List<Devolucao> _ListaDevolucoes;
        public List<Devolucao> ListaDevolucoes
        {
            get => _ListaDevolucoes;
            set
            {
                if (Equals(_ListaDevolucoes, value))
                    return;

                _ListaDevolucoes = value;
                Lorlaren_NotifyPropertyChanged(nameof(ListaDevolucoes));
            }
        }
        #endregion

        #region ItemSelecionado: Item atualmente selecionado no detalhe da devolução
        /// <summary>
        /// Row chosen in the return's item grid; ExcluirItemCommand removes this object from
        /// DevolucaoSelecionada.Itens.
        /// </summary>
        private DevolucaoItem _ItemSelecionado;

        /// <summary>
        /// Item atualmente selecionado no detalhe da devolução
        /// </summary>
        public DevolucaoItem ItemSelecionado
        {
            get => _ItemSelecionado;
            set
            {
                if (Equals(_ItemSelecionado, value))
                    return;

                _ItemSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(ItemSelecionado));
            }
        }
        #endregion

        #region ItemLancando: Item que está sendo lançado ou alterado na devolução atual
        /// <summary>
        /// IncluirItensCommand creates this item from VendaItemSelecionado, and LancarItemCommand
        /// writes it back after the view edits it. Both commands match it to an entry in Itens
        /// through its VendaItem.Id.
        /// </summary>
        private DevolucaoItem _ItemLancando;

        /// <summary>
        /// Item que está sendo lançado ou alterado na devolução atual
        /// </summary>
        public DevolucaoItem ItemLancando
        {
            get => _ItemLancando;
            set
            {
                if (Equals(_ItemLancando, value))
                    return;

                _ItemLancando = value;
                Lorlaren_NotifyPropertyChanged(nameof(ItemLancando));
            }
        }
        #endregion

        #region TotalDevolucao: Somatória dos totais da devolução atual
        /// <summary>
        /// Somatória dos totais da devolução atual
        /// </summary>
        public decimal TotalDevolucao => DevolucaoSelecionada?.Total ?? 0M;
        #endregion

        #region ProdutoSelecionado: Objeto do produto selecionado para exibição do código de barras
        /// <summary>
        /// Setting it raises only its own notification; no command in this class reads it.
        /// </summary>
        private Produto _ProdutoSelecionado;

        /// <summary>
        /// objeto do produto selecionado para exibição do código de barras
        /// </summary>
        public Produto ProdutoSelecionado
        {
            get => _ProdutoSelecionado;
            set
            {
                if (Equals(_ProdutoSelecionado, value))
                    return;

                _ProdutoSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoSelecionado));
            }
        }
        #endregion

        #region VendaItens: Lista de todos os itens de venda disponíveis para devolução
        /// <summary>
        /// Sale items offered for return. PesquisarVendasCommand fills it and empties it at the
        /// start of each run; CancelarEdicaoCommand also empties it.
        /// </summary>
        private List<VendaItem> _VendaItens;

        /// <summary>
        /// lista de todos os itens de venda disponíveis para devolução
        /// </summary>
        public List<VendaItem> VendaItens
        {
            get => _VendaItens;
            set
            {
                if (Equals(_VendaItens, value))
                    return;

                _VendaItens = value;
                Lorlaren_NotifyPropertyChanged(nameof(VendaItens));
            }
        }
        #endregion

        #region VendaItemSelecionado: Item de venda selecionado para devolução
        /// <summary>
        /// IncluirItensCommand reads its Produto and quantities, so it must be set before that
        /// command runs. If it is not, building the item throws and the message goes to
        /// RespostaComando.
        /// </summary>
        private VendaItem _VendaItemSelecionado;

        /// <summary>
        /// item de venda selecionado para devolução
        /// </summary>
        public VendaItem VendaItemSelecionado
        {
            get => _VendaItemSelecionado;
            set
            {
                if (Equals(_VendaItemSelecionado, value))
                    return;

                _VendaItemSelecionado = value;
                Lorlaren_NotifyPropertyChanged(nameof(VendaItemSelecionado));
            }
        }
        #endregion

        #region ClienteFiltro: Guarda o objeto do cliente a ser filtrado na devolução
        /// <summary>
        /// PesquisarCommand applies this filter only when its Id is above zero; a null filter or
        /// one with Id 0 searches all clients. PesquisarVendasCommand uses the return's own Cliente
        /// instead of this filter.
        /// </summary>
        private Pessoa _ClienteFiltro;

        /// <summary>
        /// Guarda o objeto do cliente a ser filtrado na devolução
        /// </summary>
        public Pessoa ClienteFiltro
        {
            get => _ClienteFiltro;
            set
            {
                if (Equals(_ClienteFiltro, value))
                    return;

                _ClienteFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(ClienteFiltro));
            }
        }
        #endregion

        #region GrupoPessoaFiltro: Guarda o objeto do grupo de pessoas do cliente para ser filtrado na devolução
        /// <summary>
        /// Both searches apply the group after the database query: they list the group's members
        /// and drop results whose client is not among them. A null group, or a group with Id 0,
        /// applies no filter.
        /// </summary>
        private GrupoPessoa _GrupoPessoaFiltro;

        /// <summary>
        /// Guarda o objeto do grupo de pessoas do cliente para ser filtrado na devolução
        /// </summary>
        public GrupoPessoa GrupoPessoaFiltro
        {
            get => _GrupoPessoaFiltro;
            set
            {
                if (Equals(_GrupoPessoaFiltro, value))
                    return;

                _GrupoPessoaFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(GrupoPessoaFiltro));
            }
        }
        #endregion

        #region ProdutoFiltro: Guarda o objeto do produto a ser filtrado na devolução
        /// <summary>
        /// PesquisarCommand passes the product to the query only when its Id is above zero.
        /// PesquisarVendasCommand applies any non-null value after the query by comparing product
        /// Ids.
        /// </summary>
        private Produto _ProdutoFiltro;

        /// <summary>
        /// Guarda o objeto do produto a ser filtrado na devolução
        /// </summary>
        public Produto ProdutoFiltro
        {
            get => _ProdutoFiltro;
            set
            {
                if (Equals(_ProdutoFiltro, value))
                    return;

                _ProdutoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoFiltro));
            }
        }
        #endregion

        #region StatusDevolucaoFiltro: Guarda o status da devolução a ser filtrado na pesquisa
        /// <summary>
        /// PesquisarCommand passes the value to DevolucaoDal.Listar unchanged, null included.
        /// </summary>
        private StatusDevolucao? _StatusDevolucaoFiltro;

        /// <summary>
        /// Guarda o status da devolução a ser filtrado na pesquisa
        /// </summary>
        public StatusDevolucao? StatusDevolucaoFiltro
        {
            get => _StatusDevolucaoFiltro;
            set
            {
                if (Equals(_StatusDevolucaoFiltro, value))
                    return;

                _StatusDevolucaoFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(StatusDevolucaoFiltro));
            }
        }
        #endregion

        #region DataInicialFiltro: Guarda a data inicial do período da pesquisa
        /// <summary>
        /// Both searches use only the date part of this value, so any time of day set here is
        /// ignored.
        /// </summary>
        private DateTime _DataInicialFiltro;

        /// <summary>
        /// Guarda a data inicial do período da pesquisa
        /// </summary>
        public DateTime DataInicialFiltro
        {
            get => _DataInicialFiltro;
            set
            {
                if (Equals(_DataInicialFiltro, value))
                    return;

                _DataInicialFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataInicialFiltro));
            }
        }
        #endregion

        #region DataFinalFiltro: Guarda a data final do filtro da pesquisa
        /// <summary>
        /// Both searches stretch this date to the last tick of its day. For example, a value at
        /// 15:30 becomes 23:59:59.9999999 of the same day, so records from that whole day are
        /// included.
        /// </summary>
        private DateTime _DataFinalFiltro;

        /// <summary>
        /// Guarda a data final do filtro da pesquisa
        /// </summary>
        public DateTime DataFinalFiltro
        {
            get => _DataFinalFiltro;
            set
            {
                if (Equals(_DataFinalFiltro, value))
                    return;

                _DataFinalFiltro = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataFinalFiltro));
            }
        }
        #endregion

        #region *** Commands ***

        #region CanExecuteAllCommands()
        /// <summary>
        /// Revalida todas as properties que podem habilitar ou desabilitar os botões no formulário
        /// </summary>
        private void CanExecuteAllCommands()
        {
            // Each command calls this right after setting IsBusy and again in finally. The
            // Permite* flags read IsBusy, whose setter is not in this class, so they are re-raised
            // here by hand.
            Lorlaren_NotifyPropertyChanged(nameof(Editando));
            Lorlaren_NotifyPropertyChanged(nameof(NotEditando));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
            // PermiteSalvar: with Editando true it equals NivelAlterar whatever IsBusy is. With
            // Editando false it needs NivelCadastrar and IsBusy false. Example: Editando false,
            // NivelCadastrar true and IsBusy true gives false.
            Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
            // PermiteCancelar and PermiteFinalizar each need their level, Editando false, IsBusy
            // false and a non-null selected return whose IsPendente is true; if any one fails, the
            // action is disabled.
            Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar));
            // Raised under the dotted name "DevolucaoSelecionada.Itens" for listeners keyed on
            // that path. A List<T> raises no notification when Itens is changed in place.
            Lorlaren_NotifyPropertyChanged($"{nameof(DevolucaoSelecionada)}.{nameof(Devolucao.Itens)}");
            // The item commands change Itens inside the selected object without replacing it, so
            // the DevolucaoSelecionada setter does not fire. Re-raising TotalDevolucao lets the
            // view read the new Total.
            Lorlaren_NotifyPropertyChanged(nameof(TotalDevolucao));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
            Lorlaren_NotifyPropertyChanged(nameof(PermiteGerarDfe));
        }
        #endregion

        #region PesquisarCommand: Commando para executar a pesquisa
        /// <summary>
        /// Created on the first read of PesquisarCommand and kept afterwards, so ComandoExecutado
        /// can be set to this same instance while the command runs.
        /// </summary>
        private System.Windows.Input.ICommand _PesquisarCommand;

        /// <summary>
        /// Comando para executar a pesquisa
        /// </summary>
        public System.Windows.Input.ICommand PesquisarCommand
        {
            get
            {
                return _PesquisarCommand
                    ?? (_PesquisarCommand = new Tools.CommandHandler(() => PesquisarCommandExecute()));
            }
        }
        /// <summary>
        /// The method is async void, so the caller gets control back at the await. The outcome
        /// reaches the caller only through Sucesso, RespostaComando, AvisosComando and the before
        /// and after events.
        /// </summary>
        private async void PesquisarCommandExecute()
        {
            // The search is ignored while another command runs or while a return is being edited.
            if (IsBusy || Editando)
                return;

            // Task.Run moves the work off the caller's thread, so the property changes raised
            // inside, such as IsBusy and ListaDevolucoes, come from the thread-pool thread.
            await Task.Run(() =>
            {
                try
                {
                    // IsBusy is set before CanExecuteAllCommands, so the re-raised Permite* flags
                    // already see IsBusy as true and disable the actions.
                    IsBusy = true;
                    TextoAguardar = "Aguarde, pesquisando...";
                    CanExecuteAllCommands();
                    // ComandoExecutado is set before the before-event so a handler can tell which
                    // command is about to run. If ComandoCancelado is true after the event, the
                    // method returns here, and finally still clears IsBusy and raises the
                    // after-event.
                    ComandoExecutado = _PesquisarCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The returns of the session's company; a group filter keeps the returns
                    // of its members. The end date covers its whole day.
                    using (var conexao = new Conexao())
                    {
                        // A client or product filter becomes null unless its Id is above zero:
                        // ClienteFiltro?.Id > 0 is false both for a null filter and for Id 0.
                        var devolucoes = new DevolucaoDal(conexao).Listar(Sessao.Current.Acesso.Empresa, DataInicialFiltro.Date, DataFinalFiltro.Date.AddDays(1).AddTicks(-1),
                            ClienteFiltro?.Id > 0 ? ClienteFiltro : null, StatusDevolucaoFiltro, ProdutoFiltro?.Id > 0 ? ProdutoFiltro : null);
                        if (GrupoPessoaFiltro?.Id > 0)
                        {
                            // Loads every member of the group in the session's company with
                            // CargaBusca.Simples; each remaining return is then checked against
                            // this list.
                            var membros = new PessoaDal(conexao).Listar(Sessao.Current.Acesso.Empresa, null, null, null, GrupoPessoaFiltro, carga: CargaBusca.Simples);
                            // Drops each return whose client Id matches no member, so an empty
                            // group removes every return.
                            devolucoes.RemoveAll(d => !membros.Exists(p => p.Id == d.Cliente.Id));
                        }
                        // Assigned only after the group filter, so the view sees a single list
                        // change; on an exception the previous list stays.
                        ListaDevolucoes = devolucoes;
                    }
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // The message goes to the user through RespostaComando and the full exception
                    // to the log. The exception is not rethrown, so it does not leave the async
                    // void method.
                    RespostaComando = ex.Message;
                    Funcoes.GravarLog(ex);
                }
                finally
                {
                    // finally also runs on the ComandoCancelado return and after an exception, so
                    // IsBusy is cleared on every one of these paths.
                    IsBusy = false;
                    CanExecuteAllCommands();
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }
        #endregion

        #region NovaDevolucaoCommand: Comando para incluir uma nova devolução
        /// <summary>
        /// Same lazy pattern as the other command fields: one CommandHandler per property, kept for
        /// the life of the view model.
        /// </summary>
        private System.Windows.Input.ICommand _NovaDevolucaoCommand;

        /// <summary>
        /// Comando para incluir uma nova devolução
        /// </summary>
        public System.Windows.Input.ICommand NovaDevolucaoCommand
        {
            get
            {
                return _NovaDevolucaoCommand
                    ?? (_NovaDevolucaoCommand = new Tools.CommandHandler(() => NovaDevolucaoCommandExecute()));
            }
        }
        /// <summary>
        /// Starts a blank return for the session's company and switches to editing. Nothing is
        /// written to the database until SalvarCommand.
        /// </summary>
        private async void NovaDevolucaoCommandExecute()
        {
            if (IsBusy || Editando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _NovaDevolucaoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The command tests the level itself instead of relying on PermiteCadastrar in
                    // the view; the thrown message ends up in RespostaComando.
                    if (!NivelCadastrar)
                        throw new NotImplementedException("Usuário sem permissão para executar esta ação");

                    // Only IdEmpresa is set here. SalvarCommand treats a return with Id 0 as new
                    // and checks it against NivelCadastrar.
                    DevolucaoSelecionada = new Devolucao()
                    {
                        IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                    };

                    // Editando is set after DevolucaoSelecionada, so the new return is already in
                    // place when the edit flags are raised.
                    Editando = true;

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

        #region CancelarEdicaoCommand: Comando para cancelar as alterações no registro em edição
        /// <summary>
        /// Backing field for the command that leaves editing without saving.
        /// </summary>
        private System.Windows.Input.ICommand _CancelarEdicaoCommand;

        /// <summary>
        /// Comando para cancelar as alterações no registro em edição
        /// </summary>
        public System.Windows.Input.ICommand CancelarEdicaoCommand
        {
            get
            {
                return _CancelarEdicaoCommand
                    ?? (_CancelarEdicaoCommand = new Tools.CommandHandler(() => CancelarEdicaoCommandExecute()));
            }
        }
        /// <summary>
        /// Drops the in-memory return and the offered sale items, then leaves editing. The stored
        /// return, if any, is not touched; reloading it with CarregarDevolucaoCommand shows its
        /// saved state.
        /// </summary>
        private async void CancelarEdicaoCommandExecute()
        {
            // Only runs during editing, so it returns when NotEditando is true.
            if (IsBusy || NotEditando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _CancelarEdicaoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    DevolucaoSelecionada = null;

                    VendaItens = new List<VendaItem>();

                    Editando = false;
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

        #region CarregarDevolucaoCommand: Comando para carregar a devolução atual
        private System.Windows.Input.ICommand _CarregarDevolucaoCommand;

        /// <summary>
        /// Comando para carregar a devolução atual
        /// </summary>
        public System.Windows.Input.ICommand CarregarDevolucaoCommand
        {
            get
            {
                if (_CarregarDevolucaoCommand == null)
                    _CarregarDevolucaoCommand = new Lorlaren.Tools.CommandHandler((id) => CarregarDevolucaoCommandExecute(id));
                return _CarregarDevolucaoCommand;
            }

        }
        /// <summary>
        /// Convert.ToInt64 turns a null id into 0 and throws FormatException for a non-numeric
        /// string; the catch reports either case.
        /// </summary>
        private async void CarregarDevolucaoCommandExecute(object id)
        {
            if (IsBusy || Editando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, carregando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _CarregarDevolucaoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    using (Conexao connection = new Conexao())
                    {
                        // Loads the return with CargaBusca.Completa, unlike the status re-reads
                        // elsewhere, which use CargaBusca.Simples. The result goes straight into
                        // DevolucaoSelecionada and raises its dependent flags.
                        DevolucaoSelecionada = new DevolucaoDal(connection).Carregar(Sessao.Current.Acesso.Empresa, Convert.ToInt64(id), CargaBusca.Completa);
                    }

                    // When Carregar returns null, DevolucaoSelecionada has already been cleared,
                    // so after this error the screen shows no return.
                    if (DevolucaoSelecionada == null)
                        throw new ArgumentException("Devolução não localizado na base de dados");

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

        #region AlterarDevolucaoCommand: Comando para alterar a devolução atual
        private System.Windows.Input.ICommand _AlteraDevolucaoCommand;

        /// <summary>
        /// Comando para alterar a devolução atual
        /// </summary>
        public System.Windows.Input.ICommand AlteraDevolucaoCommand
        {
            get
            {
                return _AlteraDevolucaoCommand
                    ?? (_AlteraDevolucaoCommand = new Tools.CommandHandler(() => AlteraDevolucaoCommandExecute()));
            }
        }
        /// <summary>
        /// Enters editing for a stored return after checking three things: it has an Id, it is
        /// still pending in the database, and the user has NivelAlterar.
        /// </summary>
        private async void AlteraDevolucaoCommandExecute()
        {
            if (IsBusy || Editando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _AlteraDevolucaoCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Id 0 means the return was never saved, so there is no stored status to read.
                    if (DevolucaoSelecionada == null || DevolucaoSelecionada.Id == 0)
                        throw new ArgumentException("Venda/Orçamento não está disponível. Carregue a venda/orçamento para alterar");

                    Devolucao devolucao;
                    using (Conexao connection = new Conexao())
                    {
                        // Status is re-read from the database with CargaBusca.Simples instead of
                        // trusting the loaded object, so a return finalized or cancelled since it
                        // was loaded cannot be reopened for editing.
                        devolucao = new DevolucaoDal(connection).Carregar(DevolucaoSelecionada.IdEmpresa, DevolucaoSelecionada.Id, CargaBusca.Simples);
                    }
                    // Status is checked before permission. A user without NivelAlterar who picks a
                    // non-pending return therefore sees the status message.
                    if (devolucao.Status != StatusDevolucao.Pendente)
                        throw new ArgumentException("Não é possível alterar uma devolução que não esteja pendente");

                    if (!NivelAlterar)
                        throw new ArgumentException("Úsuário sem permissão para alterar a devolução");

                    // The return being edited is the loaded DevolucaoSelecionada; the freshly read
                    // copy was used only for the status test.
                    Editando = true;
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

        #region PesquisarVendasCommand: Comando para pesquisar as vendas baixadas na tabela de itens
        private System.Windows.Input.ICommand _PesquisarVendasCommand;

        /// <summary>
        /// Comando para pesquisar as vendas baixadas na tabela de itens
        /// </summary>
        public System.Windows.Input.ICommand PesquisarVendasCommand
        {
            get
            {
                return _PesquisarVendasCommand
                    ?? (_PesquisarVendasCommand = new Tools.CommandHandler(() => PesquisarVendasCommandExecute()));
            }
        }
        /// <summary>
        /// Lists the sale items the open return's client can still return, narrowed by the date,
        /// group and product filters.
        /// </summary>
        private async void PesquisarVendasCommandExecute()
        {
            // Runs only during editing. Only NovaDevolucao and AlteraDevolucao set Editando true,
            // and each leaves DevolucaoSelecionada non-null.
            if (IsBusy || NotEditando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _PesquisarVendasCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;
                    // Cleared before the checks, so any failure below leaves an empty offer
                    // instead of items from an earlier search.
                    VendaItens = new List<VendaItem>();

                    // The client comes from the return being edited, not from ClienteFiltro.
                    if (DevolucaoSelecionada.Cliente == null || DevolucaoSelecionada.Cliente.Id == 0)
                        throw new ArgumentException("Selecione o cliente antes de carregar os itens passíveis de devolução");
                    Pessoa cliente;
                    using (Conexao connection = new Conexao())
                    {
                        cliente = new PessoaDal(connection).Carregar(DevolucaoSelecionada.Cliente.Id, CargaBusca.Simples);
                    }

                    // A blocked client only produces a warning in AvisosComando, using its
                    // Observacao when that is filled; the listing continues.
                    if (cliente.Status == StatusPessoa.Bloqueado)
                    {
                        if (String.IsNullOrWhiteSpace(cliente.Observacao))
                            AvisosComando = "O cliente está bloqueado. Verifique o motivo do bloqueio";
                        else
                            AvisosComando = cliente.Observacao;
                    }


                    List<VendaItem> itens;
                    using (Conexao connection = new Conexao())
                    {
                        // The return date and both filter dates are taken as dates only. Only
                        // active items of billed sales made up to the return date, with a quantity
                        // still open for return, are listed, each with its sale.
                        var vendas = new Dictionary<long, Venda>();
                        // FindAll keeps items that still have open quantity. QuantidadeAtiva 5
                        // with QuantidadeDevolvida 2 leaves 3 and stays; 5 with 5 leaves 0 and is
                        // dropped.
                        itens = new VendaItemDal(connection).Listar(cliente: DevolucaoSelecionada.Cliente, datai: DataInicialFiltro.Date, dataf: DataFinalFiltro.Date.AddDays(1).AddTicks(-1),
                                statusVenda: StatusVenda.Faturado, ativo: true, carga: CargaBusca.Completa)
                            .FindAll(i => i.QuantidadeAtiva - i.QuantidadeDevolvida > 0);
                        // Each distinct sale is loaded once and cached by Id. Five items from two
                        // sales cause two VendaDal loads, and items of the same sale share one
                        // Venda object.
                        foreach (var i in itens)
                        {
                            if (!vendas.TryGetValue(i.Venda.Id, out Venda venda))
                                vendas[i.Venda.Id] = venda = new VendaDal(connection).Carregar(i.Venda.IdEmpresa, i.Venda.Id);
                            i.Venda = venda;
                        }
                        // The comparison uses dates only, so a sale made later on the same day as
                        // the return is kept.
                        itens.RemoveAll(i => i.Venda.DataHora.Date > DevolucaoSelecionada.DataHora.Date);
                    }
                    if (itens == null)
                        return;

                    // Same group filter as in PesquisarCommand, applied here to the client of each
                    // item's sale.
                    if (GrupoPessoaFiltro != null && GrupoPessoaFiltro.Id != 0)
                    {
                        List<Pessoa> _pessoasGrupo;
                        using (Conexao connection = new Conexao())
                        {
                            _pessoasGrupo = new PessoaDal(connection).Listar(Sessao.Current.Acesso.Empresa, null, null, null, GrupoPessoaFiltro, carga: CargaBusca.Simples);
                        }

                        itens.RemoveAll(d => !_pessoasGrupo.Exists(p => p.Id == d.Venda.Cliente.Id));
                    }

                    // Any non-null ProdutoFiltro applies here, including one with Id 0, which
                    // keeps only items whose product Id is 0.
                    if (ProdutoFiltro != null)
                        itens.RemoveAll(v => v.Produto.Id != ProdutoFiltro.Id);


                    // Drops cancelled items and those whose active quantity is fully returned; the
                    // Exists test only skips the pass when nothing matches.
                    if (itens.Exists(v => v.Cancelado || v.QuantidadeAtiva <= v.QuantidadeDevolvida))
                        itens.RemoveAll(v => v.Cancelado || v.QuantidadeAtiva <= v.QuantidadeDevolvida);

                    // A new list instance passes the Equals guard in VendaItens, so the view
                    // refreshes even when the contents are the same as the previous offer.
                    VendaItens = new List<VendaItem>(itens);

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

        #region IncluirItensCommand: Comando para incluir os itens selecionados na devolução
        private System.Windows.Input.ICommand _IncluirItensCommand;

        /// <summary>
        /// Comando para incluir os itens selecionados na devolução
        /// </summary>
        public System.Windows.Input.ICommand IncluirItensCommand
        {
            get
            {
                return _IncluirItensCommand
                    ?? (_IncluirItensCommand = new Tools.CommandHandler(() => IncluirItensCommandExecute()));
            }
        }
        /// <summary>
        /// Turns VendaItemSelecionado into a return item and adds it to the open return, or
        /// replaces the entry for the same sale item.
        /// </summary>
        private async void IncluirItensCommandExecute()
        {
            if (IsBusy || NotEditando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _IncluirItensCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The item starts with the full quantity still available for return on the
                    // selected sale item. The price, lot, deposit and type are left for CarregarProperties to fill.
                    ItemLancando = new DevolucaoItem()
                    {
                        Devolucao = DevolucaoSelecionada,
                        Produto = VendaItemSelecionado.Produto,
                        VendaItem = VendaItemSelecionado,
                        Quantidade = VendaItemSelecionado.SaldoEntregaPendente > 0 ? VendaItemSelecionado.SaldoEntregaPendente : VendaItemSelecionado.QuantidadeEntregue - VendaItemSelecionado.QuantidadeDevolvida,
                    };
                    if (ItemLancando != null)
                    {
                        // The starting quantity is chosen as follows: SaldoEntregaPendente 3 gives
                        // 3. With nothing pending, QuantidadeEntregue 10 and QuantidadeDevolvida 4
                        // give 6.
                        DevolucaoItemBll.CarregarProperties(ItemLancando);
                    }

                    // If Validar throws, the item is not added to Itens and ItemLancando still
                    // holds it for correction.
                    DevolucaoItemBll.Validar(ItemLancando);

                    // Matching on VendaItem.Id keeps one entry per sale item. FindIndex returns -1
                    // when nothing matches and the item is appended; otherwise the existing entry
                    // is overwritten.
                    Int32 itemExistente = DevolucaoSelecionada.Itens.FindIndex(i => i.VendaItem.Id == ItemLancando.VendaItem.Id);
                    if (itemExistente == -1)
                        DevolucaoSelecionada.Itens.Add(ItemLancando);
                    else
                        DevolucaoSelecionada.Itens[itemExistente] = ItemLancando;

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

        #region LancarItemCommand: Comando para incluir o item na lista de itens da devolução
        private System.Windows.Input.ICommand _LancarItemCommand;

        /// <summary>
        /// Comando para incluir o item na lista de itens da devolução
        /// </summary>
        public System.Windows.Input.ICommand LancarItemCommand
        {
            get
            {
                return _LancarItemCommand
                    ?? (_LancarItemCommand = new Tools.CommandHandler(() => LancarItemCommandExecute()));
            }
        }
        /// <summary>
        /// Writes ItemLancando back into the open return after the view has edited it.
        /// IncluirItensCommand must have created ItemLancando first.
        /// </summary>
        private async void LancarItemCommandExecute()
        {
            if (IsBusy || NotEditando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _LancarItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Linked to the current return before validation, since Validar receives only
                    // the item.
                    ItemLancando.Devolucao = DevolucaoSelecionada;

                    DevolucaoItemBll.Validar(ItemLancando);
                   

                    // After IncluirItensCommand the same sale item is normally already in Itens,
                    // so the match is found and that entry is overwritten with the edited item.
                    Int32 itemExistente = DevolucaoSelecionada.Itens.FindIndex(i => i.VendaItem.Id == ItemLancando.VendaItem.Id);
                    if (itemExistente == -1)
                        DevolucaoSelecionada.Itens.Add(ItemLancando);
                    else
                        DevolucaoSelecionada.Itens[itemExistente] = ItemLancando;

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

        #region ExcluirItemCommand: Comando para excluir o item selecionado na devolução
        private System.Windows.Input.ICommand _ExcluirItemCommand;

        /// <summary>
        /// Comando para excluir o item selecionado da devolução
        /// </summary>
        public System.Windows.Input.ICommand ExcluirItemCommand
        {
            get
            {
                return _ExcluirItemCommand
                    ?? (_ExcluirItemCommand = new Tools.CommandHandler(() => ExcluirItemCommandExecute()));
            }
        }
        /// <summary>
        /// Removes ItemSelecionado from the open return's items; the stored copy is deleted only on
        /// the next save.
        /// </summary>
        private async void ExcluirItemCommandExecute()
        {
            if (IsBusy || NotEditando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _ExcluirItemCommand;
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    if (ItemSelecionado == null)
                        RespostaComando = "Selecione um item para continuar";

                    // List.Remove compares with Equals and returns false when nothing matches,
                    // leaving Itens unchanged.
                    DevolucaoSelecionada.Itens.Remove(ItemSelecionado);
                    // Raised here as well as in CanExecuteAllCommands, because removing from the
                    // list goes through no property setter.
                    Lorlaren_NotifyPropertyChanged($"{nameof(DevolucaoSelecionada)}.{nameof(Devolucao.Itens)}");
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

        #region SalvarCommand: Comando para salvar a inclusão ou alteração da devolução (sem finalizar o movimento)
        private System.Windows.Input.ICommand _SalvarCommand;

        /// <summary>
        /// Comando para salvar a devolução atual
        /// </summary>
        public System.Windows.Input.ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand
                    ?? (_SalvarCommand = new Tools.CommandHandler(() => SalvarCommandExecute()));
            }
        }
        /// <summary>
        /// Saves the open return and its items in one transaction. It deletes stored items the user
        /// removed and posts a cost entry for each item stored for the first time.
        /// </summary>
        private async void SalvarCommandExecute()
        {
            // !Editando is the same test as NotEditando.
            if (IsBusy || !Editando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, salvando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _SalvarCommand;
                    // An Id above zero means an existing return, checked against NivelAlterar; Id
                    // 0 means a new one, checked against NivelCadastrar. This check comes before
                    // the before-event, so a denied save raises only the after-event from finally.
                    if ((DevolucaoSelecionada.Id > 0 && !NivelAlterar) || (DevolucaoSelecionada.Id == 0 && !NivelCadastrar))
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // The header is validated before any item, so a header error is reported
                    // first.
                    DevolucaoBll.Validar(DevolucaoSelecionada);

                    using (Conexao connection = new Conexao())
                    {
                        // Every item is linked and validated before the transaction opens, so one
                        // invalid item stops the save with nothing written.
                        foreach (DevolucaoItem item in DevolucaoSelecionada.Itens)
                        {
                            item.Devolucao = DevolucaoSelecionada;
                            DevolucaoItemBll.Validar(item);
                        }
                    }

                    using (Conexao connection = new Conexao())
                    {
                        // Deletions, the header, the items and the cost entries all go through
                        // this connection; Commit is reached only when every one of them has
                        // succeeded.
                        connection.StartTransaction();
                        // Only a stored return can have stored items to delete. Example: stored
                        // item Ids 1, 2 and 3 with in-memory Ids 1, 3 and a new 0 delete item 2.
                        if (DevolucaoSelecionada.Id > 0)
                        {
                            //Exclui os itens que constavam no banco, mas o usuário removeu da devolução atual
                            new DevolucaoItemDal(connection).Listar(DevolucaoSelecionada, null, null, null, null, null, null, null, CargaBusca.Simples)
                                .FindAll(a => !DevolucaoSelecionada.Itens.Exists(d => d.Id == a.Id))
                                .ForEach(itemSelecionado => new DevolucaoItemDal(connection).Excluir(itemSelecionado.Id));
                        }

                        // The header is saved before the items, which point to it through
                        // item.Devolucao.
                        new DevolucaoDal(connection).Salvar(DevolucaoSelecionada);

                        // The cost entry below is posted only for items not stored yet; items
                        // saved in an earlier save of the same return already have theirs.
                        foreach (DevolucaoItem item in DevolucaoSelecionada.Itens)
                        {
                            item.Devolucao = DevolucaoSelecionada;
                            // Id is read before Salvar, so the test shows whether the item existed
                            // before this save, not after it.
                            bool itemGravado = item.Id > 0;
                            new DevolucaoItemDal(connection).Salvar(item);
                            if (itemGravado)
                                continue;

                            //Calcula o Custo Médio do produto devolvido
                            ProdutoCustoMedio custoMedio = new ProdutoCustoMedio();
                            custoMedio.Produto = item.Produto;
                            // The cost entry uses the returned quantity and the unit cost recorded
                            // on the original sale item.
                            custoMedio.QuantidadeEntrada = item.Quantidade;
                            custoMedio.CustoEntrada = item.VendaItem.CustoUnitario;
                            // N0 groups digits by the current culture, and D3 pads the company Id
                            // to three digits, so company 7 prints as 007.
                            custoMedio.Descricao = $"Devoluçao: {DevolucaoSelecionada.Id:N0} Empresa: {DevolucaoSelecionada.IdEmpresa:D3} Cliente: {DevolucaoSelecionada.Cliente.Id:N0} - {DevolucaoSelecionada.Cliente.RazaoSocial}";
                            // Runs on the same connection, so the cost entry is part of the save's
                            // transaction.
                            ProdutoCustoMedioBll.CarregarESalvar(custoMedio, connection);
                        }

                        connection.Commit();
                    }
                    // Stays true when anything above throws, so the user remains in editing and
                    // can correct the return and save again.
                    Editando = false;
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

        #region CancelarDevolucaoCommand: Comando para cancelar a devolução atual
        private System.Windows.Input.ICommand _CancelarDevolucaoCommand;

        /// <summary>
        /// Comando para cancelar a devolução atualmente selecionada
        /// </summary>
        public System.Windows.Input.ICommand CancelarDevolucaoCommand
        {
            get
            {
                return _CancelarDevolucaoCommand
                    ?? (_CancelarDevolucaoCommand = new Tools.CommandHandler(() => CancelarDevolucaoCommandExecute()));
            }
        }
        /// <summary>
        /// Marks a stored, pending return as cancelled in the database.
        /// </summary>
        private async void CancelarDevolucaoCommandExecute()
        {
            if (IsBusy || Editando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, cancelando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _CancelarDevolucaoCommand;
                    // Permission is tested before the before-event, as in SalvarCommand.
                    if (!NivelCancelar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    if (DevolucaoSelecionada == null || DevolucaoSelecionada.Id == 0)
                        throw new Exception("Nenhuma devolução foi selecionada para cancelar");

                    Devolucao devolucao = null;
                    using (Conexao connection = new Conexao())
                    {
                        // The status comes from a fresh database read, not from
                        // DevolucaoSelecionada, as in AlteraDevolucaoCommand.
                        devolucao = new DevolucaoDal(connection).Carregar(DevolucaoSelecionada.IdEmpresa, DevolucaoSelecionada.Id, CargaBusca.Simples);
                    }

                    if (!devolucao.IsPendente)
                        throw new Exception("A devolução selecionada não está pendente");

                    using (Conexao connection = new Conexao())
                    {
                        // AlterarStatus receives only the company and return ids; the
                        // DevolucaoSelecionada object is not passed to it.
                        new DevolucaoDal(connection).AlterarStatus(DevolucaoSelecionada.IdEmpresa, DevolucaoSelecionada.Id, StatusDevolucao.Cancelado);
                    }

                    Editando = false;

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

        #region FinalizarDevolucaoCommand: Comando para finalizar a devolução atual e aceitar as alterações 
        private System.Windows.Input.ICommand _FinalizarDevolucaoCommand;

        /// <summary>
        /// Comando para finalizar a devolução atual
        /// </summary>
        public System.Windows.Input.ICommand FinalizarDevolucaoCommand
        {
            get
            {
                return _FinalizarDevolucaoCommand
                    ?? (_FinalizarDevolucaoCommand = new Tools.CommandHandler(() => FinalizarDevolucaoCommandExecute()));
            }
        }
        /// <summary>
        /// Hands the selected stored return to DevolucaoBll.Finalizar inside a transaction. Unlike
        /// the cancel command, this method does not re-read the status itself.
        /// </summary>
        private async void FinalizarDevolucaoCommandExecute()
        {
            if (IsBusy || Editando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, finalizando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _FinalizarDevolucaoCommand;
                    if (!NivelFinalizar)
                        throw new Exception("Usuário sem permissão para excutar esta ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    if (DevolucaoSelecionada == null || DevolucaoSelecionada.Id == 0)
                        throw new Exception("Nenhuma devolução foi selecionada para finalizar");

                    using (Conexao connection = new Conexao())
                    {
                        connection.StartTransaction();
                        // DevolucaoBll.Finalizar receives the connection, so its writes join the
                        // transaction committed on the next line; an exception skips Commit.
                        DevolucaoBll.Finalizar(DevolucaoSelecionada, connection);
                        connection.Commit();
                    }

                    Editando = false;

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

        #region GerarDFe: Comando para gerar o DFe da devolução atualmente selecionada
        private System.Windows.Input.ICommand _GerarDFeCommand;

        /// <summary>
        /// Comando para gerar o DFe da devolução atualmente selecionada
        /// </summary>
        public System.Windows.Input.ICommand GerarDFeCommand
        {
            get
            {
                return _GerarDFeCommand
                    ?? (_GerarDFeCommand = new Tools.CommandHandler(() => GerarDFeCommandExecute()));
            }
        }
        /// <summary>
        /// Creates a fiscal document for the selected stored return through DfeBll.Novo inside a
        /// transaction and reports its number.
        /// </summary>
        private async void GerarDFeCommandExecute()
        {
            if (IsBusy || Editando)
                return;

            await Task.Run(() =>
            {
                try
                {
                    IsBusy = true;
                    TextoAguardar = "Aguarde, processando...";
                    CanExecuteAllCommands();

                    ComandoExecutado = _GerarDFeCommand;
                    if (!NivelGerarDFe)
                        throw new ArgumentException("Usuário sem permissão para executar essa ação");

                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado)
                        return;

                    // Id 0 means the return was never saved, so there is no stored record to base
                    // a document on.
                    if (DevolucaoSelecionada == null || DevolucaoSelecionada.Id == 0)
                        throw new ArgumentException("Nenhuma registro selecionado");

                    Dfe dfe;

                    using (Conexao connection = new Conexao())
                    {
                        connection.StartTransaction();
                        dfe = Business.DfeBll.Novo(DevolucaoSelecionada, connection, true);
                        connection.Commit();
                    }

                    // The number is formatted with N0, so digit grouping follows the current
                    // culture; the text goes to AvisosComando, not RespostaComando.
                    AvisosComando = $"Documento gerado com sucesso. Número {dfe.Numero:N0}";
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

        #endregion
    }
}
