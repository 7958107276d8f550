/*
 * Chooses which ERP lines an invoice table row is paired with: either a PO line itself or, when
 * that PO line has GRIVEnabled set, one or more goods receipt lines under it. Multiple settles
 * cases where several PO lines carry the same material. It tries PO numbers printed on or near the
 * row first, then total or quantity sums over the whole group, then single-line fallbacks, and
 * every PO line it picks goes through Single. Single passes GRIVEnabled lines to FindGR, which
 * tries delivery note numbers, group sums and single-line matches in turn. Chosen lines are
 * changed in place (remaining quantity and total, Match flags), and each choice records a short
 * code in LastBackedUpon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICAL.Invoices.Data;
using ICAL.Invoices.LinePairing.Data;
using ICAL.Invoices.LinePairing.Environment;

namespace ICAL.Invoices.LinePairing.Processing
{
    /// <summary>
    /// Besides the settings read through Env, the only state kept between calls is LastBackedUpon,
    /// so a reused selector keeps the code of the latest selection until another one is made.
    /// </summary>
    internal class LineSelector : LinePairingBase
    {
        #region Parameters
        /// <summary>
        /// When true, SelectMultipleGRLines and SelectSingleGRLine accept a GR line only if its
        /// delivery note number appears in the document text, and the logged code gets a DN suffix,
        /// so MQ becomes MQDN. Read from the LPR settings on each access, with false passed as the
        /// fallback.
        /// </summary>
        public bool DeliveryNoteNeeded
        {
            get
            {
                return Env.Settings.GetBool("OnlyUseDeliveryNumberToFindGR", "LPR", false);
            }
        }

        /// <summary>
        /// When true, FindGR skips the MTQ and MTV paths that split one invoice line across several
        /// goods receipts, leaving only the delivery number path and the single-line paths.
        /// </summary>
        public bool PairToSingleGROnly
        {
            get
            {
                return Env.Settings.GetBool("PairToSingleGR", "LPR", false);
            }
        }

        /// <summary>
        /// When true, an ambiguous single-line fallback fails instead of taking the first
        /// candidate: TrySelectSingle returns null and SelectSingleGRLine throws
        /// IntegrityCheckException.
        /// </summary>
        public bool EnableIntegrityCheck
        {
            get
            {
                return Env.Settings.GetBool("EnableIntegrityCheck", "LPR", false);
            }
        }

        /// <summary>
        /// Enables the first FindGR path, which picks a GR line by a delivery note number that is
        /// unique across the job and printed in the document.
        /// </summary>
        public bool FindGRWithDeliveryNumber
        {
            get
            {
                return Env.Settings.GetBool("FindGRWithDeliveryNumber", "LPR", false);
            }
        }

        /// <summary>
        /// When true, Multiple gives up unless a PO number found on or near the invoice row narrows
        /// the material's PO lines to exactly one, and the total and quantity strategies are
        /// skipped.
        /// </summary>
        public bool RequirePODetailsForMultipleMaterials
        {
            get
            {
                return Env.Settings.GetBool("RequirePODetailsForMultiMatrl", "LPR", false);
            }
        }

        /// <summary>
        /// Code of the strategy behind the most recent PO or GR selection, such as MTOV or MQDN. It
        /// is set as lines are chosen and never reset, so an attempt that later fails can leave the
        /// code of an earlier step.
        /// </summary>
        public string LastBackedUpon { get; private set; }

        #endregion

        #region Constructor

        public LineSelector(LinePairingEnv env) : base(env)
        {

        }

        #endregion

        #region Single

        /// <summary>
        /// Without GRIVEnabled, hitLine itself is returned after its remaining quantity and total
        /// are overwritten with the invoice's converted quantity and total. With it, the result is
        /// whatever FindGR picks, already adjusted there. Returns an empty list when the quantity
        /// cannot be converted or no GR line is found.
        /// </summary>
        public List<ERPLine> Single(LinePairingCtx ctx, float lineTotal, float unitPrice, float quantity, float priceUnit, string uom, POLine hitLine, int tableRow)
        {
            var doNotFindGR = false;
            var erpLines = new List<ERPLine>();
            if (!hitLine.GRIVEnabled)
            {
                Log("No GR doc number required");
                erpLines.Add(hitLine);
            }
            else
            {
                Log("GR doc number required");
                var grLines = FindGR(ctx, lineTotal, unitPrice, quantity, priceUnit, uom, hitLine);
                foreach(var line in grLines)
                {
                    erpLines.Add(line);
                }
                // FindGR has already converted the quantity and set the remaining values on the GR
                // lines it chose, so the conversion below must not run on them again.
                doNotFindGR = true;
            }

            if (!doNotFindGR)
            {
                foreach (var t in erpLines)
                {
                    // The conversion into the ERP line's unit also takes the invoice total, unit
                    // price and price unit; -1 marks a quantity that cannot be reconciled.
                    var convertedQuantity = ctx.ProcessedDocument.GetConvertedQuantity(t, lineTotal, quantity, unitPrice, priceUnit, uom);

                    if (convertedQuantity == -1)
                    {
                        Log("Quantity check failed: " + quantity);
                        // One failed line voids the whole result, so callers get an empty list
                        // rather than a partial pairing.
                        erpLines.Clear();
                        break;
                    }

                    Log("Quantity check succeeded: " + quantity + " = " + convertedQuantity + " " +
                        t.UOM);

                    // The PO line object is changed in place: its remaining quantity now stands
                    // for what this invoice line consumes.
                    t.QuantityRemaining = convertedQuantity;
                }

                // In this branch the list holds at most hitLine, so the total is set whenever the
                // quantity check passed.
                if (erpLines.Count == 1)
                    erpLines[0].TotalRemaining = lineTotal;
            }

            return erpLines;
        }

        #endregion

        #region Multiple

        /// <summary>
        /// Used when several PO lines share poLine's material or text. Unless
        /// RequirePODetailsForMultipleMaterials is set, a PO number from the row or nearby that
        /// fails to settle the choice is followed by group sums and then single-line fallbacks. The
        /// result comes from one or more Single calls, or is an empty list.
        /// </summary>
        public List<ERPLine> Multiple(LinePairingCtx ctx, float lineTotal, float unitPrice, float quantity, float priceUnit, string uom, POLine poLine, int tableRow)
        {
            Log("Multiple PO lines exist for this material");

            var pdoc = ctx.ProcessedDocument;

            // A row index outside the table, including -1, gives no position to search from, so
            // nothing is paired.
            if (tableRow > pdoc.Table.Rows.Count - 1 || tableRow == -1)
                return new List<ERPLine>();

            PONumber docPO = null;
            string docPOLineNo = null;
            PONumber bottomDocPO = null;
            string bottomDocPOLineNo = null;
            PONumber topDocPO = null;
            string topDocPOLineNo = null;

            var row = pdoc.Table.Rows[tableRow];

            // A PO printed in the row's own PO column takes priority and switches off the search
            // by position.
            if (!string.IsNullOrEmpty(row.PO))
            {
                docPO = new PONumber(row.PO);
                docPOLineNo = row.Line;
            }

            var matchedErpLines = new List<ERPLine>();

            float smallestDistance = -1;
            IFieldCandidate candidateAbove = null;

            float smallestDistanceBelow = -1;
            IFieldCandidate candidateBelow = null;

            // The positional search runs only when the row has no PO of its own and a positive top
            // coordinate, and it considers only PO number candidates on the same page.
            if (docPO == null && row.Location.Top > 0)
            {
                foreach (var candidate in pdoc.Document.PONumberCandidates)
                {
                    // A candidate within 20 units of the row's top counts as aligned. Otherwise
                    // the nearest candidate within 200 above and the nearest within 200 below are
                    // kept. Example: row top 500 with candidates at 350 and 640 keeps both (150
                    // above, 140 below); one at 470 is 30 away, so it only counts as above.
                    if (candidate.PageNo == row.PageNo)
                    {
                        //If alignment is exactly same, stop looking for Line above or Below.
                        if (Math.Abs(candidate.Location.Top - row.Location.Top) <= 20)
                        {
                            docPO = new PONumber(candidate.Text);
                            docPOLineNo = pdoc.Document.GetLineNo(candidate);
                            // Clearing both neighbours leaves topDocPO and bottomDocPO null, so
                            // the matching below uses only the aligned PO.
                            candidateAbove = null;
                            candidateBelow = null;
                            break;
                        }


                        if (candidate.Location.Top < row.Location.Top &&
                            row.Location.Top - candidate.Location.Top <= 200)
                        {
                            // -1 stands for no candidate yet, and only a strictly smaller distance
                            // replaces the kept one, so on a tie the earlier candidate stays.
                            if (smallestDistance == -1 || smallestDistance > row.Location.Top - candidate.Location.Top)
                            {
                                smallestDistance = row.Location.Top - candidate.Location.Top;
                                candidateAbove = candidate;
                            }
                        }
                        else if (candidate.Location.Top > row.Location.Top &&
                                 candidate.Location.Top - row.Location.Top <= 200)
                        {
                            if (smallestDistanceBelow == -1 ||
                                smallestDistanceBelow > candidate.Location.Top - row.Location.Top)
                            {
                                smallestDistanceBelow = candidate.Location.Top - row.Location.Top;
                                candidateBelow = candidate;
                            }
                        }
                    }
                }

                // Both neighbours may be set, and the matching below accepts a PO line that fits
                // either of them.
                if (candidateBelow != null)
                {
                    bottomDocPO = new PONumber(candidateBelow.Text);
                    bottomDocPOLineNo = pdoc.Document.GetLineNo(candidateBelow);
                }

                if (candidateAbove != null)
                {
                    topDocPO = new PONumber(candidateAbove.Text);
                    topDocPOLineNo = pdoc.Document.GetLineNo(candidateAbove);
                }
            }

            if (docPO != null || topDocPO != null || bottomDocPO != null)
            {
                var samePOConditionCandidates = new List<POLine>();
                var samePOLConditionCandidates = new List<POLine>();

                foreach (var candidate in ctx.Job.POLines)
                {
                    // samePOConditionMet only applies to a PO from the row or an aligned
                    // candidate, and docPOMatchMet only to neighbours above or below. The two are
                    // exclusive, because neighbours are only kept while docPO is null.
                    var samePOConditionMet = topDocPO == null && bottomDocPO == null && candidate.IsSamePO(docPO);
                    var docPOMatchMet = docPO == null && (candidate.IsSamePO(topDocPO) || candidate.IsSamePO(bottomDocPO));

                    // The line-level conditions also require the PO line number read from the same
                    // source (row, aligned candidate or neighbour) to match.
                    var poMatchMet = samePOConditionMet && candidate.IsSameLine(docPOLineNo);

                    var samePOLConditionMet = docPO == null
                                              && (candidate.IsSamePO(topDocPO) && candidate.IsSameLine(topDocPOLineNo) ||
                                                  candidate.IsSamePO(bottomDocPO) && candidate.IsSameLine(bottomDocPOLineNo));

                    // Only PO lines with a PO number and the same material or text as poLine are
                    // eligible for either list.
                    if (!string.IsNullOrEmpty(candidate.PONumber) && poLine.IsSameMaterialOrText(candidate) && (samePOConditionMet || docPOMatchMet))
                        samePOConditionCandidates.Add(candidate);

                    if (!string.IsNullOrEmpty(candidate.PONumber) && !string.IsNullOrEmpty(candidate.POLine) && poLine.IsSameMaterialOrText(candidate) && (poMatchMet || samePOLConditionMet))
                        samePOLConditionCandidates.Add(candidate);
                }

                // A unique match on PO number alone is tried before a unique match on PO and line.
                // When the PO level gives two or more hits, the line number can still break the
                // tie. If neither list has exactly one entry, control falls through to the group
                // strategies.
                if (samePOConditionCandidates.Count == 1)
                {
                    LogPOLineAmended(samePOConditionCandidates[0], "PO");

                    Log("Amended: " + samePOConditionCandidates[0].PONumber + "/" + samePOConditionCandidates[0].POLine + " - PO");

                    return Single(ctx, lineTotal, unitPrice, quantity, priceUnit, uom, samePOConditionCandidates[0], tableRow);
                }


                if (samePOLConditionCandidates.Count == 1)
                {
                    LogPOLineAmended(samePOLConditionCandidates[0], "POLN");

                    return Single(ctx, lineTotal, unitPrice, quantity, priceUnit, uom, samePOLConditionCandidates[0], tableRow);
                }
            }

            if (!RequirePODetailsForMultipleMaterials)
            {
                // Already matched PO lines are left out. The query is lazy and is enumerated again
                // by each loop below, so it re-reads Match and the remaining values every time.
                var relevantLines = ctx.Job.POLines.Where(candidate => !candidate.Match && poLine.IsSameMaterialOrText(candidate));

                float poTotal = 0;
                float totalRemaining = 0;
                float poQuantity = 0;
                float quantityRemaining = 0;
                bool limitCaseFound = false;

                foreach (var line in relevantLines)
                {
                    // Totals are summed only over lines with a positive ordered quantity, while
                    // quantities are summed over all lines. The MTOV and MTOQ loops likewise skip
                    // lines with no ordered quantity.
                    if (line.POQuantity > 0)
                    {
                        poTotal += line.POTotal;
                        totalRemaining += line.TotalRemaining;
                    }

                    poQuantity += line.POQuantity;
                    quantityRemaining += line.QuantityRemaining;

                    limitCaseFound = limitCaseFound || line.IsLimitsPOLine();
                }

                // A single limits line in the group stops the grouped approach with no result.
                if (limitCaseFound)
                {
                    Log("Unable to identify limits PO line item");
                    return new List<ERPLine>();
                }

                // The group strategies run in order: invoice total equals ordered total (MTOV) or
                // remaining total (MTGV), then invoice quantity equals ordered quantity (MTOQ) or
                // remaining quantity (MTGQ), each within 0.0001. A match spreads the invoice line
                // over every qualifying PO line.
                if (Math.Abs(lineTotal - poTotal) <= 0.0001)
                {
                    foreach (var candidate in relevantLines)
                    {
                        if (candidate.POQuantity > 0)
                        {
                            LogPOLineAmended(candidate, "MTOV");

                            // Each PO line is paired using its own remaining total, price,
                            // quantity and unit, not the invoice's figures.
                            var singleHitLines = Single(ctx, candidate.TotalRemaining, candidate.UnitPrice, candidate.QuantityRemaining, candidate.PriceUnit, candidate.UOM, candidate, tableRow);

                            if (singleHitLines.Count == 0)
                            {
                                // All-or-nothing: one failed PO line empties the result gathered
                                // so far and stops the loop.
                                matchedErpLines.Clear();
                                break;
                            }

                            matchedErpLines.AddRange(singleHitLines);
                        }
                    }
                }
                else if (Math.Abs(lineTotal - totalRemaining) <= 0.0001)
                {
                    foreach (var candidate in relevantLines)
                    {
                        if (candidate.TotalRemaining > 0 && candidate.QuantityRemaining > 0)
                        {
                            LogPOLineAmended(candidate, "MTGV");

                            var singleHitLines = Single(ctx, candidate.TotalRemaining, candidate.UnitPrice, candidate.QuantityRemaining, candidate.PriceUnit, candidate.UOM, candidate, tableRow);

                            if (singleHitLines.Count == 0)
                            {
                                matchedErpLines.Clear();
                                break;
                            }

                            matchedErpLines.AddRange(singleHitLines);
                        }
                    }
                }
                else if (Math.Abs(quantity - poQuantity) <= 0.0001)
                {
                    foreach (var candidate in relevantLines)
                    {
                        if (candidate.POQuantity > 0)
                        {
                            LogPOLineAmended(candidate, "MTOQ");

                            // The invoice total is split in proportion to ordered quantity.
                            // Example: invoice quantity 10 with total 100, and PO lines ordering 4
                            // and 6, gives 40 and 60.
                            var totalForLine = lineTotal * (candidate.POQuantity / quantity);

                            var singleHitLines = Single(ctx, totalForLine, unitPrice, candidate.QuantityRemaining, priceUnit, uom, candidate, tableRow);

                            if (singleHitLines.Count == 0)
                            {
                                matchedErpLines.Clear();
                                break;
                            }

                            matchedErpLines.AddRange(singleHitLines);
                        }
                    }
                }
                else if (Math.Abs(quantity - quantityRemaining) <= 0.0001)
                {
                    foreach (var candidate in relevantLines)
                    {
                        if (candidate.QuantityRemaining > 0)
                        {
                            LogPOLineAmended(candidate, "MTGQ");

                            // The same split by remaining quantity: invoice quantity 5 at total
                            // 50, with 2 and 3 remaining, gives 20 and 30.
                            var totalForLine = lineTotal * (candidate.QuantityRemaining / quantity);

                            var singleHitLines = Single(ctx, totalForLine, unitPrice, candidate.QuantityRemaining, priceUnit, uom, candidate, tableRow);

                            if (singleHitLines.Count == 0)
                            {
                                matchedErpLines.Clear();
                                break;
                            }

                            matchedErpLines.AddRange(singleHitLines);
                        }
                    }
                }
                else
                {
                    // Null means no fallback has produced a result yet. A fallback that finds a
                    // candidate returns Single's list even when that list is empty, and this ends
                    // the chain.
                    matchedErpLines = null;

                    if (quantity > 0)
                    {
                        // MGQ takes a PO line whose remaining quantity equals the invoice
                        // quantity.
                        var candidates = relevantLines.Where(candidate => Math.Abs(candidate.QuantityRemaining - quantity) <= 0.0001);

                        matchedErpLines = TrySelectSingle(ctx, candidates, lineTotal, unitPrice, quantity, priceUnit, uom, pdoc, tableRow, "MGQ");
                    }

                    if (matchedErpLines == null && quantity > 0)
                    {
                        // MOQ-IQ: ordered minus already invoiced quantity equals the invoice
                        // quantity. For example, ordered 10 and invoiced 4 matches an invoice
                        // quantity of 6.
                        var candidates = relevantLines.Where(candidate => Math.Abs(candidate.POQuantity - quantity - candidate.QuantityInvoiced) <= 0.0001);

                        matchedErpLines = TrySelectSingle(ctx, candidates, lineTotal, unitPrice, quantity, priceUnit, uom, pdoc, tableRow, "MOQ-IQ");
                    }

                    if (matchedErpLines == null && lineTotal > 0)
                    {
                        // MV takes a line whose remaining total equals the invoice total.
                        var candidates = relevantLines.Where(candidate => Math.Abs(candidate.TotalRemaining - lineTotal) <= 0.0001);

                        matchedErpLines = TrySelectSingle(ctx, candidates, lineTotal, unitPrice, quantity, priceUnit, uom, pdoc, tableRow, "MV");
                    }

                    if (matchedErpLines == null && lineTotal > 0)
                    {
                        // EV accepts any line with more remaining value than the invoice total,
                        // which can fit several lines; EnableIntegrityCheck decides whether that
                        // is allowed.
                        var candidates = relevantLines.Where(candidate => candidate.TotalRemaining > lineTotal);

                        matchedErpLines = TrySelectSingle(ctx, candidates, lineTotal, unitPrice, quantity, priceUnit, uom, pdoc, tableRow, "EV");
                    }

                    if (matchedErpLines == null)
                    {
                        Log("Unable to identify material");
                        matchedErpLines = new List<ERPLine>();
                    }
                }
            }
            else
            {
                // Reached only when RequirePODetailsForMultipleMaterials is set and the PO details
                // gave no unique line.
                Log("Could not find PO/line on invoice line");
                return new List<ERPLine>();
            }

            return matchedErpLines;
        }

        /// <summary>
        /// Copies the candidates into a list once and takes the first if it is the only one or if
        /// the integrity check is off. Returns null when there is no candidate, or when there are
        /// several under the integrity check, so Multiple moves on to its next strategy.
        /// </summary>
        private List<ERPLine> TrySelectSingle(LinePairingCtx ctx, IEnumerable<POLine> candidates, float lineTotal, float unitPrice, float qty, float priceUnit, string uom, ProcessedDocument pdoc, int tableRow, string backedUpon)
        {
            var list = new List<POLine>(candidates);

            if (list.Count > 0 && (list.Count == 1 || !EnableIntegrityCheck))
            {
                LogPOLineAmended(list[0], backedUpon);
                return Single(ctx, lineTotal, unitPrice, qty, priceUnit, uom, list[0], tableRow);
            }

            return null;
        }

        /// <summary>
        /// Logs the chosen PO line and records the strategy code in LastBackedUpon;
        /// LogGRLineSelected does the same for GR lines.
        /// </summary>
        private void LogPOLineAmended(ERPLine line, string backedUpon)
        {
            Log("Amended: " + line.PONumber + "/" + line.POLine + " - " + backedUpon);
            LastBackedUpon = backedUpon;
        }

        private void LogGRLineSelected(ERPLine grLine, string backedUpon)
        {
            Log("GR " + grLine.RefDocNo + " selected: " + backedUpon);
            LastBackedUpon = backedUpon;
        }

        /// <summary>
        /// Strategies run in order: unique delivery note (MDN), remaining quantities summing to the
        /// invoice quantity (MTQ), remaining totals summing to the invoice total (MTV), then one
        /// line matching the quantity (MQ), the total (MV) or exceeding the total (EV). Chosen GR
        /// lines get Match and CopiedToLineData set. ctx.GRNotFound is set when every strategy
        /// fails, but not when the quantity conversion fails.
        /// </summary>
        public List<GRLine> FindGR(LinePairingCtx ctx, float lineTotal, float unitPrice, float quantity, float priceUnit, string uom, POLine hitLine)
        {
            var convertedQuantity = ctx.ProcessedDocument.GetConvertedQuantity(hitLine, lineTotal, quantity, unitPrice, priceUnit, uom);

            if (convertedQuantity == -1)
            {
                Log("Quantity check failed: " + quantity);
                return new List<GRLine>();
            }

            Log("Quantity check succeeded: " + quantity + " = " + convertedQuantity + " " + hitLine.UOM);

            // A lazy query over unmatched GR lines, evaluated again on each enumeration below.
            var remainingGRLines = hitLine.GRLines.Where(grLine => !grLine.Match);

            float totalQuantityRemaining = 0;
            float totalTotalRemaining = 0;

            foreach (var grLine in remainingGRLines)
            {
                totalQuantityRemaining += grLine.QuantityRemaining;
                totalTotalRemaining += grLine.TotalRemaining;
            }

            GRLine winnerGrLine = null;

            if (FindGRWithDeliveryNumber)
            {
                var foundWinner = false;
                var winnerCount = 0;
                foreach (var grLine in remainingGRLines)
                {
                    if (grLine.TotalRemaining > 0 && grLine.QuantityRemaining > 0)
                    {
                        if(!string.IsNullOrEmpty(grLine.DeliveryNoteNumber))
                        {
                            // Counts the GR lines across the whole job that share this delivery
                            // note number, stopping at 2, so only a number used by exactly one GR
                            // line is accepted.
                            var grLinesWithDeliveryNo = 0;
                            foreach (var l in ctx.Job.GRLines)
                            {
                                if (string.Equals(l.DeliveryNoteNumber, grLine.DeliveryNoteNumber))
                                    grLinesWithDeliveryNo++;
                                if (grLinesWithDeliveryNo > 1)
                                    break;
                            }

                            if (grLinesWithDeliveryNo == 1 && ctx.ProcessedDocument.TextContains(grLine.DeliveryNoteNumber))
                            {
                                foundWinner = true;
                                winnerCount++;
                                winnerGrLine = grLine;
                            }
                        }
                    }
                }
                // Exactly one qualifying GR line is required; two or more leave the choice to the
                // later strategies.
                if (winnerCount == 1 && foundWinner)
                {
                    Log("GR " + winnerGrLine.RefDocNo + " selected: MDN");
                    // The winner's remaining values are replaced by the invoice's converted
                    // quantity and total.
                    winnerGrLine.QuantityRemaining = convertedQuantity;
                    winnerGrLine.TotalRemaining = lineTotal;
                    winnerGrLine.Match = true;
                    winnerGrLine.CopiedToLineData = true;

                    return new List<GRLine>(new GRLine[] {winnerGrLine});
                }
            }

            // The invoice quantity, in the PO line's unit, equals the sum of remaining GR
            // quantities, and the invoice total is split by remaining quantity. Example: total 90
            // with remaining quantities 2 and 1 (sum 3) gives 60 and 30.
            if (Math.Abs(totalQuantityRemaining - convertedQuantity) <= 0.0001 && !PairToSingleGROnly)
            {
                var grLinesForCalc = remainingGRLines.Where(grLine => grLine.QuantityRemaining > 0);
                var lines = SelectMultipleGRLines(ctx, grLinesForCalc, "MTQ");

                foreach (var t in lines)
                {
                    t.TotalRemaining = lineTotal * (t.QuantityRemaining / totalQuantityRemaining);
                }

                return lines;
            }

            // Here the GR lines keep their own remaining totals, which already add up to the
            // invoice total.
            if (Math.Abs(totalTotalRemaining - lineTotal) <= 0.0001 && !PairToSingleGROnly)
            {
                var grLinesForCalc = remainingGRLines.Where(grLine => grLine.TotalRemaining > 0);

                return SelectMultipleGRLines(ctx, grLinesForCalc, "MTV");
            }

            // The single-line fallbacks run inside the try because SelectSingleGRLine throws
            // IntegrityCheckException on an ambiguous match. The exception ends all three
            // fallbacks at once.
            winnerGrLine = null;
            try
            {
                var candidates = remainingGRLines.Where(grLine => Math.Abs(grLine.QuantityRemaining - convertedQuantity) < 0.0001);
                winnerGrLine = SelectSingleGRLine(ctx.ProcessedDocument, candidates, lineTotal, convertedQuantity, "MQ");

                if (winnerGrLine == null)
                {
                    candidates = remainingGRLines.Where(grLine => Math.Abs(grLine.TotalRemaining - lineTotal) < 0.0001 && lineTotal > 0);
                    winnerGrLine = SelectSingleGRLine(ctx.ProcessedDocument, candidates, lineTotal, convertedQuantity, "MV");
                }

                if (winnerGrLine == null)
                {
                    candidates = remainingGRLines.Where(grLine => grLine.TotalRemaining > lineTotal && lineTotal > 0);
                    winnerGrLine = SelectSingleGRLine(ctx.ProcessedDocument, candidates, lineTotal, convertedQuantity, "EV");
                }

                if (winnerGrLine != null)
                    return new List<GRLine>(new GRLine[] { winnerGrLine });
            }
            catch (IntegrityCheckException ex)
            {
                Log(ex.Message);
            }

            Log("Unable to identify goods receipt");

            ctx.GRNotFound = true;

            return new List<GRLine>();
        }

        /// <summary>
        /// Accepts every candidate or none: with DeliveryNoteNeeded, one GR line whose delivery
        /// note is missing from the text gives an empty list. Match is set only after the whole set
        /// passes, so a rejected set leaves no GR line matched, though LastBackedUpon may already
        /// hold the code.
        /// </summary>
        private List<GRLine> SelectMultipleGRLines(LinePairingCtx ctx, IEnumerable<GRLine> candidates, string backedUpon)
        {
            var lines = new List<GRLine>();

            foreach (var prospect in candidates)
            {
                if (!DeliveryNoteNeeded || ctx.ProcessedDocument.TextContains(prospect.DeliveryNoteNumber))
                {
                    LogGRLineSelected(prospect, DeliveryNoteNeeded ? backedUpon + "DN" : backedUpon);

                    lines.Add(prospect);
                }
                else
                {
                    Log("GR " + prospect.RefDocNo + ": delivery note " + prospect.DeliveryNoteNumber + " cannot be found");
                    return new List<GRLine>();
                }
            }

            foreach (var line in lines)
            {
                line.Match = true;
                line.CopiedToLineData = true;
            }

            return lines;
        }

        /// <summary>
        /// Returns the first candidate that passes the delivery note rule, or null if none passes;
        /// with EnableIntegrityCheck, a second passing candidate throws instead. The winner is
        /// marked matched and given the invoice total. It also gets the converted quantity, except
        /// under MQ, where its quantity already equals it.
        /// </summary>
        private GRLine SelectSingleGRLine(ProcessedDocument pdoc, IEnumerable<GRLine> candidates, float lineTotal, float convertedQuantiy, string code)
        {
            GRLine grLine = null;

            foreach (var candidate in candidates)
            {
                if (!DeliveryNoteNeeded || (!string.IsNullOrEmpty(candidate.DeliveryNoteNumber) && pdoc.TextContains(candidate.DeliveryNoteNumber)))
                {
                    if (grLine == null)
                    {
                        grLine = candidate;
                    }
                    else if (EnableIntegrityCheck)
                    {
                        throw new IntegrityCheckException("Unable to select goods receipt - more than 1 match found & integrity check is enabled");
                    }
                }
            }

            if (grLine != null)
            {
                LogGRLineSelected(grLine, DeliveryNoteNeeded ? code + "DN" : code);

                grLine.Match = true;
                grLine.CopiedToLineData = true;
                grLine.TotalRemaining = lineTotal;

                if (code != "MQ")
                    grLine.QuantityRemaining = convertedQuantiy;
            }

            return grLine;
        }

        #endregion
    }

    /// <summary>
    /// Signals an ambiguous GR choice under the integrity check; FindGR catches it and logs its
    /// message.
    /// </summary>
    [Serializable]
    class IntegrityCheckException : Exception
    {
        public IntegrityCheckException(string msg) : base(msg)
        {
        }
    }
}
