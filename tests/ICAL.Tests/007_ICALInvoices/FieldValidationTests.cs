/*
 * Runs the invoice field validators against the extracted sample document, after seeding the
 * configuration database with field rows of profile 10, English messages and one purchase order
 * header. Each test calls Validate with a field name and a value. A null result means the value
 * passed, and any other result is the message shown for the failure. Several tests first switch on
 * database lookups or verifier mode and reload settings, so the validators see the change.
 */
using ICAL.Invoices.Event.Field.Invoices;
using Xunit;

namespace ICAL.Tests.Invoices
{
    /// <summary>
    /// The field validators of 007, registered as the workflow host registers them, on
    /// extraction.json after extraction, with field settings and messages of client 1.
    /// </summary>
    public class FieldValidationTests
    {
        readonly Capture capture = new Capture();

        public FieldValidationTests()
        {
            // These field rows give the labels that replace %FLD in messages. They also set the
            // limits the bad values break: YourRef's MaxLength of 10 and InvoiceDate's FutureDays
            // of 30.
            capture.Db.Exec("INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, VerifierLabel, FieldType, RequiredInVerifier, MaxLength, FutureDays, NoDaysInPast) VALUES " +
                "(10, 'INVOICES', 'InvoiceNumber', 'Invoice number', 'Text', 0, 0, 0, 0), (10, 'INVOICES', 'InvoiceDate', 'Invoice date', 'Date', 0, 0, 30, -1), " +
                "(10, 'INVOICES', 'IBAN', 'IBAN', 'Text', 0, 0, 0, 0), (10, 'INVOICES', 'YourRef', 'Your reference', 'Text', 0, 10, 0, 0), " +
                "(10, 'INVOICES', 'AmountTotal', 'Total', 'Amount', 0, 0, 0, 0), (10, 'INVOICES', 'PST', 'PST', 'Amount', 0, 0, 0, 0), " +
                "(10, 'INVOICES', 'PONumber', 'PO number', 'Text', 0, 0, 0, 0), (10, 'INVOICES', 'Currency', 'Currency', 'Text', 0, 0, 0, 0), " +
                "(10, 'INVOICES', 'LineItems', 'Line items', 'Table', 0, 0, 0, 0), (10, 'INVOICES', 'AmountSubtotal', 'Subtotal', 'Amount', 0, 0, 0, 0)");
            // The asserted messages show the ID appended as EN plus three digits (25 becomes
            // "(EN025)"), %NUM replaced by the limit and %FLD by the field's label.
            capture.Db.Exec("INSERT INTO BRWERR (MessageID, LanguageID, Message) VALUES (15, 'EN', 'Line items and tax do not add up to the total'), " +
                "(19, 'EN', '%FLD is not an amount'), (20, 'EN', 'Not a valid date'), (23, 'EN', 'Date too far in the future'), (25, 'EN', 'Invoice number not valid'), " +
                "(32, 'EN', 'This value does not exist'), (164, 'EN', '%FLD is longer than %NUM characters'), (174, 'EN', '%FLD is not valid')");
            // PONumber 4500012345 can be found only through this header, and the lookup happens
            // only once ValidateFromDB is switched on in the next statement.
            capture.Db.Exec("INSERT INTO BRWPOHeader (PONumber, VendorID, CompanyCode, Currency) VALUES ('4500012345', '1001', '1000', 'EUR')");
            capture.Db.Exec("UPDATE BRWPON SET ValidateFromDB = 1");
            // Extraction runs after all seeding, so every test starts with fields that already
            // hold the extracted values.
            capture.Extract();
        }

        [Theory]
        [InlineData("InvoiceNumber", "RE-2024-0815", "RE", "Invoice number not valid (EN025)")]
        [InlineData("InvoiceDate", "15.03.2024", "31.02.2024", "Not a valid date (EN020)")]
        [InlineData("InvoiceDate", "15.03.2024", "31.12.2099", "Date too far in the future (EN023)")]
        [InlineData("IBAN", "DE89370400440532013000", "DE89370400440532013001", "IBAN is not valid (EN174)")]
        [InlineData("YourRef", "4711", "REF-4711-0815", "Your reference is longer than 10 characters (EN164)")]
        [InlineData("AmountTotal", "119.00", "118.00", "Line items and tax do not add up to the total (EN015)")]
        [InlineData("PST", "0.00", "12,3,4", "PST is not an amount (EN019)")]
        [InlineData("PONumber", "4500012345", "4599999999", "Purchase order 4599999999 not found")]
        [InlineData("POType", "SERVICE", "REPAIR", "Value must be one of: MATERIAL, SERVICE")]
        [InlineData("DocumentType", "INVOICE", "BILL", "Value must be one of: CREDIT, INVOICE")]
        public void AGoodValuePassesAndABadOneFailsWithItsMessage(string field, string good, string bad, string message)
        {
            // Both values are checked on the same set-up. The PONumber, POType and DocumentType
            // messages carry no "(ENxxx)" suffix.
            Assert.Null(capture.Validate(field, good));
            Assert.Equal(message, capture.Validate(field, bad));
        }

