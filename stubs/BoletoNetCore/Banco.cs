// Stand-in for BoletoNetCore: the banks the program configures (1 Banco do Brasil, 237 Bradesco,
// 422 Safra, 748 Sicredi, 756 Sicoob), with each bank's nosso número and its check digit and the
// 25-digit free field of the barcode, as the banks' public collection layouts describe them.
using System;
using System.Linq;

namespace BoletoNetCore
{
    /// <summary>
    /// One Banco class stands for all five banks and switches on Codigo at each step, where
    /// BoletoNetCore has a separate class per bank behind IBanco; FormataBeneficiario pads the
    /// agency, account and codes that FormataNossoNumero and CampoLivre later read, so it runs
    /// first.
    /// </summary>
    public interface IBanco
    {
        int Codigo { get; }
        Beneficiario Beneficiario { get; set; }
        void FormataBeneficiario();
    }

    public sealed class Banco : IBanco
    {
        public int Codigo { get; }
        internal string Nome { get; }
        internal string Digito { get; }
        public Beneficiario Beneficiario { get; set; }

        Banco(int codigo, string nome, string digito)
        {
            Codigo = codigo;
            Nome = nome;
            Digito = digito;
        }

        public static IBanco Instancia(int codigo)
        {
            switch (codigo)
            {
                case 1: return new Banco(1, "Banco do Brasil", "9");
                case 237: return new Banco(237, "Bradesco", "2");
                case 422: return new Banco(422, "Safra", "7");
                case 748: return new Banco(748, "Sicredi", "X");
                case 756: return new Banco(756, "Sicoob", "0");
                // Codes other than these five throw NotImplementedException in this stub, whereas
                // BoletoNetCore also builds other banks, such as Caixa (104) and Itaú (341).
                default: throw new NotImplementedException($"Banco {codigo} não implementado.");
            }
        }

        /// <summary>
        /// Checks the account data the bank needs and pads it to the bank's widths.
        /// </summary>
        public void FormataBeneficiario()
        {
            if (Beneficiario == null)
                throw new ArgumentException("Beneficiário não informado.");
            var conta = Beneficiario.ContaBancaria;
            if (string.IsNullOrWhiteSpace(conta.Agencia) || string.IsNullOrWhiteSpace(conta.Conta))
                throw new ArgumentException($"Agência e conta do beneficiário são obrigatórias ({Nome}).");
            conta.Agencia = Numeros(conta.Agencia).PadLeft(Codigo == 422 ? 5 : 4, '0');
            conta.Conta = Numeros(conta.Conta);
            conta.CarteiraPadrao = string.IsNullOrWhiteSpace(conta.CarteiraPadrao) ? string.Empty : conta.CarteiraPadrao.Trim();
            switch (Codigo)
            {
                case 1:
                    if (Numeros(Beneficiario.Codigo).Length != 7)
                        throw new ArgumentException("Banco do Brasil: o convênio do beneficiário deve ter 7 dígitos.");
                    break;
                case 237:
                    conta.CarteiraPadrao = conta.CarteiraPadrao.PadLeft(2, '0');
                    break;
                case 748:
                    if (Numeros(Beneficiario.Codigo).Length == 0 || Numeros(Beneficiario.Codigo).Length > 5)
                        throw new ArgumentException("Sicredi: o código do beneficiário deve ter até 5 dígitos.");
                    Beneficiario.Codigo = Numeros(Beneficiario.Codigo).PadLeft(5, '0');
                    conta.OperacaoConta = Numeros(conta.OperacaoConta).PadLeft(2, '0');
                    break;
                case 756:
                    if (Numeros(Beneficiario.Codigo).Length == 0)
                        throw new ArgumentException("Sicoob: o código do cliente é obrigatório.");
                    conta.VariacaoCarteiraPadrao = Numeros(conta.VariacaoCarteiraPadrao).PadLeft(2, '0');
                    break;
            }
        }

