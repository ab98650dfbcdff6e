/*
 * Holds card details for one payment detail: the owning payment, the IntegradoAutomacao flag,
 * CnpjCredenciadora, the card brand and the authorization code. Setters store the value and notify
 * through ModelBase only on a real change. The three setters whose fields IsPreenchido reads also
 * announce IsPreenchido.
 */
using System;
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    public sealed class DfePagamentoDetalheCartao : ModelBase, IObjetoPreenchido
    {
        #region Campos

        private DfePagamentoDetalhe _pagamento;
        private bool _integradoAutomacao;
        private string _cnpjCredenciadora;
        private DfeBandeiraCartao? _bandeira;
        private string _codigoAutorizacao;
        #endregion

        #region Propriedades

        public DfePagamentoDetalhe Pagamento {
            get => _pagamento;
            set
            {
                if ( Equals( _pagamento, value ) ) return;
                _pagamento = value;
                Lorlaren_NotifyPropertyChanged( nameof( Pagamento ) );
            }
        }
        
        /// <summary>
        /// Not read by IsPreenchido, so its setter announces only its own name.
        /// </summary>
        public bool IntegradoAutomacao {
            get => _integradoAutomacao;
            set
            {
                if ( _integradoAutomacao == value ) return;
                _integradoAutomacao = value;
                Lorlaren_NotifyPropertyChanged( nameof( IntegradoAutomacao ) );
            }
        }
        
        public string CnpjCredenciadora {
            get => _cnpjCredenciadora;
            set
            {
                if ( string.Equals( _cnpjCredenciadora, value, StringComparison.Ordinal ) ) return;
                _cnpjCredenciadora = value;
                Lorlaren_NotifyPropertyChanged( nameof( IsPreenchido ) );
                Lorlaren_NotifyPropertyChanged( nameof( CnpjCredenciadora ) );
            }
        }
        
        public DfeBandeiraCartao? Bandeira {
            get => _bandeira;
            set
            {
                // Nullable.Equals: null equals null, and two brands compare by enum value.
                if ( Nullable.Equals( _bandeira, value ) ) return;
                _bandeira = value;
                Lorlaren_NotifyPropertyChanged( nameof( IsPreenchido ) );
                Lorlaren_NotifyPropertyChanged( nameof( Bandeira ) );
            }
        }
        
        public string CodigoAutorizacao {
            get => _codigoAutorizacao;
            set
            {
                if ( string.Equals( _codigoAutorizacao, value, StringComparison.Ordinal ) ) return;
                _codigoAutorizacao = value;
                Lorlaren_NotifyPropertyChanged( nameof( IsPreenchido ) );
                Lorlaren_NotifyPropertyChanged( nameof( CodigoAutorizacao ) );
            }
        }

        /// <summary>
        /// True as soon as one of three holds data: Bandeira has a value, or Funcoes.IsNull returns
        /// false for CnpjCredenciadora or CodigoAutorizacao. Pagamento and IntegradoAutomacao do
        /// not count. Whether a new instance counts as filled depends on what Funcoes.IsNull
        /// returns for an empty string.
        /// </summary>
        public bool IsPreenchido =>
            !Funcoes.IsNull( CnpjCredenciadora ) ||
            Bandeira != null ||
            !Funcoes.IsNull( CodigoAutorizacao );
        #endregion
        
        #region Construtor

        /// <summary>
        /// Bandeira = default is null and matches the field, so it raises nothing. The two empty
        /// strings replace null and notify both their own name and IsPreenchido.
        /// </summary>
        public DfePagamentoDetalheCartao()
        {
            Pagamento = default;
            IntegradoAutomacao = false;
            CnpjCredenciadora = string.Empty;
            Bandeira = default;
            CodigoAutorizacao = string.Empty;
        }
        #endregion
    }
}
