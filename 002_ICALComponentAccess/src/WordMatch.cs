/*
 * Pairs a numeric word identifier with its text; both are freely settable.
 */
namespace ICAL.ComponentAccess
{
    public class WordMatch
    {
        public int WordId { get; set; }
        public string Text { get; set; }
    }
}
