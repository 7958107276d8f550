namespace ICAL.Invoices.Component
{
    /// <summary>
    /// Handles services that are dependent of the Enterprise Resource Planning System.
    /// </summary>
    public interface IERPUtils
    {
        /// <summary>
        /// Determines whether the vendor is using the SAP advanced payments (i.e. down payments) procedure.
        /// </summary>
        /// <param name="vendorID"> ID of the vendor that is the subject to the test.</param>
        /// <param name="companyCode">ID of the vendor's company code in the SAP system.</param>
        /// <returns> <b> true </b> if the vendor applies the SAP advanced payments procedure,
        /// <b> false </b> otherwise.</returns>
        /// <remarks>
        /// Stored in <see cref="VendorAddress.IsDownpayment"/> of the vendor's address.
        /// </remarks>
        bool CheckForDownpayment(string vendorID, string companyCode);

        /// <summary>
        /// <para>Converts external WBS to internal WBS in SAP.</para>
        /// </summary>
        /// <param name="externalWBS">External WBS to be converted.</param>
        /// <returns>Internal WBS element.</returns>
        string ConvertWBSElementToInternal(string externalWBS);

        /// <summary>
        /// This function searches in the SAP for the condition key.
        /// </summary>
        /// <param name="conditionKey">Condition Key to be searched.</param>
        /// <returns>Vendor, if any exists against the specified condition key.</returns>
        /// <remarks>
        /// Stored in <see cref="ILineData.ConditionKeyVendor">ConditionKeyVendor attribute</see> of 
        /// <see cref="ILineData">ILineData</see>.
        /// </remarks>
        string ReadConditionVendors(string conditionKey);
    }
}
