using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeExportacao) DfeExportacao
    /// </summary>
    interface IDfeExportacaoAdo
    {
        void Salvar(DfeExportacao exportacao);
        /// <summary>
        /// Export data is one record per document, deleted and loaded by Dfe.
        /// </summary>
        void Excluir(Dfe dfe);

        DfeExportacao Carregar(Dfe dfe);
    }
}
