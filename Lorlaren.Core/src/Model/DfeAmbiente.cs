/*
 * Values are 1 and 2, so the enum's default of 0 names no member.
 */
namespace Lorlaren.Core.Model
{
    public enum DfeAmbiente
    {
        Producao = 1, Homologacao = 2
    }
}
