/*
 * Exposes a word's ID, line index and text, plus its page box.
 */
namespace ICAL.ComponentAccess
{
    public interface IWord : IComponentWrapper, IPageElement
    {
        int ID { get; }
        int LineIndex { get; }
        string Text { get; }
    }
}
