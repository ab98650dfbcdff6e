/*
 * Validates one bonus item and keeps its stock reservation in line with it through
 * EstoqueMovimentacaoBll. Saving reserves the item's quantity, after first releasing the stored
 * quantity when the item already existed; deleting releases the reservation first. Desreservar
 * posts the negative reservation and is also used by BonificacaoBll when a bonus is cancelled or
 * finalized. Every writing method requires a Conexao in a transaction.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Text;

namespace Lorlaren.Business
{
    public static class BonificacaoItemBll
    {
        public static bool Validar(this BonificacaoItem item, ref string resposta)
        {
            try
            {
                item.Validar();
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        public static void Validar(this BonificacaoItem item)
        {
            var sb = new StringBuilder();
            // Produto must be set. The else branch means at most one lot message: a lot is
            // required exactly when the product uses lots.
            if (item.Produto.PossuiLote && Funcoes.IsNull(item.Lote))
                sb.AppendLine("O produto USA LOTE e o lote NÃO foi preenchido");
            else if (!item.Produto.PossuiLote && Funcoes.IsNotNull(item.Lote))
                sb.AppendLine("O produto NÃO USA LOTE e o lote foi preenchido");
            if (item.Quantidade <= 0)
                sb.AppendLine("A quantidade deve ser maior que zero");
            if (item.ValorUnitario <= 0)
                sb.AppendLine("O valor unitário deve ser maior que zero");

            var resultado = sb.ToString().Trim();
            if (!Funcoes.IsNull(resultado))
                throw new ArgumentException(resultado);
        }

        public static void Salvar(BonificacaoItem item, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // The stored version is read before the save so the old deposit, lot and quantity can
            // be released afterwards.
            BonificacaoItem antes = null;
            if (item.Id > 0)
                antes = new BonificacaoItemDal(conexao).Carregar(item.Id);

            new BonificacaoItemDal(conexao).Salvar(item);
            // The reservation is released and then posted again. Changing 10 units to 12 posts
            // Reservado -10 under Alteração and then +12 under Inclusão, a net +2; a new item
            // posts only the +12.
            if (antes != null)
                Desreservar(antes, "Alteração", conexao);

            // The description pads the company to three digits and groups the item Id by the
            // current culture. For example, company 7 and item 1234 give 007/1.234 under pt-BR.
            EstoqueMovimentacaoBll.Salvar(new EstoqueMovimentacao()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Usuario = Sessao.Current.Acesso.Usuario,
                Deposito = item.Deposito,
                Produto = item.Produto,
                Lote = item.Lote,
                Origem = "Bonificação",
                Operacao = "Inclusão",
                Id1 = item.Bonificacao.Id,
                Id2 = item.Id,
                Reservado = item.Quantidade,
                Descricao = string.Format("Bonificação {0:D3}/{1:N0}", item.Bonificacao.IdEmpresa, item.Id)
            }, conexao);
        }

        public static void Excluir(long id, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");

            var item = new BonificacaoItemDal(conexao).Carregar(id);
            if (item == null) throw new ArgumentException("Id do item bonificado não encontrado!");

            // The reservation is released using the loaded row's values before that row is
            // deleted.
            Desreservar(item, "Exclusão", conexao);

            new BonificacaoItemDal(conexao).Excluir(id);
        }

        internal static void Desreservar(BonificacaoItem item, string operacao, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction) throw new ArgumentException("A conexão deve estar aberta e transacionando");
            var movimentacao = new EstoqueMovimentacao()
            {
                IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                Usuario = Sessao.Current.Acesso.Usuario,
                Deposito = item.Deposito,
                Produto = item.Produto,
                Lote = item.Lote,
                Origem = "Bonificação",
                Operacao = operacao,
                Id1 = item.Bonificacao.Id,
                Id2 = item.Id,
                Reservado = -item.Quantidade,
                Descricao = string.Format("Bonificação {0:D3}/{1:N0}", item.Bonificacao.IdEmpresa, item.Id)
            };
            // A quantity of zero leaves nothing to release, so no movement is posted.
            if (movimentacao.Reservado != 0) EstoqueMovimentacaoBll.Salvar(movimentacao, conexao);
        }
    }
}
