/*
 * A goods-receipt line: an ERPLine that can carry service lines and service accounting rows and
 * points back to the POLine it belongs to. Adding a service line through AddServiceLine or through
 * the ServiceLines setter also sets that line's Parent to this receipt, so both directions of the
 * link stay in step.
 */
using System.Collections.Generic;

namespace ICAL.Invoices.Data
{
	public class GRLine : ERPLine
	{
		/// <summary>
		/// Returned by ServiceLines while no line has been added, so that getter never returns
		/// null.
		/// </summary>
		private IList<ServiceLine> emptyServiceList = new List<ServiceLine>();
		private List<ServiceLine> serviceLines;
		private List<AccountingData> serviceAccounts;

		public POLine Parent { get; set; }

		public IList<ServiceLine> ServiceLines
		{
			get
			{
				if (serviceLines == null)
					return emptyServiceList;
				return serviceLines;
			}
			// Replaces the contents: it clears the existing list, then adds each item through
			// AddServiceLine so that every item's Parent is set.
			set
			{
				if (serviceLines != null)
					serviceLines.Clear();
				if (value != null)
				{
					foreach (ServiceLine t in value)
						AddServiceLine(t);
				}
			}
		}
		public IList<AccountingData> ServiceAccounts
		{
			// Unlike ServiceLines, this returns null until the first account is added.
			get
			{
				return serviceAccounts;
			}
			set
			{
				if (serviceAccounts != null)
					serviceAccounts.Clear();
				if (value != null)
				{
					foreach (AccountingData t in value)
						AddServiceAccount(t);
				}
			}
		}

		public GRLine() { }
		public GRLine(ERPLine source) : base(source) { }
		/// <summary>
		/// Creates the list on first use, then links the service line back to this receipt.
		/// </summary>
		public void AddServiceLine(ServiceLine serviceLine)
		{
			if (serviceLines == null)
				serviceLines = new List<ServiceLine>();
			serviceLines.Add(serviceLine);
			serviceLine.Parent = this;
		}
		public void AddServiceAccount(AccountingData serviceAccount)
		{
			if (serviceAccounts == null)
				serviceAccounts = new List<AccountingData>();
			serviceAccounts.Add(serviceAccount);
		}

		public override POLine ParentPOLine
		{
			get
			{
				if (Parent == null)
					return null;
				return Parent;
			}
		}
	}
}
