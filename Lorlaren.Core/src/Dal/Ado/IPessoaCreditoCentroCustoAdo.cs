/*
 * Declares an internal contract for PessoaCreditoCentroCusto records; Excluir and Carregar take
 * the whole record instead of an id, and listing runs per PessoaCredito with a CargaBusca.
 */
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPessoaCreditoCentroCustoAdo
    {
        void Salvar(PessoaCreditoCentroCusto pessoacentro);
        void Excluir(PessoaCreditoCentroCusto pessoacentro);
        PessoaCreditoCentroCusto Carregar(PessoaCreditoCentroCusto pessoacentro);
        System.Collections.Generic.List<PessoaCreditoCentroCusto> Listar(
            PessoaCredito pessoacredito,
            CargaBusca carga);
    }
}
