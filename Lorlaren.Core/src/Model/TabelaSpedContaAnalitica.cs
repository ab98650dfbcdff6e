/*
 * Bindable model of an account record with Codigo, Data, Natureza, Indicador, Nivel, Nome and a
 * list of integer codes in Cfops. The scalar setters skip equal values and otherwise store the
 * value and notify through Lorlaren_NotifyPropertyChanged. Cfops is also exposed as the
 * comma-separated string CfopsProxy. Reading it joins the list. Writing it parses the text into a
 * new list and assigns that through Cfops, which notifies both names.
 */
namespace Lorlaren.Core.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tools;

    public class TabelaSpedContaAnalitica : ModelBase
    {
        private string codigo;
        public string Codigo
        {
            get
            {
                return this.codigo;
            }

            set
            {
                if (string.Equals(this.codigo, value, StringComparison.Ordinal))
                    return;
                this.codigo = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Codigo));
            }
        }

        private DateTime data;
        public DateTime Data
        {
            get
            {
                return this.data;
            }

            set
            {
                // DateTime.Equals compares ticks only, so two values for the same instant with
                // different Kind count as equal and raise nothing.
                if (DateTime.Equals(this.data, value))
                    return;
                this.data = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Data));
            }
        }

        private SpedContaAnaliticaNatureza natureza;
        public SpedContaAnaliticaNatureza Natureza
        {
            get
            {
                return this.natureza;
            }

            set
            {
                if (this.natureza == value)
                    return;
                this.natureza = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Natureza));
            }
        }

        private SpedContaAnaliticaIndicador indicador;
        public SpedContaAnaliticaIndicador Indicador
        {
            get
            {
                return this.indicador;
            }

            set
            {
                if (this.indicador == value)
                    return;
                this.indicador = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Indicador));
            }
        }

        private short nivel;
        public short Nivel
        {
            get
            {
                return this.nivel;
            }

            set
            {
                if (this.nivel == value)
                    return;
                this.nivel = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Nivel));
            }
        }

        private string nome;
        public string Nome
        {
            get
            {
                return this.nome;
            }

            set
            {
                if (string.Equals(this.nome, value, StringComparison.Ordinal))
                    return;
                this.nome = value;
                this.Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        private List<int> cfops;
        public List<int> Cfops
        {
            get
            {
                return this.cfops;
            }

            set
            {
                // Lists are compared by reference, so only assigning a different List instance
                // notifies. Adding or removing items in the current list raises nothing, and
                // CfopsProxy shows the change only on its next read.
                if (Equals(this.cfops, value))
                    return;
                this.cfops = value;
                // CfopsProxy is computed from this list, so its bindings are told to re-read as
                // well.
                this.Lorlaren_NotifyPropertyChanged(nameof(CfopsProxy));
                this.Lorlaren_NotifyPropertyChanged(nameof(Cfops));
            }
        }

        public string CfopsProxy
        {
            get
            {
                // An empty list gives an empty string, and [5102, 6102] gives "5102,6102" with no
                // spaces.
                if (!this.Cfops.Any())
                    return string.Empty;
                return string.Join<int>(",", this.Cfops);
            }

            set
            {
                // The new text is compared with the current joined text. Writing "5102,6102" for
                // that list does nothing, while "5102, 6102" differs and is reparsed into an equal
                // but new list, which then notifies.
                if (string.Equals(this.CfopsProxy, value, StringComparison.Ordinal))
                    return;
                string[] strArray = value.Split(',');
                List<int> intList = new List<int>();

                foreach (string s in strArray)
                {
                    // Pieces for which Funcoes.IsNull returns true are dropped, and every other
                    // piece is trimmed and parsed. int.Parse throws FormatException on a piece
                    // that is not an integer, and then Cfops keeps its old list because the
                    // assignment below is never reached.
                    if (!Funcoes.IsNull(s))
                        intList.Add(int.Parse(s.Trim()));
                }

                this.Cfops = intList;
                this.Lorlaren_NotifyPropertyChanged(nameof(CfopsProxy));
            }
        }

        public TabelaSpedContaAnalitica()
        {
            this.Codigo = string.Empty;
            this.Data = DateTime.Today;
            this.Natureza = SpedContaAnaliticaNatureza.ContasAtivo;
            this.Indicador = SpedContaAnaliticaIndicador.Sintetica;
            this.Nivel = (short)0;
            this.Nome = string.Empty;
            // Starting with an empty list makes CfopsProxy read as an empty string from
            // construction on.
            this.Cfops = new List<int>();
        }
    }
}
