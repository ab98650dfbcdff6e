/*
 * Holds one commissioned person's share of a fatura and raises Lorlaren_NotifyPropertyChanged from
 * each setter only when the value changes. ValorComissao is computed from Fatura,
 * ParticipacaoPorcentagem and ComissaoPorcentagem, so those three setters also raise it, while
 * Pessoa and Tipo do not. Reading ValorComissao needs Fatura to be set, because it reads
 * Fatura.ValorLiquido and the constructor leaves Fatura null.
 */
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Modela os comissionados de uma fatura.
    /// </summary>
    public sealed class FaturaComissao : ModelBase
    {
        private Fatura _Fatura;
        /// <summary>
        /// Fatura utilizada do comissionado.
        /// </summary>
        public Fatura Fatura
        {
            get => _Fatura;
            set
            {
                // Static Equals returns true for the same reference, for two nulls, or when the
                // objects report equality, and then nothing is assigned or raised.
                if (Equals(_Fatura, value))
                    return;

                _Fatura = value;
                // ValorComissao reads Fatura.ValorLiquido, so a different fatura can change it.
                Lorlaren_NotifyPropertyChanged(nameof(ValorComissao));
                Lorlaren_NotifyPropertyChanged(nameof(Fatura));
            }
        }

        private Pessoa _Pessoa;
        /// <summary>
        /// Pessoa da comissão.
        /// </summary>
        public Pessoa Pessoa
        {
            get => _Pessoa;
            set
            {
                if (Equals(_Pessoa, value))
                    return;

                _Pessoa = value;
                Lorlaren_NotifyPropertyChanged(nameof(Pessoa));
            }
        }

        private ComissionadoTipo _Tipo;
        /// <summary>
        /// Tipo do comissionado.
        /// </summary>
        public ComissionadoTipo Tipo
        {
            get => _Tipo;
            set
            {
                if (_Tipo == value)
                    return;

                _Tipo = value;
                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }

        private decimal _ParticipacaoPorcentagem;
        /// <summary>
        /// Porcentagem do valor sobre a participação.
        /// </summary>
        public decimal ParticipacaoPorcentagem
        {
            get => _ParticipacaoPorcentagem;
            set
            {
                // Both percentages are whole percent values that ValorComissao divides by 100.
                // With participation 50 and commission 10 on a ValorLiquido of 1000, it computes
                // 1000 × 0.5 × 0.1 = 50 before passing the result to Funcoes.Arredondar with 2.
                if (decimal.Equals(_ParticipacaoPorcentagem, value))
                    return;

                _ParticipacaoPorcentagem = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorComissao));
                Lorlaren_NotifyPropertyChanged(nameof(ParticipacaoPorcentagem));
            }
        }

        private decimal _ComissaoPorcentagem;
        /// <summary>
        /// Porcentagem da comissão.
        /// </summary>
        public decimal ComissaoPorcentagem
        {
            get => _ComissaoPorcentagem;
            set
            {
                if (decimal.Equals(_ComissaoPorcentagem, value))
                    return;

                _ComissaoPorcentagem = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorComissao));
                Lorlaren_NotifyPropertyChanged(nameof(ComissaoPorcentagem));
            }
        }

        /// <summary>
        /// Propriedade que retorna o valor da comissão.
        /// </summary>
        public decimal ValorComissao => Funcoes.Arredondar(Fatura.ValorLiquido * (ParticipacaoPorcentagem / 100) * (ComissaoPorcentagem / 100), 2);

        /// <summary>
        /// Inicializará os valores da classe.
        /// </summary>
        public FaturaComissao()
        {
            // The fields already hold null and zero here, so these null and zero assignments
            // return early and raise no notification. Fatura stays null until a caller sets it.
            Fatura = null;
            Pessoa = null;
            Tipo = ComissionadoTipo.Vendedor;
            ParticipacaoPorcentagem = 0;
            ComissaoPorcentagem = 0;
        }
    }
}
