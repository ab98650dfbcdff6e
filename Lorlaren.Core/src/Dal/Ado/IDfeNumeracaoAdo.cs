using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeNumeracao) DfeNumeracao
    /// </summary>
    interface IDfeNumeracaoAdo
    {
        void Salvar(DfeNumeracao numeracao);

        /// <summary>
        /// Numbering is one row per company and model. Listar returns every model of a company.
        /// </summary>
        DfeNumeracao Carregar(Empresa empresa, DfeModelo modelo);
        List<DfeNumeracao> Listar(Empresa empresa);
    }
}
