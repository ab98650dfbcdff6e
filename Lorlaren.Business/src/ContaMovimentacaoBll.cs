/*
 * Validates account movements (ContaMovimentacao) and saves transfers. Validar collects every
 * failed rule into one ArgumentException. SalvarTransferencia runs its steps in a fixed order
 * inside the caller's transaction. It checks the session user's transfer permission, refuses
 * periods that are already closed, and marks cash-account movements as reconciled. It then saves
 * the movement, applies the reconciled flag through AlterarConciliado, and recalculates the
 * account balance from the movement's date.
 */
using System;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static partial class ContaMovimentacaoBll
    {
        /// <summary>
        /// Returns false and puts the messages into resposta when Validar throws. On success
        /// resposta is left unchanged.
        /// </summary>
        public static bool Validar(this ContaMovimentacao movimentacao, ref string resposta)
        {
            try
            {
                Validar(movimentacao);
                return true;
            }
            catch (Exception erro)
            {
                resposta = erro.Message;
                return false;
            }
        }

        public static void Validar(this ContaMovimentacao movimentacao)
        {
            var erros = new System.Text.StringBuilder();

            if (movimentacao.Conta == null || movimentacao.Conta.Id == 0)
                erros.AppendLine("A conta/caixa não foi selecionada");

            // The else-if reads IsMovimentacao only after a selected plan has been confirmed, so a
            // null PlanoConta gives one message and no exception.
            if (movimentacao.PlanoConta == null || movimentacao.PlanoConta.Id == 0)
                erros.AppendLine("O plano de conta não foi selecionado");
            else if (movimentacao.PlanoConta.IsMovimentacao == false)
                erros.AppendLine("O plano de conta selecionado não é de movimentação");

            if (movimentacao.Documento.IsNull())
                erros.AppendLine("O documento não pode ficar em branco");

            // Any nonzero value passes, whether positive or negative.
            if (movimentacao.Valor == 0)
                erros.AppendLine("O valor deve ser diferente de zero");

            string textoErros = erros.ToString().Trim();
            if (!textoErros.IsNull())
                throw new ArgumentException(textoErros);
        }

        public static void SalvarTransferencia(ContaMovimentacao movimentacao, Conexao conexao)
        {

            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão para salvar a conta-movimentãção deve estar aberta e transacionando");

            // GetPermissoes opens its own Conexao, so this check reads outside the caller's
            // transaction.
            if (ContaPermissaoBll.PermiteTransferirValor(movimentacao.Conta, Sessao.Current.Acesso.Usuario) == false)
                throw new ArgumentException($"O seu usuário não tem permissão para fazer transferências para/da conta/caixa {movimentacao.Conta.Id}");

            // The account is reloaded from the database so the IsCaixa test below uses the stored
            // value, not the one in movimentacao.Conta.
            Conta conta = new ContaDal(conexao).Carregar(movimentacao.Conta.Id);
            if (new ContaFechamentoDal(conexao).IsFechado(movimentacao.Conta, movimentacao.DataHora))
                throw new ArgumentException("Existe um fechamento para a conta/caixa " + movimentacao.Conta.Nome + " depois do período informado");

            // Cash accounts are always saved as reconciled. Other accounts keep the flag the
            // caller set.
            if (conta.IsCaixa)
                movimentacao.IsConciliado = true;
            new ContaMovimentacaoDal(conexao).Salvar(movimentacao);

            // Runs after the save, so it works with the Id of the saved movement and its final
            // reconciled flag.
            AlterarConciliado(movimentacao.Id, movimentacao.IsConciliado, conexao);

            // Passing Date drops the time, so the balance is recalculated from the start of the
            // movement's day.
            new ContaMovimentacaoDal(conexao).CalcularSaldo(movimentacao.Conta, movimentacao.DataHora.Date);
        }
    }
}
