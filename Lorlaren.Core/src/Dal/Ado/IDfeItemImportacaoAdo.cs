using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemImportacao) DfeItemImportacao
    /// </summary>
    interface IDfeItemImportacaoAdo
    {
        void Salvar(DfeItemImportacao itemimportacao);
        /// <summary>
        /// Import records are keyed by item plus document number, so one item can carry several.
        /// </summary>
        void Excluir(DfeItem item, string numerodocumento);

        DfeItemImportacao Carregar(DfeItem item, string numerodocumento);
        List<DfeItemImportacao> Listar(DfeItem item);
    }
}
