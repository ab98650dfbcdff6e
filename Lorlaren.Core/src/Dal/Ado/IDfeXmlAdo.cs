/*
 * Persistence contract for DfeXml records, which can be loaded either by numeric id or by key
 * string, plus an exported flag set per record.
 */
using System;
using System.Collections.Generic;
using Lorlaren.Core.Model;

namespace Lorlaren.Core.Dal.Ado
{
    interface IDfeXmlAdo
    {
        void Salvar(DfeXml dfexml);

        DfeXml Carregar(long id);
        DfeXml Carregar(string chave);
        List<DfeXml> Listar(string chave, DateTimeOffset? datai, DateTimeOffset? dataf, bool? emissaopropria);
        /// <summary>
        /// Sets the exported flag of the record with this id to the given value.
        /// </summary>
        void MarcarExportado(long id, bool expotado);
        List<DfeXml> ListarNaoExportado(int limit);
    }
}
