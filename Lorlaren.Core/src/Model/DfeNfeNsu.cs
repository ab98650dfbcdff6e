/*
 * Records one NSU entry for a company. It holds the query time, whether the entry refers to an
 * NF-e, the issuer's data, the NF-e's key, number, issue time, value and status, a manual ignore
 * flag, and lists of related events and XMLs. Each settable property stores its value and raises a
 * notification through ModelBase only when the value actually changes. NfeSerie has no field of
 * its own and is recomputed from NfeChave on every read.
 */
using System;
using System.Collections.Generic;
using static Lorlaren.Core.Model.DfeNsuSituacao;
using static Lorlaren.Tools.Funcoes;


namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Nullable NF-e fields use null for "not known". In their setters, null and 0 or null and an
    /// empty value compare as different.
    /// </summary>
    public sealed class DfeNfeNsu : ModelBase
    {
        #region Campos

        /// <summary>
        /// Starts at 0; the constructor's Id = 0 matches the field default and raises no
        /// notification.
        /// </summary>
        private long _id;
        private int _idEmpresa;
        private long _nsu;
        private DateTimeOffset _dataHoraConsulta;
        private bool _isNfe;
        private string _descricao;
        private string _emitenteCnpj;
        private string _emienteRazaoSocial;
        private string _nfeChave;
        /// <summary>
        /// Lifted == in the setter: two nulls are equal, while null against 0 differs and notifies.
        /// </summary>
        private long? _nfeNumero;
        private DateTimeOffset? _nfeEmissao;
        private decimal? _nfeValor;
        private DfeNsuSituacao? _nfeSituacao;
        private bool _isIgnorado;
        /// <summary>
        /// Both lists are compared by reference in their setters. Adding or removing items in the
        /// held list raises nothing; only assigning a different list instance notifies.
        /// </summary>
        private List<DfeEvento> _eventos;
        private List<DfeXml> _xmls;
        #endregion

        #region Propriedades
        
        /// <summary>
        /// Id do registro na base de dados
        /// </summary>
        public long Id {
            get => _id;
            set
            {
                if ( _id == value ) return;
                _id = value;
                Lorlaren_NotifyPropertyChanged( nameof( Id ) );
            }
        }
        
        /// <summary>
        /// Filtro: Id da empresa ao qual pertence o NSU
        /// </summary>
        public int IdEmpresa { 
            get => _idEmpresa;
            set
            {
                if ( _idEmpresa == value ) return;
                _idEmpresa = value;
                Lorlaren_NotifyPropertyChanged( nameof( IdEmpresa ) );
            }
        }
        
        /// <summary>
        /// Número sequencial único
        /// </summary>
        public long Nsu {
            get => _nsu;
            set
            {
                if ( _nsu == value ) return;
                _nsu = value;
                Lorlaren_NotifyPropertyChanged( nameof( Nsu ) );
            }
        }
        
        /// <summary>
        /// Data e hora da consulta
        /// </summary>
        public DateTimeOffset DataHoraConsulta {
            get => _dataHoraConsulta;
            set
            {
                // DateTimeOffset.Equals compares the UTC instant. The same moment with a different
                // offset counts as unchanged, so the setter returns early and keeps the old
                // offset.
                if ( DateTimeOffset.Equals( _dataHoraConsulta, value ) ) return;
                _dataHoraConsulta = value;
                Lorlaren_NotifyPropertyChanged( nameof( DataHoraConsulta ) );
            }
        }
        
        /// <summary>
        /// Indica se o NSU é de uma NF-e
        /// </summary>
        public bool IsNfe {
            get => _isNfe;
            set
            {
                if ( _isNfe == value ) return;
                _isNfe = value;
                Lorlaren_NotifyPropertyChanged( nameof( IsNfe ) );
            }
        }
        
        /// <summary>
        /// Descrição
        /// </summary>
        public string Descricao {
            get => _descricao;
            set
            {
                if ( string.Equals( _descricao, value, StringComparison.Ordinal ) ) return;
                _descricao = value;
                Lorlaren_NotifyPropertyChanged( nameof( Descricao ) );
            }
        }

        /// <summary>
        /// CPF/CNPJ do emitente
        /// </summary>
        public string EmitenteCnpj {
            get => _emitenteCnpj;
            set
            {
                if ( string.Equals( _emitenteCnpj, value, StringComparison.Ordinal ) ) return;
                _emitenteCnpj = value;
                Lorlaren_NotifyPropertyChanged( nameof( EmitenteCnpj ) );
            }
        }
        
        /// <summary>
        /// Razão social ou nome do emitente
        /// </summary>
        public string EmienteRazaoSocial {
            get => _emienteRazaoSocial;
            set
            {
                if ( string.Equals( _emienteRazaoSocial, value, StringComparison.Ordinal ) ) return;
                _emienteRazaoSocial = value;
                Lorlaren_NotifyPropertyChanged( nameof( EmienteRazaoSocial ) );
            }
        }
        
        /// <summary>
        /// Chave de acesso da NF-e
        /// </summary>
        public string NfeChave {
            get => _nfeChave;
            set
            {
                if ( string.Equals( _nfeChave, value, StringComparison.Ordinal ) ) return;
                _nfeChave = value;
                // NfeSerie is derived from this key and has no setter, so its notification must be
                // raised here. It fires after the field already holds the new key.
                Lorlaren_NotifyPropertyChanged( nameof( NfeSerie ) );
                Lorlaren_NotifyPropertyChanged( nameof( NfeChave ) );
            }
        }
        
        /// <summary>
        /// Número da NF-e
        /// </summary>
        public long? NfeNumero {
            get => _nfeNumero;
            set
            {
                if ( _nfeNumero == value ) return;
                _nfeNumero = value;
                Lorlaren_NotifyPropertyChanged( nameof( NfeNumero ) );
            }
        }
        
        /// <summary>
        /// Data e hora de emissão da NF-e
        /// </summary>
        public DateTimeOffset? NfeEmissao {
            get => _nfeEmissao;
            set
            {
                // Nullable.Equals treats two nulls as equal; otherwise it compares instants the
                // same way as DataHoraConsulta's setter.
                if ( Nullable.Equals( _nfeEmissao, value ) ) return;
                _nfeEmissao = value;
                Lorlaren_NotifyPropertyChanged( nameof( NfeEmissao ) );
            }
        }

        /// <summary>
        /// Valor da NF-e
        /// </summary>
        public decimal? NfeValor {
            get => _nfeValor;
            set
            {
                if ( _nfeValor == value ) return;
                _nfeValor = value;
                Lorlaren_NotifyPropertyChanged( nameof( NfeValor ) );
            }
        }
        
        /// <summary>
        /// Situação na SEFAZ da NF-e
        /// </summary>
        public DfeNsuSituacao? NfeSituacao {
            get => _nfeSituacao;
            set
            {
                // Two nulls are equal, and two statuses compare by enum value.
                if ( Nullable.Equals( _nfeSituacao, value ) ) return;
                _nfeSituacao = value;
                Lorlaren_NotifyPropertyChanged( nameof( NfeSituacao ) );
            }
        }
        
        /// <summary>
        /// Indica que esse NSU foi ignorado manualmente
        /// </summary>
        public bool IsIgnorado {
            get => _isIgnorado;
            set
            {
                if ( _isIgnorado == value ) return;
                _isIgnorado = value;
                Lorlaren_NotifyPropertyChanged( nameof( IsIgnorado ) );
            }
        }
        
        /// <summary>
        /// Eventos da NFE
        /// </summary>
        public List<DfeEvento> Eventos {
            get => _eventos;
            set
            {
                // Reference comparison: a new list with identical contents still counts as a
                // change and notifies.
                if ( Equals( _eventos, value ) ) return;
                _eventos = value;
                Lorlaren_NotifyPropertyChanged( nameof( Eventos ) );
            }
        }
        
        /// <summary>
        /// XMLs desta NF-e
        /// </summary>
        public List<DfeXml> Xmls {
            get => _xmls;
            set
            {
                if ( Equals( _xmls, value ) ) return;
                _xmls = value;
                Lorlaren_NotifyPropertyChanged( nameof( Xmls ) );
            }
        }

        /// <summary>
        /// Série da NF-e, extraída da chave de acesso
        /// </summary>
        public int? NfeSerie {
            get
            {
                // Only a 44-character key is read. Indexes 22 to 24 hold the series in the NF-e
                // access key layout, after 2 state, 4 year-month, 14 CNPJ and 2 model characters.
                // Those three characters go to Funcoes.StrToIntNull, whose result is returned. A
                // null key, or a key of any other length such as 43, yields null without calling
                // it.
                return NfeChave?.Length == 44
                           ? Lorlaren.Tools.Funcoes.StrToIntNull(NfeChave.Substring(22, 3))
                           : null;
            }
        }
        #endregion
        
        #region Construtor

        public DfeNfeNsu()
        {
            Id = 0;
            IdEmpresa = 0;
            Nsu = 0;
            // DateTime.Now converts implicitly to DateTimeOffset using the local offset, so a new
            // record is stamped with the local construction time.
            DataHoraConsulta = DateTime.Now;
            IsNfe = false;
            Descricao = string.Empty;
            // Assigning null to fields that already hold null raises no notification. Descricao =
            // string.Empty, above, does notify because it replaces null.
            EmitenteCnpj = null;
            EmienteRazaoSocial = null;
            NfeChave = null;
            NfeNumero = null;
            NfeEmissao = null;
            NfeValor = null;
            NfeSituacao = null;
            IsIgnorado = false;
            // Each instance gets its own empty lists, so records built here never share entries.
            Eventos = new List<DfeEvento>();
            Xmls = new List<DfeXml>();
        }

        #endregion
    }
}
