/*
 * Keeps an account's movements and the data derived from them consistent inside the caller's open
 * transaction. Saving, changing the reconciliation flag and deleting each end by recalculating the
 * account's balances from a start date. Salvar writes the movement and syncs its cost-centre rows,
 * then goes through AlterarConciliado, which recalculates from the movement's new date. Salvar
 * then recalculates again from the earlier of the old and new dates.
 */
using System;
using System.Linq;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
    public static partial class ContaMovimentacaoBll
    {
        /// <summary>
        /// Same order as SalvarTransferencia, without its transfer permission: validation,
        /// closed-period check, save, cost centres, reconciliation and the balances from the
        /// movement's date onward.
        /// </summary>
        public static void Salvar(ContaMovimentacao movimentacao, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão para salvar a conta-movimentãção deve estar aberta e transacionando");

            // Validation runs before anything is loaded or written, so an invalid movement leaves
            // the transaction untouched.
            movimentacao.Validar();

            Conta conta = new ContaDal(conexao).Carregar(movimentacao.Conta.Id);
            // The closed-period check uses only the movement's new date.
            if (new ContaFechamentoDal(conexao).IsFechado(movimentacao.Conta, movimentacao.DataHora))
                throw new ArgumentException("Existe um fechamento para a conta/caixa " + conta.Nome + " depois do período informado");

            // When any cost centres are given they must add up to exactly 100: 60 and 40 pass,
            // while 60 and 30 throw. A null or empty list skips the check.
            if (movimentacao.CentrosCusto?.Any() == true && movimentacao.CentrosCusto.Sum(c => c.Porcentagem) != 100)
                throw new ArgumentException("A soma dos centros de custo deve ser 100%");

            // The stored version is read before the save, while its old date and cost centres can
            // still be seen. An Id of 0 or less counts as a new movement.
            ContaMovimentacao antiga = movimentacao.Id > 0 ? new ContaMovimentacaoDal(conexao).Carregar(movimentacao.Id) : null;

            // A movement in an account flagged IsCaixa is stored as reconciled, whatever the
            // caller set.
            if (conta.IsCaixa)
                movimentacao.IsConciliado = true;
            new ContaMovimentacaoDal(conexao).Salvar(movimentacao);

            // Stored cost-centre rows whose centre is no longer in the list are deleted, and a
            // null list deletes all of them.
            if (antiga != null)
                foreach (var item in new ContaMovimentacaoCentroCustoDal(conexao).Listar(antiga, CargaBusca.Simples).Where(a => movimentacao.CentrosCusto == null || !movimentacao.CentrosCusto.Exists(c => c.CentroCusto.Id == a.CentroCusto.Id)))
                    new ContaMovimentacaoCentroCustoDal(conexao).Excluir(item);
            if (movimentacao.CentrosCusto != null)
                foreach (var item in movimentacao.CentrosCusto)
                {
                    item.Movimentacao = movimentacao;
                    new ContaMovimentacaoCentroCustoDal(conexao).Salvar(item);
                }

            // AlterarConciliado reloads the movement by Id, so the save above must already have
            // stored it.
            AlterarConciliado(movimentacao.Id, movimentacao.IsConciliado, conexao);

            // A date moved backwards must recalculate from the older of the two dates.
            DateTime inicio = antiga != null && antiga.DataHora < movimentacao.DataHora ? antiga.DataHora : movimentacao.DataHora;
            // For example, a movement moved from day 10 to day 15 recalculates from day 10, and
            // one moved from day 15 to day 10 also recalculates from day 10. Date drops the time
            // of day.
            new ContaMovimentacaoDal(conexao).CalcularSaldo(movimentacao.Conta, inicio.Date);
        }

        /// <summary>
        /// Changes only the reconciliation flag, then recalculates the balances from the
        /// movement's date, since the reconciled balance depends on it.
        /// </summary>
        public static void AlterarConciliado(long id, bool isConciliado, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            // The stored movement supplies the current flag for comparison, plus the account and
            // date used by the recalculation.
            var movimentacao = new ContaMovimentacaoDal(conexao).Carregar(id);
            if (movimentacao == null)
                throw new ArgumentException($"Movimentação {id} não encontrada");
            // Permission is needed only when the flag actually changes; setting the same value
            // passes for any user.
            if (movimentacao.IsConciliado != isConciliado && !ContaPermissaoBll.PermiteAlterarConciliado(movimentacao.Conta, Sessao.Current.Acesso.Usuario))
                throw new ArgumentException($"O seu usuário não tem permissão para alterar a conciliação da conta/caixa {movimentacao.Conta.Id}");

            new ContaMovimentacaoDal(conexao).AlterarIsConciliado(id, isConciliado);
            // The balances are recalculated even when the flag did not change.
            new ContaMovimentacaoDal(conexao).CalcularSaldo(movimentacao.Conta, movimentacao.DataHora.Date);
        }

        /// <summary>
        /// With recalcularSaldo, the balances are recalculated from the movement's date after the
        /// delete. A movement inside a closed period can't be deleted.
        /// </summary>
        public static void Excluir(long id, Conexao conexao, bool recalcularSaldo)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão deve estar aberta e transacionando");

            var movimentacao = new ContaMovimentacaoDal(conexao).Carregar(id);
            // A movement that cannot be found is a silent no-op rather than an error.
            if (movimentacao == null)
                return;
            if (!ContaPermissaoBll.PermiteExcluir(movimentacao.Conta, Sessao.Current.Acesso.Usuario))
                throw new ArgumentException($"O seu usuário não tem permissão para excluir movimentações da conta/caixa {movimentacao.Conta.Id}");
            if (new ContaFechamentoDal(conexao).IsFechado(movimentacao.Conta, movimentacao.DataHora))
                throw new ArgumentException("Existe um fechamento para a conta/caixa " + movimentacao.Conta.Nome + " depois do período da movimentação");

            // Dependent records are handled before the movement itself: settlements are deleted
            // through FaturaBaixaBll, acquirer movements are unlinked rather than deleted, and
            // cost-centre rows are removed.
            foreach (var baixa in new FaturaBaixaDal(conexao).Listar(contaMov: movimentacao, carga: CargaBusca.Simples))
                FaturaBaixaBll.Excluir(baixa.Id, conexao);
            foreach (var item in new AdquirenteMovimentacaoDal(conexao).Listar(movimentacao: movimentacao))
                new AdquirenteMovimentacaoDal(conexao).LinkarMovimentacao(item.Id, null);
            foreach (var item in new ContaMovimentacaoCentroCustoDal(conexao).Listar(movimentacao, CargaBusca.Simples))
                new ContaMovimentacaoCentroCustoDal(conexao).Excluir(item);
            new ContaMovimentacaoDal(conexao).Excluir(id);

            // With recalcularSaldo false, the balances stay as they were until something else
            // recalculates them.
            if (recalcularSaldo)
                new ContaMovimentacaoDal(conexao).CalcularSaldo(movimentacao.Conta, movimentacao.DataHora.Date);
        }
    }
}
