/*
 * Bindable pair of integer codes, Original and Resultado, whose text form depends on Tipo. Each
 * integer has a string proxy. Reading a proxy formats the value with _Converter according to Tipo,
 * and writing one parses the text back into the nullable integer. Because the formatted text
 * follows Tipo, changing Tipo notifies both proxies, and changing either integer notifies its own
 * proxy as well as itself.
 */
namespace Lorlaren.Core.Model
{
    using System;
    using Tools;

    public sealed class TabelaSpedConversao : ModelBase
    {
        private SpedConversaoTipo tipo;
        public SpedConversaoTipo Tipo
        {
            get
            {
                return this.tipo;
            }

            set
            {
                if (this.tipo == value)
                    return;
                this.tipo = value;
                // Both proxies are re-notified because their text depends on Tipo: the value 5
                // shows as "0005" under Cfop but as "05" under CstPis.
                this.Lorlaren_NotifyPropertyChanged(nameof(OriginalProxy));
                this.Lorlaren_NotifyPropertyChanged(nameof(ResultadoProxy));
                this.Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }

        private int? original;
        public int? Original
        {
            get
            {
                return this.original;
            }

            set
            {
                // Nullable.Equals treats two nulls as equal and a null as different from any
                // value, including 0.
                if (Nullable.Equals<int>(this.original, value))
                    return;
                this.original = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(OriginalProxy));
                this.Lorlaren_NotifyPropertyChanged(nameof(Original));
            }
        }

        private int? resultado;
        public int? Resultado
        {
            get
            {
                return this.resultado;
            }

            set
            {
                if (Nullable.Equals<int>(this.resultado, value))
                    return;
                this.resultado = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(ResultadoProxy));
                this.Lorlaren_NotifyPropertyChanged(nameof(Resultado));
            }
        }

        public TabelaSpedConversao()
        {
            this.Tipo = SpedConversaoTipo.Cfop;
            this.Original = (int?)0;
            this.Resultado = (int?)0;
        }

        /// <summary>
        /// Copies the three values from another instance through the setters; a null argument
        /// throws NullReferenceException.
        /// </summary>
        public TabelaSpedConversao(TabelaSpedConversao conversao)
        {
            this.Tipo = conversao.Tipo;
            this.Original = conversao.Original;
            this.Resultado = conversao.Resultado;
        }

        public string OriginalProxy
        {
            get
            {
                // A null Original reads as an empty string, and _Converter is not called.
                if (!this.Original.HasValue)
                    return string.Empty;
                return this._Converter(this.Original.Value);
            }

            set
            {
                // The comparison is made with the formatted text. Under Cfop with Original 102,
                // the proxy reads "0102", so writing "0102" does nothing. Writing "102" parses to
                // the same 102, so the Original setter raises nothing, and only the notification
                // below makes bindings show "0102" again.
                if (string.Equals(this.OriginalProxy, value, StringComparison.Ordinal))
                    return;
                // Text that both Funcoes.IsNotNull and Funcoes.IsNumeric accept is parsed;
                // anything else sets the value to null.
                this.Original = Funcoes.IsNotNull(value) && Funcoes.IsNumeric(value) ? new int?(int.Parse(value)) : new int?();
                this.Lorlaren_NotifyPropertyChanged(nameof(OriginalProxy));
            }
        }

        public string ResultadoProxy
        {
            get
            {
                if (!this.Resultado.HasValue)
                    return string.Empty;
                return this._Converter(this.Resultado.Value);
            }

            set
            {
                if (string.Equals(this.ResultadoProxy, value, StringComparison.Ordinal))
                    return;
                this.Resultado = Funcoes.IsNotNull(value) && Funcoes.IsNumeric(value) ? new int?(int.Parse(value)) : new int?();
                this.Lorlaren_NotifyPropertyChanged(nameof(ResultadoProxy));
            }
        }

        private string _Converter(int _value)
        {
            switch (this.Tipo)
            {
                case SpedConversaoTipo.Cfop:
                    return _value.ToString("D4");
                case SpedConversaoTipo.CstIcms:
                    // CstIcms keeps three digits for values above 99 and pads smaller ones to two:
                    // 0 gives "00", 60 gives "60" and 101 gives "101".
                    return _value > 99 ? _value.ToString("D3") : _value.ToString("D2");
                case SpedConversaoTipo.CstPis:
                case SpedConversaoTipo.CstCofins:
                case SpedConversaoTipo.CstIpi:
                    return _value.ToString("D2");
                default:
                    // A Tipo not listed above throws here, so reading a proxy that holds a value
                    // fails for such a type.
                    throw new NotImplementedException(string.Format("O tipo {0} naão está implementado na conversão para proxy", (object)this.Tipo));
            }
        }
    }
}
