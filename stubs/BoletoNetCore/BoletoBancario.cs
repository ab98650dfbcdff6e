// Stand-in for BoletoNetCore: the printable slip, as a plain HTML page with the payer's receipt and
// the compensation form, its digitable line and its barcode drawn as interleaved 2 of 5 bars.
using System;
using System.Net;
using System.Text;

namespace BoletoNetCore
{
    /// <summary>
    /// Builds the slip as plain HTML tables and draws the barcode as inline spans, unlike
    /// BoletoNetCore, whose embedded HTML carries the bank logo and the barcode as base64 images.
    /// </summary>
    public class BoletoBancario
    {
        public Boleto Boleto { get; set; }
        public bool MostrarComprovanteEntrega { get; set; }
        public bool OcultarInstrucoes { get; set; }

        /// <summary>The slip as one self-contained HTML page (no external images or styles).</summary>
        public string MontaHtmlEmbedded()
        {
            if (string.IsNullOrEmpty(Boleto?.CodigoDeBarras))
                Boleto?.ValidarDados();
            var b = Boleto;
            var banco = (Banco)b.Banco;
            var beneficiario = banco.Beneficiario;
            var html = new StringBuilder();
            html.Append("<html><head><meta charset=\"utf-8\"><title>Boleto</title></head>\n<body>\n");
            if (MostrarComprovanteEntrega)
                html.Append($"<div class=\"comprovante\"><b>Comprovante de entrega</b> {E(beneficiario.Nome)} - Nosso número {E(b.NossoNumeroFormatado)} - Vencimento {b.DataVencimento:dd/MM/yyyy} - Valor {b.Valor(b.ValorTitulo)}</div><hr/>\n");
            foreach (var parte in new[] { "Recibo do pagador", "Ficha de compensação" })
            {
                html.Append($"<table border=\"1\" cellspacing=\"0\" style=\"width:100%\">\n");
                html.Append($"<tr><td><b>{E(banco.Nome)} | {banco.Codigo:000}-{banco.Digito}</b></td><td colspan=\"2\"><b>{b.LinhaDigitavel}</b></td></tr>\n");
                html.Append($"<tr><td colspan=\"2\">Local de pagamento: {E(beneficiario.ContaBancaria.LocalPagamento)}</td><td>Vencimento: {b.DataVencimento:dd/MM/yyyy}</td></tr>\n");
                html.Append($"<tr><td colspan=\"2\">Beneficiário: {E(beneficiario.Nome)} - CPF/CNPJ {E(beneficiario.CPFCNPJ)}</td><td>Agência/Código: {E(beneficiario.ContaBancaria.Agencia)}/{E(beneficiario.Codigo)}</td></tr>\n");
                html.Append($"<tr><td>Documento: {E(b.NumeroDocumento)}</td><td>Emissão: {b.DataEmissao:dd/MM/yyyy} Espécie: DM Aceite: {E(b.Aceite)}</td><td>Nosso número: {E(b.NossoNumeroFormatado)}</td></tr>\n");
                html.Append($"<tr><td colspan=\"2\">{(OcultarInstrucoes ? string.Empty : "Instruções: " + (b.MensagemInstrucoesCaixaFormatado ?? E(b.MensagemInstrucoesCaixa)))}</td><td>Valor do documento: {b.Valor(b.ValorTitulo)}</td></tr>\n");
                html.Append($"<tr><td colspan=\"3\">Pagador: {E(b.Pagador.Nome)} - CPF/CNPJ {E(b.Pagador.CPFCNPJ)}<br/>{E(b.Pagador.Endereco.LogradouroEndereco)}, {E(b.Pagador.Endereco.LogradouroNumero)} - {E(b.Pagador.Endereco.Bairro)} - {E(b.Pagador.Endereco.Cidade)}/{E(b.Pagador.Endereco.UF)} - CEP {E(b.Pagador.Endereco.CEP)}</td></tr>\n");
                html.Append("</table>\n");
            }
            html.Append($"<div class=\"codigobarras\" title=\"{b.CodigoDeBarras}\" style=\"height:50px;white-space:nowrap\">{Barras(b.CodigoDeBarras)}</div>\n");
            html.Append("</body></html>");
            return html.ToString();
        }

        static string E(string texto) => WebUtility.HtmlEncode(texto ?? string.Empty);

        static readonly string[] Padroes = { "nnwwn", "wnnnw", "nwnnw", "wwnnn", "nnwnw", "wnwnn", "nwwnn", "nnnww", "wnnwn", "nwnwn" };

        /// <summary>Interleaved 2 of 5: start nnnn, pairs of digits (bars from the first, spaces from the second), stop wnn.</summary>
        static string Barras(string codigo)
        {
            var elementos = new StringBuilder("nnnn");
            for (int i = 0; i + 1 < codigo.Length; i += 2)
            {
                var barras = Padroes[codigo[i] - '0'];
                var espacos = Padroes[codigo[i + 1] - '0'];
                for (int j = 0; j < 5; j++)
                    elementos.Append(barras[j]).Append(espacos[j]);
            }
            elementos.Append("wnn");
            var html = new StringBuilder();
            for (int i = 0; i < elementos.Length; i++)
            {
                var largura = elementos[i] == 'w' ? 3 : 1;
                var cor = i % 2 == 0 ? "#000" : "#fff";
                html.Append($"<span style=\"display:inline-block;width:{largura}px;height:50px;background:{cor}\"></span>");
            }
            return html.ToString();
        }
    }
}
