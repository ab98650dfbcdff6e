using System.Collections.Generic;
using Lorlaren.Core.DataBase;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    /// <summary>
    /// Métodos de consulta, inserção, atualização e exclusão da tabela (DfeItemRastro) DfeItemRastro
    /// </summary>
    interface IDfeItemRastroAdo
    {
        void Salvar(DfeItemRastro rastro);
        /// <summary>
        /// Trace rows are keyed by item plus lot number, so one item can hold several lots.
        /// </summary>
        void Excluir(DfeItem item, string numerolote);

        DfeItemRastro Carregar(DfeItem item, string numerolote);
        List<DfeItemRastro> Listar(DfeItem item);
    }
}
