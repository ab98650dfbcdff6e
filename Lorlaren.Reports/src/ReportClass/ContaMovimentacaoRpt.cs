/*
 * Builds and runs the account reports: receipts for one movement or a transfer, movement lists, a
 * grouped listing, balances, a cash book, cash flow and a DRE statement. Each method follows the
 * same sequence. It sets the thermal flag where it applies and creates the report with GetReport.
 * It registers each input under a fixed name and enables it. It loads the template from
 * PathReports if that file exists, or from the embedded resource otherwise, then hands the report
 * to Executar. The using block disposes the Report after Executar returns. ListagemAgrupada also
 * reads the Agrupador property, so callers set it first.
 */
namespace Lorlaren.Reports.ReportClass
{
    using System.Collections.Generic;
    using System.IO;

    using FastReport;

    using Lorlaren.Business;
    using Lorlaren.Core.Dal;
    using Lorlaren.Core.Model;
    using Lorlaren.Reports.Properties;

    public sealed class ContaMovimentacaoRpt : ReportBase
    {
        #region Public Properties

        /// <summary>
        /// Grouping label sent to the grouped listing template as its Agrupador parameter. Only
        /// ListagemAgrupada reads it, and a null value is passed through unchanged.
        /// </summary>
        public string Agrupador { get; set; }

        #endregion Public Properties

        #region Public Methods

        public void ImprimirMovimentacao(ContaMovimentacao movimentacao, Usuario usuario)
        {
            // Set on the instance before GetReport creates the report. No method here sets it back
            // to false, so later calls on the same object keep it set.
            this.IsImpressaoTermica = true;

            using (Report relBase = this.GetReport())
            {
                /* Define os paramâtros de envio ao reporte */
                relBase.RegisterData(new[] { movimentacao }, "ContaMovimentacao");
                // The movement is wrapped in a one-element array, so this source holds exactly one
                // row. Enabling it lets the template loaded below use it.
                relBase.GetDataSource("ContaMovimentacao").Enabled = true;

                // Filled from Sessao.Current.Acesso.Usuario at print time, so it shows the user
                // logged into the current session. A null Sessao.Current or Acesso makes this line
                // throw a NullReferenceException.
                relBase.RegisterData(new[] { Sessao.Current.Acesso.Usuario }, "Usuario");
                relBase.GetDataSource("Usuario").Enabled = true;

                // A file with this name in PathReports overrides the embedded thermal template.
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaMovimentacao_termica.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaMovimentacao_termica.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptContaMovimentacao_termica));
                }

