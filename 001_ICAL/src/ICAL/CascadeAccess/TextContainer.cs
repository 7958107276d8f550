/*
 * Keeps a plain string and edits it by splicing substrings. Each instance edit passes Text to the
 * matching static helper and stores the returned string, and those helpers work on any string
 * without an instance.
 */
namespace ICAL.CascadeAccess
{
    public class TextContainer : ComponentAccess.ITextContainer, ComponentAccess.IComponentWrapper
    {
        #region ITextContainer
        #region Properties
        public string Text { get; set; }
        /// <summary>
        /// Always reports -1 and never counts lines.
        /// </summary>
        public int LineCount { get { return -1; } }
        #endregion
        #region Functions
        public void Insert(int charIndex, string value) { Text = Insert(Text, charIndex, value); }
        public void Substitute(int charIndex, int length, string value) { Text = Substitute(Text, charIndex, length, value); }
        public void Remove(int charIndex, int length = 1) { Text = Remove(Text, charIndex, length); }
        #endregion
        #endregion
        #region IComponentWrapper
        /// <summary>
        /// Always returns default(T), so nothing is ever unwrapped.
        /// </summary>
        public T unwrap<T>() { return default(T); }
        #endregion
        #region Functions
        /// <summary>
        /// Example: Insert("abc", 1, "X") gives "aXbc"; a charIndex equal to the length appends.
        /// </summary>
        public static string Insert(string text, int charIndex, string value) { return text.Substring(0, charIndex) + value + text.Substring(charIndex); }
        public static string Remove(string text, int charIndex, int length = 1) { return text.Remove(charIndex, length); }
        public static string Substitute(string text, int startIndex, int length, string value)
        {
            // If the range reaches the end, the tail is dropped instead of read past it: "abcd",
            // start 2, length 5 gives "ab" plus value.
            if (startIndex + length < text.Length)
                text = text.Substring(0, startIndex) + value + text.Substring(startIndex + length);
            else
                text = text.Substring(0, startIndex) + value;

            return text;
        }
        #endregion
    }
}
