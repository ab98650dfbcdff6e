/*
 * Models one line of a return of goods to a supplier. The line points at its parent return and its
 * product, and either at an inbound document line or, for exchanges, only at a 44-character access
 * key. Setters store only changed values and pass names to Lorlaren_NotifyPropertyChanged,
 * including the names of computed properties built from the changed field: Total from quantity and
 * unit value, IsTroca from Tipo, and the key-derived flag, series and number from ChaveAcesso. A
 * copy constructor duplicates another item property by property.
 */
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// Representa um item de devolução a fornecedor
    /// </summary>
    public sealed class DevolucaoFornecedorItem : ModelBase
    {
        private long _Id;
        private DevolucaoFornecedor _DevolucaoFornecedor;
        private Produto _Produto;
        /// <summary>
        /// May be null. The default constructor leaves it null.
        /// </summary>
        private DfeItem _DfeItemEntrada;
        private string _ChaveAcesso;
        private decimal _Quantidade;
        private decimal _ValorUnitario;
        private TipoItemDevolucaoFornecedor _Tipo;

        public long Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id == value) return;
                _Id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }
        public DevolucaoFornecedor DevolucaoFornecedor
        {
            get
            {
                return _DevolucaoFornecedor;
            }
            set
            {
                if (Equals(_DevolucaoFornecedor, value)) return;
                _DevolucaoFornecedor = value;
                Lorlaren_NotifyPropertyChanged(nameof(DevolucaoFornecedor));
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
        /// <summary>
        /// Item de Nota Fiscal de Entrada
        /// </summary>
        public DfeItem DfeItemEntrada
        {
            get
            {
                return _DfeItemEntrada;
            }
            set
            {
                if (Equals(_DfeItemEntrada, value)) return;
                _DfeItemEntrada = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeItemEntrada));
            }
        }
        /// <summary>
        /// Chave de acesso da Nota Fiscal de Entrada. Usado para o caso de Trocas (nota de entrada ainda não existe em forma de DFE)
        /// </summary>
        public string ChaveAcesso
        {
            get
            {
                return _ChaveAcesso;
            }
            set
            {
                if (_ChaveAcesso == value) return;
                _ChaveAcesso = value;
                // The three key-derived properties re-read ChaveAcesso on every get, so their
                // names are passed here so that listeners fetch them again after the key changes.
                Lorlaren_NotifyPropertyChanged(nameof(HasChaveAcesso));
                Lorlaren_NotifyPropertyChanged(nameof(NumeroNotaEntradaProxy));
                Lorlaren_NotifyPropertyChanged(nameof(SerieNotaEntradaProxy));
                Lorlaren_NotifyPropertyChanged(nameof(ChaveAcesso));
            }
        }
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
                // Total is Quantidade × ValorUnitario passed to Funcoes.Arredondar with 2 decimal
                // places. For example, 3 × 1.25 = 3.75.
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(Quantidade));
            }
        }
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
                Lorlaren_NotifyPropertyChanged(nameof(Total));
                Lorlaren_NotifyPropertyChanged(nameof(ValorUnitario));
            }
        }
        public TipoItemDevolucaoFornecedor Tipo
        {
            get
            {
                return _Tipo;
            }
            set
            {
                if (_Tipo == value) return;
                _Tipo = value;
                // IsTroca is true only for TrocaNovosProdutos. Any other Tipo, including the
                // constructor's DevolucaoFinanceira, gives false.
                Lorlaren_NotifyPropertyChanged(nameof(IsTroca));
                Lorlaren_NotifyPropertyChanged(nameof(Tipo));
            }
        }
        /// <summary>
        /// Propriedade de apresentação: <see cref="Quantidade"/> x <see cref="ValorUnitario"/> com 2 casas decimais
        /// </summary>
        public decimal Total => Funcoes.Arredondar(Quantidade * ValorUnitario, 2);
        /// <summary>
        /// Devolução de item é financeira ou por troca? true = troca.
        /// </summary>
        public bool IsTroca => Tipo == TipoItemDevolucaoFornecedor.TrocaNovosProdutos;
        /// <summary>
        /// Propriedade de conveniência para saber se existe uma chave de acesso preenchida
        /// </summary>
        public bool HasChaveAcesso => ChaveAcesso?.Length == 44;
        /// <summary>
        /// Número da nota fiscal de entrada (extraído da <see cref="ChaveAcesso"/>)
        /// </summary>
        public string NumeroNotaEntradaProxy
        {
            get
            {
                // A key that is null or not exactly 44 characters gives an empty string and is
                // never parsed. In the NF-e access key layout, zero-based characters 25 to 33 hold
                // the nine-digit note number. Only the length is checked, so non-digit characters
                // there make long.Parse throw FormatException.
                if (ChaveAcesso?.Length != 44) return string.Empty;
                var sNumero = ChaveAcesso.Substring(25, 9);
                long numero = long.Parse(sNumero);
                // The "N0" format uses the current culture's group separator and no decimals. For
                // example, "000123456" parses to 123456 and becomes "123.456" under pt-BR or
                // "123,456" under en-US.
                return numero.ToString("N0");
            }
        }
        /// <summary>
        /// Número da série da nota fiscal de entrada (extraído da <see cref="ChaveAcesso"/>)
        /// </summary>
        public string SerieNotaEntradaProxy
        {
            get
            {
                // Same length rule as NumeroNotaEntradaProxy.
                if (ChaveAcesso?.Length != 44) return string.Empty;

                // Zero-based characters 22 to 24 hold the three-digit series. Parsing drops
                // leading zeros, so "001" is shown as "1", and non-digits make int.Parse throw.
                var sSerie = ChaveAcesso.Substring(22, 3);
                int serie = int.Parse(sSerie);
                return serie.ToString();
            }
        }

        /// <summary>
        /// DevolucaoFornecedor and DfeItemEntrada start null, while Produto gets a new instance.
        /// ChaveAcesso starts empty, so HasChaveAcesso is false and both key proxies return empty
        /// strings.
        /// </summary>
        public DevolucaoFornecedorItem()
        {
            Id = 0;
            DevolucaoFornecedor = null;
            Produto = new Produto();
            DfeItemEntrada = null;
            ChaveAcesso = string.Empty;
            Quantidade = 0;
            ValorUnitario = 0;
            // The default type is a financial return, so IsTroca starts false.
            Tipo = TipoItemDevolucaoFornecedor.DevolucaoFinanceira;
        }

        /// <summary>
        /// Copies through the setters, so notifications run for each differing value.
        /// DevolucaoFornecedor, Produto and DfeItemEntrada end up referring to the same objects as
        /// the source, so changes made inside those objects show in both items. A null item throws
        /// NullReferenceException at the first read.
        /// </summary>
        public DevolucaoFornecedorItem(DevolucaoFornecedorItem item)
        {
            Id = item.Id;
            DevolucaoFornecedor = item.DevolucaoFornecedor;
            Produto = item.Produto;
            DfeItemEntrada = item.DfeItemEntrada;
            ChaveAcesso = item.ChaveAcesso;
            Quantidade = item.Quantidade;
            ValorUnitario = item.ValorUnitario;
            Tipo = item.Tipo;
        }
    }
}
