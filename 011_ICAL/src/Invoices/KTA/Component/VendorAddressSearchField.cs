/*
 * Turns one row of BRWVendorMaster into a VendorAddress, lets the ReadVendorAddress user exit
 * complete it, and writes an address back onto the document. GetAddress turns the candidate at an
 * index into a vendor key built from the candidate's text, the SiteID field and the stored
 * InternalVendorID, then hands that key to the GetAddress overload that takes a key. SetAddress
 * has two targets: one stored value that holds the address on one line, or the vendor's separate
 * address fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Framework.Util.Mapping;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.KTA.Component
{
    /// <summary>
    /// Looks up vendor addresses for the VendorID field in BRWVendorMaster; the user exit
    /// ReadVendorAddress may complete each address read.
    /// </summary>
    public class VendorAddressSearchField : AddressSearchField
    {
        /// <summary>
        /// The vendor's fields on the document that SetAddress fills, with the part of the address
        /// each shows.
        /// </summary>
        private static readonly Dictionary<string, Func<VendorAddress, string>> addressFields = new Dictionary<string, Func<VendorAddress, string>>
        {
            { "VendorName1", a => a.Name },
            { "VendorStreet1", a => a.Address1 },
            { "VendorStreet2", a => a.Address2 },
            { "VendorCity", a => a.City },
            { "VendorState", a => a.State }
        };

        /// <summary>
        /// May be null, or may have no ReadVendorAddress set; in either case ReadAddress returns
        /// the address exactly as it was read.
        /// </summary>
        private UserExitRegistry userExitRegistry;

        public VendorAddressSearchField(IProjectSettingStore settings, ILogger logger, FieldNameMapping fieldNameMapping, DatabaseConnectionFactory dbConnectionFactory, UserExitRegistry userExitRegistry, IWorkdoc doc)
            : base(settings, logger, fieldNameMapping, dbConnectionFactory, doc, "VendorID")
        {
            this.userExitRegistry = userExitRegistry;
        }

        /// <summary>
        /// The address on one line: its name and address parts that are set, joined by ", ".
        /// </summary>
        public static string ToString(VendorAddress address)
        {
            // Null and empty parts are dropped, so separators never double up. For example, Name
            // "Acme", Address1 "1 High St", Address2 "", City "Leeds", Zip null, State "WY" and
            // Country "GB" give "Acme, 1 High St, Leeds, WY, GB".
            return string.Join(", ", new[] { address.Name, address.Address1, address.Address2, address.City, address.Zip, address.State, address.Country }.Where(part => !string.IsNullOrEmpty(part)));
        }

        // Id = IndexID in the database
        protected override VendorAddress ReadAddress(IDatabaseConnection db, string id)
        {
            var parameters = new List<object> { id };
            // The id is bound as parameter @0 rather than written into the SQL text.
            using (var reader = db.ExecuteQueryConnection("SELECT * FROM BRWVendorMaster WHERE IndexID = @0 ", parameters))
            {
                // No matching row gives null. When several rows share the IndexID, only the first
                // one read is used.
                if (!reader.HasRows || !reader.Read())
                {
                    return null;
                }
                // The raw value is read first so that a null column gives false; otherwise it
                // would equal an alias setting that is also null.
                string euMember = GetValueAsString(reader, "EUMember");
                // The PartitionID is read as an integer and formatted with the invariant culture,
                // so the text does not depend on the machine's culture.
                var address = new VendorAddress(GetValueAsString(reader, "IndexID"))
                {
                    PartitionID = GetValueAsInt(reader, "PartitionID").ToString(CultureInfo.InvariantCulture),
                    SiteID = GetValueAsString(reader, "SiteID"),
                    Name = GetValueAsString(reader, "Name"),
                    Address1 = GetValueAsString(reader, "Address1"),
                    Address2 = GetValueAsString(reader, "Address2"),
                    City = GetValueAsString(reader, "City"),
                    Zip = GetValueAsString(reader, "Zip"),
                    State = GetValueAsString(reader, "State"),
                    Country = GetValueAsString(reader, "Country"),
                    POBox = GetValueAsString(reader, "POBox"),
                    POBoxZip = GetValueAsString(reader, "POBoxZip"),
                    // As in the capture engine's vendor search: a member when the value is the
                    // configured alias.
                    EUMember = euMember != null && euMember == settings.GetStringSetting("SRC", "EUMemberAlias", null),
                    Currency = GetValueAsString(reader, "Currency"),
                    TaxID1 = GetValueAsString(reader, "TaxID1"),
                    TaxID2 = GetValueAsString(reader, "TaxID2"),
                    VATRegNo = GetValueAsString(reader, "VatRegNo"),
                    TaxJurCode = GetValueAsString(reader, "TaxJurCode"),
                    TelNo = GetValueAsString(reader, "TelNo"),
                    InvoiceType = GetValueAsString(reader, "InvoiceType"),
                    PaymentMethods = GetValueAsString(reader, "PaymentMethods"),
                    BankDetails = GetValueAsString(reader, "BankDetails"),
                    WHTaxDetails = GetValueAsString(reader, "WithholdingTaxDetails"),
                    CompanyCodes = GetValueAsString(reader, "CompanyCodes"),
                    UtilityFlag = GetValueAsString(reader, "UtilityFlag"),
                    PORSubNo = GetValueAsString(reader, "PORSubscriberNo"),
                    ExternalID = GetValueAsString(reader, "ExternalVendorID"),
                    ExternalSiteID = GetValueAsString(reader, "ExternalSiteID"),
                    AccountGroup = GetValueAsString(reader, "VendorAccountGroup"),
                    AlternatePayee = GetValueAsString(reader, "AlternatePayee"),
                    PermittedPayee = GetValueAsString(reader, "PermittedPayee"),
                    SiretID = GetValueAsString(reader, "SiretID"),
                    VendorIdentifier = GetValueAsString(reader, "VendorIdentifier")
                };
                // The user exit runs after every property is set, so it can overwrite any of them;
                // it receives the field, the id looked up and the address.
                if (userExitRegistry != null && userExitRegistry.ReadVendorAddress != null)
                {
                    userExitRegistry.ReadVendorAddress(field, id, address);
                }
                // The user exit changes the same object, so its edits are in the returned address.
                return address;
            }
        }

        public override VendorAddress GetAddress(int index)
        {
            // The candidate's text is the vendor id. The site comes from the document's SiteID
            // field, not from the candidate.
            string vendorId = Candidates[index].Text;
            string location = document.GetField("SiteID").Text;
            // The stored InternalVendorID also goes into the key, together with the vendor id and
            // the site.
            return GetAddress(vendorUtils.BuildVendorKey(vendorId, location, document.GetStorageFieldValue("InternalVendorID")));
        }

        /// <summary>
        /// With a display field name the address goes on one line to the stored value of that name
        /// (the alternate payee's); without one to the vendor's address fields the document has. A
        /// null address clears them.
        /// </summary>
        public override void SetAddress(VendorAddress address, string displayFieldName = null)
        {
            if (displayFieldName != null)
            {
                // A null address writes an empty string, so the stored value is kept but blank.
                document.SetStorageFieldValue(displayFieldName, address == null ? string.Empty : ToString(address));
                return;
            }
            // Only fields that exist on the document are filled, so a document that lacks, for
            // example, VendorState is still handled.
            foreach (var addressField in addressFields.Where(f => document.FieldExists(f.Key)))
            {
                // Zip and Country have no field in addressFields, so only the one-line form
                // written by ToString shows them.
                document.GetField(addressField.Key).Text = address == null ? string.Empty : addressField.Value(address);
            }
        }
    }
}
