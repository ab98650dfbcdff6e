using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemImportacaoAdicao) DfeItemImportacaoAdicao
    /// </summary>
    interface IDfeItemImportacaoAdicaoAdo
    {
        void Salvar(DfeItemImportacaoAdicao adicao);
        /// <summary>
        /// Additions belong to an item import and are keyed by it plus the addition number. Listar
        /// returns all of them.
        /// </summary>
        void Excluir(DfeItemImportacao itemimportacao, int numeroadicao);

        DfeItemImportacaoAdicao Carregar(DfeItemImportacao itemimportacao, int numeroadicao);
        List<DfeItemImportacaoAdicao> Listar(DfeItemImportacao itemimportacao);
    }
}
