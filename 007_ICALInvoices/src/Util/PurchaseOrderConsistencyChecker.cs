/*
 * Validates a purchase order fetched for an invoice and throws on the first inconsistency. Check
 * first runs the header checks, covering presence, vendor, site, currency and exchange rate
 * against the invoice. It then walks every PO line, goods-receipt line and service line, stamping
 * each with the PO key and its parent on first sight and rejecting any line whose stored key or
 * parent differs. Each line must also carry a numeric line number, and its remaining total and
 * quantity must equal delivered minus invoiced within the tolerance.
 */
using System;
using System.Collections.Generic;
using ICAL.Framework.Logger;
using ICAL.Framework.Util;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Util
{
    class PurchaseOrderConsistencyChecker
    {
        /// <summary>
        /// Largest absolute difference CheckValues accepts; the same value is used for amounts and
        /// quantities.
        /// </summary>
        const float tolerance = 0.011f;

        #region Data

        private readonly ProjectContext ctx;
        private readonly ILogger logger;
        private readonly TextMessageLookup errorMessageLookup;

        #endregion

        public PurchaseOrderConsistencyChecker(ProjectContext ctx, ILogger logger, TextMessageLookup errorMessageLookup)
        {
            this.ctx = ctx;
            this.logger = logger;
            this.errorMessageLookup = errorMessageLookup;
        }

        public void Check(PurchaseOrder po, InvoiceDocument doc, POKey key)
        {
            CheckPOConsistency(po, doc, key);
            CheckPOLines(po, key);
        }

        private void CheckPOConsistency(PurchaseOrder po, InvoiceDocument doc, POKey key)
        {
            if (po == null)
                throw new PONotFoundException(errorMessageLookup.GetText(Constants.MessageID.PONumberNotFound).Replace("%PON", key.PONumber));

            if (String.IsNullOrEmpty(po.VendorID))
                throw new RepositoryLookupException(errorMessageLookup.GetText(202));

            var siteIdAvailable = doc.FieldExists("SiteID") && !String.IsNullOrEmpty(doc.GetFieldValue("SiteID"));
            var vendorIdAvailable = doc.FieldExists("VendorID") && !String.IsNullOrEmpty(doc.GetFieldValue("VendorID"))
                                    && !siteIdAvailable && !String.IsNullOrEmpty(po.SiteID);
            // Throws when the invoice has a site ID that the PO lacks, or when the invoice has a
            // vendor ID but no site ID while the PO has one.
            if ((siteIdAvailable && String.IsNullOrEmpty(po.SiteID)) || vendorIdAvailable)
                throw new RepositoryLookupException(errorMessageLookup.GetText(203));

            var poCurrency = po.Curr;
            if (String.IsNullOrEmpty(poCurrency))
                throw new RepositoryLookupException(errorMessageLookup.GetText(200));

            var docCurrency = doc.GetFieldValue("Currency");
            var companyData = ctx.CompanyDataLookup?.GetCompanyData(doc.GetFieldValue("CompanyCode"));
            // When the company has no currency, the literal "XXX" is compared instead. The invoice
            // currency must then equal the PO currency unless it is itself "XXX".
            var localCurrency = String.IsNullOrEmpty(companyData?.Curr) ? "XXX" : companyData.Curr;
            if (docCurrency != poCurrency && docCurrency != localCurrency)
            {
                logger.Error(errorMessageLookup.GetText(80));
                throw new RepositoryLookupException(errorMessageLookup.GetText(80));
            }

            // A failed parse leaves the rate at 0, so an unparsable rate is treated like a
            // non-positive one.
            double.TryParse(po.ExRate, System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.CurrentInfo, out double docExRate);
            // A positive rate is required only when the invoice is in the local currency and that
            // currency differs from the PO currency.
            if (docCurrency != poCurrency && docCurrency == localCurrency && docExRate <= 0)
            {
                logger.Error(errorMessageLookup.GetText(201));
                throw new RepositoryLookupException(errorMessageLookup.GetText(201));
            }
        }

        private void CheckPOkey(ERPLine line, POKey key)
        {
            // The first check claims the line for this key; a later check of the same line object
            // with a different key fails.
            if (line.POKey == null)
            {
                line.POKey = key;
                return;
            }

            if (!key.Equals(line.POKey))
            {
                var message =  errorMessageLookup.GetText(269).Replace("%LNS", line.ToShortString()).Replace("%EXP", key.ToLogString()).Replace("%AKV", line.POKey.ToLogString());
                logger.Error(message);
                throw new RepositoryLookupException(message);
            }
        }

        private class LineWithParent
        {
            public ERPLine Line { get; }
            public ERPLine Parent { get; }
            public LineWithParent(ERPLine line, ERPLine parentLine)
            {
                Line = line;
                Parent = parentLine;
            }
        }

        /// <summary>
        /// Yields lines depth-first. Each PO line comes paired with itself, then each of its
        /// goods-receipt lines paired with that PO line, then each service line paired with its
        /// goods-receipt line. Null child lists are skipped.
        /// </summary>
        private IEnumerable<LineWithParent> IterateOverAllLines(PurchaseOrder po)
        {
            foreach (var line in po.POLines)
            {
                yield return new LineWithParent(line, line);
                if (line.GRLines != null)
                    foreach (var grLine in line.GRLines)
                    {
                        yield return new LineWithParent(grLine, line);
                        if (grLine.ServiceLines != null)
                            foreach (var serviceLine in grLine.ServiceLines)
                            {
                                yield return new LineWithParent(serviceLine, grLine);
                            }
                    }
            }
        }

        private void CheckPOLines(PurchaseOrder po, POKey key)
        {
            if (po.POLines == null)
                return;

            foreach (var item in IterateOverAllLines(po))
            {
                CheckPOkey(item.Line, key);
                // The dynamic casts choose the CheckParent overload from the runtime types, so a
                // PO line paired with itself reaches the empty overload.
                CheckParent((dynamic)item.Line, (dynamic)item.Parent);
                CheckPOLineValue(item.Line);
                CheckValues(item.Line);
            }
        }

        private void CheckPOLineValue(ERPLine poLine)
        {
            // An empty line number and a non-numeric one both abort the whole check.
            if (String.IsNullOrEmpty(poLine.POLine))
            {
                logger.Error(errorMessageLookup.GetText(204));
                throw new RepositoryLookupException(errorMessageLookup.GetText(204));
            }
            if (!StringUtils.IsNumeric(poLine.POLine, false))
            {
                logger.Error(errorMessageLookup.GetText(205));
                throw new RepositoryLookupException(errorMessageLookup.GetText(205));
            }
        }

        private void CheckParent(ServiceLine serviceLine, GRLine grLine)
        {
            // An unset parent is filled in; a parent that is already set must refer to the same PO
            // line as the goods-receipt line the service line was found under.
            if (serviceLine.Parent == null)
            {
                serviceLine.Parent = grLine;
            }
            else if (!grLine.IsSamePOLine(serviceLine.Parent))
            {
                var message = errorMessageLookup.GetText(270).Replace("%LNE", serviceLine.ToShortString())
                    .Replace("%PLN", grLine.ToShortString())
                    .Replace("%ALN", serviceLine.Parent.ToShortString());
                logger.Error(message);
                throw new RepositoryLookupException(message);
            }
        }

        private void CheckParent(POLine line, POLine poLine)
        {
        }

        private void CheckParent(GRLine grLine, POLine poLine)
        {
            // Applies the service-line rule one level up: a stored parent PO line must match the
            // PO line the goods-receipt line was found under.
            if (grLine.ParentPOLine == null)
            {
                grLine.Parent = poLine;
            }
            else if (!poLine.IsSamePOLine(grLine.ParentPOLine))
            {
                var message = errorMessageLookup.GetText(270).Replace("%LNE", grLine.ToShortString())
                    .Replace("%PLN", poLine.ToShortString())
                    .Replace("%ALN", grLine.Parent.ToShortString());
                logger.Error(message);
                throw new RepositoryLookupException(message);
            }
        }

        private void CheckValues(ERPLine poLine)
        {
            // Example: remaining 40, delivered 100 and invoiced 60 give 40 - 40 = 0, which passes.
            // Remaining 39.98 differs by 0.02, above 0.011, and throws.
            if (Math.Abs(poLine.TotalRemaining - (poLine.TotalDelivered - poLine.TotalInvoiced)) > tolerance)
            {
                var message = errorMessageLookup.GetText(271).Replace("%LNE", poLine.ToShortString())
                    .Replace("%LTR", poLine.TotalRemaining.ToString())
                    .Replace("%LTD", poLine.TotalDelivered.ToString())
                    .Replace("%LTI", poLine.TotalInvoiced.ToString());
                logger.Error(message);
                throw new RepositoryLookupException(message);
            }
            // Quantities follow the same rule, and the message reuses the %LTR, %LTD and %LTI
            // placeholders of the total check.
            if (Math.Abs(poLine.QuantityRemaining - (poLine.QuantityDelivered - poLine.QuantityInvoiced)) > tolerance)
            {
                var message = errorMessageLookup.GetText(272).Replace("%LNE", poLine.ToShortString())
                    .Replace("%LTR", poLine.QuantityRemaining.ToString())
                    .Replace("%LTD", poLine.QuantityDelivered.ToString())
                    .Replace("%LTI", poLine.QuantityInvoiced.ToString());
                logger.Error(message);
                throw new RepositoryLookupException(message);
            }
        }
    }
}
