/*
 * Ties a numeric evaluation profile ID to its format definitions, starting with an empty list.
 */
using System.Collections.Generic;

namespace ICAL.Invoices.Data
{
	public class EvaluationProfile
	{
		public int EvaluationProfileID { get; set; }
		public List<EvaluationProfileFormatDefinition> FormatDefinitions { get; set; } = new List<EvaluationProfileFormatDefinition>();
	}
}
