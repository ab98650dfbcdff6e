/*
 * Persistence contract for EmpresaConfiguracaoDfe: save it, and load it by its owning Empresa.
 */
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    interface IEmpresaConfiguracaoDfeAdo
    {
        void Salvar(EmpresaConfiguracaoDfe configuracao);

        EmpresaConfiguracaoDfe Carregar(Empresa empresa);
    }
}
