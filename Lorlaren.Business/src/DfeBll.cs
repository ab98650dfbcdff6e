/*
 * Builds, checks, stores and deletes fiscal documents (Dfe) and their items through the DAL
 * classes, with all database work running on a Conexao the caller passes in. The Novo overloads
 * build a document from a sale, stock transfer, customer return, supplier return or bonus: each
 * takes the next number from the numbering record, creates items with taxes from the matching
 * fiscal table and runs CalcularTotais. When asked to save, each then runs Validar, Salvar and the
 * numbering update, in that order. CalcularTotais rebuilds the totals from per-item values rounded
 * to two places, and ValidarRegrasNegocio later recomputes the ICMS group the same way to catch
 * totals that no longer match the items. Validar and ValidarRegrasNegocio gather every problem
 * into one ArgumentException, and their bool overloads log it and hand back the message instead.
 * Other methods link imported documents to open purchase orders, estimate freight and check SPED
 * CST equivalences.
 */
using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    public static class DfeBll
    {
        /// <summary>
        /// Rebuilds dfe.Totais from the items, so it must run after items or their values change
        /// and before ValidarRegrasNegocio, which compares against what it stores. Every figure is
        /// the sum of per-item values, each rounded to two places before adding.
        /// </summary>
        public static void CalcularTotais(Dfe dfe)
        {
            // A fresh totals object drops every value from an earlier call; with no items the
            // method returns here and leaves that fresh object as the totals.
            dfe.Totais = new DfeTotal();
            if (!dfe.Itens.Any())
            {
                return;
            }
            // Every item gets a back-reference to this document before any of its values are read
            // by the sums below.
            dfe.Itens.ForEach(i => i.Dfe = dfe);
            // The ICMS (goods) totals cover only non-service items, while the IBS/CBS totals
            // follow their own per-item indicator flags.
            dfe.Totais.IcmsTotal = GetTotaisIcms(dfe);
            dfe.Totais.IbsCbsTotal = GetTotaisIbsCbs(dfe);
            // Total2 is zero for the company's own documents. For third-party ones every item must
            // have DadosCompra, because it is read here without a null check; on the next line a
            // missing DadosCompra simply counts as zero.
            dfe.Totais.Total2 = dfe.EmissaoPropria ? Decimal.Zero : dfe.Itens.Sum(i => Funcoes.Arredondar(i.DadosCompra.TotalSimples2, 2));
            dfe.Totais.IcmsDestacado = dfe.Itens.Sum(i => i.DadosCompra?.IcmsDestacado ?? decimal.Zero);
            // The ISSQN group is filled only when at least one item is a service, and only service
            // items enter it. Their Issqn, Pis and Cofins must be set, as they are read without
            // null checks.
            if (dfe.Itens.Exists(i => i.IsServico))
            {
                dfe.Totais.IssqnTotal = dfe.Totais.IssqnTotal ?? new DfeTotalIssqn();
                // Example: service items with TotalSimples 100.004 and 50.006 contribute 100.00
                // and 50.01, giving 150.01.
                dfe.Totais.IssqnTotal.ServicoValor = dfe.Itens.Where(i => i.IsServico).Sum(i => Funcoes.Arredondar(i.TotalSimples, 2));
                dfe.Totais.IssqnTotal.DescontoIncondicionadoValor = dfe.Itens.Where(i => i.IsServico).Sum(i => Funcoes.Arredondar(i.Issqn.DescontoIncondicionadoValor, 2));
                dfe.Totais.IssqnTotal.DescontoCondicionadoValor = dfe.Itens.Where(i => i.IsServico).Sum(i => Funcoes.Arredondar(i.Issqn.DescontoCondicionadoValor, 2));
                dfe.Totais.IssqnTotal.RetencoesOutroValor = dfe.Itens.Where(i => i.IsServico).Sum(i => Funcoes.Arredondar(i.Issqn.OutrasRetencoes, 2));
                dfe.Totais.IssqnTotal.DeducaoBaseCalculoValor = dfe.Itens.Where(i => i.IsServico).Sum(i => Funcoes.Arredondar(i.Issqn.BaseCalculoDeducaoValor, 2));
                dfe.Totais.IssqnTotal.IssqnBaseCalculo = dfe.Itens.Where(i => i.IsServico).Sum(i => Funcoes.Arredondar(i.Issqn.BaseCalculo, 2));
                dfe.Totais.IssqnTotal.IssRetencaoValor = dfe.Itens.Where(i => i.IsServico).Sum(i => Funcoes.Arredondar(i.Issqn.RetencaoIssValor, 2));
                dfe.Totais.IssqnTotal.PisValor = dfe.Itens.Where(i => i.IsServico).Sum(i => Funcoes.Arredondar(i.Pis.Valor, 2));
                dfe.Totais.IssqnTotal.CofinsValor = dfe.Itens.Where(i => i.IsServico).Sum(i => Funcoes.Arredondar(i.Cofins.Valor, 2));
            }
            // Retained PIS and COFINS are summed over all items, goods and services alike, and a
            // missing PisSt or CofinsSt counts as zero.
            dfe.Totais.RetencoesTotal = dfe.Totais.RetencoesTotal ?? new DfeTotalRetTrib();
            dfe.Totais.RetencoesTotal.PisRetidoValor = dfe.Itens.Sum(i => Funcoes.Arredondar(i.PisSt?.Valor ?? decimal.Zero, 2));
            dfe.Totais.RetencoesTotal.CofinsRetidoValor = dfe.Itens.Sum(i => Funcoes.Arredondar(i.CofinsSt?.Valor ?? decimal.Zero, 2));
        }

        /// <summary>
        /// Sums each ICMS-group field over non-service items only, rounding each item's value to
        /// two places before adding, and counts a missing tax group (Icms, Ii, Ipi and so on) as
        /// zero. Example: two goods items with IcmsValor 1.234 each give 1.23 + 1.23 = 2.46, not
        /// the 2.47 you would get by rounding the raw sum. ValidarRegrasNegocio calls this again to
        /// recompute and compare.
        /// </summary>
        private static DfeTotalIcms GetTotaisIcms(Dfe dfe)
        {
            return new DfeTotalIcms
            {
                ProdutosValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.TotalSimples, 2)),
                FreteValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.FreteValor, 2)),
                SeguroValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.SeguroValor, 2)),
                DescontoValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.DescontoValor, 2)),
                OutrosValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.OutrasDespesasValor, 2)),
                IcmsBaseCalculo = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Icms?.IcmsBaseCalculo ?? decimal.Zero, 2)),
                IcmsValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Icms?.IcmsValor ?? decimal.Zero, 2)),
                IcmsValorDesonerado = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Icms?.IcmsValorDesonerado ?? decimal.Zero, 2)),
                IcmsStBaseCalculo = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Icms?.IcmsStBaseCalculo ?? decimal.Zero, 2)),
                IcmsStValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Icms?.IcmsStValor ?? decimal.Zero, 2)),
                IiValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Ii?.Valor ?? decimal.Zero, 2)),
                IpiValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Ipi?.Valor ?? decimal.Zero, 2)),
                PisValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Pis?.Valor ?? decimal.Zero, 2)),
                CofinsValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Cofins?.Valor ?? decimal.Zero, 2)),
                FcpValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Icms?.FcpValor ?? decimal.Zero, 2)),
                FcpStValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Icms?.FcpStValor ?? decimal.Zero, 2)),
                FcpStRetidoValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Icms?.FcpStRetidoValor ?? decimal.Zero, 2)),
                IpiDevolValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.ImpostoDevolvido?.IpiDevolvidoValor ?? decimal.Zero, 2)),
                IcmsUfRemetenteValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.IcmsUfDestino?.UfRemetValor ?? decimal.Zero, 2)),
                IcmsUfDestValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.IcmsUfDestino?.UfDestValor ?? decimal.Zero, 2)),
                FcpUfDestValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.IcmsUfDestino?.FcpUfDestinoValor ?? decimal.Zero, 2)),
                TributosValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.TributosValor, 2)),
                TotalValor = dfe.Itens.Where(i => !i.IsServico).Sum(i => Funcoes.Arredondar(i.Total, 2)),
            };
        }

        /// <summary>
        /// Builds the IBS/CBS totals. Each field includes only items whose IbsCbs has the matching
        /// indicator set: Ind_gIbsCbs for regular values, Ind_gDif for deferrals, Ind_gIbsCbsMono
        /// for single-phase values, and Ind_gMonoRet or Ind_gMonoReten for the two retained groups.
        /// Items without IbsCbs drop out through "?? false". The two IBS retained fields both read
        /// IbsMonoRetValor and differ only in which flag selects the items, and the same holds for
        /// the two CBS counterparts.
        /// </summary>
        private static DfeTotalIbsCbs GetTotaisIbsCbs(Dfe dfe)
        {
            return new DfeTotalIbsCbs
            {
                IbsCbsBaseCalculo = dfe.Itens.Where(i => i.IbsCbs?.Ind_gIbsCbs ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.BaseCalculo ?? decimal.Zero, 2)),
                IbsUfValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gIbsCbs ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.IbsUfValor ?? decimal.Zero, 2)),
                IbsUfDifValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gDif ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.IbsUfDiferimentoValor ?? decimal.Zero, 2)),
                IbsMunValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gIbsCbs ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.IbsMunValor ?? decimal.Zero, 2)),
                IbsMunDifValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gDif ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.IbsMunDiferimentoValor ?? decimal.Zero, 2)),
                CbsValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gIbsCbs ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.CbsValor ?? decimal.Zero, 2)),
                CbsDifValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gDif ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.CbsDiferimentoValor ?? decimal.Zero, 2)),
                IbsMonoValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gIbsCbsMono ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.IbsMonoValor ?? decimal.Zero, 2)),
                IbsMonoRetidoValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gMonoRet ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.IbsMonoRetValor ?? decimal.Zero, 2)),
                IbsMonoRetencaoValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gMonoReten ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.IbsMonoRetValor ?? decimal.Zero, 2)),
                CbsMonoValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gIbsCbsMono ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.CbsMonoValor ?? decimal.Zero, 2)),
                CbsMonoRetidoValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gMonoRet ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.CbsMonoRetValor ?? decimal.Zero, 2)),
                CbsMonoRetencaoValor = dfe.Itens.Where(i => i.IbsCbs?.Ind_gMonoReten ?? false).Sum(i => Funcoes.Arredondar(i.IbsCbs?.CbsMonoRetValor ?? decimal.Zero, 2)),
            };
        }

        /// <summary>
        /// Non-throwing wrapper that runs the full validation, item checks included. On any
        /// exception it logs it, puts its message into resposta and returns false; on success
        /// resposta is left untouched.
        /// </summary>
        public static bool Validar(Dfe dfe, Conexao conexao, ref string resposta)
        {
            try
            {
                Validar(dfe, conexao, true);
                return true;
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Collects every problem as one line in motivo instead of stopping at the first, then
        /// throws a single ArgumentException that lists them all. When validaritens is true, each
        /// item is also checked through DfeItemBll.Validar on the same connection.
        /// </summary>
        public static void Validar(Dfe dfe, Conexao conexao, bool validaritens = true)
        {
            var motivo = new StringBuilder();
            // The two party checks exclude each other: if an own NF-e lacks its recipient, the
            // issuer check is skipped. An Id of 0 counts the same as a missing party.
            if (dfe.IsNFePropria && dfe.IsNFe && (dfe.Destinatario == null || dfe.Destinatario.Id == 0))
            {
                motivo.AppendLine("O destinatário não foi selecionado");
            }
            else if (dfe.IsNFeTerceiro && (dfe.Emitente == null || dfe.Emitente.Id == 0))
            {
                motivo.AppendLine("O emitente não foi selecionado");
            }
            // The cupom CPF/CNPJ and the access key are checked only when filled, so an empty
            // value passes.
            if (Funcoes.IsNotNull(dfe.CnpjCupom) && !Funcoes.ValidarCpfCnpj(Funcoes.OnlyNumber(dfe.CnpjCupom, false, false), false, false))
            {
                motivo.AppendLine("O Cpf/Cnpj do cupom fiscal é inválido");
            }
            if (Funcoes.IsNotNull(dfe.ChaveAcesso) && !Funcoes.ValidarChaveDfe(dfe.ChaveAcesso))
            {
                motivo.AppendLine("A chave de acesso do DFe está inválida");
            }
            if (dfe.NaturezaOperacao == null || dfe.NaturezaOperacao.Id == 0)
            {
                motivo.AppendLine("A natureza da operação não foi selecionada");
            }
            if (validaritens)
            {
                // An empty item list is reported, and the loop below then has nothing to check.
                if (!dfe.Itens.Any())
                {
                    motivo.AppendLine("Nenhum item foi adicionado ao DFe");
                }
                foreach (var item in dfe.Itens)
                {
                    string retorno = "";
                    if (!DfeItemBll.Validar(item, conexao, ref retorno))
                    {
                        // Each failing item adds a header in the form "[#product id - product
                        // name]", followed on the next line by that item's own messages.
                        motivo.AppendLine(string.Format("[#{0} - {1}]{2}{3}", item.Produto.Id, item.Produto.Nome, Environment.NewLine, retorno));
                    }
                }
            }
            // Trimming removes the trailing newline that AppendLine leaves, so an empty builder
            // means no problem was found and nothing is thrown.
            if (Funcoes.IsNotNull(motivo.ToString().Trim()))
            {
                throw new ArgumentException(motivo.ToString().Trim());
            }
        }

        /// <summary>
        /// Uses the same non-throwing pattern as the Validar wrapper: on failure it logs, returns
        /// the message in resposta and returns false.
        /// </summary>
        public static bool ValidarRegrasNegocio(Dfe dfe, ref string resposta)
        {
            try
            {
                ValidarRegrasNegocio(dfe);
                return true;
            }
            catch (Exception ex)
            {
                Funcoes.GravarLog(ex);
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks consistency rules that depend on totals already being computed: addresses,
        /// billing and payment sums, referenced documents, and each ICMS total against a fresh
        /// recomputation from the items. It reads dfe.Totais.IcmsTotal without null checks, so
        /// totals must already exist, either from CalcularTotais or loaded. Like Validar, it
        /// gathers all messages and throws one ArgumentException.
        /// </summary>
        public static void ValidarRegrasNegocio(Dfe dfe)
        {
            var motivo = new StringBuilder();
            //Modelo 55
            if (dfe.Modelo == DfeModelo.NFe)
            {
                //Indicador marcado como NFC-e com amarração de PRESENCA_COMPRADOR = ENTREGA_DOMICILIO
                if (dfe.PresencaComprador.GetValueOrDefault() == DfePresencaComprador.EntregaDomicilio)
                {
                    motivo.AppendLine("NF-e com indicativo de NFC-e com entrega à domicilio");
                }
            }
            // Delivery and pickup addresses are validated only when present and filled; an
            // unfilled address is skipped rather than reported.
            if (dfe.EnderecoEntrega?.Endereco != null && dfe.EnderecoEntrega.Endereco.IsPreenchido)
            {
                string retorno = "";
                if (!EnderecoBll.Validar(dfe.EnderecoEntrega.Endereco, ref retorno))
                {
                    motivo.AppendLine("[Endereço de entrega] - " + retorno);
                }
            }
            if (dfe.EnderecoRetirada?.Endereco != null && dfe.EnderecoRetirada.Endereco.IsPreenchido)
            {
                string retorno = "";
                if (!EnderecoBll.Validar(dfe.EnderecoRetirada.Endereco, ref retorno))
                {
                    motivo.AppendLine("[Endereço de retirada] - " + retorno);
                }
            }
            if (dfe.DadosCobranca != null && dfe.DadosCobranca.IsPreenchido && dfe.DadosCobranca.Duplicatas.Any())
            {
                // The comparison is exact, with no tolerance. Example: a total of 100.00 split
                // into three duplicates of 33.33 sums to 99.99 and is reported.
                if (dfe.Totais.IcmsTotal.TotalValor != dfe.DadosCobranca.Duplicatas.Sum(d => d.Valor))
                {
                    motivo.AppendLine("O total das cobranças não bate com o total da NFe");
                }
            }
            if (dfe.DadosPagamento != null && dfe.DadosPagamento.Detalhes.Any())
            {
                // The payments must equal the document total plus the change. Example: a total of
                // 95.00 with troco 5.00 needs payments summing to 100.00.
                if (dfe.Totais.IcmsTotal.TotalValor + dfe.DadosPagamento.Troco != dfe.DadosPagamento.Detalhes.Sum(d => d.ValorPagamento))
                {
                    motivo.AppendLine("O total dos pagamentos com o troco não bate com o total da NFe");
                }
            }
            if (dfe.Finalidade == DfeFinalidade.Devolucao
                || dfe.Finalidade == DfeFinalidade.Complementar
                || dfe.Finalidade == DfeFinalidade.Ajuste)
            {
                // Return, complementary and adjustment documents must reference at least one other
                // document; a null list is treated like an empty one.
                if (dfe.DocumentosReferenciados == null || !dfe.DocumentosReferenciados.Any())
                {
                    motivo.AppendLine("Finalidade do DFe é \"" + Funcoes.GetEnumDescription(dfe.Finalidade) + "\" e não tem nenhum documento referenciado ao Dfe");
                }
            }
            // Recomputes the ICMS group from the current items with the same per-item rounding as
            // CalcularTotais, so any difference means items or totals changed after the totals
            // were computed. Only the ICMS group is compared here; the IBS/CBS, ISSQN and
            // retention totals are not.
            var totalCalc = GetTotaisIcms(dfe);
            if (totalCalc.ProdutosValor != dfe.Totais.IcmsTotal.ProdutosValor)
            {
                motivo.AppendLine("O total dos produtos difere do somatório dos itens");
            }
            if (totalCalc.FreteValor != dfe.Totais.IcmsTotal.FreteValor)
            {
                motivo.AppendLine("O total do frete difere do somatório dos itens");
            }
            if (totalCalc.SeguroValor != dfe.Totais.IcmsTotal.SeguroValor)
            {
                motivo.AppendLine("O total do seguro difere do somatório dos itens");
            }
            if (totalCalc.DescontoValor != dfe.Totais.IcmsTotal.DescontoValor)
            {
                motivo.AppendLine("O total do desconto difere do somatório dos itens");
            }
            if (totalCalc.OutrosValor != dfe.Totais.IcmsTotal.OutrosValor)
            {
                motivo.AppendLine("O total dos adicionais difere do somatório dos itens");
            }
            if (totalCalc.OutrosValor != dfe.Totais.IcmsTotal.OutrosValor)
            {
                motivo.AppendLine("O total dos adicionais difere do somatório dos itens");
            }
            if (totalCalc.IcmsBaseCalculo != dfe.Totais.IcmsTotal.IcmsBaseCalculo)
            {
                motivo.AppendLine("A Base de Calculo do Icms difere do somatório dos itens");
            }
            if (totalCalc.IcmsValor != dfe.Totais.IcmsTotal.IcmsValor)
            {
                motivo.AppendLine("O valor do Icms difere do somatório dos itens");
            }
            if (totalCalc.IcmsValorDesonerado != dfe.Totais.IcmsTotal.IcmsValorDesonerado)
            {
                motivo.AppendLine("O valor do Icms Desonerado difere do somatório dos itens");
            }
            if (totalCalc.IcmsStBaseCalculo != dfe.Totais.IcmsTotal.IcmsStBaseCalculo)
            {
                motivo.AppendLine("A Base de Calculo do Icms ST difere do somatório dos itens");
            }
            if (totalCalc.IcmsStValor != dfe.Totais.IcmsTotal.IcmsStValor)
            {
                motivo.AppendLine("O valor do Icms ST difere do somatório dos itens");
            }
            if (totalCalc.IiValor != dfe.Totais.IcmsTotal.IiValor)
            {
                motivo.AppendLine("O valor do Imposto de Importação difere do somatório dos itens");
            }
            if (totalCalc.IpiValor != dfe.Totais.IcmsTotal.IpiValor)
            {
                motivo.AppendLine("O valor do IPI difere do somatório dos itens");
            }
            if (totalCalc.PisValor != dfe.Totais.IcmsTotal.PisValor)
            {
                motivo.AppendLine("O valor do PIS difere do somatório dos itens");
            }
            if (totalCalc.CofinsValor != dfe.Totais.IcmsTotal.CofinsValor)
            {
                motivo.AppendLine("O valor do Cofins difere do somatório dos itens");
            }
            if (totalCalc.FcpValor != dfe.Totais.IcmsTotal.FcpValor)
            {
                motivo.AppendLine("O valor do FCP difere do somatório dos itens");
            }
            if (totalCalc.FcpStValor != dfe.Totais.IcmsTotal.FcpStValor)
            {
                motivo.AppendLine("O valor do FCP ST difere do somatório dos itens");
            }
            if (totalCalc.FcpStRetidoValor != dfe.Totais.IcmsTotal.FcpStRetidoValor)
            {
                motivo.AppendLine("O valor do FCP ST Retido difere do somatório dos itens");
            }
            if (totalCalc.IpiDevolValor != dfe.Totais.IcmsTotal.IpiDevolValor)
            {
                motivo.AppendLine("O valor do IPI Devolvido difere do somatório dos itens");
            }
            if (totalCalc.IcmsUfRemetenteValor != dfe.Totais.IcmsTotal.IcmsUfRemetenteValor)
            {
                motivo.AppendLine("O valor do Icms Para Uf Do Remetente difere do somatório dos itens");
            }
            if (totalCalc.IcmsUfDestValor != dfe.Totais.IcmsTotal.IcmsUfDestValor)
            {
                motivo.AppendLine("O valor do Icms Para Uf do Destinatário difere do somatório dos itens");
            }
            if (totalCalc.FcpUfDestValor != dfe.Totais.IcmsTotal.FcpUfDestValor)
            {
                motivo.AppendLine("O valor do FCP Para Uf do Destinatário difere do somatório dos itens");
            }
            if (totalCalc.TotalValor != dfe.Totais.IcmsTotal.TotalValor)
            {
                motivo.AppendLine("O valor do DFe difere do somatório dos itens");
            }
            // For third-party documents, the stored Total2 and IcmsDestacado are compared with
            // plain item sums. Total2 was stored as a sum of per-item rounded values, so the two
            // match when every item's TotalSimples2 already has at most two decimal places. Every
            // item must have DadosCompra here.
            if (!dfe.EmissaoPropria)
            {
                if (dfe.Totais.Total2 != dfe.Itens.Sum(i => i.DadosCompra.TotalSimples2))
                {
                    motivo.AppendLine("O valor 2 dos itens não corresponde ao total informado");
                }
                if (dfe.Totais.IcmsDestacado != dfe.Itens.Sum(i => i.DadosCompra.IcmsDestacado))
                {
                    motivo.AppendLine("O valor do icms destacado dos itens não corresponde ao valor do icms destacado dos itens");
                }
            }
            if (Funcoes.IsNotNull(motivo.ToString().Trim()))
            {
                throw new ArgumentException(motivo.ToString().Trim());
            }
        }

        /// <summary>
        /// Persists the document and all its dependent groups inside the caller's transaction. The
        /// stored version is loaded first, so that groups emptied in memory and items removed from
        /// the list can be deleted from the database. The document row is saved before anything
        /// that points to it.
        /// </summary>
        public static void Salvar(Dfe dfe, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }
            // dfeSql stays null for a new document (Id 0), which skips every deletion branch
            // below.
            Dfe dfeSql = null;
            if (dfe?.Id > 0)
            {
                dfeSql = new DfeDal(conexao).Carregar(dfe.Id, CargaBusca.Completa);
            }
            new DfeDal(conexao).Salvar(dfe);
            // Each optional group follows the same pattern. A filled group gets its back-reference
            // and is saved; otherwise, if the stored copy had a filled group, that stored group is
            // deleted. An unfilled group with nothing stored does nothing.
            if (dfe.EnderecoEntrega != null && dfe.EnderecoEntrega.IsPreenchido)
            {
                dfe.EnderecoEntrega.Dfe = dfe;
                new DfeEnderecoDal(conexao).Salvar(dfe.EnderecoEntrega);
            }
            else if (dfeSql != null && dfeSql.EnderecoEntrega != null && dfeSql.EnderecoEntrega.IsPreenchido)
            {
                new DfeEnderecoDal(conexao).Excluir(dfeSql.EnderecoEntrega.Dfe, DfeEnderecoTipo.Entrega);
            }
            if (dfe.EnderecoRetirada != null && dfe.EnderecoRetirada.IsPreenchido)
            {
                dfe.EnderecoRetirada.Dfe = dfe;
                new DfeEnderecoDal(conexao).Salvar(dfe.EnderecoRetirada);
            }
            else if (dfeSql != null && dfeSql.EnderecoRetirada != null && dfeSql.EnderecoRetirada.IsPreenchido)
            {
                new DfeEnderecoDal(conexao).Excluir(dfeSql.EnderecoRetirada.Dfe, DfeEnderecoTipo.Retirada);
            }
            if (dfe.DadosCompra != null && dfe.DadosCompra.IsPreenchido)
            {
                dfe.DadosCompra.Dfe = dfe;
                new DfeCompraDal(conexao).Salvar(dfe.DadosCompra);
            }
            else if (dfeSql != null && dfeSql.DadosCompra != null && dfeSql.DadosCompra.IsPreenchido)
            {
                new DfeCompraDal(conexao).Excluir(dfe);
            }
            if (dfe.DadosExportacao != null && dfe.DadosExportacao.IsPreenchido)
            {
                dfe.DadosExportacao.Dfe = dfe;
                new DfeExportacaoDal(conexao).Salvar(dfe.DadosExportacao);
            }
            else if (dfeSql != null && dfeSql.DadosExportacao != null && dfeSql.DadosExportacao.IsPreenchido)
            {
                new DfeExportacaoDal(conexao).Excluir(dfe);
            }
            // These dependents are handed to their own business classes, which decide for
            // themselves what to save or delete.
            DfeTransporteBll.Salvar(dfe, conexao);
            DfeCobrancaBll.Salvar(dfe, conexao);
            DfePagamentoBll.Salvar(dfe, conexao);
            DfeDoctoReferenciadoBll.Salvar(dfe, conexao);
            DfeCanaBll.Salvar(dfe, conexao);
            // The totals must already exist; they are saved after the document, with a
            // back-reference to it.
            dfe.Totais.Dfe = dfe;
            new DfeTotalDal(conexao).Salvar(dfe.Totais);
            if (dfeSql != null)
            {
                // Stored items whose Id no longer appears in the current list are deleted before
                // the current items are saved. New items do not appear in the stored list, so they
                // are never candidates for deletion.
                foreach (var item in dfeSql.Itens.Where(a => !dfe.Itens.Exists(d => d.Id == a.Id)))
                {
                    DfeItemBll.Excluir(item, dfe, conexao);
                }
            }
            // Every current item is saved, new and existing alike.
            foreach (var item in dfe.Itens)
            {
                DfeItemBll.Salvar(item, conexao);
            }
        }

        /// <summary>
        /// Deletes a document and everything attached to it inside the caller's transaction. The
        /// document is reloaded by Id, so the caller's in-memory data is ignored, and an Id that no
        /// longer exists makes this a silent no-op.
        /// </summary>
        public static void Excluir(Dfe dfe, Conexao conexao)
        {
            if (conexao == null || !conexao.InTransaction)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }
            dfe = new DfeDal(conexao).Carregar(dfe.Id);
            if (dfe == null)
            {
                return;
            }
            // Own documents can be deleted only while Pendente; third-party documents only while
            // no stock entry has been recorded for them.
            if (dfe.EmissaoPropria)
            {
                if (dfe.Status != DfeStatus.Pendente)
                {
                    throw new ArgumentException("Não é possível excluir Dfe com status \"" + Funcoes.GetEnumDescription(dfe.Status) + "\"");
                }
            }
            else
            {
                if (new DfeEntradaEstoqueDal(conexao).Carregar(dfe) != null)
                {
                    throw new ArgumentException("Não é possível alterar os atendimento de uma DFe que já teve entrada no estoque");
                }
            }
            // Dependents are removed first and the document row last, so nothing is left pointing
            // at a removed document. The items are listed from the database rather than taken from
            // memory.
            new DfeEnderecoDal(conexao).Excluir(dfe, DfeEnderecoTipo.Entrega);
            new DfeEnderecoDal(conexao).Excluir(dfe, DfeEnderecoTipo.Retirada);
            new DfeCompraDal(conexao).Excluir(dfe);
            new DfeExportacaoDal(conexao).Excluir(dfe);
            DfeTransporteBll.Excluir(dfe, conexao);
            DfeCobrancaBll.Excluir(dfe, conexao);
            DfePagamentoBll.Excluir(dfe, conexao);
            DfeDoctoReferenciadoBll.Excluir(dfe, conexao);
            DfeCanaBll.Excluir(dfe, conexao);
            new DfeTotalDal(conexao).Excluir(dfe);
            dfe.Itens = new DfeItemDal(conexao).Listar(dfe, null, null, false, CargaBusca.Simples);
            foreach (var item in dfe.Itens)
            {
                DfeItemBll.Excluir(item, dfe, conexao);
            }
            new DfeDal(conexao).Excluir(dfe.Id);
        }

        /// <summary>
        /// Turns the billing duplicates into payable invoices, one per duplicate, ordered by due
        /// date and then Id, with parcels numbered from 1. Example: document number 123 with three
        /// duplicates gives Documento "123/1", "123/2" and "123/3". DadosCobranca must not be null,
        /// and no duplicates yields an empty list. The company comes from the current session
        /// rather than from the document; the billing form and account plan come from the financial
        /// configuration. Nothing is saved here.
        /// </summary>
        public static List<Fatura> CalcularFaturas(Dfe _dfe)
        {
            var faturas = new List<Fatura>();
            int p = 1;
            foreach (var item in _dfe.DadosCobranca.Duplicatas.OrderBy(d => d.Vencimento).ThenBy(d => d.Id))
            {
                var fatura = new Fatura
                {
                    Tipo = FaturaTipo.ContasPagar,
                    IdEmpresa = Sessao.Current.Acesso.Empresa.Id,
                    Pessoa = _dfe.Emitente,
                    Vencimento = item.Vencimento,
                    FormaCobranca = Configuracao.Current.ConfiguracaoFinanceiro.FormaCobrancaCompra,
                    Documento = $"{_dfe.Numero}/{p}",
                    Parcela = (short)p,
                    Descricao = $"Documento gerado pelo DFe Id {_dfe.Id}",
                    Valor = item.Valor,
                    PlanoConta = Configuracao.Current.ConfiguracaoFinanceiro.PlanoContasCompra,
                    IsFiscal = true,
                    DfeProxy = _dfe,
                };
                faturas.Add(fatura);
                p++;
            }
            return faturas;
        }

        /// <summary>
        /// Prepares a document for transmission: renumbers the items, recomputes each item's
        /// approximate tax amount from the NCM table for the issuer's state, fills a missing CEST
        /// for some ICMS codes, and saves each adjusted item and then the totals. An item whose NCM
        /// is not in the table aborts with an ArgumentException, after earlier items have already
        /// been saved on the connection.
        /// </summary>
        public static void AjustarParaEmitir(Dfe dfe, Empresa emitente, Conexao conexao)
        {
            dfe.Totais.IcmsTotal.TributosValor = 0;
            // Items are numbered 1, 2, 3 and so on in Id order, whatever their order in the list.
            int numeroItem = 1;
            foreach (var item in dfe.Itens.OrderBy(i => i.Id))
            {
                item.NumeroItem = numeroItem++;
                var tabelaNcm = new TabelaNcmDal(conexao).Carregar(emitente.EnderecoCidade.Uf, item.Ncm);
                if (tabelaNcm == null)
                {
                    throw new ArgumentException("Ncm \"" + item.Ncm + "\" não localizado no bano de dados");
                }
                // The three rates are percentages added together. Example: national 13.45, state
                // 18 and municipal 0 give 31.45 / 100 × an item total of 200.00 = 62.90.
                item.TributosValor = Funcoes.Arredondar(((tabelaNcm.Nacional + tabelaNcm.Estadual + tabelaNcm.Municipal) / 100) * item.Total, 2);
                // A CEST is looked up only when the item has none and its ICMS CST/CSOSN parses to
                // one of the listed codes; text that doesn't parse becomes -1 and never matches.
                // The first CEST returned for the NCM is used, and if none is found the field
                // stays empty.
                if (new int[] { 10, 30, 60, 70, 90, 201, 202, 500 }.Contains(Funcoes.StrToIntDef(item.Icms.IcmsCstCsonsn, -1)) && Funcoes.IsNull(item.Cest))
                {
                    var lstCest = new TabelaCestDal(conexao).BuscarPeloNcm(item.Ncm);
                    if (lstCest.Any())
                    {
                        item.Cest = lstCest.FirstOrDefault().Numero;
                    }
                }
                new DfeItemDal(conexao).SalvarAjusteEmissao(item);
                // The document total is the sum of the already-rounded item values, starting from
                // the zero set above.
                dfe.Totais.IcmsTotal.TributosValor += item.TributosValor;
            }
            new DfeTotalDal(conexao).Salvar(dfe.Totais);
        }

        /// <summary>
        /// Creates an unsaved document whose defaults depend only on propria. Own documents are
        /// outgoing, for a final consumer and use the sale nature; third-party ones are incoming
        /// and use the purchase nature. The environment follows the local production setting, and
        /// buyer presence starts as in-person.
        /// </summary>
        public static Dfe Novo(int empresa, bool propria)
        {
            return new Dfe
            {
                IdEmpresa = empresa,
                EmissaoPropria = propria,
                Versao = "4.00",
                VersaoAplicativo = Configuracao.Current.VersaoApp.ToString(),
                Ambiente = ((ConfiguracaoLocal.Current.ConfiguracaoDfe.AmbienteProducao) ? DfeAmbiente.Producao : DfeAmbiente.Homologacao),
                Tipo = propria ? DfeTipo.Saida : DfeTipo.Entrada,
                PresencaComprador = DfePresencaComprador.Presencial,
                IsConsumidorFinal = propria,
                NaturezaOperacao = propria ? Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda : Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoCompra,
            };
        }

        /// <summary>
        /// Builds one NF-e from sales of a single customer, all of them invoiced and of type Venda,
        /// using each sale's delivered and not returned quantities. Each sale is marked fiscal in
        /// the database as it is processed, whether or not isSalvar is set. With isSalvar, the
        /// document is validated and saved, and its number is stored as the last one used.
        /// </summary>
        public static Dfe Novo(List<Venda> vendas, Conexao conexao, bool isSalvar)
        {
            // An empty list passes this check, since it has zero distinct customers.
            if (vendas.Select(v => v.Cliente.Id).Distinct().Count() > 1)
            {
                throw new ArgumentException("Selecione somente vendas de um mesmo cliente!");
            }
            if (vendas.Exists(v => v.Status != StatusVenda.Faturado) || vendas.Exists(v => v.Tipo != TipoVenda.Venda))
            {
                throw new ArgumentException("Selecione somente vendas faturadas!");
            }
            var dfe = DfeBll.Novo(1, true);
            dfe.Modelo = DfeModelo.NFe;
            var numeracao = DfeNumeracaoBll.Carregar(dfe.IdEmpresa, dfe.Modelo, conexao);
            dfe.Serie = numeracao.Serie;
            // The number is the last one used plus one. The numbering record is updated only when
            // the document is saved below, so unsaved calls keep getting the same number.
            dfe.Numero = numeracao.Numero + 1;
            dfe.InformacoesComplementares = $"Referênte às vendas número " + string.Join(",", vendas.Select(v => v.Id.ToString("N0")));
            dfe.Destinatario = new PessoaDal(conexao).Carregar(vendas.FirstOrDefault().Cliente.Id, CargaBusca.Completa);
            // The delivery group is filled only when the customer's delivery address exists and
            // differs from the principal one. The state registration is copied only for ICMS
            // contributors; otherwise it is left empty.
            if (dfe.Destinatario.EnderecoEntrega?.Id > 0 && dfe.Destinatario.EnderecoEntrega?.Id != dfe.Destinatario.EnderecoPrincipal?.Id)
            {
                dfe.EnderecoEntrega.Dfe = dfe;
                dfe.EnderecoEntrega.Cnpj = Funcoes.OnlyNumber(dfe.Destinatario.Cnpj, false, false);
                dfe.EnderecoEntrega.InscricaoEstadual = dfe.Destinatario.ContribuinteIcms == ContribuinteIcms.Contribuinte ? Funcoes.OnlyNumber(dfe.Destinatario.InscricaoEstadual, false, false) : string.Empty;
                dfe.EnderecoEntrega.RazaoSocial = dfe.Destinatario.RazaoSocial.Trim();
                dfe.EnderecoEntrega.Email = dfe.Destinatario.Email.Trim();
                if (dfe.Destinatario.Telefones.Any())
                {
                    dfe.EnderecoEntrega.Telefone = dfe.Destinatario.Telefones.FirstOrDefault().Numero;
                }
                dfe.EnderecoEntrega.Endereco = dfe.Destinatario.EnderecoEntrega.Endereco;
            }
            dfe.DadosTransporte = new DfeTransporte
            {
                Dfe = dfe,
                Modalidade = DfeModalidadeFrete.SemOcorrenciaTransporte
            };
            foreach (var venda in vendas)
            {
                // A sale already marked fiscal aborts the whole build. Sales earlier in the list
                // may already have been marked, which only the caller's transaction can undo.
                if (venda.IsFiscal)
                {
                    throw new ArgumentException($"A venda \"{venda.IdEmpresa:D3}/{venda.Id:N0}\" já está marcada como programada, " +
                        $"as notas fiscais serão emitidas na entrega.");
                }
                new VendaDal(conexao).DefinirFiscal(venda.IdEmpresa, venda.Id, true);
                // Only items with something delivered and not all of it returned are invoiced.
                // Example: 10 delivered and 3 returned gives a quantity of 7; 5 delivered and 5
                // returned is skipped.
                foreach (var vendaItem in new VendaItemDal(conexao).Listar(null, venda).Where(i => i.QuantidadeEntregue > 0 && i.QuantidadeEntregue > i.QuantidadeDevolvida))
                {
                    vendaItem.Produto = new ProdutoDal(conexao).Carregar(vendaItem.Produto.Id, CargaBusca.Completa);
                    var dfeItem = DfeItemBll.Novo(dfe, vendaItem.Produto);
                    dfeItem.Quantidade = vendaItem.QuantidadeEntregue - vendaItem.QuantidadeDevolvida;
                    dfeItem.ValorUnitario = vendaItem.TotalUnitario;
                    if (Funcoes.IsNotNull(vendaItem.Lote))
                    {
                        dfeItem.ProdutoAdicionais = "Lote " + vendaItem.Lote;
                    }
                    // Taxes come from the fiscal table matched for the item. Without one, the
                    // build stops with a message naming the product, company, nature, state,
                    // regime and contributor type.
                    var tabelaFiscalItem = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(dfeItem, conexao);
                    if (tabelaFiscalItem == null)
                    {
                        throw new ArgumentException($"Não encontrou uma tabela fiscal para o produto \"{dfeItem.Produto.Id}\" " +
                                $"na empresa \"{dfeItem.Dfe.IdEmpresa}\" com a natureza \"{dfeItem.Dfe.NaturezaOperacao.Id}\" " +
                                $"para a UF \"{dfeItem.Dfe.PessoaProxy.EnderecoPrincipal.Endereco.Cidade.Uf}\" no regime \"{dfeItem.Dfe.PessoaProxy.RegimeTributario}\" " +
                                $"e com o tipo de contribunte {dfeItem.Dfe.PessoaProxy.ContribuinteIcms}");
                    }
                    DfeItemBll.CalcularImpostosItem(dfeItem, "Produto", tabelaFiscalItem);
                    dfe.Itens.Add(dfeItem);
                }
            }
            // Reached when no sale had any invoiceable items.
            if (!dfe.Itens.Any())
            {
                throw new ArgumentException("DFe sem nenhum item relacionado!");
            }
            // Totals are computed before billing, which is derived from them; only after both can
            // Validar and Salvar run.
            CalcularTotais(dfe);
            DfeCobrancaBll.CalcularCobranca(dfe);
            if (isSalvar)
            {
                DfeBll.Validar(dfe, conexao);
                DfeBll.Salvar(dfe, conexao);
                // The number is stored only after a successful save, so it stays unused when
                // validation or saving throws.
                numeracao.Numero = dfe.Numero;
                new DfeNumeracaoDal(conexao).Salvar(numeracao);
            }
            return dfe;
        }

        /// <summary>
        /// Builds an NF-e for a stock transfer between deposits of different companies. It is
        /// issued by the origin's company, with the transfer nature, to the person record of the
        /// destination's company. Items copy quantity, unit value and lot from the transfer items,
        /// and no billing is computed.
        /// </summary>
        public static Dfe Novo(EstoqueTransferencia transferencia, Conexao conexao, bool isSalvar)
        {
            transferencia.Origem = new DepositoDal(conexao).Carregar(transferencia.Origem.Id);
            transferencia.Destino = new DepositoDal(conexao).Carregar(transferencia.Destino.Id);
            // Both deposits were reloaded just above, so the company Ids compared here come from
            // the database; deposits of the same company are refused.
            if (transferencia.Origem.IdEmpresa == transferencia.Destino.IdEmpresa)
            {
                throw new ArgumentException("Não é possível emitir uma nota fiscal de transferência para depósitos da mesma empresa");
            }
            var dfe = DfeBll.Novo(transferencia.Origem.IdEmpresa, true);
            dfe.NaturezaOperacao = Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoTransferencia;
            dfe.Modelo = DfeModelo.NFe;
            var numeracao = DfeNumeracaoBll.Carregar(dfe.IdEmpresa, dfe.Modelo, conexao);
            dfe.Serie = numeracao.Serie;
            dfe.Numero = numeracao.Numero + 1;
            dfe.InformacoesComplementares = $"Referênte à transferência número {transferencia.Id:N0}";
            var empresaDestino = new EmpresaDal(conexao).Carregar(transferencia.Destino.IdEmpresa, CargaBusca.Simples);
            dfe.Destinatario = new PessoaDal(conexao).Carregar(empresaDestino.PessoaEmpresa.Id, CargaBusca.Completa);
            dfe.DadosTransporte = new DfeTransporte
            {
                Dfe = dfe,
                Modalidade = DfeModalidadeFrete.SemOcorrenciaTransporte
            };
            // The transfer's items are listed from the database with a full load, replacing any
            // items held in memory.
            transferencia.Itens = new EstoqueTransferenciaItemDal(conexao).Listar(transferencia, null, null, CargaBusca.Completa);
            foreach (EstoqueTransferenciaItem item in transferencia.Itens)
            {
                item.Produto = new ProdutoDal(conexao).Carregar(item.Produto.Id, CargaBusca.Completa);
                var dfeItem = DfeItemBll.Novo(dfe, item.Produto);
                dfeItem.Quantidade = item.Quantidade;
                dfeItem.ValorUnitario = item.ValorUnitario;
                if (Funcoes.IsNotNull(item.Lote))
                {
                    dfeItem.ProdutoAdicionais = "Lote " + item.Lote;
                }
                var tabelaFiscalItem = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(dfeItem, conexao);
                if (tabelaFiscalItem == null)
                {
                    throw new ArgumentException($"Não encontrou uma tabela fiscal para o produto \"{dfeItem.Produto.Id}\" " +
                        $"na empresa \"{dfeItem.Dfe.IdEmpresa}\" com a natureza \"{dfeItem.Dfe.NaturezaOperacao.Id}\" " +
                        $"para a UF \"{dfeItem.Dfe.PessoaProxy.EnderecoPrincipal.Endereco.Cidade.Uf}\" no regime \"{dfeItem.Dfe.PessoaProxy.RegimeTributario}\" " +
                        $"e com o tipo de contribunte {dfeItem.Dfe.PessoaProxy.ContribuinteIcms}");
                }
                DfeItemBll.CalcularImpostosItem(dfeItem, "Produto", tabelaFiscalItem);
                dfe.Itens.Add(dfeItem);
            }
            if (!dfe.Itens.Any())
            {
                throw new ArgumentException("DFe sem nenhum item relacionado!");
            }
            CalcularTotais(dfe);
            if (isSalvar)
            {
                DfeBll.Validar(dfe, conexao);
                DfeBll.Salvar(dfe, conexao);
                numeracao.Numero = dfe.Numero;
                new DfeNumeracaoDal(conexao).Salvar(numeracao);
            }
            return dfe;
        }

        /// <summary>
        /// Builds an incoming return NF-e for a customer return, using the return nature. Only
        /// returned items whose original sale is marked fiscal are included; if none qualifies, the
        /// build fails. Billing is computed after the totals.
        /// </summary>
        public static Dfe Novo(Devolucao devolucao, Conexao conexao, bool isSalvar)
        {
            var dfe = DfeBll.Novo(1, true);
            dfe.NaturezaOperacao = Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoDevolucao;
            dfe.Modelo = DfeModelo.NFe;
            var numeracao = DfeNumeracaoBll.Carregar(dfe.IdEmpresa, dfe.Modelo, conexao);
            dfe.Tipo = DfeTipo.Entrada;
            dfe.Finalidade = DfeFinalidade.Devolucao;
            dfe.Serie = numeracao.Serie;
            dfe.Numero = numeracao.Numero + 1;
            dfe.InformacoesComplementares = "Referênte às devolução número " + devolucao.Id.ToString("N0");
            dfe.Destinatario = new PessoaDal(conexao).Carregar(devolucao.Cliente.Id, CargaBusca.Completa);
            dfe.DadosTransporte = new DfeTransporte
            {
                Dfe = dfe,
                Modalidade = DfeModalidadeFrete.SemOcorrenciaTransporte
            };
            // Each returned item costs two extra loads, its sale item and then its sale, to check
            // whether that sale was invoiced.
            foreach (DevolucaoItem item in new DevolucaoItemDal(conexao).Listar(devolucao))
            {
                VendaItem vendaItem = new VendaItemDal(conexao).Carregar(item.VendaItem.Id);
                Venda venda = new VendaDal(conexao).Carregar(vendaItem.Venda.IdEmpresa, vendaItem.Venda.Id, CargaBusca.Completa);
                if (venda.IsFiscal == true)
                {
                    item.Produto = new ProdutoDal(conexao).Carregar(item.Produto.Id, CargaBusca.Completa);
                    var dfeItem = DfeItemBll.Novo(dfe, item.Produto);
                    dfeItem.Quantidade = item.Quantidade;
                    dfeItem.ValorUnitario = item.ValorUnitario;
                    if (Funcoes.IsNotNull(item.Lote))
                    {
                        dfeItem.ProdutoAdicionais = "Lote " + item.Lote;
                    }
                    var tabelaFiscalItem = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(dfeItem, conexao);
                    if (tabelaFiscalItem == null)
                    {
                        throw new ArgumentException($"Não encontrou uma tabela fiscal para o produto \"{dfeItem.Produto.Id}\" " +
                            $"na empresa \"{dfeItem.Dfe.IdEmpresa}\" com a natureza \"{dfeItem.Dfe.NaturezaOperacao?.Id}\" " +
                            $"para a UF \"{dfeItem.Dfe.PessoaProxy.EnderecoPrincipal.Endereco.Cidade.Uf}\" no regime \"{dfeItem.Dfe.PessoaProxy.RegimeTributario}\" " +
                            $"e com o tipo de contribunte {dfeItem.Dfe.PessoaProxy.ContribuinteIcms}");
                    }
                    DfeItemBll.CalcularImpostosItem(dfeItem, "Produto", tabelaFiscalItem);
                    dfe.Itens.Add(dfeItem);
                }
            }
            if (!dfe.Itens.Any())
            {
                throw new ArgumentException("DFe sem nenhum item relacionado!");
            }
            CalcularTotais(dfe);
            DfeCobrancaBll.CalcularCobranca(dfe);
            if (isSalvar)
            {
                DfeBll.Validar(dfe, conexao);
                DfeBll.Salvar(dfe, conexao);
                numeracao.Numero = dfe.Numero;
                new DfeNumeracaoDal(conexao).Salvar(numeracao);
            }
            return dfe;
        }

        /// <summary>
        /// Builds an outgoing return NF-e to a supplier from a finished supplier return. With
        /// isSalvar, the return row is locked first and then reloaded, so concurrent builds for the
        /// same return wait for each other. The document references every distinct entry NF-e key
        /// found on the return items and, once saved, is linked back to the return.
        /// </summary>
        public static Dfe Novo(DevolucaoFornecedor devolucao, Conexao conexao, bool isSalvar)
        {
            // A null connection always fails, but the transaction is required only when saving.
            if (conexao == null || isSalvar && !conexao.InTransaction)
            {
                throw new ArgumentException("A conexão deve estar aberta e transacionando");
            }
            if (isSalvar)
            {
                new DevolucaoFornecedorDal(conexao).Bloquear(devolucao.Id);
            }
            devolucao = new DevolucaoFornecedorDal(conexao).Carregar(devolucao.Id, CargaBusca.Completa)
                ?? throw new ArgumentException("Devolução ao fornecedor não localizada no banco de dados");

            if (devolucao.Status != StatusDevolucaoFornecedor.Finalizado)
            {
                throw new ArgumentException("Somente devolução finalizada gera nota fiscal");
            }
            // A return that already has a valid document can't get another one; that document must
            // first be deleted or cancelled.
            if (devolucao.HasDfeValida)
            {
                throw new ArgumentException($"A devolução já tem a nota fiscal ID {devolucao.Dfe.Id} (número {devolucao.Dfe.Numero:N0}). " +
                    $"Exclua ou cancele aquela nota para gerar outra.");
            }
            if (!(devolucao.NaturezaOperacao?.Id > 0))
            {
                throw new ArgumentException("Informe a natureza de operação na devolução antes de gerar a nota fiscal");
            }
            if (devolucao.NaturezaOperacao.EntradaSaida != EntradaSaida.Saida)
            {
                throw new ArgumentException("A natureza \"" + devolucao.NaturezaOperacao.Nome
                    + "\" não é de saída. A devolução ao fornecedor é uma nota de saída.");
            }
            if (!devolucao.Itens.Any())
            {
                throw new ArgumentException("A devolução não tem itens para gerar a nota fiscal");
            }
            // Keys are reduced to digits before Distinct, so the same key written with and without
            // separators counts once. Items without a key are simply left out.
            var chavesNfe = devolucao.Itens.Where(x => x.HasChaveAcesso)
                .Select(x => Funcoes.OnlyNumber(x.ChaveAcesso, false, false)).Distinct().ToList();
            if (!chavesNfe.Any())
            {
                throw new ArgumentException("Nenhum item tem a chave da NF-e de entrada, e a nota de devolução "
                    + "precisa referenciar ao menos uma. Altere a devolução e informe a nota de entrada em pelo menos um item.");
            }
            // The accepted range is 1 to 500 distinct keys.
            if (chavesNfe.Count > 500)
            {
                throw new ArgumentException($"A devolução referencia {chavesNfe.Count} notas de entrada e a NF-e aceita "
                    + "no máximo 500. Divida em mais de uma devolução.");
            }
            var dfe = DfeBll.Novo(devolucao.IdEmpresa, true);
            dfe.NaturezaOperacao = devolucao.NaturezaOperacao;
            dfe.Modelo = DfeModelo.NFe;
            dfe.Tipo = DfeTipo.Saida;
            dfe.Finalidade = DfeFinalidade.Devolucao;
            dfe.PresencaComprador = DfePresencaComprador.Nao;
            var numeracao = DfeNumeracaoBll.Carregar(dfe.IdEmpresa, dfe.Modelo, conexao);
            dfe.Serie = numeracao.Serie;
            dfe.Numero = numeracao.Numero + 1;
            dfe.Destinatario = new PessoaDal(conexao).Carregar(devolucao.Fornecedor.Id, CargaBusca.Completa);
            // The recipient is treated as a final consumer only when the supplier is registered as
            // an ICMS non-contributor.
            dfe.IsConsumidorFinal = dfe.Destinatario.ContribuinteIcms == ContribuinteIcms.NaoContribuinte;
            // Follows the NF-e access-key layout: 9 digits from index 25 are the number and 3
            // digits from index 22 the series, so each key needs at least 34 digits. Example:
            // series digits "001" and number digits "000001234" give "1,234/1", with the group
            // separator set by the current culture.
            var nfesDevolvidas = chavesNfe.Select(x =>
                $"{long.Parse(x.Substring(25, 9)):N0}/{int.Parse(x.Substring(22, 3))}");
            dfe.InformacoesComplementares = $"Referente à devolução ao fornecedor número {devolucao.Id:N0}. "
                + "NF-e de origem (número/série): " + string.Join(", ", nfesDevolvidas);
            // Cada NF-e de entrada devolvida vira uma referência no DFe
            foreach (var chave in chavesNfe)
            {
                dfe.DocumentosReferenciados.Add(new DfeDoctoReferenciado
                {
                    Dfe = dfe,
                    ModeloReferenciado = DfeModeloDoctoReferenciado.NFe,
                    ChaveNFe = chave
                });
            }
            dfe.DadosTransporte = new DfeTransporte
            {
                Dfe = dfe,
                Modalidade = DfeModalidadeFrete.SemOcorrenciaTransporte
            };
            // Agrupa por produto e valor unitário
            var itens = devolucao.Itens
                .GroupBy(x => new { x.Produto.Id, x.ValorUnitario })
                .Select(x => new
                {
                    x.Key.Id,
                    x.Key.ValorUnitario,
                    Quantidade = x.Sum(i => i.Quantidade)
                })
                .ToList();
            // Items were grouped by product and unit price. Example: product 7 at 10.00 with
            // quantities 2 and 3 becomes one item of 5, while the same product at 11.00 stays a
            // separate item. Lots are not carried into these items.
            foreach (var item in itens)
            {
                var produto = new ProdutoDal(conexao).Carregar(item.Id, CargaBusca.Completa);
                var dfeItem = DfeItemBll.Novo(dfe, produto);
                dfeItem.Quantidade = item.Quantidade;
                dfeItem.ValorUnitario = item.ValorUnitario;
                var tabelaFiscalItem = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(dfeItem, conexao);
                if (tabelaFiscalItem == null)
                {
                    throw new ArgumentException($"Não encontrou uma tabela fiscal para o produto \"{dfeItem.Produto.Id}\" " +
                        $"na empresa \"{dfeItem.Dfe.IdEmpresa}\" com a natureza \"{dfeItem.Dfe.NaturezaOperacao?.Id}\" " +
                        $"para a UF \"{dfeItem.Dfe.PessoaProxy.EnderecoPrincipal.Endereco.Cidade.Uf}\" no regime \"{dfeItem.Dfe.PessoaProxy.RegimeTributario}\" " +
                        $"e com o tipo de contribunte {dfeItem.Dfe.PessoaProxy.ContribuinteIcms}");
                }
                DfeItemBll.CalcularImpostosItem(dfeItem, "Produto", tabelaFiscalItem);
                dfe.Itens.Add(dfeItem);
            }
            CalcularTotais(dfe);
            DfeCobrancaBll.CalcularCobranca(dfe);
            if (isSalvar)
            {
                DfeBll.Validar(dfe, conexao);
                DfeBll.Salvar(dfe, conexao);
                numeracao.Numero = dfe.Numero;
                new DfeNumeracaoDal(conexao).Salvar(numeracao);
                // The return is linked to the document only after the save, inside the same
                // transaction.
                new DevolucaoFornecedorDal(conexao).VincularDfe(devolucao.Id, dfe);
            }
            return dfe;
        }

        /// <summary>
        /// Links an imported third-party document to what the company already has: the issuer is
        /// looked up by CNPJ, each item's product by the supplier code or the barcode, and each
        /// item is then attended greedily by the issuer's open purchase order lines of the same
        /// product, the order named in the document first.
        /// </summary>
        public static void IdentificarPedidosDeCompraRelacionados(Dfe dfe, Conexao conexao)
        {
            // The issuer is looked up by CNPJ digits only when it has no Id but does carry a CNPJ;
            // a lookup that finds nothing leaves the original object in place.
            if ((dfe.Emitente == null || dfe.Emitente.Id == 0) && Funcoes.IsNotNull(dfe.Emitente?.Cnpj))
            {
                var emitente = new PessoaDal(conexao).Carregar(Funcoes.OnlyNumber(dfe.Emitente.Cnpj), CargaBusca.Simples);
                if (emitente?.Id > 0) dfe.Emitente = emitente;
            }
            // Without an identified issuer nothing else can be matched, so the method stops here.
            if (dfe.Emitente == null || dfe.Emitente.Id == 0)
                return;

            // All product-supplier links of the issuer are loaded once, then searched in memory
            // for each item still without a product.
            var relacionamentos = new ProdutoFornecedorDal(conexao).Listar(null, dfe.Emitente, null);
            foreach (var item in dfe.Itens.Where(i => i.Produto == null || i.Produto.Id == 0))
            {
                // The supplier's own code is tried first; the barcode is tried only when no link
                // exists. The literal "SEM GTIN" is ignored in any letter case, and a barcode that
                // finds nothing keeps the current product.
                var pf = relacionamentos.Find(r => r.CodigoFornecedor == item.ProdutoCodigo);
                if (pf != null)
                    item.Produto = new ProdutoDal(conexao).Carregar(pf.Produto.Id, CargaBusca.Simples);
                else if (Funcoes.IsNotNull(item.CEan) && !String.Equals(item.CEan, "SEM GTIN", StringComparison.CurrentCultureIgnoreCase))
                    item.Produto = new ProdutoDal(conexao).CarregarPeloCodigoBarras(item.CEan, CargaBusca.Simples) ?? item.Produto;
            }

            // The order number in the purchase data is reduced to digits; if it is missing or
            // doesn't parse, pedido stays 0.
            long.TryParse(Funcoes.OnlyNumber(dfe.DadosCompra?.NumeroPedido ?? string.Empty), out long pedido);
            // Lines of the named order are sorted first. OrderBy is stable, so the remaining lines
            // keep the order the listing returned. The company filter is applied only when the
            // document has a company Id.
            var pendencias = CompraPedidoItemBll.ListarAtendimentoPendente(dfe.Emitente, null, dfe.IdEmpresa > 0 ? new Empresa { Id = dfe.IdEmpresa } : null, conexao)
                .OrderBy(p => p.Pedido?.Id == pedido ? 0 : 1).ToList();
            foreach (var item in dfe.Itens.Where(i => i.Produto?.Id > 0))
            {
                item.DadosAtendimentos = item.DadosAtendimentos ?? new List<DfeItemCompraAtendimento>();
                // The converted quantity from the purchase data is used when positive; otherwise
                // the item's own quantity is used.
                decimal restante = item.DadosCompra?.QuantidadeConvertida > 0 ? item.DadosCompra.QuantidadeConvertida : item.Quantidade;
                // AtendendoProxy accumulates across items, so a line partly taken by one item
                // offers only its remainder to the next. Example: an item of 10 against lines with
                // 6 and 8 pending takes 6 and then 4, leaving 4 on the second line for later items
                // of the same product.
                foreach (var pend in pendencias.Where(p => p.Produto.Id == item.Produto.Id && p.QuantidadePendenteAtendimento > p.AtendendoProxy))
                {
                    // Any quantity beyond the open lines is left unattended, and no error is
                    // raised.
                    if (restante <= 0) break;
                    decimal quantidade = Math.Min(restante, pend.QuantidadePendenteAtendimento - pend.AtendendoProxy);
                    pend.AtendendoProxy += quantidade;
                    restante -= quantidade;
                    item.DadosAtendimentos.Add(new DfeItemCompraAtendimento { DfeItem = item, PedidoCompraItem = pend, QuantidadeAtendimento = quantidade });
                }
            }
        }

        /// <summary>
        /// Estimates inbound freight cost per item from the product's freight setting: either a
        /// fixed value per converted unit, or a percentage of the item's grand total spread over
        /// its converted quantity. Items and their purchase data are loaded from the database when
        /// missing in memory, and the result is the sum of the item amounts, each rounded to two
        /// places.
        /// </summary>
        public static decimal CalcularTotalFrete(Dfe dfe, Conexao conexao)
        {
            decimal totalFrete = 0;
            // Items are loaded from the database only when the in-memory list is empty.
            if (!dfe.Itens.Any())
            {
                dfe.Itens = new DfeItemDal(conexao).Listar(dfe, null, null, false, CargaBusca.Completa);
            }
            foreach (var item in dfe.Itens)
            {
                if (item.DadosCompra == null)
                {
                    item.DadosCompra = new DfeItemCompraDal(conexao).Carregar(item, CargaBusca.Simples);
                }
                decimal valorCusto = 0;
                var produto = new ProdutoDal(conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                if (produto.CustoTipoFrete == TipoFreteProduto.Valor)
                {
                    valorCusto = produto.CustoFrete;
                }
                else
                {
                    // Example: a grand total of 1,000.00 at 5 percent over 50 converted units
                    // gives 1.0000 per unit (rounded to four places), and 50 × 1.0000 = 50.00 for
                    // the item.
                    valorCusto = Funcoes.Arredondar(item.DadosCompra.TotalGeral * produto.CustoFrete / 100 / item.DadosCompra.QuantidadeConvertida, 4);
                }
                decimal total = Funcoes.Arredondar(item.DadosCompra.QuantidadeConvertida * valorCusto, 2);
                totalFrete += total;
            }
            return totalFrete;
        }

        /// <summary>
        /// Checks that each item of an incoming document has an NCM and CSTs compatible with how
        /// the product would be taxed on a sale from the company's state, using the SPED
        /// equivalence table. Returns true with an empty retorno when nothing is found; otherwise
        /// retorno lists the problems grouped under one header per item.
        /// </summary>
        public static bool ValidarEquivalencias(Dfe dfe, Conexao conexao, ref string retorno)
        {
            var equivalencias = new TabelaSpedEquivalenciaDal(conexao).Listar();
            var lstTabelasFiscais = new TabelaFiscalDal(conexao).Listar(string.Empty, CargaBusca.Completa);
            var empresa = new EmpresaDal(conexao).Carregar(dfe.IdEmpresa, CargaBusca.Simples);
            empresa.EnderecoCidade = new CidadeDal(conexao).Carregar(empresa.EnderecoCidade.Id);
            // When the issuer's state isn't loaded, its addresses and the principal address's city
            // are read from the database.
            if (dfe.Emitente.EnderecoPrincipal?.Endereco?.Cidade?.Uf == null)
            {
                dfe.Emitente.Enderecos = new PessoaEnderecoDal(conexao).Listar(dfe.Emitente);
                dfe.Emitente.EnderecoPrincipal.Endereco.Cidade = new CidadeDal(conexao).Carregar(dfe.Emitente.EnderecoPrincipal.Endereco.Cidade.Id);
            }
            var sb = new StringBuilder();
            foreach (var item in dfe.Itens)
            {
                var sbItem = new StringBuilder();
                var produto = new ProdutoDal(conexao).Carregar(item.Produto.Id, CargaBusca.Simples);
                // The product is reloaded so that its NCM and fiscal table reflect the current
                // register rather than the imported item.
                item.Produto.TabelaFiscal = produto.TabelaFiscal;
                item.Produto.Ncm = produto.Ncm;
                if (Funcoes.OnlyNumber(item.Ncm, false, false) != Funcoes.OnlyNumber(item.Produto.Ncm, false, false))
                {
                    sbItem.AppendLine($"      O NCM do produto no cadastro está como \"{item.Produto.Ncm}\" e na nota fiscal está como \"{item.Ncm}\".");
                }
                // The full fiscal table comes from the preloaded list, and its entry for the
                // company's state under the sale nature is the reference taxation.
                item.Produto.TabelaFiscal = lstTabelasFiscais.Find(t => t.Id == item.Produto.TabelaFiscal.Id);
                var tributacao = item.Produto.TabelaFiscal.Itens.Where(t => t.Uf == empresa.EnderecoCidade.Uf
                    && t.Natureza.Id == Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda.Id).FirstOrDefault();
                if (tributacao == null)
                {
                    sbItem.AppendLine($"      A tributação do item {item.Id:N0}, produto #{item.Produto.Id} [{item.ProdutoDescricao}] não foi encontrada, "
                        + $"confira a tabela fiscal {item.Produto.TabelaFiscal.Nome} para {empresa.EnderecoCidade.Uf} {Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda.Nome}");
                }
                else
                {
                    // For ICMS, a missing equivalence is itself reported; for PIS, COFINS and IPI
                    // below, a missing equivalence is silently skipped. CSTs that don't parse
                    // count as 0.
                    var equivalencia = equivalencias.Find(e => e.Tipo == SpedEquivalenciaTipo.CstIcms && e.Saida == Funcoes.StrToIntDef(tributacao.IcmsCst, 0));
                    if (equivalencia == null)
                    {
                        sbItem.AppendLine("      Não foi encontrado equivalências para a saída de ICMS com CST " + $"\"{tributacao.IcmsCst}\"");
                    }
                    else
                    {
                        if (!equivalencia.Entradas.Exists(e => Funcoes.StrToDecimalDef(e, 0) == Funcoes.StrToIntDef(item.Icms.IcmsCstCsonsn, 0)))
                        {
                            sbItem.AppendLine($"      O CST de ICMS {tributacao.IcmsCst} não é equivalente com {item.Icms.IcmsCstCsonsn}.");
                        }
                        // At most one extra message is added per equivalence, and only when that
                        // message is set: the internal one when company and issuer are in the same
                        // state, otherwise the interstate one.
                        if (Funcoes.IsNotNull(equivalencia.MensagemFalhaInterna) && empresa.EnderecoCidade.Uf == dfe.Emitente.EnderecoPrincipal.Endereco.Cidade.Uf)
                        {
                            sbItem.AppendLine(equivalencia.MensagemFalhaInterna);
                        }
                        else if (Funcoes.IsNotNull(equivalencia.MensagemFalhaInterestadual) && empresa.EnderecoCidade.Uf != dfe.Emitente.EnderecoPrincipal.Endereco.Cidade.Uf)
                        {
                            sbItem.AppendLine(equivalencia.MensagemFalhaInterestadual);
                        }
                    }
                    var equivalenciaPis = equivalencias.Find(e => e.Tipo == SpedEquivalenciaTipo.CstPis && e.Saida == Funcoes.StrToIntDef(tributacao.PisCst, 0));
                    if (equivalenciaPis != null)
                    {
                        if (!equivalenciaPis.Entradas.Exists(e => Funcoes.StrToDecimalDef(e, 0) == Funcoes.StrToIntDef(item.Pis.Cst, 0)))
                        {
                            sbItem.AppendLine($"      O CST de PIS {tributacao.PisCst} não é equivalente com {item.Pis.Cst}.");
                        }
                        if (Funcoes.IsNotNull(equivalenciaPis.MensagemFalhaInterna) && empresa.EnderecoCidade.Uf == dfe.Emitente.EnderecoPrincipal.Endereco.Cidade.Uf)
                        {
                            sbItem.AppendLine(equivalenciaPis.MensagemFalhaInterna);
                        }
                        else if (Funcoes.IsNotNull(equivalenciaPis.MensagemFalhaInterestadual) && empresa.EnderecoCidade.Uf != dfe.Emitente.EnderecoPrincipal.Endereco.Cidade.Uf)
                        {
                            sbItem.AppendLine(equivalenciaPis.MensagemFalhaInterestadual);
                        }
                    }
                    var equivalenciaCofins = equivalencias.Find(e => e.Tipo == SpedEquivalenciaTipo.CstCofins && e.Saida == Funcoes.StrToIntDef(tributacao.CofinsCst, 0));
                    if (equivalenciaCofins != null)
                    {
                        if (!equivalenciaCofins.Entradas.Exists(e => Funcoes.StrToDecimalDef(e, 0) == Funcoes.StrToIntDef(item.Cofins.Cst, 0)))
                        {
                            sbItem.AppendLine($"      O CST de COFINS {tributacao.CofinsCst} não é equivalente com {item.Cofins.Cst}.");
                        }
                        if (Funcoes.IsNotNull(equivalenciaCofins.MensagemFalhaInterna) && empresa.EnderecoCidade.Uf == dfe.Emitente.EnderecoPrincipal.Endereco.Cidade.Uf)
                        {
                            sbItem.AppendLine(equivalenciaCofins.MensagemFalhaInterna);
                        }
                        else if (Funcoes.IsNotNull(equivalenciaCofins.MensagemFalhaInterestadual) && empresa.EnderecoCidade.Uf != dfe.Emitente.EnderecoPrincipal.Endereco.Cidade.Uf)
                        {
                            sbItem.AppendLine(equivalenciaCofins.MensagemFalhaInterestadual);
                        }
                    }
                    // IPI uses nullable parsing, so an empty CST on both the equivalence entry and
                    // the item compare as equal, since two nulls are equal for int?.
                    var equivalenciaIpi = equivalencias.Find(e => e.Tipo == SpedEquivalenciaTipo.CstIpi && e.Saida == Funcoes.StrToIntNull(tributacao.IpiCst));
                    if (equivalenciaIpi != null)
                    {
                        if (!equivalenciaIpi.Entradas.Exists(e => Funcoes.StrToIntNull(e) == Funcoes.StrToIntNull(item.Ipi.Cst)))
                        {
                            sbItem.AppendLine($"      O CST de IPI {tributacao.IpiCst} não é equivalente com {item.Ipi.Cst}.");
                        }
                        if (Funcoes.IsNotNull(equivalenciaIpi.MensagemFalhaInterna) && empresa.EnderecoCidade.Uf == dfe.Emitente.EnderecoPrincipal.Endereco.Cidade.Uf)
                        {
                            sbItem.AppendLine(equivalenciaIpi.MensagemFalhaInterna);
                        }
                        else if (Funcoes.IsNotNull(equivalenciaIpi.MensagemFalhaInterestadual) && empresa.EnderecoCidade.Uf != dfe.Emitente.EnderecoPrincipal.Endereco.Cidade.Uf)
                        {
                            sbItem.AppendLine(equivalenciaIpi.MensagemFalhaInterestadual);
                        }
                    }
                }
                // Items without problems add nothing; each item with problems gets a header line
                // with its item Id, product Id and description.
                if (sbItem.Length > 0)
                {
                    sb.AppendLine($"Item #{item.Id} Produto #{item.Produto.Id} [{item.ProdutoDescricao}]");
                    sb.AppendLine(sbItem.ToString());
                }
            }
            retorno = sb.ToString().Trim();
            return Funcoes.IsNull(retorno);
        }

        /// <summary>
        /// Builds an outgoing NF-e for a bonus shipment, under the bonus's company and with the
        /// sale nature, copying the quantity, unit value and lot of each bonus item. As with
        /// transfers, no billing is computed, and saving updates the numbering record after Validar
        /// and Salvar.
        /// </summary>
        public static Dfe Novo(Bonificacao bonificacao, Conexao conexao, bool isSalvar)
        {
            var dfe = DfeBll.Novo(bonificacao.IdEmpresa, true);
            dfe.NaturezaOperacao = Configuracao.Current.ConfiguracaoDfe.NaturezaOperacaoVenda;
            dfe.Modelo = DfeModelo.NFe;
            var numeracao = DfeNumeracaoBll.Carregar(dfe.IdEmpresa, dfe.Modelo, conexao);
            dfe.Serie = numeracao.Serie;
            dfe.Numero = numeracao.Numero + 1;
            dfe.InformacoesComplementares = $"Referênte à bonificação número {bonificacao.Id:N0}";
            dfe.Destinatario = new PessoaDal(conexao).Carregar(bonificacao.Cliente.Id, CargaBusca.Completa);
            dfe.DadosTransporte = new DfeTransporte
            {
                Dfe = dfe,
                Modalidade = DfeModalidadeFrete.SemOcorrenciaTransporte
            };
            // The bonus's items are listed from the database with a full load, replacing any items
            // held in memory.
            bonificacao.Itens = new BonificacaoItemDal(conexao).Listar(bonificacao, null, null, CargaBusca.Completa);
            foreach (BonificacaoItem item in bonificacao.Itens)
            {
                item.Produto = new ProdutoDal(conexao).Carregar(item.Produto.Id, CargaBusca.Completa);
                var dfeItem = DfeItemBll.Novo(dfe, item.Produto);
                dfeItem.Quantidade = item.Quantidade;
                dfeItem.ValorUnitario = item.ValorUnitario;
                if (Funcoes.IsNotNull(item.Lote))
                {
                    dfeItem.ProdutoAdicionais = "Lote " + item.Lote;
                }
                var tabelaFiscalItem = TabelaFiscalItemBll.GetTabelaFiscalByDfeItem(dfeItem, conexao);
                if (tabelaFiscalItem == null)
                {
                    throw new ArgumentException($"Não encontrou uma tabela fiscal para o produto \"{dfeItem.Produto.Id}\" " +
                        $"na empresa \"{dfeItem.Dfe.IdEmpresa}\" com a natureza \"{dfeItem.Dfe.NaturezaOperacao.Id}\" " +
                        $"para a UF \"{dfeItem.Dfe.PessoaProxy.EnderecoPrincipal.Endereco.Cidade.Uf}\" no regime \"{dfeItem.Dfe.PessoaProxy.RegimeTributario}\" " +
                        $"e com o tipo de contribunte {dfeItem.Dfe.PessoaProxy.ContribuinteIcms}");
                }
                DfeItemBll.CalcularImpostosItem(dfeItem, "Produto", tabelaFiscalItem);
                dfe.Itens.Add(dfeItem);
            }
            if (!dfe.Itens.Any())
            {
                throw new ArgumentException("DFe sem nenhum item relacionado!");
            }
            CalcularTotais(dfe);
            if (isSalvar)
            {
                DfeBll.Validar(dfe, conexao);
                DfeBll.Salvar(dfe, conexao);
                numeracao.Numero = dfe.Numero;
                new DfeNumeracaoDal(conexao).Salvar(numeracao);
            }
            return dfe;
        }

    }
}
