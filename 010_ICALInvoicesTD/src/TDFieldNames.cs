/*
 * Supplies fixed field-name strings to COM clients through IFieldNames. Each property returns a
 * literal and the class holds no state, so any instance gives the same names. TDInvoicesAccess
 * exposes one instance as its FieldNames property and uses its ClassExtracted and PreservedFields
 * values as XValue keys when it moves a document into the Invoices class and back.
 */
using System;
using System.Runtime.InteropServices;

namespace ICAL.Invoices.TD
{
    /// <summary>
    /// ClassInterfaceType.None stops COM from generating a class interface, so COM clients reach
    /// the members only through IFieldNames, which ComDefaultInterface marks as the default. The
    /// Guid fixes the class identifier that registration uses.
    /// </summary>
    [ComVisible(true)]
	    [ClassInterface(ClassInterfaceType.None)]
	    [ComDefaultInterface(typeof(IFieldNames))]
	    [Guid("5A6DC6AC-2F0C-4EE7-84F8-92760D059399")]
	    public class TDFieldNames : IFieldNames
	    {
	        /// <summary>
	        /// Every property is expression-bodied and returns a new reference to the same interned
	        /// literal on each call. Nothing here can be changed at runtime, so renaming a field
	        /// means changing the string in the source.
	        /// </summary>
	        public string AccountNumber => "AccountNumber";
	        public string AlternatePayee => "AlternatePayee";
	        public string AmountDiscount => "AmountDiscount";
	        public string AmountFreightPrepaidAndAdded => "AmountFreightPrepaidAndAdded";
	        public string AmountMisc => "AmountMisc";
	        public string AmountSubtotal => "AmountSubtotal";
	        public string AmountTax => "AmountTax";
	        public string AmountTotal => "AmountTotal";
	        public string AmountWithholdingTax => "AmountWithholdingTax";
	        public string BankAccount => "BankAccount";
	        public string BankAccountCode => "BankAccountCode";
	        public string BIC => "BIC";
	        public string BillToName => "BillToName";
	        public string BillToVATRegNo => "BillToVATRegNo";
	        public string CompanyCode => "CompanyCode";
	        public string Currency => "Currency";
	        public string Custom1 => "Custom1";
	        public string Custom2 => "Custom2";
	        public string Custom3 => "Custom3";
	        public string Custom4 => "Custom4";
	        public string Custom5 => "Custom5";
	        public string DeliveryDate => "DeliveryDate";
	        public string DeliveryNote => "DeliveryNote";
	        public string DocumentType => "DocumentType";
	        public string DueDate => "DueDate";
	        /// <summary>
	        /// The string returned is "EmployeeASSA", not the property's own name, so callers that
	        /// look a field up through EmployeeASE use that text.
	        /// </summary>
	        public string EmployeeASE => "EmployeeASSA";
	        public string EmployeeID => "EmployeeID";
	        public string ExchangeRate => "ExchangeRate";
	        public string HST => "HST";
	        public string IBAN => "IBAN";
	        public string ICMS => "ICMS";
	        public string InvalidReason => "InvalidReason";
	        public string InvoiceCodeCN => "InvoiceCodeCN";
	        public string InvoiceDate => "InvoiceDate";
	        public string InvoiceNumber => "InvoiceNumber";
	        public string InvoiceType => "InvoiceType";
	        public string ISRRetention => "ISRRetention";
	        public string LocalVATAmount => "LocalVATAmount";
	        public string MexicanUUID => "MexicanUUID";
	        public string PasswordCN => "PasswordCN";
	        public string PaymentReference => "PaymentReference";
	        public string POExtension => "POExtension";
	        public string PONumber => "PONumber";
	        public string PORNumber => "PORNumber";
	        public string PORSubscriberNo => "PORSubscriberNo";
	        public string POType => "POType";
	        public string PST => "PST";
	        public string SiteID => "SiteID";
	        public string VendorASSA => "VendorASSA";
	        public string VendorID => "VendorID";
	        public string VendorVATRegNo => "VendorVATRegNo";
	        public string YourRef => "YourRef";
	        /// <summary>
	        /// From here the names cover evaluation customs, tags and line-item columns alongside
	        /// the header fields above.
	        /// </summary>
	        public string Discount => "Discount";
	        public string EvalCustom1 => "EvalCustom1";
	        public string EvalCustom2 => "EvalCustom2";
	        public string EvalCustom3 => "EvalCustom3";
	        public string EvalCustom4 => "EvalCustom4";
	        public string EvalCustom5 => "EvalCustom5";
	        public string FreightTag => "FreightTag";
	        public string InvoiceDateSoftTag => "InvoiceDateSoftTag";
	        public string InvoiceDateTag => "InvoiceDateTag";
	        public string InvoiceNoTag => "InvoiceNoTag";
	        public string LineTotal => "LineTotal";
	        public string MaterialNo => "MaterialNo";
	        public string PriceUnit => "PriceUnit";
	        public string Quantity => "Quantity";
	        public string UnitPrice => "UnitPrice";
	        public string UOM => "UOM";
	        public string LineItems => "LineItems";
	        public string LineItemsGeneric => "LineItemsGeneric";
	        public string ScriptLineItems => "ScriptLineItems";
	        public string TaxRate1 => "TaxRate1";
	        public string Filename => "Filename";
	        /// <summary>
	        /// ClassExtracted and PreservedFields name XValues that ReclassifyToInvoices writes and
	        /// DocumentAfterExtract deletes, rather than extraction fields.
	        /// </summary>
	        public string ClassExtracted => "ClassExtracted";
	        public string PreservedFields => "PreservedFields";
	    }
}
