using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItem) DfeItem
    /// </summary>
    interface IDfeItemAdo
    {
        void Salvar(DfeItem item);
        /// <summary>
        /// Emission adjustments have their own save path apart from Salvar, and both take the whole
        /// item.
        /// </summary>
        void SalvarAjusteEmissao(DfeItem item);
        void Excluir(long id);

        DfeItem UltimaCompra(Produto produto);
        DfeItem Carregar(long id);
        /// <summary>
        /// isEmissaoPropria is a nullable flag, while dadosnota must always be given.
        /// </summary>
        List<DfeItem> Listar(Dfe dfe, bool? isEmissaoPropria, Produto produto, bool dadosnota, CargaBusca carga);
    }
}
