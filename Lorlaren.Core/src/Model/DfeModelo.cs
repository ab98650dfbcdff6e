namespace Lorlaren.Core.Model
{
    public enum DfeModelo
    {
        /// <summary>
        /// Values are the document model numbers: 55 for NF-e, 57 for CT-e, 59 for SAT and 65 for NFC-e.
        /// </summary>
        NFe = 55, CTe = 57, Sat = 59, NFCe = 65, SN = 999
    }
}
