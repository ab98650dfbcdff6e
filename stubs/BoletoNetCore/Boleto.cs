// Stand-in for BoletoNetCore: one slip, its validation and its FEBRABAN barcode (44 digits with the
// general check digit) and digitable line (47 digits with the check digit of each field).
using System;
using System.Globalization;

namespace BoletoNetCore
{
    /// <summary>
    /// Holds one slip's data, and ValidarDados turns it into payment codes in a fixed order: it
    /// rejects a slip missing any of beneficiary, nosso número digits, positive value, due date, or
    /// payer name and document, and defaults the issue date to today. It then has the bank, cast to
    /// the concrete Banco, format the nosso número and build a 25-digit free field. From bank code,
    /// currency 9, due factor, value in cents and that field it builds the barcode, with a
    /// modulo-11 digit placed fifth. The dotted line follows, its first three fields each ending in
    /// a modulo-10 digit.
    /// </summary>
    public class Boleto
    {
        public Boleto(IBanco banco)
        {
            Banco = banco;
        }

        public IBanco Banco { get; set; }
        public Pagador Pagador { get; set; } = new Pagador();
        public string CodigoMotivoOcorrencia { get; set; }
        public string NumeroDocumento { get; set; }
        public string NumeroControleParticipante { get; set; }
        public string NossoNumero { get; set; }
        public DateTime DataEmissao { get; set; }
        public DateTime DataVencimento { get; set; }
        public decimal ValorTitulo { get; set; }
        public string Aceite { get; set; } = "N";
        public TipoEspecieDocumento EspecieDocumento { get; set; } = TipoEspecieDocumento.DM_DUPLICATA_MERCANTIL;
        public string CodigoInstrucao1 { get; set; }
        public string CodigoInstrucao2 { get; set; }
        public DateTime DataMulta { get; set; }
        public decimal PercentualMulta { get; set; }
        public decimal ValorMulta { get; set; }
        public DateTime DataJuros { get; set; }
        public decimal PercentualJurosDia { get; set; }
        public decimal ValorJurosDia { get; set; }
        public int DiasLimiteRecebimento { get; set; }
        public TipoCodigoProtesto CodigoProtesto { get; set; } = TipoCodigoProtesto.SemProtesto;
        public int DiasProtesto { get; set; }
        public TipoCodigoBaixaDevolucao CodigoBaixaDevolucao { get; set; } = TipoCodigoBaixaDevolucao.NaoBaixarNemDevolver;
        public int DiasBaixaDevolucao { get; set; }
        public string MensagemInstrucoesCaixa { get; set; } = string.Empty;
        public string MensagemInstrucoesCaixaFormatado { get; set; }
        /// <summary>When true the printed slip shows fine and interest values in their own boxes.</summary>
        public bool ImprimirValoresAuxiliares { get; set; }

        // Filled when a return file is read.
        public decimal ValorPago { get; set; }
        public decimal ValorPagoCredito { get; set; }
        public decimal ValorTarifas { get; set; }
        public DateTime DataProcessamento { get; set; }
        public DateTime DataCredito { get; set; }
        public string CodigoMovimentoRetorno { get; set; }
        public string DescricaoMovimentoRetorno { get; set; }

        internal string NossoNumeroDV { get; set; }
        internal string NossoNumeroFormatado { get; set; }
        internal string CampoLivre { get; private set; }
        internal string CodigoDeBarras { get; private set; }
        internal string LinhaDigitavel { get; private set; }

        /// <summary>
        /// Checks the data a registered slip needs, then works out the nosso número with its check
        /// digit, the barcode and the digitable line.
        /// </summary>
        public void ValidarDados()
        {
            if (Banco?.Beneficiario == null)
                throw new ArgumentException("Boleto sem banco ou beneficiário.");
            if (string.IsNullOrWhiteSpace(BoletoNetCore.Banco.Numeros(NossoNumero)))
                throw new ArgumentException("Nosso número não informado.");
            if (ValorTitulo <= 0)
                throw new ArgumentException("Valor do título deve ser maior que zero.");
            if (DataVencimento == DateTime.MinValue)
                throw new ArgumentException("Data de vencimento não informada.");
            if (string.IsNullOrWhiteSpace(Pagador?.Nome) || string.IsNullOrWhiteSpace(Pagador.CPFCNPJ))
                throw new ArgumentException("Nome e CPF/CNPJ do pagador são obrigatórios.");
            if (DataEmissao == DateTime.MinValue)
                DataEmissao = DateTime.Today;
            var banco = (BoletoNetCore.Banco)Banco;
            banco.FormataNossoNumero(this);
            CampoLivre = banco.CampoLivre(this);
            if (CampoLivre.Length != 25)
                throw new InvalidOperationException($"Campo livre com {CampoLivre.Length} dígitos ({banco.Nome}).");
            if (ValorTitulo > 99999999.99m)
                throw new ArgumentException("Valor do título acima do que o código de barras comporta.");

            var fator = FatorVencimento(DataVencimento).ToString("0000");
            var valor = ((long)Math.Round(ValorTitulo * 100)).ToString("0000000000");
            var semDigito = Banco.Codigo.ToString("000") + "9" + fator + valor + CampoLivre;
            var digito = BoletoNetCore.Banco.Modulo11(semDigito, 9, r => 11 - r is 0 or 10 or 11 ? 1 : 11 - r);
            CodigoDeBarras = semDigito.Substring(0, 4) + digito + semDigito.Substring(4);

            var campo1 = CodigoDeBarras.Substring(0, 4) + CampoLivre.Substring(0, 5);
            var campo2 = CampoLivre.Substring(5, 10);
            var campo3 = CampoLivre.Substring(15, 10);
            campo1 += Modulo10(campo1);
            campo2 += Modulo10(campo2);
            campo3 += Modulo10(campo3);
            LinhaDigitavel = $"{campo1.Substring(0, 5)}.{campo1.Substring(5)} {campo2.Substring(0, 5)}.{campo2.Substring(5)} {campo3.Substring(0, 5)}.{campo3.Substring(5)} {digito} {fator}{valor}";
        }

        /// <summary>
        /// Days from 07/10/1997; after 9999 (21/02/2025) the count starts again at 1000.
        /// </summary>
        internal static int FatorVencimento(DateTime vencimento)
        {
            var dias = (int)(vencimento.Date - new DateTime(1997, 10, 7)).TotalDays;
            if (dias < 1000)
                throw new ArgumentException("Data de vencimento anterior ao fator 1000.");
            return (dias - 1000) % 9000 + 1000;
        }

        /// <summary>Digits weighted 2,1 from the right, products' digits summed.</summary>
        internal static int Modulo10(string numero)
        {
            int soma = 0, peso = 2;
            for (int i = numero.Length - 1; i >= 0; i--)
            {
                var produto = (numero[i] - '0') * peso;
                soma += produto / 10 + produto % 10;
                peso = peso == 2 ? 1 : 2;
            }
            return (10 - soma % 10) % 10;
        }

        internal string Valor(decimal valor) => valor.ToString("N2", new CultureInfo("pt-BR"));
    }
}
