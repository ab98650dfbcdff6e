/*
 * Prints commission reports for people. Detailed listings take commission records as the
 * "PessoaComissao" source, and the two summary reports take PessoaComissaoSintetico rows as
 * "Dados". Every method sets IsImpressaoTermica to false before calling GetReport. The layout is
 * then loaded from the configured folder or from the embedded resource and run through Executar.
 */
using System.Collections.Generic;
using System.IO;
using FastReport;
using FastReport.Data;
using Lorlaren.Core.Model;

namespace Lorlaren.Reports.ReportClass
{
    /// <summary>
    /// Holds one summary row per person for the Sintetico and SinteticoParceiros reports: the
    /// person, the opening and closing balances, and the inflow and outflow totals. None of these
    /// values is computed here; the caller fills them in.
    /// </summary>
    public sealed class PessoaComissaoSintetico
    {
        public Pessoa Pessoa { get; set; }
        public decimal SaldoInicial { get; set; }
        public decimal SaldoFinal { get; set; }
        public decimal Entradas { get; set; }
        public decimal Saidas { get; set; }
    }

    public sealed class PessoaComissaoRpt : ReportBase
    {
        /// <summary>
        /// Accepts any IEnumerable of commissions. The title and the thermal flag are both set
        /// before GetReport is called.
        /// </summary>
        public void Imprimir(IEnumerable<PessoaComissao> comissoes)
        {
            IsImpressaoTermica = false;
            Titulo = "Listagem de Comissões";
            using (Report rel = GetReport())
            {
                rel.RegisterData(comissoes, "PessoaComissao");
                rel.GetDataSource("PessoaComissao").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaComissao.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaComissao.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptPessoaComissao));
                }
                Executar(rel);
            }

        }
        /// <summary>
        /// Registers the summary rows as "Dados" and prints them with the
        /// rptPessoaComissao_Sintetico2 layout. Titulo is left untouched.
        /// </summary>
        public void Sintetico(List<PessoaComissaoSintetico> dados)
        {
            IsImpressaoTermica = false;
            using (Report rel = GetReport())
            {
                rel.RegisterData(dados, "Dados");
                rel.GetDataSource("Dados").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaComissao_Sintetico2.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaComissao_Sintetico2.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptPessoaComissao_Sintetico2));
                }
                Executar(rel);
            }
        }

        /// <summary>
        /// Uses the same "Dados" rows as Sintetico, but with the rptPessoaComissao_Sintetico
        /// layout. Titulo is also left untouched here.
        /// </summary>
        public void SinteticoParceiros(List<PessoaComissaoSintetico> dados)
        {
            IsImpressaoTermica = false;
            using (Report rel = GetReport())
            {
                rel.RegisterData(dados, "Dados");
                rel.GetDataSource("Dados").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaComissao_Sintetico.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptPessoaComissao_Sintetico.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptPessoaComissao_Sintetico));
                }
                Executar(rel);
            }
        }

        /// <summary>
        /// Prints commission records as the "PessoaComissao" source with the
        /// rptListagemNaoComissionadosXDias layout.
        /// </summary>
        public void ListagemNaoComissionadosXDias(List<PessoaComissao> pessoacomissao)
        {
            IsImpressaoTermica = false;
            // The title contains the literal text "...", and this method does not insert any
            // number of days into it.
            Titulo = "Listagem Não Comissionados a ... dias";
            using (Report rel = GetReport())
            {
                rel.RegisterData(pessoacomissao, "PessoaComissao");
                rel.GetDataSource("PessoaComissao").Enabled = true;
                if (File.Exists(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptListagemNaoComissionadosXDias.frx")))
                {
                    rel.Load(Path.Combine(Business.ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptListagemNaoComissionadosXDias.frx"));
                }
                else
                {
                    rel.Load(new MemoryStream(global::Lorlaren.Reports.Properties.Resources.rptListagemNaoComissionadosXDias));
                }
                Executar(rel);
            }
        }
    }
}
