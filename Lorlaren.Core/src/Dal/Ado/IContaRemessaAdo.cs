/*
 * Contract for ContaRemessa records keyed by int id, listed per Conta within nullable
 * DateTimeOffset bounds with a CargaBusca argument.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IContaRemessaAdo
    {
        void Salvar(ContaRemessa remessa);
        void Excluir(int id);
        ContaRemessa Carregar(int id);
        List<ContaRemessa> Listar(Conta conta, DateTimeOffset? datai, DateTimeOffset? dataf, CargaBusca carga);
    }
}