                this.Executar(relBase);
            }
        }

        /// <summary>
        /// Follows the same steps as ImprimirMovimentacao. It adds a one-row ContaDestino source
        /// for the receiving account and loads the transfer template.
        /// </summary>
        public void ImprimirTransferencia(ContaMovimentacao movimentacao, Conta contadestino, Usuario usuario)
        {
            this.IsImpressaoTermica = true;

            using (Report relBase = this.GetReport())
            {
                /* Define os paramâtros de envio ao reporte */
                relBase.RegisterData(new[] { movimentacao }, "ContaMovimentacao");
                relBase.GetDataSource("ContaMovimentacao").Enabled = true;

                // Registered under its own name so the template can print the destination account
                // separately from the source movement.
                relBase.RegisterData(new[] { contadestino }, "ContaDestino");
                relBase.GetDataSource("ContaDestino").Enabled = true;

                relBase.RegisterData(new[] { Sessao.Current.Acesso.Usuario }, "Usuario");
                relBase.GetDataSource("Usuario").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaTransferencia_termica.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaTransferencia_termica.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptContaTransferencia_termica));
                }

                this.Executar(relBase);
            }
        }

        /// <summary>
        /// Registers the whole list as ContaMovimentacao, one row per movement. An empty list is
        /// not checked for, so the template still loads and runs.
        /// </summary>
        public void ImprimirMovimentacoes(List<ContaMovimentacao> movimentacoes)
        {
            this.IsImpressaoTermica = true;

            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(movimentacoes, "ContaMovimentacao");
                relBase.GetDataSource("ContaMovimentacao").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaMovimentacao_A4.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaMovimentacao_A4.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptContaMovimentacao_A4));
                }

                this.Executar(relBase);
            }
        }

        /// <summary>
        /// Loads the grouped template and passes it the current Agrupador value.
        /// </summary>
        public void ListagemAgrupada(List<ContaMovimentacao> movimentacoes)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(movimentacoes, "ContaMovimentacao");
                relBase.GetDataSource("ContaMovimentacao").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaMovimentacaoAgrupada_A4.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaMovimentacaoAgrupada_A4.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptContaMovimentacaoAgrupada_A4));
                }

                // Set after Load, so the value is applied to the template that will actually run.
                // Setting it before Load would target a definition that Load then replaces.
                relBase.SetParameterValue("Agrupador", this.Agrupador);

                this.Executar(relBase);
            }
        }

        /// <summary>
        /// Takes ContaFechamento records instead of movements and registers them under a data
        /// source of that same name.
        /// </summary>
        public void ListagemSaldo(List<ContaFechamento> fechamentos)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(fechamentos, "ContaFechamento");
                relBase.GetDataSource("ContaFechamento").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaMovimentacaoSaldo_A4.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaMovimentacaoSaldo_A4.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptContaMovimentacaoSaldo_A4));
                }

                this.Executar(relBase);
            }
        }

        /// <summary>
        /// Same flow as the other A4 listings, but it loads the cash book template over the
        /// ContaMovimentacao rows.
        /// </summary>
        public void LivroCaixa(List<ContaMovimentacao> movimentacoes)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(movimentacoes, "ContaMovimentacao");
                relBase.GetDataSource("ContaMovimentacao").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaMovimentacaoLivroCaixa_A4.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptContaMovimentacaoLivroCaixa_A4.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptContaMovimentacaoLivroCaixa_A4));
                }

                this.Executar(relBase);
            }
        }


        /// <summary>
        /// Registers two separate sources, FluxoCaixa and Cheques. Their names must match the ones
        /// the template refers to, and either list may be empty.
        /// </summary>
        public void RelatorioFluxoCaixa(List<FluxoCaixa> fluxos, List<Cheque> cheques)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(fluxos, "FluxoCaixa");
                relBase.GetDataSource("FluxoCaixa").Enabled = true;

                relBase.RegisterData(cheques, "Cheques");
                relBase.GetDataSource("Cheques").Enabled = true;

                // The override file is looked up and loaded under exactly this name.
                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptfluxocaixalistagem_A4x")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptfluxocaixalistagem_A4x"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptfluxocaixalistagem_A4x));
                }

                this.Executar(relBase);
            }
        }

        /// <summary>
        /// Adds a third source, Movimentacoes, to the cash flow pair. It uses a different name from
        /// the ContaMovimentacao source the other methods register, so the analytic template has to
        /// refer to Movimentacoes.
        /// </summary>
        public void RelatorioFluxoCaixaAnalitico(List<FluxoCaixa> fluxos, List<Cheque> cheques, List<ContaMovimentacao> movimentacoes)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(fluxos, "FluxoCaixa");
                relBase.GetDataSource("FluxoCaixa").Enabled = true;

                relBase.RegisterData(cheques, "Cheques");
                relBase.GetDataSource("Cheques").Enabled = true;

                relBase.RegisterData(movimentacoes, "Movimentacoes");
                relBase.GetDataSource("Movimentacoes").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFluxoCaixaListagemAnalitica_A4")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptFluxoCaixaListagemAnalitica_A4"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptFluxoCaixaListagemAnalitica_A4));
                }

                this.Executar(relBase);
            }
        }

        /// <summary>
        /// Pairs the cash flow and cheque sources with PlanoContaMovimentacao rows, each registered
        /// and enabled before the template is loaded.
        /// </summary>
        public void RelatorioDRE(List<FluxoCaixa> fluxos, List<Cheque> cheques, List<PlanoContaMovimentacao> movimentacoes)
        {
            using (Report relBase = this.GetReport())
            {
                relBase.RegisterData(fluxos, "FluxoCaixa");
                relBase.GetDataSource("FluxoCaixa").Enabled = true;

                relBase.RegisterData(cheques, "Cheques");
                relBase.GetDataSource("Cheques").Enabled = true;

                relBase.RegisterData(movimentacoes, "PlanoContaMovimentacao");
                relBase.GetDataSource("PlanoContaMovimentacao").Enabled = true;

                if (File.Exists(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDRE_A4.frx")))
                {
                    relBase.Load(Path.Combine(ConfiguracaoLocal.Current.ConfiguracaoImpressao.PathReports, "rptDRE_A4.frx"));
                }
                else
                {
                    relBase.Load(new MemoryStream(Resources.rptDRE_A4x));
                }

                this.Executar(relBase);
            }
        }

        #endregion Public Methods
    }
}
