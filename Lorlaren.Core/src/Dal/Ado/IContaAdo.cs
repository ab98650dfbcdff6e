/*
 * Contract for Conta records keyed by int id, listed by empresa, nome, a nullable AtivoInativo
 * status and a nullable FormaEmissaoBoleto.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IContaAdo
    {
        void Salvar(Conta conta);
        void Excluir(int id);
        Conta Carregar(int id);
        List<Conta> Listar(Empresa empresa, string nome, AtivoInativo? status, FormaEmissaoBoleto? formaEmissaoBoleto);
    }
}
