/*
 * Fills BankAccount and BankAccountCode from the vendor's stored bank details. Both fields are
 * cleared first, and the vendor may be rejected by the configured bank payment methods. Each bank
 * detail entry is matched against the invoice currency and confirmed by finding its account number
 * on the workdoc. A currency match wins; a confirmed entry without a currency serves as the
 * fallback. The CheckBankAccount user exit runs afterwards, unless the payment-method check
 * returned early.
 */
using System;
using System.Data;
using System.Collections.Generic;

using ICAL.Framework.Util;
using ICAL.ComponentAccess;
using ICAL.Invoices.Component;
using ICAL.Invoices.Util;
using ICAL.Invoices.Data;


namespace ICAL.Invoices.Event.Util
{

    public class BankAccountExtractor : InvoicesBase
    {
        public BankAccountExtractor(ProjectContext ctx) : base(ctx)
        {
        }

        /// <summary>
        /// Determines bank account and bankaccount code for the invoice document
        /// </summary>
        /// <param name="doc">Invoice Document</param>
        /// <param name="vendorAddress">Vendor Address</param>
        public void CheckBankAccount(InvoiceDocument doc, VendorAddress vendorAddress)
        {
            string invoiceCurrency = doc.GetFieldValue("Currency");
            IField bankAccountField = doc.GetField("BankAccount");
            IField bankAccountCodeField = doc.GetField("BankAccountCode");
            // Clearing first means a previous value never survives when no entry is confirmed.
            bankAccountField.Text = "";
            bankAccountCodeField.Text = "";

            if (Settings.GetStringSetting("PMT", "BankMethods") != null)
            {
                // A vendor with no payment methods listed skips this filter; otherwise at least
                // one configured method must occur as a substring of the vendor's methods.
                if (vendorAddress != null && !string.IsNullOrEmpty(vendorAddress.PaymentMethods))
                {
                    var paymentMethodHit = StringUtils.Split(Settings.GetStringSetting("PMT", "BankMethods"), ',').Find(new Predicate<string>(delegate (string bankMethod) { return vendorAddress.PaymentMethods.Contains(bankMethod); }));

                    if (paymentMethodHit == null)
                    {
                        return;
                    }
                }
            }

            bool accountCurrencyNotRequired = Settings.GetBooleanSetting("PMT", "AccountCurrencyNotRequired");

            if (vendorAddress != null && !string.IsNullOrEmpty(vendorAddress.BankDetails))
            {
                // Proceeds when the invoice has a currency, or when it has none and
                // AccountCurrencyNotRequired is set.
                if (!string.IsNullOrEmpty(invoiceCurrency) || (string.IsNullOrEmpty(invoiceCurrency) & accountCurrencyNotRequired))
                {
                    string defaultBankAccount = null;
                    string defaultBankAccountCode = null;

                    // Entries are separated by ':' and each is split on ','. The first part is the
                    // account number, and the third part is both matched against the currency and
                    // stored as the code.
                    List<string> bankDetailsList = StringUtils.Split(vendorAddress.BankDetails, ':');
                    IComponentUtils componentUtils = ctx.ComponentUtils;

                    foreach (string bankDetails in bankDetailsList)
                    {
                        string[] parts = bankDetails.Split(',');

                        if (parts.Length > 2)
                        {
                            // The upper-cased invoice currency is looked up as a substring of the
                            // third part, so an invoice currency of eur matches an entry whose
                            // third part is EUR.
                            if (!string.IsNullOrEmpty(invoiceCurrency) && parts[2].IndexOf(invoiceCurrency.ToUpper()) > -1)
                            {
                                //bank details matches currency on invoice, try to confirm account number 
                                if (componentUtils.ContainsWords(doc.Workdoc, parts[0], 7, 0.28) || (doc.Workdoc.Text.IndexOf(parts[0]) > -1))
                                {
                                    bankAccountField.Text = parts[0];
                                    bankAccountCodeField.Text = parts[2];
                                    break;
                                }
                            }
                            else if (accountCurrencyNotRequired && (defaultBankAccount == null) && string.IsNullOrEmpty(parts[2]) && (componentUtils.ContainsWords(doc.Workdoc, parts[0], 7, 0.28) || (doc.Workdoc.Text.IndexOf(parts[0]) > -1)))
                            {
                                // Only the first confirmed entry with an empty third part is kept,
                                // and only when AccountCurrencyNotRequired is set, so the fallback
                                // code is empty.
                                defaultBankAccount = parts[0];
                                defaultBankAccountCode = parts[2];
                            }
                        }
                        else
                        {
                            // Entries with fewer than three parts are logged and skipped.
                            ctx.Log.Warn("Unexpected format for bank details for vendor " + vendorAddress.ID + ", " + vendorAddress.Name + ": " + bankDetails);
                        }
                    }

                    if (string.IsNullOrEmpty(bankAccountField.Text) && defaultBankAccount != null)
                    {
                        bankAccountField.Text = defaultBankAccount;
                        bankAccountCodeField.Text = defaultBankAccountCode;
                    }
                }
            }

            if (ctx.UserExits.CheckBankAccount != null)
            {
                ctx.UserExits.CheckBankAccount(doc.Workdoc, vendorAddress, invoiceCurrency);
            }
        }


       
    }
}
