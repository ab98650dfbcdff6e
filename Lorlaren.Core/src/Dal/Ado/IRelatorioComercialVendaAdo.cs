/*
 * Declares the commercial sales report contract. Each method returns a list of report rows from a
 * fixed set of arguments, and the interface implies no shared state or order of calls. The grouped
 * and Entregas reports share a long filter set that runs from Empresa through cliente,
 * comissionado, fornecedor and product groupings to Indicacao, while the Analise methods take a
 * narrower set. With no access modifier, the interface is internal by default.
 */
using Lorlaren.Core.Dal.Ado;
using Lorlaren.Core.Dal.ConnectionSource;
using Lorlaren.Core.Model;
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Dal.Ado
{
    interface IRelatorioComercialVendaAdo
    {
        /// <summary>
        /// VendaAgrupada and DevolucaoAgrupada have identical signatures, so both can be called
        /// with the same arguments; their date bounds are required DateTimeOffset values.
        /// </summary>
        List<RelatorioVendaAgrupada> VendaAgrupada(RelatorioVendaAgrupador agrupador,
            Empresa empresa,
            DateTimeOffset datai,
            DateTimeOffset dataf,
            Pessoa cliente,
            GrupoPessoa grupocliente,
            Pessoa comissionado,
            Pessoa fornecedor,
            GrupoPessoa grupofornecedor,
            Produto produto,
            Marca marca,
            Departamento departamento,
            GrupoProduto grupoproduto,
            SubGrupoProduto subgrupoproduto,
            Indicacao indicacao);

        List<RelatorioVendaAgrupada> DevolucaoAgrupada(RelatorioVendaAgrupador agrupador,
            Empresa empresa,
            DateTimeOffset datai,
            DateTimeOffset dataf,
            Pessoa cliente,
            GrupoPessoa grupocliente,
            Pessoa comissionado,
            Pessoa fornecedor,
            GrupoPessoa grupofornecedor,
            Produto produto,
            Marca marca,
            Departamento departamento,
            GrupoProduto grupoproduto,
            SubGrupoProduto subgrupoproduto,
            Indicacao indicacao);

        /// <summary>
        /// dias is a plain int and isEstoque is nullable; the result reuses the Produto model
        /// rather than a report row type.
        /// </summary>
        List<Produto> ProdutosNaoVendidosDias(Empresa empresa, int dias, bool? isEstoque);

        /// <summary>
        /// The three Entregas reports take the same fourteen parameters, but their date bounds are
        /// nullable DateTime values, unlike the required DateTimeOffset bounds of the grouped
        /// reports.
        /// </summary>
        List<RelatorioEntregaRealizada> EntregasRealizadas(
            Empresa empresa,
            DateTime? datai,
            DateTime? dataf,
            Pessoa comissionado,
            Pessoa cliente,
            GrupoPessoa grupocliente,
            Pessoa fornecedor,
            GrupoPessoa grupofornecedor,
            Marca marca,
            Departamento departamento,
            Produto produto,
            GrupoProduto grupoproduto,
            SubGrupoProduto subgrupoproduto,
            Indicacao indicacao
            );

        /// <summary>
        /// Takes the same filters as EntregasRealizadas but returns RelatorioEntregaSemNotaFiscal
        /// rows.
        /// </summary>
        List<RelatorioEntregaSemNotaFiscal> EntregasSemNotaFiscal(
            Empresa empresa,
            DateTime? datai,
            DateTime? dataf,
            Pessoa comissionado,
            Pessoa cliente,
            GrupoPessoa grupocliente,
            Pessoa fornecedor,
            GrupoPessoa grupofornecedor,
            Marca marca,
            Departamento departamento,
            Produto produto,
            GrupoProduto grupoproduto,
            SubGrupoProduto subgrupoproduto,
            Indicacao indicacao
            );

        List<RelatorioEntregaProgramadoXNaoProgramado> EntregasProgramadoXNaoProgramado(Empresa empresa,
            DateTime? datai,
            DateTime? dataf,
            Pessoa comissionado,
            Pessoa cliente,
            GrupoPessoa grupocliente,
            Pessoa fornecedor,
            GrupoPessoa grupofornecedor,
            Marca marca,
            Departamento departamento,
            Produto produto,
            GrupoProduto grupoproduto,
            SubGrupoProduto subgrupoproduto,
            Indicacao indicacao
            );

        /// <summary>
        /// All four Analise methods return VendaAnaliseDoisPeriodos rows; only the two that are not
        /// Devolucao variants accept nullable TipoVenda and StatusVenda filters.
        /// </summary>
        List<VendaAnaliseDoisPeriodos> AnaliseSortimento(DateTimeOffset datai,
            DateTimeOffset dataf,
            Empresa empresa,
            Departamento departamento,
            Marca marca,
            GrupoProduto grupoproduto,
            SubGrupoProduto subgrupoproduto,
            TipoVenda? tipo,
            StatusVenda? status);

        /// <summary>
        /// Takes the same arguments as AnaliseSortimento except tipo and status.
        /// </summary>
        List<VendaAnaliseDoisPeriodos> AnaliseSortimentoDevolucao(DateTimeOffset datai,
            DateTimeOffset dataf,
            Empresa empresa,
            Departamento departamento,
            Marca marca,
            GrupoProduto grupoproduto,
            SubGrupoProduto subgrupoproduto);

        /// <summary>
        /// AnaliseContribuicao drops the Departamento, Marca and product group filters of
        /// AnaliseSortimento, keeping only the dates, Empresa, tipo and status.
        /// </summary>
        List<VendaAnaliseDoisPeriodos> AnaliseContribuicao(DateTimeOffset datai,
            DateTimeOffset dataf,
            Empresa empresa,
            TipoVenda? tipo,
            StatusVenda? status);

        /// <summary>
        /// The narrowest analysis: only the two required dates and an Empresa.
        /// </summary>
        List<VendaAnaliseDoisPeriodos> AnaliseContribuicaoDevolucao(DateTimeOffset datai,
            DateTimeOffset dataf,
            Empresa empresa);
        /// <summary>
        /// incluirdevolucao is a required bool, so each caller passes true or false explicitly.
        /// </summary>
        List<VendaFormaCobranca> VendaPorFormaCobranca(DateTimeOffset datai,
            DateTimeOffset dataf,
            Empresa empresa,
            bool incluirdevolucao);
        /// <summary>
        /// ParceirosNaoVenderamDias and ParceirosNaoCompraramDias share one signature, an Empresa
        /// and an int dias, and both return RelatorioParceiro rows.
        /// </summary>
        List<RelatorioParceiro> ParceirosNaoVenderamDias(Empresa empresa, int dias);
        List<RelatorioParceiro> ParceirosNaoCompraramDias(Empresa empresa, int dias);
        }
}
