/*
 * Declares an internal contract for SherwinWilliams rows: saving one row, deleting by MarcaTinta,
 * and lookups of the catalog and corantes by string filters.
 */
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ISherwinWilliamsAdo
    {
        void Salvar(SherwinWilliams sherwin);
        void ExcluirTodos(MarcaTinta marcaTinta);
        List<SherwinWilliams> ListarCatalogo(string produto, string _base, string embalagem, string codcor, string nomecor, string colecao);
        List<SherwinWilliams> ListarCorantes(string produto, string _base, string embalagem, string codcor);
        List<SherwinWilliams> ListarProdutos();
        List<SherwinWilliams> ListarBases();
        List<SherwinWilliams> ListarEmbalagens();
        /// <summary>
        /// This overload of ListarCorantes takes no arguments, unlike the four-string overload
        /// above.
        /// </summary>
        List<SherwinWilliams> ListarCorantes();
    }
}
