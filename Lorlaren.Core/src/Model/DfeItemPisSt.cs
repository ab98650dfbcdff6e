using Newtonsoft.Json;
using System;


namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Tabela relacionada aos produtos ou serviços de uma nota fiscal 
    /// </summary>
    public sealed class DfeItemPisSt : ModelBase
    {
        /// <summary>
        /// Unlike DfeItemPis, this model has no Cst. As there, Valor is stored independently and is
        /// not computed from the other amounts.
        /// </summary>
        private DfeItem _DfeItem; 
        private decimal _BaseCalculo;
        private decimal _Aliquota; 
        private decimal _QuantidadeVendida;
        private decimal _AliquotaEmReais;
        private decimal _Valor;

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
        /// Base de cálculo do Pis ST
        /// </summary>
        public decimal BaseCalculo
        {
            get => _BaseCalculo;
            set
            {
                if (decimal.Equals(_BaseCalculo, value)) return;
                _BaseCalculo = value;
                Lorlaren_NotifyPropertyChanged(nameof(BaseCalculo));
            }
        }

        /// <summary>
        /// Alíquota do Pis ST
        /// </summary>
        public decimal Aliquota
        {
            get => _Aliquota;
            set
            {
                if (decimal.Equals(_Aliquota, value)) return;
                _Aliquota = value;
                Lorlaren_NotifyPropertyChanged(nameof(Aliquota));
            }
        }

        /// <summary>
        ///Quantidade vendida
        /// </summary>
        public decimal QuantidadeVendida
        {
            get => _QuantidadeVendida;
            set
            {
                if (decimal.Equals(_QuantidadeVendida, value)) return;
                _QuantidadeVendida = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeVendida));
            }
        }

        /// <summary>
        ///Alíquota em Reais
        /// </summary>
        public decimal AliquotaEmReais
        {
            get => _AliquotaEmReais;
            set
            {
                if (decimal.Equals(_AliquotaEmReais, value)) return;
                _AliquotaEmReais = value;
                Lorlaren_NotifyPropertyChanged(nameof(AliquotaEmReais));
            }
        }

        /// <summary>
        /// Valor do Pis ST
        /// </summary>
        public decimal Valor
        {
            get => _Valor;
            set
            {
                if (decimal.Equals(_Valor, value)) return;
                _Valor = value;
                Lorlaren_NotifyPropertyChanged(nameof(Valor));
            }
        }

        /// <summary>
        /// Construtor vazio para tabela relacionada a produtos de uma nota fiscal
        /// </summary>
        public DfeItemPisSt()
        {
            DfeItem = null;                     //1 lnk_destination
            BaseCalculo = 0.0m;                 //2 - fl_double 	
            Aliquota = 0.0m;                    //3 - fl_double 	
            QuantidadeVendida = 0.0m;           //5 - fl_double
            AliquotaEmReais = 0.0m;             //6 - fl_double
            // Valor is assigned last although its note numbers it 4. The order has no effect,
            // because none of these setters reads another property.
            Valor = 0.0m;                       //4 - fl_double
        }

        /// <summary>
        /// Cria um novo objeto para item de uma nota fiscal, copiando os dados de outro objeto
        /// </summary>
        public DfeItemPisSt(DfeItemPisSt pisst)
        {
            // This is a shallow copy that shares the source DfeItem. A null argument throws
            // NullReferenceException on this line.
            this.DfeItem = pisst.DfeItem;       //1 lnk_destination
            this.BaseCalculo = pisst.BaseCalculo; //2 - fl_double 	
            this.Aliquota = pisst.Aliquota;     //3 - fl_double 	
            this.QuantidadeVendida = pisst.QuantidadeVendida; //5 - fl_double
            this.AliquotaEmReais = pisst.AliquotaEmReais;     //6 - fl_double
            this.Valor = pisst.Valor;           //4 - fl_double
        }
    }
}
