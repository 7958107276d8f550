/*
 * Settles each miscellaneous charge on a processed invoice against the pairing context. A charge
 * can become a PO line of its own, a custom line type, unplanned delivery cost, planned PO
 * condition lines, a GL entry, or an unpaired line left for the user. HandleMiscCharges drives all
 * of it: it picks a route per charge from the charge's configured category, then applies an
 * unplanned-cost threshold, adds a zero-value material line for charge-only invoices, and moves
 * fiscal markup shares off material lines onto condition lines. Condition matching runs
 * FilterConditions and then a cascade of matchers, from exact totals down to a proration by line
 * value, which add condition lines through ctx.Add. The code treats the entries at the front of
 * ctx.LineData as the material lines, with counts taken before charges are handled marking where
 * they end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing.Processing;
using ICAL.Invoices.LinePairing.Utility;

namespace ICAL.Invoices.LinePairing.Processing
{
    /// <summary>
    /// Uses Env, Log and GetPOKey from LinePairingBase. Apart from its tax code resolver, the
    /// instance keeps no state between charges.
    /// </summary>
    internal class MiscChargeHandler : LinePairingBase
    {
        /// <summary>
        /// Off by default. When off, charges of categories that must book to planned conditions
        /// are only flagged as unpaired and never matched against conditions.
        /// </summary>
        public bool ReadSAPPOConditions
        {
            // Read from the MSC settings section on every access, with false passed as the
            // default.
            get { return this.Env.Settings.GetBool("ReadSAPPOConditions", "MSC", false); }
        }

        /// <summary>
        /// Settable, so a different resolver can replace the one the constructor builds; every tax
        /// code computed here for copied PO, sub-deb and condition lines goes through it.
        /// </summary>
        public TaxCodeResolver TaxCodeResolver { get; set; }

        public MiscChargeHandler(LinePairingEnv env) : base(env)
        {
            TaxCodeResolver = new TaxCodeResolver(env);
        }

        /// <summary>
        /// Handles the charges in document order, then runs the post-passes below. The order
        /// matters because each charge sees the lines, unplanned cost and AllLinesPaired left by
        /// earlier ones, and the fiscal markup pass runs after every charge has added its lines.
        /// </summary>
        public void HandleMiscCharges(LinePairingCtx ctx)
        {
            // Holds the 096 message once met; a non-empty value stops the threshold check from
            // clearing AllLinesPaired.
            string condErrorMsg = null;
            // Count of lines before any charge is handled. The fiscal markup pass and
            // FilterConditions read only ctx.LineData entries below this index, treating them as
            // the material lines.
            int materialLineCount = ctx.LineData.Count;
            // Taken once up front; it decides the no-condition fallbacks below.
            bool conditionExists = ctx.Job.CondData.Count > 0;
            // One selector serves every charge of the document.
            LineSelector lineSelector = new LineSelector(this.Env);

            float unplannedThreshold;
            foreach (MiscCharges miscCharge in ctx.ProcessedDocument.MiscCharges)
            {
                float miscChargeAmount = miscCharge.Amount;
                string miscChargeCode = miscCharge.Code;
                Log("");
                Log("Evaluating misc charge category " + miscChargeCode + ":" + miscChargeAmount + "...");
                // Exact, case-sensitive match on the charge code; if codes repeat, the first
                // category in lookup order wins.
                MiscChargesCategory miscChargesCat = Env.MiscChargesCategoryLookup.GetMiscChargesCategories().Find(cat => cat.Code == miscChargeCode);

                // An unknown code is still recorded, as an unpaired line with an empty
                // description, so its amount stays on the invoice.
                if (miscChargesCat == null)
                {
                    Log("No action configured");
                    this.InsertUnpairedMiscCharge(ctx.LineData, miscChargeAmount, "", miscChargeCode);
                    continue;
                }

                // A PO line that stands for the charge itself takes precedence over every category
                // setting below.
                List<ERPLine> polines = this.FindPOLineForMiscCharge(miscChargeCode, miscChargeAmount, ctx, lineSelector);
                if (polines.Count > 0)
                {
                    // processing misc line as a material line
                    foreach (ERPLine line in polines)
                    {
                        ctx.Add(LineDataUtils.CopyLineData(ctx, line, null, ctx.ProcessedDocument.Tax, ctx.Job.Document.POType, 99999, TaxCodeResolver, "P"));
                        POKey key = GetPOKey(line);
                        line.CopiedToLineData = true;
                        // Every job PO line with the same key is marked matched, so
                        // FindPOLineForMiscCharge skips it for later charges.
                        foreach (ERPLine matchLine in ctx.Job.POLines)
                        {
                            if (key.Equals(matchLine.POKey))
                            {
                                matchLine.Match = true;
                            }
                        }
                    }

                    continue;
                }

                // The branches below are tried in this order. A line type wins over
                // AlwaysBookToUnplanned, which wins over any planned setting, and
                // AlwaysBookToGLAccount applies only when AlwaysBookToPlanned is off.
                string lineType = miscChargesCat.LineType;
                if (!string.IsNullOrEmpty(lineType))
                {
                    // processing misc line as a custom line type
                    Log("Processing as line type " + lineType);
                    // Quantity 1 at the full amount, so UnitPrice equals Item_Amount. MiscCharge X
                    // keeps this line out of the net used for prorating and out of GetPlant's
                    // first search.
                    LineData data = new LineData
                    {
                        Quantity = 1,
                        Item_Amount = miscChargeAmount,
                        Description = miscChargesCat.Type,
                        UnitPrice = miscChargeAmount,
                        Category = miscChargeCode,
                        LineType = lineType,
                        MiscCharge = "X",
                        PairingResultType = "P"
                    };

                    // Stats are refreshed before this line is added, so they count it only at the
                    // next refresh.
                    this.UpdateReportingStats(ctx);
                    ctx.Add(data);
                }
                else if (miscChargesCat.AlwaysBookToUnplanned)
                {
                    // processing misc charge as unplanned delivery cost
                    Log("Processing as unplanned");
                    // Unplanned amounts only accumulate here; the threshold check and the
                    // charge-only line creation after the loop read the total.
                    ctx.Result.UnplannedDelCost += miscChargeAmount;
                }
                else if (miscChargesCat.AlwaysBookToPlanned && !ReadSAPPOConditions)
                {
                    condErrorMsg = Env.Settings.Get("096", "ERR");
                    Log(Env.Settings.Get("096", "ERR"));
                    // don't do anything yet, but flag as unpaired and let user handle it
                    ctx.ReasonCode = ReasonCode.UnableToResolveMiscCharges;
                    this.InsertUnpairedMiscCharge(ctx.LineData, miscChargeAmount, miscChargesCat.Type, miscChargeCode);
                }
                else if (miscChargesCat.AlwaysBookToPlanned && ctx.AllLinesPaired)
                {
                    this.AlwaysBookToPlannedAndAllLinesPaired(ctx, miscCharge, miscChargesCat, materialLineCount,
                        ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax);
                }
                else if (miscChargesCat.AlwaysBookToPlanned && !conditionExists && miscChargesCat.BookToUnplannedIfNoPlanned && !ctx.AllLinesPaired)
                {
                    Log("No conditions found - processing as unplanned");
                    ctx.Result.UnplannedDelCost += miscChargeAmount;
                }
                else if (miscChargesCat.AlwaysBookToPlanned && !conditionExists && miscChargesCat.BookToGLAccountIfNoPlanned && !ctx.AllLinesPaired)
                {
                    Log("No conditions found - creating GL entry...");
                    BookToGL(ctx, ctx.ProcessedDocument.Document.DocumentType, ctx.ProcessedDocument.Document.CompanyCode, miscChargeCode, miscChargeAmount, miscChargesCat);
                }
                else if (miscChargesCat.AlwaysBookToGLAccount && !miscChargesCat.AlwaysBookToPlanned)
                {
                    Log("Creating GL entry...");
                    BookToGL(ctx, ctx.ProcessedDocument.Document.DocumentType, ctx.ProcessedDocument.Document.CompanyCode, miscChargeCode, miscChargeAmount, miscChargesCat);
                }
                else
                {
                    // Also reached when a planned category meets failed pairing while conditions
                    // exist, or when neither no-condition fallback flag is set.
                    if (miscChargesCat.AlwaysBookToPlanned && !ctx.AllLinesPaired)
                    {
                        Log("Cannot post to conditions as line pairing was not successful");
                    }
                    else
                    {
                        Log("No action configured");
                    }
                    this.InsertUnpairedMiscCharge(ctx.LineData, miscChargeAmount, miscChargesCat.Type, miscChargeCode);
                }
            }

            // -99999 is the default passed in and is read as no threshold configured. Example:
            // threshold 50 and unplanned cost 60.5 make the test below true, while exactly 50 does
            // not, since the test is strictly greater.
            unplannedThreshold = Env.Settings.GetInt("UnplannedThreshold", "MSC", -99999);

            if (unplannedThreshold != -99999 && ctx.Result.UnplannedDelCost > unplannedThreshold)
            {
                // An earlier 096 error takes priority: AllLinesPaired is then left as it is and
                // message 036 is not fetched.
                if (string.IsNullOrEmpty(condErrorMsg))
                {
                    ctx.AllLinesPaired = false;
                    condErrorMsg = Env.Settings.Get("036", "ERR");
                }

                // Blocking does not depend on condErrorMsg and applies whenever the threshold is
                // exceeded.
                if (Env.Settings.GetBool("BlockIfOverThreshold", "MSC", false))
                {
                    ctx.Result.Block = Env.Settings.Get("BlockCode", "MSC");
                }
            }

            // misc charge only invoice, need up a zero value material line to append to
            if (ctx.Result.UnplannedDelCost > 0 && ctx.Result.LineData.Count == 0)
            {
                Env.Log("");
                Env.Log("Misc charge only invoice - creating zero value sub-deb material line");

                // Walks PO lines in job order and stops at the first that yields a line. A line
                // whose GRIVEnabled is false is used at once; otherwise the line is used only if a
                // GR line with the same PO number and line exists, and that GR line's reference
                // document fields are copied.
                foreach (ERPLine polineItem in ctx.Job.POLines)
                {
                    LineData data;
                    if (!polineItem.GRIVEnabled)
                    {
                        data = this.CreateBasicLineDataWithSubDeb(ctx, polineItem);
                        data.PairingResultType = "P";
                        ctx.Add(data);
                        this.UpdateReportingStats(ctx);
                        break;
                    }

                    // The break inside this loop leaves only the GR search; the count check below
                    // ends the PO loop.
                    foreach (GRLine grLine in ctx.Job.GRLines)
                    {
                        if (polineItem.PONumber == grLine.PONumber && polineItem.POLine == grLine.POLine)
                        {
                            data = this.CreateBasicLineDataWithSubDeb(ctx, polineItem);
                            data.RefDoc = grLine.RefDocNo;
                            data.RefDocIt = grLine.RefDocItem;
                            data.RefDocYear = grLine.RefDocYear;
                            data.PairingResultType = "P";
                            ctx.Add(data);
                            this.UpdateReportingStats(ctx);
                            break;
                        }
                    }

                    // we want just one zero-value material line
                    if (ctx.Result.LineData.Count > 0)
                    {
                        break;
                    }
                }
            }

            // Add fiscal markup logic
            float totalNetAmount = 0;
            LineData matchingLineData;
            LineData resultLineData;
            // For each material line and each condition covering it whose type is in the
            // comma-separated ValidFiscalMarkupConditions list, a share of the line's amount moves
            // onto a condition line. The line and its condition line still add up to the original
            // amount.
            for (int poLineNumber = 0; poLineNumber < materialLineCount; poLineNumber++)
            {
                matchingLineData = ctx.LineData[poLineNumber];
                foreach (ConditionData matchingCondition in ctx.Job.CondData)
                {
                    if (matchingLineData.PONumber == matchingCondition.PONumber &&
                        matchingCondition.POLine.Contains(matchingLineData.POItem)
                        && !string.IsNullOrEmpty(matchingCondition.ConditionType) &&
                        Env.Settings.GetList("ValidFiscalMarkupConditions", "SAP", ',', true)
                            .Contains(matchingCondition.ConditionType))
                    {
                        // The base for the ratio is the POTotal of the first job PO line the
                        // condition covers.
                        foreach (var poLine in ctx.Job.POLines)
                        {
                            if (matchingCondition.PONumber == poLine.PONumber &&
                                matchingCondition.POLine.Contains(poLine.POLine))
                            {
                                totalNetAmount = poLine.POTotal;
                                break;
                            }
                        }

                        // Replacing 0 with 1 avoids dividing by zero; the share then becomes the
                        // line amount times the condition's POTotal.
                        if (totalNetAmount == 0)
                        {
                            totalNetAmount = 1;
                        }
                        // Example: line amount 200, condition POTotal 10 and PO total 1000 give
                        // 200 × (10 / 1000) = 2.
                        float miscValue = matchingLineData.Item_Amount *
                                          (matchingCondition.POTotal / (float)totalNetAmount);
                        resultLineData = null;
                        // An existing condition line with the same PO, item, condition type,
                        // count, step number and vendor absorbs the share, so material lines of
                        // one PO item build up a single markup line.
                        foreach (LineData resultLine in ctx.Result.LineData)
                        {
                            if (resultLine.PONumber == matchingLineData.PONumber &&
                                resultLine.POItem == matchingLineData.POItem &&
                                resultLine.CondType == matchingCondition.ConditionType &&
                                resultLine.CondCount == matchingCondition.ConditionCount &&
                                resultLine.CondStNo == matchingCondition.ConditionStepNo &&
                                resultLine.FreightVen == matchingCondition.Vendor)
                            {
                                resultLineData = resultLine;
                                break;
                            }
                        }
                        
                        if (resultLineData != null)
                        {
                            resultLineData.Item_Amount += miscValue;
                            matchingLineData.Item_Amount -= miscValue;
                            // Quantities add up too, so the merged condition line covers every
                            // material line folded into it.
                            resultLineData.Quantity += matchingLineData.Quantity;
                        }
                        else
                        {
                            LineData itemData = new LineData();
                            itemData.InvoiceDocItem = ctx.Result.LineData.Count + 2;
                            itemData.PONumber = matchingLineData.PONumber;
                            itemData.POItem = matchingLineData.POItem;
                            itemData.Quantity = matchingLineData.Quantity;
                            itemData.UnitPrice = matchingLineData.UnitPrice;
                            itemData.POUnit = matchingLineData.POUnit;
                            itemData.TaxCode = matchingLineData.TaxCode;
                            itemData.TaxJurCode = matchingLineData.TaxJurCode;
                            itemData.TaxRate = matchingLineData.TaxRate;
                            itemData.CondType = matchingCondition.ConditionType;
                            itemData.CondCount = matchingCondition.ConditionCount;
                            itemData.CondStNo = matchingCondition.ConditionStepNo;
                            itemData.FreightVen = matchingCondition.Vendor;
                            itemData.Description = "FISCAL MARKUP";
                            itemData.PairingResultType = "P";
                            itemData.Item_Amount = miscValue;
                            // The share comes off the material line here as well, as in the merge
                            // branch.
                            matchingLineData.Item_Amount -= miscValue;
                            ctx.Add(itemData);
                            this.UpdateReportingStats(ctx);
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Lines without a POItem, such as unpaired charge lines and category line-type lines,
        /// count toward TotalLines but not PairedLines. Example: 3 material lines and 1 unpaired
        /// charge give TotalLines 4 and PairedLines 3.
        /// </summary>
        private void UpdateReportingStats(LinePairingCtx ctx)
        {
            ctx.TotalLines = ctx.LineData.Count;
            ctx.PairedLines = 0;
            foreach (LineData lineData in ctx.LineData)
            {
                if (lineData.POItem != null)
                {
                    ctx.PairedLines++;
                }
            }
        }

        /// <summary>
        /// Builds the line a charge-only invoice needs: amount 0, quantity 1, item number 1,
        /// DE_CRE_IND X, and PO_PR_QNT from the PO line's ConN1 divided by ConD1.
        /// </summary>
        private LineData CreateBasicLineDataWithSubDeb(LinePairingCtx ctx, ERPLine POLine)
        {
            return new LineData {
                InvoiceDocItem = 1,
                PONumber = POLine.PONumber,
                POItem = POLine.POLine,
                Item_Amount = 0,
                Quantity = 1,
                Description = POLine.Description,
                POUnit = POLine.UOM,
                PO_PR_UOM = POLine.PUOM,
                PO_PR_QNT = 1.0f * (float)(POLine.ConN1 / POLine.ConD1),
                DE_CRE_IND = "X",
                TaxCode = TaxCodeResolver.GetLineTaxCode(POLine, ctx.Job.Table, ctx.Job.CompanyData, ctx.Job.TaxInfo, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax,  ctx.Job.Document.POType, 99999f, ctx.Job.VendorAddressLookup),
                TaxJurCode = POLine.TaxJurisdictionCode,
                UnitPrice = POLine.UnitPrice,
                MaterialNo = POLine.MaterialNo,
                MaterialGroup = POLine.MaterialGroup,
                CompanyCode = POLine.CompanyCode,
                POType = POLine.POType,
                BusinessUnit = POLine.BusinessUnit
            };
        }

        /// <summary>
        /// Keeps conditions of an allowed type, or of any type on third-party freight documents,
        /// that cover a material line and have no vendor, the invoice vendor or the order vendor.
        /// The vendor tests are substring tests, so a condition vendor that merely contains the ID
        /// also passes.
        /// </summary>
        private List<ConditionData> FilterConditions(LinePairingCtx ctx, MiscChargesCategory miscChargesCat, int materialLineCount)
        {
            List<ConditionData> filteredConditions = new List<ConditionData>();

            foreach (ConditionData condData in ctx.Job.CondData)
            {
                // A null ValidConditions allows no type unless the document is third-party
                // freight.
                if ((miscChargesCat.ValidConditions != null &&
                     miscChargesCat.ValidConditions.Contains(condData.ConditionType)) ||
                    (ctx.Job.Document.ThirdPartyFreight || ctx.Job.Document.InvalidReason == InvalidReasonCode.ThirdPartyFreight))
                {
                    if (materialLineCount > 0)
                    {
                        for (int poLineNumber = 0; poLineNumber < materialLineCount; poLineNumber++)
                        {
                            LineData lineData = ctx.LineData[poLineNumber];
                            // The condition's POLine is searched as a string for the line's item,
                            // so one condition can cover several items and be reached from several
                            // material lines.
                            if (condData.PONumber == lineData.PONumber && condData.POLine.IndexOf(lineData.POItem) > -1)
                            {
                                if (string.IsNullOrEmpty(condData.Vendor) ||
                                    (!string.IsNullOrEmpty(ctx.Job.Document.VendorID) &&
                                     (condData.Vendor.IndexOf(ctx.Job.Document.VendorID) > -1 ||
                                      condData.Vendor == ctx.Job.Document.VendorID)) ||
                                    (!string.IsNullOrEmpty(ctx.Job.OrderVendor) &&
                                     (condData.Vendor.IndexOf(ctx.Job.OrderVendor) > -1 ||
                                      condData.Vendor == ctx.Job.OrderVendor)))
                                {
                                    // A condition reached through several material lines, or
                                    // duplicate rows agreeing in all seven fields, is added only
                                    // once.
                                    bool matched = false;

                                    foreach (ConditionData alreadyAdded in filteredConditions)
                                    {
                                        if (condData.PONumber == alreadyAdded.PONumber &&
                                            condData.POLine == alreadyAdded.POLine &&
                                            condData.Vendor == alreadyAdded.Vendor &&
                                            condData.ConditionType == alreadyAdded.ConditionType &&
                                            condData.ConditionStepNo == alreadyAdded.ConditionStepNo &&
                                            condData.ConditionCount == alreadyAdded.ConditionCount &&
                                            condData.POTotal == alreadyAdded.POTotal)
                                        {
                                            matched = true;
                                            break;
                                        }
                                    }

                                    if (!matched)
                                    {
                                        filteredConditions.Add(condData);
                                    }
                                }
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(ctx.Job.Document.VendorID) && !string.IsNullOrEmpty(condData.Vendor))
                    {
                        if (condData.Vendor.IndexOf(ctx.Job.Document.VendorID) > -1 ||
                            condData.Vendor == ctx.Job.Document.VendorID)
                        {
                            filteredConditions.Add(condData);
                        }
                    }
                }
            }

            return filteredConditions;
        }

        /// <summary>
        /// First matcher. When the remaining values of all filtered conditions sum to the charge
        /// within 0.001, every condition with value left is copied to each PO line it covers.
        /// Example: 30 and 20 left against a charge of 50 copies both.
        /// </summary>
        private bool MatchGRdTotal(LinePairingCtx ctx, List<ConditionData> filteredConditionsData, float miscChargeAmount, string type, float total, float tax)
        {
            float sum = filteredConditionsData.Sum(cond => cond.TotalRemaining);

            if (sum > 0 && Math.Abs(sum - miscChargeAmount) <= 0.001)
            {
                foreach (ConditionData data in filteredConditionsData)
                {
                    if (data.TotalRemaining > 0)
                    {
                        CopyConditionsThatMatchPOLine(ctx, data, "MTCV", total, tax, type, false, data.TotalRemaining, data.QuantityRemaining);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a condition line for each job PO line the condition covers, each carrying
        /// conditionTotal and conditionQuantity as passed; with copyFirstOnly, only the first
        /// covered line gets one. Returns whether any line was added.
        /// </summary>
        private bool CopyConditionsThatMatchPOLine(LinePairingCtx ctx, ConditionData filteredCondData, string matchType, float total, float tax, string type, bool copyFirstOnly, float conditionTotal, float conditionQuantity)
        {
            int conditionsSelected = 0;
            foreach (ERPLine POLine in ctx.Job.POLines)
            {
                if (filteredCondData.PONumber == POLine.PONumber && filteredCondData.POLine.IndexOf(POLine.POLine) > -1)
                {
                    this.Log("Condition selected: " + POLine.PONumber + "/" + POLine.POLine + "/" + filteredCondData.ConditionType + "/" + conditionTotal + " - " + matchType);
                    string taxCode = TaxCodeResolver.GetLineTaxCode(POLine, ctx.Job.Table, ctx.Job.CompanyData, ctx.Job.TaxInfo, total, tax, ctx.Job.Document.POType, 99999f, ctx.Job.VendorAddressLookup);
                    ctx.Add(CopyConditionData(-1, POLine, filteredCondData, conditionTotal, conditionQuantity, type, taxCode));
                    // CopiedToLineData marks the condition as consumed.
                    filteredCondData.CopiedToLineData = true;
                    if (copyFirstOnly)
                    {
                        return true;
                    }
                    conditionsSelected++;
                }
            }
            return conditionsSelected > 0;
        }

        /// <summary>
        /// Second matcher. Sums remaining values per condition type; for the first type, in order
        /// of appearance, whose sum equals a positive charge within 0.001, copies each of its
        /// conditions with value left to the first PO line it covers. Example: two conditions of
        /// one type with 15 and 25 left match a charge of 40.
        /// </summary>
        private bool MatchSumOfConditionsForType(LinePairingCtx ctx, List<ConditionData> filteredConditionsData, float miscChargeAmount, string type, float total, float tax)
        {
            List<ConditionGroup> condCat = new List<ConditionGroup>();
            int found;

            foreach (ConditionData ConData in filteredConditionsData)
            {
                found = 0;
                // A group is added only when none exists for the type, so each type has one group
                // and found is 0 or 1.
                foreach (ConditionGroup Category in condCat)
                {
                    if (Category.ConditionType == ConData.ConditionType)
                    {
                        Category.TotalRemaining += ConData.TotalRemaining;
                        found++;
                    }
                }
                if (found == 0)
                {
                    condCat.Add(new ConditionGroup(ConData.ConditionType, ConData.TotalRemaining));
                }
            }

            bool match;

            match = false;
            foreach (ConditionGroup ConData in condCat)
            {
                if (miscChargeAmount > 0 && Math.Abs(ConData.TotalRemaining - miscChargeAmount) <= 0.001)
                {
                    match = true;
                    foreach (ConditionData condData in filteredConditionsData)
                    {
                        if (condData.ConditionType == ConData.ConditionType && condData.TotalRemaining > 0)
                        {
                            CopyConditionsThatMatchPOLine(ctx, condData, "MTCGV", total, tax, type, true, condData.TotalRemaining, condData.QuantityRemaining);
                        }
                    }

                    if (match)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Third matcher: the first single condition whose remaining value equals a positive charge
        /// within 0.001 is copied to the first PO line it covers.
        /// </summary>
        private bool MatchConditionWithMiscCharge(LinePairingCtx ctx, List<ConditionData> filteredConditionsData, float miscChargeAmount, string type, float total, float tax)
        {
            foreach (ConditionData data in filteredConditionsData)
            {
                if (miscChargeAmount > 0 && Math.Abs(data.TotalRemaining - miscChargeAmount) <= 0.001)
                {
                    CopyConditionsThatMatchPOLine(ctx, data, "MCV", total, tax, type, true, data.TotalRemaining, data.QuantityRemaining);
                    return true;
                }
            }

            return false;
        }

        //
        // This method is used if we cannot find a condition that exactly matches
        // the misc charge.  If there is a single filtered condition whose remaining
        // value is greater than the invoice misc charge amount, it is selected.  The
        // remaining unconsumed value will have to be settled later.
        //
        private bool MatchConditionWithEnoughValue(LinePairingCtx ctx, List<ConditionData> filteredConditionsData, float miscChargeAmount, string type, float total, float tax, int initialLineCount)
        {
            if (filteredConditionsData.Count != 1)
            {
                return false;
            }

            float grQty;
            foreach (ConditionData data in filteredConditionsData)
            {
                // Strictly greater, since an exact single match was already tried by the third
                // matcher.
                if (data.TotalRemaining > miscChargeAmount && data.TotalRemaining > 0)
                {
                    // The covered line is searched in all of ctx.LineData. Its quantity comes from
                    // the first material line (below initialLineCount) with the same PO and item,
                    // falling back to the condition's remaining quantity.
                    foreach (LineData lineData in ctx.LineData)
                    {
                        if (data.PONumber == lineData.PONumber && data.POLine.Contains(lineData.POItem))
                        {
                            grQty = data.QuantityRemaining;
                            for (int i = 0; i < initialLineCount; i++)
                            {
                                if (lineData.PONumber == ctx.LineData[i].PONumber &&
                                    lineData.POItem == ctx.LineData[i].POItem)
                                {
                                    grQty = ctx.LineData[i].Quantity;
                                    break;
                                }
                            }
                            // Books only the charge amount. Example: 100 left on the condition and
                            // a charge of 60 add a line of 60, leaving 40 on the condition.
                            CopyConditionsThatMatchPOLine(ctx, data, "EV", total, tax, type, true, miscChargeAmount, grQty);
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Last resort, used only for a single-item charge. Prorates the charge over the lines
        /// present before matching by their share of net, each share going to the one condition
        /// that covers the line. A line covered by several conditions is narrowed to those whose
        /// POTotal lies within 0.011 of the charge; a single survivor takes the whole charge.
        /// </summary>
        private void MatchMultipleCharges(LinePairingCtx ctx, List<ConditionData> filteredConditionsData, float miscChargeAmount, string type, float total, float tax, float net, int initialLineCount)
        {
            int found;
            ConditionData matched;
            LineData exists;

            for (int poLineNumber = 0; poLineNumber < initialLineCount; poLineNumber++)
            {
                LineData lineData = ctx.LineData[poLineNumber];
                // A condition line of an earlier charge is no material line and takes no share.
                if (!string.IsNullOrEmpty(lineData.CondType))
                {
                    continue;
                }

                found = 0;
                matched = null;
                foreach (ConditionData data in filteredConditionsData)
                {
                    if (data.PONumber == lineData.PONumber && data.POLine.IndexOf(lineData.POItem) > -1)
                    {
                        found++;
                        matched = data;
                    }
                }

                if (found > 1)
                {
                    found = 0;
                    foreach (ConditionData data in filteredConditionsData)
                    {
                        if (data.PONumber == lineData.PONumber && data.POLine.IndexOf(lineData.POItem) > -1 && 
                            Math.Abs(miscChargeAmount - data.POTotal) <= 0.011)
                        {
                            found++;
                            matched = data;
                        }
                    }

                    if (found == 1)
                    {
                        // Lines numbered above initialLineCount are removed first, so the
                        // survivor's line carries the full charge alone; the loop then ends.
                        ctx.LineData.RemoveAll(line => line.InvoiceDocItem > initialLineCount);
                        Log("Wiping out existing conditions");

                        Log("Adding: " + lineData.PONumber + "/" + lineData.POItem + "/" + matched.ConditionType + " - MCOV");
                        LineData newCrItem = new LineData();
                        newCrItem.InvoiceDocItem = ctx.LineData.Count;
                        newCrItem.PONumber = lineData.PONumber;
                        newCrItem.POItem = lineData.POItem;
                        newCrItem.Quantity = lineData.Quantity;
                        newCrItem.POUnit = lineData.POUnit;
                        newCrItem.TaxCode = lineData.TaxCode;
                        newCrItem.TaxJurCode = lineData.TaxJurCode;
                        newCrItem.TaxRate = lineData.TaxRate;
                        newCrItem.CondType = matched.ConditionType;
                        newCrItem.CondCount = matched.ConditionCount;
                        newCrItem.CondStNo = matched.ConditionStepNo;
                        newCrItem.FreightVen = matched.Vendor;
                        newCrItem.Description = type;
                        newCrItem.Item_Amount = miscChargeAmount;
                        newCrItem.PairingResultType = "P";
                        ctx.Add(newCrItem);
                        this.UpdateReportingStats(ctx);
                        break;
                    }

                    // No single survivor: the charge is marked unresolved and lines numbered above
                    // initialLineCount are removed, but the loop goes on to the next material
                    // line.
                    Log("Cannot select from multiple conditions on single PO line");
                    ctx.ReasonCode = ReasonCode.UnableToResolveMiscCharges;
                    int j = initialLineCount;
                    ctx.LineData.RemoveAll(line => line.InvoiceDocItem > j);
                }
                else if (found == 1)
                {
                    exists = null;
                    foreach (LineData data in ctx.LineData)
                    {
                        // Material lines of the same PO item share one condition line, which
                        // gathers their shares and quantities.
                        if (data.PONumber == lineData.PONumber &&
                            data.POItem == lineData.POItem &&
                            data.CondType == matched.ConditionType &&
                            data.CondCount == matched.ConditionCount &&
                            data.CondStNo == matched.ConditionStepNo &&
                            data.FreightVen == matched.Vendor)
                        {
                            exists = data;
                            break;
                        }
                    }

                    if (exists != null)
                    {
                        exists.Item_Amount += miscChargeAmount * (lineData.Item_Amount / net);
                        exists.Quantity += lineData.Quantity;
                    }
                    else
                    {
                        this.Log("Condition selected: " + lineData.PONumber + "/" + lineData.POItem + "/" + matched.ConditionType + " - PR");
                        LineData condItem = new LineData();
                        condItem.PONumber = lineData.PONumber;
                        condItem.POItem = lineData.POItem;
                        condItem.Quantity = lineData.Quantity;
                        condItem.POUnit = lineData.POUnit;
                        condItem.TaxCode = lineData.TaxCode;
                        condItem.TaxJurCode = lineData.TaxJurCode;
                        condItem.TaxRate = lineData.TaxRate;
                        condItem.CondType = matched.ConditionType;
                        condItem.CondCount = matched.ConditionCount;
                        condItem.CondStNo = matched.ConditionStepNo;
                        condItem.FreightVen = matched.Vendor;
                        condItem.Description = type;
                        condItem.Item_Amount = miscChargeAmount * (lineData.Item_Amount / net);
                        condItem.PairingResultType = "P";
                        ctx.Add(condItem);
                        this.UpdateReportingStats(ctx);
                        matched.CopiedToLineData = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the matchers from strictest to loosest and stops at the first that reports a match.
        /// The proration fallback runs only for a charge with exactly one item.
        /// </summary>
        private void MatchFilteredConditions(LinePairingCtx ctx, List<ConditionData> filteredConditionsData, float miscChargeAmount, string type, float total, float tax, int initialLineCount, MiscCharges miscCharge)
        {
            bool match = false;

            match = MatchGRdTotal(ctx, filteredConditionsData, miscChargeAmount, type, total, tax);

            if (!match)
            {
                match = MatchSumOfConditionsForType(ctx, filteredConditionsData, miscChargeAmount, type, total, tax);
            }

            if (!match)
            {
                match = MatchConditionWithMiscCharge(ctx, filteredConditionsData, miscChargeAmount, type, total, tax);
            }

            if (!match)
            {
                match = MatchConditionWithEnoughValue(ctx, filteredConditionsData, miscChargeAmount, type, total, tax, initialLineCount);
            }

            // A charge with several items, one per filtered condition, goes to the configured user
            // exit, which may change initialLineCount, match and type through its ref parameters.
            if (miscCharge.Items.Count > 1 && miscCharge.Items.Count == filteredConditionsData.Count && this.Env.UserExitSAPConditions != null)
            {
                this.Env.UserExitSAPConditions?.Invoke(ctx.Job.Document, ctx.LineData, filteredConditionsData, miscCharge, ref initialLineCount, ref match, ref type);
            }

            // With several items and no lines added by the user exit, an unmatched charge adds
            // nothing, and the caller then flags it as unpaired.
            if (miscCharge.Items.Count == 1 && !match)
            {
                // Net is taken over the material lines alone, leaving out the charge and condition
                // lines added for earlier charges, as only material lines take a share.
                float net = ctx.LineData.Where(line => line.MiscCharge != "X" && string.IsNullOrEmpty(line.CondType)).Sum(line => line.Item_Amount);
                 MatchMultipleCharges(ctx, filteredConditionsData, miscChargeAmount, type, total, tax, net, initialLineCount);
            }
        }

        /// <summary>
        /// Entered only when AlwaysBookToPlanned is set, condition reading is on and every line
        /// paired. With no filtered conditions it falls back to unplanned cost, then a GL entry,
        /// then an error with an unpaired line; stats are refreshed in every case.
        /// </summary>
        private void AlwaysBookToPlannedAndAllLinesPaired(LinePairingCtx ctx, MiscCharges miscCharge, MiscChargesCategory miscChargesCat, int materialLineCount, float total, float tax)
        {
            Log("Processing as planned condition...");
            string category = miscCharge.Code;
            float miscChargeAmount = miscCharge.Amount;

            List<ConditionData> filteredConditionsData = FilterConditions(ctx, miscChargesCat, materialLineCount);

            if (filteredConditionsData.Count > 0)
            {
                this.Log("");
                this.Log("PO:Line:Cond:Rem Val:Ord Val");
                foreach (ConditionData ConData in filteredConditionsData)
                {
                    this.Log(ConData.PONumber + ":" + ConData.POLine + ":" + ConData.ConditionType + ":"
                             + ConData.TotalRemaining + ":" + ConData.POTotal);
                }
                this.Log("");
                // Counts the lines present now, including those added for earlier charges, to mark
                // where this charge's additions begin.
                int initialLineCount = ctx.LineData.Count;
                MatchFilteredConditions(ctx, filteredConditionsData, miscChargeAmount, miscChargesCat.Type, 
                    total, tax, initialLineCount, miscCharge);
                // The charge is flagged as unpaired when nothing was added.
                if (ctx.LineData.Count == initialLineCount)
                {
                    Log("Could not identify conditions");
                    ctx.ErrorCode = ErrorCode.MiscChargesConditionLookupError;
                    ctx.ReasonCode = ReasonCode.UnableToResolveMiscCharges;
                    this.InsertUnpairedMiscCharge(ctx.LineData, miscChargeAmount, miscChargesCat.Type, category);
                }
            }
            else if (miscChargesCat.BookToUnplannedIfNoPlanned)
            {
                Log("No conditions found - processing as unplanned");
                ctx.Result.UnplannedDelCost += miscChargeAmount;
            }
            else if (miscChargesCat.BookToGLAccountIfNoPlanned)
            {
                Log("No conditions found - creating GL entry...");
                BookToGL(ctx, ctx.ProcessedDocument.Document.DocumentType, ctx.ProcessedDocument.Document.CompanyCode, category, miscChargeAmount, miscChargesCat);
            }
            else
            {
                Log("No conditions found");
                ctx.ErrorCode = ErrorCode.NoConditionsForMiscCharges;
                // Unlike the matching failure above, this case also clears AllLinesPaired.
                ctx.AllLinesPaired = false;
                this.InsertUnpairedMiscCharge(ctx.LineData, miscChargeAmount, miscChargesCat.Type, category);
            }

            this.UpdateReportingStats(ctx);
        }

        /// <summary>
        /// Adds one GL line per call, numbered after the existing GL lines, with S for an INVOICE
        /// document and H otherwise. Plant and line type from GetPlant key the account table
        /// lookup; the account prefers the table row over the category, and the tax code prefers
        /// the table row, then the first line, then the category default.
        /// </summary>
        internal void BookToGL(LinePairingCtx ctx, string docType, string compCode, string miscChargeCode, float miscChargeAmount, MiscChargesCategory miscChargesCat)
        {
            AccountingData GL = new AccountingData
            {
                Invoice_Doc_Item = ctx.Result.GLData.Count + 1,
                CompCode = compCode,
                ItemAmount = miscChargeAmount,
                DB_CR_IND = (docType == "INVOICE") ? "S" : "H",
            };

            string lineType, taxJurCode;
            string plant = GetPlant(ctx, out lineType, out taxJurCode);
            GL.TaxJurCode = taxJurCode;
            MiscAccData miscAccData = GetMiscAccData(ctx, miscChargeCode, compCode, plant, lineType);

            if (miscAccData != null && !String.IsNullOrEmpty(miscAccData.GLAccount))
            {
                Log("Setting GL Account from table: " + miscAccData.GLAccount);
                GL.GLAccount = miscAccData.GLAccount;
            }
            else
            {
                GL.GLAccount = miscChargesCat.GLAccount;
                Log("Setting GL Account to default: " + GL.GLAccount);
            }

            UpdateCostCenter(ctx, GL, miscChargesCat, miscAccData);

            // The PO fallback is the tax code of the first entry in ctx.LineData, whatever kind of
            // line it is.
            string taxCode = ctx.LineData.Count > 0 ? ctx.LineData[0].TaxCode : "";
            if (miscAccData != null && !String.IsNullOrEmpty(miscAccData.TaxCode))
            {
                Log("Setting tax code from table: " + miscAccData.TaxCode);
                GL.TaxCode = miscAccData.TaxCode;
            }
            else if (!String.IsNullOrEmpty(taxCode))
            {
                Log("Setting tax code from PO: " + taxCode);
                GL.TaxCode = taxCode;
            }
            else
            {
                GL.TaxCode = miscChargesCat.DefaultTaxCode;
                Log("Setting tax code to default: " + GL.TaxCode);
            }

            ctx.Result.GLData.Add(GL);
        }

        /// <summary>
        /// Sets the cost object from the first of three tiers that applies. First, the PO account
        /// of the first line's PO item, when the category asks for it and that account names a
        /// CostCenter, OrderID, WBSElem, Network or SDDoc. Then the table row's cost or profit
        /// center, then the category defaults.
        /// </summary>
        private void UpdateCostCenter(LinePairingCtx ctx, AccountingData GL, MiscChargesCategory miscChargesCat, MiscAccData miscAccData)
        {
            // use the cost center from the purchase order account
            if (ctx.LineData.Count > 0 && miscChargesCat.GetCostObjectFromPOLine)
            {
                foreach (AccountingData POAcct in ctx.Job.POAccounts)
                {
                    if (POAcct.PONumber == ctx.LineData[0].PONumber && POAcct.POItem == ctx.LineData[0].POItem)
                    {
                        if (!String.IsNullOrEmpty(POAcct.CostCenter) || !String.IsNullOrEmpty(POAcct.OrderID) ||
                            !String.IsNullOrEmpty(POAcct.WBSElem) || !String.IsNullOrEmpty(POAcct.Network) ||
                            !String.IsNullOrEmpty(POAcct.SDDoc))
                        {
                            // All nine fields are copied, empty ones included, so the GL line
                            // takes that account's assignment as a whole.
                            GL.CostCenter = POAcct.CostCenter;
                            GL.OrderID = POAcct.OrderID;
                            GL.Profit_Ctr = POAcct.Profit_Ctr;
                            GL.WBSElem = POAcct.WBSElem;
                            GL.Network = POAcct.Network;
                            GL.Activity = POAcct.Activity;
                            GL.SDDoc = POAcct.SDDoc;
                            GL.SDocItem = POAcct.SDocItem;
                            GL.BusArea = POAcct.BusArea;

                            Log("Setting cost object from purchase order");
                            return;
                        }
                    }
                }
            }

            // then try and find for the plant/tax area
            if (miscAccData != null)
            {
                // Both fields are copied even when only one is set.
                if (!String.IsNullOrEmpty(miscAccData.CostCenter) || !String.IsNullOrEmpty(miscAccData.ProfitCenter))
                {
                    GL.CostCenter = miscAccData.CostCenter;
                    GL.Profit_Ctr = miscAccData.ProfitCenter;
                    Log("Setting cost/profit center from table: " + miscAccData.CostCenter + "/" + miscAccData.ProfitCenter);
                    return;
                }
            }

            // default
            GL.CostCenter = miscChargesCat.DefaultCostCenter;
            GL.Profit_Ctr = miscChargesCat.DefaultProfitCenter;
            Log("Setting cost/profit center to default: " + GL.CostCenter + "/" + GL.Profit_Ctr);
        }

        /// <summary>
        /// Searches the account table in four passes, from most to least specific. Category and
        /// company code must match in every pass, and an empty Plant or LineType on a row acts as a
        /// wildcard only in the passes that allow it. Within a pass, the first row in table order
        /// wins.
        /// </summary>
        private MiscAccData GetMiscAccData(LinePairingCtx ctx, string category, string compCode, string plant, string lineType)
        {
            // Component, Plant and LineType
            foreach (MiscAccData miscAccData in ctx.Job.MiscAccountsData)
            {
                if (miscAccData.Category == category && miscAccData.CompCode == compCode && miscAccData.Plant == plant && miscAccData.LineType == lineType)
                {
                    return miscAccData;
                }
            }

            // Component and LineType
            foreach (MiscAccData miscAccData in ctx.Job.MiscAccountsData)
            {
                if (miscAccData.Category == category && miscAccData.CompCode == compCode && String.IsNullOrEmpty(miscAccData.Plant) && miscAccData.LineType == lineType)
                {
                    return miscAccData;
                }
            }

            // Component and Plant
            foreach (MiscAccData miscAccData in ctx.Job.MiscAccountsData)
            {
                if (miscAccData.Category == category && miscAccData.CompCode == compCode && miscAccData.Plant == plant && String.IsNullOrEmpty(miscAccData.LineType))
                {
                    return miscAccData;
                }
            }

            // Component
            foreach (MiscAccData miscAccData in ctx.Job.MiscAccountsData)
            {
                if (miscAccData.Category == category && miscAccData.CompCode == compCode && String.IsNullOrEmpty(miscAccData.Plant) && String.IsNullOrEmpty(miscAccData.LineType))
                {
                    return miscAccData;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the first trimmed, non-empty plant, looking at condition lines that are not
        /// charges before job PO lines; the line type comes from LineType or from the PO line's
        /// ItemCategory. Returns a single space when no line has a plant, with lineType and
        /// taxJurCode left as read from the last line visited.
        /// </summary>
        private string GetPlant(LinePairingCtx ctx, out string lineType, out string taxJurCode)
        {
            string plant = "";
            lineType = "";
            taxJurCode = "";

            // items that were already properly conditioned
            foreach (LineData lineItem in ctx.LineData)
            {
                if (lineItem.MiscCharge != "X" && !String.IsNullOrEmpty(lineItem.CondType))
                {
                    plant = !String.IsNullOrEmpty(lineItem.Plant) ? lineItem.Plant.Trim() : lineItem.Plant;
                    lineType = !String.IsNullOrEmpty(lineItem.LineType) ? lineItem.LineType.Trim() : lineItem.LineType;
                    taxJurCode = !String.IsNullOrEmpty(lineItem.TaxJurCode) ? lineItem.TaxJurCode.Trim() : lineItem.TaxJurCode;
                    if (!String.IsNullOrEmpty(plant))
                    {
                        return plant;
                    }
                }
            }

            // all PO lines
            foreach (ERPLine POLine in ctx.Job.POLines)
            {
                // Empty values become null here, whereas the first loop keeps them as they were.
                plant = !String.IsNullOrEmpty(POLine.Plant) ? POLine.Plant.Trim() : null;
                lineType = !String.IsNullOrEmpty(POLine.ItemCategory) ? POLine.ItemCategory.Trim() : null;
                taxJurCode = !String.IsNullOrEmpty(POLine.TaxJurisdictionCode) ? POLine.TaxJurisdictionCode.Trim() : null;
                if (!String.IsNullOrEmpty(plant))
                {
                    return plant;
                }
            }

            // A single space is not empty, so an exact-plant pass in GetMiscAccData then matches
            // only rows whose plant is that space.
            return " ";
        }

        /// <summary>
        /// Builds a paired condition line from a PO line and a condition. Amount and quantity come
        /// from the caller rather than the condition, so the EV matcher can book part of what
        /// remains.
        /// </summary>
        private LineData CopyConditionData(int lineNo, ERPLine POLine, ConditionData condData, float miscChargeAmount, float quantity, string type, string taxCode)
        {
            return new LineData {
                InvoiceDocItem = lineNo,
                PONumber = POLine.PONumber,
                POItem = POLine.POLine,
                Description = type,
                TaxCode = taxCode,
                TaxJurCode = POLine.TaxJurisdictionCode,
                Quantity = quantity,
                POUnit = POLine.UOM,
                CondType = condData.ConditionType,
                CondCount = condData.ConditionCount,
                CondStNo = condData.ConditionStepNo,
                FreightVen = condData.Vendor,
                Item_Amount = miscChargeAmount,
                PairingResultType = "P"
            };
        }

        /// <summary>
        /// Appends directly to the given list rather than through ctx.Add, numbered one past the
        /// current count. Result type U, no PO item and MiscCharge X mark it as an unpaired charge
        /// for the user.
        /// </summary>
        internal void InsertUnpairedMiscCharge(List<LineData> lineData, float miscCharge, string description, string category)
        {
            LineData miscChargeData = new LineData();
            miscChargeData.InvoiceDocItem = lineData.Count + 1;
            miscChargeData.Quantity = 1;
            miscChargeData.Item_Amount = miscCharge;
            miscChargeData.Description = description;
            miscChargeData.UnitPrice = miscCharge;
            miscChargeData.LineType = "";
            miscChargeData.MiscCharge = "X";
            miscChargeData.Category = category;
            miscChargeData.PairingResultType = "U";
            lineData.Add(miscChargeData);
        }

        /// <summary>
        /// Looks for open single-unit PO lines that stand for the charge: a description, not yet
        /// matched, POQuantity 1, nothing invoiced, PriceUnit 1, and an upper-cased description
        /// found in the alias of the charge's own category. One such line goes to
        /// lineSelector.Single and several go to lineSelector.Multiple, with the charge amount
        /// passed as both amounts and the last candidate as reference; with none, an empty list is
        /// returned.
        /// </summary>
        private List<ERPLine> FindPOLineForMiscCharge(string miscChargesCatCode, float miscChargeAmount, LinePairingCtx ctx, LineSelector lineSelector)
        {
            List<ERPLine> matchedLines = new List<ERPLine>();

            POLine matchingMiscLine = null;

            int matchingLines = 0;
            int poLineCount = 0;

            MiscChargesCategory matchedCat = null;

            foreach (POLine POLine in ctx.Job.POLines)
            {
                poLineCount++;

                if (!String.IsNullOrEmpty(POLine.Description) && !POLine.Match && POLine.POQuantity == 1 && POLine.TotalInvoiced == 0 && POLine.PriceUnit == 1)
                {
                    if (!String.IsNullOrEmpty(POLine.Description))
                    {
                        // Only the first category whose alias contains the description is used. If
                        // another category claims it first, the line is not taken for this charge.
                        // A category without aliases claims no line.
                        matchedCat = Env.MiscChargesCategoryLookup.GetMiscChargesCategories().Find(cat => cat.Alias != null && cat.Alias.Contains(POLine.Description.ToUpper()));
                        if (matchedCat != null && matchedCat.Code == miscChargesCatCode)
                        {
                            matchingMiscLine = POLine;
                            matchingLines++;
                        }
                    }
                }
            }

            if (matchingLines >= 1)
            {
                Log("Misc charge line identified: " + matchingMiscLine.PONumber + "/" + matchingMiscLine.POLine);

                // if there one misc charge line only, don't worry
                if (matchingLines == 1)
                {
                    matchedLines = lineSelector.Single(ctx, miscChargeAmount, miscChargeAmount, 1, 1, matchingMiscLine.UOM, matchingMiscLine, -1);
                    return matchedLines;
                }
                // multiple misc charge lines
                if (matchingLines > 1)
                {
                    matchedLines = lineSelector.Multiple(ctx, miscChargeAmount, miscChargeAmount, 1, 1, matchingMiscLine.UOM, matchingMiscLine, -1);
                    return matchedLines;
                }

            }

            return matchedLines;
        }
    }
}
