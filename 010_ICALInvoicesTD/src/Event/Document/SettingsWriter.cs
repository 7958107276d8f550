/*
 * Copies the project settings into the document's storage table and stores a SHA-1 hash of that
 * stored text beside it. On first use both XValues are created and marked for synchronisation.
 * Settings are written next, and the hash is computed last.
 */
using Kofax.Cascade.XDoc;
using System.Security.Cryptography;
using System.Text;
using System;
using ICAL.Invoices.Event;
using ICAL.ComponentAccess;
using ICAL.Invoices.Event.Document;
using ICAL.Invoices.Event.Document.PostExtract;

namespace ICAL.Invoices.TD.Event.Document
{
    public class SettingsWriter : DocumentPostExtractRule
    {
        public const string KeySettingsTable = "tmpSettings";
        public const string KeySettingsHash = "tmpSettingsHash";

        public SettingsWriter(ProjectContext ctx)
            : base(ctx)
        {
        }

        public override void Execute (PostExtractDocument doc, ref Data.VendorAddress vendorAddress)
        {
            var xdoc = ((IComponentWrapper)doc.Workdoc).unwrap<CscXDocument>();
            // Only the table key is checked, and both keys are created together.
            if (!xdoc.XValues.get_ItemExists(KeySettingsTable))
            {
                xdoc.XValues.Add(KeySettingsTable, "", true);
                xdoc.XValues.get_ItemByName(KeySettingsTable).MustSynchronize = true;
                xdoc.XValues.Add(KeySettingsHash, "", true);
                xdoc.XValues.get_ItemByName(KeySettingsHash).MustSynchronize = true;
            }

            // Write settings
            Settings.WriteStoreToStorageTable(doc.Workdoc);

            using (var hasher = new SHA1CryptoServiceProvider()){
                // The stored text is hashed as bytes in the system's default encoding.
                // BitConverter writes uppercase hex pairs joined by dashes, such as "0A-1B-…".
                var hash = hasher.ComputeHash (Encoding.Default.GetBytes (xdoc.XValues.get_ItemByName(KeySettingsTable).Value));
                xdoc.XValues.get_ItemByName(KeySettingsHash).Value = BitConverter.ToString (hash);
                xdoc.XValues.get_ItemByName(KeySettingsHash).MustSynchronize = true;
            }
        }
    }
}