        /// <summary>Pads the nosso número to the bank's width and works out its check digit.</summary>
        internal void FormataNossoNumero(Boleto boleto)
        {
            var nn = Numeros(boleto.NossoNumero);
            var conta = Beneficiario.ContaBancaria;
            switch (Codigo)
            {
                case 1:
                    // Convênio of 7 digits: convênio + 10-digit sequence, no check digit.
                    nn = Numeros(Beneficiario.Codigo) + nn.PadLeft(10, '0');
                    boleto.NossoNumeroDV = string.Empty;
                    boleto.NossoNumeroFormatado = nn;
                    break;
                case 237:
                    nn = nn.PadLeft(11, '0');
                    boleto.NossoNumeroDV = Modulo11Bradesco(conta.CarteiraPadrao + nn);
                    boleto.NossoNumeroFormatado = $"{conta.CarteiraPadrao}/{nn}-{boleto.NossoNumeroDV}";
                    break;
                case 422:
                    nn = nn.PadLeft(8, '0');
                    boleto.NossoNumeroDV = Modulo11(nn, 9, r => r == 0 ? 1 : r == 1 ? 0 : 11 - r).ToString();
                    boleto.NossoNumeroFormatado = nn + boleto.NossoNumeroDV;
                    break;
                case 748:
                    // Year of issue, generation byte 2 (made by the beneficiary) and 5-digit sequence.
                    nn = boleto.DataEmissao.ToString("yy") + "2" + nn.PadLeft(5, '0');
                    boleto.NossoNumeroDV = Modulo11(conta.Agencia + conta.OperacaoConta + Beneficiario.Codigo + nn, 9, r => 11 - r > 9 ? 0 : 11 - r).ToString();
                    boleto.NossoNumeroFormatado = $"{nn.Substring(0, 2)}/{nn.Substring(2)}-{boleto.NossoNumeroDV}";
                    nn = nn.Substring(0, 8);
                    break;
                case 756:
                    nn = nn.PadLeft(7, '0');
                    var sequencia = conta.Agencia + Numeros(Beneficiario.Codigo + Beneficiario.CodigoDV).PadLeft(10, '0') + nn;
                    var soma = 0;
                    for (int i = 0; i < sequencia.Length; i++)
                        soma += (sequencia[i] - '0') * ("3197"[i % 4] - '0');
                    var resto = soma % 11;
                    boleto.NossoNumeroDV = (resto <= 1 ? 0 : 11 - resto).ToString();
                    boleto.NossoNumeroFormatado = nn + "-" + boleto.NossoNumeroDV;
                    break;
            }
            boleto.NossoNumero = nn;
        }

        /// <summary>The 25 digits at positions 20-44 of the barcode, as each bank lays them out.</summary>
        internal string CampoLivre(Boleto boleto)
        {
            var conta = Beneficiario.ContaBancaria;
            switch (Codigo)
            {
                case 1:
                    return "000000" + boleto.NossoNumero + conta.CarteiraPadrao.PadLeft(2, '0');
                case 237:
                    return conta.Agencia + conta.CarteiraPadrao + boleto.NossoNumero + conta.Conta.PadLeft(7, '0') + "0";
                case 422:
                    return "7" + conta.Agencia + (conta.Conta + Numeros(conta.DigitoConta)).PadLeft(9, '0') + boleto.NossoNumero + boleto.NossoNumeroDV + "2";
                case 748:
                    var campo = "11" + boleto.NossoNumero + boleto.NossoNumeroDV + conta.Agencia + conta.OperacaoConta + Beneficiario.Codigo + (boleto.ValorTitulo > 0 ? "1" : "0") + "0";
                    return campo + Modulo11(campo, 9, r => r <= 1 ? 0 : 11 - r);
                case 756:
                    return conta.CarteiraPadrao.PadLeft(1, '1').Substring(0, 1) + conta.Agencia + conta.VariacaoCarteiraPadrao
                        + Numeros(Beneficiario.Codigo + Beneficiario.CodigoDV).PadLeft(7, '0') + boleto.NossoNumero + boleto.NossoNumeroDV + "001";
                default:
                    throw new NotImplementedException();
            }
        }

        internal static string Numeros(string texto) => new string((texto ?? string.Empty).Where(char.IsDigit).ToArray());

        /// <summary>Sum of the digits weighted 2..peso from the right, folded by regra into one digit.</summary>
        internal static int Modulo11(string numero, int peso, Func<int, int> regra)
        {
            int soma = 0, fator = 2;
            for (int i = numero.Length - 1; i >= 0; i--)
            {
                soma += (numero[i] - '0') * fator;
                fator = fator == peso ? 2 : fator + 1;
            }
            return regra(soma % 11);
        }

        static string Modulo11Bradesco(string numero)
        {
            var resto = 0;
            Modulo11(numero, 7, r => resto = r);
            return resto == 0 ? "0" : resto == 1 ? "P" : (11 - resto).ToString();
        }
    }
}
