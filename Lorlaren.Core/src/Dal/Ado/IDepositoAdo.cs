/*
 * Contract for Deposito records keyed by int id, listed per Empresa and nome.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IDepositoAdo
    {
        void Salvar(Deposito deposito);
        void Excluir(int id);
        Deposito Carregar(int id);
        List<Deposito> Listar(Empresa empresa, string nome);
    }
}
