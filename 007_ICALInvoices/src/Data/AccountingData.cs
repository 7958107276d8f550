/*
 * Holds one accounting-assignment row for an invoice item as a flat set of string and number
 * properties, exposed to COM through IAccountingData. The copy constructor is the only logic: it
 * duplicates a row field by field so a caller can change the copy without touching the source.
 * Values are not checked or parsed here, so dates, indicators and keys go in and come out as
 * whatever strings the caller set.
 */
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// ClassInterfaceType.None means COM clients reach members only through IAccountingData, so a
	/// property left off that interface is invisible to them. The fixed Guid is the class identity
	/// that COM registrations depend on.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IAccountingData))]
	[Guid("5C80710A-592C-4B64-8EB5-379CB26BC7A0")]
	public class AccountingData : IAccountingData
	{
		/// <summary>
		/// Leaves every property at its default: null strings and zero numbers.
		/// </summary>
		public AccountingData()
		{ }

		/// <summary>
		/// Copies each of the 41 properties, and because strings are immutable the copy shares no
		/// mutable state with data. A null data throws NullReferenceException on the first access.
		/// A property added to the class must also be added here, or copies lose it.
		/// </summary>
		public AccountingData(AccountingData data)
		{
			this.Invoice_Doc_Item = data.Invoice_Doc_Item;
			PONumber = data.PONumber;
			this.POItem = data.POItem;
			this.GLAccount = data.GLAccount;
			this.CompCode = data.CompCode;
			this.DB_CR_IND = data.DB_CR_IND;
			this.CostCenter = data.CostCenter;
			this.Serial_No = data.Serial_No;
			this.Profit_Ctr = data.Profit_Ctr;
			this.WBSElem = data.WBSElem;
			this.ProfitSegmNo = data.ProfitSegmNo;
			this.CoArea = data.CoArea;
			this.CmmtItem = data.CmmtItem;
			this.FundsCtr = data.FundsCtr;
			this.BusArea = data.BusArea;
			this.CostObject = data.CostObject;
			this.FuncArea = data.FuncArea;
			this.Fund = data.Fund;
			this.RefDate = data.RefDate;
			this.OrderID = data.OrderID;
			this.SubNumber = data.SubNumber;
			this.Network = data.Network;
			this.Activity = data.Activity;
			this.RLEstKey = data.RLEstKey;
			this.AssetNo = data.AssetNo;
			this.SDDoc = data.SDDoc;
			this.SDocItem = data.SDocItem;
			this.TaxCode = data.TaxCode;
			this.TaxJurCode = data.TaxJurCode;
			this.ItemAmount = data.ItemAmount;
			this.Quantity = data.Quantity;
			this.POUnit = data.POUnit;
			this.PO_PR_UOM = data.PO_PR_UOM;
			this.PO_PR_QNT = data.PO_PR_QNT;
			this.Percent = data.Percent;
			this.SheetNo = data.SheetNo;
			this.Custom1 = data.Custom1;
			this.Custom2 = data.Custom2;
			this.Custom3 = data.Custom3;
			this.Custom4 = data.Custom4;
			this.Custom5 = data.Custom5;
		}

		public int Invoice_Doc_Item { get; set; }
		public string PONumber { get; set; }
		public string POItem { get; set; }
		public string GLAccount { get; set; }
		public string CompCode { get; set; }
		public string DB_CR_IND { get; set; }
		public string CostCenter { get; set; }
		public string Serial_No { get; set; }
		public string Profit_Ctr { get; set; }
		public string WBSElem { get; set; }
		public string ProfitSegmNo { get; set; }
		public string CoArea { get; set; }
		public string CmmtItem { get; set; }
		public string FundsCtr { get; set; }
		public string BusArea { get; set; }
		public string CostObject { get; set; }
		public string FuncArea { get; set; }
		public string Fund { get; set; }
		public string RefDate { get; set; }
		public string OrderID { get; set; }
		public string SubNumber { get; set; }
		public string Network { get; set; }
		public string Activity { get; set; }
		public string RLEstKey { get; set; }
		public string AssetNo { get; set; }
		public string SDDoc { get; set; }
		public string SDocItem { get; set; }
		public string TaxCode { get; set; }
		public string TaxJurCode { get; set; }
		/// <summary>
		/// Amounts and quantities are single-precision floats, so values past about seven
		/// significant digits are rounded.
		/// </summary>
		public float ItemAmount { get; set; }
		public float Quantity { get; set; }
		public string POUnit { get; set; }
		public string PO_PR_UOM { get; set; }
		public float PO_PR_QNT { get; set; }
		public float Percent { get; set; }
		public string SheetNo { get; set; }
		public string Custom1 { get; set; }
		public string Custom2 { get; set; }
		public string Custom3 { get; set; }
		public string Custom4 { get; set; }
		public string Custom5 { get; set; }
	}
}
