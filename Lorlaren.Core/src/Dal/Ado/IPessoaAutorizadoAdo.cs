/*
 * Declares an internal contract for PessoaAutorizado records keyed by long ids, listed by a Pessoa
 * and a name string.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPessoaAutorizadoAdo
    {
        void Salvar(PessoaAutorizado pessoaAutorizado);
        void Excluir(long id);
        PessoaAutorizado Carregar(long id);
        List<PessoaAutorizado> Listar(Pessoa pessoa, string nome);
    }
}
