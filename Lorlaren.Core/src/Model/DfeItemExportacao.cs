/*
 * Holds the export details for a document item: drawback number, export registration number,
 * access key of a received NF-e, and the exported quantity. Each setter ignores an equal value,
 * comparing strings ordinally, and otherwise notifies under its own name. There is no Dfe
 * pass-through here, so only DfeItem is announced when the item changes.
 */
namespace Lorlaren.Core.Model
{
    public sealed class DfeItemExportacao : ModelBase
    {
        private DfeItem dfeItem;
        private string numeroDrawback;
        private string numeroRegistroExportacao;
        private string chaveAcessoNFeRecebida;
        private decimal quantidadeItemExportado;

        public DfeItem DfeItem
        {
            get => dfeItem;
            set
            {
                // object.Equals compares by reference unless DfeItem overrides Equals.
                if (object.Equals(dfeItem, value))
                {
                    return;
                }

                dfeItem = value;
                Lorlaren_NotifyPropertyChanged(nameof(DfeItem));
            }
        }

        public string NumeroDrawback
        {
            get => numeroDrawback;
            set
            {
                if (string.Equals(numeroDrawback, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                numeroDrawback = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroDrawback));
            }
        }

        public string NumeroRegistroExportacao
        {
            get => numeroRegistroExportacao;
            set
            {
                if (string.Equals(numeroRegistroExportacao, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                numeroRegistroExportacao = value;
                Lorlaren_NotifyPropertyChanged(nameof(NumeroRegistroExportacao));
            }
        }

        public string ChaveAcessoNFeRecebida
        {
            get => chaveAcessoNFeRecebida;
            set
            {
                if (string.Equals(chaveAcessoNFeRecebida, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                chaveAcessoNFeRecebida = value;
                Lorlaren_NotifyPropertyChanged(nameof(ChaveAcessoNFeRecebida));
            }
        }

        /// <summary>
        /// Stored exactly as given. No rounding to the product's MultiploVenda is applied, so any
        /// decimal, including a negative one, is accepted.
        /// </summary>
        public decimal QuantidadeItemExportado
        {
            get => quantidadeItemExportado;
            set
            {
                if (decimal.Equals(quantidadeItemExportado, value))
                {
                    return;
                }

                quantidadeItemExportado = value;
                Lorlaren_NotifyPropertyChanged(nameof(QuantidadeItemExportado));
            }
        }

        /// <summary>
        /// Strings start as empty rather than null, and the setters do report this because null and
        /// empty differ ordinally. DfeItem and the quantity already hold their defaults, so those
        /// setters return early.
        /// </summary>
        public DfeItemExportacao()
        {
            DfeItem = null;
            NumeroDrawback = string.Empty;
            NumeroRegistroExportacao = string.Empty;
            ChaveAcessoNFeRecebida = string.Empty;
            QuantidadeItemExportado = decimal.Zero;
        }
    }
}
