using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Containt para validação da regras de negócio da tabela de Conversão SPED
    /// </summary>
    public static class TabelaSpedConversaoBll
    {
        /// <summary>
        /// Validar as regras de negócio da Tabela de Conversão SPED
        /// </summary>
        /// <param name="conversao">Tabela de Conversão SPED a ser validada</param>
        /// <param name="resposta">Mensagem de aviso do motivo da invalidação</param>
        /// <returns>Retorna se a Tabela de Conversão SPED é válida de acordo com o código da situação tributária informado (CFOP, ICMS, PIS, COFINS ou IPI)</returns>
        public static bool Validar(this TabelaSpedConversao conversao, ref String resposta)
        {
            // Any exception from the throwing overload becomes false, with its message in
            // resposta. resposta is left untouched when the table is valid.
            try
            {
                conversao.Validar();

                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Validar as regras de negócio da Tabela de Conversão SPED
        /// </summary>
        /// <param name="conversao">Tabela de Conversão SPED a ser validada</param>
        public static void Validar(this TabelaSpedConversao conversao)
        {
            StringBuilder sb = new StringBuilder();

            // Each type requires both Original and Resultado to be present and to be valid codes
            // of that kind. The first failing rule throws, so only one message is reported.
            switch (conversao.Tipo)
            {
                case SpedConversaoTipo.Cfop:

                    if (!conversao.Original.HasValue || !conversao.Original.Value.IsCfop())
                        throw new ArgumentException("O CFOP informado não é válido");
                    else if (!conversao.Resultado.HasValue || !conversao.Resultado.Value.IsCfop())
                        throw new ArgumentException("O CFOP informado não é válido");

                    break;

                case SpedConversaoTipo.CstIcms:

                    if (!conversao.Original.HasValue || !conversao.Original.Value.IsCsosnOuCstIcms())
                        throw new ArgumentException("O CSOSN/CST de Icms informado não é válido");
                    else if (!conversao.Resultado.HasValue || !conversao.Resultado.Value.IsCsosnOuCstIcms())
                        throw new ArgumentException("O CSOSN/CST de Icms informado não é válido");

                    break;

                case SpedConversaoTipo.CstPis:

                    if (!conversao.Original.HasValue || !conversao.Original.Value.IsCstPis())
                        throw new ArgumentException("O CST do Pis informado não é válido");
                    else if (!conversao.Resultado.HasValue || !conversao.Resultado.Value.IsCstPis())
                        throw new ArgumentException("O CST do Pis informado não é válido");

                    break;

                case SpedConversaoTipo.CstCofins:

                    if (!conversao.Original.HasValue || !conversao.Original.Value.IsCstCofins())
                        throw new ArgumentException("O CST do Cofins informado não é válido");
                    else if (!conversao.Resultado.HasValue || !conversao.Resultado.Value.IsCstCofins())
                        throw new ArgumentException("O CST do Cofins informado não é válido");

                    break;

                case SpedConversaoTipo.CstIpi:

                    // For IPI an empty Original or Resultado is accepted. Only a value that is
                    // present must be a valid IPI CST.
                    if ((conversao.Original.HasValue && !conversao.Original.Value.IsCstIpi()) || (conversao.Resultado.HasValue && !conversao.Resultado.Value.IsCstIpi()))
                        throw new ArgumentException("O CST do Ipi informado não é válido");

                    break;

                default:

                    // A new SpedConversaoTipo value needs its own case here, or every table of
                    // that type is rejected.
                    throw new ArgumentException(string.Format("O tipo \"{0}\" não é está implementado na função IsConversaoValida(TabelaSpedConversao)", conversao.Tipo));
            }

            string msg = sb.ToString().Trim();

            if (!msg.IsNull())
                throw new ArgumentException(msg);
        }

        /// <summary>
        /// Aplica a conversão das informações de DFeItem e ta tabela de conversão
        /// </summary>
        /// <param name="item">DFeItem a ser convertido</param>
        /// <param name="conversoes">Tabelas de conversão para a conversão</param>
        /// <returns>Retorna uma nova instância de DFeItemConvertidoSped baseado no DFeItem e na Tabela de conversão</returns>
        public static DFeItemConvertidoSped Converter(DfeItem item, List<TabelaSpedConversao> conversoes)
        {
            // A code with no matching conversion keeps the item's own value, so an empty list
            // yields an unchanged copy.
            DFeItemConvertidoSped itemConvertido = new DFeItemConvertidoSped(item);

            // Find returns the first row with this type and original code, and any later
            // duplicates are ignored. Nullable equality treats two empty values as equal, so a row
            // with an empty Original matches an item whose code is empty.
            itemConvertido.Cfop = conversoes.Find(cnv => cnv.Tipo == SpedConversaoTipo.Cfop && cnv.Original == item.Cfop)?.Resultado ?? item.Cfop;
            // Item codes are strings and go through StrToIntNull before being compared with the
            // numeric Original. Icms, Pis, Cofins and Ipi must be set on the item.
            itemConvertido.IcmsCst = conversoes.Find(cnv => cnv.Tipo == SpedConversaoTipo.CstIcms && cnv.Original == item.Icms.IcmsCstCsonsn.StrToIntNull())?.ResultadoProxy ?? item.Icms.IcmsCstCsonsn;
            itemConvertido.PisCst = conversoes.Find(cnv => cnv.Tipo == SpedConversaoTipo.CstPis && cnv.Original == item.Pis.Cst.StrToIntNull())?.ResultadoProxy ?? item.Pis.Cst;
            itemConvertido.CofinsCst = conversoes.Find(cnv => cnv.Tipo == SpedConversaoTipo.CstCofins && cnv.Original == item.Cofins.Cst.StrToIntNull())?.ResultadoProxy ?? item.Cofins.Cst;
            itemConvertido.IpiCst = conversoes.Find(cnv => cnv.Tipo == SpedConversaoTipo.CstIpi && cnv.Original == item.Ipi.Cst.StrToIntNull())?.ResultadoProxy ?? item.Ipi.Cst;

            return itemConvertido;
        }
    }
}
