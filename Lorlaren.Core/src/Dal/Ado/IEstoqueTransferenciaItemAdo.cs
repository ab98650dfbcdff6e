using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (EstoqueTransferenciaItem) de EstoqueTransferenciaItem de Lançamento
    /// </summary>
    interface IEstoqueTransferenciaItemAdo
    {
        void Salvar(EstoqueTransferenciaItem trasferenciaItem);
        /// <summary>
        /// Items have their own id. Listar filters by transfer, product and lot, along with a
        /// CargaBusca.
        /// </summary>
        void Excluir(long id);

        EstoqueTransferenciaItem Carregar(long id);
        List<EstoqueTransferenciaItem> Listar(EstoqueTransferencia transferencia, Produto produto, string lote, CargaBusca carga);
    }
}
