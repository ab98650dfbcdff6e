/*
 * Validates and saves accounts (Conta) together with their user permission list. Validar collects
 * every failed rule and throws them as one ArgumentException. Salvar needs a connection with an
 * open transaction: it deletes stored permissions that are no longer in the in-memory list, then
 * saves the account and each remaining permission through the DAL classes.
 */
using System;
using System.Linq;
using Lorlaren.Core;
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;

namespace Lorlaren.Business
{
    public static class ContaBll
    {
        /// <summary>
        /// Returns false and puts the validation messages into resposta when Validar throws. On
        /// success resposta is left unchanged.
        /// </summary>
        public static bool Validar(this Conta conta, ref string resposta)
        {
            try
            {
                Validar(conta);
                return true;
            }
            catch (Exception erro)
            {
                resposta = erro.Message;
                return false;
            }
        }

        public static void Validar(this Conta conta)
        {
            var erros = new System.Text.StringBuilder();

            if (conta.Nome.IsNull())
                erros.AppendLine("O nome não pode ficar em branco");

            // The bank number, bank name, agency, account number and holder are required only when
            // Tipo is ContaBancaria. Other account types are checked only for a name.
            if (conta.Tipo == TipoConta.ContaBancaria && conta.BancoNumero == 0)
                erros.AppendLine("O número do banco não pode ser zero");

            if (conta.Tipo == TipoConta.ContaBancaria && conta.BancoNome.IsNull())
                erros.AppendLine("O nome do banco não pode ficar em branco");

            if (conta.Tipo == TipoConta.ContaBancaria && conta.AgenciaNumero.IsNull())
                erros.AppendLine("O número da agência não pode ficar em branco");

            if (conta.Tipo == TipoConta.ContaBancaria && conta.ContaNumero.IsNull())
                erros.AppendLine("O número da conta não pode ficar em branco");

            if (conta.Tipo == TipoConta.ContaBancaria && conta.TitularNome.IsNull())
                erros.AppendLine("O nome do titular da conta não pode ficar em branco");

            // Trim removes the line break after the last message before the blank check and before
            // the text is thrown.
            string textoErros = erros.ToString().Trim();
            if (!textoErros.IsNull())
                throw new ArgumentException(textoErros);
        }

        public static void Salvar(Conta conta, Conexao conexao)
        {
            // Every DAL call below uses this connection, so an open transaction lets the deletes
            // and saves be rolled back together.
            if (conexao == null || !conexao.InTransaction)
                throw new ArgumentException("A conexão para salvar a conta deve estar aberta e transacionando");

            // Only accounts that already have an Id can have stored permissions to remove.
            if (conta?.Id > 0)
            {
                var lista2 = new ContaPermissaoDal(conexao).Listar(conta);
                
                // Deletes the stored permissions whose user is no longer in conta.Permissoes. For
                // example, stored users 2 and 5 against in-memory users 5 and 7 delete user 2; the
                // loop below then saves 5 and 7.
                foreach (ContaPermissao item in lista2.Where(a => conta.Permissoes.Exists(d => d.Usuario.Id == a.Usuario.Id) == false))
                    new ContaPermissaoDal(conexao).Excluir(conta, item.Usuario);
            }
            // The account is saved before its permissions, so the permissions refer to a saved
            // account.
            new ContaDal(conexao).Salvar(conta);
            foreach (var p in conta.Permissoes)
            {
                // Links each permission back to this account object before saving it, so every
                // saved permission points to the same account.
                p.Conta = conta;
                new ContaPermissaoDal(conexao).Salvar(p);
            }
        }
    }
}
