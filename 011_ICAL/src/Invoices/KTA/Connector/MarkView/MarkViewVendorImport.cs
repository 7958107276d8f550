/*
 * Runs a vendor import through a type created by name from a separately deployed assembly at call
 * time. UpdateVendors fills the instance's logger, database connection factory and session
 * settings from the client manager, and only then calls the instance's UpdateVendors.
 */
using ICAL.Framework.Util;
using ICAL.Invoices.Connector;
using System;
using System.IO;

namespace ICAL.Invoices.KTA.Connector.MarkView
{
    public class MarkViewVendorImport
    {
        public void UpdateVendors(string sessionId)
        {
            // Create an instance, do not change the Logger or DBConnectionFactory after this
            var impl = new AssemblyUtils(InvoicesClientManager.Instance.Logger).CreateInstance<IMarkViewVendorImport>(
                "ICAL.Invoices.KTA.MarkView, Version=1.1.0.1, Culture=neutral, PublicKeyToken=0a00a7449ea4c480, processorArchitecture=MSIL",
                "ICAL.Invoices.KTA.MarkView.Import.VendorImport", true);
            // A null result from CreateInstance becomes a FileNotFoundException naming the
            // assembly, so callers see one failure type.
            if (impl == null)
            {
                throw new FileNotFoundException(null, "ICAL.Invoices.KTA.MarkView, Version=1.1.0.1, Culture=neutral, PublicKeyToken=0a00a7449ea4c480, processorArchitecture=MSIL");
            }
            impl.Logger = InvoicesClientManager.Instance.Logger;
            impl.DatabaseConnectionFactory = InvoicesClientManager.Instance.DatabaseConnectionFactory;
            impl.Settings = InvoicesClientManager.Instance.GetBasicSettings(sessionId);
            impl.UpdateVendors();
        }
    }
}
