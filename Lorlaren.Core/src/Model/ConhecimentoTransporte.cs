/*
 * Holds one document's data as a mutable model. Every property setter returns early when the new
 * value equals the stored one; otherwise it stores the value and calls the inherited
 * Lorlaren_NotifyPropertyChanged with that property's name. No property is computed from another:
 * ValorDocumento, IcmsBaseCalculo, IcmsValor and the rest keep exactly what was assigned, so
 * callers must do any arithmetic between them. The constructor sets every property through these
 * same setters, giving empty strings, zero amounts, current-time dates, fresh Cidade instances and
 * empty lists, and leaving Emitente null.
 */
using System;
using System.Collections.Generic;

namespace Lorlaren.Core.Model
{
    public sealed class ConhecimentoTransporte : ModelBase
    {
        private long _id;
        public long Id
        {
            get => _id;
            // Checking equality before writing means repeated assignments of the same value raise
            // no notification. The same compare, store, notify order is used by every setter
            // below.
            set
            {
                if (_id == value) return;
                _id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }
        private int _idEmpresa;
        public int IdEmpresa
        {
            get => _idEmpresa;
            set
            {
                if (_idEmpresa == value) return;
                _idEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }
        private Pessoa _emitente;
        public Pessoa Emitente
        {
            get => _emitente;
            set
            {
                // Equals(object, object) is null-safe and defers to Pessoa's own Equals override,
                // if it has one; without one it compares references. Two distinct but identical
                // Pessoa objects then count as a change.
                if (Equals(_emitente, value)) return;
                _emitente = value;
                Lorlaren_NotifyPropertyChanged(nameof(Emitente));
            }
        }
        private string _serie;
        public string Serie
        {
            get => _serie;
            set
            {
                // string.Equals(string, string) is ordinal and case-sensitive, and null differs
                // from empty. Assigning "" over null therefore notifies, while assigning "1" over
                // "1" does not.
                if (string.Equals(_serie, value))
                    return;
                _serie = value;
                Lorlaren_NotifyPropertyChanged(nameof(Serie));
            }
        }
        private string _numero;
        public string Numero
        {
            get => _numero;
            set
            {
                if (string.Equals(_numero, value))
                    return;
                _numero = value;
                Lorlaren_NotifyPropertyChanged(nameof(Numero));
            }
        }
        private string _chaveAcesso;
        public string ChaveAcesso
        {
            get => _chaveAcesso;
            set
            {
                if (string.Equals(_chaveAcesso, value))
                    return;
                _chaveAcesso = value;
                Lorlaren_NotifyPropertyChanged(nameof(ChaveAcesso));
            }
        }
        private DateTime _dataDocumento;
        public DateTime DataDocumento
        {
            get => _dataDocumento;
            set
            {
                // The boxed DateTime values are compared by value, so a date only counts as
                // changed when the stored value actually differs.
                if (Equals(_dataDocumento, value)) return;
                _dataDocumento = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataDocumento));
            }
        }
        private DateTime _dataServico;
        public DateTime DataServico
        {
            get => _dataServico;
            set
            {
                if (Equals(_dataServico, value)) return;
                _dataServico = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataServico));
            }
        }
        private ConhecimentoTipo _tipoFrete;
        public ConhecimentoTipo TipoFrete
        {
            get => _tipoFrete;
            set
            {
                if (_tipoFrete == value) return;
                _tipoFrete = value;
                Lorlaren_NotifyPropertyChanged(nameof(TipoFrete));
            }
        }
        private int _cfop;
        public int Cfop
        {
            get => _cfop;
            set
            {
                if (_cfop == value) return;
                _cfop = value;
                Lorlaren_NotifyPropertyChanged(nameof(Cfop));
            }
        }
        private decimal _valorServico;
        public decimal ValorServico
        {
            get => _valorServico;
            set
            {
                // Decimals compare numerically, ignoring scale. Setting 1.00m over a stored 1.0m
                // returns early, so the old 1.0m with its scale is kept and nothing is notified.
                if (Equals(_valorServico, value)) return;
                _valorServico = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorServico));
            }
        }
        private decimal _desconto;
        public decimal Desconto
        {
            get => _desconto;
            set
            {
                if (Equals(_desconto, value)) return;
                _desconto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Desconto));
            }
        }
        private decimal _valorDocumento;
        public decimal ValorDocumento
        {
            get => _valorDocumento;
            set
            {
                if (Equals(_valorDocumento, value)) return;
                _valorDocumento = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorDocumento));
            }
        }
        private string _icmsCst;
        public string IcmsCst
        {
            get => _icmsCst;
            set
            {
                if (string.Equals(_icmsCst, value))
                    return;
                _icmsCst = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsCst));
            }
        }
        private decimal _icmsReducao;
        public decimal IcmsReducao
        {
            get => _icmsReducao;
            set
            {
                if (Equals(_icmsReducao, value)) return;
                _icmsReducao = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsReducao));
            }
        }
        private decimal _icmsBaseCalculo;
        public decimal IcmsBaseCalculo
        {
            get => _icmsBaseCalculo;
            set
            {
                if (Equals(_icmsBaseCalculo, value)) return;
                _icmsBaseCalculo = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsBaseCalculo));
            }
        }
        private decimal _icmsAliquota;
        public decimal IcmsAliquota
        {
            get => _icmsAliquota;
            set
            {
                if (Equals(_icmsAliquota, value)) return;
                _icmsAliquota = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsAliquota));
            }
        }
        private decimal _icmsValor;
        public decimal IcmsValor
        {
            get => _icmsValor;
            set
            {
                if (Equals(_icmsValor, value)) return;
                _icmsValor = value;
                Lorlaren_NotifyPropertyChanged(nameof(IcmsValor));
            }
        }
        private Cidade _cidadeOrigem;
        public Cidade CidadeOrigem
        {
            get => _cidadeOrigem;
            set
            {
                if (Equals(_cidadeOrigem, value)) return;
                _cidadeOrigem = value;
                Lorlaren_NotifyPropertyChanged(nameof(CidadeOrigem));
            }
        }
        private Cidade _cidadeDestino;
        public Cidade CidadeDestino
        {
            get => _cidadeDestino;
            set
            {
                if (Equals(_cidadeDestino, value)) return;
                _cidadeDestino = value;
                Lorlaren_NotifyPropertyChanged(nameof(CidadeDestino));
            }
        }
        private List<Fatura> _faturas;
        public List<Fatura> Faturas
        {
            get => _faturas;
            set
            {
                // List<T> does not override Equals, so this compares references. Adding or
                // removing items on the existing list never passes through this setter and raises
                // no notification; only assigning a different list instance does.
                if (Equals(_faturas, value)) return;
                _faturas = value;
                Lorlaren_NotifyPropertyChanged(nameof(Faturas));
            }
        }
        private List<DfeConhecimentoTransporte> _dfesProxy;
        public List<DfeConhecimentoTransporte> DfesProxy
        {
            get => _dfesProxy;
            set
            {
                if (Equals(_dfesProxy, value)) return;
                _dfesProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfesProxy));
            }
        }

        /// <summary>
        /// Each assignment goes through its setter. On a new object, assignments that match the
        /// field's default, such as Id = 0 or a zero decimal, return early without notifying. Those
        /// that differ notify: Serie = string.Empty replaces null, and each new Cidade replaces a
        /// null reference.
        /// </summary>
        public ConhecimentoTransporte()
        {
            Id = 0;
            IdEmpresa = 0;
            // Emitente is the only reference property left null, while the cities and lists get
            // instances, so code reading Emitente must handle null.
            Emitente = null;
            Serie = string.Empty;
            Numero = string.Empty;
            ChaveAcesso = string.Empty;
            // DataDocumento and DataServico read DateTime.Now separately, so the two values may
            // differ slightly rather than being identical.
            DataDocumento = DateTime.Now;
            DataServico = DateTime.Now;
            TipoFrete = ConhecimentoTipo.ContaDestinatario;
            Cfop = 0;
            ValorServico = decimal.Zero;
            Desconto = decimal.Zero;
            ValorDocumento = decimal.Zero;
            IcmsCst = string.Empty;
            IcmsReducao = decimal.Zero;
            IcmsBaseCalculo = decimal.Zero;
            IcmsAliquota = decimal.Zero;
            IcmsValor = decimal.Zero;
            // Each instance gets its own Cidade objects, so editing one document's origin or
            // destination never touches another's.
            CidadeOrigem = new Cidade();
            CidadeDestino = new Cidade();
            // Both lists start empty rather than null, so callers can add items directly; as noted
            // at the setter, those additions raise no notification.
            Faturas = new List<Fatura>();
            DfesProxy = new List<DfeConhecimentoTransporte>();
        }
    }
}
