/*
 * Plain holder without change notification, pairing a new Dfe with an empty Observacao by default.
 */
namespace Lorlaren.Core.Model
{
    public class DfeEntradaEstoque
    {
        public Dfe Dfe { get; set; }

        public string Observacao { get; set; }

        public DfeEntradaEstoque()
        {
            Dfe         = new Dfe();
            Observacao  = string.Empty;
        }
    }
}
