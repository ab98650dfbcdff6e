/*
 * Represents a negotiation of invoices, created as a receivable stamped with the current time and
 * an empty list. Its linked NegociacaoFatura entries are split into FaturasAntes and FaturasDepois
 * by their AntesDepois value.
 */
using System;
using System.Collections.Generic;
using PropertyChanged;
using System.Linq;

namespace Lorlaren.Core.Model
{
    [AddINotifyPropertyChangedInterface]
    public sealed class Negociacao : ModelBase
    {
        #region Constructors

        public Negociacao()
        {
            Id = 0;
            FaturaTipo = FaturaTipo.ContasReceber;
            DataHora = DateTime.Now;
            Descricao = String.Empty;
            Faturas = new List<NegociacaoFatura>();
        }

        #endregion Constructors

        #region Properties
        
        public long Id { get; set; }
        public FaturaTipo FaturaTipo { get; set; }
        public DateTimeOffset DataHora { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// Faturas must not be null when FaturasAntes or FaturasDepois is read, since both of them
        /// filter it.
        /// </summary>
        public List<NegociacaoFatura> Faturas { get; set; }
        public List<NegociacaoFatura> FaturasAntes
        {
            get
            {
                // Builds a new list on each read, so adding items to it leaves Faturas unchanged.
                return Faturas.Where(ft => ft.AntesDepois == AntesDepois.Antes).ToList();
            }
        }
        public List<NegociacaoFatura> FaturasDepois
        {
            get
            {
                return Faturas.Where(ft => ft.AntesDepois == AntesDepois.Depois).ToList();
            }
        }

        #endregion Properties
    }
}
