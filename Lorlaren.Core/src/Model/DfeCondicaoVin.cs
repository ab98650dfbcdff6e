/*
 * Remarcado is 0 and thus the default, ahead of Normal at 1.
 */
namespace Lorlaren.Core.Model
{
    public enum DfeCondicaoVin
    {
        Remarcado = 0,
        Normal = 1
    }
}
