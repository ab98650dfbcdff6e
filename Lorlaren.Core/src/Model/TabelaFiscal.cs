/*
 * Holds a fiscal table with an id, a name and a list of TabelaFiscalItem. Clonar copies another
 * table into this instance, building a new list of items, each filled by the item's own Clonar.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model
{
    public sealed class TabelaFiscal : ModelBase
    {
        /// <summary>
        /// (PK) ID da Tabela Fiscal
        /// </summary>
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;
                _id = value;

                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// (TAM: 100) Nome da Tabela
        /// </summary>
        public string Nome
        {
            get => _nome;
            set
            {
                if (string.Equals(_nome, value, StringComparison.Ordinal))
                    return;
                _nome = value;

                Lorlaren_NotifyPropertyChanged(nameof(Nome));
            }
        }

        /// <summary>
        /// Itens
        /// </summary>
        public List<TabelaFiscalItem> Itens
        {
            get => _itens;
            set
            {
                // This is reference equality on the list, so edits inside the current list raise
                // nothing here.
                if (Equals(_itens, value))
                    return;
                _itens = value;

                Lorlaren_NotifyPropertyChanged(nameof(Itens));
            }
        }

        #region Initializers

        public TabelaFiscal()
        {
            Id = 0;
            Nome = string.Empty;
            Itens = new List<TabelaFiscalItem>();
        }

        /// <summary>
        /// Clonar Tablea e Itens
        /// </summary>
        public TabelaFiscal Clonar(TabelaFiscal tabela)
        {
            // Overwrites this instance's fields from tabela and returns this, so new
            // TabelaFiscal().Clonar(t) gives a copy in one expression. Both tabela and its Itens
            // must be non-null.
            Id = tabela.Id;
            Nome = tabela.Nome;
            // A new list, so the copy never shares tabela's list. Each entry is a new
            // TabelaFiscalItem filled by its own Clonar, and the value that Clonar returns is what
            // gets added.
            Itens = new List<TabelaFiscalItem>();

            tabela.Itens.ForEach(i =>
            {
                Itens.Add(new TabelaFiscalItem().Clonar(i));
            });

            return this;
        }

        #endregion

        #region Fields

        private int _id;
        private string _nome;
        private List<TabelaFiscalItem> _itens;

        #endregion
    }
}
