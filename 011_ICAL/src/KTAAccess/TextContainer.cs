/*
 * Holds a string and edits it through instance methods that pass it to the static string helpers,
 * and each assignment through Text sets a modified flag that no shown code clears.
 */
using ICAL.ComponentAccess;

namespace ICAL.KTAAccess
{
	/// <summary>
	/// Implementation of the ITextContainer interface.
	/// </summary>
	public class TextContainer : ITextContainer, IComponentWrapper
	{
		#region ITextContainer Interface implementation

		private string text;
		private bool modified;

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
				// The instance Insert, Substitute and Remove also assign through this setter, so
				// each of them marks the container as modified.
				modified = true;
			}
		}
		public int LineCount
		{
			get
			{
				// No line count is computed; the result is always -1.
				return -1;
			}
		}
		public bool Modified
		{
			get
			{
				return modified;
			}
		}
		public void Insert(int charIndex, string value)
		{
			Text = Insert(Text, charIndex, value);
		}
		public void Substitute(int charIndex, int length, string value)
		{
			Text = Substitute(Text, charIndex, length, value);
		}
		public void Remove(int charIndex, int length = 1)
		{
			Text = Remove(Text, charIndex, length);
		}
		public T unwrap<T>()
		{
			// Returns default for any T, for example null for a reference type.
			return default(T);
		}

		#endregion // ITextContainer interface implementation

		public static string Insert(string text, int charIndex, string value)
		{
			// A charIndex equal to the text length appends the value at the end.
			return (text.Substring(0, charIndex) + value + text.Substring(charIndex));
		}

		public static string Remove(string text, int charIndex, int length = 1)
		{
			return text.Remove(charIndex, length);
		}

		public static string Substitute(string text, int startIndex, int length, string value)
		{
			// If the range reaches or passes the end, the tail is dropped: "abcd" with startIndex
			// 2 and length 5 gives "ab" plus the value.
			if (((startIndex + length)) < text.Length)
			{
				text = (text.Substring(0, startIndex) + value + text.Substring(startIndex + length));
			}
			else
			{
				text = (text.Substring(0, startIndex) + value);
			}

			return text;
		}
	}
}
