/*
 * Base for purchase order lines read from the ERP system, holding quantities, prices, totals and
 * references, and offering the comparisons used to match invoice lines against them. Subclasses
 * supply the owning PO line through ParentPOLine; GRLine returns its Parent. The PO number is held
 * as a PONumber object and exposed as its text, so IsSamePO can use PONumber.IsSame while
 * IsSamePOLine compares plain strings. Price checks divide prices by their price unit before
 * comparing, and because amounts are floats, price comparisons use tolerances.
 */
using System;
using ICAL.Framework.Util;

namespace ICAL.Invoices.Data
{
	public abstract class ERPLine
	{
		private const string cX = "X";
		public const string SAPLimitsPOType = "1";

		/// <summary>
		/// Backing store for PONumber; null when no number is set.
		/// </summary>
		private PONumber poNumber;
		/// <summary>
		/// Starts the ConN and ConD factors at 1 rather than 0; every other property keeps its
		/// default.
		/// </summary>
		protected ERPLine()
		{
			ConD1 = 1f;
			ConN1 = 1f;
			ConD2 = 1f;
			ConN2 = 1f;
		}

		/// <summary>
		/// Copies the PO data fields from source. ProfileID, Match and CopiedToLineData are not
		/// copied and keep their defaults. PONumber goes through its setter, so the copy gets its
		/// own PONumber object, while POKey refers to the same object as in source.
		/// </summary>
		protected ERPLine(ERPLine source)
		{
			PUOM = source.PUOM;
			POQuantity = source.POQuantity;
			CompanyCode = source.CompanyCode;
			BusinessUnit = source.BusinessUnit;
			ChargeCode = source.ChargeCode;
			ChargeCodeID = source.ChargeCodeID;
			ConD1 = source.ConD1;
			ConD2 = source.ConD2;
			ConN1 = source.ConN1;
			ConN2 = source.ConN2;
			DeletionIndicator = source.DeletionIndicator;
			PONumber = source.PONumber;
			POLine = source.POLine;
			ERSIndicator = source.ERSIndicator;
			ShippingInstruction = source.ShippingInstruction;
			ExternalSheetItemNumber = source.ExternalSheetItemNumber;
			HistoryStartPos = source.HistoryStartPos;
			AccountAssignmentCategory = source.AccountAssignmentCategory;
			SRIVEnabled = source.SRIVEnabled;
			RefDocNo = source.RefDocNo;
			RefDocYear = source.RefDocYear;
			RefDocItem = source.RefDocItem;
			MaterialGroup = source.MaterialGroup;
			MaterialNo = source.MaterialNo;
			UOM = source.UOM;
			QuantityRemaining = source.QuantityRemaining;
			MultiAccountAssignment = source.MultiAccountAssignment;
			TaxCode = source.TaxCode;
			UnitPrice = source.UnitPrice;
			POTotal = source.POTotal;
			OrderVendor = source.OrderVendor;
			PriceUnit = source.PriceUnit;
			POKey = source.POKey;
			POPartition = source.POPartition;
			POType = source.POType;
			ItemCategory = source.ItemCategory;
			QuantityInvoiced = source.QuantityInvoiced;
			TotalInvoiced = source.TotalInvoiced;
			SerialNo = source.SerialNo;
			Description = source.Description;
			TaxJurisdictionCode = source.TaxJurisdictionCode;
			VendorMaterialNo = source.VendorMaterialNo;
			GRIVEnabled = source.GRIVEnabled;
			QuantityDelivered = source.QuantityDelivered;
			GRIndicator = source.GRIndicator;
			Plant = source.Plant;
			GRNonValuated = source.GRNonValuated;
			TotalDelivered = source.TotalDelivered;
			TotalRemaining = source.TotalRemaining;
			DeliveryNoteNumber = source.DeliveryNoteNumber;
		}

