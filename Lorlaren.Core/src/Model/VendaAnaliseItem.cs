/*
 * Holds one sale line's cost and price analysis, tied to a VendaAnalise and a VendaItem. Cost
 * inputs (base cost, IPI, ICMS-ST, freight and other costs) combine into CustoFinal. TotalUnitario
 * and the two margin percentages are kept consistent with each other. Changing a cost keeps the
 * price and recomputes both margins through CalculaMargens. Changing either margin recomputes the
 * price and the other margin, and changing the price recomputes both margins. Each setter acts
 * only when the value differs, and raises ModelBase change notifications for the computed
 * properties that depend on it.
 */
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    public sealed class VendaAnaliseItem : ModelBase
    {
        private long _Id;
        private VendaAnalise _VendaAnalise;
        private VendaItem _VendaItem;
        private decimal _Parcial2;
        private decimal _UltimaCompra;
        /// <summary>
        /// These fields are public, so writing them directly skips the notifications and the margin
        /// recalculation that the matching properties perform.
        /// </summary>
        public decimal _CustoBase;
        public decimal _PorcentagemCompra;
        public decimal _Ipi;
        public decimal _IcmsSt;
        private TipoFreteProduto _TipoFreteProduto;
        public decimal _Frete;
        public decimal _OutrosCustos;
        public decimal _MargemBruta;
        public decimal _MargemMarkup;
        public decimal _TotalUnitario;

        public long Id
        {
            get { return _Id; }
            set { if (_Id != value) { _Id = value; Lorlaren_NotifyPropertyChanged(nameof(Id)); } }
        }
        public VendaAnalise VendaAnalise
        {
            get { return _VendaAnalise; }
            set { if (!Equals(_VendaAnalise, value)) { _VendaAnalise = value; Lorlaren_NotifyPropertyChanged(nameof(VendaAnalise)); } }
        }
        public VendaItem VendaItem
        {
            get { return _VendaItem; }
            // Total and TotalCusto read VendaItem.Quantidade, so replacing the item also announces
            // them.
            set { if (!Equals(_VendaItem, value)) { _VendaItem = value; Lorlaren_NotifyPropertyChanged(nameof(Total)); Lorlaren_NotifyPropertyChanged(nameof(TotalCusto)); Lorlaren_NotifyPropertyChanged(nameof(VendaItem)); } }
        }
        public decimal Parcial2
        {
            get { return _Parcial2; }
            set { if (!decimal.Equals(_Parcial2, value)) { _Parcial2 = value; Lorlaren_NotifyPropertyChanged(nameof(Parcial2)); } }
        }
        public decimal UltimaCompra
        {
            get { return _UltimaCompra; }
            set { if (!decimal.Equals(_UltimaCompra, value)) { _UltimaCompra = value; Lorlaren_NotifyPropertyChanged(nameof(UltimaCompra)); } }
        }
        public decimal CustoBase
        {
            get { return _CustoBase; }
            // Every cost setter works the same way: it announces CustoFinal and TotalCusto, then
            // calls CalculaMargens. The price stays fixed and only the margins move.
            set { if (!decimal.Equals(_CustoBase, value)) { _CustoBase = value; Lorlaren_NotifyPropertyChanged(nameof(CustoFinal)); Lorlaren_NotifyPropertyChanged(nameof(TotalCusto)); Lorlaren_NotifyPropertyChanged(nameof(CustoBase)); Lorlaren_NotifyPropertyChanged(nameof(CustoBase)); CalculaMargens(); } }
        }
        public decimal PorcentagemCompra
        {
            get { return _PorcentagemCompra; }
            set { if (!decimal.Equals(_PorcentagemCompra, value)) { _PorcentagemCompra = value; Lorlaren_NotifyPropertyChanged(nameof(CustoFinal)); Lorlaren_NotifyPropertyChanged(nameof(TotalCusto)); Lorlaren_NotifyPropertyChanged(nameof(PorcentagemCompra)); Lorlaren_NotifyPropertyChanged(nameof(PorcentagemCompra)); CalculaMargens(); } }
        }
        public decimal Ipi
        {
            get { return _Ipi; }
            set { if (!decimal.Equals(_Ipi, value)) { _Ipi = value; Lorlaren_NotifyPropertyChanged(nameof(CustoFinal)); Lorlaren_NotifyPropertyChanged(nameof(TotalCusto)); Lorlaren_NotifyPropertyChanged(nameof(Ipi)); Lorlaren_NotifyPropertyChanged(nameof(Ipi)); CalculaMargens(); } }
        }
        public decimal IcmsSt
        {
            get { return _IcmsSt; }
            set { if (!decimal.Equals(_IcmsSt, value)) { _IcmsSt = value; Lorlaren_NotifyPropertyChanged(nameof(CustoFinal)); Lorlaren_NotifyPropertyChanged(nameof(TotalCusto)); Lorlaren_NotifyPropertyChanged(nameof(IcmsSt)); Lorlaren_NotifyPropertyChanged(nameof(IcmsSt)); CalculaMargens(); } }
        }
        public TipoFreteProduto TipoFreteProduto
        {
            get { return _TipoFreteProduto; }
            set
            {
                if (_TipoFreteProduto != value)
                {
                    // Before switching the type, the freight is converted so that CustoFinal stays
                    // the same. The conversion uses the cost after IPI and ICMS-ST but before
                    // freight and other costs.
                    var custoBase = CustoBase;
                    var percIpi = Ipi / 100 * (PorcentagemCompra / 100);
                    var percIcms = IcmsSt / 100 * (PorcentagemCompra / 100);
                    custoBase *= (1 + percIpi);
                    custoBase *= (1 + percIcms);

                    // The direction depends on the old type. Example: a taxed cost of 110 with 10%
                    // freight becomes 11.00; switching back gives 11/110·100 = 10%. A non-positive
                    // cost turns a value into 0%.
                    if (_TipoFreteProduto == TipoFreteProduto.Porcentagem)
                        _Frete = custoBase * (_Frete / 100);
                    else
                        _Frete = custoBase > 0
                            ? (_Frete / custoBase) * 100
                            : 0;

                    // The field was already written directly, so the Frete setter is bypassed and
                    // its notifications are raised by hand below.
                    _TipoFreteProduto = value;
                    Lorlaren_NotifyPropertyChanged(nameof(FreteProxy));
                    Lorlaren_NotifyPropertyChanged(nameof(CustoFinal));
                    Lorlaren_NotifyPropertyChanged(nameof(TotalCusto));
                    Lorlaren_NotifyPropertyChanged(nameof(TipoFreteProduto));
                    Lorlaren_NotifyPropertyChanged(nameof(TipoFreteProduto));
                    Lorlaren_NotifyPropertyChanged(nameof(Frete));
                    Lorlaren_NotifyPropertyChanged(nameof(CustoFinal));
                    CalculaMargens();
                }
            }
        }
        public decimal Frete
        {
            get { return _Frete; }
            set { if (!decimal.Equals(_Frete, value)) { _Frete = value; Lorlaren_NotifyPropertyChanged(nameof(FreteProxy)); Lorlaren_NotifyPropertyChanged(nameof(CustoFinal)); Lorlaren_NotifyPropertyChanged(nameof(TotalCusto)); Lorlaren_NotifyPropertyChanged(nameof(Frete)); Lorlaren_NotifyPropertyChanged(nameof(TipoFreteProduto)); Lorlaren_NotifyPropertyChanged(nameof(Frete)); CalculaMargens(); } }
        }
        public string FreteProxy
        {
            // The display depends on the freight type: a currency with two decimals for Valor,
            // otherwise a number with two decimals followed by "%".
            get { return TipoFreteProduto == TipoFreteProduto.Valor ? Frete.ToString("C2") : $"{Frete:N2}%"; }
            // The new text is compared with the formatted display, so re-entering the shown text
            // does nothing. Otherwise it is parsed by Funcoes.StrToDecimalDef with 0 as its second
            // argument and goes through the Frete setter.
            set { if (!string.Equals(FreteProxy, value)) { Frete = Funcoes.StrToDecimalDef(value, 0); Lorlaren_NotifyPropertyChanged(nameof(FreteProxy)); } }
        }
        public decimal OutrosCustos
        {
            get { return _OutrosCustos; }
            set { if (!decimal.Equals(_OutrosCustos, value)) { _OutrosCustos = value; Lorlaren_NotifyPropertyChanged(nameof(CustoFinal)); Lorlaren_NotifyPropertyChanged(nameof(TotalCusto)); Lorlaren_NotifyPropertyChanged(nameof(OutrosCustos)); Lorlaren_NotifyPropertyChanged(nameof(OutrosCustos)); CalculaMargens(); } }
        }
        public decimal CustoFinal
        {
            get
            {
                // The taxes are scaled by PorcentagemCompra, so at 0 they add nothing. Example:
                // base 100, Ipi 10, PorcentagemCompra 100, IcmsSt 0 gives 110. Adding 10% freight
                // gives 121, and OutrosCustos 5 gives 126.
                var custoBase = CustoBase;
                var percIpi = Ipi / 100 * (PorcentagemCompra / 100);
                var percIcms = IcmsSt / 100 * (PorcentagemCompra / 100);
                custoBase *= (1 + percIpi);
                custoBase *= (1 + percIcms);
                if (_TipoFreteProduto == TipoFreteProduto.Valor)
                    custoBase += Frete;
                else
                    custoBase *= (1 + (Frete / 100));
                custoBase += OutrosCustos;
                return custoBase;
            }
        }
        public decimal MargemBruta
        {
            get { return _MargemBruta; }
            set
            {
                // A markup on cost sets the price, rounded to 2 places. The other margin is then
                // taken from that rounded price, rounded to 4 places. Example: cost 100 at 25
                // gives 125.00 and MargemMarkup 20. A value of 0 sets the price to 0. Backing
                // fields are written directly so that the two margin setters do not trigger each
                // other.
                if (!decimal.Equals(_MargemBruta, value)) { _MargemBruta = value; Lorlaren_NotifyPropertyChanged(nameof(MargemBruta)); Lorlaren_NotifyPropertyChanged(nameof(MargemBruta)); _TotalUnitario = MargemBruta == 0 ? 0 : Funcoes.Arredondar((CustoFinal * (1 + (MargemBruta / 100))), 2); Lorlaren_NotifyPropertyChanged(nameof(TotalUnitario)); _MargemMarkup = TotalUnitario == 0 ? 0 : Funcoes.Arredondar(((TotalUnitario - CustoFinal) / TotalUnitario) * 100, 4); Lorlaren_NotifyPropertyChanged(nameof(MargemMarkup)); Lorlaren_NotifyPropertyChanged(nameof(Total)); }
            }
        }
        public decimal MargemMarkup
        {
            get { return _MargemMarkup; }
            set
            {
                // The price is cost divided by (1 − markup/100): cost 100 at markup 20 gives
                // 125.00 and MargemBruta 25. A markup of 100 or more has no price, so it is
                // not taken and the shown value is refreshed. A markup of 0 sets the price to 0.
                if (value >= 100) { Lorlaren_NotifyPropertyChanged(nameof(MargemMarkup)); return; }
                // MargemBruta is derived from the rounded price, so it may not match exactly.
                // Example: cost 3 at markup 10 gives 3.33, so MargemBruta is 11.0000. Negative
                // markups are accepted and give a price below cost.
                if (!decimal.Equals(_MargemMarkup, value)) { _MargemMarkup = value; Lorlaren_NotifyPropertyChanged(nameof(MargemMarkup)); Lorlaren_NotifyPropertyChanged(nameof(MargemMarkup)); _TotalUnitario = MargemMarkup == 0 ? 0 : Funcoes.Arredondar(100 * (CustoFinal / ((1 - (MargemMarkup / 100)) * 100)), 2); Lorlaren_NotifyPropertyChanged(nameof(TotalUnitario)); _MargemBruta = CustoFinal == 0 ? 0 : Funcoes.Arredondar(((TotalUnitario / CustoFinal) - 1) * 100, 4); Lorlaren_NotifyPropertyChanged(nameof(MargemBruta)); Lorlaren_NotifyPropertyChanged(nameof(Total)); }
            }
        }
        public decimal TotalUnitario
        {
            get { return _TotalUnitario; }
            // Setting the price directly keeps the costs and derives both margins from the new
            // price.
            set { if (!decimal.Equals(_TotalUnitario, value)) { _TotalUnitario = value; Lorlaren_NotifyPropertyChanged(nameof(Total)); Lorlaren_NotifyPropertyChanged(nameof(TotalUnitario)); Lorlaren_NotifyPropertyChanged(nameof(TotalUnitario)); CalculaMargens(); Lorlaren_NotifyPropertyChanged(nameof(Total)); } }
        }
        public decimal Total
        {
            // Both totals need VendaItem to be non-null. The constructor supplies one.
            get { return TotalUnitario * VendaItem.Quantidade; }
        }
        public decimal TotalCusto
        {
            get { return CustoFinal * VendaItem.Quantidade; }
        }

        public VendaAnaliseItem()
        {
            // Every assignment goes through its setter, so notifications and CalculaMargens run
            // here. Because the freight field is still 0 when the type is set, the freight
            // conversion yields 0 in either direction.
            Id = 0;
            VendaAnalise = new VendaAnalise();
            VendaItem = new VendaItem();
            Parcial2 = 0;
            UltimaCompra = 0;
            CustoBase = 0;
            Ipi = 0;
            IcmsSt = 0;
            TipoFreteProduto = TipoFreteProduto.Porcentagem;
            Frete = 0;
            OutrosCustos = 0;
            MargemBruta = 0;
            MargemMarkup = 0;
            TotalUnitario = 0;
            PorcentagemCompra = 0;
        }

        /// <summary>
        /// Both margins are derived from the current price and final cost, rounded to 4 places.
        /// Example: price 125, cost 100 gives MargemMarkup 20 and MargemBruta 25. A zero price or
        /// zero cost gives 0 for the matching margin instead of dividing by zero.
        /// </summary>
        private void CalculaMargens()
        {
            _MargemMarkup = TotalUnitario == 0 ? 0 : Funcoes.Arredondar(((TotalUnitario - CustoFinal) / TotalUnitario) * 100, 4);
            Lorlaren_NotifyPropertyChanged(nameof(MargemMarkup));
            _MargemBruta = CustoFinal == 0 ? 0 : Funcoes.Arredondar(((TotalUnitario / CustoFinal) - 1) * 100, 4);
            Lorlaren_NotifyPropertyChanged(nameof(MargemBruta));
        }
    }
}
