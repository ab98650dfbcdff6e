/*
 * Declares an internal contract to save, delete, load by long id and list the PessoaContato
 * records of one Pessoa.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IPessoaContatoAdo
    {
        void Salvar(PessoaContato contato);
        void Excluir(long id);
        PessoaContato Carregar(long id);
        List<PessoaContato> Listar(Pessoa pessoa);
    }
}
