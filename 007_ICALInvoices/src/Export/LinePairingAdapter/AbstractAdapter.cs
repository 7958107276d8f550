using System;
using System.Collections.Generic;

using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;

namespace ICAL.Invoices.Export.LinePairingAdapter
{
    /// <summary>
    /// This adapter provides LPDocument a way to look up vendor addresses
    /// using Invoices' AddressSearchField instance.
    /// </summary>
    public class LPVendorAddressLookup : IVendorAddressLookup
    {
        private ICAL.Invoices.Component.IAddressSearchField searchField;

        /// <summary>
        /// Creates a new instance of the LPVendorAddressLookup class.
        /// </summary>
        /// <param name="searchField">The AddressSearchField instance.</param>
        public LPVendorAddressLookup(ICAL.Invoices.Component.IAddressSearchField searchField)
        {
            this.searchField = searchField;
        }

        #region IVendorAddressLookup Members

        /// <summary>
        /// Gets the vendor address for a vendor.
        /// </summary>
        /// <param name="vendorId">The vendor ID.</param>
        public ICAL.Invoices.Data.VendorAddress GetVendorAddress(string vendorId)
        {
            return this.searchField.GetAddress(vendorId);
        }

        #endregion
    }

    /// <summary>
    /// Adapts a ICandidate instance to a Line Pairing's equivalent.
    /// </summary>
    public class FieldCandidateAdapter : IFieldCandidate
    {
        /// <summary>
        /// Gets the covered ICandidate instance.
        /// </summary>
        public ICandidate Candidate
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the line number of the candidate.
        /// </summary>
        public int LineNo
        {
            get;
            private set;
        }

        #region IFieldCandidate Members

        /// <summary>
        /// Gets the location of the candidate in screen pixel.
        /// </summary>
        public Location Location
        {
            // Location is built from the four edges: Top 100, Left 40, Height 20, Width 60 gives
            // bottom 120 and right 100.
            get { return new Location(this.Candidate.Top, this.Candidate.Left, this.Candidate.Top + this.Candidate.Height, this.Candidate.Left + this.Candidate.Width); }
        }

        /// <summary>
        /// Gets the page index of the candidate.
        /// </summary>
        public int PageNo
        {
            // This is the 0-based PageIndex, not the 1-based number written to the OCR XML.
            get { return this.Candidate.PageIndex; }
        }

        /// <summary>
        /// Gets the text of the candidate.
        /// </summary>
        public string Text
        {
            get { return this.Candidate.Text; }
        }

        #endregion

        /// <summary>
        /// Creates a new instance of the FieldCandidateAdapter class.
        /// </summary>
        /// <param name="candidate">The ICandidate instance.</param>
        /// <param name="lineNo">The line number of the candidate.</param>
        public FieldCandidateAdapter(ICandidate candidate, int lineNo)
        {
            Candidate = candidate;
            // LineNo is set when the adapter is built and not derived from the candidate
            // afterwards.
            LineNo = lineNo;
        }
    }

    /// <summary>
    /// Adapts the exported document into the format required by the Line Pairing library.
    /// </summary>
    public class LPDocument : IDocument
    {
        /// <summary>
        /// Each property below reads its value from the invoice document once and then returns the
        /// cached value on later calls.
        /// </summary>
        private InvoiceDocument invoiceDoc;

        private float? amountTax;
        private float? amountTotal;
        private float? amountWithholdingTax;
        private string companyCode;
        private string documentType;
        private float? hst;
        private float? icms;
        private string invoiceNumber;
        private float? isrRetention;
        private string poExtension;
        private string poNumber;
        private List<IFieldCandidate> poNumberCandidates;
        private string poType;
        private float? pst;
        private string text;
        private bool? thirdPartyFreight;
        private ICAL.Invoices.Data.Tolerance tolerance;
        private List<VATTableRow> vatTable;
        private string vendorId;

        /// <summary>
        /// Creates a new instance of the LPDocument.
        /// </summary>
        /// <param name="invoiceDocument">The InvoiceDocument.</param>
        public LPDocument(InvoiceDocument invoiceDocument)
        {
            this.invoiceDoc = invoiceDocument;
        }

        #region IDocument Members

        /// <summary>
        /// Gets the routed invoice document.
        /// </summary>
        public InvoiceDocument InvoiceDocument
        {
            get { return this.invoiceDoc; }
        }

