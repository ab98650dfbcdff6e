using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (Estoque) de Estoque de Lançamento
    /// </summary>
    interface IEstoqueAdo
    {
        /// <summary>
        /// Stock is read-only here, with no save or delete. A balance is addressed by product,
        /// deposit and lot.
        /// </summary>
        Estoque Carregar(Produto produto, Deposito deposito, string lote);
        List<Estoque> Listar(Produto produto, CargaBusca carga);
        List<Estoque> ListarDepositos(Produto produto);
        List<Estoque> ListarLotes(Produto produto, Deposito deposito);
        List<Estoque> Listar(Empresa empresa, Deposito deposito, CargaBusca carga);
    }
}
