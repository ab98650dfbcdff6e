using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemExportacao) DfeItemExportacao
    /// </summary>
    interface IDfeItemExportacaoAdo
    {
        void Salvar(DfeItemExportacao exportacao);
        /// <summary>
        /// Export rows are keyed by the item plus the drawback string, so one item may have
        /// several.
        /// </summary>
        void Excluir(DfeItem item, string drawback);

        DfeItemExportacao Carregar(DfeItem item, string drawback);
        List<DfeItemExportacao> Listar(DfeItem item);
    }
}
