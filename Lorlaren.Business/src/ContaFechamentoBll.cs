/*
 * Handles account closings (ContaFechamento). Validar checks the account and that the time is not
 * in the future. Salvar and Excluir both need a connection with an open transaction. Salvar
 * refuses a closing when IsFechado reports one for that account and time; otherwise it copies the
 * balances of the last movement into the closing before saving. Excluir only deletes the latest
 * closing of an account.
 */
using System;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class ContaFechamentoBll
    {
        public static bool Validar(this ContaFechamento fechamento, ref string resposta)
        {
            try
            {
                Validar(fechamento);
                return true;
            }
            catch (Exception erro)
            {
                resposta = erro.Message;
                return false;
            }
        }

        public static void Validar(this ContaFechamento fechamento)
        {
            var erros = new System.Text.StringBuilder();

            if (fechamento.Conta == null || fechamento.Conta.Id == 0)
                erros.AppendLine("A conta/caixa não foi selecionada");

            // Compares the full date and time with the machine clock, so a closing one minute in
            // the future fails.
            if (fechamento.DataHora > DateTime.Now)
                erros.AppendLine("A data e hora do fechamento não pode ser maior que agora");

            string textoErros = erros.ToString().Trim();
            if (!textoErros.IsNull())
                throw new ArgumentException(textoErros);
        }

        public static void Salvar(ContaFechamento fechamento, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão para salvar a conta-movimentãção deve estar aberta e transacionando");

            ContaFechamentoDal dal = new ContaFechamentoDal(conexao);
            // Stops a new closing from being saved at a time that IsFechado reports as already
            // closed for this account.
            if (new ContaFechamentoDal(conexao).IsFechado(fechamento.Conta, fechamento.DataHora))
                throw new ArgumentException("Já existe um fechamento posterior para esta conta/caixa");

            // Looks up the last movement of the account for the closing's date and time. Its gross
            // and reconciled balances become SaldoA and SaldoB. With no movement, both keep
            // whatever values the closing already had.
            ContaMovimentacao ultimaMovimentacao = new ContaMovimentacaoDal(conexao).Ultima(fechamento.Conta, fechamento.DataHora);
            if (ultimaMovimentacao != null)
            {
                fechamento.SaldoA = ultimaMovimentacao?.SaldoBruto ?? 0;
                fechamento.SaldoB = ultimaMovimentacao?.SaldoCompensado ?? 0;
            }
            dal.Salvar(fechamento);
        }

        public static void Excluir(ContaFechamento fechamento, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão para salvar a conta-movimentãção deve estar aberta e transacionando");

            // Closings are deleted newest first. With closings 10, 11 and 12, deleting 11 throws
            // and deleting 12 works. If Ultimo returns null or an Id of 0, the check passes and
            // deletion goes ahead.
            ContaFechamento fechanetoUltimo = new ContaFechamentoDal(conexao).Ultimo(fechamento.Conta);
            if (fechanetoUltimo?.Id > 0 && fechanetoUltimo.Id != fechamento.Id)
                throw new ArgumentException("Só é possível excluir o ultimo fechamento de uma conta/caixa");

            new ContaFechamentoDal(conexao).Excluir(fechamento.Id);
        }
    }
}