        [Fact]
        public void APurchaseOrderNumberTwiceInTheDatabaseIsMarkedNotUnique()
        {
            // A second header with the same number but vendor 2002 puts the number in the database
            // twice. Validation still passes, and the storage field tmpDuplicatePO is set to X.
            capture.Db.Exec("INSERT INTO BRWPOHeader (PONumber, VendorID, CompanyCode, Currency) VALUES ('4500012345', '2002', '1000', 'EUR')");

            Assert.Null(capture.Validate("PONumber", "4500012345"));
            Assert.Equal("X", capture.Workdoc.GetStorageFieldValue("tmpDuplicatePO"));
        }

        [Fact]
        public void ANonPOInvoiceOfAVendorFoundAloneHasItsInvoiceNumberCheckedAgainstTheVendorsHistory()
        {
            // VendorID needs a field row and the invoice-number check needs ValidateFromDB.
            // Settings are reloaded so that both take effect before the handler is registered.
            capture.Db.Exec("INSERT INTO BRWFLD (ProfileID, ClassName, FieldName, FieldType) VALUES (10, 'INVOICES', 'VendorID', 'Text')");
            capture.Db.Exec("UPDATE BRWNUM SET ValidateFromDB = 1");
            capture.Db.Exec("INSERT INTO BRWInvoiceNumbers (VendorID, DocumentType, InvoiceNumber) VALUES ('1001', 'INVOICE', 'RE-2024-0001'), ('1001', 'INVOICE', 'RE-2024-0002')");
            capture.Context.Settings.LoadSettings(capture.Workdoc);
            capture.Context.FieldValidateHandlers.Register("VendorID", new VendorIDValidate(capture.Context));
            // The search's second candidate, 2002, is not in the master data.
            capture.Vendors.Addresses.RemoveAll(a => a.ID == "2002");
            // This is a NON-PO invoice with a number that is not in vendor 1001's history.
            // Validating only the vendor must pass VendorID and leave InvoiceNumber marked
            // invalid.
            capture.Workdoc.GetField("InvoiceType").Text = "NON-PO";
            capture.Workdoc.GetField("DocumentType").Text = "INVOICE";
            capture.Workdoc.GetField("InvoiceNumber").Text = "4711";

            Assert.Null(capture.Validate("VendorID", "1001"));
            Assert.False(capture.Workdoc.GetField("InvoiceNumber").Valid);
        }

        [Fact]
        public void InTheVerifierACurrencyIsLookedUpByItsISOCode()
        {
            // With verifier mode and the currency lookup on, EURO passes and the field text is
            // rewritten to EUR, while XYZ fails with message 32.
            capture.Db.Exec("UPDATE BRWCUR SET ValidateFromDB = 1");
            capture.IsVerifier = true;
            capture.Context.Settings.LoadSettings(capture.Workdoc);

            Assert.Null(capture.Validate("Currency", "EURO"));
            Assert.Equal("EUR", capture.Workdoc.GetField("Currency").Text);
            Assert.Equal("This value does not exist (EN032)", capture.Validate("Currency", "XYZ"));
        }

        [Fact]
        public void InTheVerifierAnAmountThatIsNoNumberKeepsItsTextThroughTheCrossCheck()
        {
            capture.IsVerifier = true;
            capture.Context.Settings.LoadSettings(capture.Workdoc);
            // PST holds text that is not a number, and validating the total must not overwrite
            // that text while the amounts are cross-checked.
            capture.Workdoc.GetField("PST").Text = "12,3,4";

            capture.Validate("AmountTotal", "119.00");

            Assert.Equal("12,3,4", capture.Workdoc.GetField("PST").Text);
        }
    }
}