        /// <summary>
        /// Gets the AmountTax field value.
        /// </summary>
        public float AmountTax
        {
            get
            {
                if (!this.amountTax.HasValue)
                {
                    // The amount is cast to float, so the value is rounded to float precision and
                    // may differ slightly from the source amount.
                    this.amountTax = (float)this.invoiceDoc.GetFieldValueAsAmount("AmountTax", false);
                }
                return this.amountTax.Value;
            }
        }

        /// <summary>
        /// Gets the AmountTotal field value.
        /// </summary>
        public float AmountTotal
        {
            get
            {
                if (!this.amountTotal.HasValue)
                {
                    this.amountTotal = (float)this.invoiceDoc.GetFieldValueAsAmount("AmountTotal", false);
                }
                return this.amountTotal.Value;
            }
        }

        /// <summary>
        /// Gets the AmountWithholdingTax field value.
        /// </summary>
        public float AmountWithholdingTax
        {
            get
            {
                if (!this.amountWithholdingTax.HasValue)
                {
                    this.amountWithholdingTax = (float)this.invoiceDoc.GetFieldValueAsAmount("AmountWithholdingTax", false);
                }
                return this.amountWithholdingTax.Value;
            }
        }

        /// <summary>
        /// Gets the company code.
        /// </summary>
        public string CompanyCode
        {
            get
            {
                // A null field value is not cached, so a missing field is looked up again on each
                // access.
                if (this.companyCode == null)
                {
                    this.companyCode = this.invoiceDoc.GetFieldValue("CompanyCode", null);
                }
                return this.companyCode;
            }
        }

        /// <summary>
        /// Gets the document type.
        /// </summary>
        public string DocumentType
        {
            get
            {
                if (this.documentType == null)
                {
                    this.documentType = this.invoiceDoc.GetFieldValue("DocumentType", null);
                }
                return this.documentType;
            }
        }

        /// <summary>
        /// Gets the HST field value.
        /// </summary>
        public float? HST
        {
            get
            {
                if (!this.hst.HasValue)
                {
                    // Although the property type is nullable, the getter always fills the cache,
                    // so it never returns null.
                    this.hst = (float)this.invoiceDoc.GetFieldValueAsAmount("HST", false);
                }
                return this.hst.Value;
            }
        }

        /// <summary>
        /// Gets the ICMS field value.
        /// </summary>
        public float? ICMS
        {
            get
            {
                if (!this.icms.HasValue)
                {
                    this.icms = (float)this.invoiceDoc.GetFieldValueAsAmount("ICMS", false);
                }
                return this.icms.Value;
            }
        }

        /// <summary>
        /// Gets the invalid reason code of the document, if any.
        /// </summary>
        public InvalidReasonCode InvalidReason
        {
            // Only the rule ID THIRDPARTYFREIGHT maps to ThirdPartyFreight; no invalid reason, or
            // any other rule, gives Other.
            get { return this.invoiceDoc.InvalidReason == null ? InvalidReasonCode.Other : (this.invoiceDoc.InvalidReason.RuleID != "THIRDPARTYFREIGHT" ? InvalidReasonCode.Other : InvalidReasonCode.ThirdPartyFreight); }
        }

        /// <summary>
        /// Gets a value indicating whether the document is invalid because of a shared freight.
        /// </summary>
        public bool IsInvalidReasonThirdPartyFreight
        {
            get { return this.InvalidReason == InvalidReasonCode.ThirdPartyFreight; }
        }

        /// <summary>
        /// Gets the InvoiceNumber field value.
        /// </summary>
        public string InvoiceNumber
        {
            get
            {
                if (this.invoiceNumber == null)
                {
                    this.invoiceNumber = this.invoiceDoc.GetFieldValue("InvoiceNumber", null);
                }
                return this.invoiceNumber;
            }
        }

