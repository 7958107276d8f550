/*
 * Ties a numeric analysis profile ID to its format definitions, starting with an empty list.
 */
using System.Collections.Generic;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Data
{
	public class AnalysisProfile
	{
		public int AnalysisProfileID { get; set; }
		public List<FormatDefinition> FormatDefinitions { get; set; } = new List<FormatDefinition>();
	}
}
