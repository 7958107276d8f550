/*
 * Exposes a document class's Name and Parent as read-only strings, plus unwrap.
 */
namespace ICAL.ComponentAccess
{
    public interface IDocClass : IComponentWrapper
    {
        string Name { get; }
        string Parent { get; }
    }
}
