/*
 * Models one document referenced by a fiscal document (Dfe). ModeloReferenciado selects one of
 * five kinds, and only the matching field group is meaningful: ChaveNFe, NotaFiscal, NotaProdutor,
 * ChaveCTe or DadosEcf. Each setter returns early on an equal value and otherwise calls
 * Lorlaren_NotifyPropertyChanged, also naming the derived properties that read the changed value.
 * Descricao turns the active group into one display line, and the copy constructor clones only the
 * active detail object.
 */
using System;
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    public sealed class DfeDoctoReferenciado : ModelBase
    {
        private long _id;
        private Dfe _dfe;
        private DfeModeloDoctoReferenciado _modeloReferenciado;
        private string _chaveNfe;
        private DfeDoctoReferenciadoNotaFiscal _notafiscal;
        private DfeDoctoReferenciadoNotaFiscalProdutor _notaprodutor;
        private string _chaveCTe;
        private DfeDoctoReferenciadoEcf _dadosEcf;

        public long Id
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
        public Dfe Dfe
        {
            get => _dfe;
            set
            {
                // object.Equals decides here, so the result follows whatever Equals the Dfe type
                // defines; null against null ends the setter with no notification.
                if (Equals(_dfe, value))
                    return;

                _dfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(Dfe));
            }
        }
        public DfeModeloDoctoReferenciado ModeloReferenciado
        {
            get => _modeloReferenciado;
            set
            {
                // Every Is flag and Descricao are computed from this value, so they are notified
                // alongside it, with the property itself notified last.
                if (_modeloReferenciado == value)
                    return;

                _modeloReferenciado = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsNFe));
                Lorlaren_NotifyPropertyChanged(nameof(Descricao));
                Lorlaren_NotifyPropertyChanged(nameof(IsNotaFiscal));
                Lorlaren_NotifyPropertyChanged(nameof(IsNotaProdutor));
                Lorlaren_NotifyPropertyChanged(nameof(IsCTe));
                Lorlaren_NotifyPropertyChanged(nameof(IsCupomFiscal));
                Lorlaren_NotifyPropertyChanged(nameof(ModeloReferenciado));
            }
        }
        public string ChaveNFe
        {
            get => _chaveNfe;
            set
            {
                // Ordinal comparison, so any character difference, including case, counts as a
                // change.
                if (string.Equals(_chaveNfe, value, StringComparison.Ordinal))
                    return;

                _chaveNfe = value;
                // Descricao returns this key directly while the model is NFe, so it is notified
                // even when another model is active.
                Lorlaren_NotifyPropertyChanged(nameof(Descricao));
                Lorlaren_NotifyPropertyChanged(nameof(ChaveNFe));
            }
        }
        public DfeDoctoReferenciadoNotaFiscal NotaFiscal
        {
            get => _notafiscal;
            set
            {
                if (Equals(_notafiscal, value))
                    return;

                _notafiscal = value;
                Lorlaren_NotifyPropertyChanged(nameof(Descricao));
                Lorlaren_NotifyPropertyChanged(nameof(NotaFiscal));
            }
        }
        public DfeDoctoReferenciadoNotaFiscalProdutor NotaProdutor
        {
            get => _notaprodutor;
            set
            {
                if (Equals(_notaprodutor, value))
                    return;

                _notaprodutor = value;
                Lorlaren_NotifyPropertyChanged(nameof(Descricao));
                Lorlaren_NotifyPropertyChanged(nameof(NotaProdutor));
            }
        }
        public string ChaveCTe
        {
            get => _chaveCTe;
            set
            {
                if (string.Equals(_chaveCTe, value, StringComparison.Ordinal))
                    return;

                _chaveCTe = value;
                Lorlaren_NotifyPropertyChanged(nameof(Descricao));
                Lorlaren_NotifyPropertyChanged(nameof(ChaveCTe));
            }
        }
        public DfeDoctoReferenciadoEcf DadosEcf
        {
            get => _dadosEcf;
            set
            {
                if (Equals(_dadosEcf, value))
                    return;

                _dadosEcf = value;
                Lorlaren_NotifyPropertyChanged(nameof(Descricao));
                Lorlaren_NotifyPropertyChanged(nameof(DadosEcf));
            }
        }

        /// <summary>
        /// Every setter runs here, so assignments that differ from the field defaults, such as the
        /// empty strings and new detail objects, notify during construction; Id and Dfe match their
        /// defaults and return early.
        /// </summary>
        public DfeDoctoReferenciado()
        {
            Id                  = 0;
            Dfe                 = null;
            ModeloReferenciado  = DfeModeloDoctoReferenciado.NFe;
            ChaveNFe            = string.Empty;
            NotaFiscal          = new DfeDoctoReferenciadoNotaFiscal();
            NotaProdutor        = new DfeDoctoReferenciadoNotaFiscalProdutor();
            ChaveCTe            = string.Empty;
            DadosEcf            = new DfeDoctoReferenciadoEcf();
        }
        /// <summary>
        /// The copy shares the same Dfe reference and clones only the detail object of the current
        /// model. The others start empty in the copy, as in the default constructor. A null docto
        /// throws NullReferenceException.
        /// </summary>
        public DfeDoctoReferenciado(DfeDoctoReferenciado docto)
        {
            Id                  = docto.Id;
            Dfe                 = docto.Dfe;
            ModeloReferenciado  = docto.ModeloReferenciado;
            // Both key strings are taken from docto whatever its model, unlike the three detail
            // objects.
            ChaveNFe            = docto.ChaveNFe;
            // docto.IsNotaFiscal chooses between a clone and a fresh empty object; NotaProdutor
            // and DadosEcf follow the same pattern.
            NotaFiscal          = docto.IsNotaFiscal ? new DfeDoctoReferenciadoNotaFiscal(docto.NotaFiscal) : new DfeDoctoReferenciadoNotaFiscal();
            NotaProdutor        = docto.IsNotaProdutor ? new DfeDoctoReferenciadoNotaFiscalProdutor(docto.NotaProdutor) : new DfeDoctoReferenciadoNotaFiscalProdutor();
            ChaveCTe            = docto.ChaveCTe;
            DadosEcf            = docto.IsCupomFiscal ? new DfeDoctoReferenciadoEcf(docto.DadosEcf) : new DfeDoctoReferenciadoEcf();
        }


        /// <summary>
        /// Each flag compares ModeloReferenciado with one member; a value outside these five leaves
        /// all of them false, and Descricao then throws.
        /// </summary>
        public bool IsNFe           => ModeloReferenciado == DfeModeloDoctoReferenciado.NFe;
        public bool IsNotaFiscal    => ModeloReferenciado == DfeModeloDoctoReferenciado.NotaFiscal;
        public bool IsNotaProdutor  => ModeloReferenciado == DfeModeloDoctoReferenciado.NotaProdutor;
        public bool IsCTe           => ModeloReferenciado == DfeModeloDoctoReferenciado.CTe;
        public bool IsCupomFiscal   => ModeloReferenciado == DfeModeloDoctoReferenciado.CupomFiscalECF;

        /// <summary>
        /// The flags are checked in order, and the line is built from the active group only; the
        /// other detail objects are ignored. Example: with model NotaFiscal, Serie 1 and Numero
        /// 123, the text starts with "UF: " and ends "Série: 1 Número: 123", with Cnpj passed
        /// through FormatoCpfCnpj.
        /// </summary>
        public string Descricao
        {
            get
            {
                if (IsNFe)
                    return ChaveNFe;
                // The setter accepts null, and a null NotaFiscal makes this line throw
                // NullReferenceException.
                if (IsNotaFiscal)
                    return $"UF: {NotaFiscal.Uf} Mod.: {NotaFiscal.Modelo} Ano/mês: {NotaFiscal.AnoMes} Cnpj: {NotaFiscal.Cnpj.FormatoCpfCnpj()} Série: {NotaFiscal.Serie} Número: {NotaFiscal.Numero}";
                // Same layout as the NotaFiscal line, with IE inserted between Cnpj and Série.
                if (IsNotaProdutor)
                    return $"UF: {NotaProdutor.Uf} Mod.: {NotaProdutor.Modelo} Ano/mês: {NotaProdutor.AnoMes} Cnpj: {NotaProdutor.Cnpj.FormatoCpfCnpj()} IE.: {NotaProdutor.Ie} Série: {NotaProdutor.Serie} Número: {NotaProdutor.Numero}";
                if (IsCTe)
                    return ChaveCTe;
                if (IsCupomFiscal)
                    return $"Modelo: {DadosEcf.Modelo} ECF.: {DadosEcf.NumeroEcf} COO: {DadosEcf.NumeroCoo}";

                // Any model not matched above ends here, so a new enum member needs its own
                // branch, or reading Descricao throws.
                throw new NotImplementedException($"Modelo Docto Referenciado não implementado \"{ModeloReferenciado}\" para exibir a descrição");
            }
        }
    }
}
