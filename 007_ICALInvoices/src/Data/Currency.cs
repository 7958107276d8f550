/*
 * Describes a currency for ICurrency users: ISO code, country, tolerance group, and arrays of
 * aliases, amount prefixes and symbols.
 */
using ICAL.Framework.Util;

namespace ICAL.Invoices.Data
{
	public class Currency : ICurrency
	{
		public int ID { get; set; }
		public string ISOCode { get; set; }
		public string[] Alias { get; set; }
		public string[] AmountPrefix { get; set; }
		public string[] Symbol { get; set; }
		public string Country { get; set; }
		public int ToleranceGroup { get; set; }
	}
}
