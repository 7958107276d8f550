/*
 * Drives the validation, form, alternate payee, user interaction and address selection handlers on
 * DOC1 through the shared session and store. Most tests change a field first, then call one
 * handler and read back each field's value, validity and error text. ValidateDocument picks the
 * validation component before each run. The verifier setting matters only for the yes/no question
 * about the alternate payee.
 */
using System;
using System.Linq;
using ICAL.Invoices.KTA.Validation;
using ICAL.Invoices.KTA.Validation.Data;
using TotalAgility.Sdk;
using Xunit;

namespace ICAL.Tests.KTA
{
    /// <summary>
    /// The validation activities on DOC1 (vendor 100100 prints its address; it permits the
    /// alternate payee 200200), with the project's validation run by the server stand-in.
    /// </summary>
    public class ValidationTests : ActivityTests
    {
        public ValidationTests(WorkflowServer server) : base(server) { }

        void ValidateDocument(bool verifier = false)
        {
            // Component 1 is the verifier path, which raises the yes/no question about the
            // alternate payee; 0 validates without asking.
            store.ValidationComponent = verifier ? 1 : 0;
            new CaptureDocumentService().ValidateDocument(session, "DOC1");
        }

        // W4
        [Fact]
        public void TheServersValidationRunsEveryFieldsRuleAndFillsTheVendorsAddress()
        {
            // An old table error is set first so the test can show that validation clears it.
            Field("DOC1", "LineItems").Table.ErrorDescription = "Old error";

            ValidateDocument();

            // Each failing field's name and error go into the assertion message, so a failure
            // shows which rule broke.
            Assert.All(store.Documents[0].Fields.Where(f => f.Name != "AlternatePayee"), f => Assert.True(f.Valid, f.Name + ": " + f.ErrorDescription));
            Assert.Equal("Bolt & Nut GmbH", Field("DOC1", "VendorName1").Value);
            // The vendor permits another payee, and none is entered.
            Assert.False(Field("DOC1", "AlternatePayee").Valid);
            Assert.Equal("The vendor requires an alternate payee (EN181)", Field("DOC1", "AlternatePayee").ErrorDescription);
            // A table without invalid rows has its table error cleared on the server too.
            Assert.Equal("", Field("DOC1", "LineItems").Table.ErrorDescription);
        }

        [Fact]
        public void AVendorThatIsntInTheMasterDataFailsAndClearsItsAddress()
        {
            // Vendor 999999 is not in the master data, and the stale name is set so the test can
            // check that it gets cleared.
            Field("DOC1", "VendorID").Value = "999999";
            Field("DOC1", "VendorName1").Value = "Old name";

            ValidateDocument();

            Assert.False(Field("DOC1", "VendorID").Valid);
            Assert.Equal("Vendor not found (EN004)", Field("DOC1", "VendorID").ErrorDescription);
            Assert.Equal("", Field("DOC1", "VendorName1").Value);
        }

        [Fact]
        public void TheFormsEntriesNameTheFieldsToValidateATableByItsId()
        {
            // The invalid total is left alone because Total is not among the entries passed below.
            Field("DOC1", "Total").Value = "12,3,4";
            // The second row's fourth cell is emptied; the only cell error expected afterwards is
            // the required description.
            Field("DOC1", "LineItems").Table.Rows[1][3].Value = "";
            Field("DOC1", "InvoiceNumber").Value = "47";

            // A cell of the line items table (a column index), then the invoice number (-1).
            new DocumentFieldValidator().Validate(session, "DOC1", new object[][] { new object[] { "60EE83776A124EE6BFA60A65A57F2FD2", "Qty", null, 4 }, new object[] { null, "InvoiceNumber", null, -1 } });

            // The second line's description is required.
            Assert.Equal(new[] { "Description is required (EN162)" }, Field("DOC1", "LineItems").Table.Rows.SelectMany(r => r).Where(c => !c.Valid).Select(c => c.ErrorDescription));
            Assert.False(Field("DOC1", "InvoiceNumber").Valid);
            // Only the fields asked for were validated.
            Assert.True(Field("DOC1", "Total").Valid);
        }

        // W5
        [Fact]
        public void TheFormGetsTheInstructionsTheInvalidReasonsAndThePermittedPayees()
        {
            var form = new ValidationFormHandler();

            // Both calls take the language code "EN", which selects the texts returned.
            FormData data = form.GetFormData(session, "DOC1", "EN");
            DocumentMetaData meta = form.GetDocumentMetaData(session, "DOC1", "EN");

            Assert.Equal("Check the vendor", data.Instructions);
            // Each option is shown as value=text; NONPO has no separate label, so its text is the
            // value itself.
            Assert.Equal(new[] { "NONE=No invalid reason", "NONPO=NONPO", "UTILITY=Utility vendor" }, data.InvalidReasonOptions.Select(o => o.Value + "=" + o.Text));
            Assert.Equal("7", meta.VendorPartition);
            Assert.False(meta.EmployeeIDActive);
            // The single payee's value is its vendor id, 200200; its text repeats that id before
            // the address.
            Assert.Equal("200200 200200 Factoring Bank AG, Ringstrasse 3, Frankfurt, 60311, DE", meta.PermittedPayees.Single().Value + " " + meta.PermittedPayees.Single().Text);
        }

