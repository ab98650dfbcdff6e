using Lorlaren.Core.Model;
using Lorlaren.Tools;
using System;
using System.Linq;
using System.Text;

namespace Lorlaren.Business
{
    /// <summary>
    /// Contains para validação da regras de negócio da tabela de equivalência SPED
    /// </summary>
    public static class TabelaSpedEquivalenciaBll
    {
        /// <summary>
        /// Validar as regras de negócio da Tabela de equivalência SPED
        /// </summary>
        /// <param name="equivalencia">Tabela de equivalência SPED a ser validada</param>
        /// <param name="resposta">Mensagem de aviso do motivo da invalidação</param>
        /// <returns>Retorna se a Tabela de equivalência SPED é válida de acordo com o código da situação tributária informada (CFOP, ICMS, PIS, COFINS ou IPI)</returns>
        public static bool Validar(this TabelaSpedEquivalencia equivalencia, ref String resposta)
        {
            // Any exception from the throwing overload becomes false, with its message in
            // resposta.
            try
            {
                equivalencia.Validar();

                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Validar as regras de negócio da Tabela de equivalência SPED
        /// </summary>
        /// <param name="equivalencia">Tabela de equivalência SPED a ser validada</param>
        public static void Validar(this TabelaSpedEquivalencia equivalencia)
        {
            StringBuilder sb = new StringBuilder();

            switch (equivalencia.Tipo)
            {
                case SpedEquivalenciaTipo.CstIcms:

                    if (!equivalencia.Saida.HasValue || !equivalencia.Saida.Value.IsCsosnOuCstIcms())
                        throw new ArgumentException("O CSOSN/CST de Icms informado para saída não é válido");
                    else if (equivalencia.Entradas.Exists(e => !e.IsNumeric()) || equivalencia.Entradas.Exists(e => !int.Parse(e).IsCsosnOuCstIcms()))
                        throw new ArgumentException("O CSOSN/CST de Icms informado para uma das entradas não é válido");

                    break;

                case SpedEquivalenciaTipo.CstPis:

                    if (!equivalencia.Saida.HasValue || !equivalencia.Saida.Value.IsCstPis())
                        throw new ArgumentException("O CST de Pis informado para saída não é válido");
                    else if (equivalencia.Entradas.Exists(e => !e.IsNumeric()) || equivalencia.Entradas.Exists(e => !int.Parse(e).IsCstPis()))
                        throw new ArgumentException("O CST de Pis informado para uma das entradas não é válido");

                    break;

                case SpedEquivalenciaTipo.CstCofins:

                    if (!equivalencia.Saida.HasValue || !equivalencia.Saida.Value.IsCstCofins())
                        throw new ArgumentException("O CST de Cofins informado para saída não é válido");
                    else if (equivalencia.Entradas.Exists(e => !e.IsNumeric()) || equivalencia.Entradas.Exists(e => !int.Parse(e).IsCstCofins()))
                        throw new ArgumentException("O CST de Cofins informado para uma das entradas não é válido");

                    break;

                case SpedEquivalenciaTipo.CstIpi:

                    // IPI accepts an empty Saida. A value that is present must be a valid IPI CST.
                    if (equivalencia.Saida.HasValue && !equivalencia.Saida.Value.IsCstIpi())
                        throw new ArgumentException("O CST de Ipi nformado para saída não é válido");
                    else if (equivalencia.Entradas.Where(e=> e.IsNumeric()).ToList().Exists(e => !int.Parse(e).IsCstIpi()))
                        throw new ArgumentException("O CST de IPI informado para uma das entradas não é válido");
                    else if (equivalencia.Entradas.Where(e => !e.IsNumeric()).ToList().Exists(e => !string.Equals(e, "[]")))
                        throw new ArgumentException("O CST de IPI informado para uma das entradas não é válido, para valor vazio use \"[]\"");
                    
                    break;

                default:

                    // A new SpedEquivalenciaTipo value needs a case here, or it is always
                    // rejected.
                    throw new ArgumentException(string.Format("O tipo \"{0}\" não é está implementado na função IsEquivalenciaValida(TabelaSpedEquivalencia)", equivalencia.Tipo));
            }

            string msg = sb.ToString().Trim();

            if (!msg.IsNull())
                throw new ArgumentException(msg);
        }
    }
}
