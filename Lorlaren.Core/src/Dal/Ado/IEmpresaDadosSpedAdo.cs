using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (EmpresaDadosSped) de EmpresaDadosSped de Lançamento
    /// </summary>
    interface IEmpresaDadosSpedAdo
    {
        /// <summary>
        /// SPED data is saved and loaded per company, with no delete.
        /// </summary>
        void Salvar(EmpresaDadosSped dadossped);

        EmpresaDadosSped Carregar(Empresa empresa);
    }
}
