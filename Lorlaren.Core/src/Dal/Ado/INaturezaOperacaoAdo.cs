/*
 * Declares an internal contract for NaturezaOperacao records keyed by int ids; listing takes a
 * nullable EntradaSaida and a name.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface INaturezaOperacaoAdo
    {
        void Salvar(NaturezaOperacao natureza);
        void Excluir(int id);
        NaturezaOperacao Carregar(int id);
        List<NaturezaOperacao> Listar(EntradaSaida? operacao, string nome);
    }
}
