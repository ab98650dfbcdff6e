using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeCobranca) DfeCobranca
    /// </summary>
    interface IDfeCobrancaAdo
    {
        void Salvar(DfeCobranca cobranca);
        /// <summary>
        /// Billing is one record per document, so delete and load take only the Dfe.
        /// </summary>
        void Excluir(Dfe dfe);

        DfeCobranca Carregar(Dfe dfe);
    }
}
