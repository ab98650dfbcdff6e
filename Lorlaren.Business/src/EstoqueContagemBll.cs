/*
 * Holds the business rules for stock counts: a search by period and screen filters, validation of
 * a count, and processing of a pending count. The search opens and disposes its own connection.
 * Processing runs on the caller's transaction. When the counted quantity differs from stock,
 * processing loads the current stock for the product, deposit and lot, checks that reserved stock
 * still fits, and records the difference as a stock movement through
 * EstoqueMovimentacaoBll.Salvar. It then marks the count as processed. Validation gathers every
 * failed rule into a single ArgumentException, and the ref overload turns that into a bool plus a
 * message.
 */
using System;
using System.Text;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    /// <summary>
    /// Fachada de definições das regras do negócio EstoqueContagem
    /// </summary>
    public static class EstoqueContagemBll
    {
        /// <summary>
        /// Lista as contagens do período com os filtros da tela, a data final inteira; um status
        /// nulo lista todos.
        /// </summary>
        public static System.Collections.Generic.List<EstoqueContagem> BuscarContagensPor(DateTime datai, DateTime dataf, Produto produto, string lote, Deposito deposito, StatusContagem? status)
        {
            // The connection lives only for this query, so the search cannot join a transaction
            // the caller already holds.
            using (var conexao = new Conexao())
            {
                // The end bound is the last tick of dataf's day, so 10/03 14:00 becomes 10/03
                // 23:59:59.9999999 and counts made at any hour of the final day match. A status is
                // wrapped in a one-element array. A product or deposit without a positive Id, and
                // a lote that Funcoes.IsNull rejects, are passed as null so that they do not
                // filter.
                return new EstoqueContagemDal(conexao).Listar(datai.Date, dataf.Date.AddDays(1).AddTicks(-1), status == null ? null : new[] { status.Value }, null,
                    produto?.Id > 0 ? produto : null, deposito?.Id > 0 ? deposito : null, Funcoes.IsNull(lote) ? null : lote, CargaBusca.Completa);
            }
        }

        /// <summary>
        /// Valida um Contagem e retorna com a menssagem de erro de forma amigavel através do parametro resposta
        /// </summary>
        /// <param name="contagem">Contagem</param>
        /// <param name="resposta">Menssagem de erro</param>
        /// <returns>Bool indecando se a validação foi OK</returns>
        public static bool Validar(this EstoqueContagem contagem, ref string resposta)
        {
            try
            {
                // Any exception raised during validation is caught below, including one caused by
                // a null contagem.
                Validar(contagem);

                return true;
            }
            catch (Exception ex)
            {
                // resposta is written only on failure; on success it keeps whatever the caller
                // passed in.
                resposta = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Executa uma validação em Contagem
        /// </summary>
        /// <param name="contagem">Contagem</param>
        public static void Validar(this EstoqueContagem contagem)
        {
            // Errors are accumulated one per line, so the user sees every problem at once instead
            // of only the first.
            var erros = new StringBuilder();

            if (contagem.Produto == null || contagem.Produto.Id == 0)
                erros.AppendLine("O produto não foi selecionado");

            if (contagem.Deposito == null || contagem.Deposito.Id == 0)
                erros.AppendLine("O depósito não foi selecionado");

            // The lot rules are skipped only when there is no product object; a product with Id 0
            // is still checked against its PossuiLote flag.
            if (contagem.Produto?.PossuiLote == true)
            {
                if (contagem.Lote.IsNull())
                    erros.AppendLine("O produto USA lote e o lote NÃO FOI preenchido");
            }
            else if (contagem.Produto != null)
            {
                if (contagem.Lote.IsNotNull())
                    erros.AppendLine("O produto NÃO usa lote e o lote FOI preenchido");
            }
            
            // Zero is accepted, since a count may find no stock at all.
            if (contagem.Quantidade < 0)
                erros.AppendLine("A quantidade deve ser maior ou igual a zero");

            // Example: with MultiploVenda 6, a quantity of 12 passes and 10 fails because 10 % 6
            // is 4.
            if (contagem.Produto != null && contagem.Quantidade % contagem.Produto.MultiploVenda != 0)
                erros.AppendLine($"A quantidade deve ser multipla de \"{contagem.Produto.MultiploVenda:N4}\"");

            // Trim drops the line break that AppendLine leaves after the last message.
            var mensagem = erros.ToString().Trim();

            // If no rule added text, the message is empty and nothing is thrown.
            if (!mensagem.IsNull())
                throw new ArgumentException($"{mensagem}");
        }
        
        /// <summary>
        /// Processes one count inside the caller's transaction, so the stock movement and the
        /// status change are committed or rolled back together by the caller.
        /// </summary>
        public static void Processar(EstoqueContagem contagem, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            try
            {
                // Only pending counts are accepted, which keeps a processed count from being
                // applied twice.
                if (contagem.Status != StatusContagem.Pendente)
                    throw new ArgumentException("A contagem deve estar pendênte para ser processada");

                // A count dated after the current moment is rejected.
                if (contagem.DataHora > DateTimeOffset.Now)
                    throw new ArgumentException("A data e hora da contagem deve ser inferior a agora");

                // Caso não tenha diferença regsitras como processada e finaliza
                if (contagem.Diferenca != 0)
                {
                    // The loaded stock is kept on the count in EstoqueProxy.
                    contagem.EstoqueProxy = new EstoqueDal(conexao).Carregar(contagem.Produto, contagem.Deposito, contagem.Lote);

                    // Example: quantity 50, reserved 40 and difference -15 give 35, which is below
                    // 40, so the count is rejected; a difference of -10 gives exactly 40 and is
                    // accepted.
                    if (contagem.EstoqueProxy.Quantidade + contagem.Diferenca < contagem.EstoqueProxy.Reservado)
                        throw new ArgumentException("Não é possível processar essa contagem, o estoque reservado será superior ao estoque total após o processamento");

                    // The difference goes into Estoque, not Reservado, and Id1 links the movement
                    // to the count. The movement is validated again inside Salvar, and that
                    // validation can also reject it.
                    EstoqueMovimentacaoBll.Salvar(
                        new EstoqueMovimentacao()
                        {
                            IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                            Usuario = Sessao.Current.Acesso.Usuario,
                            Deposito = contagem.Deposito,
                            Produto = contagem.Produto,
                            Lote = contagem.Lote,
                            Origem = "Contagem",
                            Operacao = "Contagem manual de estoque",
                            Id1 = contagem.Id,
                            Estoque = contagem.Diferenca,
                            Descricao = $"Contagem {contagem.Id:N0}"
                        }
                        , conexao);
                }

                // This also runs when the difference is zero, so a count that matches stock is
                // still closed.
                new EstoqueContagemDal(conexao).AlterarStatus(contagem.Id, StatusContagem.Processado);
            }
            catch (Exception e)
            {
                // The failure is logged here, before it is rethrown.
                Funcoes.GravarLog(e);

                // Only the original message is carried forward, prefixed with the count id so that
                // a caller processing many counts can tell which one failed. The exception type
                // becomes plain Exception.
                throw new Exception($"Contagem #{contagem.Id} - {e.Message}");
            }
        }
    }
}
