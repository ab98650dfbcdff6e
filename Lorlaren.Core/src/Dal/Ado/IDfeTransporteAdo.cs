using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeTransporte) DfeTransporte
    /// </summary>
    interface IDfeTransporteAdo
    {
        void Salvar(DfeTransporte transporte);
        /// <summary>
        /// Transport data is one record per document, deleted and loaded by Dfe.
        /// </summary>
        void Excluir(Dfe dfe);

        DfeTransporte Carregar(Dfe dfe);
    }
}
