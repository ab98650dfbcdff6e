/*
 * Holds the data of a new vehicle attached to a fiscal document item, as a model that reports its
 * own changes. Each property keeps a private backing field. Through ModelBase's
 * Lorlaren_NotifyPropertyChanged, a property announces its name only when the assigned value
 * differs from the stored one. The parameterless constructor gives every property a starting
 * value, and the second constructor copies each property from another instance through the same
 * setters. No setter validates, converts or cross-checks values, so codes, measures and years are
 * kept exactly as assigned.
 */
using System;
using Lorlaren.Tools;
using static Lorlaren.Core.Model.DfeCondicaoVeiculo;
using static Lorlaren.Core.Model.DfeCondicaoVin;
using static Lorlaren.Core.Model.DfeVeiculoTipoRestricao;
using static Lorlaren.Core.Model.DfeVeiculoTipoOperacao;


namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Every setter follows the same order: compare, store, then notify. A handler reading the
    /// property during the notification therefore already sees the new value. Skipping the compare
    /// step would raise notifications even for identical values.
    /// </summary>
    public sealed class DfeItemVeiculoNovo : ModelBase
    {
        #region Campos

        /// <summary>
        /// Compared with static object.Equals in its setter. That means same reference or both null
        /// count as equal, one null does not, and otherwise the outcome rests on DfeItem's own
        /// Equals.
        /// </summary>
        private DfeItem _dfeItem;
        /// <summary>
        /// Enum fields like this one, _condicaoVin, _condicaoVeiculo and _tipoRestricao use plain
        /// == in their setters, so they compare by underlying value.
        /// </summary>
        private DfeVeiculoTipoOperacao _tipoOperacao;
        /// <summary>
        /// String fields compare ordinally in their setters. "abc" replacing "ABC" notifies, and so
        /// does string.Empty replacing null, because ordinal comparison treats them as different.
        /// </summary>
        private string _chassi;
        private string _codigoCor;
        private string _descricaoCor;
        /// <summary>
        /// This field, _cilidradas, _cmt and _distanciaEixos hold text rather than numbers. The
        /// comma-decimal defaults set in the constructor are therefore stored as written and never
        /// parsed in this class.
        /// </summary>
        private string _potenciaMotorCv;
        private string _cilidradas;
        /// <summary>
        /// The two weights are decimals with no range check; zero and negative values are accepted
        /// by their setters.
        /// </summary>
        private decimal _pesoBruto;
        private decimal _pesoLiquido;
        private string _numeroSerie;
        private string _tipoCombusivel;
        private string _numeroMotor;
        private string _cmt;
        private string _distanciaEixos;
        /// <summary>
        /// The model year and manufacture year are independent ints. No setter checks their range
        /// or whether one comes before the other.
        /// </summary>
        private int _anoModelo;
        private int _anoFabricacao;
        private string _tipoPintura;
        private string _tipoVeiculo;
        private string _especieVeiculo;
        private DfeCondicaoVin _condicaoVin;
        private DfeCondicaoVeiculo _condicaoVeiculo;
        private string _codigoMarcaModelo;
        private string _codigoCorDenatram;
        /// <summary>
        /// Plain int with no lower bound enforced here; a setter call with 0 or a negative value is
        /// stored and notified like any other.
        /// </summary>
        private int _capacidadeLotacao;
        private DfeVeiculoTipoRestricao _tipoRestricao;
        #endregion

        #region Propriedades

        /// <summary>
        /// Item do documento fiscal eletrônico ao qual esse veículo novo (0km) pertence
        /// </summary>
        public DfeItem DfeItem {
            get => _dfeItem;
            set
            {
                if ( Equals( _dfeItem, value ) ) return;
                _dfeItem = value;
                Lorlaren_NotifyPropertyChanged( nameof( DfeItem ) );
            }
        }
        
        /// <summary>
        /// Tipo de operação
        /// </summary>
        public DfeVeiculoTipoOperacao TipoOperacao {
            get => _tipoOperacao;
            set
            {
                // Enum equality is by underlying value, so assigning the same member again returns
                // early without a notification.
                if ( _tipoOperacao == value ) return;
                _tipoOperacao = value;
                Lorlaren_NotifyPropertyChanged( nameof( TipoOperacao ) );
            }
        }
        
        /// <summary>
        /// Chassi do veículo
        /// </summary>
        public string Chassi {
            get => _chassi;
            set
            {
                // Ordinal comparison is case- and culture-sensitive per character. A chassis
                // re-entered in lower case is a change, and the notification fires.
                if ( string.Equals( _chassi, value, StringComparison.Ordinal ) ) return;
                _chassi = value;
                Lorlaren_NotifyPropertyChanged( nameof( Chassi ) );
            }
        }
        
        /// <summary>
        /// Código da cor
        /// </summary>
        public string CodigoCor {
            get => _codigoCor;
            set
            {
                if ( string.Equals( _codigoCor, value, StringComparison.Ordinal ) ) return;
                _codigoCor = value;
                Lorlaren_NotifyPropertyChanged( nameof( CodigoCor ) );
            }
        }
        
        /// <summary>
        /// Descrição de cada cor
        /// </summary>
        public string DescricaoCor {
            get => _descricaoCor;
            set
            {
                if ( string.Equals( _descricaoCor, value, StringComparison.Ordinal ) ) return;
                _descricaoCor = value;
                Lorlaren_NotifyPropertyChanged( nameof( DescricaoCor ) );
            }
        }
        
        /// <summary>
        /// Potência motor em CV (potência-hora)
        /// </summary>
        public string PotenciaMotorCv {
            get => _potenciaMotorCv;
            set
            {
                if ( string.Equals( _potenciaMotorCv, value, StringComparison.Ordinal ) ) return;
                _potenciaMotorCv = value;
                Lorlaren_NotifyPropertyChanged( nameof( PotenciaMotorCv ) );
            }
        }
        
        /// <summary>
        /// Cilidradas
        /// </summary>
        public string Cilidradas {
            get => _cilidradas;
            set
            {
                if ( string.Equals( _cilidradas, value, StringComparison.Ordinal ) ) return;
                _cilidradas = value;
                Lorlaren_NotifyPropertyChanged( nameof( Cilidradas ) );
            }
        }
        
        /// <summary>
        /// Peso bruto total
        /// </summary>
        public decimal PesoBruto {
            get => _pesoBruto;
            set
            {
                // Decimal equality ignores trailing zeros. Assigning 1.50M over 1.5M is seen as no
                // change, so the stored value keeps its earlier scale.
                if ( _pesoBruto == value ) return;
                _pesoBruto = value;
                Lorlaren_NotifyPropertyChanged( nameof( PesoBruto ) );
            }
        }
        
        /// <summary>
        /// Peso líquido
        /// </summary>
        public decimal PesoLiquido {
            get => _pesoLiquido;
            set
            {
                // The same decimal rule applies: 2.0M over 2M returns early.
                if ( _pesoLiquido == value ) return;
                _pesoLiquido = value;
                Lorlaren_NotifyPropertyChanged( nameof( PesoLiquido ) );
            }
        }
        
        /// <summary>
        /// Número de série
        /// </summary>
        public string NumeroSerie {
            get => _numeroSerie;
            set
            {
                if ( string.Equals( _numeroSerie, value, StringComparison.Ordinal ) ) return;
                _numeroSerie = value;
                Lorlaren_NotifyPropertyChanged( nameof( NumeroSerie ) );
            }
        }
        
        /// <summary>
        /// Tipo do combustível
        /// </summary>
        public string TipoCombusivel {
            get => _tipoCombusivel;
            set
            {
                if ( string.Equals( _tipoCombusivel, value, StringComparison.Ordinal ) ) return;
                _tipoCombusivel = value;
                Lorlaren_NotifyPropertyChanged( nameof( TipoCombusivel ) );
            }
        }
        
        /// <summary>
        /// Número do Motor
        /// </summary>
        public string NumeroMotor {
            get => _numeroMotor;
            set
            {
                if ( string.Equals( _numeroMotor, value, StringComparison.Ordinal ) ) return;
                _numeroMotor = value;
                Lorlaren_NotifyPropertyChanged( nameof( NumeroMotor ) );
            }
        }
        
        /// <summary>
        /// CMT - capacidade máxima de tração
        /// </summary>
        public string Cmt {
            get => _cmt;
            set
            {
                if ( string.Equals( _cmt, value, StringComparison.Ordinal ) ) return;
                _cmt = value;
                Lorlaren_NotifyPropertyChanged( nameof( Cmt ) );
            }
        }
        
        /// <summary>
        /// Distancia entre eixos
        /// </summary>
        public string DistanciaEixos {
            get => _distanciaEixos;
            set
            {
                if ( string.Equals( _distanciaEixos, value, StringComparison.Ordinal ) ) return;
                _distanciaEixos = value;
                Lorlaren_NotifyPropertyChanged( nameof( DistanciaEixos ) );
            }
        }
        
        /// <summary>
        /// Ano de referência do modelo
        /// </summary>
        public int AnoModelo {
            get => _anoModelo;
            set
            {
                // Int compare; the constructor's current-year default means a later assignment of
                // that same year raises nothing.
                if ( _anoModelo == value ) return;
                _anoModelo = value;
                Lorlaren_NotifyPropertyChanged( nameof( AnoModelo ) );
            }
        }
        
        /// <summary>
        /// Ano de fabricação
        /// </summary>
        public int AnoFabricacao {
            get => _anoFabricacao;
            set
            {
                if ( _anoFabricacao == value ) return;
                _anoFabricacao = value;
                Lorlaren_NotifyPropertyChanged( nameof( AnoFabricacao ) );
            }
        }
        
        /// <summary>
        /// Tipo da pintura
        /// </summary>
        public string TipoPintura {
            get => _tipoPintura;
            set
            {
                if ( string.Equals( _tipoPintura, value, StringComparison.Ordinal ) ) return;
                _tipoPintura = value;
                Lorlaren_NotifyPropertyChanged( nameof( TipoPintura ) );
            }
        }
        
        /// <summary>
        /// Tipo de Veículo
        /// </summary>
        public string TipoVeiculo {
            get => _tipoVeiculo;
            set
            {
                if ( string.Equals( _tipoVeiculo, value, StringComparison.Ordinal ) ) return;
                _tipoVeiculo = value;
                Lorlaren_NotifyPropertyChanged( nameof( TipoVeiculo ) );
            }
        }
        
        /// <summary>
        /// Espécie de Veículo
        /// </summary>
        public string EspecieVeiculo {
            get => _especieVeiculo;
            set
            {
                if ( string.Equals( _especieVeiculo, value, StringComparison.Ordinal ) ) return;
                _especieVeiculo = value;
                Lorlaren_NotifyPropertyChanged( nameof( EspecieVeiculo ) );
            }
        }
        
        /// <summary>
        /// Condição do VIN 
        /// </summary>
        public DfeCondicaoVin CondicaoVin {
            get => _condicaoVin;
            set
            {
                // Re-assigning the current member is a no-op, so bulk updates that set unchanged
                // values stay silent.
                if ( _condicaoVin == value ) return;
                _condicaoVin = value;
                Lorlaren_NotifyPropertyChanged( nameof( CondicaoVin ) );
            }
        }
        
        /// <summary>
        /// Condição do Veículo
        /// </summary>
        public DfeCondicaoVeiculo CondicaoVeiculo {
            get => _condicaoVeiculo;
            set
            {
                if ( _condicaoVeiculo == value ) return;
                _condicaoVeiculo = value;
                Lorlaren_NotifyPropertyChanged( nameof( CondicaoVeiculo ) );
            }
        }
        
        /// <summary>
        /// Código da marca/modelo da DENATRAN
        /// </summary>
        public string CodigoMarcaModelo {
            get => _codigoMarcaModelo;
            set
            {
                if ( string.Equals( _codigoMarcaModelo, value, StringComparison.Ordinal ) ) return;
                _codigoMarcaModelo = value;
                Lorlaren_NotifyPropertyChanged( nameof( CodigoMarcaModelo ) );
            }
        }
        
        /// <summary>
        /// Cor DENATRAN
        /// </summary>
        public string CodigoCorDenatram {
            get => _codigoCorDenatram;
            set
            {
                if ( string.Equals( _codigoCorDenatram, value, StringComparison.Ordinal ) ) return;
                _codigoCorDenatram = value;
                Lorlaren_NotifyPropertyChanged( nameof( CodigoCorDenatram ) );
            }
        }
        
        /// <summary>
        /// Capacidade máxima de lotação
        /// </summary>
        public int CapacidadeLotacao {
            get => _capacidadeLotacao;
            set
            {
                if ( _capacidadeLotacao == value ) return;
                _capacidadeLotacao = value;
                Lorlaren_NotifyPropertyChanged( nameof( CapacidadeLotacao ) );
            }
        }
        
        /// <summary>
        /// Tipo de restrição (alienação fiduciária, restrição judicial, outras)
        /// </summary>
        public DfeVeiculoTipoRestricao TipoRestricao {
            get => _tipoRestricao;
            set
            {
                // The same early return applies when Nenhuma, the constructor's default, is
                // assigned again.
                if ( _tipoRestricao == value ) return;
                _tipoRestricao = value;
                Lorlaren_NotifyPropertyChanged( nameof( TipoRestricao ) );
            }
        }
        #endregion
        
        #region Construtor

        /// <summary>
        /// Starting values for a new vehicle. Each one goes through its setter, so a notification
        /// fires only where the value differs from the field's default. Chassi = string.Empty
        /// replaces null and notifies, while PesoBruto = 0 and DfeItem = default match the defaults
        /// and stay silent.
        /// </summary>
        public DfeItemVeiculoNovo()
        {
            DfeItem = default;
            // VendaConcessionaria, Normal, Acabado and Nenhuma are members brought into scope by
            // the using static imports of the enum types at the top of the file.
            TipoOperacao = VendaConcessionaria;
            Chassi = string.Empty;
            CodigoCor = string.Empty;
            DescricaoCor = string.Empty;
            // These measure defaults are literal strings with a comma as decimal separator. They
            // are stored as text; nothing in this class derives or checks them.
            PotenciaMotorCv = "1,0";
            Cilidradas = "999";
            PesoBruto = 0;
            PesoLiquido = 0;
            NumeroSerie = string.Empty;
            // Fixed literal codes stored as text. They are only defaults and are replaced by any
            // later assignment through the setter.
            TipoCombusivel = "16";
            NumeroMotor = string.Empty;
            Cmt = "1,000";
            DistanciaEixos = "1,00";
            // Both years read the local clock's current calendar year at construction time.
            // Instances created in different years therefore start with different defaults.
            AnoModelo = DateTime.Today.Year;
            AnoFabricacao = DateTime.Today.Year;
            TipoPintura = "E";
            TipoVeiculo = "06";
            EspecieVeiculo = "1"; // 1 - Passageiro
            CondicaoVin = Normal;
            CondicaoVeiculo = Acabado;
            // The brand/model and colour codes start as fixed strings of digits, kept as strings
            // so their leading zeros survive.
            CodigoMarcaModelo = "000000";
            CodigoCorDenatram = "04";
            // The default seating capacity is 5, an int literal with no link to TipoVeiculo or
            // EspecieVeiculo in this code.
            CapacidadeLotacao = 5;
            TipoRestricao = Nenhuma;
        }
        
        /// <summary>
        /// Copy constructor. It reads every property of veiculo and assigns it through this
        /// instance's setters, in the same order as the default constructor. A null veiculo throws
        /// NullReferenceException on the first read.
        /// </summary>
        public DfeItemVeiculoNovo( DfeItemVeiculoNovo veiculo )
        {
            // The item is assigned directly, with no clone step in this class.
            DfeItem = veiculo.DfeItem;
            TipoOperacao = veiculo.TipoOperacao;
            // Strings are immutable, so sharing them between the two instances lets neither change
            // the other's value.
            Chassi = veiculo.Chassi;
            CodigoCor = veiculo.CodigoCor;
            DescricaoCor = veiculo.DescricaoCor;
            PotenciaMotorCv = veiculo.PotenciaMotorCv;
            Cilidradas = veiculo.Cilidradas;
            PesoBruto = veiculo.PesoBruto;
            PesoLiquido = veiculo.PesoLiquido;
            NumeroSerie = veiculo.NumeroSerie;
            TipoCombusivel = veiculo.TipoCombusivel;
            NumeroMotor = veiculo.NumeroMotor;
            Cmt = veiculo.Cmt;
            DistanciaEixos = veiculo.DistanciaEixos;
            // The years are copied, not re-read from the clock, so the copy keeps the source's
            // years even across a year change.
            AnoModelo = veiculo.AnoModelo;
            AnoFabricacao = veiculo.AnoFabricacao;
            TipoPintura = veiculo.TipoPintura;
            TipoVeiculo = veiculo.TipoVeiculo;
            EspecieVeiculo = veiculo.EspecieVeiculo;
            CondicaoVin = veiculo.CondicaoVin;
            CondicaoVeiculo = veiculo.CondicaoVeiculo;
            CodigoMarcaModelo = veiculo.CodigoMarcaModelo;
            CodigoCorDenatram = veiculo.CodigoCorDenatram;
            CapacidadeLotacao = veiculo.CapacidadeLotacao;
            // The last field copied; any new property added to the class needs a matching line
            // here and in the default constructor, or the copy silently keeps the field default.
            TipoRestricao = veiculo.TipoRestricao;
        }
        #endregion
    }
}
