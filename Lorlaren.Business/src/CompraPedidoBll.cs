/*
 * Implements business rules for purchase orders: validation, saving an order with its items and
 * invoices inside a transaction, recalculating its status, and cancelling it. Validar gathers
 * every failed rule and throws them together as one ArgumentException. The ref overload turns that
 * exception into a bool and a message. Every write method requires a Conexao that is already in a
 * transaction and builds its DAL objects on it, so all changes commit or roll back together under
 * the caller. Salvar ends with ConfereAtendido, which sets the order to Pendente or Finalizado
 * from its item listing; CancelarPedido accepts only Pendente orders.
 */
using Lorlaren.Core;
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Excel;
using Lorlaren.Tools;
using System.Text;

namespace Lorlaren.Business
{
    public static class CompraPedidoBll
    {
        /// <summary>
        /// Catches any exception from the throwing Validar, not only ArgumentException, and copies
        /// its message into resposta; resposta is left unchanged when validation passes.
        /// </summary>
        public static bool Validar(this CompraPedido pedido, ref string resposta)
        {
            try
            {
                Validar(pedido);
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this CompraPedido pedido)
        {
            // Messages are collected one per line so the caller sees every failed rule at once;
            // for example, a missing supplier plus an empty item list gives a two-line message.
            var mensagem = new StringBuilder();

            // A supplier with Id 0 counts as not selected.
            if (pedido.Fornecedor == null || pedido.Fornecedor.Id == 0)
            {
                mensagem.AppendLine("Fornecedor não selecionado");
            }
            if (pedido.Previsao != null)
            {
                // Only the dates are compared, so a forecast of 08:00 on the same day as an order
                // placed at 15:00 still passes; a null forecast is always accepted.
                if (pedido.Previsao.Value.Date < pedido.DataHora.Date)
                {
                    mensagem.AppendLine("A previsão de entrega deve ser nula, maior ou igual à data do pedido");
                }
            }
            if(!pedido.Itens.Any())
            {
                mensagem.AppendLine("O pedido deve ter ao menos um item");
            }

            // Trim drops the trailing newline left by AppendLine; an empty result means every rule
            // passed.
            var strMensagem = mensagem.ToString().Trim();
            if(!Funcoes.IsNull(strMensagem))
            {
                throw new ArgumentException(strMensagem);
            }
        }

        public static void Salvar(CompraPedido pedido, Conexao conexao)
        {
            // Nothing is validated or written unless the caller has already opened a transaction.
            if(conexao == null || !conexao.InTransaction)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            // Validation runs before any delete or save, so an invalid order reaches no database
            // write.
            Validar(pedido);

            // Only an order that is already stored (positive Id) can have rows the caller removed
            // from its in-memory lists.
            if(pedido.Id > 0)
            {
                var dalItem = new CompraPedidoItemDal(conexao);
                var dalFatura = new CompraPedidoFaturaDal(conexao);

                // Exclui itens faltantes
                var itens = dalItem.Listar(pedido);
                foreach(var item in itens.Where(a => !pedido.Itens.Exists(d => d.Id == a.Id)).ToList())
                {
                    CompraPedidoItemBll.Excluir(item.Id, conexao);
                }

                var faturas = dalFatura.Listar(pedido);
                // Invoices stored in the database but missing from pedido.Faturas are deleted
                // directly through the DAL, whereas removed items go through
                // CompraPedidoItemBll.Excluir.
                foreach (var fatura in faturas.Where(a => !pedido.Faturas.Exists(d => d.Id == a.Id)).ToList())
                {
                    dalFatura.Excluir(fatura.Id);
                }
            }

            // The order header is saved before its items and invoices.
            new CompraPedidoDal(conexao).Salvar(pedido);
            foreach(var item in pedido.Itens)
            {
                CompraPedidoItemBll.Salvar(item, conexao);
            }
            foreach(var fatura in pedido.Faturas)
            {
                // Each invoice is linked to this order before it is validated and saved.
                fatura.Pedido = pedido;
                CompraPedidoFaturaBll.Validar(fatura);
                new CompraPedidoFaturaDal(conexao).Salvar(fatura);
            }

            // Recomputes the status once the items are stored.
            ConfereAtendido(pedido, conexao);
        }

        public static void ConfereAtendido(int idEmpresa, long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            var pedido = new CompraPedidoDal(conexao).Carregar(idEmpresa, id);

            ConfereAtendido(pedido, conexao);
        }

        public static CompraPedidoStatus? ConfereAtendido(CompraPedido pedido, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            // A null order returns null without any database access.
            if (pedido == null)
            {
                return null;
            }

            var pedDAL = new CompraPedidoDal(conexao);
            var itemDAL = new CompraPedidoItemDal(conexao);

            // The order becomes Pendente if the item listing called with these filter arguments
            // returns any row, otherwise Finalizado.
            var conferencia = itemDAL.Listar(pedido, null, null, null, null, null, null, false, null).Any() ? CompraPedidoStatus.Pendente : CompraPedidoStatus.Finalizado;

            // The status is written only when it differs from pedido.Status; in both branches the
            // computed status is returned.
            if (pedido.Status == conferencia)
            {
                return conferencia;
            }
            else
            {
                pedDAL.AlterarStatus(pedido.IdEmpresa, pedido.Id, conferencia);
                return conferencia;
            }
        }

        public static void CancelarPedido(int idEmpresa, long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }

            var pedido = new CompraPedidoDal(conexao).Carregar(idEmpresa, id);

            // Only Pendente orders can be cancelled; the error names the current status through
            // its enum description.
            if(pedido.Status != CompraPedidoStatus.Pendente)
            {
                throw new ArgumentException("Não é possível cancelar um pedido com o status \"" + pedido.Status.GetEnumDescription() + "\"");
            }

            // Items are reloaded from the database, so LimparEncomendaComprada runs on every
            // stored item before the order is marked Cancelado.
            pedido.Itens = new CompraPedidoItemDal(conexao).Listar(pedido);
            foreach(var item in pedido.Itens)
            {
                CompraPedidoItemBll.LimparEncomendaComprada(item.Id, 0, conexao);
            }

            new CompraPedidoDal(conexao).AlterarStatus(pedido.IdEmpresa, pedido.Id, CompraPedidoStatus.Cancelado);
        }
    }
}
