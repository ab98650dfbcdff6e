/*
 * Declares an internal contract for Obra records keyed by long ids; AlterarPessoaObra,
 * AlterarPessoaObraCrm and Concluir are separate calls that each take a whole Obra.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IObraAdo
    {
        void Salvar(Obra obra);
        void Excluir(long id);
        void AlterarPessoaObra(Obra obra);
        void AlterarPessoaObraCrm(Obra obra);
        void Concluir(Obra obra);
        Obra Carregar(long id);
        List<Obra> Listar(string nome, Pessoa pessoa, Cidade cidade, Empresa empresa, bool? concluido, CargaBusca carga);
    }
}
