using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
	/// Models a fatura boleto.
	/// </summary>
	public sealed class FaturaBoleto : ModelBase
    {
        /// <summary>
        /// Every setter returns early when the new value equals the stored one, so listeners hear
        /// only real changes. Setters of inputs also raise the names of the computed properties
        /// that read them.
        /// </summary>
        private Fatura _Fatura;
        /// <summary>
        /// Fatura associada ao boleto.
        /// </summary>
        public Fatura Fatura
        {
            get => _Fatura;
            set
            {
                if (Equals(_Fatura, value))
                    return;

                _Fatura = value;
                Lorlaren_NotifyPropertyChanged(nameof(Fatura));
            }
        }

        private ContaRemessa _ContaRemessa;
        /// <summary>
        /// COnta remessa associada ao boleto.
        /// </summary>
        public ContaRemessa ContaRemessa
        {
            get => _ContaRemessa;
            set
            {
                if (Equals(_ContaRemessa, value))
                    return;

                _ContaRemessa = value;
                // Both proxies fall back to ContaRemessa, so they are raised here too. With
                // ContaApi and ContaRemessa both null, ContaBoletoProxy returns null. With EmissaoApi
                // and ContaRemessa both null, DataEmissaoProxy returns null.
                Lorlaren_NotifyPropertyChanged(nameof(ContaBoletoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(DataEmissaoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(ContaRemessa));
            }
        }

        private string _Documento;
        /// <summary>
        /// Documento do boleto.
        /// </summary>
        public string Documento
        {
            get => _Documento;
            set
            {
                if (string.Equals(_Documento, value, StringComparison.Ordinal))
                    return;

                _Documento = value;
                Lorlaren_NotifyPropertyChanged(nameof(Documento));
            }
        }

        private string _NumeroCliente;
        /// <summary>
        /// O número do cliente para associação da conta.
        /// </summary>
        public string NumeroCliente
        {
            get => _NumeroCliente;
            set
            {
                if (string.Equals(_NumeroCliente, value, StringComparison.Ordinal))
                    return;

                _NumeroCliente = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroCliente));
            }
        }

        private string _Sacado;
        /// <summary>
        /// Sacado do boleto.
        /// </summary>
        public string Sacado
        {
            get => _Sacado;
            set
            {
                if (string.Equals(_Sacado, value, StringComparison.Ordinal))
                    return;

                _Sacado = value;
                Lorlaren_NotifyPropertyChanged(nameof(Sacado));
            }
        }

        private DateTime _Vencimento;
        /// <summary>
        /// Data do vencimento do boleto.
        /// </summary>
        public DateTime Vencimento
        {
            get => _Vencimento;
            set
            {
                if (DateTime.Equals(_Vencimento, value))
                    return;

                _Vencimento = value;
                // DiasVencidos, MesesVencidos, IsVencido and the totals read DateTime.Today on
                // every get, so they change when the day turns without any notification. Example:
                // Vencimento on the 10th and today the 15th gives (15 - 11) = 4 days. The due day
                // and the day after give 0.
                Lorlaren_NotifyPropertyChanged(nameof(DiasVencidos));
                // MesesVencidos counts calendar months from the day after Vencimento and starts at
                // 1 once DiasVencidos is positive. Example: due 30 Jan and today 2 Feb gives 2
                // days but 1 + (2 - 1) = 2 months.
                Lorlaren_NotifyPropertyChanged(nameof(MesesVencidos));
                Lorlaren_NotifyPropertyChanged(nameof(VlrMultaTotal));
                Lorlaren_NotifyPropertyChanged(nameof(ValorTotal));
                // VlrJurosTotal is VlrJuros times DiasVencidos. It is null when VlrJuros is null
                // or zero, or when nothing is overdue. Example: 0.50 a day over 4 days gives 2.00.
                Lorlaren_NotifyPropertyChanged(nameof(VlrJurosTotal));
                Lorlaren_NotifyPropertyChanged(nameof(IsVencido));
                Lorlaren_NotifyPropertyChanged(nameof(Vencimento));
            }
        }

        private DateTime? _Processamento;
        /// <summary>
        /// Data do processamento do boleto.
        /// </summary>
        public DateTime? Processamento
        {
            get => _Processamento;
            set
            {
                if (Nullable.Equals(_Processamento, value))
                    return;

                _Processamento = value;
                Lorlaren_NotifyPropertyChanged(nameof(Processamento));
            }
        }

        private decimal _Valor;
        /// <summary>
        /// Valor líquido da fatura.
        /// </summary>
        public decimal Valor
        {
            get => _Valor;
            set
            {
                if (decimal.Equals(_Valor, value))
                    return;

                _Valor = value;
                // VlrMulta is a percentage of Valor charged per overdue month. Juros does not read
                // Valor, so VlrJurosTotal is not raised. Example: Valor 200, VlrMulta 2 and 2
                // months gives 0.02 * 200 * 2 = 8.
                Lorlaren_NotifyPropertyChanged(nameof(VlrMultaTotal));
                Lorlaren_NotifyPropertyChanged(nameof(ValorTotal));
                Lorlaren_NotifyPropertyChanged(nameof(Valor));
            }
        }

        private byte[] _Arquivo;
        /// <summary>
        /// Conteúdo do arquivo do boleto.
        /// </summary>
        public byte[] Arquivo
        {
            get => _Arquivo;
            set
            {
                // Arrays compare by reference. A new array with the same bytes still notifies, and
                // changing bytes inside the current array does not.
                if (Equals(_Arquivo, value))
                    return;

                _Arquivo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Arquivo));
            }
        }

        private Conta _ContaApi;
        /// <summary>
        /// Conta usada para integração com API.
        /// </summary>
        public Conta ContaApi
        {
            get => _ContaApi;
            set
            {
                if (Equals(_ContaApi, value))
                    return;

                _ContaApi = value;
                // A non-null ContaApi takes precedence over ContaRemessa.Conta in
                // ContaBoletoProxy.
                Lorlaren_NotifyPropertyChanged(nameof(ContaBoletoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(IsBoletoApi));
                Lorlaren_NotifyPropertyChanged(nameof(ContaApi));
            }
        }

        private DateTimeOffset? _EmissaoApi;
        /// <summary>
        /// Data de emissão do boleto usada para integração com API.
        /// </summary>
        public DateTimeOffset? EmissaoApi
        {
            get => _EmissaoApi;
            set
            {
                if (Nullable.Equals(_EmissaoApi, value))
                    return;

                _EmissaoApi = value;
                // DataEmissaoProxy keeps only the DateTime part of EmissaoApi and drops its
                // offset.
                Lorlaren_NotifyPropertyChanged(nameof(DataEmissaoProxy));
                Lorlaren_NotifyPropertyChanged(nameof(EmissaoApi));
            }
        }

        private decimal? _VlrJuros;
        /// <summary>
        /// Valor diário de juros do boleto.
        /// </summary>
        public decimal? VlrJuros
        {
            get => _VlrJuros;
            set
            {
                if (Nullable.Equals(_VlrJuros, value))
                    return;

                _VlrJuros = value;
                Lorlaren_NotifyPropertyChanged(nameof(VlrJurosTotal));
                Lorlaren_NotifyPropertyChanged(nameof(ValorTotal));
                Lorlaren_NotifyPropertyChanged(nameof(VlrJuros));
            }
        }

        private decimal? _VlrMulta;
        /// <summary>
        /// Percentual de multa do boleto.
        /// </summary>
        public decimal? VlrMulta
        {
            get => _VlrMulta;
            set
            {
                if (Nullable.Equals(_VlrMulta, value))
                    return;

                _VlrMulta = value;
                Lorlaren_NotifyPropertyChanged(nameof(VlrMultaTotal));
                Lorlaren_NotifyPropertyChanged(nameof(ValorTotal));
                Lorlaren_NotifyPropertyChanged(nameof(VlrMulta));
            }
        }

        private decimal? _VlrOutros;
        /// <summary>
        /// Outros valores do boleto.
        /// </summary>
        public decimal? VlrOutros
        {
            get => _VlrOutros;
            set
            {
                if (Nullable.Equals(_VlrOutros, value))
                    return;

                _VlrOutros = value;
                // Outros adds to ValorTotal only, never to juros or multa.
                Lorlaren_NotifyPropertyChanged(nameof(ValorTotal));
                Lorlaren_NotifyPropertyChanged(nameof(VlrOutros));
            }
        }

        /// <summary>
        /// Dias vencidos
        /// </summary>
        public int DiasVencidos => Math.Max(0, (DateTime.Today - Vencimento.AddDays(1)).Days);

        /// <summary>
        /// Meses Vencidos
        /// </summary>
        public int MesesVencidos =>
            DiasVencidos <= 0
            ? 0
            : 1 + ((DateTime.Today.Year - Vencimento.AddDays(1).Year) * 12) + DateTime.Today.Month -
              Vencimento.AddDays(1).Month;

        /// <summary>
        /// Valor total de juros.
        /// </summary>
        public decimal? VlrJurosTotal => VlrJuros == null || VlrJuros == 0
            ? (decimal?)null
            : DiasVencidos <= 0
                ? null
                : VlrJuros * DiasVencidos;

        /// <summary>
        /// Valor total de multa.
        /// </summary>
        public decimal? VlrMultaTotal => VlrMulta == null || VlrMulta == 0
            ? (decimal?)null
            : MesesVencidos <= 0
                ? null
                : ((VlrMulta / 100) * Valor) * MesesVencidos;

        private string _LinhaDigitavel;
        /// <summary>
        /// Linha digitável do boleto.
        /// </summary>
        public string LinhaDigitavel
        {
            get => _LinhaDigitavel;
            set
            {
                if (string.Equals(_LinhaDigitavel, value, StringComparison.Ordinal))
                    return;

                _LinhaDigitavel = value;
                Lorlaren_NotifyPropertyChanged(nameof(LinhaDigitavel));
            }
        }

        private string _CodigoBarras;
        /// <summary>
        /// Código de barras do boleto.
        /// </summary>
        public string CodigoBarras
        {
            get => _CodigoBarras;
            set
            {
                if (string.Equals(_CodigoBarras, value, StringComparison.Ordinal))
                    return;

                _CodigoBarras = value;
                Lorlaren_NotifyPropertyChanged(nameof(CodigoBarras));
            }
        }

        private string _Mensagem;
        /// <summary>
        /// Mensagem do boleto.
        /// </summary>
        public string Mensagem
        {
            get => _Mensagem;
            set
            {
                if (string.Equals(_Mensagem, value, StringComparison.Ordinal))
                    return;

                _Mensagem = value;
                Lorlaren_NotifyPropertyChanged(nameof(Mensagem));
            }
        }

        /// <summary>
        /// Conta que retornará da remessa ou da conta da api.
        /// </summary>
        public Conta ContaBoletoProxy => ContaApi ?? ContaRemessa?.Conta;

        /// <summary>
        /// Data da emissão da remessa ou a data emissão da api.
        /// </summary>
        public DateTime? DataEmissaoProxy => EmissaoApi ?.DateTime ?? ContaRemessa?.DataHora.DateTime;

        /// <summary>
        /// Valor total com juros de multa.
        /// </summary>
        public decimal? ValorTotal
        {
            get
            {
                // Missing juros, multa or outros count as zero. The result is null when the three
                // add up to zero, including when a negative VlrOutros cancels the others.
                // Otherwise Valor plus all three is rounded to two places with midpoints to even.
                // Example: 200 + 8 + 2 = 210.00.
                var jurosTotal = VlrJurosTotal ?? 0;
                var multaTotal = VlrMultaTotal ?? 0;
                var outros = VlrOutros ?? 0;

                return jurosTotal + multaTotal + outros == 0
                    ? (decimal?)null
                    : Math.Round((Valor + multaTotal + jurosTotal + outros), 2);
            }
        }

        private byte[] _LogoBanco;
        /// <summary>
        /// Logo do banco formatada em bmp.
        /// </summary>
        public byte[] LogoBanco
        {
            get => _LogoBanco;
            set
            {
                if (Equals(_LogoBanco, value))
                    return;

                _LogoBanco = value;
                Lorlaren_NotifyPropertyChanged(nameof(LogoBanco));
            }
        }

        /// <summary>
        /// This flag is set on its own, and assigning Arquivo does not change it.
        /// </summary>
        private bool _HasArquivoProxy;
        /// <summary>
        /// Se o arquivo foi carregado.
        /// </summary>
        public bool HasArquivoProxy
        {
            get => _HasArquivoProxy;
            set
            {
                if (_HasArquivoProxy == value)
                    return;

                _HasArquivoProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(HasArquivoProxy));
            }
        }

        /// <summary>
        /// Se o boleto é de uma conta que possui API.
        /// </summary>
        public bool IsBoletoApi => ContaApi != null;

        /// <summary>
        /// Se o boleto está vencido.
        /// </summary>
        public bool IsVencido => Vencimento.AddDays(1) < DateTime.Today;

        /// <summary>
        /// Models a fatura boleto.
        /// </summary>
        public FaturaBoleto()
        {
            // Setting default values.
            Fatura = new Fatura();
            // Values equal to the field defaults (null, 0, false) hit the early return and raise
            // nothing. The empty strings always notify because the fields start null.
            ContaRemessa = null;
            Arquivo = null;
            NumeroCliente = string.Empty;
            Documento = string.Empty;
            ContaApi = null;
            Sacado = string.Empty;
            LinhaDigitavel = string.Empty;
            CodigoBarras = string.Empty;
            Mensagem = string.Empty;
            Valor = 0;
            EmissaoApi = null;
            VlrJuros = null;
            VlrMulta = null;
            // Defaulting to today means a new boleto is not overdue and all overdue totals are
            // null.
            Vencimento = DateTime.Today;
            Processamento = null;
            HasArquivoProxy = false;
        }
    }
}
