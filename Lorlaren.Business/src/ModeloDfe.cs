/*
 * Declares an empty public class, ModeloDfe, that has no members or behaviour.
 */
namespace Lorlaren.Business
{
    public class ModeloDfe
    {
    }
}
