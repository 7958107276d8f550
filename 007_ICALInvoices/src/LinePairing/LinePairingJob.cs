/*
 * Holds everything one pairing run works from: the document, its line items table, the PO lines,
 * and lookup data such as company data, tax info, misc account data and a vendor address lookup.
 * The GR lines, service lines, conditions and account lists are not stored separately but are
 * derived by walking the PO lines and each PO line's GR lines, skipping any null child lists. Only
 * the flattened GR list is cached, and the POLines setter and Add clear that cache so the next
 * read rebuilds it. Both constructors replace CompanyData, MiscAccountsData and
 * VendorAddressLookup with new instances.
 */
using System;
using System.Collections.Generic;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing.Processing;

namespace ICAL.Invoices.LinePairing
{
    /// <summary>
    /// the unit of work we pass to Invoices Engine
    /// </summary>
    public class LinePairingJob
    {
        #region members
        private List<POLine> poLines = new List<POLine>();
        /// <summary>
        /// Lazily built flat list of GR lines; null means it must be rebuilt on the next GRLines
        /// read.
        /// </summary>
        private List<GRLine> grLines;
        private CompanyData companyData = new CompanyData();
        #endregion
        #region properties
        public IDocument Document { get; private set; }
        public LineItemsTable Table { get; private set; }
        public List<POLine> POLines
        {
            get { return poLines; }
            // Replacing the PO lines clears the GR cache, because the cached GR lines came from
            // the old PO lines.
            set { poLines = value; grLines = null; }
        }
        /// <summary>
        /// Get the GR lines associated with the PO Lines
        /// </summary>
        internal List<GRLine> GRLines
        {
            get
            {
                // The list is rebuilt only when the cache is null, so GR lines edited in place on
                // a PO line after a read are not seen until POLines is set or Add is called.
                if (grLines == null)
                {
                    grLines = new List<GRLine>();

                    foreach (POLine poLine in poLines)
                    {
                        if (poLine.GRLines != null)
                        {
                            grLines.AddRange(poLine.GRLines);
                        }
                    }
                }

                return grLines;
            }
        }

        [Obsolete]
        internal List<AccountingData> ServiceAccounts
        {
            get
            {
                // Accounts come from two places on each GR line: its own ServiceAccounts list and
                // the ServiceAccount of each of its service lines, with nulls skipped; the list is
                // rebuilt on every read.
                List<AccountingData> sas = new List<AccountingData>();
                foreach (POLine poLine in poLines)
                {
                    if (poLine.GRLines != null)
                    {
                        foreach (GRLine gr in poLine.GRLines)
                        {
                            if (gr.ServiceAccounts != null)
                            {
                                foreach (AccountingData ad in gr.ServiceAccounts)
                                {
                                    sas.Add(ad);
                                }
                            }
                            if (gr.ServiceLines != null)
                            {
                                foreach (ServiceLine sl in gr.ServiceLines)
                                {
                                    if (sl.ServiceAccount != null)
                                    {
                                        sas.Add(sl.ServiceAccount);
                                    }
                                }
                            }
                        }
                    }
                }

                return sas;
            }
        }

        public CompanyData CompanyData
        {
            get { return companyData; }
            // A null assignment becomes an empty CompanyData, so readers never get null from this
            // property.
            set { companyData = (value != null) ? value : new CompanyData(); }
        }

        public TaxInfo[] TaxInfo { get; set; }

        /// <summary>
        /// Given for debugging purposes only
        /// </summary>
        internal List<ConditionData> CondData
        {
            get
            {
                // A new list is built on every read, so adding to or removing from the result
                // leaves the PO lines untouched.
                var condData = new List<ConditionData>();
                foreach (POLine poLine in poLines)
                {
                    if (poLine.Conditions != null)
                    {
                        condData.AddRange(poLine.Conditions);
                    }
                }

                return condData;
            }
        }
        /// <summary>
        /// this is the owner of the PO (this City, County etc)
        /// </summary>
        public string OrderVendor { get; set; }

        public List<AccountingData> POAccounts
        {
            get
            {
                // Concatenates each PO line's POAccounts in PO line order; the list is not cached.
                List<AccountingData> pas = new List<AccountingData>();

                foreach (POLine poLine in poLines)
                {
                    pas.AddRange(poLine.POAccounts);
                }

                return pas;
            }
        }

        public List<MiscAccData> MiscAccountsData { get; set; }
        public IVendorAddressLookup VendorAddressLookup { get; set; }
        #endregion

        #region public functions
        /// <summary>
        /// Unlike the two-argument constructor, this one takes the PO lines up front.
        /// </summary>
        public LinePairingJob(IDocument doc, LineItemsTable table, List<POLine> poLines)
        {
            Document = doc;
            Table = table;
            // Assigning through the setter rather than the field also clears the GR cache.
            POLines = poLines;
            CompanyData = new CompanyData();
            MiscAccountsData = new List<MiscAccData>();
            VendorAddressLookup = new VendorAddressLookup();
        }

        public LinePairingJob(IDocument doc, LineItemsTable table)
        {
            Document = doc;
            Table = table;
            POLines = new List<POLine>();
            CompanyData = new CompanyData();
            MiscAccountsData = new List<MiscAccData>();
            VendorAddressLookup = new VendorAddressLookup();
        }

        public void Add(POLine poLine)
        {
            poLines.Add(poLine);
            grLines = null; // trigger to recalc gr data
        }

        internal List<ServiceLine> GetServiceLines()
        {
            // Flattens the service lines of every GR line of every PO line, keeping that nesting
            // order.
            var ses = new List<ServiceLine>();

            foreach (POLine poLine in poLines)
            {
                if (poLine.GRLines != null)
                {
                    foreach (GRLine gr in poLine.GRLines)
                    {
                        if (gr.ServiceLines != null)
                        {
                            ses.AddRange(gr.ServiceLines);
                        }
                    }
                }
            }

            return ses;
        }
        #endregion
    }

}
