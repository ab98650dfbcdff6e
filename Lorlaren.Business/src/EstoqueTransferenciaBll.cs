/*
 * Manages stock transfers between two deposits. A transfer is created as Pendente and ends as
 * Cancelado or Finalizado. While it is pending, each item reserves its quantity at the origin
 * deposit through EstoqueTransferenciaItemBll. Saving removes items that are no longer in the list
 * and re-saves the rest; deleting releases each item before removing the records; cancelling
 * releases the reservations and changes the status; finalizing releases each reservation, debits
 * the origin, credits the destination and marks the transfer finished. Every write method requires
 * an open transaction on the caller's connection and refuses transfers that are no longer pending.
 */
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using System.Text;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    /// <summary>
    /// Fachada de definições das regras do negócio EstoqueTransferencia
    /// </summary>
    public static class EstoqueTransferenciaBll
    {
        /// <summary>
        /// Valida uma transferência e retorna com a menssagem de erro de forma amigavel através do parametro resposta
        /// </summary>
        /// <param name="transferencia">Transferência de estoque</param>
        /// <param name="resposta">Menssagem de erro</param>
        /// <returns>Bool indecando se a validação foi OK</returns>
        public static bool Validar(this EstoqueTransferencia transferencia, ref string resposta)
        {
            try
            {
                // Any exception raised during validation is caught below and turned into a false
                // result with its message.
                Validar(transferencia);

                return true;
            }
            catch (Exception ex)
            {
                // resposta is written only when validation fails.
                resposta = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Executa uma validação em EstoqueTransferencia
        /// </summary>
        /// <param name="transferencia">EstoqueTransferencia</param>
        public static void Validar(this EstoqueTransferencia transferencia)
        {
            // Failures are accumulated so that one exception lists all of them.
            var erros = new StringBuilder();

            // A deposit counts as missing when it is null or has Id 0.
            if (transferencia.Origem == null || transferencia.Origem.Id == 0)
                erros.AppendLine("O depósito de origem não foi preenchido");

            if (transferencia.Destino == null || transferencia.Destino.Id == 0)
                erros.AppendLine("O depósito de destino não foi preenchido");
            
            // When both deposits are null, both ids are null and compare equal, so this message
            // appears alongside the two "not filled" messages; the same happens when both have Id
            // 0.
            if (transferencia.Origem?.Id == transferencia.Destino?.Id)
                erros.AppendLine("A origem e o destino não podem ser o mesmo");
            
            // Itens must not be null; an empty list fails this rule.
            if (!transferencia.Itens.Any())
                erros.AppendLine("A transferência deve ter ao mesmo um item");
            
            var mensagem = erros.ToString().Trim();

            // An empty message means every rule passed.
            if (!mensagem.IsNull())
                throw new ArgumentException($"{mensagem}");
        }

        /// <summary>
        /// Salva uma transferência de estoque e os seus itens
        /// </summary>
        /// <param name="transferencia">Transferência de estoque</param>
        /// <param name="conexao">Abertura de conexão de dados</param>
        public static void Salvar(EstoqueTransferencia transferencia, Conexao conexao)
        {
            // The checks and every write below run on the caller's transaction.
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // A null result means no stored transfer has this id, and the transfer is handled as
            // new.
            var atual = new EstoqueTransferenciaDal(conexao).Carregar(transferencia.Id, CargaBusca.Simples);

            if (atual != null)
            {
                // A stored transfer can be edited only while pending. Stored items missing from
                // the new list are deleted through the item rules, which also release their
                // reservations.
                if(atual.Status != TransferenciaStatus.Pendente)
                    throw new ArgumentException($"Não é possível alterar uma transfererência de estoque com status {atual.Status.GetEnumDescription()}");

                // Exlui todos os itens que não estão na alteração
                foreach (var item in new EstoqueTransferenciaItemDal(conexao).Listar(atual).Where(a => !transferencia.Itens.Exists(d => d.Id == a.Id)))
                    EstoqueTransferenciaItemBll.Excluir(item.Id, conexao);
            }

            // The header is saved before its items, which are then pointed at it and saved one by
            // one.
            new EstoqueTransferenciaDal(conexao).Salvar(transferencia);

            // Each item goes through the item rules: an existing item first has its old
            // reservation released and then its current quantity reserved. Example: an item
            // reserved at 10 and edited to 6 yields a -10 and a +6 reservation movement, leaving 6
            // reserved.
            foreach (var item in transferencia.Itens)
            {
                // The item rules read Transferencia.Origem and Transferencia.Id when they build
                // the reservation movement.
                item.Transferencia = transferencia;

                EstoqueTransferenciaItemBll.Salvar(item, conexao);
            }
        }

        /// <summary>
        /// Exclui uma transferência e os seus itens
        /// </summary>
        /// <param name="id">Id da transferência</param>
        /// <param name="conexao">Abertura de conexão de dados</param>
        public static void Excluir(long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // Loads the header so that its status can be checked.
            var transferencia = new EstoqueTransferenciaDal(conexao).Carregar(id, CargaBusca.Simples);

            if (transferencia == null)
                throw new ArgumentException("Movimentação não localizada no banco de dados");

            // Only pending transfers can be deleted; cancelled or finished ones keep their
            // records.
            if (transferencia.Status != TransferenciaStatus.Pendente)
                throw new ArgumentException($"Não é possível excluir uma transfererência de estoque com status {transferencia.Status.GetEnumDescription()}");

            // Each item's reservation is released and its record removed before the header is
            // deleted.
            foreach (var item in new EstoqueTransferenciaItemDal(conexao).Listar(transferencia))
            {
                item.Transferencia = transferencia;

                EstoqueTransferenciaItemBll.Excluir(item.Id, conexao);
            }

            // The header is deleted last, after all of its items are gone.
            new EstoqueTransferenciaDal(conexao).Excluir(id);
        }


        /// <summary>
        /// Cancela a transferência liberando os estoques reservados
        /// </summary>
        /// <param name="id">Id da transferência</param>
        /// <param name="conexao">Abertura de conexão de dados</param>
        public static void Cancelar(long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // Loads the header so that its status can be checked.
            var transferencia = new EstoqueTransferenciaDal(conexao).Carregar(id, CargaBusca.Simples);

            if (transferencia == null)
                throw new ArgumentException("Movimentação não localizada no banco de dados");

            // Cancelling is allowed only from Pendente.
            if (transferencia.Status !=  TransferenciaStatus.Pendente)
                throw new ArgumentException($"Não é possível cancelar uma transfererência de estoque com status \"{transferencia.Status.GetEnumDescription()}\"");

            // Cancelling releases each item's reservation with the operation "Cancelamento"; the
            // items and the header remain stored.
            foreach (var item in new EstoqueTransferenciaItemDal(conexao).Listar(transferencia))
            {
                // Desreservar reloads the transfer by item.Transferencia.Id, so each listed item
                // needs that reference set.
                item.Transferencia = transferencia;

                EstoqueTransferenciaItemBll.Desreservar(item, "Cancelamento", conexao);
            }

            // The status changes only after every reservation has been released; a failure before
            // this point throws and leaves rollback to the caller's transaction.
            new EstoqueTransferenciaDal(conexao).AlterarStatus(transferencia.Id, TransferenciaStatus.Cancelado);
        }

        /// <summary>
        /// Finaliza a transferência movimentando os estoques
        /// </summary>
        /// <param name="id">Id da transferência</param>
        /// <param name="conexao">Abertura de conexão de dados</param>
        public static void Finalizar(long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // Loads the header so that its status and deposits are available.
            var transferencia = new EstoqueTransferenciaDal(conexao).Carregar(id, CargaBusca.Simples);

            if (transferencia == null)
                throw new ArgumentException("Movimentação não localizada no banco de dados");

            // Finalizing is allowed only from Pendente.
            if (transferencia.Status != TransferenciaStatus.Pendente)
                throw new ArgumentException($"Não é possível finalizar uma transfererência de estoque com status \"{transferencia.Status.GetEnumDescription()}\"");

            // Each item produces three movements in order: the reservation is released, the
            // quantity leaves the origin, and the same quantity enters the destination.
            foreach (var item in new EstoqueTransferenciaItemDal(conexao).Listar(transferencia))
            {
                // This label is used both as the release operation and as the Operacao of both
                // stock movements.
                const string transfedenciaDesc = "Finalização";
                const string transferenciaOrig = "Estoque-Transferência";
                // The transfer id is read from the listed item before its Transferencia is
                // replaced below, so Listar must return items with Transferencia set.
                var transferenciaId = item.Transferencia.Id;
                var itemId = item.Id;

                // Releasing the reservation first means the origin debit's balance check runs
                // after that reservation has been removed.
                item.Transferencia = transferencia;
                // Libera o reservado
                EstoqueTransferenciaItemBll.Desreservar(item, transfedenciaDesc, conexao);

                // Debita da origem
                EstoqueMovimentacaoBll.Salvar(
                    new EstoqueMovimentacao()
                    {
                        IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                        Usuario = Sessao.Current.Acesso.Usuario,
                        Deposito = transferencia.Origem,
                        Produto = item.Produto,
                        Lote = item.Lote,
                        Origem = transferenciaOrig,
                        Operacao = transfedenciaDesc,
                        Id1 = transferenciaId,
                        Id2 = itemId,
                        Estoque = -item.Quantidade,
                        Descricao = $"Transferência {item.Transferencia.Id:N0}"
                    }
                    , conexao);

                // Credita no destino
                EstoqueMovimentacaoBll.Salvar(
                    new EstoqueMovimentacao()
                    {
                        IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                        Usuario = Sessao.Current.Acesso.Usuario,
                        Deposito = transferencia.Destino,
                        Produto = item.Produto,
                        Lote = item.Lote,
                        Origem = transferenciaOrig,
                        Operacao = transfedenciaDesc,
                        Id1 = transferenciaId,
                        Id2 = itemId,
                        Estoque = item.Quantidade,
                        Descricao = $"Transferência {Sessao.Current.Acesso.Empresa.Id:D3}/{item.Transferencia.Id:N0}"
                    }
                    , conexao);

            }
            
            // The status becomes Finalizado only after every item has moved; any earlier failure
            // throws before this point, leaving rollback to the caller's transaction.
            new EstoqueTransferenciaDal(conexao).AlterarStatus(transferencia.Id, TransferenciaStatus.Finalizado);
        }
    }
}
