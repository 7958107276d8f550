using ICAL.ComponentAccess;
using ICAL.Framework;
using ICAL.Framework.Util;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using System.Collections.Generic;

namespace ICAL.Invoices.Event.Document.PostExtract
{
    public class SearchFieldCandidateCheck : DocumentPostExtractRule
    {
        protected bool employee;
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchFieldCandidateCheck" /> class.
        /// </summary>
        /// <param name="ctx">Project context object.</param>
        /// <param name="employee">if true, use employee search field, else vendor search field.</param>
        public SearchFieldCandidateCheck(ProjectContext ctx, bool employee = false) : base(ctx)
        {
            this.employee = employee;
        }

        /// <summary>
        /// Executes the checks to refine vendor search candidates.
        /// </summary>
        /// <param name="doc">Extracted document object.</param>
        /// <param name="vendorAddress">Vendor adress object found by search.</param>
        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {
            bool removeCandidate = false;
            IWorkdoc workdoc = doc.Workdoc;
            IAddressSearchField searchField = employee ? ctx.EmployeeAddressFieldFactory.GetAddressSearchField(doc.Workdoc) : ctx.VendorAddressFieldFactory.GetAddressSearchField(doc.Workdoc);
            // If there is no search field then just return.
            if (searchField == null)
                return;

            bool refineVendorExtr = !employee && Settings.GetBooleanSetting("VND", "RefineVendorExtraction", true);
            ICandidateList candidateList = searchField.Candidates;
            UserExitFilterAddressSearch  filterSearch = employee ? ctx.UserExits.FilterEmployeeSearch : ctx.UserExits.FilterVendorSearch;
            // Refine the candidates by removing any that don't appear to be a match
            if (refineVendorExtr || filterSearch != null)
            {
                // Going backwards keeps lower indexes valid while candidates are removed.
                for (int i = candidateList.Count - 1; i >= 0; i--)
                {
                    VendorAddress vendorAddr = searchField.GetAddress(i);
                    ICandidate candidate = candidateList[i];
                    if (refineVendorExtr)
                    {
                        //Ranking first extracted vendor candidates
                        int weight = VendorUtils.ValidateVendorInfo(doc, vendorAddr);
                        // Example: a validation result of 25 adds 0.25 to the weight.
                        candidate.Weight += ((float)weight / 100);
                    }
                    if (filterSearch != null)
                    {
                        // Reset before each call so a removal from an earlier candidate does not
                        // carry over.
                        removeCandidate = false;
                        string sUserMessage = "";
                        filterSearch(workdoc, candidate, vendorAddr, ref sUserMessage, ref removeCandidate);
                        if (removeCandidate)
                        {
                            candidateList.Remove(i);
                        }
                    }
                }
            }
            // Sorting puts the highest weight at index 0, which AssignBestCandidate checks.
            candidateList.SortByWeight(true);

            // BR 594 - Clearing the vendor and employee threshold. So accepting any weight during
            // search threshold and then assigning the candidate with the highest weight.
            if (AssignBestCandidate(searchField))
            {
                // Both address and candidate are read at index 0, which is valid only if the
                // search field order matches the sorted candidate list.
                vendorAddress = searchField.Count > 0 ? searchField.GetAddress(0) : null;
            }
        }

        /// <summary>
        /// Checks whether the first item in the search results list can be assigned,
        /// i.e. whether its weight reaches the minimum threshold of the search field.
        /// </summary>
        /// <param name="searchField">Address search field.</param>
        /// <returns>True if the first candidate reaches the threshold, false otherwise</returns>
        protected virtual bool AssignBestCandidate(IAddressSearchField searchField)
        {
            if (searchField.Count > 0 && searchField.Candidates[0].Weight >= searchField.MinThreshold)
            {
                return true;
            }
            return false;
        }
    }
}
