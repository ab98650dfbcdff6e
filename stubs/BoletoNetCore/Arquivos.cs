// Stand-in for BoletoNetCore: CNAB remittance and return files. CNAB 240 follows the FEBRABAN
// layout (file and batch headers, segments P, Q and R, segments T and U on return, trailers) for
// every bank here; CNAB 400 follows Bradesco's layout, the one bank the program sends it to.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BoletoNetCore
{
    /// <summary>A fixed-width record: numbers right-aligned with zeros, text left-aligned with spaces.</summary>
    sealed class Registro
    {
        readonly char[] _linha;

        public Registro(int tamanho)
        {
            _linha = Enumerable.Repeat(' ', tamanho).ToArray();
        }

        public Registro Texto(int inicio, int fim, string valor)
        {
            var texto = RemoverAcentos(valor ?? string.Empty).ToUpperInvariant();
            var tamanho = fim - inicio + 1;
            texto = texto.Length > tamanho ? texto.Substring(0, tamanho) : texto.PadRight(tamanho);
            texto.CopyTo(0, _linha, inicio - 1, tamanho);
            return this;
        }

        public Registro Numero(int inicio, int fim, string valor)
        {
            var tamanho = fim - inicio + 1;
            var texto = Banco.Numeros(valor);
            texto = texto.Length > tamanho ? texto.Substring(texto.Length - tamanho) : texto.PadLeft(tamanho, '0');
            texto.CopyTo(0, _linha, inicio - 1, tamanho);
            return this;
        }

        public Registro Numero(int inicio, int fim, long valor) => Numero(inicio, fim, valor.ToString());

        public Registro Valor(int inicio, int fim, decimal valor) => Numero(inicio, fim, ((long)Math.Round(valor * 100)).ToString());

        public Registro Data(int inicio, int fim, DateTime data) => data == DateTime.MinValue ? Numero(inicio, fim, 0) : Numero(inicio, fim, data.ToString(fim - inicio + 1 == 6 ? "ddMMyy" : "ddMMyyyy"));

        public override string ToString() => new string(_linha);

        static string RemoverAcentos(string texto)
        {
            var sb = new StringBuilder();
            foreach (var c in texto.Normalize(NormalizationForm.FormD))
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }
    }

    public class ArquivoRemessa
    {
        readonly IBanco _banco;
        readonly TipoArquivo _tipo;
        readonly int _numeroRemessa;

        public ArquivoRemessa(IBanco banco, TipoArquivo tipo, int numeroArquivoRemessa)
        {
            _banco = banco;
            _tipo = tipo;
            _numeroRemessa = numeroArquivoRemessa;
        }

        /// <summary>Writes the remittance of the slips to stream, one CRLF-ended record per line.</summary>
        public void GerarArquivoRemessa(Boletos boletos, Stream stream)
        {
            var linhas = _tipo == TipoArquivo.CNAB240 ? Cnab240(boletos) : Cnab400(boletos);
            using var writer = new StreamWriter(stream, Encoding.Latin1, 4096, true);
            foreach (var linha in linhas)
                writer.Write(linha + "\r\n");
            writer.Flush();
        }

        List<string> Cnab240(Boletos boletos)
        {
            var b = _banco.Beneficiario;
            var conta = b.ContaBancaria;
            var banco = _banco.Codigo.ToString("000");
            var inscricao = Banco.Numeros(b.CPFCNPJ).Length == 11 ? "1" : "2";
            var agora = DateTime.Now;
            var linhas = new List<string>();

            linhas.Add(new Registro(240).Numero(1, 3, banco).Numero(4, 7, 0).Numero(8, 8, 0)
                .Numero(18, 18, inscricao).Numero(19, 32, b.CPFCNPJ).Texto(33, 52, b.Codigo)
                .Numero(53, 57, conta.Agencia).Texto(58, 58, conta.DigitoAgencia).Numero(59, 70, conta.Conta).Texto(71, 71, conta.DigitoConta)
                .Texto(73, 102, b.Nome).Texto(103, 132, ((Banco)_banco).Nome).Numero(143, 143, 1).Data(144, 151, agora).Numero(152, 157, agora.ToString("HHmmss"))
                .Numero(158, 163, _numeroRemessa).Numero(164, 166, 87).Numero(167, 171, 0).ToString());

            linhas.Add(new Registro(240).Numero(1, 3, banco).Numero(4, 7, 1).Numero(8, 8, 1).Texto(9, 9, "R").Numero(10, 11, 1).Numero(14, 16, 45)
                .Numero(18, 18, inscricao).Numero(19, 33, b.CPFCNPJ).Texto(34, 53, b.Codigo)
                .Numero(54, 58, conta.Agencia).Texto(59, 59, conta.DigitoAgencia).Numero(60, 71, conta.Conta).Texto(72, 72, conta.DigitoConta)
                .Texto(74, 103, b.Nome).Numero(184, 191, _numeroRemessa).Data(192, 199, agora).Numero(200, 207, 0).ToString());

            int sequencia = 0;
            foreach (var boleto in boletos)
            {
                var movimento = string.IsNullOrEmpty(boleto.CodigoMotivoOcorrencia) ? "01" : boleto.CodigoMotivoOcorrencia;
                linhas.Add(Segmento(banco, ++sequencia, "P", movimento)
                    .Numero(18, 22, conta.Agencia).Texto(23, 23, conta.DigitoAgencia).Numero(24, 35, conta.Conta).Texto(36, 36, conta.DigitoConta)
                    .Texto(38, 57, boleto.NossoNumero + boleto.NossoNumeroDV).Numero(58, 58, (int)conta.TipoCarteiraPadrao)
                    .Numero(59, 59, (int)conta.TipoFormaCadastramento).Numero(60, 60, (int)conta.TipoDocumento)
                    .Numero(61, 61, (int)conta.TipoImpressaoBoleto).Numero(62, 62, (int)conta.TipoImpressaoBoleto)
                    .Texto(63, 77, boleto.NumeroDocumento).Data(78, 85, boleto.DataVencimento).Valor(86, 100, boleto.ValorTitulo)
                    .Numero(101, 106, 0).Numero(107, 108, (int)boleto.EspecieDocumento).Texto(109, 109, boleto.Aceite == "S" ? "A" : "N")
                    .Data(110, 117, boleto.DataEmissao)
                    .Numero(118, 118, boleto.ValorJurosDia > 0 ? 1 : 3).Data(119, 126, boleto.ValorJurosDia > 0 ? boleto.DataJuros : DateTime.MinValue).Valor(127, 141, boleto.ValorJurosDia)
                    .Numero(142, 142, 0).Numero(143, 150, 0).Valor(151, 165, 0).Valor(166, 180, 0).Valor(181, 195, 0)
                    .Texto(196, 220, boleto.NumeroControleParticipante).Numero(221, 221, (int)boleto.CodigoProtesto).Numero(222, 223, boleto.DiasProtesto)
                    .Numero(224, 224, (int)boleto.CodigoBaixaDevolucao).Numero(225, 227, boleto.DiasBaixaDevolucao).Numero(228, 229, 9).Numero(230, 239, 0).ToString());

                var pagador = boleto.Pagador;
                var cep = Banco.Numeros(pagador.Endereco.CEP).PadLeft(8, '0');
                linhas.Add(Segmento(banco, ++sequencia, "Q", movimento)
                    .Numero(18, 18, Banco.Numeros(pagador.CPFCNPJ).Length == 11 ? 1 : 2).Numero(19, 33, pagador.CPFCNPJ).Texto(34, 73, pagador.Nome)
                    .Texto(74, 113, $"{pagador.Endereco.LogradouroEndereco} {pagador.Endereco.LogradouroNumero} {pagador.Endereco.LogradouroComplemento}".Trim())
                    .Texto(114, 128, pagador.Endereco.Bairro).Numero(129, 133, cep.Substring(0, 5)).Numero(134, 136, cep.Substring(5))
                    .Texto(137, 151, pagador.Endereco.Cidade).Texto(152, 153, pagador.Endereco.UF).Numero(154, 154, 0).Numero(155, 169, 0).Numero(210, 212, 0).ToString());

                if (boleto.ValorMulta > 0)
                    linhas.Add(Segmento(banco, ++sequencia, "R", movimento)
                        .Numero(18, 18, 0).Numero(19, 26, 0).Valor(27, 41, 0).Numero(42, 42, 0).Numero(43, 50, 0).Valor(51, 65, 0)
                        .Numero(66, 66, 2).Data(67, 74, boleto.DataMulta).Valor(75, 89, boleto.PercentualMulta).ToString());
            }

            linhas.Add(new Registro(240).Numero(1, 3, banco).Numero(4, 7, 1).Numero(8, 8, 5).Numero(18, 23, sequencia + 2)
                .Numero(24, 29, boletos.Count).Valor(30, 46, boletos.Sum(x => x.ValorTitulo)).Numero(47, 115, 0).ToString());
            linhas.Add(new Registro(240).Numero(1, 3, banco).Numero(4, 7, 9999).Numero(8, 8, 9).Numero(18, 23, 1)
                .Numero(24, 29, linhas.Count + 1).Numero(30, 35, 0).ToString());
            return linhas;
        }

        Registro Segmento(string banco, int sequencia, string segmento, string movimento) =>
            new Registro(240).Numero(1, 3, banco).Numero(4, 7, 1).Numero(8, 8, 3).Numero(9, 13, sequencia).Texto(14, 14, segmento).Numero(16, 17, movimento);

        List<string> Cnab400(Boletos boletos)
        {
            // Only Bradesco (237) has a CNAB 400 remittance in this stub and every other bank
            // throws, unlike BoletoNetCore, which writes CNAB 400 for several banks.
            if (_banco.Codigo != 237)
                throw new NotImplementedException($"Remessa CNAB 400 não implementada para o banco {_banco.Codigo}.");
            var b = _banco.Beneficiario;
            var conta = b.ContaBancaria;
            var linhas = new List<string>();
            linhas.Add(new Registro(400).Numero(1, 1, 0).Numero(2, 2, 1).Texto(3, 9, "REMESSA").Numero(10, 11, 1).Texto(12, 26, "COBRANCA")
                .Numero(27, 46, b.Codigo).Texto(47, 76, b.Nome).Numero(77, 79, 237).Texto(80, 94, "BRADESCO").Data(95, 100, DateTime.Today)
                .Texto(109, 110, "MX").Numero(111, 117, _numeroRemessa).Numero(395, 400, 1).ToString());
            foreach (var boleto in boletos)
            {
                var pagador = boleto.Pagador;
                var cep = Banco.Numeros(pagador.Endereco.CEP).PadLeft(8, '0');
                linhas.Add(new Registro(400).Numero(1, 1, 1).Numero(2, 20, 0)
                    .Numero(21, 37, "0" + conta.CarteiraPadrao.PadLeft(3, '0') + conta.Agencia.PadLeft(5, '0') + conta.Conta.PadLeft(7, '0') + Banco.Numeros(conta.DigitoConta).PadLeft(1, '0'))
                    .Texto(38, 62, boleto.NumeroControleParticipante).Numero(63, 65, 0).Numero(66, 66, boleto.ValorMulta > 0 ? 2 : 0).Valor(67, 70, boleto.PercentualMulta)
                    .Numero(71, 81, boleto.NossoNumero).Texto(82, 82, boleto.NossoNumeroDV).Numero(83, 92, 0)
                    .Numero(93, 93, conta.TipoImpressaoBoleto == TipoImpressaoBoleto.Banco ? 1 : 2).Texto(94, 94, "N")
                    .Numero(109, 110, string.IsNullOrEmpty(boleto.CodigoMotivoOcorrencia) ? "01" : boleto.CodigoMotivoOcorrencia)
                    .Texto(111, 120, boleto.NumeroDocumento).Data(121, 126, boleto.DataVencimento).Valor(127, 139, boleto.ValorTitulo)
                    .Numero(140, 147, 0).Numero(148, 149, 1).Texto(150, 150, "N").Data(151, 156, boleto.DataEmissao)
                    .Numero(157, 158, boleto.CodigoInstrucao1 ?? "0").Numero(159, 160, boleto.CodigoInstrucao2 ?? "0").Valor(161, 173, boleto.ValorJurosDia)
                    .Numero(174, 179, 0).Valor(180, 192, 0).Valor(193, 205, 0).Valor(206, 218, 0)
                    .Numero(219, 220, Banco.Numeros(pagador.CPFCNPJ).Length == 11 ? 1 : 2).Numero(221, 234, pagador.CPFCNPJ).Texto(235, 274, pagador.Nome)
                    .Texto(275, 314, $"{pagador.Endereco.LogradouroEndereco} {pagador.Endereco.LogradouroNumero} {pagador.Endereco.Bairro}".Trim())
                    .Numero(327, 331, cep.Substring(0, 5)).Numero(332, 334, cep.Substring(5)).Numero(395, 400, linhas.Count + 1).ToString());
            }
            linhas.Add(new Registro(400).Numero(1, 1, 9).Numero(395, 400, linhas.Count + 1).ToString());
            return linhas;
        }
    }

    public class ArquivoRetorno
    {
        readonly IBanco _banco;
        readonly TipoArquivo _tipo;
        readonly bool _validarConta;

        /// <summary>
        /// With validarConta the file's header must name the beneficiary's agency and account.
        /// </summary>
        public ArquivoRetorno(IBanco banco, TipoArquivo tipo, bool validarConta)
        {
            _banco = banco;
            _tipo = tipo;
            _validarConta = validarConta;
        }

        /// <summary>Reads the slips of a return file, with their movement codes and paid values.</summary>
        public Boletos LerArquivoRetorno(Stream stream)
        {
            var linhas = new List<string>();
            using (var reader = new StreamReader(stream, Encoding.Latin1, false, 4096, true))
            {
                string linha;
                while ((linha = reader.ReadLine()) != null)
                    if (linha.Trim().Length > 0)
                        linhas.Add(linha);
            }
            if (linhas.Count == 0)
                throw new ArgumentException("Arquivo de retorno vazio.");
            var tamanho = _tipo == TipoArquivo.CNAB240 ? 240 : 400;
            if (linhas.Any(l => l.Length < tamanho))
                throw new ArgumentException($"Arquivo de retorno não está no layout CNAB {tamanho}.");
            var boletos = new Boletos { Banco = _banco };
            if (_tipo == TipoArquivo.CNAB240)
                Cnab240(linhas, boletos);
            else
                Cnab400(linhas, boletos);
            return boletos;
        }

        void Cnab240(List<string> linhas, Boletos boletos)
        {
            var header = linhas[0];
            if (header.Substring(7, 1) != "0" || int.Parse(header.Substring(0, 3)) != _banco.Codigo)
                throw new ArgumentException($"O arquivo de retorno não é do banco {_banco.Codigo}.");
            if (_validarConta)
                ValidarConta(Campo(header, 53, 57), Campo(header, 59, 70));
            Boleto boleto = null;
            foreach (var linha in linhas.Where(l => l[7] == '3'))
            {
                if (linha[13] == 'T')
                {
                    boleto = new Boleto(_banco)
                    {
                        CodigoMovimentoRetorno = Campo(linha, 16, 17),
                        NossoNumero = Campo(linha, 38, 57).Trim(),
                        NumeroDocumento = Campo(linha, 59, 73).Trim(),
                        DataVencimento = Data(Campo(linha, 74, 81)),
                        ValorTitulo = Valor(Campo(linha, 82, 96)),
                        NumeroControleParticipante = Campo(linha, 106, 130).Trim(),
                        ValorTarifas = Valor(Campo(linha, 199, 213))
                    };
                    boleto.Pagador.CPFCNPJ = Campo(linha, 134, 148);
                    boleto.Pagador.Nome = Campo(linha, 149, 188).Trim();
                    boleto.DescricaoMovimentoRetorno = Descricao(boleto.CodigoMovimentoRetorno);
                    boletos.Add(boleto);
                }
                else if (linha[13] == 'U' && boleto != null)
                {
                    boleto.ValorPago = Valor(Campo(linha, 78, 92));
                    boleto.ValorPagoCredito = Valor(Campo(linha, 93, 107));
                    boleto.DataProcessamento = Data(Campo(linha, 138, 145));
                    boleto.DataCredito = Data(Campo(linha, 146, 153));
                }
            }
        }

        void Cnab400(List<string> linhas, Boletos boletos)
        {
            // Only Bradesco (237) can read a CNAB 400 return in this stub and every other bank
            // throws, unlike BoletoNetCore, which reads CNAB 400 returns for several banks.
            if (_banco.Codigo != 237)
                throw new NotImplementedException($"Retorno CNAB 400 não implementado para o banco {_banco.Codigo}.");
            var header = linhas[0];
            if (!header.StartsWith("02RETORNO") || int.Parse(header.Substring(76, 3)) != _banco.Codigo)
                throw new ArgumentException($"O arquivo de retorno não é do banco {_banco.Codigo}.");
            foreach (var linha in linhas.Where(l => l[0] == '1'))
            {
                if (_validarConta)
                    ValidarConta(Campo(linha, 25, 29), Campo(linha, 30, 36));
                var boleto = new Boleto(_banco)
                {
                    NumeroControleParticipante = Campo(linha, 38, 62).Trim(),
                    NossoNumero = Campo(linha, 71, 81),
                    CodigoMovimentoRetorno = Campo(linha, 109, 110),
                    DataProcessamento = Data(Campo(linha, 111, 116)),
                    NumeroDocumento = Campo(linha, 117, 126).Trim(),
                    DataVencimento = Data(Campo(linha, 147, 152)),
                    ValorTitulo = Valor(Campo(linha, 153, 165)),
                    ValorTarifas = Valor(Campo(linha, 176, 188)),
                    ValorPago = Valor(Campo(linha, 254, 266)),
                    DataCredito = Data(Campo(linha, 296, 301))
                };
                boleto.Pagador.Nome = string.Empty;
                boleto.DescricaoMovimentoRetorno = Descricao(boleto.CodigoMovimentoRetorno);
                boletos.Add(boleto);
            }
        }

        void ValidarConta(string agencia, string conta)
        {
            var c = _banco.Beneficiario.ContaBancaria;
            if (int.Parse(agencia) != int.Parse(Banco.Numeros(c.Agencia)) || long.Parse(conta) != long.Parse(Banco.Numeros(c.Conta)))
                throw new ArgumentException("O arquivo de retorno é de outra agência/conta.");
        }

        static string Campo(string linha, int inicio, int fim) => linha.Substring(inicio - 1, fim - inicio + 1);

        static decimal Valor(string campo) => long.Parse(Banco.Numeros(campo).PadLeft(1, '0')) / 100m;

        static DateTime Data(string campo)
        {
            if (Banco.Numeros(campo).TrimStart('0').Length == 0)
                return DateTime.MinValue;
            return DateTime.ParseExact(campo, campo.Length == 6 ? "ddMMyy" : "ddMMyyyy", CultureInfo.InvariantCulture);
        }

        static readonly Dictionary<string, string> Movimentos = new Dictionary<string, string>
        {
            ["02"] = "Entrada Confirmada",
            ["03"] = "Entrada Rejeitada",
            ["04"] = "Transferência de Carteira/Entrada",
            ["06"] = "Liquidação",
            ["09"] = "Baixa",
            ["10"] = "Baixa conforme Instrução",
            ["14"] = "Alteração de Vencimento",
            ["17"] = "Liquidação após Baixa",
            ["19"] = "Confirmação de Protesto",
            ["28"] = "Débito de Tarifas/Custas",
            ["48"] = "Antecipação"
        };

        static string Descricao(string codigo) => Movimentos.TryGetValue(codigo, out var descricao) ? descricao : "Ocorrência " + codigo;
    }
}
