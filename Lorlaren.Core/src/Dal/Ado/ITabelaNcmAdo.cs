/*
 * Rows are keyed per UnidadeFederativa: load takes a uf plus a string numero, while delete takes
 * only the uf, with no number.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ITabelaNcmAdo
    {
        void Salvar(TabelaNcm tabela);
        void Excluir(UnidadeFederativa uf);
        TabelaNcm Carregar(UnidadeFederativa uf, string numero);
        List<TabelaNcm> Listar(UnidadeFederativa uf, string nome);
    }
}
