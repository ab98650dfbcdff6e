/*
 * Enumerates calling-convention choices: none (0), cdecl (1) or StdCall (2).
 */
namespace Lorlaren.Business
{
    public enum ModeloDllSat
    {
        Nenhum = 0,
        cdecl = 1,
        StdCall = 2,
    }
}
