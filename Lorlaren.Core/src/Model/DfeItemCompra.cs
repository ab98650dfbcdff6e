using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Purchase data of a DFe item, with derived quantities and totals for fiscal average cost.
    /// Most derived members read DfeItem directly and throw NullReferenceException while it is
    /// null. Only Dfe, QuantidadeEmbalagem and ValorUnitarioProxy guard against that.
    /// </summary>
    public sealed class DfeItemCompra : ModelBase
    {
        private DfeItem _dfeItem;
        private UnidadeMedida _unidadeMedida;
        private decimal _conversao;
        private decimal _quantidadeConferenciaProxy;
        private decimal _icmsDestacado;
        private decimal _valorUnitario2;

        /// <summary>
        /// Referência do item da DFe de compra
        /// </summary>
        public DfeItem DfeItem
        {
            get => _dfeItem;
            set
            {
                if (Equals(_dfeItem, value))
                    return;

                _dfeItem = value;

                // Compatibilidade com Binding
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
                // Every derived member reads DfeItem, so all of them are raised here. A new member
                // that reads DfeItem must be added to this list.
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeConvertida));
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeEmbalagem));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario_1_2));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario_1_2_Convertido));
                Lorlaren_NotifyPropertyChanged(nameof(TotalSimples2));
                Lorlaren_NotifyPropertyChanged(nameof(TotalSemImposto2));
                Lorlaren_NotifyPropertyChanged(nameof(TotalGeral));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitarioProxy));
                Lorlaren_NotifyPropertyChanged(nameof(DfeItem));
            }
        }

        /// <summary>
        /// Referência do cabecalho da DFe de compra
        /// </summary>
        public Dfe Dfe => DfeItem?.Dfe;

        /// <summary>
        /// Unidade de Medida usada na compra do item de DFe
        /// </summary>
        public UnidadeMedida UnidadeMedida
        {
            get => _unidadeMedida;
            set
            {
                if (Equals(_unidadeMedida, value))
                    return;

                _unidadeMedida = value;
                Lorlaren_NotifyPropertyChanged(nameof(UnidadeMedida));
            }
        }
        /// <summary>
        /// Conversão da unidade da Dfe em comparação a unidade padrão do item.
        /// </summary>
        public decimal Conversao
        {
            get => _conversao;
            set
            {
                // The check runs before rounding: 1.000001 over a stored 1 passes it, rounds back
                // to 1 and still notifies. Values between -0.000005 and 0.000005 round to 0, which
                // turns the converted unit values into 0.
                if (decimal.Equals(_conversao, value))
                    return;

                // Arredondando para 5 casas decimais para evitar quantidades e valores unitários errados
                _conversao = Math.Round(value, 5);
                // Only members that use Conversao are raised. The totals do not depend on it.
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeConvertida));
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeEmbalagem));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario_1_2_Convertido));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitarioProxy));
                Lorlaren_NotifyPropertyChanged(nameof(Conversao));
            }
        }
        /// <summary>
        /// Quantidade convertida para a unidade padrão usada no catálogo do item.
        /// </summary>
        public decimal QuantidadeConvertida => Math.Round(DfeItem.Quantidade * Conversao, 4);
        /// <summary>
        /// Quantidade em embalagem usada pelo item.
        /// </summary>
        public decimal QuantidadeEmbalagem
        {
            get
            {
                // Returns -999999 when DfeItem, Produto or MultiploVenda is missing, or when
                // MultiploVenda is zero or negative, instead of dividing by zero.
                if (DfeItem?.Produto?.MultiploVenda is > 0 == false) return -999999;

                // Not rounded: Quantidade 2 with Conversao 12 gives QuantidadeConvertida 24, and
                // MultiploVenda 5 then gives 4.8 packages.
                return QuantidadeConvertida / DfeItem.Produto.MultiploVenda;
            }
        }
        /// <summary>
        /// Controla a quantidade de conferência do item que virá do ResultadoCompraModel, no atual sistemas os valores estão indo de forma errada.
        /// </summary>
        public decimal QuantidadeConferenciaProxy
        {
            get => _quantidadeConferenciaProxy;
            set
            {
                if (decimal.Equals(_quantidadeConferenciaProxy, value))
                    return;

                _quantidadeConferenciaProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeConferenciaProxy));
            }
        }

        /// <summary>
        /// Total do ICMS destacado no item.
        /// </summary>
        public decimal IcmsDestacado
        {
            get => _icmsDestacado;
            set
            {
                if (decimal.Equals(_icmsDestacado, value))
                    return;

                _icmsDestacado = value;
                // TotalGeral adds IcmsDestacado.
                Lorlaren_NotifyPropertyChanged(nameof(TotalGeral));
                Lorlaren_NotifyPropertyChanged(nameof(IcmsDestacado));
            }
        }
        /// <summary>
        /// Valor unitário 2 usados no cálculo do custo médio fiscal.
        /// </summary>
        public decimal ValorUnitario2
        {
            get => _valorUnitario2;
            set
            {
                if (decimal.Equals(_valorUnitario2, value))
                    return;

                // Example: Total 100, Quantidade 10, ValorUnitario2 0.5 and IcmsDestacado 18 give
                // TotalSimples2 5 and TotalGeral 123. ValorUnitarioProxy ignores ValorUnitario2,
                // so it is not raised.
                _valorUnitario2 = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario_1_2));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario_1_2_Convertido));
                Lorlaren_NotifyPropertyChanged(nameof(TotalSimples2));
                Lorlaren_NotifyPropertyChanged(nameof(TotalSemImposto2));
                Lorlaren_NotifyPropertyChanged(nameof(TotalGeral));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario2));
            }
        }
        /// <summary>
        /// Valor unitário 1 e 2 usados no cálculo do custo médio fiscal.
        /// </summary>
        public decimal ValorUnitario_1_2 => DfeItem.ValorUnitario + ValorUnitario2;
        /// <summary>
        /// Valor total dos valores unitários 2 (não fiscais) considerando a quantidade do item de DFe,
        /// usado no cálculo do custo médio fiscal.
        /// </summary>
        public decimal TotalSimples2 => DfeItem.Quantidade * ValorUnitario2;
        /// <summary>
        /// Valor total do item considerando os valores simples, fiscais e de impostos destacados sem valorem no TotalICMSDestcado,
        /// usado no cálculo do custo médio fiscal.
        /// </summary>
        public decimal TotalSemImposto2 => DfeItem.TotalSemImposto + TotalSimples2;
        /// <summary>
        /// Valor total do item considerando os valores simples, fiscais e de impostos destacados,
        /// usado no cálculo do custo médio fiscal.
        /// </summary>
        public decimal TotalGeral => DfeItem.Total + TotalSimples2 + IcmsDestacado;
        /// <summary>
        /// Valorem unitário já convertido para usar compatibilidade com os novos relatórios
        /// </summary>
        public decimal ValorUnitario_1_2_Convertido => Conversao > 0 ? ValorUnitario_1_2 / Conversao : 0;
        /// <summary>
        /// Valorem unitário proxy, usado no ResgistroCompraModel, onde o valorUnitario está indo de forma errada para a tela de FrmDfeManual. 
        /// </summary>
        public decimal ValorUnitarioProxy => DfeItem != null && Conversao > 0 ? DfeItem.ValorUnitario / Conversao : 0;


        public DfeItemCompra(DfeItem item = null)
        {
            DfeItem = item;
            // UnidadeMedida starts as a new instance rather than null.
            UnidadeMedida = new UnidadeMedida();
            // A default of 1 leaves QuantidadeConvertida equal to DfeItem.Quantidade rounded to 4
            // places.
            Conversao = 1;
            QuantidadeConferenciaProxy = 0;
            IcmsDestacado = 0;
            ValorUnitario2 = 0;
        }

        /// <summary>
        /// Shallow copy: DfeItem and UnidadeMedida stay shared with the source. Conversao is
        /// already rounded, so it copies exactly. A null source throws NullReferenceException.
        /// </summary>
        public DfeItemCompra(DfeItemCompra compra)
        {
            DfeItem = compra.DfeItem;
            UnidadeMedida = compra.UnidadeMedida;
            Conversao = compra.Conversao;
            QuantidadeConferenciaProxy = compra.QuantidadeConferenciaProxy;
            IcmsDestacado = compra.IcmsDestacado;
            ValorUnitario2 = compra.ValorUnitario2;
        }
    }
}
