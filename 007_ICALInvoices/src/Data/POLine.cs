using System.Collections.Generic;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A purchase order line with the goods receipts, conditions and account assignments read for
	/// it.
	/// </summary>
	public class POLine : ERPLine
	{
		private List<GRLine> grLines = new List<GRLine>();

		/// <summary>
		/// Setting replaces the content through AddGRLine so each line gets this POLine as parent.
		/// </summary>
		public List<GRLine> GRLines
		{
			get { return grLines; }
			set
			{
				grLines = new List<GRLine>();
				if (value != null)
				{
					foreach (GRLine grLine in value)
						AddGRLine(grLine);
				}
			}
		}

		public List<ConditionData> Conditions { get; set; } = new List<ConditionData>();

		public List<AccountingData> POAccounts { get; set; } = new List<AccountingData>();

		public void AddGRLine(GRLine grLine)
		{
			grLines.Add(grLine);
			grLine.Parent = this;
		}

		public void AddCondition(ConditionData condition)
		{
			Conditions.Add(condition);
		}

		public void AddPOAccount(AccountingData account)
		{
			POAccounts.Add(account);
		}

		public override POLine ParentPOLine => this;
	}
}
