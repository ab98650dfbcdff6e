using Newtonsoft.Json;
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Tabela de informações acerca de itens para uma determinada nota fiscal relativos a medicamentos
    /// </summary>
    public sealed class DfeItemMedicamento : ModelBase
    {
        /// <summary>
        /// This model does not implement IObjetoPreenchido. It has no IsPreenchido, and every
        /// setter raises only its own notification.
        /// </summary>
        private long _Id;
        private DfeItem _DfeItem;
        private string _CodigoAnvisa;
        private decimal _ValorMaximoConsumidor;
        private string _MotivoIsencao;
        private string _NumeroLote;
        private decimal _QuantidadeLote;
        private DateTime _DataFabricacao;
        private DateTime _DataValidade;


        /// <summary>
        /// Identificador da tabela de itens de nota fiscal de medicamentos
        /// </summary>
        public long Id
        {
            get => _Id;
            set
            {
                if (_Id == value) return;
                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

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
        /// Código do produto pela Anvisa
        /// </summary>
        public string CodigoAnvisa
        {
            get => _CodigoAnvisa;
            set
            {
                if (string.Equals(_CodigoAnvisa, value, StringComparison.Ordinal)) return;
                _CodigoAnvisa = value;
                Lorlaren_NotifyPropertyChanged(nameof(CodigoAnvisa));
            }
        }

        /// <summary>
        /// Preço máximo para consumidor
        /// </summary>
        public decimal ValorMaximoConsumidor
        {
            get => _ValorMaximoConsumidor;
            set
            {
                if (decimal.Equals(_ValorMaximoConsumidor, value)) return;
                _ValorMaximoConsumidor = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorMaximoConsumidor));
            }
        }

        /// <summary>
        /// Motivo de isenção
        /// </summary>
        public string MotivoIsencao
        {
            get => _MotivoIsencao;
            set
            {
                if (string.Equals(_MotivoIsencao, value, StringComparison.Ordinal)) return;
                _MotivoIsencao = value;
                Lorlaren_NotifyPropertyChanged(nameof(MotivoIsencao));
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
        /// Quantidade do lote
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
        /// Data de fabricação do produto
        /// </summary>
        public DateTime DataFabricacao
        {
            get => _DataFabricacao;
            set
            {
                // DateTime.Equals compares ticks only, so assigning an equal date that differs
                // only in Kind raises no notification.
                if (DateTime.Equals(_DataFabricacao, value)) return;
                _DataFabricacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataFabricacao));
            }
        }

        /// <summary>
        /// Data de validade do produto
        /// </summary>
        public DateTime DataValidade
        {
            get => _DataValidade;
            set
            {
                if (DateTime.Equals(_DataValidade, value)) return;
                _DataValidade = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataValidade));
            }
        }


        /// <summary>
        /// Construtor vazio para tabela de informações de itens para notas fiscais relativos a medicamentos
        /// </summary>
        public DfeItemMedicamento()
        {
            Id = 0;
            DfeItem = null;
            CodigoAnvisa = string.Empty;
            ValorMaximoConsumidor = 0.0m;
            MotivoIsencao = string.Empty;
            NumeroLote = string.Empty;
            QuantidadeLote = 0.0m;
            // Both dates default to the local date at midnight when the object is built, not to an
            // empty value. A missing date therefore cannot be told apart from today's date. Two
            // instances built on either side of midnight get different defaults.
            DataFabricacao = DateTime.Today;
            DataValidade = DateTime.Today;
        }

        /// <summary>
        /// Cria um novo objeto para itens de uma nota fiscal de medicamentos, copiando os dados de outro objeto
        /// </summary>
        public DfeItemMedicamento(DfeItemMedicamento medicamento)
        {
            // The copy keeps the source Id, so both objects carry the same identifier; reset Id
            // before treating the copy as a separate record. It also shares the source DfeItem,
            // and a null argument throws NullReferenceException here.
            Id = medicamento.Id;
            DfeItem = medicamento.DfeItem;
            CodigoAnvisa = medicamento.CodigoAnvisa;
            ValorMaximoConsumidor = medicamento.ValorMaximoConsumidor;
            MotivoIsencao = medicamento.MotivoIsencao;
            NumeroLote = medicamento.NumeroLote;
            QuantidadeLote = medicamento.QuantidadeLote;
            DataFabricacao = medicamento.DataFabricacao;
            DataValidade = medicamento.DataValidade;
        }
    }
}
