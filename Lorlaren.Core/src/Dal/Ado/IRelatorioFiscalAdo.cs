/*
 * Declares the fiscal report contract, internal by default, which returns NotaPropriaAgrupado rows
 * grouped by a RelatorioFiscalAgrupador; it takes the same filters as ListarCompras except that it
 * has no TipoProduto parameter.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.ConnectionSource;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    interface IRelatorioFiscalAdo
    {
        List<NotaPropriaAgrupado> ListarAgrupado(RelatorioFiscalAgrupador agrupador,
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
            GrupoProduto grupoproduto);
    }
}
