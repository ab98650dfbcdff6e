/*
 * Contract returning dashboard totals for one Empresa over a nullable DateTimeOffset range, each
 * result a dictionary from a key to a decimal. The methods form parallel sets: Liquido ones pair
 * with LiquidoCusto counterparts, and Venda bruto ones pair with Devolucao bruto ones. Each set
 * covers DiaSemana, DiaMes and Hora groupings.
 */
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    internal interface IDashboardAdo
    {
        /// <summary>
        /// Keys are strings here and in every DiaSemana method.
        /// </summary>
        Dictionary<string, decimal> VendaLiquidoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
        Dictionary<string, decimal> VendaLiquidoCustoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
        /// <summary>
        /// Keys are ints here and in the other DiaMes and Hora methods.
        /// </summary>
        Dictionary<int, decimal> VendaLiquidoDiaMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
        Dictionary<int, decimal> VendaLiquidoCustoDiaMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
        Dictionary<int, decimal> VendaLiquidoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
        Dictionary<int, decimal> VendaLiquidoCustoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
        Dictionary<string, decimal> VendaBrutoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
        Dictionary<string, decimal> DevolucaoBrutoDiaSemana(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
        Dictionary<int, decimal> VendaBrutoDiaMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
        Dictionary<int, decimal> DevolucaoBrutoMes(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
        Dictionary<int, decimal> VendaBrutoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
        Dictionary<int, decimal> DevolucaoBrutoHora(Empresa empresa, DateTimeOffset? datai, DateTimeOffset? dataf);
    }
}
