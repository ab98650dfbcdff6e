/*
 * Enumerates two command-set models: EscPos (0, the default) and BemaPos (1).
 */
namespace Lorlaren.Business
{
    public enum ModeloEscPos
    {
        EscPos = 0,
        BemaPos = 1,
    }
}
