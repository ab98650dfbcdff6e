using Newtonsoft.Json;
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Tabela de informações de rastreamento para os itens de uma determinada de NFE
    /// </summary>
    public sealed class DfeItemRastro : ModelBase
    {
        /// <summary>
        /// Unlike DfeItemMedicamento, the dates here are nullable and default to null, so an absent
        /// date stays distinct from any real date.
        /// </summary>
        private DfeItem _DfeItem;
        private string _NumeroLote;
        private DateTime? _DataFabricacao;
        private DateTime? _DataValidade;
        private string _CodigoAgregacao;
        private decimal _QuantidadeLote;

        /// <summary>
        /// Nota fiscal com a qual o item está ligado
        /// </summary>
        [JsonIgnore]
        public DfeItem DfeItem
        {
            get => _DfeItem;
            set
            {
                if (Equals(_DfeItem, value)) return; 
                _DfeItem = value;

                Lorlaren_NotifyPropertyChanged(nameof(DfeItem));
            }
        }

        /// <summary>
        /// Número do lote
        /// </summary>
        public string NumeroLote
        {
            get => _NumeroLote;
            set
            {
                if (string.Equals(_NumeroLote, value, StringComparison.Ordinal)) return;
                _NumeroLote = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroLote));
            }
        }

        /// <summary>
        /// Data de fabricação do produto
        /// </summary>
        public DateTime? DataFabricacao
        {
            get => _DataFabricacao;
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus a value as different.
                // Assigning null raises a notification only if a date was set before.
                if (Nullable.Equals(_DataFabricacao, value)) return;
                _DataFabricacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataFabricacao));
            }
        }

        /// <summary>
        /// Data de validade do produto
        /// </summary>
        public DateTime? DataValidade
        {
            get => _DataValidade;
            set
            {
                if (Nullable.Equals(_DataValidade, value)) return;
                _DataValidade = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataValidade));
            }
        }

        /// <summary>
        /// Identificador de código de agregação do produto
        /// </summary>
        public string CodigoAgregacao
        {
            get => _CodigoAgregacao;
            set
            {
                if (string.Equals(_CodigoAgregacao, value, StringComparison.Ordinal)) return;
                _CodigoAgregacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(CodigoAgregacao));
            }
        }

        /// <summary>
        /// Quantidade do produto em lotes
        /// </summary>
        public decimal QuantidadeLote
        {
            get => _QuantidadeLote;
            set
            {
                if (decimal.Equals(_QuantidadeLote, value)) return;
                _QuantidadeLote = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeLote)); 
            }
        }


        /// <summary>
        /// Construtor vazio para tabela de informações de rastreamento de itens de uma nota fiscal
        /// </summary>
        public DfeItemRastro()
        {
            DfeItem = null;
            NumeroLote = string.Empty;
            // These assignments equal the fields' initial null and raise nothing. The string
            // defaults do raise, since null and string.Empty differ under ordinal comparison.
            DataFabricacao = null;
            DataValidade = null;
            CodigoAgregacao = string.Empty;
            QuantidadeLote = 0.0m;
        }
    }
}
