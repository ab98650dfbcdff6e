/*
 * Holds one line of a supplier's inbound fiscal document as a bindable model, keeping the quantity
 * both in the note's own unit and in the system unit, plus how much of it other returns have
 * already used. Each setter stores a value only when it differs from the current one and then
 * passes property names to Lorlaren_NotifyPropertyChanged. Saldo and HasSaldo have no fields and
 * are recomputed on every read from Quantidade and QuantidadeDevolvida, so the setters of those
 * two inputs also pass the names of the computed properties. IsSelecionadoProxy is a plain flag
 * with no effect on the other values.
 */
using System;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Representa um item de nota fiscal de entrada (DFE) de um Fornecedor
    /// em um Pedido de Compra, quer para efetuar troca, quer para para abatimento.
    /// <para>Usado na tela "DevolucaoFornecedorEditar"</para>
    /// </summary>
    public sealed class DevolucaoFornecedorEntrada : ModelBase
    {
        /// <summary>
        /// Backing fields. In the shown code they are only written through their properties,
        /// including from the constructor, so the change check and the notification always run.
        /// </summary>
        private long _IdDfe;
        private int _IdEmpresa;
        private long _IdDfeItem;
        private string _ChaveAcesso;
        private int _Serie;
        private long _Numero;
        private DateTimeOffset _DataEmissao;
        /// <summary>
        /// Reference-typed fields. The constructor fills both with new instances, so they are not
        /// null after construction.
        /// </summary>
        private Pessoa _Emitente;
        private Produto _Produto;
        private int _NumeroItem;
        private string _UnidadeMedidaNota;
        /// <summary>
        /// Two quantities are kept. _QuantidadeNota is in the note's unit of measure and
        /// _Quantidade is in the system unit, and only _Quantidade feeds Saldo.
        /// </summary>
        private decimal _QuantidadeNota;
        private decimal _Quantidade;
        private decimal _ValorUnitario;
        private decimal _QuantidadeDevolvida;
        private bool _IsSelecionadoProxy;

        public long IdDfe
        {
            get
            {
                return _IdDfe;
            }
            set
            {
                // The early return means assigning the value already held raises no notification.
                if (_IdDfe == value) return;
                _IdDfe = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdDfe));
            }
        }
        public int IdEmpresa
        {
            get
            {
                return _IdEmpresa;
            }
            set
            {
                if (_IdEmpresa == value) return;
                _IdEmpresa = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdEmpresa));
            }
        }
        public long IdDfeItem
        {
            get
            {
                return _IdDfeItem;
            }
            set
            {
                if (_IdDfeItem == value) return;
                _IdDfeItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(IdDfeItem));
            }
        }
        public string ChaveAcesso
        {
            get
            {
                return _ChaveAcesso;
            }
            set
            {
                // The string == operator compares contents, so assigning equal text is ignored.
                // Null and string.Empty count as different values.
                if (_ChaveAcesso == value) return;
                _ChaveAcesso = value;
                Lorlaren_NotifyPropertyChanged(nameof(ChaveAcesso));
            }
        }
        public int Serie
        {
            get
            {
                return _Serie;
            }
            set
            {
                if (_Serie == value) return;
                _Serie = value;
                Lorlaren_NotifyPropertyChanged(nameof(Serie));
            }
        }
        public long Numero
        {
            get
            {
                return _Numero;
            }
            set
            {
                if (_Numero == value) return;
                _Numero = value;
                Lorlaren_NotifyPropertyChanged(nameof(Numero));
            }
        }
        /// <summary>
        /// Data de emissão da Nota
        /// </summary>
        public DateTimeOffset DataEmissao
        {
            get
            {
                return _DataEmissao;
            }
            set
            {
                // The DateTimeOffset == operator compares the UTC instant. Two values for the same
                // moment with different offsets count as equal, so the new offset is not stored.
                if (_DataEmissao == value) return;
                _DataEmissao = value;
                Lorlaren_NotifyPropertyChanged(nameof(DataEmissao));
            }
        }
        /// <summary>
        /// Emitente da nota
        /// </summary>
        public Pessoa Emitente
        {
            get
            {
                return _Emitente;
            }
            set
            {
                // The static object.Equals returns true when both are null and false when only one
                // is null. Otherwise it calls the instance Equals, which is reference equality
                // unless Pessoa overrides it.
                if (Equals(_Emitente, value)) return;
                _Emitente = value;
                Lorlaren_NotifyPropertyChanged(nameof(Emitente));
            }
        }
        public Produto Produto
        {
            get
            {
                return _Produto;
            }
            set
            {
                if (Equals(_Produto, value)) return;
                _Produto = value;
                Lorlaren_NotifyPropertyChanged(nameof(Produto));
            }
        }
        public int NumeroItem
        {
            get
            {
                return _NumeroItem;
            }
            set
            {
                if (_NumeroItem == value) return;
                _NumeroItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroItem));
            }
        }
        /// <summary>
        /// Unidade de medida na nota
        /// </summary>
        public string UnidadeMedidaNota
        {
            get
            {
                return _UnidadeMedidaNota;
            }
            set
            {
                if (_UnidadeMedidaNota == value) return;
                _UnidadeMedidaNota = value;
                Lorlaren_NotifyPropertyChanged(nameof(UnidadeMedidaNota));
            }
        }
        /// <summary>
        /// Quantidade na unidade de medida informada na Nota
        /// </summary>
        public decimal QuantidadeNota
        {
            get
            {
                return _QuantidadeNota;
            }
            set
            {
                if (_QuantidadeNota == value) return;
                _QuantidadeNota = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeNota));
            }
        }
        /// <summary>
        /// Quantidade do produto na UM do sistema
        /// </summary>
        public decimal Quantidade
        {
            get
            {
                return _Quantidade;
            }
            set
            {
                if (_Quantidade == value) return;
                _Quantidade = value;
                // Saldo and HasSaldo are derived from this value and have no setters of their own,
                // so their names are passed here too. Without that, a listener would keep the old
                // balance.
                Lorlaren_NotifyPropertyChanged(nameof(Saldo));
                Lorlaren_NotifyPropertyChanged(nameof(HasSaldo));
                Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }
        /// <summary>
        /// Valor unitário do item na Nota
        /// </summary>
        public decimal ValorUnitario
        {
            get
            {
                return _ValorUnitario;
            }
            set
            {
                if (_ValorUnitario == value) return;
                _ValorUnitario = value;
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario));
            }
        }
        /// <summary>
        /// Quantidade total deste item de nota de entrada utilizado em outras devoluções.
        /// </summary>
        public decimal QuantidadeDevolvida
        {
            get
            {
                return _QuantidadeDevolvida;
            }
            set
            {
                if (_QuantidadeDevolvida == value) return;
                _QuantidadeDevolvida = value;
                // Example: Quantidade 10 with QuantidadeDevolvida 4 gives Saldo 6 and HasSaldo
                // true. Setting QuantidadeDevolvida to 10 gives Saldo 0 and HasSaldo false.
                // Nothing stops a value above 10, which makes Saldo negative.
                Lorlaren_NotifyPropertyChanged(nameof(Saldo));
                Lorlaren_NotifyPropertyChanged(nameof(HasSaldo));
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeDevolvida));
            }
        }
        /// <summary>
        /// Saldo de <see cref="Quantidade"/>. O saldo representa o quanto ainda pode ser devolvido
        /// </summary>
        public decimal Saldo => Quantidade - QuantidadeDevolvida;
        /// <summary>
        /// <c>true</c> se <see cref="Saldo"/> > 0
        /// </summary>
        public bool HasSaldo => Saldo > 0;
        /// <summary>
        /// Indica que o item foi selecionado pelo usuário
        /// </summary>
        public bool IsSelecionadoProxy
        {
            get
            {
                return _IsSelecionadoProxy;
            }
            set
            {
                if (_IsSelecionadoProxy == value) return;
                // Only its own name is passed, because no computed property depends on the
                // selection flag.
                _IsSelecionadoProxy = value;
                Lorlaren_NotifyPropertyChanged(nameof(IsSelecionadoProxy));
            }
        }

        /// <summary>
        /// Every property is assigned through its setter. The zeros and false equal the field
        /// defaults, so they hit the early return and raise nothing. ChaveAcesso,
        /// UnidadeMedidaNota, DataEmissao, Emitente and Produto differ from their null or default
        /// fields, so those assignments do raise notifications.
        /// </summary>
        public DevolucaoFornecedorEntrada()
        {
            IdDfe = 0;
            IdEmpresa = 0;
            IdDfeItem = 0;
            ChaveAcesso = string.Empty;
            Serie = 0;
            Numero = 0;
            // DateTime.Today converts implicitly to DateTimeOffset using the local time zone
            // offset, so the default is local midnight of the current day.
            DataEmissao = DateTime.Today;
            // Fresh empty instances ensure that code reading members of Emitente or Produto right
            // after construction does not meet null.
            Emitente = new Pessoa();
            Produto = new Produto();
            IsSelecionadoProxy = false;
            NumeroItem = 0;
            UnidadeMedidaNota = string.Empty;
            QuantidadeNota = 0;
            Quantidade = 0;
            ValorUnitario = 0;
            QuantidadeDevolvida = 0;
        }
    }
}
