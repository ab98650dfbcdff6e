/*
 * Holds one CEST table row: id, CEST number, its NCM, a description and a flag. Each is written as
 * a one-line property whose setter skips equal values and otherwise calls
 * Lorlaren_NotifyPropertyChanged.
 */
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Not sealed, unlike the models around it, so it can be subclassed.
    /// </summary>
    public class TabelaCest : ModelBase
    {
        #region Properties

        /// <summary>
        /// (PK) ID
        /// </summary>
        public int Id { get => _id; set { if (_id == value) return; _id = value; Lorlaren_NotifyPropertyChanged(nameof(Id)); } }

        /// <summary>
        /// (TAM: 7) Número do CEST
        /// </summary>
        public string Numero { get => _numero; set { if (string.Equals(_numero, value, StringComparison.Ordinal)) return; _numero = value; Lorlaren_NotifyPropertyChanged(nameof(Numero)); } }

        /// <summary>
        /// (TAM: 8) NCM do CEST
        /// </summary>
        public string Ncm { get => _ncm; set { if (string.Equals(_ncm, value, StringComparison.Ordinal)) return; _ncm = value; Lorlaren_NotifyPropertyChanged(nameof(Ncm)); } }

        /// <summary>
        /// (TAM: 200) Descrição do CEST
        /// </summary>
        public string Descricao { get => _descricao; set { if (string.Equals(Descricao, value, StringComparison.Ordinal)) return; _descricao = value; Lorlaren_NotifyPropertyChanged(nameof(Descricao)); } }

        /// <summary>
        /// Escala Não Relevante
        /// </summary>
        public bool EscalaNaoRelevante { get => _escalaNaoRelevante; set { if (_escalaNaoRelevante == value) return; _escalaNaoRelevante = value; Lorlaren_NotifyPropertyChanged(nameof(EscalaNaoRelevante)); } }

        #endregion

        #region Initializers

        public TabelaCest()
        {
            // Id and EscalaNaoRelevante match their field defaults and raise nothing; the three
            // strings go from null to empty and notify.
            Id = 0;
            Numero = string.Empty;
            Ncm = string.Empty;
            Descricao = string.Empty;
            EscalaNaoRelevante = false;
        }

        #endregion

        #region Fields

        private int _id;
        /// <summary>
        /// The CEST number is held as text, so leading zeros are kept as entered.
        /// </summary>
        private string _numero;
        /// <summary>
        /// The NCM is likewise text, so leading zeros survive.
        /// </summary>
        private string _ncm;
        /// <summary>
        /// Descricao's setter compares through the property getter, which returns this field, so
        /// its check behaves like the other setters.
        /// </summary>
        private string _descricao;
        private bool _escalaNaoRelevante;

        #endregion
    }
}
