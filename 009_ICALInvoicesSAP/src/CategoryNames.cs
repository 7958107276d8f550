namespace ICAL.Invoices.SAP
{
    /// <summary>
    /// Setting categories (the section table ids) that the SAP components read.
    /// </summary>
    public static class CategoryNames
    {
        public const string SAP = "SAP";
    }
}
