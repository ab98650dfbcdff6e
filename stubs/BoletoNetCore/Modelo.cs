// Stand-in for BoletoNetCore: the parties of a slip (beneficiary, payer, bank account, address), the
// code tables the program sets and the string helper of BoletoNetCore.Util.
using System.Collections.Generic;

namespace BoletoNetCore
{
    public enum TipoArquivo
    {
        CNAB240,
        CNAB400
    }

    /// <summary>Espécie do título; the value is the FEBRABAN code (CNAB 240 positions 107-108).</summary>
    public enum TipoEspecieDocumento
    {
        DM_DUPLICATA_MERCANTIL = 2,
        CECAZ = 30
    }

    /// <summary>Código para protesto (CNAB 240 position 221).</summary>
    public enum TipoCodigoProtesto
    {
        ComProtestoCalendarioCorrido = 1,
        SemProtesto = 3
    }

    /// <summary>Código para baixa/devolução (CNAB 240 position 224).</summary>
    public enum TipoCodigoBaixaDevolucao
    {
        NaoBaixarNemDevolver = 2
    }

    public enum TipoCarteira
    {
        CarteiraCobrancaSimples = 1
    }

    public enum TipoFormaCadastramento
    {
        ComRegistro = 1
    }

    public enum TipoImpressaoBoleto
    {
        Banco = 1,
        Empresa = 2
    }

    public enum TipoDocumento
    {
        Tradicional = 1
    }

    public class Endereco
    {
        public string LogradouroEndereco { get; set; }
        public string LogradouroNumero { get; set; }
        public string LogradouroComplemento { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string UF { get; set; }
        public string CEP { get; set; }
    }

    public class Pagador
    {
        public string CPFCNPJ { get; set; }
        public string Nome { get; set; }
        public string Observacoes { get; set; }
        public Endereco Endereco { get; set; } = new Endereco();
    }

    public class ContaBancaria
    {
        public string Agencia { get; set; }
        public string DigitoAgencia { get; set; }
        public string OperacaoConta { get; set; }
        public string Conta { get; set; }
        public string DigitoConta { get; set; }
        public string CarteiraPadrao { get; set; }
        public string VariacaoCarteiraPadrao { get; set; }
        public TipoCarteira TipoCarteiraPadrao { get; set; }
        public TipoFormaCadastramento TipoFormaCadastramento { get; set; }
        public TipoImpressaoBoleto TipoImpressaoBoleto { get; set; }
        public TipoDocumento TipoDocumento { get; set; }
        public string LocalPagamento { get; set; } = "Pagável em qualquer banco até o vencimento";
    }

    public class Beneficiario
    {
        public string CPFCNPJ { get; set; }
        public string Nome { get; set; }
        public string Observacoes { get; set; }
        /// <summary>Código do beneficiário (convênio/cedente) at the bank.</summary>
        public string Codigo { get; set; }
        public string CodigoDV { get; set; }
        public string CodigoTransmissao { get; set; }
        public ContaBancaria ContaBancaria { get; set; } = new ContaBancaria();
        public Endereco Endereco { get; set; } = new Endereco();
    }

    /// <summary>The slips of one bank, as given to a remittance or read from a return file.</summary>
    public class Boletos : List<Boleto>
    {
        public IBanco Banco { get; set; }
    }
}

namespace BoletoNetCore.Util
{
    public static class Extensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
