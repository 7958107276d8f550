using ICAL.Framework.Util;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A purchase order number as text, compared as a number where it is one.
	/// </summary>
	public class PONumber
	{
		public PONumber(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }

		/// <summary>
		/// Numbers that differ only in leading zeros are the same PO.
		/// </summary>
		public bool IsSame(PONumber other) => other != null && StringUtils.IsSameNumber(Text, other.Text);
	}
}
