/*
 * Declares an internal contract to save, delete by int id, load by id and list Marca records by a
 * name string.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IMarcaAdo
    {
        void Salvar(Marca marca);
        void Excluir(int id);
        Marca Carregar(int id);
        List<Marca> Listar(string nome);
    }
}
