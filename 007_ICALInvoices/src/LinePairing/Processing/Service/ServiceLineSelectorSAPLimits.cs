/*
 * Pairs service invoices against limits-type PO lines. A one-line PO takes the whole service value
 * directly. Otherwise PairMira tries to post every line at its full remaining or full total value
 * when their sum equals the service value. Only if that fails does PairMultiline pair each invoice
 * row to a PO line by description search, score threshold, score distance and value tolerance. The
 * settings properties are read from Env.Settings on each access. Execute always ends with
 * ctx.DetermineLinePairingReason and returns true.
 */
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;
using ICAL.Invoices.LinePairing.Environment.LineIdentification;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICAL.Invoices.LinePairing.Processing.Service
{
    internal class ServiceLineSelectorSAPLimits : ServiceLineSelectionApproach
    {
        /// <summary>
        /// GDE_6_Design_PAIRING - 03.10.2016 - pv_LineDescripThreshold_TAB
        /// </summary>
        public float Threshold => Env.Settings.GetInt("LimitsDescThreshold", "LPR", 50) / 100f;

        /// <summary>
        /// GDE_6_Design_PAIRING - 03.10.2016 - pv_LineDescripDistance_TAB
        /// </summary>
        public float Distance => Env.Settings.GetInt("LimitsDescDistance", "LPR", 10) / 100f;

        /// <summary>
        /// GDE_6_Design_PAIRING - 03.10.2016 - pv_DUPTolerance_TAB
        /// </summary>
        public float Tolerance => Env.Settings.GetInt("LimitsDescTolerance", "LPR", 10);

        /// <summary>
        /// GDE_6_Design_PAIRING - 03.10.2016 - pv_IncSkipForMixedTAB
        /// </summary>
        public bool SkipForMultiLineLimits => Env.Settings.GetBool("SkipForMultiLineLimits", "TAB", true);

        public ServiceLineSelectorSAPLimits(LinePairingEnv env, TaxCodeResolver taxCodeResolver, LineSelector lineSelector)
          : base(env, taxCodeResolver, lineSelector)
        {

        }


        /// <summary>
        /// Sums remaining and total values over all PO lines. If the service value is positive and
        /// within 0.0001 of either sum, existing line data is cleared and each line with a nonzero
        /// total is posted, so the whole PO is paired at once. Returns false, leaving ctx
        /// untouched, when neither sum matches.
        /// </summary>
        private bool PairMira(ServiceLinePairingCtx ctx, float serviceValue)
        {
            float sumRemaining = 0f;
            float sumTotal = 0f;

            foreach (var line in ctx.Job.POLines)
            {
                sumRemaining += line.TotalRemaining;
                sumTotal += line.POTotal;
            }

            var matchValueWithRemainings = Math.Abs(serviceValue - sumRemaining) <= 0.0001 && (serviceValue > 0);
            var matchValueWithTotals = Math.Abs(serviceValue - sumTotal) <= 0.0001 && (serviceValue > 0);

            if (matchValueWithRemainings || matchValueWithTotals)
            {
                Log("");
                Log("Process ID: LMIRA");
                ctx.LineData.Clear();
                foreach (var line in ctx.Job.POLines)
                {
                    if (line.POTotal != 0)
                    {
                        // When only the remaining sum matches, lines with nothing left are
                        // skipped; if the totals also match, totals win. Example: totals 100 and
                        // 200, remaining 0 and 200, service value 200: the first line is skipped
                        // and the second is posted at 200.
                        if (line.TotalRemaining == 0 && matchValueWithRemainings && !matchValueWithTotals)
                        {
                            continue;
                        }

                        if (matchValueWithTotals)
                        {
                            AddServiceData(ctx, line, line.POTotal, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, true);
                        }
                        else
                        {
                            AddServiceData(ctx, line, line.TotalRemaining, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, true);
                        }
                    }
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// Pairs one invoice row to PO lines. On failure it marks the row's Line as "X" and clears
        /// ctx.AllLinesPaired, which PairMultiline checks after all rows.
        /// </summary>
        private void PairRowByDescription(ServiceLinePairingCtx ctx, ILineIdentificationEngine pool, bool isSingleServiceInvoiceLine, ProcessedLineItem row)
        {
            var job = ctx.Job;
            Log("");

            Log($"Evaluating line {row.RowNum + 1}...");
            // A single PO line without a description in the pool disables description pairing for
            // every row.
            if (pool.NumEmptyLines > 0)
            {
                Log("Cannot pair via description - PO has missing descriptions");
                Log("Failed");
                ctx.AllLinesPaired = false;
                row.Data.Line = "X";
                return;
            }
            else
            {
                var value = row.Data.Total;

                // A row with a category counts as a misc charge and is skipped. A negative row
                // without a category, null or empty, fails.
                if (!string.IsNullOrEmpty(row.Data.Category))
                {
                    value = 0;
                }

                if (value <= 0f)
                {
                    if (value < 0f && string.IsNullOrEmpty(row.Data.Category))
                    {
                        Log("Failed - negative value line item");
                        row.Data.Line = "X";
                        ctx.AllLinesPaired = false;
                        return;
                    }

                    Log("Line not relevant for pairing - either misc charge or zero value");
                    return;
                }

                // The category and sign checks above use the row data total, but the value checked
                // against tolerance and passed to the selector is the processed row's LineTotal.
                value = row.LineTotal;

                POLine hitLine = null;
                Log(row.Description + ":" + row.LineTotal);
                var lineSelections = new List<ERPLine>();
                var selectMIRA = false;

                // Descriptions of four characters or fewer are not searched, so hitLine stays null
                // and the row fails.
                if (row.Description.Length > 4)
                {
                    var result = pool.Search(row.Description);

                    // Results for lines already matched, or on a different PO key when the row
                    // names one, are dropped before result[0] and result[1] are read.
                    result.RemoveAll(lineResult => lineResult.Line.Match || (row.POKey != null && !row.POKey.Equals(lineResult.Line.POKey)));

                    if (result.Count == 1)
                    {
                        if (result[0].Score >= Threshold)
                        {
                            hitLine = result[0].Line;
                        }
                        else
                        {
                            Log($"LPOD too low: {result[0].Line.PONumber}/{result[0].Line.POLine} - {result[0].Score}");
                        }
                    }
                    else if (result.Count > 1)
                    {
                        if (result[0].Score >= Threshold)
                        {
                            // The top candidate wins only if it reaches Threshold and either
                            // shares material or text with the runner-up or leads it by Distance,
                            // e.g. scores 0.8 and 0.65 pass with Distance 0.1, while 0.8 and 0.75
                            // fail.
                            if (result[0].Line.IsSameMaterialOrText(result[1].Line) || (result[0].Score - result[1].Score) >= Distance)
                            {
                                hitLine = result[0].Line;
                            }
                            else
                            {
                                Log("LPOD distance check failed");
                                Log($"LPOD distance: {result[0].Line.ToShortString()} - {result[0].Score}");
                                Log($"LPOD distance: {result[1].Line.ToShortString()} - {result[1].Score}");
                            }
                        }
                        else
                        {
                            Log($"DUPTol too low: {result[0].Line.ToShortString()} - {result[0].Score}");
                        }
                    }

                    if (hitLine != null)
                    {
                        Log($"Process ID: LPOD");
                        Log($"Hit: {hitLine.PONumber}/{hitLine.POLine} - {result[0].Score}");
                    }
                }

                if (hitLine != null && Tolerance > -1)
                {
                    // Allowed value is what is left uninvoiced plus Tolerance percent of the PO
                    // total, e.g. total 1000, invoiced 600 and tolerance 10 give 400 + 100 = 500.
                    var maxAllowed = hitLine.POTotal - hitLine.TotalInvoiced + hitLine.POTotal * this.Tolerance / 100f;

                    if (value > maxAllowed)
                    {
                        Log($"Line value out of {Tolerance}% tolerance - may not be greater than {string.Format("{0:0.00}", maxAllowed)}");
                        hitLine = null;
                    }
                }

                if (hitLine != null)
                {
                    if (!selectMIRA)
                    {
                        // If another unmatched line on the row's PO key shares material or text
                        // with the hit, the selector is asked for multiple lines instead of a
                        // single one.
                        foreach (var line in job.POLines)
                        {
                            if (hitLine != line && !line.Match)
                            {
                                if (row.POKey == null || row.POKey.Equals(line.POKey))
                                {
                                    if (hitLine.IsSameMaterialOrText(line))
                                    {
                                        selectMIRA = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }


                    if (selectMIRA)
                    {
                        lineSelections = lineSelector.Multiple(ctx, value, 0f, 0f, 1f, null, hitLine, row.RowNum);
                    }
                    else
                    {
                        lineSelections = this.lineSelector.Single(ctx, value, 0f, 0f, 1f, null, hitLine, row.RowNum);
                    }
                }

                if (lineSelections.Count > 0)
                {
                    foreach (var hit in lineSelections)
                    {
                        // Each selected line is posted at its remaining value, and the row keeps
                        // the PO and line of the last selection.
                        var data = AddServiceData(ctx, hit, hit.TotalRemaining, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, false);
                        row.Data.PO = hit.PONumber;
                        row.Data.Line = hit.POLine;

                        ClosePOLine(hit.ParentPOLine, data, ctx.LineData);
                    }
                }
                else
                {
                    Log("Failed");
                    ctx.AllLinesPaired = false;
                    row.Data.Line = "X";
                }
            }
        }


        /// <summary>
        /// Runs description pairing over every invoice table row, but only when the document is
        /// flagged for multi-line limits and SkipForMultiLineLimits is off; otherwise it sets
        /// Unsuccessful and stops. Returns false on every path.
        /// </summary>
        private bool PairMultiline(ServiceLinePairingCtx ctx, float serviceValue)
        {
            var job = ctx.Job;

            if ((!job.Document.MultiLineLimits) || SkipForMultiLineLimits)
            {
                if (SkipForMultiLineLimits)
                {
                    Log("Unable to perform limits PO line pairing - line items skipped for multi-line limits PO");
                    ctx.ErrorCode = ErrorCode.Unsuccessful;

                }
                else
                {
                    Log("Unable to perform limits PO line pairing - PO has mixed lines");
                    ctx.ErrorCode = ErrorCode.Unsuccessful;


                }

                return false;
            }

            if (SkipForMultiLineLimits)
            {
                Log("Unable to perform limits PO line pairing - line items skipped for multi-line limits PO");
                ctx.ErrorCode = ErrorCode.Unsuccessful;
            }

            // The identification pool is built once from all PO lines and shared by every row; the
            // finally block closes it even if pairing throws.
            var pool = BuildLineIdentificationPool(job.POLines);

            try
            {
                // Counts rows with a nonzero total and no category; isSingleServiceInvoiceLine is
                // true only when exactly one such row exists.
                int numLines = 0;
                foreach (LineItemsTableRow row in job.Table.Rows)
                {
                    if (row.Total == 0f)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(row.Category))
                    {
                        numLines++;
                    }
                }

                var isSingleServiceInvoiceLine = numLines == 1;

                for (int rowNum = 0; rowNum < job.Table.Rows.Count; rowNum++)
                {
                    PairRowByDescription(ctx, pool, isSingleServiceInvoiceLine,
                       new ProcessedLineItem(ctx.ProcessedDocument, rowNum, isSingleServiceInvoiceLine));
                }

                // A failure on any row fails the whole job, and UpdateLineDataWithUnpaired is then
                // called with the document's ICMS value.
                if (!ctx.AllLinesPaired)
                {
                    ctx.ErrorCode = ErrorCode.Unsuccessful;
                    UpdateLineDataWithUnpaired(ctx, ctx.ProcessedDocument.ICMS, isSingleServiceInvoiceLine, true);
                }

            }
            finally
            {
                pool.Close();
            }


            return false;
        }

        public override bool Execute(ServiceLinePairingCtx ctx)
        {
            Log("SAP Limits PO / internal services");

            // A single PO line absorbs the whole service value, with no matching at all.
            if (ctx.Job.POLines.Count == 1)
            {
                AddServiceData(ctx, ctx.Job.POLines[0], ctx.ServiceValue, ctx.ProcessedDocument.Total, ctx.ProcessedDocument.Tax, true);
            }
            else if (!PairMira(ctx, ctx.ServiceValue))
            {
                PairMultiline(ctx, ctx.ServiceValue);
            }

            ctx.DetermineLinePairingReason();
            return true;
        }
    }
}
