/*
 * Stores Safra, ReferenciaMesAno and lists of DfeCanaFornecimentoDiario and DfeCanaDeducao items
 * for a Dfe. Each setter stores a value only when it differs from the current one, then passes
 * names to Lorlaren_NotifyPropertyChanged from ModelBase. Every setter except Dfe's first passes
 * IsPreenchido, which is recomputed from those four members on each read, so a bound view can
 * refresh its filled state.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Lorlaren.Core.Model.Base;
using Lorlaren.Tools;

#endregion

namespace Lorlaren.Core.Model
{
    public sealed class DfeCana : ModelBase, IObjetoPreenchido
    {
        private Dfe _dfe;

        private string _safra;

        private string _referenciaMesAno;

        private List<DfeCanaFornecimentoDiario> _fornecimentoDiario;

        private List<DfeCanaDeducao> _deducoes;

        public Dfe Dfe
        {
            get { return _dfe; }
            set
            {
                if (Equals(_dfe, value))
                    return;
                _dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }

        public string Safra
        {
            get { return _safra; }
            set
            {
                if (string.Equals(_safra, value))
                    return;
                _safra = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Safra));
            }
        }

        public string ReferenciaMesAno
        {
            get { return _referenciaMesAno; }
            set
            {
                if (string.Equals(_referenciaMesAno, value))
                    return;
                _referenciaMesAno = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(ReferenciaMesAno));
            }
        }

        public List<DfeCanaFornecimentoDiario> FornecimentoDiario
        {
            get { return _fornecimentoDiario; }
            set
            {
                // List<T> does not override Equals, so this compares references. Assigning a
                // different list with the same items still notifies, while Add or Remove on the
                // current list raises nothing here, not even for IsPreenchido.
                if (Equals(_fornecimentoDiario, value))
                    return;
                _fornecimentoDiario = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(FornecimentoDiario));
            }
        }

        public List<DfeCanaDeducao> Deducoes
        {
            get { return _deducoes; }
            set
            {
                if (Equals(_deducoes, value))
                    return;
                _deducoes = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsPreenchido));
                Lorlaren_NotifyPropertyChanged(nameof(Deducoes));
            }
        }

        /// <summary>
        /// True as soon as any one member holds data. For example, empty Safra and ReferenciaMesAno
        /// with one FornecimentoDiario item gives true. Any() throws ArgumentNullException if
        /// either list has been set to null.
        /// </summary>
        public bool IsPreenchido => !Funcoes.IsNull(Safra) ||
                                    !Funcoes.IsNull(ReferenciaMesAno) ||
                                    FornecimentoDiario.Any() ||
                                    Deducoes.Any();

        /// <summary>
        /// Assigns through the setters so the strings and both lists start non-null before
        /// IsPreenchido is first read.
        /// </summary>
        public DfeCana()
        {
            Dfe = null;
            Safra = string.Empty;
            ReferenciaMesAno = string.Empty;
            FornecimentoDiario = new List<DfeCanaFornecimentoDiario>();
            Deducoes = new List<DfeCanaDeducao>();
        }
    }
}
