using Lorlaren.Core.Model;
using System;
using System.Text;

namespace Lorlaren.Business
{
    public static class AdquirenteMovimentacaoBll
    {
        /// <summary>
        /// Returns false with the exception message in resposta; resposta is untouched on success.
        /// </summary>
        public static bool Validar(this AdquirenteMovimentacao movimentacao, ref string resposta)
        {
            try
            {
                movimentacao.Validar();
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// All failed rules are gathered and thrown as one ArgumentException, one per line.
        /// </summary>
        public static void Validar(this AdquirenteMovimentacao movimentacao)
        {
            var sb = new StringBuilder();
            if (movimentacao.IdEmpresa == 0)
                sb.AppendLine("A empresa não foi definida");
            // A null acquirer and one with Id 0 both count as not selected.
            if (movimentacao.Adquirente == null || movimentacao.Adquirente.Id == 0)
                sb.AppendLine("O adquirente não foi selecionado");
            if (Lorlaren.Tools.Funcoes.IsNull(movimentacao.NsuTransacao))
                sb.AppendLine("O NSU da transação não foi preenchido");
            if (movimentacao.Valor <= 0)
                sb.AppendLine("O valor deve ser maior que zero");

            var resultado = sb.ToString().Trim();
            if (!Lorlaren.Tools.Funcoes.IsNull(resultado))
                throw new ArgumentException(resultado);
        }
    }
}