		/// <summary>
		/// Wraps any non-null value in a PONumber and reads back its Text. Setting null clears the
		/// stored number, and the getter then returns null.
		/// </summary>
		public string PONumber
		{
			get => poNumber == null ? null : poNumber.Text;
			set => poNumber = value != null ? new PONumber(value) : null;
		}
		public string POLine { get; set; }
		public string AccountAssignmentCategory { get; set; }
		public string ItemCategory { get; set; }
		public string CompanyCode { get; set; }
		public string MaterialNo { get; set; }
		public string MaterialGroup { get; set; }
		public float QuantityRemaining { get; set; }
		public float POQuantity { get; set; }
		public float UnitPrice { get; set; }
		public float POTotal { get; set; }
		public string TaxCode { get; set; }
		public string TaxJurisdictionCode { get; set; }
		public float TotalRemaining { get; set; }
		public string UOM { get; set; }
		public float PriceUnit { get; set; }
		public string PUOM { get; set; }
		public string RefDocNo { get; set; }
		public string RefDocYear { get; set; }
		public string RefDocItem { get; set; }
		public bool GRIVEnabled { get; set; }
		public bool SRIVEnabled { get; set; }
		public string GRIndicator { get; set; }
		public string GRNonValuated { get; set; }
		public string Plant { get; set; }
		public string DeliveryNoteNumber { get; set; }
		public string Description { get; set; }
		public float TotalInvoiced { get; set; }
		public float QuantityInvoiced { get; set; }
		public float TotalDelivered { get; set; }
		public float QuantityDelivered { get; set; }
		public string ShippingInstruction { get; set; }
		public float ConN1 { get; set; }
		public float ConD1 { get; set; }
		public float ConN2 { get; set; }
		public float ConD2 { get; set; }
		public MultipleAccountAssignment MultiAccountAssignment { get; set; }
		public string ExternalSheetItemNumber { get; set; }
		public string ChargeCode { get; set; }
		public string ChargeCodeID { get; set; }
		public string BusinessUnit { get; set; }
		public string POType { get; set; }
		public string OrderVendor { get; set; }
		public POKey POKey { get; set; }
		public string ERSIndicator { get; set; }
		public string SerialNo { get; set; }
		public string ProfileID { get; set; }
		public string POPartition { get; set; }
		public bool DeletionIndicator { get; set; }
		public int HistoryStartPos { get; set; }
		public string VendorMaterialNo { get; set; }
		/// <summary>
		/// Internal matching flags; a line built with the copy constructor starts with both false.
		/// </summary>
		internal bool Match { get; set; }
		internal bool CopiedToLineData { get; set; }

		/// <summary>
		/// Per-unit price of what remains open: with TotalRemaining -50 and QuantityRemaining 10 it
		/// returns 5. It returns 0 when QuantityRemaining is zero or negative, which also avoids
		/// dividing by zero.
		/// </summary>
		public float InvoiceUnitPrice
		{
			get
			{
				if (QuantityRemaining > 0)
					return Math.Abs(TotalRemaining / QuantityRemaining);
				return 0;
			}
		}

		abstract public POLine ParentPOLine { get; }

		/// <summary>
		/// Compares PONumber and POLine as exact ordinal strings; two nulls count as equal.
		/// </summary>
		public bool IsSamePOLine(ERPLine other) => string.Equals(PONumber, other.PONumber) && string.Equals(POLine, other.POLine);
		/// <summary>
		/// False when this line has no PO number; otherwise the result is decided by
		/// PONumber.IsSame.
		/// </summary>
		internal bool IsSamePO(PONumber po) => poNumber != null && poNumber.IsSame(po);
		public bool IsSameLine(string line) => StringUtils.IsSameNumber(POLine, line);

