/*
 * Declares the generic unwrap<T> method that the wrapper interfaces here inherit.
 */
namespace ICAL.ComponentAccess
{
    public interface IComponentWrapper
    {
        T unwrap<T>();
    }
}
