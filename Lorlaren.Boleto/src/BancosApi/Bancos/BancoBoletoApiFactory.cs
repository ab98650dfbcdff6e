/*
 * Picks the bank-specific boleto API client for an account by switching on its bank number and
 * returning that bank's Create result. For example, an account with BancoNumero 237 gets
 * BradescoBoletoApi.Create(conta), while a bank number not listed raises NotImplementedException
 * naming the bank.
 */
using Lorlaren.Business;
using Lorlaren.Core.Model;

namespace Lorlaren.Boleto.BancosApi.Bancos
{
    public sealed class BancoBoletoApiFactory
    {
        /// <summary>
        /// Each constant's value is compared with Conta.BancoNumero in the switch below, so a new
        /// bank needs both a constant and a case.
        /// </summary>
        const int bradesco = 237;
        const int sicoob = 756;
        const int sicredi = 748;


        public static IBancoBoletoApi Create(Conta conta)
        {             
            switch (conta.BancoNumero)
            {
                case sicredi:
                    return SicrediBoletoApi.Create(conta);
                case bradesco:
                    return BradescoBoletoApi.Create(conta);
                case sicoob:
                    return SicoobBoletoApi.Create(conta);
                default:
                    throw new System.NotImplementedException(
                        $"Emissão de Boletos via API não implementado para o banco {conta.BancoNome} - Nº {conta.BancoNumero}."
                        );                                  
            }
        }
    }
}
