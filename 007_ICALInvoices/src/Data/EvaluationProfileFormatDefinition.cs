/*
 * Holds a context string, the characters to ignore and a Strong flag.
 */
namespace ICAL.Invoices.Data
{
	public class EvaluationProfileFormatDefinition
	{
		public string Context { get; set; }
		public string IgnoreCharacters { get; set; }
		public bool Strong { get; set; }
	}
}
