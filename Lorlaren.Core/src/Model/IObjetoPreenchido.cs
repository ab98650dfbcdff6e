/*
 * Declares one read-only boolean property, IsPreenchido, that implementing types must provide.
 */
namespace Lorlaren.Core.Model
{
    public interface IObjetoPreenchido
    {
        bool IsPreenchido { get; }
    }
}
