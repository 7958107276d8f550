/*
 * Runs an extra vendor address search built from page regions around the bill-to block, when the
 * VND setting UseBillToBasedVendorExtraction is on. The topmost bill-to name candidate locates the
 * block. Text above it, a 200-high strip of the page half beside it, and the bottom fifth of the
 * page are joined. The result goes to the address search field only if it holds at least 40
 * letters, digits or spaces.
 */
using System;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util.FieldAccess;
using ICAL.Invoices.Component;
using ICAL.ComponentAccess;

namespace ICAL.Invoices.Event.Document.PostExtract
{
    public class BillToBasedVendorExtraction : DocumentPostExtractRule
    {
        public BillToBasedVendorExtraction(ProjectContext ctx) : base(ctx)
        {
        }

        /// <summary>Finds the topmost candidate of the bill-to name field.</summary>
        /// <param name="billToNameField">bill-to name field</param>
        private ICandidate FindBestTop(IFieldAccessor billToNameField)
        {
            ICandidateList candidatelist = billToNameField.Candidates;
            ICandidate bestCandidate = null;

            for (int i = 0; i < candidatelist.Count; i++)
            {
                ICandidate currntCandidate = candidatelist[i];
                // Ties keep the earlier candidate; an empty list returns null, and Execute then
                // does nothing.
                if (bestCandidate == null || currntCandidate.Top < bestCandidate.Top)
                {
                    bestCandidate = currntCandidate;
                }
            }

            return bestCandidate;
        }

        /// <summary>Checks that the text holds at least 40 letters, digits or spaces.</summary>
        /// <param name="searchText">string</param>
        private static bool CheckLength(string searchText)
        {
            int length = 0;
            // Counting stops at 40, so long texts are not scanned to the end.
            for (int i = 0; i < searchText.Length && length < 40; i++)
            {
                if (Char.IsLetterOrDigit(searchText[i]) || searchText[i] == ' ')
                {
                    length++;
                }
            }

            return length >= 40;
        }

        public override void Execute(PostExtractDocument doc, ref VendorAddress vendorAddress)
        {
            string searchText;
            int pagewidth = 0;
            int blocktop = 0;
            int blockleft = 0;
            int blockright = 0;

            if (!Settings.GetBooleanSetting("VND", "UseBillToBasedVendorExtraction"))
                return;

            IFieldAccessor billToNameField = GetField(doc, "BillToName");
            ICandidate bestCandidate = FindBestTop(billToNameField);

            if (bestCandidate != null)
            {
                // All regions come from the first page, and its image width sets the half-page
                // split.
                IImage image = doc.Workdoc.GetImage(0);
                pagewidth = image.Width;
                blocktop = bestCandidate.Top;
                blockleft = bestCandidate.Left;
                blockright = blockleft + bestCandidate.Width;

                // Takes text across the full width, from the page top down to five above the
                // block.
                searchText = doc.Workdoc.GetTextForPageArea(0, 0, 0, pagewidth, blocktop - 5, true);

                // Bill-to block on the right half: also take the left half beside it.
                if (blockleft >= pagewidth / 2)
                {
                    searchText += doc.Workdoc.GetTextForPageArea(0, 0, bestCandidate.Top, pagewidth / 2, 200, true);
                }
                else if (blockright <= pagewidth / 2)
                {
                    // Bill-to block on the left half: also take the right half beside it.
                    searchText += doc.Workdoc.GetTextForPageArea(0, pagewidth / 2, blocktop, pagewidth / 2, 200, true);
                }

                // The bottom fifth starts at Height / 5 * 4 in integer math, e.g. 1000 gives 800.
                searchText = searchText + doc.Workdoc.GetTextForPageArea(0, 0, image.Height / 5 * 4, pagewidth, image.Height, true);

                IAddressSearchField invAddressSearchField = ctx.VendorAddressFieldFactory.GetAddressSearchField(doc.Workdoc);
                // Shorter texts are not searched at all.
                if (CheckLength(searchText))
                {
                    invAddressSearchField.Search(searchText);
                }
            }
        }
    }

}
