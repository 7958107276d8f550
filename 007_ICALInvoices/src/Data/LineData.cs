using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// One invoice line as line pairing books it against a PO, GR or service line, with the
	/// accounting lines it carries.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(ILineData))]
	[Guid("3E0C3D57-3B8A-4C19-9E52-2B6C1E5A7F10")]
	public class LineData : ILineData
	{
		public int InvoiceDocItem { get; set; }
		public string PONumber { get; set; }
		public string POItem { get; set; }
		public string DE_CRE_IND { get; set; }
		public float Quantity { get; set; }
		public float Item_Amount { get; set; }
		public string POUnit { get; set; }
		public string PO_PR_UOM { get; set; }
		public float PO_PR_QNT { get; set; }
		public string TaxCode { get; set; }
		public string TaxJurCode { get; set; }
		public string CondType { get; set; }
		public string CondStNo { get; set; }
		public string CondCount { get; set; }
		public string FreightVen { get; set; }
		public string RefDoc { get; set; }
		public string RefDocYear { get; set; }
		public string RefDocIt { get; set; }
		public string SheetNo { get; set; }
		public string SheetItem { get; set; }
		public float UnitPrice { get; set; }
		public string Description { get; set; }
		public string MaterialNo { get; set; }
		public string MaterialGroup { get; set; }
		public string TaxRate { get; set; }
		public string LineType { get; set; }
		public string ChargeCode { get; set; }
		public string ChargeCodeID { get; set; }
		public string DistillerLine { get; set; }
		public string Plant { get; set; }
		public string CompanyCode { get; set; }
		public string POType { get; set; }
		public string BusinessUnit { get; set; }
		public string MiscCharge { get; set; }
		public string PairingResultType { get; set; }
		public string DeliveryNote { get; set; }

		/// <summary>
		/// Misc charge category code of a line booked as a misc charge.
		/// </summary>
		public string Category { get; set; }

		/// <summary>
		/// Serial number of the service line's account assignment.
		/// </summary>
		public string Serial { get; set; }

		/// <summary>
		/// Accounting lines of this item; null until the first one is added.
		/// </summary>
		public List<AccountingData> Accounts { get; set; }

		public void Add(AccountingData account)
		{
			if (Accounts == null)
				Accounts = new List<AccountingData>();
			Accounts.Add(account);
		}

		public AccountingData[] GetAccountingData() => Accounts == null ? new AccountingData[0] : Accounts.ToArray();
	}
}
