/*
 * Links a person to a sale with a commission type and rate, and derives the commission amount from
 * the sale total. Replacing the sale or changing the rate announces ComissaoValor.
 */
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    public sealed class VendaComissionado : ModelBase
    {
        private Venda _Venda;
        private Pessoa _Pessoa;
        private ComissionadoTipo _Tipo;
        private decimal _ComissaoAliquota;

        public Venda Venda
        {
            get { return _Venda; }
            set { if (!Equals(_Venda, value)) { _Venda = value; Lorlaren_NotifyPropertyChanged(nameof(ComissaoValor)); Lorlaren_NotifyPropertyChanged(nameof(Venda)); } }
        }
        public Pessoa Pessoa
        {
            get { return _Pessoa; }
            set { if (!Equals(_Pessoa, value)) { _Pessoa = value; Lorlaren_NotifyPropertyChanged(nameof(Pessoa)); } }
        }
        public ComissionadoTipo Tipo
        {
            get { return _Tipo; }
            set { if (_Tipo != value) { _Tipo = value; Lorlaren_NotifyPropertyChanged(nameof(Tipo)); } }
        }
        public decimal ComissaoAliquota
        {
            get { return _ComissaoAliquota; }
            set { if (!decimal.Equals(_ComissaoAliquota, value)) { _ComissaoAliquota = value; Lorlaren_NotifyPropertyChanged(nameof(ComissaoValor)); Lorlaren_NotifyPropertyChanged(nameof(ComissaoAliquota)); } }
        }
        public decimal ComissaoValor
        {
            // The rate is a percentage rounded to cents. Example: a total of 1500 at 3 gives
            // 45.00. Venda must be non-null.
            get { return Funcoes.Arredondar(Venda.Total * (ComissaoAliquota / 100), 2); }
        }

        public VendaComissionado()
        {
            Venda = new Venda();
            Pessoa = new Pessoa();
            Tipo = ComissionadoTipo.Vendedor;
            ComissaoAliquota = 0;
        }
    }
}
