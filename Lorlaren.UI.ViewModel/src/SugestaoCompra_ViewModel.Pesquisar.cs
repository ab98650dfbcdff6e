using Lorlaren.Business;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlaren.UI.ViewModel
{
    // Search body that the command of this view model runs on a worker thread. It follows the
    // command pattern of its class: busy flag, before-event (which may cancel), the query with the
    // screen filters, Sucesso, and the after-event in finally. An end date filter covers its whole
    // day.
    public partial class SugestaoCompra_ViewModel
    {
        /// <summary>
        /// Lists the products of the filters with their sales history: quantity sold, first and
        /// last sale. The suggestion itself is worked out by each item from DiasCobertura.
        /// </summary>
        private void PesquisarExecutar()
        {
            try
            {
                IsBusy = true;
                TextoAguardar = "Aguarde, pesquisando...";
                CanExecuteAllCommands();
                ComandoExecutado = _PesquisarCommand;

                if (!NivelVisualizar)
                    throw new Exception("Usuário sem permissão para executar esta ação");

                AntesExecutarComandoRaise(this, new EventArgs());
                if (ComandoCancelado) return;

                var status = new List<StatusProduto>();
                if (IsAtivoFiltro) status.Add(StatusProduto.Ativo);
                if (IsInativoFiltro) status.Add(StatusProduto.Inativo);
                if (IsSuspensoFiltro) status.Add(StatusProduto.Suspenso);

                using (var conexao = new Conexao())
                {
                    var produtos = new ProdutoDal(conexao).Listar(EmpresaSelecionada?.Id > 0 ? EmpresaSelecionada : null, TipoProdutoSelecionado, status.Count == 0 ? null : status.ToArray(),
                        Funcoes.IsNull(NomeFiltro) ? null : NomeFiltro, DepartamentoSelecionado?.Id > 0 ? DepartamentoSelecionado : null, GrupoSelecionado?.Id > 0 ? GrupoSelecionado : null,
                        MarcaSelecionada?.Id > 0 ? MarcaSelecionada : null, FornecedorSelecionado?.Id > 0 ? FornecedorSelecionado : null, IsSomenteComEstoqueFiltro, false,
                        IsOcultarTintas, null, FiltroIsEstoque);
                    var ids = new HashSet<long>(produtos.Select(p => p.Id));
                    var vendas = new VendaItemDal(conexao).Listar(carga: CargaBusca.Grade, ativo: true, statusVenda: StatusVenda.Faturado)
                        .Where(i => ids.Contains(i.Produto.Id)).ToLookup(i => i.Produto.Id);

                    ListaItensCompleta = produtos.Select(p => new ItemSugestaoCompra
                    {
                        Produto = p,
                        DiasCobertura = DiasCobertura,
                        QuantidadeVendida = vendas[p.Id].Sum(i => i.QuantidadeAtiva - i.QuantidadeDevolvida),
                        PrimeiraVenda = vendas[p.Id].Any() ? vendas[p.Id].Min(i => i.Venda.DataHora) : (DateTimeOffset?)null,
                        UltimaVenda = vendas[p.Id].Any() ? vendas[p.Id].Max(i => i.Venda.DataHora) : (DateTimeOffset?)null,
                    }).ToList();
                }
                ListaItens = MontarListaExibicao();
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
        }
    }
}
