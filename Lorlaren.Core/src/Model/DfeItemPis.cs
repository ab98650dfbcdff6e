using Newtonsoft.Json;
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Tabela relacionada aos produtos ou serviços de uma nota fiscal 
    /// </summary>
    public sealed class DfeItemPis : ModelBase
    {
        /// <summary>
        /// Every amount is stored, not derived. Setting BaseCalculo, Aliquota, QuantidadeVendida or
        /// AliquotaEmReais never recalculates Valor, so whoever sets the inputs must keep Valor
        /// consistent with them. This model has no IsPreenchido.
        /// </summary>
        private DfeItem _DfeItem;
        private string _Cst;
        private decimal _BaseCalculo;
        private decimal _Aliquota;
        private decimal _Valor;
        private decimal _QuantidadeVendida;
        private decimal _AliquotaEmReais;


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
        /// CST do Pis
        /// </summary>
        public string Cst
        {
            get => _Cst;
            set
            {
                // The comparison is ordinal, so codes that differ only in case or padding count as
                // a change and raise a notification.
                if (string.Equals(_Cst, value, StringComparison.Ordinal)) return;
                _Cst = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cst));
            }
        }

        /// <summary>
        /// Base de cálculo do Pis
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
        /// Alíquota do Pis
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
        /// Valor do Pis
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
        /// Construtor vazio para tabela relacionada a produtos de uma nota fiscal
        /// </summary>
        public DfeItemPis()
        {
            DfeItem = null;             //1 lnk_destination
            // The field starts as null, so setting string.Empty raises a notification during
            // construction.
            Cst = string.Empty;         //2 - fl_varchar (4)
            BaseCalculo = 0.0m;         //3 - fl_double 	
            Aliquota = 0.0m;            //4 - fl_double 	
            Valor = 0.0m;               //5 - fl_double
            QuantidadeVendida = 0.0m;   //6 - fl_double
            AliquotaEmReais = 0.0m;     //7 - fl_double
        }

        /// <summary>
        /// Cria um novo objeto para item de uma nota fiscal, copiando os dados de outro objeto
        /// </summary>
        public DfeItemPis(DfeItemPis pis)
        {
            // This is a shallow copy that shares the source DfeItem. A null argument throws
            // NullReferenceException on this line.
            this.DfeItem = pis.DfeItem;                   //1 lnk_destination
            this.Cst = pis.Cst;                           //2 - fl_varchar (4)
            this.BaseCalculo = pis.BaseCalculo;           //3 - fl_double 	
            this.Aliquota = pis.Aliquota;                 //4 - fl_double 	
            this.Valor = pis.Valor;                       //5 - fl_double
            this.QuantidadeVendida = pis.QuantidadeVendida; //6 - fl_double
            this.AliquotaEmReais = pis.AliquotaEmReais;   //7 - fl_double
        }
    }
}
