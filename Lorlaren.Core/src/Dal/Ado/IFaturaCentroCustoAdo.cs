using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (FaturaCentroCusto) de FaturaCentroCusto de Lançamento
    /// </summary>
    interface IFaturaCentroCustoAdo
    {
        void Salvar(FaturaCentroCusto faturacentro);
        /// <summary>
        /// Delete and load take a FaturaCentroCusto whose fields identify the row, not a plain id.
        /// </summary>
        void Excluir(FaturaCentroCusto faturacentro);

        FaturaCentroCusto Carregar(FaturaCentroCusto faturacentro);
        List<FaturaCentroCusto> Listar(Fatura fatura, CargaBusca carga);
    }
}
