/*
 * Pairs a condition type with a remaining total; both are set at construction and can be changed
 * afterwards.
 */
namespace ICAL.Invoices.Data
{
	public class ConditionGroup
	{
		public ConditionGroup(string kschl, float wrbtr)
		{
			ConditionType = kschl;
			TotalRemaining = wrbtr;
		}

		public string ConditionType { get; set; }
		public float TotalRemaining { get; set; }
	}
}