        [Fact]
        public void AnUnknownDocumentIdIsRefusedWithTheServersMessage()
        {
            // An id the store doesn't know surfaces as an ArgumentException carrying the server's
            // message.
            var e = Assert.Throws<ArgumentException>(() => new ValidationFormHandler().GetFormData(session, "NOSUCHDOC", "EN"));

            Assert.Contains("DocumentId must be a valid id", e.Message);
        }

        // W6
        [Fact]
        public void APermittedPayeeChosenBecomesTheAlternatePayeeAndIsValidated()
        {
            var handler = new AlternatePayeeHandler();
            string payee = handler.GetPermittedPayees(session, "DOC1").Single();

            // The offered string is "200200 Factoring Bank AG, …"; submitting it puts the id
            // before the first space into AlternatePayee and the rest into the
            // AlternatePayeeAddress extension.
            handler.SubmitSelectedPermittedPayee(session, "DOC1", payee);

            Assert.Equal("200200 Factoring Bank AG, Ringstrasse 3, Frankfurt, 60311, DE", payee);
            Assert.Equal("200200", Field("DOC1", "AlternatePayee").Value);
            Assert.True(Field("DOC1", "AlternatePayee").Valid);
            Assert.Equal("Factoring Bank AG, Ringstrasse 3, Frankfurt, 60311, DE", Extension("DOC1", "AlternatePayeeAddress"));
        }

        [Fact]
        public void AVendorWithoutPermittedPayeesOffersTheNoPayeeMessageAndItIsNotSubmitted()
        {
            // Vendor 200200 has no permitted payees, so the handler offers only the placeholder
            // text "No alternate payee".
            Field("DOC1", "VendorID").Value = "200200";
            var handler = new AlternatePayeeHandler();

            string offered = handler.GetPermittedPayees(session, "DOC1").Single();
            handler.SubmitSelectedPermittedPayee(session, "DOC1", offered);

            Assert.Equal("No alternate payee", offered);
            // Submitting the placeholder leaves the field empty instead of storing its text.
            Assert.Equal("", Field("DOC1", "AlternatePayee").Value);
        }

        // W7
        [Fact]
        public void InTheVerifierTheMissingPayeeIsAskedAndAnsweringNoLetsTheFieldPass()
        {
            var handler = new UserInteractionHandler();
            ValidateDocument(verifier: true);
            // The form state is read before answering, so it still holds the pending question.
            UserInteractionFormState question = handler.GetFormState(session, "DOC1");

            handler.RevalidateFieldWithResponse(session, "DOC1", "AlternatePayee", "no");

            Assert.Equal("AlternatePayee", question.ConfirmationField);
            Assert.Equal("YesNo", question.ConfirmationDecisionType);
            Assert.Equal("Vendor 100100 requires an alternate payee", question.ConfirmationMessage);
            // After the "no" answer the question is cleared and the field passes.
            Assert.Equal("", handler.GetFormState(session, "DOC1").ConfirmationMessage);
            Assert.True(Field("DOC1", "AlternatePayee").Valid);
        }

        [Fact]
        public void AnsweringYesKeepsThePayeeRequiredAndAnAnswerForAnotherFieldIsDropped()
        {
            var handler = new UserInteractionHandler();
            ValidateDocument(verifier: true);

            // An answer naming a different field leaves the question open and sets the payee's
            // error to ask for an answer.
            handler.RevalidateFieldWithResponse(session, "DOC1", "Currency", "yes");
            Assert.Equal("Please answer the question", Field("DOC1", "AlternatePayee").ErrorDescription);
            handler.RevalidateFieldWithResponse(session, "DOC1", "AlternatePayee", "yes");

            // Answering "yes" confirms that the payee is required, so the EN181 error comes back.
            Assert.False(Field("DOC1", "AlternatePayee").Valid);
            Assert.Equal("The vendor requires an alternate payee (EN181)", Field("DOC1", "AlternatePayee").ErrorDescription);
        }

        // W8
        [Fact]
        public void AChosenVendorAddressBecomesTheVendorAndItsAddressFields()
        {
            // VendorID is emptied so that only the selection can set it.
            Field("DOC1", "VendorID").Value = "";

            // "7-100100" pairs partition 7 with vendor 100100; only the vendor part lands in
            // VendorID.
            new AddressSelectionHandler().SelectVendorAddress(session, "DOC1", "7-100100");

            Assert.Equal("100100", Field("DOC1", "VendorID").Value);
            Assert.True(Field("DOC1", "VendorID").Valid);
            Assert.Equal(new[] { "Bolt & Nut GmbH", "Hafenstrasse 12", "Hamburg" }, new[] { "VendorName1", "VendorStreet1", "VendorCity" }.Select(f => Field("DOC1", f).Value));
            // The index field only carries the choice.
            Assert.Equal("", Field("DOC1", "VendorIndexID").Value);
        }

        [Fact]
        public void AChosenVendorWhoseAddressIsntOnTheDocumentIsMarkedInvalid()
        {
            // Vendor 200200 exists but its address isn't on the document, so the vendor is set and
            // then marked with EN026.
            new AddressSelectionHandler().SelectVendorAddress(session, "DOC1", "7-200200");

            Assert.Equal("200200", Field("DOC1", "VendorID").Value);
            Assert.Equal("Vendor address not on the document (EN026)", Field("DOC1", "VendorID").ErrorDescription);
        }
    }
}
