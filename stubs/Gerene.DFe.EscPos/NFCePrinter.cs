// Stand-in for Gerene.DFe.EscPos. Replaces Gerene.DFe.EscPos.NFCePrinter: reads an authorised NFC-e
// (nfeProc XML) and prints its DANFE as ESC/POS text. The printer is a spool file under the temp path
// (EscPos.Print/<Impressora or "default">), written in one piece per document.
using OpenAC.Net.EscPos.Commom;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Gerene.DFe.EscPos
{
    public class NFCePrinter
    {
        private const int Colunas = 48;

        public bool ProdutoDuasLinhas { get; set; }

        public bool CortarPapel { get; set; }

        /// <summary>
        /// Kept for the header; the stand-in prints text only.
        /// </summary>
        public byte[] Logotipo { get; set; }

        public string Impressora { get; set; }

        public bool UsarBarrasComoCodigo { get; set; }

        public ProtocoloEscPos Protocolo { get; set; }

        public bool DocumentoCancelado { get; set; }

        public void Imprimir(string xml)
        {
            var doc = XDocument.Parse(xml);
            string Valor(XElement e, string nome) => e?.Descendants().FirstOrDefault(d => d.Name.LocalName == nome)?.Value ?? string.Empty;
            XElement Grupo(string nome) => doc.Descendants().FirstOrDefault(d => d.Name.LocalName == nome);

            var emit = Grupo("emit");
            var ide = Grupo("ide");
            var linhas = new List<string>
            {
                Valor(emit, "xNome"),
                "CNPJ: " + Valor(emit, "CNPJ"),
                new string('-', Colunas),
                "DANFE NFC-e - Documento Auxiliar da Nota Fiscal de Consumidor Eletronica",
                new string('-', Colunas)
            };
            if (DocumentoCancelado)
                linhas.Add("*** DOCUMENTO CANCELADO ***");
            foreach (var det in doc.Descendants().Where(d => d.Name.LocalName == "det"))
            {
                string codigo = UsarBarrasComoCodigo && Valor(det, "cEAN").Length > 0 && Valor(det, "cEAN") != "SEM GTIN" ? Valor(det, "cEAN") : Valor(det, "cProd");
                string descricao = $"{codigo} {Valor(det, "xProd")}";
                string valores = $"{Valor(det, "qCom")} {Valor(det, "uCom")} x {Valor(det, "vUnCom")} = {Valor(det, "vProd")}";
                if (ProdutoDuasLinhas)
                {
                    linhas.Add(descricao);
                    linhas.Add(valores.PadLeft(Colunas));
                }
                else
                {
                    linhas.Add(descricao + " " + valores);
                }
            }
            linhas.Add(new string('-', Colunas));
            linhas.Add("Valor total R$ " + Valor(Grupo("ICMSTot"), "vNF"));
            linhas.Add($"NFC-e n. {Valor(ide, "nNF")} Serie {Valor(ide, "serie")} {Valor(ide, "dhEmi")}");
            // The printout stops after the access key and authorisation protocol and has no QR
            // code, unlike the library's NFC-e DANFE, which prints the consultation QR code.
            linhas.Add("Chave de acesso: " + Valor(Grupo("infProt"), "chNFe"));
            linhas.Add("Protocolo de autorizacao: " + Valor(Grupo("infProt"), "nProt"));

            var saida = new MemoryStream();
            void Comando(params byte[] bytes) => saida.Write(bytes, 0, bytes.Length);
            Comando(0x1B, 0x40);
            var texto = Encoding.Latin1.GetBytes(string.Join("\n", linhas) + "\n\n\n");
            saida.Write(texto, 0, texto.Length);
            if (CortarPapel)
            {
                if (Protocolo == ProtocoloEscPos.EscBema)
                    Comando(0x1B, 0x6D);
                else
                    Comando(0x1D, 0x56, 0x01);
            }

            string impressora = string.IsNullOrWhiteSpace(Impressora) ? "default" : string.Concat(Impressora.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            string pasta = Path.Combine(Path.GetTempPath(), "EscPos.Print", impressora);
            Directory.CreateDirectory(pasta);
            File.WriteAllBytes(Path.Combine(pasta, $"{DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture)}-{Guid.NewGuid():N}.prn"), saida.ToArray());
        }
    }
}
