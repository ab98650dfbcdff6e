/*
 * Bindable rule that links one output code, Saida, to a list of input codes, Entradas, for a given
 * Tipo, together with two failure messages. Saida is a nullable integer shown through SaidaProxy
 * and formatted by _Converter according to Tipo. Entradas holds strings. When EntradasProxy is
 * written, it splits the comma-separated text, formats numeric pieces with _Converter and keeps
 * other pieces as trimmed text. When it is read, it joins the stored strings. The setters skip
 * equal values and otherwise notify through Lorlaren_NotifyPropertyChanged.
 */
namespace Lorlaren.Core.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tools;

    public sealed class TabelaSpedEquivalencia : ModelBase
    {
        private SpedEquivalenciaTipo tipo;
        public SpedEquivalenciaTipo Tipo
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
                // Only SaidaProxy is re-notified, because the Entradas strings were formatted when
                // they were written and their text does not follow a later change of Tipo.
                this.Lorlaren_NotifyPropertyChanged(nameof(SaidaProxy));
                this.Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }

        private int? saida;
        public int? Saida
        {
            get
            {
                return this.saida;
            }

            set
            {
                if (Nullable.Equals<int>(this.saida, value))
                    return;
                this.saida = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(SaidaProxy));
                this.Lorlaren_NotifyPropertyChanged(nameof(Saida));
            }
        }

        private List<string> entradas;
        public List<string> Entradas
        {
            get
            {
                return this.entradas;
            }

            set
            {
                // Lists are compared by reference: a new list notifies, but changes made inside
                // the current list do not.
                if (Equals(this.entradas, value))
                    return;
                this.entradas = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(EntradasProxy));
                this.Lorlaren_NotifyPropertyChanged(nameof(Entradas));
            }
        }

        private string mensagemFalhaInterna;
        public string MensagemFalhaInterna
        {
            get
            {
                return this.mensagemFalhaInterna;
            }

            set
            {
                if (string.Equals(this.mensagemFalhaInterna, value, StringComparison.Ordinal))
                    return;
                this.mensagemFalhaInterna = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(MensagemFalhaInterna));
            }
        }

        private string mensagemFalhaInterestadual;
        public string MensagemFalhaInterestadual
        {
            get
            {
                return this.mensagemFalhaInterestadual;
            }

            set
            {
                if (string.Equals(this.mensagemFalhaInterestadual, value, StringComparison.Ordinal))
                    return;
                this.mensagemFalhaInterestadual = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(MensagemFalhaInterestadual));
            }
        }

        public string SaidaProxy
        {
            get
            {
                if (!this.Saida.HasValue)
                    return string.Empty;
                return this._Converter(this.Saida.Value);
            }

            set
            {
                // Text equal to the current formatted value is ignored. Otherwise, text that
                // Funcoes.IsNotNull or Funcoes.IsNumeric rejects sets Saida to null.
                if (string.Equals(this.SaidaProxy, value, StringComparison.Ordinal))
                    return;
                this.Saida = Funcoes.IsNotNull(value) && Funcoes.IsNumeric(value) ? new int?(int.Parse(value)) : new int?();
                this.Lorlaren_NotifyPropertyChanged(nameof(SaidaProxy));
            }
        }

        public string EntradasProxy
        {
            get
            {
                if (!this.Entradas.Any())
                    return string.Empty;
                return string.Join(",", this.Entradas);
            }

            set
            {
                if (string.Equals(this.EntradasProxy, value, StringComparison.Ordinal))
                    return;
                string[] strArray = value.Split(',');
                List<string> stringList = new List<string>();

                foreach (string s in strArray)
                {
                    // Each kept piece is trimmed. A piece that Funcoes.IsNumeric accepts, such as
                    // "5", is reformatted for the current Tipo and becomes "05" under CstIcms. A
                    // piece it rejects is stored trimmed as it is.
                    if (!Funcoes.IsNull(s))
                        stringList.Add(!Funcoes.IsNumeric(s.Trim()) ? s.Trim() : this._Converter(int.Parse(s.Trim())));
                }

                // A new list instance is assigned every time the text differed, so the Entradas
                // setter always notifies both names from here.
                this.Entradas = stringList;
                this.Lorlaren_NotifyPropertyChanged(nameof(EntradasProxy));
            }
        }

        private string _Converter(int _value)
        {
            switch (this.Tipo)
            {
                case SpedEquivalenciaTipo.CstIcms:
                    // Values above 99 keep three digits and smaller ones are padded to two, so 0
                    // gives "00" and 101 gives "101".
                    return _value > 99 ? _value.ToString("D3") : _value.ToString("D2");
                case SpedEquivalenciaTipo.CstPis: case SpedEquivalenciaTipo.CstCofins:
                case SpedEquivalenciaTipo.CstIpi:
                    return _value.ToString("D2");
                default:
                    // Types not listed throw. This is reached from the SaidaProxy getter when
                    // Saida has a value, and from the EntradasProxy setter for numeric pieces.
                    throw new NotImplementedException(string.Format("O tipo {0} não está implementado na conversão para proxy", (object)this.Tipo));
            }
        }

        public TabelaSpedEquivalencia()
        {
            // Saida starts as null, so SaidaProxy reads as empty until a code is set.
            this.Tipo = SpedEquivalenciaTipo.CstIcms;
            this.Saida = new int?();
            this.Entradas = new List<string>();
            this.MensagemFalhaInterna = string.Empty;
            this.MensagemFalhaInterestadual = string.Empty;
        }
    }
}
