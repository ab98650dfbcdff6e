using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (EmpresaLogotipo) de EmpresaLogotipo de Lançamento
    /// </summary>
    interface IEmpresaLogotipoAdo
    {
        void Salvar(Empresa empresa);

        /// <summary>
        /// Carregar returns nothing, so the logo is filled into the given Empresa.
        /// </summary>
        void Carregar(Empresa empresa);
    }
}
