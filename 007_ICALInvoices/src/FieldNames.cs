/*
 * Constant names of standard header fields, storage fields and tables in invoice document classes,
 * plus an array grouping the five custom field names. InvoiceDocument takes these internal names
 * in GetFieldValue, FieldExists and similar calls, and maps each one to an external name through
 * the context's field name mapping before looking it up in the work document.
 */
using System;

namespace ICAL.Invoices
{
	/// <summary>
	/// Provides names of standard (non-custom) fields in document classes based on class "Invoices".
	/// </summary>
	/// <remarks>New in version 1.1 (September 2012).</remarks>
	public static class FieldNames
	{
		public const string AccountNumber = "AccountNumber";
		public const string AlternatePayee = "AlternatePayee";
		public const string AmountDiscount = "AmountDiscount";
		public const string AmountFreightPrepaidAndAdded = "AmountFreightPrepaidAndAdded";
		/// <summary>
		/// SumMiscHeaderCharges adds up every field whose upper-cased name starts with this value
		/// upper-cased, so fields named "AmountMisc2" or "AMOUNTMISC_X" are all included in that
		/// sum.
		/// </summary>
		public const string AmountMisc = "AmountMisc";
		public const string AmountSubtotal = "AmountSubtotal";
		/// <summary>
		/// SumTax adds PST, HST and, for export, ICMS only when this field exists, so outside VAT
		/// table mode a document without it sums to zero tax.
		/// </summary>
		public const string AmountTax = "AmountTax";
		public const string AmountTotal = "AmountTotal";
		/// <summary>
		/// UpdateMiraFlag adds this amount to AmountTotal before subtracting tax to get the net
		/// amount it compares with the PO value.
		/// </summary>
		public const string AmountWithholdingTax = "AmountWithholdingTax";
		public const string BankAccount = "BankAccount";
		public const string BankAccountCode = "BankAccountCode";
		public const string BIC = "BIC";
		public const string BillToName = "BillToName";
		public const string BillToVATRegNo = "BillToVATRegNo";
		public const string BatchName = "BatchName";
		public const string CompanyCode = "CompanyCode";
		/// <summary>
		/// A non-empty value is matched against currency ISO codes to choose the tolerance group;
		/// if it is empty, group "1" is used, or "2" for Japanese or Korean text outside the
		/// Chinese class.
		/// </summary>
		public const string Currency = "Currency";
		/// <summary>
		/// Custom1 through Custom5 are also collected into CustomFieldNames, so changing a value
		/// here changes that array as well.
		/// </summary>
		public const string Custom1 = "Custom1";
		public const string Custom2 = "Custom2";
		public const string Custom3 = "Custom3";
		public const string Custom4 = "Custom4";
		public const string Custom5 = "Custom5";
		public const string DeliveryDate = "DeliveryDate";
		public const string DeliveryNote = "DeliveryNote";
		/// <summary>
		/// Flags compares this field's text with "CREDIT" exactly, so case matters.
		/// </summary>
		public const string DocumentType = "DocumentType";
		public const string DueDate = "DueDate";
		/// <summary>
		/// Lookups use the string value, not the constant's identifier.
		/// </summary>
		public const string EmployeeASE = "EmployeeASSA";
		public const string EmployeeID = "EmployeeID";
		public const string EmployeeName = "EmployeeName";
		public const string ExchangeRate = "ExchangeRate";
		public const string HST = "HST";
		public const string IBAN = "IBAN";
		public const string ICMS = "ICMS";
		/// <summary>
		/// Its text is trimmed, upper-cased and matched against the IVR VERIFIERDISPLAY entries to
		/// resolve the rule ID.
		/// </summary>
		public const string InvalidReason = "InvalidReason";
		public const string InvoiceCodeCN = "InvoiceCodeCN";
		public const string InvoiceDate = "InvoiceDate";
		public const string InvoiceNumber = "InvoiceNumber";
		/// <summary>
		/// Flags compares this field's text with "NON-PO" exactly.
		/// </summary>
		public const string InvoiceType = "InvoiceType";
		public const string ISRRetention = "ISRRetention";
		public const string LocalVATAmount = "LocalVATAmount";
		public const string MexicanUUID = "MexicanUUID";
		public const string PasswordCN = "PasswordCN";
		public const string PaymentReference = "PaymentReference";
		public const string POExtension = "POExtension";
		public const string PONumber = "PONumber";
		public const string PORNumber = "PORNumber";
		public const string PORSubscriberNo = "PORSubscriberNo";
		/// <summary>
		/// Flags compares this field's text with "SERVICE" exactly.
		/// </summary>
		public const string POType = "POType";
		public const string PST = "PST";
		public const string SiteID = "SiteID";
		public const string VendorASSA = "VendorASSA";
		public const string VendorID = "VendorID";
		public const string VendorVATRegNo = "VendorVATRegNo";
		public const string YourRef = "YourRef";

		// document storage fields
		public const string Discount = "Discount"; // in document storage
		public const string EvalCustom1 = "EvalCustom1";
		public const string EvalCustom2 = "EvalCustom2";
		public const string EvalCustom3 = "EvalCustom3";
		public const string EvalCustom4 = "EvalCustom4";
		public const string EvalCustom5 = "EvalCustom5";
		public const string FreightTag = "FreightTag";
		public const string InvoiceDateSoftTag = "InvoiceDateSoftTag";
		public const string InvoiceDateTag = "InvoiceDateTag";
		public const string InvoiceNoTag = "InvoiceNoTag";
		public const string LineTotal = "LineTotal";
		public const string MaterialNo = "MaterialNo"; // in document storage
		public const string PriceUnit = "PriceUnit"; // in document storage
		public const string Quantity = "Quantity"; // in document storage
		public const string UnitPrice = "UnitPrice"; // in document storage
		public const string UOM = "UOM";
		public const string Tax = "Tax"; // in document storage
		public const string UnplannedFreight = "UnplannedFreight";
		// additional fields
		public const string LineItems = "LineItems";
		public const string LineItemsGeneric = "LineItemsGeneric";
		public const string ScriptLineItems = "ScriptLineItems";
		public const string VATTable = "VATTable";
		public const string NetAmountPrefix = "NetAmount";
		public const string TaxAmountPrefix = "TaxAmount";

		/// <summary>
		/// Array of names of the custom fields.
		/// </summary>
		public static string[] CustomFieldNames = new string[]{Custom1, Custom2, Custom3, Custom4, Custom5};
	}
}
