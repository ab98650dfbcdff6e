/*
 * Checks the Lorlaren.Tools helpers through their results: lenient conversions from text to
 * numbers and dates, digit extraction, CPF/CNPJ check digits and formatting, midpoint rounding, an
 * encryption that Decrypt reverses, and fractional month counts.
 */
using System;
using Lorlaren.Tools;
using Xunit;

namespace Lorlaren.Tools.Tests
{
    public sealed class FuncoesTests
    {
        [Fact]
        public void ConversoesSegurasDevolvemOPadraoParaTextoInvalido()
        {
            Assert.Equal(42, "42".StrToIntDef());
            // "4x2" is not a whole number, so the given default 7 comes back and no partial value
            // is parsed.
            Assert.Equal(7, "4x2".StrToIntDef(7));
            Assert.Null(Funcoes.StrToIntNull(""));
            // 9,000,000,000 is above Int32's maximum of 2,147,483,647, so this value can only be
            // held by the long variant.
            Assert.Equal(9_000_000_000L, "9000000000".StrToLongDef());
            Assert.Equal(-1L, "abc".StrToLongDef(-1));
            Assert.Equal(3m, ((string)null).StrToDecimalDef(3m));
            Assert.Null(Funcoes.StrToDateNull("31/02/x"));
            Assert.Equal(new DateTime(2000, 1, 1), Funcoes.StrToDateDef(null, new DateTime(2000, 1, 1)));
        }

        [Fact]
        public void OnlyNumberMantemSeparadorESinalSoQuandoPedido()
        {
            Assert.Equal("12345678000195", "12.345.678/0001-95".OnlyNumber());
            // With both flags set, the comma and the minus sign survive and "R$" and the spaces
            // are dropped; without the flags only the digits "15" remain.
            Assert.Equal("-1,5", "R$ -1,5".OnlyNumber(true, true));
            Assert.Equal("15", "R$ -1,5".OnlyNumber());
        }

        [Fact]
        public void ValidaCpfCnpjPeloDigito()
        {
            Assert.True(Funcoes.ValidarCpfCnpj("529.982.247-25"));
            Assert.False(Funcoes.ValidarCpfCnpj("529.982.247-26"));
            Assert.True(Funcoes.ValidarCpfCnpj("11.222.333/0001-81"));
            Assert.False(Funcoes.ValidarCpfCnpj("", vazio: false));
            Assert.False(Funcoes.ValidarCpfCnpj("111.111.111-11", permiteIguais: false));
            Assert.Equal("529.982.247-25", "52998224725".FormatoCpfCnpj());
        }

        [Fact]
        public void ArredondaMetadeParaLongeDoZero()
        {
            // 2.345 sits exactly at the midpoint, and it must go away from zero to 2.35; decimal's
            // default Math.Round, which rounds to even, would give 2.34.
            Assert.Equal(2.35m, Funcoes.Arredondar(2.345m, 2));
            Assert.Equal(-2.35m, Funcoes.Arredondar(-2.345m, 2));
        }

        [Fact]
        public void EncryptGeraOTextoQueDecryptDevolve()
        {
            string cifrado = Funcoes.Encrypt("postgres");
            Assert.NotEqual("postgres", cifrado);
            Assert.Equal(24, cifrado.Length);
            Assert.Equal("postgres", Funcoes.Decrypt(cifrado));
            Assert.Equal("uma senha bem mais longa que um bloco", Funcoes.Decrypt(Funcoes.Encrypt("uma senha bem mais longa que um bloco")));
        }

        [Fact]
        public void MesesFracionadosContamOsDiasRestantesDoMes()
        {
            // From 1 Jan to 15 Feb 2024 there is one whole month plus 14 days, and those days are
            // counted against February's 29 days in the leap year 2024, giving 1 + 14/29.
            Assert.Equal(1m + 14m / 29m, Funcoes.CalcularMesesFracionados(new DateTime(2024, 1, 1), new DateTime(2024, 2, 15)));
            // An end date before the start date must throw ArgumentException.
            Assert.Throws<ArgumentException>(() => Funcoes.CalcularMesesFracionados(new DateTime(2024, 2, 1), new DateTime(2024, 1, 1)));
        }
    }
}
