namespace Lorlaren.DFe
{
    /// <summary>
    /// Helper class para algumas constantes
    /// </summary>
    public static partial class NfeHelper
    {
        /// <summary>
        /// Id do Brasil
        /// </summary>
        public const int _Brasil = 1058;

        /// <summary>
        /// Id do evento de cancelamento de nota.
        /// </summary>
        public const int _EventoCancelamentoNFe = 110111;
    }
}
