using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (EmpresaDadosCertificado) de EmpresaDadosCertificado de Lançamento
    /// </summary>
    interface IEmpresaDadosCertificadoAdo
    {
        /// <summary>
        /// Certificate data is saved and loaded per company, and no delete is offered here.
        /// </summary>
        void Salvar(EmpresaDadosCertificado dadoscertificado);
        
        EmpresaDadosCertificado Carregar(Empresa empresa);
    }
}