        /// <summary>
        /// Gets the ISRRetention field value.
        /// </summary>
        public float? ISRRetention
        {
            get
            {
                if (!this.isrRetention.HasValue)
                {
                    this.isrRetention = (float)this.invoiceDoc.GetFieldValueAsAmount("ISRRetention", false);
                }
                return this.isrRetention.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether line limits have been exceeded.
        /// </summary>
        public bool MultiLineLimits
        {
            get { return this.invoiceDoc.MultiLineLimits; }
        }

        /// <summary>
        /// Gets the POExtension field value.
        /// </summary>
        public string POExtension
        {
            get
            {
                if (this.poExtension == null)
                {
                    this.poExtension = this.invoiceDoc.GetFieldValue("POExtension", null);
                }
                return this.poExtension;
            }
        }

        /// <summary>
        /// Gets the PONumber field value.
        /// </summary>
        public string PONumber
        {
            get
            {
                if (this.poNumber == null)
                {
                    this.poNumber = this.invoiceDoc.GetFieldValue("PONumber", null);
                }
                return this.poNumber;
            }
        }

        /// <summary>
        /// Gets the possible PONumber candidates.
        /// </summary>
        public List<IFieldCandidate> PONumberCandidates
        {
            get
            {
                if (this.poNumberCandidates == null)
                {
                    this.poNumberCandidates = new List<IFieldCandidate>();

                    // A document without a PONumber field gets an empty list, which is cached like
                    // a filled one.
                    if (this.invoiceDoc.FieldExists("PONumber"))
                    {
                        ICandidateList candidates = this.invoiceDoc.GetCandidateList("PONumber", true);
                        for (int i = 0; i < candidates.Count; i++)
                        {
                            // The line index of the candidate's first word becomes the candidate's
                            // line number.
                            int lineNo = this.invoiceDoc.Workdoc.GetWord(candidates[i].GetWordID(0)).LineIndex;
                            this.poNumberCandidates.Add(new FieldCandidateAdapter(candidates[i], lineNo));
                        }
                    }
                }
                return this.poNumberCandidates;
            }
        }

        /// <summary>
        /// Gets the POType field value.
        /// </summary>
        public string POType
        {
            get
            {
                if (this.poType == null)
                {
                    this.poType = this.invoiceDoc.GetFieldValue("POType", null);
                }
                return this.poType;
            }
        }

        /// <summary>
        /// Gets the PST field value.
        /// </summary>
        public float PST
        {
            get
            {
                if (!this.pst.HasValue)
                {
                    this.pst = (float)this.invoiceDoc.GetFieldValueAsAmount("PST", false);
                }
                return this.pst.Value;
            }
        }

        /// <summary>
        /// Gets the OCR text of the document.
        /// </summary>
        public string Text
        {
            get
            {
                if (this.text == null)
                {
                    this.text = this.invoiceDoc.Workdoc.Text;
                }
                return this.text;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the freight value has been identified
        /// as a 3rd party freight.
        /// </summary>
        public bool ThirdPartyFreight
        {
            get
            {
                if (!this.thirdPartyFreight.HasValue)
                {
                    string storageFieldValue = this.invoiceDoc.Workdoc.GetStorageFieldValue("ThirdPartyFreight");
                    // Only the exact, case-sensitive value YES counts as true; a missing value or
                    // anything else is false.
                    this.thirdPartyFreight = (storageFieldValue != null ? storageFieldValue == "YES" : false);
                }
                return this.thirdPartyFreight.Value;
            }
        }

        /// <summary>
        /// Gets Tolerance instance of the document.
        /// </summary>
        public ICAL.Invoices.Data.Tolerance Tolerance
        {
            get
            {
                if (this.tolerance == null)
                {
                    this.tolerance = this.invoiceDoc.Tolerance;
                }
                return this.tolerance;
            }
        }

        /// <summary>
        /// Gets the VAT table.
        /// </summary>
        public List<VATTableRow> VATTable
        {
            get
            {
                if (this.vatTable == null)
                {
                    this.vatTable = new List<VATTableRow>();
                    if (this.invoiceDoc.VATTable != null)
                    {
                        for (int i = 0; i < this.invoiceDoc.VATTable.RowCount; i++)
                        {
                            string taxAmount = this.invoiceDoc.VATTable.GetTaxAmount(i);
                            // Only the tax amount of each VAT row is carried over.
                            this.vatTable.Add(new VATTableRow((float)AmountUtils.ParseAmount(taxAmount, false)));
                        }
                    }
                }
                return this.vatTable;
            }
        }

        /// <summary>
        /// Gets the VendorID field value.
        /// </summary>
        public string VendorID
        {
            get
            {
                if (this.vendorId == null)
                {
                    this.vendorId = this.invoiceDoc.GetFieldValue("VendorID", null);
                }
                return this.vendorId;
            }
        }

        /// <summary>
        /// Gets the amount value of a field.
        /// </summary>
        /// <param name="fieldName">The field name.</param>
        public float GetFieldValueAsAmount(string fieldName)
        {
            return (float)this.invoiceDoc.GetFieldValueAsAmount(fieldName, false);
        }

        /// <summary>
        /// Gets the line number part of a field candidate if possible.
        /// 
        /// We scan the OCR text line containing the last word of the candidate searching
        /// for a potential line number. The criteria for a potential line number is:
        ///     - It should come after the last word of the candidate
        ///     - It should be numeric as determined by the IsNumeric method
        ///     - It should be not more than 1 inch (100 pts) apart from the last word
        /// </summary>
        /// <param name="fieldCandidate">The candidate.</param>
        /// <returns>The line number string; Otherwise null.</returns>
        public string GetLineNo(IFieldCandidate fieldCandidate)
        {
            // Only candidates built by this adapter can be resolved; any other IFieldCandidate
            // yields null.
            FieldCandidateAdapter candidate = (fieldCandidate as FieldCandidateAdapter);
            if (candidate == null)
            {
                return null;
            }

            ICandidate fieldCand = candidate.Candidate;
            if (fieldCand.WordCount <= 0)
            {
                return null;
            }

            IWorkdoc workdoc = this.invoiceDoc.Workdoc;

            // The search starts from the line of the candidate's last word.
            ITextBlock textLine = workdoc.GetTextLine(fieldCand.GetWord(fieldCand.WordCount - 1).LineIndex);
            if (textLine == null)
            {
                return null;
            }

            for (int i = 0; i < textLine.WordCount; i++)
            {
                int wordID = textLine.GetWordID(i);
                // The last word must not be the last on its line, since a line number has to
                // follow it.
                if (wordID == fieldCand.GetWordID(fieldCand.WordCount - 1) && i < textLine.WordCount - 1)
                {
                    IWord fieldCandWord = workdoc.GetWord(wordID);

                    // find any numeric word 1 inch away from the last word
                    for (int j = i + 1; j < textLine.WordCount; j++)
                    {
                        int potentialWordID = textLine.GetWordID(j);
                        IWord potentialWord = workdoc.GetWord(potentialWordID);

                        if (StringUtils.IsNumeric(workdoc.GetWord(potentialWordID).Text, false) &&
                            potentialWord.Left - (fieldCandWord.Left + fieldCandWord.Width) <= 100)
                        {
                            // The first qualifying word wins; later numeric words on the line are
                            // not considered.
                            return potentialWord.Text;
                        }
                    }
                }
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// A simplistic ISettings implementation that uses Invoices setting store.
    /// </summary>
    public class LPSettings : ISettings
    {
        /// <summary>
        /// Gets the underlying Invoices setting store.
        /// </summary>
        public ICAL.Invoices.Component.IProjectSettingStore Settings { get; set; }

        /// <summary>
        /// Creates a new instance of the LPSettings class.
        /// </summary>
        public LPSettings()
        {
            Settings = null;
        }

        /// <summary>
        /// Creates a new instance of the LPSettings class.
        /// </summary>
        /// <param name="settingsStore">An instance of IProjectSettingStore.</param>
        public LPSettings(ICAL.Invoices.Component.IProjectSettingStore settingsStore)
        {
            Settings = settingsStore;
        }

        #region ISettings Members

        /// <summary>
        /// Gets the value of a key from a dictionary.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="dictionary">The dictionary.</param>
        public string Get(string key, string dictionary)
        {
            if (Settings == null)
            {
                return null;
            }

            return Settings.GetStringSetting(dictionary, key, null);
        }

        /// <summary>
        /// Gets the value of a boolean key from a dictionary.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="defaultValue">The default value if the key is not defined in the dictionary.</param>
        public bool GetBool(string key, string dictionary, bool defaultValue)
        {
            if (Settings == null ||
                string.IsNullOrEmpty(Settings.GetStringSetting(dictionary, key, null)))
            {
                return defaultValue;
            }

            return Settings.GetBooleanSetting(dictionary, key, defaultValue);
        }

        /// <summary>
        /// Gets the value of an int key from a dictionary.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="defaultValue">The default value if the key is not defined in the dictionary.</param>
        public int GetInt(string key, string dictionary, int defaultValue)
        {
            if (Settings == null ||
                string.IsNullOrEmpty(Settings.GetStringSetting(dictionary, key, null)))
            {
                return defaultValue;
            }

            return Settings.GetIntSetting(dictionary, key, defaultValue);
        }

        /// <summary>
        /// Gets the value of a list key from a dictionary.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="separator">The list separator.</param>
        /// <param name="convertToUpperCase">Value indicating whether the list items should be converted to uppercase.</param>
        public List<string> GetList(string key, string dictionary, char separator, bool convertToUpperCase)
        {
            if (Settings == null)
            {
                return new List<string>();
            }

            // With a store present, the list is split from whatever Get returns, including null
            // when the key is missing.
            return new List<string>(StringUtils.Split(Get(key, dictionary), separator, convertToUpperCase));
        }

        #endregion
    }
}
