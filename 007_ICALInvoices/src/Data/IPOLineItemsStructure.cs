/*
 * Declares a COM-visible dual interface for one purchase order line: ordered quantity, price and
 * total, plus delivered and invoiced running figures and tax, account and charge codes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
    /// <summary>
    /// Using this interface for the Vertex SalesTax calculation
    /// for using in the Object Result List.
    /// </summary>
    [Guid("9B9EC42A-E951-4983-B67A-9E19771DAF3C")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPOLineItemsStructure
    {
        string LineNo { get; set; }
        string MaterialNo { get; set; }
        string MaterialGroup { get; set; }
        string Description { get; set; }
        /// <summary>
        /// Quantities, prices and totals are doubles, while codes and identifiers stay strings,
        /// including LineNo.
        /// </summary>
        double POQuantity { get; set; }
        string UOM { get; set; }
        double UnitPrice { get; set; }
        string PUOM { get; set; }
        double PriceUnit { get; set; }
        double Total { get; set; }
        string TaxCode { get; set; }
        string TaxJurCode { get; set; }

        /// <summary>
        /// The delivered and invoiced quantities and values are kept next to POQuantity and Total,
        /// so both sides can be compared on the same line object.
        /// </summary>
        double TotalQuantityDelivered { get; set; }
        double TotalValueDelivered { get; set; }
        double TotalQuantityInvoiced { get; set; }
        double TotalValueInvoiced { get; set; }
        string ItemCategory { get; set; }
        string Plant { get; set; }

        string ChargeCode { get; set; }
        string ChargeCodeID { get; set; }

        /// <summary>
        /// These three are plain bool flags set per line.
        /// </summary>
        bool ERS { get; set; }
        bool GRIV { get; set; }
        bool SRIV { get; set; }
        /// <summary>
        /// This is typed as a string, not as the MultipleAccountAssignment enum of the same name
        /// declared below.
        /// </summary>
        string MultipleAccountAssignment { get; set; }
        string AccountAssignmentCategory { get; set; }
    }
    /// <summary>
    /// None is the first member, so it has the value zero and is the enum's default.
    /// </summary>
    public enum MultipleAccountAssignment
    {
        None,
        ByQuantity,
        ByPercentage
    }
}
