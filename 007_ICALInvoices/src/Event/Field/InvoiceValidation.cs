namespace ICAL.Invoices.Event.Field
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;

    using ICAL.ComponentAccess;
    using ICAL.Framework.Event.Field;
    using ICAL.Framework.UserInteraction;
    using ICAL.Framework.Util;
    using ICAL.Framework.Util.Numbers;
    using ICAL.Invoices.Data;
    using ICAL.Invoices.Component;
    using ICAL.Invoices.Util;

    namespace Invoices
    {
        /// <summary>
        /// This class implements the field post analysis event handler for the <i>ACCOUNTNUMBER</i> field.
        /// </summary>
        /// <remarks>
        /// An account number holds digits, so candidates without any, and page numbers, are dropped.
        /// </remarks>
        public class AccountNumberPostAnalysis : FieldPostAnalysisEventHandler, IFieldPostAnalysisEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AccountNumberPostAnalysis"/> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public AccountNumberPostAnalysis(ProjectContext ctx)
                : base(ctx)
            {
            }

            public void PostAnalysis(IWorkdoc workdoc, ICandidateList candidateList)
            {
                this.RemoveNoNumberCandidates(candidateList);
            }
        }

        /// <summary>
        /// This class implements the field post analysis event handler for the <i>DELIVERYNOTE</i> field.
        /// </summary>
        /// <remarks>
        /// A delivery note number holds digits, so candidates without any, and page numbers, are dropped.
        /// </remarks>
        public class DeliveryNotePostAnalysis : FieldPostAnalysisEventHandler, IFieldPostAnalysisEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="DeliveryNotePostAnalysis"/> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public DeliveryNotePostAnalysis(ProjectContext ctx)
                : base(ctx)
            {
            }

            public void PostAnalysis(IWorkdoc workdoc, ICandidateList candidateList)
            {
                this.RemoveNoNumberCandidates(candidateList);
            }
        }

        /// <summary>
        /// This class implements the field post analysis event handler for the <i>DOCUMENTTYPE</i> field.
        /// </summary>
        /// <remarks>
        /// The field's candidates are the words that the DTY format definitions find, the markers of a
        /// credit note; each one is given the value it stands for, CREDIT, which the validation accepts.
        /// </remarks>
        public class DocumentTypePostAnalysis : FieldPostAnalysisEventHandler, IFieldPostAnalysisEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="DocumentTypePostAnalysis"/> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public DocumentTypePostAnalysis(ProjectContext ctx)
                : base(ctx)
            {
            }

            public void PostAnalysis(IWorkdoc workdoc, ICandidateList candidateList)
            {
                for (int i = 0; candidateList != null && i < candidateList.Count; i++)
                {
                    candidateList[i].Text = Constants.DOCTYPE_CREDIT;
                }
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>DUEDATE</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="DateFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class DueDateValidate : DateFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="DueDateValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public DueDateValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, false, true);
            }

            /// <summary>
            /// Validates the invoice's <i>DUEDATE</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);

                // Customer hooks run last, so they see the result of the built-in checks and can
                // override it.
                if (this.ctx.UserExits.DueDateValidate != null)
                {
                    this.ctx.UserExits.DueDateValidate(field, workdoc, ref valid);
                }
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>EMPLOYEEID</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class EmployeeIDValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="EmployeeIDValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public EmployeeIDValidate(ProjectContext ctx)
                : base(ctx)
            {
                this.vendorUtils = new ICAL.Invoices.Util.VendorUtils(this.Settings);
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, true, true);
            }

            /// <summary>
            /// Validates the invoice's <i>EMPLOYEEID</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                // The field starts valid with no message, so that an error left from an earlier
                // run does not survive when the text has changed.
                valid = true;
                field.Valid = true;
                field.ErrorDescription = null;
                var doc = new InvoiceDocument(this.ctx, workdoc);
                // When no employee address factory is set up, the service stays null and any
                // non-empty employee ID is then marked invalid below.
                var empAddrService = this.ctx.EmployeeAddressFieldFactory != null
                                         ? this.ctx.EmployeeAddressFieldFactory.GetAddressSearchField(doc.Workdoc)
                                         : null;

                this.ValidateWithFieldSettings(field, doc, ref valid);

                string internalName = this.ctx.FieldNameMapping.GetInternalName(field.Name);
                var fieldSettings = this.ctx.FieldSettingsLookup.GetFieldSettings(internalName);

                if (fieldSettings.Active)
                {
                    if (!string.IsNullOrEmpty(field.Text))
                    {
                        // The raw text is adjusted before the lookup, so the address search uses
                        // the adjusted form of the ID.
                        var employeeId = this.vendorUtils.AdjustEmployeeID(field.Text, true);
                        var address = empAddrService != null ? empAddrService.GetAddress(employeeId) : null;
                        // A missing address and an address without an ID are treated alike: the ID
                        // is invalid and the linked address field is cleared.
                        if (string.IsNullOrEmpty(address?.ID))
                        {
                            valid = false;
                            // The "EmployeeID" field of the document is marked, not only the field
                            // that was passed in, so both show as invalid.
                            doc.GetField("EmployeeID").Valid = false;
                            field.ErrorDescription = this.GetErrorMessage(176, null);
                            doc.EmployeeAddressField.SetAddress(null, null);
                        }
                        else
                        {
                            doc.EmployeeAddressField.SetAddress(address, null);
                        }
                    }
                    else
                    {
                        // An empty ID clears any address left from an earlier value before the
                        // export rule decides whether the ID is required.
                        doc.EmployeeAddressField.SetAddress(null, null);

                        this.RequireForMarkViewNonPoInvoice(doc, field, ref valid);
                    }
                }

                // The hook runs after the address lookup, so it can change the result that the
                // lookup produced.
                if (this.ctx.UserExits.EmployeeIDValidate != null)
                {
                    this.ctx.UserExits.EmployeeIDValidate(field, workdoc, ref valid);
                }
            }

            /// <summary>
            /// When exporting to MarkView, a NON-PO invoice requires an EmployeeID.
            /// </summary>
            /// <param name="invDoc">The invoice document.</param>
            /// <param name="field">The EmployeeID field.</param>
            /// <param name="valid">Set to <c>false</c> if the EmployeeID is required but missing.</param>
            private void RequireForMarkViewNonPoInvoice(InvoiceDocument invDoc, IField field, ref bool valid)
            {
                bool checkIfExportingToMV = this.Settings.GetBooleanSetting("EXP", "ExportToMarkview", false);

                if (!checkIfExportingToMV)
                {
                    return;
                }

                var invTypeField = invDoc.GetField("InvoiceType");
                // The comparison is ordinal, so only the exact text "NON-PO" makes a missing
                // employee ID an error; "non-po" or a padded value does not.
                if (string.CompareOrdinal("NON-PO", invTypeField.Text) == 0)
                {
                    valid = false;
                    field.ErrorDescription = this.GetFieldErrorMessage(162, field.Name, "%FLD"); 
                }
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>EXCHANGERATE</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class ExchangeRateValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ExchangeRateValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public ExchangeRateValidate(ProjectContext ctx)
                : base(ctx)
            {
                //EXCHANGERATE is not verified against tolerances as many invoices use the format 500.000 without decimals.
                this.EnableAmountCrossValidation = false;
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, true, false);
            }

            /// <summary>
            /// Validates the invoice's <i>EXCHANGERATE</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>HST</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="AmountFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class HSTValidate : AmountFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="HSTValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public HSTValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, true, false);
            }

            /// <summary>
            /// Validates the <i>HST</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);
            }
        }

        /// <summary>
        /// This class implements the field post analysis event handler for the <i>IBAN</i> field.
        /// </summary>
        public class IBANPostAnalyisis : FieldPostAnalysisEventHandler, IFieldPostAnalysisEventHandler
        {
            /// <summary>
            /// Represents a basic IBAN structure, it includes the following constraints:
            /// - beginning with two letters indicating the country
            /// - two check digits followed by 11-30 alphanumeric characters
            /// </summary>
            private static readonly Regex basicIBANStructure = new Regex("^[A-Z]{2}\\d{2}[0-9a-zA-Z]{11,30}$");

            /// <summary>
            /// Initializes a new instance of the <see cref="IBANPostAnalyisis"/> class.
            /// </summary>
            /// <param name="ctx">The context for this field validation event.</param>
            public IBANPostAnalyisis(ProjectContext ctx)
                : base(ctx)
            {
            }

            public void PostAnalysis(IWorkdoc workdoc, ICandidateList candidateList)
            {
                // iterate from the back to not affect the iteration list changing (lambda to list) access by remove
                for (int i = candidateList == null ? -1 : candidateList.Count - 1; i >= 0; i--)
                {
                    var candidateInfo = candidateList[i];

                    // Remove whitespaces from the candidate for the regexp check.
                    if (!basicIBANStructure.IsMatch(candidateInfo.Text.Replace(" ", "")))
                    {
                        candidateList.Remove(i);
                    }
                }
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>IBAN</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class IBANValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="IBANValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public IBANValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, true, false);
            }

            /// <summary>
            /// Validates the <i>IBAN</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);
            }

            /// <summary>
            /// Formats the text of the given field and validates the given content.
            /// </summary>
            /// <param name="textContainer">Container which holds the value from recognition.</param>
            /// <param name="fieldName">Name of the field to be parsed.</param>
            /// <param name="fs">Field settings holding configuration parameters.</param>
            /// <param name="country">The country which must be monitored.</param>
            /// <returns>State structure indicating the state of the to be parsed information.</returns>
            public override FieldState FieldTextFormatting(ITextContainer textContainer, string fieldName, FieldSettings fs, string country)
            {
                var fieldState = base.FieldTextFormatting(textContainer, fieldName, fs, country);

                string text = textContainer.Text;

                // The mod-97 check runs on the container text after the base formatting, and it
                // only clears Valid, so a failure found by the base formatting is never undone
                // here.
                if (!this.ValidateIBAN(text))
                {
                    //// field is invalid
                    fieldState.Valid = false;
                    fieldState.Message = this.GetFieldErrorMessage(174, fieldName, "%FLD");
                }

                return fieldState;
            }

            /// <summary>
            /// Performs validation of an IBAN account number.
            /// </summary>
            /// <param name="IBAN">The IBAN.</param>
            /// <returns><c>true</c>if the account number passes the validation; otherwise <c>false</c>.</returns>
            private bool ValidateIBAN(string IBAN)
            {
                string iban = string.Empty, bigDecimal = string.Empty;

                try
                {
                    iban = this.ConvertIBAN2Numbers(IBAN);

                    // The check folds the digit string five digits at a time: the first five
                    // digits are reduced mod 97 and the remainder is put back in front of the
                    // rest, so every parsed chunk stays well inside int range however long the
                    // IBAN is.
                    while (iban.Length > 5)
                    {
                        bigDecimal = StringUtils.Left(iban, 5);

                        if (iban.Length > 5)
                        {
                            iban = StringUtils.Right(iban, iban.Length - 5);
                        }

                        // Example: for "3214282912345698765432161182" the first chunk 32142 % 97 =
                        // 35, so the next string is "35" followed by the remaining digits;
                        // repeating this gives the same remainder as the whole number mod 97.
                        iban = (int.Parse(bigDecimal) % 97) + iban;
                    }

                    // An IBAN is accepted only when the whole rearranged number leaves remainder 1
                    // mod 97; what is left here has at most five digits, so int.Parse cannot
                    // overflow.
                    if ((int.Parse(iban) % 97) == 1)
                    {
                        return true;
                    }

                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// Performs the actual conversion.
            /// </summary>
            /// <param name="convert">The string containing the value to convert</param>
            /// <returns>The converted value.</returns>
            private string ConvertIBAN2Numbers(string convert)
            {
                string retVal = string.Empty;
                int x;
                char c;

                // Spaces are removed and letters upper-cased first, so "de89 3704..." converts the
                // same way as "DE893704...".
                convert = convert.Replace(" ", "").ToUpper();
                retVal = convert;

                // The country code and check digits (the first four characters) are moved to the
                // end before conversion, so "GB82WEST..." becomes "WEST...GB82"; strings of four
                // characters or fewer are left in place.
                if (convert.Length > 4)
                {
                    retVal = StringUtils.Right(convert, convert.Length - 4) + StringUtils.Left(convert, 4);
                }

                var builder = new StringBuilder();
                for (x = 0; x < retVal.Length; x++)
                {
                    c = retVal[x];

                    if (char.IsLetter(c))
                    {
                        // Letters map to two-digit numbers from 10 upward: 'A' becomes 10, 'B'
                        // becomes 11 and 'Z' becomes 35, so "GB" appends "1611".
                        builder.Append(c - 65 + 10);
                    }
                    else
                    {
                        // Digits append their own value; any other character appends a negative or
                        // out-of-range number that later makes int.Parse fail or the remainder
                        // check miss.
                        builder.Append(c - 48);
                    }
                }

                retVal = builder.ToString();

                return retVal;
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>ICMS</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="AmountFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class ICMSValidate : AmountFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ICMSValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public ICMSValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// Gets a value indicating whether or not the invoice SHOULD be invalidated upon cross validation errors.
            /// </summary>
            /// <value>Always <c>false</c> for this field.</value>
            public override bool InvalidateOnCrossValidationError => false;

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, true, false);
            }

            /// <summary>
            /// Validates the invoice's <i>ICMS</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                // When the ICMS check is turned off, the field gets its default value and is
                // forced valid, and the tolerance check is skipped too.
                if (!this.Settings.GetBooleanSetting("TAX", "CheckForICMSTax", true))
                {
                    this.SetDefaultValue(field, true);

                    valid = true;
                    field.Valid = true;
                    field.ErrorDescription = string.Empty;

                    return;
                }

                // Do an internal check on the field as a sum of line items should match
                this.InternalValidation(doc, field, ref valid);

                // do the common tolerance check 
                this.ValidateWithFieldSettings(field, doc, ref valid);
            }

            /// <summary>
            /// Validates the amount of total tax rates in for brasilian invoices.
            /// </summary>
            /// <param name="invoiceDoc">The invoice document.</param>
            /// <param name="icmsField">The ICMS field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            private void InternalValidation(InvoiceDocument invoiceDoc, IField icmsField, ref bool valid)
            {
                var fieldValue = icmsField.Text;

                // Outside the verifier, the OCR result is checked: the literal label "ICMS" is
                // rejected and cleared, and any other text that OCR is not confident about is
                // flagged for review.
                if (!ctx.ProjectData.IsVerifier)
                {
                    if (fieldValue == "ICMS")
                    {
                        //// Do NOT accept the string ICMS as a valid field value
                        icmsField.Valid = false;
                        var errorDescription = this.GetErrorMessage(102, null);
                        icmsField.ErrorDescription = errorDescription;

                        ((ITextContainer)icmsField).Text = string.Empty;
                    }
                    else
                    {
                        icmsField.Valid = true;
                        icmsField.ErrorDescription = string.Empty;

                        if (!string.IsNullOrEmpty(fieldValue) && !icmsField.IsOCRConfident)
                        {
                            icmsField.Valid = false;
                            var errorDescription = this.GetErrorMessage(140, null);
                            icmsField.ErrorDescription = errorDescription;
                        }
                    }
                }

                // Snippets adds up the tax of every line item and is compared with the header ICMS
                // amount below.
                double snippets = 0, actualValue = 0;
                var tolerance = invoiceDoc.Tolerance;

                var lineItemsField = invoiceDoc.GetField("LineItems").Table;
                actualValue = invoiceDoc.GetFieldValueAsAmount("ICMS");

                for (var i = 0; i < lineItemsField.RowCount; i++)
                {
                    var currentAmount = lineItemsField.GetCellText(LineItemColumnNames.Total, i);
                    var parsedCurrentAmount = AmountUtils.Parse(
                        currentAmount,
                        new NumberParsingSettings(
                            tolerance.NoDecimalPlaces ? ParserType.NoDecimals : ParserType.Amount,
                            invoiceDoc.Workdoc.Id,
                            tolerance.NoDecimalPlaces));

                    // An explicit VAT amount on a line wins; the rate is used only when the amount
                    // cell is empty.
                    if (!string.IsNullOrEmpty(lineItemsField.GetCellText(LineItemColumnNames.VATAmount, i)))
                    {
                        var vatAmount = AmountUtils.Parse(
                        lineItemsField.GetCellText(LineItemColumnNames.VATAmount, i),
                        new NumberParsingSettings(
                            tolerance.NoDecimalPlaces ? ParserType.NoDecimals : ParserType.Amount,
                            invoiceDoc.Workdoc.Id,
                            tolerance.NoDecimalPlaces));

                        if (vatAmount.HasValue)
                        {
                            snippets += vatAmount.Value;
                        }
                    }
                    else if (!string.IsNullOrEmpty(lineItemsField.GetCellText(LineItemColumnNames.VATRate, i))
                        && StringUtils.IsNumeric(lineItemsField.GetCellText(LineItemColumnNames.VATRate, i))
                        && parsedCurrentAmount.HasValue)
                    {
                        // The tax is taken out of a gross line total: with a total of 118 and a
                        // rate of 18, vatRate is 1.18 and the line adds 118 - 118 / 1.18 = 18.
                        var vatRate = 1 + (AmountUtils.ParseAmount(lineItemsField.GetCellText(LineItemColumnNames.VATRate, i)) / 100);
                        if (vatRate !=0.0)
                        snippets += parsedCurrentAmount.Value - (parsedCurrentAmount.Value / vatRate);
                    }
                }

                // The cross check against line items runs only for a positive header amount and at
                // least two rows, so a single-line invoice keeps whatever state was set above.
                if (actualValue > 0 && lineItemsField.RowCount > 1)
                {
                    icmsField = invoiceDoc.GetField("ICMS");
                    //// the icms value differs form line item amount
                    if (Math.Abs(actualValue - snippets) > tolerance.HeaderTolerance)
                    {
                        icmsField.Valid = false;
                        icmsField.ErrorDescription = this.GetErrorMessage(103, null);
                    }
                    else
                    {
                        icmsField.Valid = true;
                        icmsField.ErrorDescription = string.Empty;
                    }
                }

                // The result is taken from the field's own Valid flag, so an earlier state of
                // valid is overwritten here and is not combined with it.
                valid = icmsField.Valid;
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>INVALIDREASON</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class InvalidReasonValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// List of allowed reasons
            /// </summary>
            private List<string> allowedValues;

            /// <summary>
            /// Initializes a new instance of the <see cref="InvalidReasonValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public InvalidReasonValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                // The allowed reasons are built once, on first use, and then kept for this
                // handler; later changes to the settings are not picked up.
                if (this.allowedValues == null)
                {
                    this.allowedValues = new List<string>();
                    this.allowedValues.Add(this.Settings.GetStringSetting("IVR", "DEFAULTTEXT"));
                    var rejectDisplay = this.Settings.GetDictionarySetting("IVR", "VERIFIERDISPLAY");
                    // Entries of the display dictionary are read by the keys "1", "2" and so on up
                    // to the number of entries, so the keys must run without gaps from 1.
                    for (int i = 1; i <= rejectDisplay.Count; i++)
                    {
                        this.allowedValues.Add(rejectDisplay[i.ToString()].GetStringValue());
                    }
                }

                this.PreValidate(workdoc, field, ref valid, false, false, this.allowedValues);
            }

            /// <summary>
            /// Validates the invoice's <i>INVALIDREASON</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                if (this.ctx.ProjectData.IsVerifier)
                {
                    var rejectReasonId = doc.InvalidReason?.RuleID;

                    // The reject reason picks which related fields are checked again; only the
                    // verifier does this.
                    if (rejectReasonId == "NONVATCOMPLIANT")
                    {
                        // VAT Specific Fields must not get any invalid state/description
                        if (doc.FieldExists("VendorVATRegNo"))
                        {
                            doc.GetField("VendorVATRegNo").Valid = true;
                            doc.GetField("VendorVATRegNo").ErrorDescription = string.Empty;
                        }

                        if (doc.FieldExists("BillToVATRegNo"))
                        {
                            doc.GetField("BillToVATRegNo").Valid = true;
                            doc.GetField("BillToVATRegNo").ErrorDescription = string.Empty;
                        }

                        doc.GetField("LocalVATAmount").Valid = true;
                        doc.GetField("LocalVATAmount").ErrorDescription = string.Empty;
                        doc.GetField("ExchangeRate").Valid = true;
                        doc.GetField("ExchangeRate").ErrorDescription = string.Empty;
                    }
                    else if (rejectReasonId == "SETPOTOVALID" || rejectReasonId == "STOCKINVOICE")
                    {
                        // the VendorID should not be invalid by this 
                        var vendorIDField = doc.GetField("VendorID");
                        // The VendorID state is kept before checking again, so that an error the
                        // user already had on VendorID is not lost by the new check.
                        var isVendorIDInvalid = !vendorIDField.Valid;
                        var vendorIDMessage = vendorIDField.ErrorDescription;

                        this.Validate(doc, "VendorID", uiContext);

                        // restore the VendorID status which was caused by the reason...
                        if (isVendorIDInvalid)
                        {
                            vendorIDField.Valid = false;
                            vendorIDField.ErrorDescription = vendorIDMessage;
                        }
                    }
                    else if (rejectReasonId == "SETAMOUNTSTOVALID" || rejectReasonId == "ZEROVALUEINVOICE")
                    {
                        this.Validate(doc, "LineItems", uiContext);
                    }
                    else
                    {
                        this.Validate(doc, "VendorID", uiContext);
                    }

                    this.ValidateVATTable(doc, uiContext);
                }
            }

            /// <summary>
            /// Validate the VAT Table.
            /// </summary>
            /// <param name="doc">The invoice document.</param>
            /// <param name="uiContext">The UI Context.</param>
            protected virtual void ValidateVATTable(InvoiceDocument doc, IUIContext uiContext)
            {
                this.Validate(doc, "VATTable", uiContext);
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>CN_InvoiceCodeCN</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class InvoiceCodeCNValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="InvoiceCodeCNValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public InvoiceCodeCNValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, true, false);
            }

            /// <summary>
            /// Validates the CNInvoiceCode field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>INVOICEDATE</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="DateFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class InvoiceDateValidate : DateFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="InvoiceDateValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public InvoiceDateValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, false, true);
            }

            /// <summary>
            /// Validates the invoice's <i>INVOICEDATE</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                // The date text, its state before the field-settings check and the vendor country
                // are stored first, so they hold the values as read rather than as changed by the
                // check below.
                this.ctx.GetDocumentData(workdoc).OriginalDate = field.Text;
                this.ctx.GetDocumentData(workdoc).IsValidOriginalDate = valid;
                this.ctx.GetDocumentData(workdoc).OriginalVendorCountry = this.GetVendorCountry(doc);

                this.ValidateWithFieldSettings(field, doc, ref valid);

                if (this.ctx.UserExits.InvoiceDateValidate != null)
                {
                    this.ctx.UserExits.InvoiceDateValidate(field, workdoc, ref valid);
                }
            }
        }

        /// <summary>
        /// This class implements the field post analysis event handler for the <i>INVOICENUMBER</i> field.
        /// </summary>
        /// <remarks>
        /// An invoice number holds digits, so candidates without any, and page numbers, are dropped.
        /// </remarks>
        public class InvoiceNumberPostAnalysis : FieldPostAnalysisEventHandler, IFieldPostAnalysisEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="InvoiceNumberPostAnalysis"/> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public InvoiceNumberPostAnalysis(ProjectContext ctx)
                : base(ctx)
            {
            }

            public void PostAnalysis(IWorkdoc workdoc, ICandidateList candidateList)
            {
                this.RemoveNoNumberCandidates(candidateList);
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>INVOICENUMBER</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class InvoiceNumberValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="InvoiceNumberValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public InvoiceNumberValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                // Invoice numbers are upper-cased before the common checks, so allowed values and
                // comparisons see one case.
                if (!string.IsNullOrEmpty(field.Text))
                {
                    field.Text = field.Text.ToUpper();
                }

                this.PreValidate(workdoc, field, ref valid, false, true);
            }

            /// <summary>
            /// Validates the invoice's <i>INVOICENUMBER</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                // Outside the verifier, a non-empty number that already failed gets the invoice
                // number message before the field-settings check runs.
                if (!valid && !this.ctx.ProjectData.IsVerifier && !string.IsNullOrEmpty(field.Text))
                {
                    field.ErrorDescription = this.GetErrorMessage(25, null);
                }

                this.ValidateWithFieldSettings(field, doc, ref valid);

                // 2 digit invoice numbers are not supported in LD - UI environment. Hence throw error if configuration doesn't permit it.
                bool skipForUtilityVendor = false;
                // Utility vendors, and documents whose vendor was set to valid, may skip every
                // later number check when the setting allows it, and are then forced valid.
                if(doc.Workdoc.GetStorageFieldValue("UtilityFlag") == "YES" || doc.IsSetVendorToValid == true)
                {
                    skipForUtilityVendor = this.Settings.GetBooleanSetting("NUM", "SkipForUtilityVendor", false);
                    if (skipForUtilityVendor)
                    {
                        valid = true;
                        field.Valid = true;
                        field.ErrorDescription = "";
                    }
                }

                if (!skipForUtilityVendor)
                {
                    // The two-character rule applies only outside the verifier, where a number of
                    // exactly two characters is rejected unless the setting allows it.
                    if (!this.ctx.ProjectData.IsVerifier && field.Text.Length == 2 && !this.Settings.GetBooleanSetting("NUM", "AcceptTwoCharacters", false))
                    {
                        valid = false;
                        field.Valid = false;
                        field.ErrorDescription = this.GetErrorMessage(25, null);
                    } 
                }

                // When not validating from DB, validate that we have >= the minimum confidence
                if (!this.Settings.GetBooleanSetting("NUM", "ValidateFromDB", false) && !string.IsNullOrEmpty(field.Text) && !this.ctx.ProjectData.IsVerifier)
                {
                    // The setting is a percentage and candidate weights are fractions, so a
                    // setting of 80 rejects a best candidate that weighs less than 0.8.
                    double confidence = this.Settings.GetDoubleSetting("NUM", "InvoiceNumberConfidence", 0);
                    // A setting of zero or below, or a field with no candidates, turns the
                    // confidence check off.
                    if (confidence > 0 && field.Candidates.Count > 0)
                    {
                        // The candidates are sorted by weight so that the first one is the best;
                        // this changes the order of the field's list.
                        field.Candidates.SortByWeight();
                        if (field.Candidates[0].Weight < confidence / 100)
                        {
                            valid = false;
                            field.Valid = false;
                            field.ErrorDescription = this.GetErrorMessage(25, null);
                        }
                    }
                }

                if (this.ctx.UserExits.InvoiceNumberValidate != null)
                {
                    this.ctx.UserExits.InvoiceNumberValidate(field, workdoc, ref valid);
                }
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>INVOICETYPE</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class InvoiceTypeValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Represents the allowed values "NON-PO" and "PO".
            /// </summary>
            private readonly List<string> allowedValues = new List<string> { "NON-PO", "PO" };

            /// <summary>
            /// Initializes a new instance of the <see cref="InvoiceTypeValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public InvoiceTypeValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, false, false, this.allowedValues);
            }

            /// <summary>
            /// Validates the <i>INVOICETYPE</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                if (this.ctx.ProjectData.IsVerifier)
                {
                    // the VendorID should not be invalid by this 
                    var vendorIDField = doc.GetField("VendorID");
                    // Checking again might mark VendorID invalid only because of the invoice type;
                    // an earlier invalid state is kept and put back after the check.
                    var isVendorIDInvalid = !vendorIDField.Valid;
                    var vendorIDMessage = vendorIDField.ErrorDescription;

                    this.Validate(doc, "VendorID", uiContext);

                    // restore the VendorID status which was caused by the reason...
                    if (isVendorIDInvalid)
                    {
                        vendorIDField.Valid = false;
                        vendorIDField.ErrorDescription = vendorIDMessage;
                    }
                }
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>ISRRETENTION</i> and <i>INCOMETAX</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="AmountFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class ISRRetentionValidate : AmountFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ISRRetentionValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public ISRRetentionValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, false, true);
            }

            /// <summary>
            /// Validates the <i>ISRRETENTION</i> or <i>INCOMETAX</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>PONUMBER</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// A number that passes is looked up as a purchase order; one that is not found makes the field invalid.
        /// </remarks>
        public class PONumberValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PONumberValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public PONumberValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, false, true);
            }

            /// <summary>
            /// Validates the <i>PONUMBER</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);

                // The purchase order is read only for a value that passed the field settings and
                // when a lookup is configured (PON ValidateFromDB or ValidateFromSAP).
                PurchaseOrder po = null;
                workdoc.SetStorageFieldValue(StorageFieldNames.TmpDuplicatePO, string.Empty);
                var key = valid && this.ctx.PurchaseOrderLookupValidation != null ? new POUtils(this.Settings).BuildPOKey(field.Text, doc) : null;
                if (key != null)
                {
                    try
                    {
                        po = this.ctx.PurchaseOrderLookupValidation.GetPurchaseOrder(doc, key, false);
                        if (po != null)
                        {
                            workdoc.SetStorageFieldValue(StorageFieldNames.POReleaseFlag, po.ReleaseFlag);
                        }
                    }
                    catch (DuplicatePOException)
                    {
                        // A number that is not unique leaves the field valid; line pairing and
                        // the vendor validation read the marker.
                        workdoc.SetStorageFieldValue(StorageFieldNames.TmpDuplicatePO, Constants.X);
                    }
                    catch (ICAL.Framework.ICALException e)
                    {
                        valid = false;
                        field.Valid = false;
                        field.ErrorDescription = e.Message;
                        this.Log.Error("PO Number Validate: " + e.Message);
                    }
                }

                if (this.ctx.UserExits.PONumberValidate != null)
                {
                    this.ctx.UserExits.PONumberValidate(field, workdoc, ref valid, po);
                }
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>PORNUMBER</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class PORNumberValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PORNumberValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public PORNumberValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, false, true);
            }

            /// <summary>
            /// Validates the <i>PORNUMBER</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>PORSUBSCRIBERNO</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class PORSubscriberNoValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PORSubscriberNoValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public PORSubscriberNoValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, false, true);
            }

            /// <summary>
            /// Validates the <i>PORSUBSCRIBERNO</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>POTYPE</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// An empty type is accepted, as on an invoice without purchase order.
        /// </remarks>
        public class POTypeValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Represents the allowed values "MATERIAL" and "SERVICE".
            /// </summary>
            private readonly List<string> allowedValues = new List<string> { Constants.POTYPE_MATERIAL, Constants.SERVICE };

            /// <summary>
            /// Initializes a new instance of the <see cref="POTypeValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public POTypeValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, false, true, this.allowedValues);
            }

            /// <summary>
            /// Validates the <i>POTYPE</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>PST</i> field.
        /// </summary>
        /// <remarks>
        /// The provincial sales tax is validated as the harmonized one, <see cref="HSTValidate"/>.
        /// </remarks>
        public class PSTValidate : HSTValidate
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PSTValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public PSTValidate(ProjectContext ctx)
                : base(ctx)
            {
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>VENDORVATREGNO</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class VendorVATRegNoValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="VendorVATRegNoValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public VendorVATRegNoValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, true, false);
            }

            /// <summary>
            /// Validates the <i>VENDORVATREGNO</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);
            }
        }

        /// <summary>
        /// This class implements the field validation event handler for the <i>YOURREF</i> field.
        /// </summary>
        /// <remarks>
        /// It uses the common implementation as base implementation for the <see cref="TextFieldValidateEventHandler"/> class
        /// and further applies additional predefined settings.
        /// </remarks>
        public class YourRefValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="YourRefValidate" /> class.
            /// </summary>
            /// <param name="ctx">The context.</param>
            public YourRefValidate(ProjectContext ctx)
                : base(ctx)
            {
            }

            /// <summary>
            /// PreValidate field validation.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
            {
                this.PreValidate(workdoc, field, ref valid, false, true);
            }

            /// <summary>
            /// Validates the <i>YOURREF</i> field.
            /// </summary>
            /// <param name="workdoc">The workdoc.</param>
            /// <param name="field">The field.</param>
            /// <param name="valid">if set to <c>true</c> [valid].</param>
            /// <param name="uiContext">The user interaction context.</param>
            public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
            {
                var doc = new InvoiceDocument(this.ctx, workdoc);

                this.ValidateWithFieldSettings(field, doc, ref valid);
            }
        }
    }
}
