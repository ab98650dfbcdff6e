using Lorlaren.Core.Dal;
using Lorlaren.Core.Model;
using Lorlaren.Excel;
using Lorlaren.Tools;
using System;
using System.Collections.Generic;
using System.Text;

namespace Lorlaren.Business
{
    public static class AdquirenteBll
    {
        /// <summary>
        /// Returns false with the exception message in resposta; on success resposta keeps its
        /// prior value.
        /// </summary>
        public static bool Validar(this Adquirente adquirente, ref string resposta)
        {
            try
            {
                adquirente.Validar();
                return true;
            }
            catch (Exception ex)
            {
                resposta = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Throws one ArgumentException listing every failed rule, one per line.
        /// </summary>
        public static void Validar(this Adquirente adquirente)
        {
            var sb = new StringBuilder();
            if (Lorlaren.Tools.Funcoes.IsNull(adquirente.Nome)) sb.AppendLine("O nome não pode ficar em branco");
            if (adquirente.IdEmpresa == 0) sb.AppendLine("A empresa não foi preenchida");
            var resposta = sb.ToString().Trim();
            if (!Lorlaren.Tools.Funcoes.IsNull(resposta))
                throw new ArgumentException(resposta);
        }
    
        /// <summary>
        /// Reads the acquirer's receipts from a spreadsheet or CSV whose first line is the header:
        /// date and time, NSU and value. Lines without a date, value or NSU are skipped; each other
        /// line gives the acquirer's stored movements of the company with that NSU.
        /// </summary>
        public static List<AdquirenteMovimentacao> LerRecebimentos(Adquirente adquirente, string arquivo)
        {
            var movimentacoes = new List<AdquirenteMovimentacao>();
            using (var leitura = new Leitura(arquivo))
            using (var conexao = new Conexao())
            {
                for (int linha = 1; linha < leitura.TotalLinhas; linha++)
                {
                    DateTime? data = Funcoes.StrToDateNull(leitura.Ler(linha, 0)?.ToString());
                    decimal valor = Funcoes.StrToDecimalDef(leitura.Ler(linha, 2)?.ToString());
                    string nsu = leitura.Ler(linha, 1)?.ToString();
                    if (!data.HasValue || valor == 0 || nsu.IsNull())
                        continue;

                    movimentacoes.AddRange(new AdquirenteMovimentacaoDal(conexao).Listar(Sessao.Current.Acesso.Empresa, adquirente, nsu: nsu));
                }
            }
            return movimentacoes;
        }
}
}
