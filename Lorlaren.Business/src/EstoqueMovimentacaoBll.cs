/*
 * Records stock movements. Each movement changes either the physical quantity (Estoque) or the
 * reserved quantity (Reservado) of a product in a deposit and lot. Salvar requires the caller's
 * open transaction. It validates the movement against the stored product and the current stock,
 * read through that same connection, and then stores and applies it with two separate DAL calls.
 * Validation collects all failures into one ArgumentException headed by the movement's ids and
 * quantities, and the ref overload reports them as a bool plus a message. Counts and transfers
 * route their stock changes through Salvar.
 */
using System;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    /// <summary>
    /// Fachada de definições das regras do negócio EstoqueMovimentacao
    /// </summary>
    public static class EstoqueMovimentacaoBll
    {
        /// <summary>
        /// Validation runs first, so an invalid movement throws before anything is written; the
        /// movement is then stored and applied in that order.
        /// </summary>
        public static void Salvar(EstoqueMovimentacao movimentacao, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // This uses the same connection as the writes below, so stock is read within the
            // caller's transaction.
            Validar(movimentacao, conexao);

            // The movement record is stored first.
            new EstoqueMovimentacaoDal(conexao).Salvar(movimentacao);
            // This second DAL call applies the stored movement to the stock.
            new EstoqueMovimentacaoDal(conexao).Processar(movimentacao);
        }

        /// <summary>
        /// Valida um EstoqueMovimentacao e retorna com a menssagem de erro de forma amigavel através do parametro resposta
        /// </summary>
        /// <param name="movimentacao">EstoqueMovimentacao</param>
        /// <param name="conexao">Abertura de conexão de dados</param>
        /// <param name="resposta">Menssagem de erro</param>
        /// <returns>Bool indecando se a validação foi OK</returns>
        public static bool Validar(this EstoqueMovimentacao movimentacao, Conexao conexao, ref string resposta)
        {
            try
            {
                Validar(movimentacao, conexao);

                return true;
            }
            catch (Exception ex)
            {
                // resposta changes only on failure.
                resposta = ex.Message;

                return false;
            }
        }
        
        /// <summary>
        /// Executa uma validação em EstoqueMovimentacao
        /// </summary>
        /// <param name="movimentacao">EstoqueMovimentacao</param>
        /// <param name="conexao">Abertura de conexão de dados</param>
        public static void Validar(this EstoqueMovimentacao movimentacao, Conexao conexao)
        {
            var erros = new StringBuilder();

            // The product is reloaded from the database, so the lot and multiple rules use stored
            // values rather than the movement's copy. Produto must be non-null at this point,
            // unlike the null-tolerant header built at the end.
            var produto = new ProdutoDal(conexao).Carregar(movimentacao.Produto.Id, CargaBusca.Simples);

            if (produto.PossuiLote && movimentacao.Lote.IsNull())
                erros.AppendLine("O produto usa lote e o lote não foi preenchido");

            if (!produto.PossuiLote && movimentacao.Lote.IsNotNull())
                erros.AppendLine("O produto não usa lote e o lote foi preenchido");

            // Together with the next rule, exactly one of Estoque and Reservado must be nonzero:
            // this one rejects neither being set, the next rejects both.
            if (movimentacao.Estoque == 0 && movimentacao.Reservado == 0)
                erros.AppendLine("A quantidade movimentada deve ser diferente de zero");

            if (movimentacao.Estoque != 0 && movimentacao.Reservado != 0)
                erros.AppendLine("Não é possível movimentar estoque e reserva ao mesmo tempo");
            
            // Example: with MultiploVenda 0.5, an Estoque of 1.5 passes and 1.2 fails.
            if (movimentacao.Estoque != 0 && movimentacao.Estoque % produto.MultiploVenda != 0)
                erros.AppendLine($"O estoque movimentado deve ser múltiplo de  {produto.MultiploVenda:N4}");
            
            if (movimentacao.Reservado != 0 && movimentacao.Reservado % produto.MultiploVenda != 0)
                erros.AppendLine($"A reserva movimentada deve ser múltipla de  {produto.MultiploVenda:N4}");

            // Stock is loaded only when the movement can reduce what is available, that is, a new
            // reservation or an outgoing quantity. Incoming stock and released reservations skip
            // these balance checks.
            if (movimentacao.Reservado > 0 || movimentacao.Estoque < 0)
            {
                var estoque = new EstoqueDal(conexao).Carregar(movimentacao.Produto, movimentacao.Deposito, movimentacao.Lote);

                // Example: with Saldo 8, a reservation of 10 is rejected and a reservation of 8
                // passes.
                if (movimentacao.Reservado > estoque.Saldo)
                    erros.AppendLine($"O saldo disponível para estoque é de \"{estoque.Saldo:N6}\" e foi está sendo solicitada a reserva de \"{movimentacao.Reservado:N6}\"");
                
                // Example: with Saldo 5, an Estoque of -7 gives -2 and is rejected.
                if (estoque.Saldo + movimentacao.Estoque < 0)
                    erros.AppendLine($"O saldo disponível para estoque é de \"{estoque.Saldo:N6}\" e foi está sendo solicitada uma movimentação de \"{movimentacao.Estoque:N6}\"");

                if (estoque.Reservado + movimentacao.Reservado < 0)
                    erros.AppendLine($"O saldo reservado é de \"{estoque.Reservado:N6}\" e foi está sendo solicitada uma movimentação de reserva de \"{movimentacao.Reservado:N6}\"");

            }

            // The message holds a header with the product and deposit ids, the lot and both
            // quantities, then a blank line, then every collected error.
            if (erros.Length > 0)
                throw new ArgumentException(
                    $"Falha ao movimentar estoque do produto \"{movimentacao.Produto?.Id}\" " +
                    $"no depósito \"{movimentacao.Deposito?.Id}\" " +
                    $"no lote \"{movimentacao.Lote}\" " +
                    $"quantidade \"{movimentacao.Estoque:N6}\" " +
                    $"reservado \"{movimentacao.Reservado:N6}\"" +
                    Environment.NewLine + Environment.NewLine +
                    $"{erros.ToString().Trim()}");
        }
    }
}
