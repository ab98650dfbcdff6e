/*
 * Runs the screen for returns of goods to a supplier. The constructor reads the session's access
 * levels once, and the public Permite flags combine those levels with IsEditando, the busy flag
 * and the status of DevolucaoSelecionada. Commands that touch the database go through
 * ExecutarAsync, which runs the action on a worker task guarded by IsBusy, while most item
 * commands go through Executar on the calling thread. Items are entered in order:
 * BuscarEntradasCommand fills Entradas for ProdutoBusca, LancarEntrada turns one entry into the
 * ItemAlterando buffer, and SalvarItemCommand merges that buffer into a copy of
 * DevolucaoSelecionada.Itens. Each setter passes the names of the flags and commands that depend
 * on it to Lorlaren_NotifyPropertyChanged.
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
    /// <summary>
    /// View model da tela de devolução ao fornecedor
    /// </summary>
    public sealed partial class DevolucaoFornecedor_ViewModel : Base_ViewModel
    {
        #region Permissões de acesso

        /// <summary>
        /// Backing fields for the access levels and the editing state. They all start false, so
        /// every Permite flag that reads a level stays false until the constructor assigns the
        /// level from the session.
        /// </summary>
        private bool _NivelVisualizar, _NivelCadastrar, _NivelAlterar, _NivelExcluir, _NivelCancelar, _NivelFinalizar, _NivelImprimir, _NivelAlterarObservacao, _NivelGerarDFe, _IsEditando;

        /// <summary>
        /// Indica se o usuário tem acesso à tela
        /// </summary>
        private bool NivelVisualizar
        {
            get { return _NivelVisualizar; }
            set
            {
                // Returning early when the value is unchanged keeps a repeated assignment from
                // sending the whole chain of notifications again.
                if (_NivelVisualizar == value) return;
                _NivelVisualizar = value;

                // PesquisarCommand is notified together with the level, so anything bound to the
                // command re-reads it when access to the screen changes.
                Lorlaren_NotifyPropertyChanged(nameof(PesquisarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(NivelVisualizar));
            }
        }
        /// <summary>
        /// Indica se o usuário pode cadastrar devoluções
        /// </summary>
        private bool NivelCadastrar
        {
            get { return _NivelCadastrar; }
            set
            {
                if (_NivelCadastrar == value) return;
                _NivelCadastrar = value;

                // NivelCadastrar feeds PermiteCadastrar, PermiteNova, which just mirrors it, and
                // PermiteSalvar while the selected return is unsaved.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteNova));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));

                Lorlaren_NotifyPropertyChanged(nameof(NovaCommand));
                Lorlaren_NotifyPropertyChanged(nameof(SalvarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCadastrar));
            }
        }
        /// <summary>
        /// Indica se o usuário pode alterar devoluções
        /// </summary>
        private bool NivelAlterar
        {
            get { return _NivelAlterar; }
            set
            {
                if (_NivelAlterar == value) return;
                _NivelAlterar = value;

                // NivelAlterar feeds PermiteSalvar only while the selected return has a positive
                // Id; see the choice made in PermiteSalvar.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));

                Lorlaren_NotifyPropertyChanged(nameof(AlterarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(SalvarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterar));
            }
        }
        /// <summary>
        /// Indica se o usuário pode excluir devoluções
        /// </summary>
        private bool NivelExcluir
        {
            get { return _NivelExcluir; }
            set
            {
                if (_NivelExcluir == value) return;
                _NivelExcluir = value;

                // Excluding is gated further in PermiteExcluir by IsPendente, so this level alone
                // does not enable the action.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));

                Lorlaren_NotifyPropertyChanged(nameof(ExcluirCommand));
                Lorlaren_NotifyPropertyChanged(nameof(NivelExcluir));
            }
        }
        /// <summary>
        /// Indica se o usuário pode cancelar devoluções
        /// </summary>
        private bool NivelCancelar
        {
            get { return _NivelCancelar; }
            set
            {
                if (_NivelCancelar == value) return;
                _NivelCancelar = value;

                // As with deleting, cancelling also needs a pending selected return through
                // IsPendente.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));

                Lorlaren_NotifyPropertyChanged(nameof(CancelarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(NivelCancelar));
            }
        }
        /// <summary>
        /// Indica se o usuário pode finalizar devoluções
        /// </summary>
        private bool NivelFinalizar
        {
            get { return _NivelFinalizar; }
            set
            {
                if (_NivelFinalizar == value) return;
                _NivelFinalizar = value;

                // Finalizing also needs the selected return to be pending; the level only removes
                // the permission barrier.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar));

                Lorlaren_NotifyPropertyChanged(nameof(FinalizarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(NivelFinalizar));
            }
        }
        /// <summary>
        /// Indica se o usuário pode imprimir devoluções
        /// </summary>
        private bool NivelImprimir
        {
            get { return _NivelImprimir; }
            set
            {
                if (_NivelImprimir == value) return;
                _NivelImprimir = value;

                // Only the PermiteImprimir flag is notified here; this view model exposes no
                // printing command of its own.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(NivelImprimir));
            }
        }
        /// <summary>
        /// Indica se o usuário pode alterar a observação de devoluções finalizadas
        /// </summary>
        private bool NivelAlterarObservacao
        {
            get { return _NivelAlterarObservacao; }
            set
            {
                if (_NivelAlterarObservacao == value) return;
                _NivelAlterarObservacao = value;

                // This level combines in PermiteAlterarObservacao with a finalized selected
                // return, the opposite status from the one editing needs.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarObservacao));

                Lorlaren_NotifyPropertyChanged(nameof(SalvarObservacaoCommand));
                Lorlaren_NotifyPropertyChanged(nameof(NivelAlterarObservacao));
            }
        }
        /// <summary>
        /// Indica se o usuário pode gerar nota fiscal de devoluções
        /// </summary>
        private bool NivelGerarDFe
        {
            get { return _NivelGerarDFe; }
            set
            {
                if (_NivelGerarDFe == value) return;
                _NivelGerarDFe = value;

                // Note issuing is allowed in PermiteGerarNotaFiscal only for a finalized return
                // that has no valid DFe yet.
                Lorlaren_NotifyPropertyChanged(nameof(PermiteGerarNotaFiscal));

                Lorlaren_NotifyPropertyChanged(nameof(GerarNotaFiscalCommand));
                Lorlaren_NotifyPropertyChanged(nameof(NivelGerarDFe));
            }
        }
        /// <summary>
        /// Indica se a tela está em edição de uma devolução
        /// </summary>
        public bool IsEditando
        {
            get { return _IsEditando; }
            set
            {
                if (_IsEditando == value) return;
                _IsEditando = value;

                // Almost every flag reads IsEditando or IsNotEditando, so entering or leaving edit
                // mode passes all of them and the item commands to the notifier.
                Lorlaren_NotifyPropertyChanged(nameof(IsNotEditando));

                Lorlaren_NotifyPropertyChanged(nameof(PermiteCadastrar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteNova));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteGerarNotaFiscal));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarObservacao));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteMexerItens));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteTrocarFornecedor));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelarItem));

                Lorlaren_NotifyPropertyChanged(nameof(BuscarEntradasCommand));
                Lorlaren_NotifyPropertyChanged(nameof(SalvarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(AlterarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ExcluirItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(IsEditando));
            }
        }
        /// <summary>
        /// Indica se a tela não está em edição
        /// </summary>
        public bool IsNotEditando { get { return !IsEditando; } }
        /// <summary>
        /// Indica se tem alguma devolução selecionada
        /// </summary>
        private bool IsSelecionada { get { return DevolucaoSelecionada?.Id > 0; } }
        /// <summary>
        /// Indica se a devolução selecionada está pendente
        /// </summary>
        private bool IsPendente { get { return IsSelecionada && DevolucaoSelecionada.IsPendente; } }
        /// <summary>
        /// Indica se pode cadastrar uma devoluçãoo
        /// </summary>
        public bool PermiteCadastrar { get { return NivelCadastrar && IsNotEditando && IsNotBusy; } }
        /// <summary>
        /// Indica se pode iniciar nova devoluçãoo
        /// </summary>
        public bool PermiteNova { get { return PermiteCadastrar; } }
        /// <summary>
        /// Indica se pode alterar a devoluçãoo selecionada
        /// </summary>
        public bool PermiteAlterar { get { return NivelAlterar && IsNotEditando && IsNotBusy && IsPendente; } }
        /// <summary>
        /// Indica se pode salvar a devoluçãoo
        /// </summary>
        public bool PermiteSalvar
        {
            get
            {
                // The level checked depends on whether the return is already saved. Example:
                // editing, not busy, Id 5 gives NivelAlterar; Id 0, or no selection at all (the
                // lifted comparison with null is false), gives NivelCadastrar.
                return (IsEditando && IsNotBusy) && (DevolucaoSelecionada?.Id > 0 ? NivelAlterar : NivelCadastrar);
            }
        }
        /// <summary>
        /// Indica se pode excluir a devoluçãoo selecionada
        /// </summary>
        public bool PermiteExcluir { get { return NivelExcluir && IsNotEditando && IsNotBusy && IsPendente; } }
        /// <summary>
        /// Indica se pode cancelar a devoluçãoo selecionada
        /// </summary>
        public bool PermiteCancelar { get { return NivelCancelar && IsNotEditando && IsNotBusy && IsPendente; } }
        /// <summary>
        /// Indica se pode finalizar a devoluçãoo selecionada
        /// </summary>
        public bool PermiteFinalizar { get { return NivelFinalizar && IsNotEditando && IsNotBusy && IsPendente; } }
        /// <summary>
        /// Indica se pode imprimir a devoluçãoo selecionada
        /// </summary>
        public bool PermiteImprimir { get { return NivelImprimir && IsNotEditando && IsNotBusy && IsSelecionada; } }
        /// <summary>
        /// Indica se pode gerar nota fiscal da devoluçãoo selecionada
        /// </summary>
        public bool PermiteGerarNotaFiscal { get { return NivelGerarDFe && IsNotEditando && IsNotBusy && IsSelecionada && DevolucaoSelecionada.IsFinalizado && !DevolucaoSelecionada.HasDfeValida; } }
        /// <summary>
        /// Indica se pode alterar a observação da devoluçãoo selecionada
        /// </summary>
        public bool PermiteAlterarObservacao { get { return NivelAlterarObservacao && IsNotEditando && IsNotBusy && IsSelecionada && DevolucaoSelecionada.IsFinalizado; } }
        /// <summary>
        /// Indica se pode lançar, alterar ou excluir itens
        /// </summary>
        public bool PermiteMexerItens { get { return IsEditando && IsNotBusy; } }
        /// <summary>
        /// Indica se a troca do fornecedor da devolução está liberada
        /// </summary>
        public bool PermiteTrocarFornecedor { get { return (IsEditando && IsNotBusy) && DevolucaoSelecionada?.Itens?.Any() != true; } }
        /// <summary>
        /// Indica se pode cancelar a edição de um item
        /// </summary>
        public bool PermiteCancelarItem { get { return IsEditando && IsNotBusy; } }

        #endregion

        #region Propriedades da devolução

        /// <summary>
        /// Starts null and is replaced with an empty list by the constructor, so Total and
        /// TotalValor read 0 until a search assigns results.
        /// </summary>
        private List<DevolucaoFornecedor> _Devolucoes = null;
        /// <summary>
        /// Lista de devoluções ao fornecedor a exibir
        /// </summary>
        public List<DevolucaoFornecedor> Devolucoes
        {
            get { return _Devolucoes; }
            set
            {
                // For List<T>, Equals compares references, so filling the same list instance and
                // assigning it again sends no notification; assign a new list to refresh totals.
                if (Equals(_Devolucoes, value)) return;
                _Devolucoes = value;

                // Total and TotalValor are computed from this list on each read, so they are
                // notified whenever the list is replaced.
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(TotalValor));
                Lorlaren_NotifyPropertyChanged(nameof(PesquisarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(Devolucoes));
            }
        }

        private DevolucaoFornecedor _DevolucaoSelecionada = null;
        /// <summary>
        /// Devolução ao fornecedor selecionada, sendo carregada ou em edição
        /// </summary>
        public DevolucaoFornecedor DevolucaoSelecionada
        {
            get { return _DevolucaoSelecionada; }
            set
            {
                if (Equals(_DevolucaoSelecionada, value)) return;
                _DevolucaoSelecionada = value;

                // Every flag that reads the selection's Id, status, DFe state or items, and every
                // command that acts on the selection, is notified when another return is assigned.
                Lorlaren_NotifyPropertyChanged(nameof(IsSelecionada));
                Lorlaren_NotifyPropertyChanged(nameof(IsPendente));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteExcluir));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteCancelar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteFinalizar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteImprimir));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteGerarNotaFiscal));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteAlterarObservacao));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteSalvar));
                Lorlaren_NotifyPropertyChanged(nameof(PermiteTrocarFornecedor));
                Lorlaren_NotifyPropertyChanged(nameof(TotalItens));

                Lorlaren_NotifyPropertyChanged(nameof(PesquisarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(AlterarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(CancelarEdicaoCommand));
                Lorlaren_NotifyPropertyChanged(nameof(SalvarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ExcluirCommand));
                Lorlaren_NotifyPropertyChanged(nameof(CancelarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(FinalizarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(GerarNotaFiscalCommand));
                Lorlaren_NotifyPropertyChanged(nameof(SalvarObservacaoCommand));
                Lorlaren_NotifyPropertyChanged(nameof(BuscarEntradasCommand));
                Lorlaren_NotifyPropertyChanged(nameof(SalvarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(AlterarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ExcluirItemCommand));

                Lorlaren_NotifyPropertyChanged(nameof(DevolucaoSelecionada));
            }
        }

        /// <summary>
        /// Form buffer for the item being entered or edited. For edits it is a copy of the list
        /// item, so changes reach the real item only when SalvarItemCommand copies the fields back.
        /// </summary>
        private DevolucaoFornecedorItem _ItemAlterando = null;
        /// <summary>
        /// Item que está sendo lançado ou sendo alterado
        /// </summary>
        public DevolucaoFornecedorItem ItemAlterando
        {
            get { return _ItemAlterando; }
            set
            {
                if (Equals(_ItemAlterando, value)) return;
                _ItemAlterando = value;

                Lorlaren_NotifyPropertyChanged(nameof(SalvarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ItemAlterando));
            }
        }

        /// <summary>
        /// Row chosen in the item grid; AlterarItemCommand and ExcluirItemCommand act on it and
        /// SalvarItemCommand clears it after saving.
        /// </summary>
        private DevolucaoFornecedorItem _ItemSelecionado = null;
        /// <summary>
        /// Item selecionado na lista de itens da grade
        /// </summary>
        public DevolucaoFornecedorItem ItemSelecionado
        {
            get { return _ItemSelecionado; }
            set
            {
                if (Equals(_ItemSelecionado, value)) return;
                _ItemSelecionado = value;

                Lorlaren_NotifyPropertyChanged(nameof(AlterarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ExcluirItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ItemSelecionado));
            }
        }

        /// <summary>
        /// Null means the buffer holds a new item. Otherwise it points at the actual list item
        /// being changed, which SalvarItemCommand checks is still in Itens before writing to it.
        /// </summary>
        private DevolucaoFornecedorItem _ItemEmEdicao = null;
        /// <summary>
        /// Item da lista sendo alterado na edição
        /// </summary>
        public DevolucaoFornecedorItem ItemEmEdicao
        {
            get { return _ItemEmEdicao; }
            private set
            {
                if (Equals(_ItemEmEdicao, value)) return;
                _ItemEmEdicao = value;

                Lorlaren_NotifyPropertyChanged(nameof(SalvarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ExcluirItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ItemEmEdicao));
            }
        }

        /// <summary>
        /// Product typed in the item entry area; BuscarEntradasCommand needs its Id to be positive
        /// before it queries the database.
        /// </summary>
        private Produto _ProdutoBusca = null;
        /// <summary>
        /// Produto que será devolvido, usado para buscar entradas
        /// </summary>
        public Produto ProdutoBusca
        {
            get { return _ProdutoBusca; }
            set
            {
                if (Equals(_ProdutoBusca, value)) return;
                _ProdutoBusca = value;

                Lorlaren_NotifyPropertyChanged(nameof(BuscarEntradasCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ProdutoBusca));
            }
        }

        /// <summary>
        /// Result of BuscarEntradasCommand; LancarEntrada is given one of its entries by the view.
        /// </summary>
        private List<DevolucaoFornecedorEntrada> _Entradas = null;
        /// <summary>
        /// Notas fiscais de entrada do produto com saldo disponível
        /// </summary>
        public List<DevolucaoFornecedorEntrada> Entradas
        {
            get { return _Entradas; }
            set
            {
                if (Equals(_Entradas, value)) return;
                _Entradas = value;

                Lorlaren_NotifyPropertyChanged(nameof(Entradas));
            }
        }

        /// <summary>
        /// Source entry of the item in the buffer. Its Saldo is the upper limit SalvarItemCommand
        /// enforces on the quantity, and its Emitente becomes the supplier of a return that has
        /// none yet.
        /// </summary>
        private DevolucaoFornecedorEntrada _EntradaItemEmEdicao = null;
        /// <summary>
        /// Entrada de origem do item sendo lançado
        /// </summary>
        private DevolucaoFornecedorEntrada EntradaItemEmEdicao
        {
            get { return _EntradaItemEmEdicao; }
            set
            {
                if (Equals(_EntradaItemEmEdicao, value)) return;
                _EntradaItemEmEdicao = value;

                Lorlaren_NotifyPropertyChanged(nameof(SalvarItemCommand));
                Lorlaren_NotifyPropertyChanged(nameof(EntradaItemEmEdicao));
            }
        }

        private string _ObservacaoAlteracao = null;
        /// <summary>
        /// Observação digitada para alteração após finalizada
        /// </summary>
        public string ObservacaoAlteracao
        {
            get { return _ObservacaoAlteracao; }
            set
            {
                // Ordinal comparison, so a change in letter case alone still counts as a new value
                // and is notified.
                if (string.Equals(_ObservacaoAlteracao, value, StringComparison.Ordinal)) return;
                _ObservacaoAlteracao = value;

                Lorlaren_NotifyPropertyChanged(nameof(SalvarObservacaoCommand));
                Lorlaren_NotifyPropertyChanged(nameof(ObservacaoAlteracao));
            }
        }

        /// <summary>
        /// Filled by FinalizarCommand with the purchase order that finalization returns, or left
        /// null when none is produced.
        /// </summary>
        private CompraPedido _PedidoGerado = null;
        /// <summary>
        /// Pedido de compra gerado pela finalização das trocas
        /// </summary>
        public CompraPedido PedidoGerado
        {
            get { return _PedidoGerado; }
            private set
            {
                if (Equals(_PedidoGerado, value)) return;
                _PedidoGerado = value;

                Lorlaren_NotifyPropertyChanged(nameof(FinalizarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(PedidoGerado));
            }
        }

        /// <summary>
        /// Filled by GerarNotaFiscalCommand after the DFe is created and committed; cleared at the
        /// start of each attempt.
        /// </summary>
        private Lorlaren.Core.Model.Dfe _DfeGerado = null;
        /// <summary>
        /// DFe de devolução gerada
        /// </summary>
        public Lorlaren.Core.Model.Dfe DfeGerado
        {
            get { return _DfeGerado; }
            private set
            {
                if (Equals(_DfeGerado, value)) return;
                _DfeGerado = value;

                Lorlaren_NotifyPropertyChanged(nameof(GerarNotaFiscalCommand));
                Lorlaren_NotifyPropertyChanged(nameof(DfeGerado));
            }
        }

        /// <summary>
        /// Quantidade de devoluções na lista
        /// </summary>
        public int Total { get { return Devolucoes?.Count ?? 0; } }
        /// <summary>
        /// Valor das devoluções na lista
        /// </summary>
        public decimal TotalValor { get { return Devolucoes?.Sum(x => x.Total) ?? 0; } }
        /// <summary>
        /// Quantidade de itens da devolução selecionada
        /// </summary>
        public int TotalItens { get { return DevolucaoSelecionada?.Itens?.Count ?? 0; } }

        #endregion

        #region Filtros da tela

        /// <summary>
        /// Like the other filters below, a change only notifies PesquisarCommand and the filter
        /// itself; nothing runs a search here.
        /// </summary>
        private Pessoa _FiltroFornecedor = null;
        public Pessoa FiltroFornecedor
        {
            get { return _FiltroFornecedor; }
            set
            {
                if (Equals(_FiltroFornecedor, value)) return;
                _FiltroFornecedor = value;

                Lorlaren_NotifyPropertyChanged(nameof(PesquisarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(FiltroFornecedor));
            }
        }

        private Core.Model.Produto _FiltroProduto = null;
        public Core.Model.Produto FiltroProduto
        {
            get { return _FiltroProduto; }
            set
            {
                if (Equals(_FiltroProduto, value)) return;
                _FiltroProduto = value;

                Lorlaren_NotifyPropertyChanged(nameof(PesquisarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(FiltroProduto));
            }
        }

        /// <summary>
        /// The default range covers the 30 days before the day the view model is built. Example:
        /// built on the 31st of a month, it starts on the 1st and ends at FiltroDataF, which
        /// defaults to that same day.
        /// </summary>
        private DateTime? _FiltroDataI = DateTime.Today.AddDays(-30);
        public DateTime? FiltroDataI
        {
            get { return _FiltroDataI; }
            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already empty date
                // sends no notification.
                if (Nullable.Equals(_FiltroDataI, value)) return;
                _FiltroDataI = value;

                Lorlaren_NotifyPropertyChanged(nameof(PesquisarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataI));
            }
        }

        private DateTime? _FiltroDataF = DateTime.Today;
        public DateTime? FiltroDataF
        {
            get { return _FiltroDataF; }
            set
            {
                if (Nullable.Equals(_FiltroDataF, value)) return;
                _FiltroDataF = value;

                Lorlaren_NotifyPropertyChanged(nameof(PesquisarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(FiltroDataF));
            }
        }

        /// <summary>
        /// Null status means no status was chosen.
        /// </summary>
        private StatusDevolucaoFornecedor? _FiltroStatus = null;
        public StatusDevolucaoFornecedor? FiltroStatus
        {
            get { return _FiltroStatus; }
            set
            {
                if (Nullable.Equals(_FiltroStatus, value)) return;
                _FiltroStatus = value;

                Lorlaren_NotifyPropertyChanged(nameof(PesquisarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(FiltroStatus));
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, unlike the other reference filters.
        /// </summary>
        private string _FiltroChaveAcesso = string.Empty;
        public string FiltroChaveAcesso
        {
            get { return _FiltroChaveAcesso; }
            set
            {
                if (string.Equals(_FiltroChaveAcesso, value, StringComparison.Ordinal)) return;
                _FiltroChaveAcesso = value;

                Lorlaren_NotifyPropertyChanged(nameof(PesquisarCommand));
                Lorlaren_NotifyPropertyChanged(nameof(FiltroChaveAcesso));
            }
        }

        #endregion

        /// <summary>
        /// Inicializa as propriedades da tela de devoluções ao fornecedor
        /// </summary>
        public DevolucaoFornecedor_ViewModel()
        {
            // Carrega as permissões de acesso
            NivelVisualizar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivDevolucaoFornecedorVisualizar);
            // Each level is read once from Business.Sessao.Current; a later change in the session
            // does not update this view model.
            NivelCadastrar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivDevolucaoFornecedorCadastrar);
            NivelAlterar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivDevolucaoFornecedorAlterar);
            NivelExcluir = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivDevolucaoFornecedorExcluir);
            NivelCancelar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivDevolucaoFornecedorCancelar);
            NivelFinalizar = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivDevolucaoFornecedorFinalizar);
            NivelImprimir = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivDevolucaoFornecedorImprimir);
            NivelAlterarObservacao = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivDevolucaoFornecedorAlterarObservacaoFinalizada);
            // DFe generation uses the general permission for issuing outgoing DFe rather than a
            // level specific to supplier returns.
            NivelGerarDFe = Business.Sessao.Current.PermiteAcesso(Business.NivelAcessoBll.NivDfeSaidaEmitir);

            // Starts with an empty list and a blank, unsaved return (from NovaDevolucao), out of
            // edit mode, so the totals read zero and PermiteSalvar would check NivelCadastrar.
            Devolucoes = new List<DevolucaoFornecedor>();
            DevolucaoSelecionada = NovaDevolucao();
            // The item buffer, entry list and product search start as blank objects rather than
            // null, so their properties can be read and bound at once.
            ItemAlterando = new DevolucaoFornecedorItem();
            Entradas = new List<DevolucaoFornecedorEntrada>();
            ProdutoBusca = new Core.Model.Produto();
        }

        /// <summary>
        /// Atualiza o status de todos os comandos
        /// </summary>
        public void CanExecuteAllCommands()
        {
            // The names are literal strings and must match the property names exactly. The command
            // properties themselves are not in this list.
            Lorlaren_NotifyPropertyChanged("IsEditando");
            Lorlaren_NotifyPropertyChanged("IsNotEditando");

            Lorlaren_NotifyPropertyChanged("PermiteCadastrar");
            Lorlaren_NotifyPropertyChanged("PermiteAlterar");
            Lorlaren_NotifyPropertyChanged("PermiteSalvar");
            Lorlaren_NotifyPropertyChanged("PermiteExcluir");
            Lorlaren_NotifyPropertyChanged("PermiteCancelar");
            Lorlaren_NotifyPropertyChanged("PermiteFinalizar");
            Lorlaren_NotifyPropertyChanged("PermiteImprimir");
            Lorlaren_NotifyPropertyChanged("PermiteGerarNotaFiscal");
            Lorlaren_NotifyPropertyChanged("PermiteAlterarObservacao");
            Lorlaren_NotifyPropertyChanged("PermiteMexerItens");
            Lorlaren_NotifyPropertyChanged("PermiteTrocarFornecedor");
            Lorlaren_NotifyPropertyChanged("PermiteCancelarItem");

            Lorlaren_NotifyPropertyChanged("PermiteNova");

            // Totals and the selection are included because commands replace the list and the
            // selected return.
            Lorlaren_NotifyPropertyChanged("Total");
            Lorlaren_NotifyPropertyChanged("TotalValor");
            Lorlaren_NotifyPropertyChanged("TotalItens");
            Lorlaren_NotifyPropertyChanged("DevolucaoSelecionada");
        }

        /// <summary>
        /// Executa uma ação de forma assíncrona e aguardando
        /// </summary>
        /// <param name="comando">Comando executado</param>
        /// <param name="textoAguardar">Texto de aguarde durante o carregamento</param>
        /// <param name="acao">Método que vai ser executado</param>
        private async void ExecutarAsync(ICommand comando, string textoAguardar, Action acao)
        {
            // Se tem uma requisição em andamento, sai
            if (IsBusy) return;

            // Coloda em loading
            IsBusy = true;

            // The method is async void: callers get no task to wait on, and the action runs on a
            // thread pool thread through Task.Run, so acao and every setter it calls run off the
            // caller's thread. IsBusy is checked and set on the caller's thread before the task
            // starts, so a second call made while one is running returns at the first check.
            await Task.Run(() =>
            {
                // Trava a tela enquanto carrega
                try
                {
                    // Informa que está carregando
                    TextoAguardar = textoAguardar;
                    // The notification lets every Permite flag that reads IsNotBusy show the busy
                    // state while the action runs.
                    CanExecuteAllCommands();

                    // Envia o comando que está sendo executado no evento para o programador tratar antes de executar
                    ComandoExecutado = comando;
                    // Handlers of the before event can read ComandoExecutado and set
                    // ComandoCancelado. A return here skips the action and leaves Sucesso
                    // untouched, but the finally block still clears IsBusy and raises the after
                    // event.
                    AntesExecutarComandoRaise(this, new EventArgs());
                    if (ComandoCancelado) return;

                    // Executa o método
                    acao();

                    // Indica que deu certo
                    Sucesso = true;
                }
                catch (Exception ex)
                {
                    // Sinaliza o erro
                    RespostaComando = ex.Message;
                    // The exception is logged and not rethrown; the view receives only its Message
                    // through RespostaComando. This is why the command actions report validation
                    // errors by throwing ArgumentException.
                    Tools.Funcoes.GravarLog(ex);
                }
                finally
                {
                    // Libera a tela
                    IsBusy = false;
                    // Runs in every case, success, error or cancellation, so the screen is never
                    // left locked after the action ends.
                    CanExecuteAllCommands();

                    // Chama o comando para que se o programador queira ele possa personalizar após realizar o procedimento
                    DepoisExecutarComandoRaise(this, new EventArgs());
                }
            });
        }

        /// <summary>
        /// Executa uma ação de forma síncrona
        /// </summary>
        /// <param name="comando">Comando executado</param>
        /// <param name="acao">Método que vai ser executado</param>
        private void Executar(ICommand comando, Action acao)
        {
            // Synchronous version used by most item commands: it runs on the caller's thread, does
            // not check or set IsBusy, and raises no before event, but it does reset
            // ComandoCancelado and Sucesso first.
            try
            {
                ComandoExecutado = comando;
                ComandoCancelado = false;
                Sucesso = false;

                acao();
                Sucesso = true;
            }
            catch (Exception ex)
            {
                // Sinaliza o erro
                RespostaComando = ex.Message;
                Tools.Funcoes.GravarLog(ex);
            }
            finally
            {
                // ItemAlterando and ItemSelecionado are notified even after an error, because the
                // item actions replace or mutate them before they can fail.
                Lorlaren_NotifyPropertyChanged("ItemAlterando");
                Lorlaren_NotifyPropertyChanged("ItemSelecionado");

                // Libera os comandos novamente
                CanExecuteAllCommands();

                // Chama o comando para que se o programador queira ele possa personalizar após realizar o procedimento
                DepoisExecutarComandoRaise(this, new EventArgs());
            }
        }

        #region Comandos

        #region Operações dos comandos

        /// <summary>
        /// Cria uma nova devolução ao fornecedor em branco
        /// </summary>
        private DevolucaoFornecedor NovaDevolucao()
        {
            // Blank return for the current company and user. Its Id is left at the model's
            // default, and SalvarCommand treats an Id of 0 as a new record. Fornecedor is a blank
            // Pessoa; SalvarItemCommand replaces it with the first entry's emitente while its Id
            // is not positive.
            return new DevolucaoFornecedor
            {
                IdEmpresa = Business.Sessao.Current.Acesso.Empresa.Id,
                Usuario = Business.Sessao.Current.Acesso.Usuario,
                Fornecedor = new Pessoa(),
            };
        }

        /// <summary>
        /// Valida se tem uma devolução selecionada
        /// </summary>
        private void ValidarSelecionada()
        {
            // The lifted comparison is false for a null selection and for an Id of 0 or less, so
            // all of these throw. The message reaches the user through RespostaComando.
            if (!(DevolucaoSelecionada?.Id > 0))
                throw new ArgumentException("Selecione uma devolução ao fornecedor para continuar");
        }

        #endregion

        private ICommand _PesquisarCommand;
        public ICommand PesquisarCommand
        {
            get
            {
                // Each command is created lazily on first read and reused after that. The backing
                // field is passed to ExecutarAsync, and the lambda only runs on execution, by
                // which time the field has been assigned.
                return _PesquisarCommand ?? (_PesquisarCommand = new Tools.CommandHandler(() =>
                {
                    // Pesquisar is given as the action, so it runs on the worker task under the
                    // busy guard.
                    ExecutarAsync(_PesquisarCommand, "Aguarde, pesquisando...", Pesquisar);
                }));
            }
        }

        private ICommand _CarregarCommand;
        public ICommand CarregarCommand
        {
            get
            {
                // Takes an optional parameter. Example: a parameter of "42" becomes 42 through
                // Convert.ToInt64; null with a selected return of Id 7 reloads 7; null with no
                // saved selection gives 0, which is rejected.
                return _CarregarCommand ?? (_CarregarCommand = new Tools.CommandHandler(id =>
                {
                    ExecutarAsync(_CarregarCommand, "Aguarde, carregando...", () =>
                    {
                        var idSelecionada = id == null ? DevolucaoSelecionada?.Id ?? 0 : Convert.ToInt64(id);
                        if (idSelecionada <= 0) throw new ArgumentException("Informe a devolução ao fornecedor a carregar");

                        DevolucaoFornecedor devolucao;
                        // The connection is disposed before any view model state changes, so the
                        // view model does not hold it.
                        using (var cnx = new Conexao())
                        {
                            devolucao = new DevolucaoFornecedorDal(cnx).Carregar(idSelecionada, CargaBusca.Completa);
                        }

                        // The throw expression rejects a null result from the Dal. The Id is
                        // formatted with N0, which adds group separators per the current culture.
                        DevolucaoSelecionada = devolucao ?? throw new ArgumentException($"Devolução ao fornecedor {idSelecionada:N0} não localizada no banco de dados");
                        // After loading, the screen is in view mode with an empty item entry area,
                        // so nothing from a previous edit carries over.
                        IsEditando = false;
                        LimparLancamento();
                    });
                }));
            }
        }

        private ICommand _NovaCommand;
        public ICommand NovaCommand
        {
            get
            {
                return _NovaCommand ?? (_NovaCommand = new Tools.CommandHandler(() =>
                {
                    // Uses the synchronous Executar because no database call is made. The level is
                    // checked again here because the command can be invoked without consulting
                    // PermiteNova.
                    Executar(_NovaCommand, () =>
                    {
                        if (!NivelCadastrar) throw new ArgumentException("Usuário sem permissão para cadastrar devolução ao fornecedor");

                        // The blank return replaces the selection before the item entry area is
                        // cleared and edit mode is entered.
                        DevolucaoSelecionada = NovaDevolucao();
                        LimparLancamento();
                        IsEditando = true;
                    });
                }));
            }
        }

        private ICommand _AlterarCommand;
        public ICommand AlterarCommand
        {
            get
            {
                return _AlterarCommand ?? (_AlterarCommand = new Tools.CommandHandler(() =>
                {
                    ExecutarAsync(_AlterarCommand, "Aguarde, carregando...", () =>
                    {
                        // The level is checked inside the action because the command does not
                        // consult PermiteAlterar.
                        if (!NivelAlterar) throw new ArgumentException("Usuário sem permissão para alterar devolução ao fornecedor");
                        ValidarSelecionada();

                        DevolucaoFornecedor devolucao;
                        using (var cnx = new Conexao())
                        {
                            // The return is reloaded in full instead of editing the instance from
                            // the list, so edits start from the current database copy with its
                            // items.
                            devolucao = new DevolucaoFornecedorDal(cnx).Carregar(DevolucaoSelecionada.Id, CargaBusca.Completa);
                        }

                        if (devolucao == null)
                            throw new ArgumentException("Devolução ao fornecedor não localizada no banco de dados");
                        // The status is checked on the fresh copy, so a return finalized or
                        // cancelled elsewhere since it was listed is refused. The message uses the
                        // enum's description in lower case.
                        if (!devolucao.IsPendente)
                            throw new ArgumentException("A devolução está " + Tools.Funcoes.GetEnumDescription(devolucao.Status).ToLower() + " e não pode ser alterada");

                        DevolucaoSelecionada = devolucao;
                        LimparLancamento();
                        IsEditando = true;
                    });
                }));
            }
        }

        private ICommand _CancelarEdicaoCommand;
        public ICommand CancelarEdicaoCommand
        {
            get
            {
                return _CancelarEdicaoCommand ?? (_CancelarEdicaoCommand = new Tools.CommandHandler(() =>
                {
                    ExecutarAsync(_CancelarEdicaoCommand, "Aguarde...", () =>
                    {
                        // Discards the in-memory changes. A saved return is reloaded from the
                        // database; an unsaved one (Id 0) or one that is no longer found becomes a
                        // new blank return.
                        DevolucaoFornecedor original = null;

                        if (DevolucaoSelecionada?.Id > 0)
                        {
                            using (var cnx = new Conexao())
                            {
                                original = new DevolucaoFornecedorDal(cnx).Carregar(DevolucaoSelecionada.Id, CargaBusca.Completa);
                            }
                        }

                        DevolucaoSelecionada = original ?? NovaDevolucao();
                        LimparLancamento();
                        // Edit mode is left only after the selection has been replaced, so no
                        // flags are computed against the discarded edits.
                        IsEditando = false;
                    });
                }));
            }
        }

        /// <summary>
        /// Carrega os itens da devolução selecionada
        /// </summary>
        public void CarregarItensSelecionada()
        {
            // Runs directly on the caller's thread, outside Executar, so any exception propagates
            // to the caller. Itens.Any() is called without a null check, so a saved selection must
            // have a non-null Itens collection; it is only filled when it is empty.
            if (!(DevolucaoSelecionada?.Id > 0) ||
                DevolucaoSelecionada.Itens.Any()) return;

            using (var cnx = new Conexao())
            {
                // The simple load level is used here, unlike the full load used by the commands
                // that load a single return.
                DevolucaoSelecionada.Itens = new DevolucaoFornecedorItemDal(cnx).Listar(DevolucaoSelecionada, null, CargaBusca.Simples);
            }

            // Only TotalItens is notified; other flags that read the items, such as
            // PermiteTrocarFornecedor, are not.
            Lorlaren_NotifyPropertyChanged("TotalItens");
        }

        private ICommand _SalvarCommand;
        public ICommand SalvarCommand
        {
            get
            {
                return _SalvarCommand ?? (_SalvarCommand = new Tools.CommandHandler(() =>
                {
                    ExecutarAsync(_SalvarCommand, "Aguarde, salvando...", () =>
                    {
                        // Only an Id of exactly 0 counts as new; the level checks below match the
                        // choice made in PermiteSalvar.
                        var novo = DevolucaoSelecionada.Id == 0;
                        if (novo && !NivelCadastrar)
                            throw new ArgumentException("Usuário sem permissão para cadastrar devolução ao fornecedor");
                        if (!novo && !NivelAlterar)
                            throw new ArgumentException("Usuário sem permissão para alterar devolução ao fornecedor");

                        if (novo)
                        {
                            // The user and timestamp are stamped only on creation, so an update
                            // keeps the original author and date.
                            DevolucaoSelecionada.Usuario = Business.Sessao.Current.Acesso.Usuario;
                            DevolucaoSelecionada.DataHora = DateTimeOffset.Now;
                        }

                        // Para restaurar caso ocorra erro no banco
                        var idOriginal = DevolucaoSelecionada.Id;
                        // Snapshot of the header Id and of each item's Id, keyed by item instance.
                        // Example: items A (Id 0) and B (Id 12) give {A: 0, B: 12}. Itens must be
                        // non-null, and the same instance appearing twice makes ToDictionary throw
                        // before anything is saved.
                        var iOriginais = DevolucaoSelecionada.Itens.ToDictionary(x => x, x => x.Id);

                        try
                        {
                            using (var cnx = new Conexao())
                            {
                                // Salvar runs inside a transaction that is committed only if it
                                // returns without error.
                                cnx.StartTransaction();
                                Business.DevolucaoFornecedorBll.Salvar(DevolucaoSelecionada, cnx);
                                cnx.Commit();
                            }
                        }
                        catch
                        {
                            // On any failure the Ids are put back, so A returns to 0 and the next
                            // attempt treats it as a new row again rather than as a row that was
                            // rolled back.
                            DevolucaoSelecionada.Id = idOriginal;
                            foreach (var i in iOriginais)
                            {
                                i.Key.Id = i.Value;
                            }

                            // The rethrow hands the error to ExecutarAsync, which shows its
                            // message. IsEditando stays true, so the user can correct the data and
                            // save again.
                            throw;
                        }

                        // Edit mode ends only after the commit. The message shows the Id of the
                        // saved return, which may be newly assigned.
                        IsEditando = false;
                        RespostaComando = string.Format("Devolução ao fornecedor {0:N0} salva com sucesso!", DevolucaoSelecionada.Id);
                    });
                }));
            }
        }

        private ICommand _ExcluirCommand;
        public ICommand ExcluirCommand
        {
            get
            {
                return _ExcluirCommand ?? (_ExcluirCommand = new Tools.CommandHandler(() =>
                {
                    ExecutarAsync(_ExcluirCommand, "Aguarde, excluindo...", () =>
                    {
                        // The level and selection checks run inside the action, before any
                        // database call is made.
                        if (!NivelExcluir) throw new ArgumentException("Usuário sem permissão para excluir devolução ao fornecedor");
                        ValidarSelecionada();

                        using (var cnx = new Conexao())
                        {
                            cnx.StartTransaction();
                            Business.DevolucaoFornecedorBll.Excluir(DevolucaoSelecionada.Id, cnx);
                            cnx.Commit();
                        }

                        RespostaComando = "Devolução ao fornecedor excluída com sucesso!";
                        // After a committed delete the selection becomes a new blank return. The
                        // Devolucoes list is not changed here, so it still lists the deleted row
                        // until the next search.
                        DevolucaoSelecionada = NovaDevolucao();
                    });
                }));
            }
        }

        private ICommand _CancelarCommand;
        public ICommand CancelarCommand
        {
            get
            {
                return _CancelarCommand ?? (_CancelarCommand = new Tools.CommandHandler(() =>
                {
                    ExecutarAsync(_CancelarCommand, "Aguarde, cancelando...", () =>
                    {
                        // The cancellation is recorded through Business.DevolucaoFornecedorBll in
                        // its own committed transaction.
                        if (!NivelCancelar) throw new ArgumentException("Usuário sem permissão para cancelar devolução ao fornecedor");
                        ValidarSelecionada();

                        using (var cnx = new Conexao())
                        {
                            cnx.StartTransaction();
                            Business.DevolucaoFornecedorBll.Cancelar(DevolucaoSelecionada.Id, cnx);
                            cnx.Commit();
                        }

                        RespostaComando = "Devolução ao fornecedor cancelada!";
                    });
                }));
            }
        }

        private ICommand _FinalizarCommand;
        public ICommand FinalizarCommand
        {
            get
            {
                return _FinalizarCommand ?? (_FinalizarCommand = new Tools.CommandHandler(() =>
                {
                    ExecutarAsync(_FinalizarCommand, "Aguarde, finalizando...", () =>
                    {
                        if (!NivelFinalizar) throw new ArgumentException("Usuário sem permissão para finalizar devolução ao fornecedor");
                        ValidarSelecionada();

                        // Cleared before the call so that a failed finalization does not leave the
                        // previous run's order on display.
                        PedidoGerado = null;

                        using (var cnx = new Conexao())
                        {
                            cnx.StartTransaction();
                            PedidoGerado = Business.DevolucaoFornecedorBll.Finalizar(DevolucaoSelecionada.Id, cnx);
                            cnx.Commit();
                        }

                        // D3 pads the company to three digits and N0 groups the Id. Example:
                        // IdEmpresa 1 and Id 1500 show as 001/1,500 under a culture that uses
                        // commas.
                        RespostaComando = PedidoGerado == null ?
                            "Devolução ao fornecedor finalizada!" :
                            $"Devolução ao fornecedor finalizada! Os itens de troca geraram o pedido de compra {PedidoGerado.IdEmpresa:D3}/{PedidoGerado.Id:N0}.";
                    });
                }));
            }
        }

        private ICommand _GerarNotaFiscalCommand;
        public ICommand GerarNotaFiscalCommand
        {
            get
            {
                return _GerarNotaFiscalCommand ?? (_GerarNotaFiscalCommand = new Tools.CommandHandler(() =>
                {
                    ExecutarAsync(_GerarNotaFiscalCommand, "Aguarde, gerando a nota fiscal...", () =>
                    {
                        if (!NivelGerarDFe) throw new ArgumentException("Usuário sem permissão para gerar nota fiscal");
                        ValidarSelecionada();

                        // Cleared first for the same reason as PedidoGerado: a failure leaves null
                        // instead of a stale note.
                        DfeGerado = null;

                        using (var cnx = new Conexao())
                        {
                            cnx.StartTransaction();
                            DfeGerado = Business.DfeBll.Novo(DevolucaoSelecionada, cnx, true);
                            cnx.Commit();
                        }

                        // DfeGerado is non-null here only if DfeBll.Novo returned a value; the
                        // message reads its number and series.
                        RespostaComando = $"Nota fiscal de devolução gerada. Número {DfeGerado.Numero:N0}, série {DfeGerado.Serie}.";
                    });
                }));
            }
        }

        private ICommand _SalvarObservacaoCommand;
        public ICommand SalvarObservacaoCommand
        {
            get
            {
                return _SalvarObservacaoCommand ?? (_SalvarObservacaoCommand = new Tools.CommandHandler(() =>
                {
                    ExecutarAsync(_SalvarObservacaoCommand, "Aguarde, salvando a observação...", () =>
                    {
                        if (!NivelAlterarObservacao) throw new ArgumentException("Usuário sem permissão para alterar a observação de devolução finalizada");
                        ValidarSelecionada();

                        using (var cnx = new Conexao())
                        {
                            cnx.StartTransaction();
                            // The raw text is sent to the business layer; the trimming below
                            // affects only the in-memory copy.
                            Business.DevolucaoFornecedorBll.AlterarObservacaoFinalizada(DevolucaoSelecionada.Id, ObservacaoAlteracao, cnx);
                            cnx.Commit();
                        }

                        // The copy on screen is updated without reloading. Text accepted by
                        // Tools.Funcoes.IsNotNull is trimmed, and anything else becomes null.
                        DevolucaoSelecionada.Observacao = Tools.Funcoes.IsNotNull(ObservacaoAlteracao) ? ObservacaoAlteracao.Trim() : null;
                        RespostaComando = "Observação alterada com sucesso!";
                    });
                }));
            }
        }

        private ICommand _BuscarEntradasCommand;
        public ICommand BuscarEntradasCommand
        {
            get
            {
                return _BuscarEntradasCommand ?? (_BuscarEntradasCommand = new Tools.CommandHandler(() =>
                {
                    ExecutarAsync(_BuscarEntradasCommand, "Aguarde, procurando as notas de entrada...", () =>
                    {
                        // Entries are searched only while a return is being edited and a product
                        // with a positive Id is chosen.
                        if (!IsEditando) throw new ArgumentException("A devolução precisa estar em edição para lançar itens");
                        if (!(ProdutoBusca?.Id > 0)) throw new ArgumentException("Informe o produto que vai ser devolvido");

                        // Entradas is cleared before the query, so a failed or empty search leaves
                        // no stale list from an earlier product.
                        Entradas = new List<DevolucaoFornecedorEntrada>();

                        List<DevolucaoFornecedorEntrada> entradas;
                        using (var cnx = new Conexao())
                        {
                            // The selected return is passed along with the product, so the
                            // business layer can take it into account; the result must be non-null
                            // for the check below.
                            entradas = Business.DevolucaoFornecedorBll.ListarEntradas(DevolucaoSelecionada, ProdutoBusca, cnx);
                        }

                        // An empty result is reported as an error naming the product and, when the
                        // return already has a supplier, that supplier's RazaoSocial.
                        if (!entradas.Any())
                            throw new ArgumentException($"Nenhuma NF-e de entrada com saldo do produto {ProdutoBusca.Nome}" +
                                $"{(DevolucaoSelecionada.Fornecedor?.Id > 0 ? " do fornecedor " + DevolucaoSelecionada.Fornecedor.RazaoSocial : string.Empty)} nesta empresa");

                        Entradas = entradas;
                    });
                }));
            }
        }

        /// <summary>
        /// Lança nos itens a entrada escolhida na lista de origens
        /// </summary>
        /// <param name="entrada">Entrada escolhida</param>
        public string LancarEntrada(DevolucaoFornecedorEntrada entrada)
        {
            // Reports problems by returning a message instead of throwing, since it is called
            // directly and not through Executar. An empty string means the entry was taken or
            // there was nothing to take.
            if (entrada == null) return string.Empty;

            if (!IsEditando) return "A devolução precisa estar em edição para lançar itens";
            if (!entrada.HasSaldo) return $"A NF-e {entrada.Numero:N0} já foi devolvida por inteiro para este produto";
            // The supplier is compared only when the return already has one, so the first entry
            // chosen may come from any emitente.
            if (DevolucaoSelecionada.Fornecedor?.Id > 0 && entrada.Emitente.Id != DevolucaoSelecionada.Fornecedor.Id)
                return $"A NF-e {entrada.Numero:N0} é de {entrada.Emitente.RazaoSocial}, que não é o fornecedor da devolução";

            // ItemEmEdicao is set to null so that SalvarItemCommand treats the buffer as a new
            // item bound to this entry.
            EntradaItemEmEdicao = entrada;
            ItemEmEdicao = null;
            // The quantity starts at 1, capped by the balance: saldo 5 gives 1 and saldo 0.25
            // gives 0.25. The unit value passes through Tools.Funcoes.Arredondar with 4, the
            // source line is a DfeItem holding only its Id, and the type starts as
            // DevolucaoFinanceira.
            ItemAlterando = new DevolucaoFornecedorItem
            {
                DevolucaoFornecedor = DevolucaoSelecionada,
                Produto = entrada.Produto,
                DfeItemEntrada = new DfeItem { Id = entrada.IdDfeItem },
                ChaveAcesso = entrada.ChaveAcesso,
                Quantidade = Math.Min(1, entrada.Saldo),
                ValorUnitario = Tools.Funcoes.Arredondar(entrada.ValorUnitario, 4),
                Tipo = TipoItemDevolucaoFornecedor.DevolucaoFinanceira,
            };
            // Because this method bypasses Executar, it notifies the buffer and refreshes all
            // flags itself.
            Lorlaren_NotifyPropertyChanged("ItemAlterando");
            CanExecuteAllCommands();
            return string.Empty;
        }

        private ICommand _SalvarItemCommand;
        public ICommand SalvarItemCommand
        {
            get
            {
                return _SalvarItemCommand ?? (_SalvarItemCommand = new Tools.CommandHandler(() =>
                {
                    Executar(_SalvarItemCommand, () =>
                    {
                        if (!IsEditando) throw new ArgumentException("A devolução precisa estar em edição para mexer nos itens");

                        // A null ItemEmEdicao selects the new-item path; this one flag decides
                        // both the merge below and the reset of the search at the end.
                        var novoItem = ItemEmEdicao == null;
                        // A new item must come from LancarEntrada, which is what sets
                        // DfeItemEntrada with a positive Id.
                        if (novoItem && !(ItemAlterando.DfeItemEntrada?.Id > 0))
                            throw new ArgumentException("Informe o produto e escolha a nota de entrada para lançar");
                        // An edit is accepted only if the item being changed is still in the list,
                        // for example not removed by ExcluirItemCommand in the meantime.
                        if (!novoItem && DevolucaoSelecionada.Itens?.Contains(ItemEmEdicao) != true)
                            throw new ArgumentException("Selecione um item lançado para alterar");
                        if (ItemAlterando.Quantidade <= 0) throw new ArgumentException("Informe a quantidade a devolver");
                        if (ItemAlterando.ValorUnitario <= 0) throw new ArgumentException("Informe o valor unitário");
                        // The balance limit applies only when a source entry is known; for edits
                        // it comes from CarregarEntrada. Example: Saldo 3 and Quantidade 4 is
                        // rejected, and the message shows the balance with four decimals.
                        if (EntradaItemEmEdicao != null && ItemAlterando.Quantidade > EntradaItemEmEdicao.Saldo)
                            throw new ArgumentException($"A quantidade é maior que o saldo da NF-e {EntradaItemEmEdicao.Numero:N0} ({EntradaItemEmEdicao.Saldo:N4})");

                        // A copy of the list is built and assigned back at the end, so Itens
                        // receives a new instance instead of being mutated in place.
                        var novaLista = DevolucaoSelecionada.Itens?.ToList() ?? new List<DevolucaoFornecedorItem>();

                        if (novoItem)
                        {
                            // Se já tem um item com a mesma origem e o mesmo destino, soma
                            var itemExistente = novaLista.FirstOrDefault(x =>
                                x.DfeItemEntrada?.Id == ItemAlterando.DfeItemEntrada.Id &&
                                x.Tipo == ItemAlterando.Tipo &&
                                x.ValorUnitario == ItemAlterando.ValorUnitario);

                            if (itemExistente != null)
                                itemExistente.Quantidade += ItemAlterando.Quantidade;
                            else
                                novaLista.Add(ItemAlterando);

                            // Se a devolução ainda não tem fornecedor, assume o do lançamento
                            if (!(DevolucaoSelecionada.Fornecedor?.Id > 0))
                                DevolucaoSelecionada.Fornecedor = EntradaItemEmEdicao.Emitente;

                            RespostaComando = "Item lançado!";
                        }
                        else
                        {
                            // Only quantity, unit value and type are copied back; the product,
                            // source line and access key of an existing item stay as they were.
                            ItemEmEdicao.Quantidade = ItemAlterando.Quantidade;
                            ItemEmEdicao.ValorUnitario = ItemAlterando.ValorUnitario;
                            ItemEmEdicao.Tipo = ItemAlterando.Tipo;

                            RespostaComando = "Item alterado!";
                        }

                        // Assigned in both paths: for a new item it brings in the added row, and
                        // for an edit it stores the same items in a fresh list.
                        DevolucaoSelecionada.Itens = novaLista;

                        // The item form is reset and the grid selection cleared, so the next save
                        // starts as a new item.
                        LimparItemEmEdicao();
                        ItemSelecionado = null;

                        // The product search and entry list are reset only after a new item; after
                        // an edit they are left as they were.
                        if (novoItem)
                        {
                            ProdutoBusca = new Core.Model.Produto();
                            Entradas = new List<DevolucaoFornecedorEntrada>();
                        }
                    });
                }));
            }
        }

        private ICommand _AlterarItemCommand;
        public ICommand AlterarItemCommand
        {
            get
            {
                return _AlterarItemCommand ?? (_AlterarItemCommand = new Tools.CommandHandler(() =>
                {
                    Executar(_AlterarItemCommand, () =>
                    {
                        if (!IsEditando) throw new ArgumentException("A devolução precisa estar em edição para mexer nos itens");
                        if (ItemSelecionado == null) throw new ArgumentException("Selecione um item para alterar");

                        // Repopula a nota de origem para exibir o saldo e o limite na edição
                        using (var cnx = new Conexao())
                        {
                            // The entry is read again from the database so that the balance limit
                            // in SalvarItemCommand applies to the item being edited. This runs on
                            // the caller's thread because the command uses Executar.
                            EntradaItemEmEdicao = Business.DevolucaoFornecedorBll.CarregarEntrada(DevolucaoSelecionada, ItemSelecionado, cnx);
                        }

                        // The copy constructor gives the form its own object, so typing does not
                        // change the row in the grid until the edit is saved.
                        ItemAlterando = new DevolucaoFornecedorItem(ItemSelecionado);
                        // ItemEmEdicao keeps the real instance, which SalvarItemCommand looks up
                        // in Itens and writes the copied fields into.
                        ItemEmEdicao = ItemSelecionado;
                    });
                }));
            }
        }

        private ICommand _CancelarItemCommand;
        public ICommand CancelarItemCommand
        {
            get
            {
                return _CancelarItemCommand ?? (_CancelarItemCommand = new Tools.CommandHandler(() =>
                {
                    Executar(_CancelarItemCommand, () =>
                    {
                        // Only the item form is discarded; the grid selection, product search and
                        // entries are left untouched.
                        LimparItemEmEdicao();
                    });
                }));
            }
        }

        private ICommand _ExcluirItemCommand;
        public ICommand ExcluirItemCommand
        {
            get
            {
                return _ExcluirItemCommand ?? (_ExcluirItemCommand = new Tools.CommandHandler(() =>
                {
                    Executar(_ExcluirItemCommand, () =>
                    {
                        if (!IsEditando) throw new ArgumentException("A devolução precisa estar em edição para mexer nos itens");
                        if (ItemSelecionado == null) throw new ArgumentException("Selecione um item para excluir");

                        // Remove takes out the first element equal to ItemSelecionado and does
                        // nothing if it is absent; a new list instance is then assigned to Itens.
                        var novaLista = DevolucaoSelecionada.Itens.ToList();
                        novaLista.Remove(ItemSelecionado);
                        DevolucaoSelecionada.Itens = novaLista;

                        // If the removed row was the one being edited, the form is cleared so it
                        // does not keep showing an item that is no longer in the list.
                        if (ItemEmEdicao == ItemSelecionado)
                            LimparItemEmEdicao();

                        ItemSelecionado = null;
                        RespostaComando = "Item removido!";
                    });
                }));
            }
        }

        #endregion

        /// <summary>
        /// Limpa os campos de edição de um item
        /// </summary>
        private void LimparItemEmEdicao()
        {
            // A blank buffer with no ItemEmEdicao and no source entry makes the next save take the
            // new-item path with no balance limit until LancarEntrada runs.
            ItemAlterando = new DevolucaoFornecedorItem();
            ItemEmEdicao = null;
            EntradaItemEmEdicao = null;
        }

        /// <summary>
        /// Limpa o lançamento na tela
        /// </summary>
        private void LimparLancamento()
        {
            // Clears the item form first, then also the product search and the entry list; it is
            // used whenever the selected return is replaced.
            LimparItemEmEdicao();
            ProdutoBusca = new Core.Model.Produto();
            Entradas = new List<DevolucaoFornecedorEntrada>();
        }
    }
}
