/*
 * Prepares and checks one line of a customer return against the sale item it refers to.
 * CarregarProperties copies product, lot and price from the sale item and chooses between
 * cancelling undelivered goods and returning delivered goods to stock; Validar then checks that
 * these copied values still match and that the quantity fits the chosen type. Structural
 * mismatches are thrown at once, while business rule failures are gathered and thrown together.
 */
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    public static class DevolucaoItemBll
    {
        /// <summary>
        /// Fills the item from its sale item: unit price and lot, and the type. A sale item with
        /// goods still to deliver is cancelled (no depósito); delivered goods are returned to the
        /// sale item's depósito.
        /// </summary>
        public static void CarregarProperties(DevolucaoItem item)
        {
            // VendaItem must already be set; it is dereferenced without a check.
            item.Produto = item.VendaItem.Produto;
            item.Lote = item.VendaItem.Lote;
            item.ValorUnitario = item.VendaItem.TotalUnitario;
            // Example: SaldoEntregaPendente 2 makes the whole line a cancellation with no
            // depósito, even if part of the sale item was already delivered.
            item.Tipo = item.VendaItem.SaldoEntregaPendente > 0 ? TipoDevolucaoItem.Cancelamento : TipoDevolucaoItem.Devolucao;
            item.Deposito = item.Tipo == TipoDevolucaoItem.Devolucao ? item.VendaItem.Deposito : null;
        }

        /// <summary>
        /// Any exception, including NotImplementedException for an unknown type, is turned into the
        /// message in resposta.
        /// </summary>
        public static bool Validar(this DevolucaoItem item, ref string resposta)
        {
            try
            {
                Validar(item);
                return true;
            }
            catch(Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this DevolucaoItem item)
        {
            StringBuilder errors = new StringBuilder();

            // Checks before this point stop at the first failure, as later checks dereference
            // VendaItem, Produto and Devolucao.
            if (item?.VendaItem == null || item?.VendaItem?.Id == 0)
            {
                throw new ArgumentException("O vendaitem do devolucaoitem não foi preenchido");
            }

            if (item.VendaItem.Produto.Id != item.Produto.Id)
            {
                throw new ArgumentException("O produto não é o mesmo do VendaItem.Produto");
            }

            if(item.VendaItem.Lote != item.Lote)
            {
                throw new ArgumentException("O lote não é o mesmo do VendaItem.Lote");
            }

            if (item.VendaItem.TotalUnitario != item.ValorUnitario)
            {
                throw new ArgumentException("O valor unitário do item difere do valor unitário do VendaItem");
            }

            // Example: MultiploVenda 0.5 accepts 1.5 and rejects 1.2. A MultiploVenda of 0 makes
            // the decimal remainder throw DivideByZeroException.
            if (item.Quantidade % item.Produto.MultiploVenda != 0)
            {
                throw new ArgumentException($"A quantidade deve ser multipla de {item.Produto.MultiploVenda:N4}");
            }

            if (item.VendaItem.Venda.Cliente.Id != item.Devolucao.Cliente.Id)
            {
                errors.AppendLine($"O cliente da venda \"{item.VendaItem.Venda.Id}\" do item \"{item.VendaItem.Id}\" (Produto: {item.Produto.Nome}) pertence a outro cliente");
            }

            if (!item.VendaItem.Venda.IsFaturado)
            {
                errors.AppendLine($"A venda \"{item.VendaItem.Venda.Id}\" do item \"{item.VendaItem.Id}\" (Produto: {item.Produto.Nome}) não está faturada");
            }

            if (item.Quantidade <= 0)
            {
                errors.AppendLine($"A quantidade do item \"{item.VendaItem.Id}\" (Produto: {item.Produto.Nome}) deve ser maior que zero");
            }

            if (item.IsCancelamento)
            {
                // A cancellation can only cover quantity not yet delivered.
                if (item.Quantidade > item.VendaItem.SaldoEntregaPendente)
                {
                    errors.AppendLine($"A quantidade ativa menos a quantidade entregue do item \"{item.VendaItem.Id}\" (Produto: {item.Produto.Nome}) é inferior à quantidade devolvida");
                }
            }
            else if (item.IsDevolucao)
            {
                if (item.Deposito == null || item.Deposito.Id == 0)
                {
                    errors.AppendLine($"O item \"{item.VendaItem.Id}\" (Produto: {item.Produto.Nome}) está marcado como devolução e o depósito não foi selecionado");
                }

                // Example: 10 delivered and 3 already returned leave 7 that can still be returned.
                decimal qtdDisponivel = item.VendaItem.QuantidadeEntregue - item.VendaItem.QuantidadeDevolvida;
                if (item.Quantidade > qtdDisponivel)
                {
                    errors.AppendLine($"A quantidade disponível do item \"{item.VendaItem.Id}\" (Produto: {item.Produto.Nome}) é inferior à quantidade devolvida");
                }

                // MaximoDias 0 turns the deadline off. With 30, goods last delivered 31 days ago
                // fail because the cutoff date is later than the delivery date; goods delivered
                // exactly 30 days ago pass, since the comparison is strict and by date only.
                if (Configuracao.Current.ConfiguracaoDevolucao.MaximoDias > 0)
                {
                    if(item.VendaItem.DataHoraUltimaEntrega == null)
                    {
                        errors.AppendLine($"O item \"{item.VendaItem.Id}\" (Produto: {item.Produto.Nome}) não tem data e hora de entrega");
                    }
                    else if (DateTime.Today.AddDays(-Configuracao.Current.ConfiguracaoDevolucao.MaximoDias) > item.VendaItem.DataHoraUltimaEntrega.Value.Date)
                    {
                        errors.AppendLine($@"Não é permitido devolução de itens entregues a mais de {Configuracao.Current.ConfiguracaoDevolucao.MaximoDias:N0} dias.{Environment.NewLine}" +
                            $"Item \"{item.VendaItem.Id}\" (Produto: {item.Produto.Nome}) entregue em {item.VendaItem.DataHoraUltimaEntrega.Value.Date:dd/MM/yyyy}");
                    }
                }
            }
            else //Não é cancelamento nem devolução
            {
                throw new NotImplementedException();
            }

            string msgError = errors.ToString().Trim();
            // All gathered messages are thrown together in one ArgumentException.
            if(!(msgError.IsNull()))
            {
                throw new ArgumentException(msgError);
            }
        }
    }
}
