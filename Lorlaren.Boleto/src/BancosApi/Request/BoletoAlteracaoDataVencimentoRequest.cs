/*
 * Defines the request bodies for changing an existing boleto. Most classes wrap a single new
 * value, such as a due date, payment deadline, nominal value or Pix flag. The credit split request
 * carries an operation type plus a list of per-account split items.
 */
using System;

namespace Lorlaren.Boleto.BancosApi.Request
{
    public class BoletoAlteracaoRateioCredito
    {
        public int TipoOperacao { get; set; }
        /// <summary>
        /// The constructor does not create this list, so it is null until the caller assigns one.
        /// </summary>
        public System.Collections.Generic.List<BoletoAlteracaoRateioCreditoItem> RateioCreditos { get; set; }
        public BoletoAlteracaoRateioCredito()
        { }
    }

    public class BoletoAlteracaoRateioCreditoItem
    {
        public int NumeroBanco { get; set; }
        public int NumeroAgencia { get; set; }
        public string NumeroContaCorrente { get; set; }
        public bool ContaPrincipal { get; set; }
        public int CodigoTipoValorRateio { get; set; }
        /// <summary>
        /// Kept as a string, so the caller must format the number the way the receiving API
        /// expects.
        /// </summary>
        public string ValorRateio { get; set; }
        public int CodigoTipoCalculoRateio { get; set; }
        public string NumeroCpfCnpjTitular { get; set; }
        public string NomeTitular { get; set; }
        public string CodigoFinalidadeTed { get; set; }
        public string CodigoTipoContaDestinoTed { get; set; }
        /// <summary>
        /// These two are nullable, so the float fields can be left unset when they are not needed.
        /// </summary>
        public int? QuantidadeDiasFloat { get; set; }
        public DateTime? DataFloatCredito { get; set; }
    }

    public class BoletoAlteracaoPix
    {
        public bool UtilizarPix { get; set; }
        public BoletoAlteracaoPix()
        { }
    }

    public class BoletoAlteracaoProrrogacaoVencimento
    {
        public DateTime DataVencimento { get; set; }
        public BoletoAlteracaoProrrogacaoVencimento()
        { }
    }

    public class BoletoAlteracaoProrrogacaoLimitePagamento
    {
        public DateTime DataLimitePagamento { get; set; }
        public BoletoAlteracaoProrrogacaoLimitePagamento()
        { }
    }

    public class BoletoAlteracaoValorNominal
    {
        public decimal Valor { get; set; }
        public BoletoAlteracaoValorNominal()
        { }
    }
}
