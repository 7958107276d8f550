/*
 * Exposes a block's text and, by index, each word's ID or IWord.
 */
namespace ICAL.ComponentAccess
{
    public interface ITextBlock : IComponentWrapper, IPageElement
    {
        string Text { get; }
        int WordCount { get; }
        int GetWordID(int idx);
        IWord GetWord(int idx);
    }
}
