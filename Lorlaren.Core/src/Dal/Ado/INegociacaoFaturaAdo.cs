/*
 * Declares an internal contract for NegociacaoFatura records; Excluir and Carregar find a record
 * by its Negociacao and Fatura pair rather than by a numeric id.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface INegociacaoFaturaAdo
    {
        void Salvar(NegociacaoFatura negociacaoFatura);
        void Excluir(Negociacao negociacao, Fatura fatura);
        NegociacaoFatura Carregar(Negociacao negociacao, Fatura fatura);
        List<NegociacaoFatura> Listar(Negociacao negociacao, Fatura fatura, AntesDepois? antesdepois);
    }
}
