/*
 * Declares a report contract that returns NotaTerceiroAgrupado rows grouped by a
 * RelatorioComprasAgrupador, filtered by Empresa, an array of DfeModelo, a DfePeriodoFiltro, a
 * required date range and product and person criteria. The interface has no access modifier, so as
 * a namespace member it is internal by default.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.ConnectionSource;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    interface IRelatorioComercialCompraAdo
    {
        List<NotaTerceiroAgrupado> ListarCompras(RelatorioComprasAgrupador agrupador,
            Empresa empresa,
            DfeModelo[] modelos,
            DfePeriodoFiltro periodo,
            DateTime datai,
            DateTime dataf,
            Pessoa pessoa,
            GrupoPessoa grupopessoa,
            Marca marca,
            Departamento departamento,
            Produto produto,
            GrupoProduto grupoproduto,
            TipoProduto? tipoProduto);
    }
}