		/// <summary>
		/// True exactly when ItemCategory is "1"; GRIVEnabled does not change the result.
		/// </summary>
		public bool IsLimitsPOLine() => ItemCategory == SAPLimitsPOType || ItemCategory == SAPLimitsPOType && !GRIVEnabled;
		/// <summary>
		/// Matches on MaterialNo, case-sensitively, when this line has one. Only when both lines
		/// lack a material number does it fall back to Description, compared ignoring case. An
		/// empty Description on this line never matches.
		/// </summary>
		public bool IsSameMaterialOrText(ERPLine candidate)
		{
			return !string.IsNullOrEmpty(MaterialNo) && string.Equals(MaterialNo, candidate.MaterialNo) ||
				string.IsNullOrEmpty(MaterialNo) && string.IsNullOrEmpty(candidate.MaterialNo) && !string.IsNullOrEmpty(Description) && string.Equals(Description, candidate.Description, StringComparison.InvariantCultureIgnoreCase);
		}
		/// <summary>
		/// Unit prices must differ by less than 0.011, so 10.00 and 10.01 pass but 10.00 and 10.02
		/// do not, and the material or text must also match.
		/// </summary>
		public bool IsForSameMaterial(ERPLine candidate) => Math.Abs(UnitPrice - candidate.UnitPrice) < 0.011f && IsSameMaterialOrText(candidate);

		/// <summary>
		/// Compares a candidate unitPrice quoted per priceUnit with this line's UnitPrice per
		/// PriceUnit. Example: UnitPrice 2.5 per 1 against unitPrice 250 per 100 with tolerance
		/// 0.01 gives 2.5 - 2.5 = 0, so the result is true. A zero or negative unitPrice fails
		/// every test and returns false.
		/// </summary>
		public bool IsSameUnitPrice(float unitPrice, float priceUnit, float tolerance)
		{
			// Scales the tolerance to this line's price unit, so it is compared with differences
			// between per-unit prices.
			tolerance /= PriceUnit;
			if (unitPrice > 0)
			{
				// Tries three scalings: each price by its own unit, both by this line's unit, and
				// both by the candidate's unit. A match within tolerance on any one of them is
				// enough.
				if (Math.Abs((UnitPrice / PriceUnit) - (unitPrice / priceUnit)) <= tolerance ||
					Math.Abs((UnitPrice / PriceUnit) - (unitPrice / PriceUnit)) <= tolerance ||
					Math.Abs((UnitPrice / priceUnit) - (unitPrice / priceUnit)) <= tolerance)
					return true;
			}
			// Last case: this line is priced per 1 and the candidate per 1000, and the raw prices
			// are already within tolerance. It is accepted only for the unit pairs KG/TO and
			// EA/TH.
			if (unitPrice > 0 && PriceUnit == 1f && priceUnit == 1000f && (Math.Abs(UnitPrice - unitPrice) <= tolerance))
			{
				if (UOM == "KG" && PUOM == "TO" || UOM == "EA" && PUOM == "TH")
					return true;
			}
			return false;
		}

		/// <summary>
		/// Flags an invoice unit price below half of the PO per-unit price on a line whose invoiced
		/// quantity equals its delivered quantity and is positive. Example: POTotal 1000 and
		/// POQuantity 10 give 100 per unit, and an invUnitPrice of 40 is under 50, so the result is
		/// true. A non-positive POQuantity or invUnitPrice returns false.
		/// </summary>
		public bool CheckForSubDeb(float invUnitPrice)
		{
			// Line is completely fulfilled --> If the total amount per unit  has been cut in half for the 
			// invoice, this is probably a sub-delivery that has been invoiced by mistake.
			if (POQuantity > 0 && invUnitPrice > 0)
			{
				float poUnitPrice = Math.Abs(POTotal / POQuantity); ;
				if ((QuantityDelivered == QuantityInvoiced) && (QuantityInvoiced > 0 && invUnitPrice < (poUnitPrice / 2)) && poUnitPrice > 0)
				{
					return true; // Sub-delivery/-invoice-check is true
				}
			}
			return false;
		}

		/// <summary>
		/// Debug text such as PO1/10: MAT 5 * 2 = 10; null parts print as empty, and the numbers
		/// use the current culture's format.
		/// </summary>
		public override string ToString() => PONumber + "/" + POLine + ": " + MaterialNo + " " + QuantityRemaining + " * " + UnitPrice + " = " + TotalRemaining;

		// returns a short string identifying the PO for debugging purposes
		public string ToShortString() => (PONumber ?? "PONumber is null") + "/" + (POLine ?? "POLine is null");
	}
}
