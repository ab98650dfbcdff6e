/*
 * Read-only contract: lists TabelaCest rows by cest code, by ncm code or by name, with no save or
 * delete.
 */
using Lorlaren.Core.Model;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface ITabelaCestAdo
    {
        List<TabelaCest> ListarPeloCest(string cest);
        List<TabelaCest> ListarPeloNcm(string ncm);
        List<TabelaCest> ListarPeloNome(string nome);
    }
}
