/*
 * Answers whether a user may perform an action on an account. Each Permite method loads the
 * permission record for that account and user through GetPermissoes and returns one flag from it.
 * GetPermissoes opens a fresh connection on every call, so it reads outside any transaction the
 * caller holds. The boleto API checks take a connection parameter but also go through
 * GetPermissoes.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;

namespace Lorlaren.Business
{
    public static class ContaPermissaoBll
    {
        public static bool PermiteCadastrar(Conta conta, Usuario usuario)
        {
            return GetPermissoes(conta, usuario).Cadastrar;
        }
        public static bool PermiteAlterar(Conta conta, Usuario usuario)
        {
            return GetPermissoes(conta, usuario).Alterar;
        }
        public static bool PermiteExcluir(Conta conta, Usuario usuario)
        {
            return GetPermissoes(conta, usuario).Excluir;
        }
        public static bool PermiteListar(Conta conta, Usuario usuario)
        {
            return GetPermissoes(conta, usuario).Listar;
        }
        public static bool PermiteAlterarConciliado(Conta conta, Usuario usuario)
        {
            return GetPermissoes(conta, usuario).Conciliar;
        }
        public static bool PermiteTransferirValor(Conta conta, Usuario usuario)
        {
            return GetPermissoes(conta, usuario).TransferirValor;
        }
        public static bool PermiteTransferirCheque(Conta conta, Usuario usuario)
        {
            return GetPermissoes(conta, usuario).TransferirCheque;
        }

        public static bool PermiteConsultarBoletoApi(Conta conta, Usuario usuario, Conexao conexao)
        {
            return GetPermissoes(conta, usuario).ConsultarBoletoApi;
        }
        public static bool PermiteAlterarBoletoApi(Conta conta, Usuario usuario, Conexao conexao)
        {
            return GetPermissoes(conta, usuario).AlterarBoletoApi;
        }
        public static bool PermiteGerarBoletoApi(Conta conta, Usuario usuario)
        {
            return GetPermissoes(conta, usuario).GerarBoletoApi;
        }

        /// <summary>
        /// Reloads the account by Id, so only conta.Id is read from the argument. An active account
        /// gets its permission list for this user. A user with Id 0 on an active account gets a
        /// record with every flag true. Otherwise the matching record for the user is returned, or
        /// a new empty ContaPermissao when none is found.
        /// </summary>
        private static ContaPermissao GetPermissoes(Conta conta, Usuario usuario)
        {
            using (Conexao conexao = new Conexao())
            {
                // Reassigning the parameter only changes the local reference; the caller's Conta
                // object is not replaced.
                conta = new ContaDal(conexao).Carregar(conta.Id);
                // For an inactive account the list is not loaded here, and the Id 0 shortcut below
                // does not apply.
                if(conta.Status == AtivoInativo.Ativo)
                    conta.Permissoes = new ContaPermissaoDal(conexao).Listar(conta, usuario);
            }
            if (usuario.Id == 0 && conta.Status == AtivoInativo.Ativo)
                return new ContaPermissao()
                {
                    Conta = conta,
                    Usuario = usuario,
                    Listar = true,
                    Cadastrar = true,
                    Alterar = true,
                    Excluir = true,
                    Conciliar = true,
                    TransferirValor = true,
                    TransferirCheque = true,
                    GerarBoletoApi = true,
                    ConsultarBoletoApi = true,
                    AlterarBoletoApi = true
                };
            // Users are matched by Id, not by object reference.
            return conta.Permissoes.Find(p => p.Usuario.Id == usuario.Id) ?? new ContaPermissao();
        }
    }
}
