/*
 * Holds one flat row of color data made only of strings, decimals and an enum: collection and
 * color codes, color name, a warning message, and product, base and packaging names. It also holds
 * a capacity, a colorant code with its amount both as ounce text (Oncas) and as millilitres (Mls),
 * and the paint brand. Each string setter compares ordinally, so a change of letter case alone
 * counts as a change and raises Lorlaren_NotifyPropertyChanged. None of these setters checks the
 * sizes named in the comments; any length is stored as given. The constructor makes every string
 * empty and sets the brand to MarcaTinta.SherwinWilliams.
 */
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Unlike SherwinWilliamsFormula, this references no other model: product, base and colorant
    /// are kept as text, not as Produto objects.
    /// </summary>
    public sealed class SherwinWilliams : ModelBase
    {
        /// <summary>
        /// (TAM: 10) Cod Colecao
        /// </summary>
        public string Colecao 
        {
            get => _colecao;
            set
            {
                if (string.Equals(_colecao, value, StringComparison.Ordinal))
                    return;
                _colecao = value;

                Lorlaren_NotifyPropertyChanged(nameof(Colecao));
            }
        }

        /// <summary>
        /// (TAM: 10) Cod Cor
        /// </summary>
        public string CodCor 
        {
            get => _codCor;
            set
            {
                if (string.Equals(_codCor, value, StringComparison.Ordinal))
                    return;
                _codCor = value;

                Lorlaren_NotifyPropertyChanged(nameof(CodCor));
            }
        }

        /// <summary>
        /// (TAM: 50) Nome Cor
        /// </summary>
        public string NomeCor
        {
            get => _nomeCor;
            set
            {
                if (string.Equals(_nomeCor, value, StringComparison.Ordinal))
                    return;
                _nomeCor = value;

                Lorlaren_NotifyPropertyChanged(nameof(NomeCor));
            }
        }

        /// <summary>
        /// (TAM: 250) Mensagem Aviso
        /// </summary>
        public string MsgAviso
        {
            get => _msgAviso;
            set
            {
                if (string.Equals(_msgAviso, value, StringComparison.Ordinal))
                    return;
                _msgAviso = value;

                Lorlaren_NotifyPropertyChanged(nameof(MsgAviso));
            }
        }

        /// <summary>
        /// (TAM: 50) Produto
        /// </summary>
        public string Produto
        {
            get => _produto;
            set
            {
                if (string.Equals(_produto, value, StringComparison.Ordinal))
                    return;
                _produto = value;

                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }

        /// <summary>
        /// (TAM: 10) Base
        /// </summary>
        public string Base
        {
            get => _base;
            set
            {
                if (string.Equals(_base, value, StringComparison.Ordinal))
                    return;
                _base = value;

                Lorlaren_NotifyPropertyChanged(nameof(Base));
            }
        }

        /// <summary>
        /// (TAM: 10) Embalagem
        /// </summary>
        public string Embalagem
        {
            get => _embalagem;
            set
            {
                if (string.Equals(_embalagem, value, StringComparison.Ordinal))
                    return;
                _embalagem = value;

                Lorlaren_NotifyPropertyChanged(nameof(Embalagem));
            }
        }

        /// <summary>
        /// Capacidade
        /// </summary>
        public decimal Capacidade
        {
            get => _capacidade;
            set
            {
                if (decimal.Equals(_capacidade, value))
                    return;
                _capacidade = value;

                Lorlaren_NotifyPropertyChanged(nameof(Capacidade));
            }
        }

        /// <summary>
        /// (TAM: 15) Cod Corante
        /// </summary>
        public string Corante
        {
            get => _corante;
            set
            {
                if (string.Equals(_corante, value, StringComparison.Ordinal))
                    return;
                _corante = value;

                Lorlaren_NotifyPropertyChanged(nameof(Corante));
            }
        }

        /// <summary>
        /// (TAM: 50) Oncas
        /// </summary>
        public string Oncas
        {
            get => _onacas;
            set
            {
                if (string.Equals(_onacas, value, StringComparison.Ordinal))
                    return;
                _onacas = value;

                Lorlaren_NotifyPropertyChanged(nameof(Oncas));
            }
        }

        /// <summary>
        /// Qtd em mililitros
        /// </summary>
        public decimal Mls
        {
            get => _mls;
            set
            {
                // decimal.Equals compares numeric value, so 1.0 and 1.00 are equal and a change of
                // scale alone raises no notification.
                if (decimal.Equals(_mls, value))
                    return;
                _mls = value;

                Lorlaren_NotifyPropertyChanged(nameof(Mls));
            }
        }

        /// <summary>
        /// Marca
        /// </summary>
        public MarcaTinta MarcaTinta
        {
            get => _marcaTinta;
            set
            {
                // The brand is compared with == as an enum value.
                if (_marcaTinta == value)
                    return;
                _marcaTinta = value;

                Lorlaren_NotifyPropertyChanged(nameof(MarcaTinta));
            }
        }

        #region Initializers

        /// <summary>
        /// Each string goes from null to empty and raises one notification. Capacidade and Mls are
        /// set to 0, the field default, so their setters return early.
        /// </summary>
        public SherwinWilliams()
        {
            Colecao = string.Empty;
            CodCor = string.Empty;
            NomeCor = string.Empty;
            MsgAviso = string.Empty;
            Produto = string.Empty;
            Base = string.Empty;
            Embalagem = string.Empty;
            Capacidade = 0.0m;
            Corante = string.Empty;
            Oncas = string.Empty;
            Mls = 0.0m;
            // Every new row starts with this brand; MarcaTinta has to be set afterwards for any
            // other brand.
            MarcaTinta = MarcaTinta.SherwinWilliams;
        }

        #endregion

        #region Fields

        private string _colecao;
        private string _codCor;
        private string _nomeCor;
        private string _msgAviso;
        private string _produto;
        private string _base;
        private string _embalagem;
        private decimal _capacidade;
        private string _corante;
        /// <summary>
        /// _onacas is the backing field of Oncas and is read and written only through that
        /// property.
        /// </summary>
        private string _onacas;
        private decimal _mls;
        private MarcaTinta _marcaTinta;

        #endregion
    }
}
