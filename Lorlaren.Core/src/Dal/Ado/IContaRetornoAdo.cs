/*
 * Contract for ContaRetorno records keyed by int id, listed per Conta within nullable
 * DateTimeOffset bounds with a CargaBusca argument.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IContaRetornoAdo
    {
        void Salvar(ContaRetorno retorno);
        void Excluir(int id);
        ContaRetorno Carregar(int id);
        List<ContaRetorno> Listar(Conta conta, DateTimeOffset? datai, DateTimeOffset? dataf, CargaBusca carga);
    }
}
