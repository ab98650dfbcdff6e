using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Same pair-based link shape as IUsuarioModuloAdo, with NivelAcesso in place of Modulo.
    /// </summary>
    internal interface IUsuarioNivelAcessoAdo
    {
        void Salvar(Usuario usuario, NivelAcesso nivel);
        void Excluir(Usuario usuario, NivelAcesso nivel);
        List<NivelAcesso> Listar(Usuario usuario); // retorna lista de códigos da entidade filha
    }
}
