using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Links users to Modulo values; each link is saved and deleted as a pair.
    /// </summary>
    internal interface IUsuarioModuloAdo
    {
        void Salvar(Usuario usuario, Modulo modulo);
        void Excluir(Usuario usuario, Modulo modulo);
        List<Modulo> Listar(Usuario usuario); // retorna lista de códigos da entidade filha
    }
}
