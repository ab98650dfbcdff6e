using System;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using System.Text;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    /// <summary>
    /// Fachada de definições das regras do negócio EstoqueTransferenciaItem
    /// </summary>
    public static class EstoqueTransferenciaItemBll
    {
        /// <summary>
        /// Valida um item da transferência e retorna com a menssagem de erro de forma amigavel através do parametro resposta
        /// </summary>
        /// <param name="item">Item da transferência</param>
        /// <param name="resposta">Menssagem de erro</param>
        /// <returns>Bool indecando se a validação foi OK</returns>
        public static bool Validar(this EstoqueTransferenciaItem item, ref string resposta)
        {
            try
            {
                Validar(item);

                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Executa uma validação em EstoqueTransferenciaItem
        /// </summary>
        /// <param name="item">EstoqueTransferenciaItem</param>
        public static void Validar(this EstoqueTransferenciaItem item)
        {
            var erros = new StringBuilder();

            // Lot rules are checked only when a product is selected.
            if (item.Produto == null || item.Produto.Id == 0)
                erros.AppendLine("O produto não foi selecionado");
            else
                if (item.Produto.PossuiLote)
                {
                    if (item.Lote.IsNull())
                        erros.AppendLine("O produto USA LOTE e o lote NÃO foi preenchido");
                }
                else
                {
                    if (item.Lote.IsNotNull())
                        erros.AppendLine("O produto NÃO USA LOTE e o lote foi preenchido");
                }

            // Must be strictly positive, unlike a stock count, which allows zero.
            if (item.Quantidade <= 0)
                erros.AppendLine("A quantidade deve ser maior que zero");

            // Runs whenever Produto is not null, even when its Id is 0.
            if (item.Produto != null && item.Quantidade % item.Produto.MultiploVenda != 0)
                erros.AppendLine($"A quantidade deve serm multipla de {item.Produto.MultiploVenda:N4}");

            if (item.ValorUnitario <= 0)
                erros.AppendLine("O valor unitário deve ser maior que zero");

            var mensagem = erros.ToString().Trim();

            if (!mensagem.IsNull())
                throw new ArgumentException($"{mensagem}");
        }

        /// <summary>
        /// Salva um item da transferência reservando a quantidade na origem
        /// </summary>
        /// <param name="item">Item da transferência de estoque</param>
        /// <param name="conexao">Abertura de conexão de dados</param>
        public static void Salvar(EstoqueTransferenciaItem item, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            EstoqueTransferenciaItem original = null;

            // The stored row is read before Salvar overwrites it, so the quantity released below
            // is the old one.
            if (item.Id > 0)
                original = new EstoqueTransferenciaItemDal(conexao).Carregar(item.Id);

            // After saving, the old quantity is released and the new one is reserved at
            // item.Transferencia.Origem. The Transferencia must carry its Origem and Id.
            new EstoqueTransferenciaItemDal(conexao).Salvar(item);

            // Caso seja uma alteração libera a quantidade original
            if (original != null)
                Desreservar(original, "Alteração", conexao);

            // Retem a quantidade na origem
            EstoqueMovimentacaoBll.Salvar(
                new EstoqueMovimentacao()
                {
                    IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                    Usuario = Sessao.Current.Acesso.Usuario,
                    Deposito = item.Transferencia.Origem,
                    Produto = item.Produto,
                    Lote = item.Lote,
                    Origem = "Estoque-Transferência",
                    Operacao = "Inclusão",
                    Id1 = item.Transferencia.Id,
                    Id2 = item.Id,
                    Reservado = item.Quantidade,
                    Descricao = $"Transferência {item.Id:N0}"
                }
                , conexao);
        }

        /// <summary>
        /// Exclui um item da transferência
        /// </summary>
        /// <param name="id">Id do item da transferência</param>
        /// <param name="conexao">Abertura de conexão de dados</param>
        public static void Excluir(long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            EstoqueTransferenciaItem original = null;

            // An id of 0 or less, or an Id with no stored row, returns without error and moves
            // nothing.
            if (id > 0)
                original = new EstoqueTransferenciaItemDal(conexao).Carregar(id);

            if (original == null)
                return;

            // Desreserva a quantidade
            Desreservar(original, "Exclusão", conexao);

            // The row is removed only after its reservation has been released.
            new EstoqueTransferenciaItemDal(conexao).Excluir(id);
        }

        /// <summary>
        /// Em transações de transferência o estoque fica na origem como reservado, esta operação
        /// libera a quantidade reservada na origem
        /// </summary>
        /// <param name="item">EstoqueTransferenciaItem</param>
        /// <param name="operacao">Operaão para registro de movimentação de estoque</param>
        /// <param name="conexao">Abertura de conexão de dados</param>
        internal static void Desreservar(EstoqueTransferenciaItem item, string operacao, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // The transfer is reloaded so the release uses the stored Origem. This replaces
            // Transferencia on the item passed in.
            var transferencia = new EstoqueTransferenciaDal(conexao).Carregar(item.Transferencia.Id);
            item.Transferencia = transferencia;

            var movimentacao = new EstoqueMovimentacao()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Usuario = Sessao.Current.Acesso.Usuario,
                Deposito = item.Transferencia.Origem,
                Produto = item.Produto,
                Lote = item.Lote,
                Origem = "Estoque-Transferência",
                Operacao = operacao,
                Id1 = item.Transferencia.Id,
                Id2 = item.Id,
                Reservado = -item.Quantidade,
                Descricao = $"Exclusão da transferência {item.Id:N0}"
            };

            // A zero quantity produces no movement, because EstoqueMovimentacaoBll rejects a
            // movement where both quantities are zero.
            if (movimentacao.Reservado != 0)
                EstoqueMovimentacaoBll.Salvar(movimentacao, conexao);
        }
    }
}
