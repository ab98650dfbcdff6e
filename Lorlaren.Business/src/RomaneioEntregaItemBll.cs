/*
 * Item-level rules for delivery runs: checking that a sale item may be put in a run, checking
 * before closing, and delivering, which updates the delivered quantity and stock. Each rule has a
 * throwing form that joins its messages into one ArgumentException and a bool form that returns
 * false with the message in resposta. The forms without a VendaItem load it by id first. The
 * add-check works in stages, each run only when the earlier ones passed, so later database reads
 * happen only for items still eligible. Entregar needs a transaction and writes the delivered
 * quantity and then two stock movements.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class RomaneioEntregaItemBll
    {
        /// <summary>
        /// Realiza uma validação
        /// </summary>
        public static bool Validar(this RomaneioEntregaItem romaneioitem, Conexao conexao, ref string resposta)
        {
            try
            {
                Validar(romaneioitem, conexao);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Realiza uma validação
        /// </summary>
        public static void Validar(this RomaneioEntregaItem romaneioitem, Conexao conexao)
        {
            // The sale item is reloaded from storage, so the pending balance and flags come from
            // the database rather than from the run item's copy.
            var venda = new VendaItemDal(conexao).Carregar(romaneioitem.VendaItem.Id);
            Validar(romaneioitem, venda, conexao);
        }

        /// <summary>
        /// Realiza uma validação
        /// </summary>
        /// <param name="resposta">resposta da validação</param>
        public static bool Validar(this RomaneioEntregaItem romaneioitem, VendaItem vendaitem, Conexao conexao, ref string resposta)
        {
            try
            {
                Validar(romaneioitem, vendaitem, conexao);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Realiza uma validação
        /// </summary>
        public static void Validar(this RomaneioEntregaItem romaneioitem, VendaItem vendaitem, Conexao conexao)
        {
            var sb = new StringBuilder();
            if (!vendaitem.EntregaPendente)
                sb.AppendLine("O item não está pendente para entrega");
            if (vendaitem.IsRetirada)
                sb.AppendLine("O item está marcado como retirada, não é possível incluir no Romaneio de entrega, faça a retirada");
            // For example, a pending balance of 5 with a run quantity of 6 fails, while a run
            // quantity of 5 passes.
            if (romaneioitem.Quantidade > vendaitem.SaldoEntregaPendente)
                sb.AppendLine($"A quantidade deve ser igual ou menor a quantidade pendente de entrega {vendaitem.SaldoEntregaPendente:N4}");

            if (sb.Length == 0)
            {
                // The sale is loaded using the run item's ids, and it replaces vendaitem.Venda.
                vendaitem.Venda = new VendaDal(conexao).Carregar(romaneioitem.VendaItem.Venda.IdEmpresa, romaneioitem.VendaItem.Venda.Id);
                if (!vendaitem.Venda.IsFaturado)
                    sb.AppendLine("Só pe possível entregar itens de venda faturada");
            }

            if (sb.Length == 0)
            {
                // The multiple check uses the product reloaded by id. For example, MultiploVenda 6
                // accepts 12 and rejects 10, which leaves remainder 4.
                vendaitem.Produto = new ProdutoDal(conexao).Carregar(romaneioitem.VendaItem.Produto.Id);
                if (romaneioitem.Quantidade % vendaitem.Produto.MultiploVenda != 0)
                    sb.AppendLine($"A quantidade entregue deve ser multipla de {vendaitem.Produto.MultiploVenda:N4}");
            }

            if(sb.Length == 0)
            {
                // This looks for the same sale item in runs still open (Programado, Faturado or
                // EmTransito). The item's own record is excluded by Id, so revalidating a saved
                // item does not flag itself.
                var romaneio_itens = new RomaneioEntregaItemDal(conexao).Listar(vendaitem: vendaitem, statusRomaneio: new RomaneioStatus[]{ RomaneioStatus.Programado, RomaneioStatus.Faturado, RomaneioStatus.EmTransito });
                if (romaneio_itens.Where(p => p.Id != romaneioitem.Id).Any())
                    sb.AppendLine("O item já está presente em outro romaneio não finalizado #" + string.Join(",", romaneio_itens.Select(p => p.Romaneio.Id.ToString())));
            }

            if (sb.Length > 0)
                throw new ArgumentException(sb.ToString().Trim());
        }

        /// <summary>
        /// Realiza uma validação para fechar
        /// </summary>
        public static bool ValidarFechamento(RomaneioEntregaItem romaneioitem, Conexao conexao, ref string resposta)
        {
            try
            {
                ValidarFechamento(romaneioitem, conexao);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Realiza uma validação para fechar
        /// </summary>
        public static void ValidarFechamento(RomaneioEntregaItem romaneioitem, Conexao conexao)
        {
            var venda = new VendaItemDal(conexao).Carregar(romaneioitem.VendaItem.Id);
            ValidarFechamento(romaneioitem, venda, conexao);
        }

        /// <summary>
        /// Realiza uma validação para fechar
        /// </summary>
        public static bool ValidarFechamento(RomaneioEntregaItem romaneioitem, VendaItem vendaitem, Conexao conexao, ref string resposta)
        {
            try
            {
                ValidarFechamento(romaneioitem, vendaitem, conexao);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Realiza uma validação para fechar
        /// </summary>
        public static void ValidarFechamento(RomaneioEntregaItem romaneioitem, VendaItem vendaitem, Conexao conexao)
        {
            var sb = new StringBuilder();
            // Paint products (IsTinta) may go without a deposit. Any other product needs a deposit
            // with a non-zero Id before the lot rules are checked.
            if (!vendaitem.Produto.IsTinta && (vendaitem.Deposito == null || vendaitem.Deposito.Id == 0))
                sb.AppendLine("O depósito de origem não foi selecionado");
            else
            {
                var produto = new ProdutoDal(conexao).Carregar(vendaitem.Produto.Id);
                // The lot must be present exactly when the stored product's PossuiLote is set. The
                // lot read is the one on the run item's own VendaItem.
                if (produto.PossuiLote && romaneioitem.VendaItem.Lote.IsNull())
                    sb.AppendLine("O produto usa lote e o lote NÃO foi selecionado");
                else if (!produto.PossuiLote && romaneioitem.VendaItem.Lote.IsNotNull())
                    sb.AppendLine("O produto NÃO usa lote e o lote foi selecionado");
            }

            if (sb.Length > 0)
                throw new ArgumentException(sb.ToString().Trim());
        }

        /// <summary>
        /// The bool form also catches a failure while loading the sale item.
        /// </summary>
        public static bool Entregar(RomaneioEntregaItem romaneioitem, Conexao conexao, ref string resposta)
        {
            try
            {
                var vendaitem = new VendaItemDal(conexao).Carregar(romaneioitem.VendaItem.Id);
                Entregar(romaneioitem, vendaitem, conexao);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Entregar(RomaneioEntregaItem romaneioitem, Conexao conexao)
        {
            var vendaitem = new VendaItemDal(conexao).Carregar(romaneioitem.VendaItem.Id);
            Entregar(romaneioitem, vendaitem, conexao);
        }

        public static bool Entregar(RomaneioEntregaItem romaneioitem, VendaItem vendaitem, Conexao conexao, ref string resposta)
        {
            try
            {
                Entregar(romaneioitem, vendaitem, conexao);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Entregar(RomaneioEntregaItem romaneioitem, VendaItem vendaitem, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // The balance is checked again at delivery time. For example, pending 3 with run
            // quantity 4 stops here before anything is written.
            if (romaneioitem.Quantidade > vendaitem.SaldoEntregaPendente)
                throw new ArgumentException("A quantidade pendende de entrega do item é inferior a quantidade do Romaneio. Entre em contato com o suporte.");

            // The delivered quantity is written first, so a later throw depends on the caller's
            // transaction to undo it.
            vendaitem.QuantidadeEntregue += romaneioitem.Quantidade;
            new VendaItemDal(conexao).AlterarQuantidadeEntregue(vendaitem);

            // The sale id becomes Id1 of both stock movements.
            if (vendaitem.Venda.Id == 0)
                throw new ArgumentException("Não foi possível recuperar o ID da venda no objeto vendaitem. Entre em contato com o suporte.");

            // The first movement releases the reservation (negative Reservado) and the second
            // lowers physical stock (negative Estoque) by the same quantity. Paint items move
            // their BaseTinta instead of the product. For example, company 7 and item 1234 give
            // "Romaneio Entrega 007/1,234" in a culture whose group separator is a comma.
            EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao()
            { 
                IdEmpresa = romaneioitem.Romaneio.IdEmpresa,
                Usuario = Sessao.Current.Acesso.Usuario, 
                Deposito = vendaitem.Deposito,
                Produto = vendaitem.IsTinta ? vendaitem.BaseTinta : vendaitem.Produto,
                Lote = vendaitem.Lote,
                Origem = "Venda-Itens",
                Operacao = $"Romaneio de entrega #{romaneioitem.Romaneio.Id:N0}",
                Id1 = vendaitem.Venda.Id,
                Id2 = vendaitem.Id,
                Descricao = $"Romaneio Entrega {romaneioitem.Romaneio.IdEmpresa:D3}/{romaneioitem.Id:N0}",
                Reservado = -romaneioitem.Quantidade,
            },
                conexao);

            EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao()
            {
                IdEmpresa = romaneioitem.Romaneio.IdEmpresa,
                Usuario = Sessao.Current.Acesso.Usuario,
                Deposito = vendaitem.Deposito,
                Produto = vendaitem.IsTinta ? vendaitem.BaseTinta : vendaitem.Produto,
                Lote = vendaitem.Lote,
                Origem = "Venda-Itens",
                Operacao = $"Romaneio de entrega #{romaneioitem.Romaneio.Id:N0}",
                Id1 = vendaitem.Venda.Id,
                Id2 = vendaitem.Id,
                Descricao = $"Romaneio Entrega {romaneioitem.Romaneio.IdEmpresa:D3}/{romaneioitem.Id:N0}",
                Estoque = -romaneioitem.Quantidade
            },
                conexao);
        }
    }
}
