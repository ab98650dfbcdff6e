using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IUsuarioEmpresaAdo
    {
        /// <summary>
        /// A link is addressed by usuario plus a bare int company code.
        /// </summary>
        void Salvar(Usuario usuario, int empresa);
        void Excluir(Usuario usuario, int empresa);
        List<int> Listar(Usuario usuario); // retorna lista de códigos da entidade filha
    }
}
