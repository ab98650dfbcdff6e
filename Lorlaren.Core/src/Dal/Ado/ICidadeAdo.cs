/*
 * Contract for Cidade records, loadable three ways: by int id, by a long ibge value, or by uf
 * together with nome; Listar filters by nome.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ICidadeAdo
	{
        void Salvar(Cidade cidade);
        void Excluir(int id);
        Model.Cidade Carregar(int id);
        Model.Cidade CarregarIbge(long ibge);
        Model.Cidade Carregar(string uf, string nome);
        List<Model.Cidade> Listar(string nome);
    }
}
