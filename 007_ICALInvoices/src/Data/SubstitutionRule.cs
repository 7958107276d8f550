namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A value that a field's text is replaced with on export when it equals the original (SBR
	/// settings).
	/// </summary>
	public class SubstitutionRule
	{
		public SubstitutionRule(int ruleID, string original, string replace)
		{
			RuleID = ruleID;
			Original = original;
			Replace = replace;
		}

		public int RuleID { get; private set; }
		public string Original { get; private set; }
		public string Replace { get; private set; }
	}
}
