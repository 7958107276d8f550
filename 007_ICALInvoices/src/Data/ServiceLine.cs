namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A line of a service entry sheet booked under a goods receipt line.
	/// </summary>
	public class ServiceLine : ERPLine
	{
		public ServiceLine(ERPLine source) : base(source) { }

		public GRLine Parent { get; set; }

		/// <summary>
		/// Account assignment of the service entry sheet line, if any.
		/// </summary>
		public AccountingData ServiceAccount { get; set; }

		public override POLine ParentPOLine => Parent?.ParentPOLine;
	}
}
