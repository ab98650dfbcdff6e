namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Modela os centro de custo da fatura.
    /// </summary>
    public sealed class FaturaCentroCusto : ModelBase
    {
        private Fatura _Fatura;
        /// <summary>
        /// Fatura utilizada.
        /// </summary>
        public Fatura Fatura
        {
            get => _Fatura;
            set
            {
                if (Equals(_Fatura, value))
                    return;

                _Fatura = value;
                // Valor is Fatura.ValorLiquido * Porcentagem / 100 and is not rounded. Example:
                // ValorLiquido 500 at 30 gives 150. Valor throws while Fatura is null, and a
                // change inside Fatura raises nothing here.
                Lorlaren_NotifyPropertyChanged(nameof(Valor));
                Lorlaren_NotifyPropertyChanged(nameof(Fatura));
            }
        }

        private CentroCusto _CentroCusto;
        /// <summary>
        /// Centro de custo utilizado.
        /// </summary>
        public CentroCusto CentroCusto
        {
            get => _CentroCusto;
            set
            {
                if (Equals(_CentroCusto, value))
                    return;

                _CentroCusto = value;
                Lorlaren_NotifyPropertyChanged(nameof(CentroCusto));
            }
        }

        private decimal _Porcentagem;
        /// <summary>
        /// Porcentagem do valor do centro de custo
        /// </summary>
        public decimal Porcentagem
        {
            get => _Porcentagem;
            set
            {
                if (decimal.Equals(_Porcentagem, value))
                    return;

                _Porcentagem = value;
                Lorlaren_NotifyPropertyChanged(nameof(Valor));
                Lorlaren_NotifyPropertyChanged(nameof(Porcentagem));
            }
        }

        /// <summary>
        /// Propriedade que retorna o valor dos custos.
        /// </summary>
        public decimal Valor => Fatura.ValorLiquido * (Porcentagem / 100);

        /// <summary>
        /// Inicializará os valores da classe 'FaturaCentroCusto'.
        /// </summary>
        public FaturaCentroCusto()
        {
            // Fatura starts null, so assign it before anything reads Valor.
            Fatura = null;
            CentroCusto = null;
            Porcentagem = 0;
        }
    }
}
