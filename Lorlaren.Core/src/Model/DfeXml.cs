/*
 * Holds one stored XML of a DFe with its inclusion time, access key and an own-emission flag. The
 * XML lives only as a byte array; XmlContent is a UTF-8 text view decoded on every read and
 * encoded back on write, and the byte setter announces both names so either binding refreshes.
 */
using System;
using System.Text;
using Lorlaren.Tools;

namespace Lorlaren.Core.Model
{
    /// <summary>
    /// XMLs do DFe.
    /// </summary>
    /// <remarks>
    /// Classe de modelo.
    /// </remarks>
    public sealed class DfeXml : ModelBase
    {
        private long id;
        private DateTimeOffset inclusao;
        private bool emissaoPropria;
        private string chaveAcesso;
        private byte[] xmlBytes;

        /// <summary>
        /// Id Dfe.
        /// </summary>
        public long Id
        {
            get => id;
            set
            {
                if (id == value)
                {
                    return;
                }

                id = value;
                Lorlaren_NotifyPropertyChanged(nameof(Id));
            }
        }

        /// <summary>
        /// Data de inclusão.
        /// </summary>
        public DateTimeOffset Inclusao
        {
            get => inclusao;
            set
            {
                // DateTimeOffset equality compares the instant, not the offset, so assigning 10:00
                // -03:00 over a stored 13:00 +00:00 returns early and the old offset stays.
                if (Equals(inclusao, value))
                {
                    return;
                }

                inclusao = value;
                Lorlaren_NotifyPropertyChanged(nameof(Inclusao));
            }
        }

        /// <summary>
        /// Identifica se este XML é de emissão própria.
        /// </summary>
        public bool EmissaoPropria
        {
            get => emissaoPropria;
            set
            {
                if (emissaoPropria == value)
                {
                    return;
                }

                emissaoPropria = value;
                Lorlaren_NotifyPropertyChanged(nameof(EmissaoPropria));
            }
        }

        /// <summary>
        /// Chave de acesso.
        /// </summary>
        public string ChaveAcesso
        {
            get => chaveAcesso;
            set
            {
                if (string.Equals(chaveAcesso, value, StringComparison.Ordinal))
                {
                    return;
                }

                chaveAcesso = value;
                Lorlaren_NotifyPropertyChanged(nameof(ChaveAcesso));
            }
        }

        /// <summary>
        /// Conteúdo do XML como bytes.
        /// </summary>
        public byte[] XmlBytes
        {
            get => xmlBytes;
            set
            {
                // Arrays compare by reference, so a new array with identical bytes still counts as
                // a change and notifies.
                if (Equals(xmlBytes, value))
                {
                    return;
                }

                xmlBytes = value;
                Lorlaren_NotifyPropertyChanged(nameof(XmlContent));
                Lorlaren_NotifyPropertyChanged(nameof(XmlBytes));
            }
        }

        /// <summary>
        /// Conteúdo do XML legível.
        /// </summary>
        public string XmlContent
        {
            // Decoding runs on each read, and bytes that are not valid UTF-8 come back with
            // replacement characters, so writing that text back would not restore the original
            // bytes.
            get => XmlBytes != null ? Encoding.UTF8.GetString(XmlBytes) : null;
            set
            {
                if (string.Equals(XmlContent, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Goes through XmlBytes, which already raises XmlContent; the notification below
                // repeats it.
                XmlBytes = value == null ? null : Encoding.UTF8.GetBytes(value);
                Lorlaren_NotifyPropertyChanged(nameof(XmlContent));
            }
        }

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="DfeXml" />.
        /// </summary>
        public DfeXml()
        {
            Id = 0;
            // DateTime.Now converts implicitly to a DateTimeOffset carrying the machine's local
            // offset.
            Inclusao = DateTime.Now;
            EmissaoPropria = true;
            ChaveAcesso = string.Empty;
            // xmlBytes is already null, so this returns early; XmlContent reads null until bytes
            // are set.
            XmlBytes = null;
        }
    }
}
