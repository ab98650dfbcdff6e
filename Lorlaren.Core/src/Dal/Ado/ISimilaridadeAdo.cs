/*
 * Declares save, delete and load by int id for Similaridade records, plus listing filtered by a
 * name string.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ISimilaridadeAdo
    {
        void Salvar(Similaridade similaridade);
        void Excluir(int id);
        Similaridade Carregar(int id);
        List<Similaridade> Listar(string nome);
    }
}
