/*
 * Extracts invoice line items by finding line-total candidates and pairing each with quantity,
 * unit price and, where needed, discount or price-unit candidates whose arithmetic gives that
 * total. ExtractLineItems first tries a single-line invoice whose one total equals the subtotal.
 * If that fails, it groups line totals into columns and writes items from the best column, or from
 * up to three of the rightmost columns. GetLineItem does the matching and CreateLineItem adds
 * material number, UOM, VAT rate and VAT amount. WriteLineItemToTable writes the cells and a
 * description, then sets Weight 0.1 on the candidates it used. Shared state is the job, and later
 * matches depend on that order: candidate filters skip anything not at Weight 0, and the last
 * written item excludes candidates that overlap it vertically.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using ICAL.Invoices.Util.FieldAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICAL.Invoices.Engine.LineItems
{
	/// <summary>
	/// Extracts line items from an invoice. 
	/// </summary>
	public class LineItemsExtractor : InvoicesBase
	{
		#region Constants

		/// <summary>
		/// IsSameColumn uses this: the second candidate's right edge may reach at most this many
		/// units past the first candidate's right edge.
		/// </summary>
		public const int CandidateColumnTolerance = 80;

		/// <summary>
		/// The maximum number of lines of text that can occur for a single item
		/// </summary>
		public const int MaxTextLinesPerItem = 8;

		/// <summary>
		/// Multiplied by the total candidate's height, this sets how far below the total a quantity
		/// candidate may lie. The value is doubled for single-line invoices.
		/// </summary>
		public const int MaxNumberOfLinesAllowedBelowTotal = 2;

		/// <summary>
		/// A unit price candidate's top may be up to this many units below the total's top and
		/// still count as the same item.
		/// </summary>
		public const int AllowedNoOfPixelsBelowTotalCandidate = 15;

		#endregion

		/// <summary>Initializes a new instance of the <see cref="LineItemsExtractor"/> class.</summary>
		/// <param name="ctx">The context.</param>
		public LineItemsExtractor(ProjectContext ctx) : base(ctx) { }

		/// <summary>
		/// Extracts the line items from the invoice.
		/// </summary>
		/// <param name="doc">The invoice document.</param>
		public void ExtractLineItems(InvoiceDocument doc, ITable table)
		{
			// The job holds the candidate lists, the target table, the subtotal values and the
			// line items collected so far, and every method below reads or changes it.
			LineItemsExtractionJob job = new LineItemsExtractionJob(ctx, doc, table);

			// The single-line attempt runs first; the column-based multiline search runs only if
			// it writes nothing.
			if (!this.ExtractSingleLineInvoice(job))
			{
				this.ExtractMultilineInvoice(job);
			}
			if (job.Table.RowCount > 0)
			{
				// If the last row's Total text equals the freight amount, that row is dropped, so
				// freight does not remain as an item.
				if (job.Freight > 0.0 && StringUtils.ToDouble(job.Table.GetCellText(LineItemColumnNames.Total, job.Table.RowCount - 1)) == job.Freight)
				{
					job.Table.DeleteRow(job.Table.RowCount - 1);
				}
				// Moves material numbers that were attached one row too early; see CorrectLines.
				CorrectLines(job, LineItemColumnNames.MaterialNo, LineItemColumnNames.Quantity);

				// Checked again because deleting the freight row can leave a one-row table empty.
				if (job.Table.RowCount > 0)
				{
					// Check if we need to update the invoice page number
					UpdateTablePageLocation(job);
				}
			}
		}

		// Sometimes wrong column for material number detected
		private static void CorrectLines(LineItemsExtractionJob job, string col, string anchorCol)
		{
			// A single row has no next row to move a value into.
			if (job.Table.RowCount > 1)
			{
				bool ok = true;
				// ok stays true only while every row has text in col; if all rows are filled,
				// nothing is moved.
				for (int i = 0; i < job.Table.RowCount && ok; ++i)
				{
					if (String.IsNullOrEmpty(job.Table.GetCellText(col, i)))
					{
						ok = false;
					}
				}
				if (!ok)
				{
					// For each row that has a next row, a col cell whose top is more than 10 units
					// below the top of the next row's anchor cell belongs to that next row.
					// Example: material top 520 and next quantity top 500 gives 520 > 510, so the
					// value is moved down.
					for (int i = 0; i < job.Table.RowCount - 1; ++i)
					{
						BoundingBox cellLoc = job.Table.GetCellLocation(col, i);
						BoundingBox cellAnchorNext = job.Table.GetCellLocation(anchorCol, i + 1);

						if (cellLoc.Top > cellAnchorNext.Top + 10)
						{
							// Values only move within one page, since Top values from different
							// pages are not comparable.
							if (job.Table.GetRowLocation(i).PageIndex == job.Table.GetRowLocation(i + 1).PageIndex)
							{
								// The next row keeps its own value if it has one, but the current
								// row's cell is cleared in either case.
								if (String.IsNullOrEmpty(job.Table.GetCellText(col, i + 1)))
								{
									job.Table.SetCellTextContainer(col, i + 1, job.Table.GetCellTextContainer(col, i));
								}
								job.Table.SetCellText(col, i, String.Empty);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Empty hook called after extraction when rows remain; subclasses can override it to
		/// adjust page information.
		/// </summary>
		protected virtual void UpdateTablePageLocation(LineItemsExtractionJob job) { }

		#region Get Tolerance

		// huge tolerance HERE !!! THIS IS DANGEROUS IF USED FOR DETERMINATION grossAmount = (Qty * Unit_Price) - Discount
		private double GetTolerance(LineItemsExtractionJob job, double total, ICandidate totalCandidate, ICandidate unitPriceCandidate, ICandidate candidate)
		{
			// Gives the absolute tolerance used when a computed product is compared with the line
			// total. Example: total 0.80 gives 0.005. Total 45 gives 0.02, or 0.5 when all three
			// candidates share the total's line. Total 5 on one line gives 0.05. A no-decimal
			// document with a total above 100 always gets 0.5.
			double result;

			if (total < 1)
			{
				result = 0.005;
			}
			else
			{
				result = 0.02;

				// The wider values apply only when the unit price and the third candidate both
				// have tops within 20 units of the total's top, meaning one visual line.
				if (Math.Abs(totalCandidate.Top - candidate.Top) <= 20 &&
					Math.Abs(totalCandidate.Top - unitPriceCandidate.Top) <= 20)
				{
					result = total < 10 ? 0.05 : 0.5;
				}
			}

			if (job.Document.Tolerance.NoDecimalPlaces && total > 100)
			{
				result = 0.5;
			}

			return result;
		}
		#endregion

		#region Line Item Determination

		/// <summary>
		/// Returns line item based on the given line total
		/// </summary>
		/// <param name="col">The column of line totals.</param>
		/// <param name="totalCandidate">The line total candidate.</param>
		/// <param name="singleLine">Whether the invoice has a single line.</param>
		/// <returns>List of values for one line item</returns>
		internal LineItem GetLineItem(LineItemsExtractionJob job, Column col, ICandidate totalCandidate, bool singleLine)
		{
			// A zero total can't be produced by any product, so no item is built for it.
			double total = AmountUtils.ParseAmount(totalCandidate.Text);

			if (total == 0)
			{
				return null;
			}

			// The most recently added item is used to reject candidates that overlap it
			// vertically, so one printed line's values are not reused for the next item.
			LineItem previousLine = job.LineItems.Count > 0 ? job.LineItems[job.LineItems.Count - 1] : null;

			bool foundOtherSolution = false;
			ICandidate fallbackCandidateUnitPrice = null;
			ICandidate fallbackCandidateQuantity = null;

			PositionComparator pos = job.Document.PositionComparator;

			int allowedNoOfPixelsBelowTotalCandidate = AllowedNoOfPixelsBelowTotalCandidate;
			// Upward search range of eight text lines of the total's height. Example: height 20
			// gives 160 units above the total.
			int pixelHeightOfInvoiceLine = totalCandidate.Height * MaxTextLinesPerItem;
			// if single line, we have space for 2 * 2 lines down
			int pixelHeightAllowedBelowTotal = singleLine
				? totalCandidate.Height * (MaxNumberOfLinesAllowedBelowTotal * 2)
				: totalCandidate.Height * (MaxNumberOfLinesAllowedBelowTotal);

			// in this case we limit the space, but we have to increase the searching space in the other cases
			if (col != null && col.MatchesSubtotal)
			{
				// For a column whose sum matched the subtotal, the upward range is capped at 1.5
				// times the column's MaxLineHeight when that is smaller. Example: MaxLineHeight 40
				// gives 60, which replaces 160.
				int maxCandidateHeight = col.MaxLineHeight;

				double incM = (double)maxCandidateHeight * 1.5;

				if (incM < pixelHeightOfInvoiceLine)
				{
					pixelHeightOfInvoiceLine = (int)incM;
				}
			}

			// line item candidates below total
			#region line item candidates below total
			List<ICandidate> unitPriceCandidates = job.UnitPriceCandidates.FindAll(
				unitPriceCandidate => unitPriceCandidate.Weight == 0 && unitPriceCandidate.PageIndex == totalCandidate.PageIndex &&
				// The unit price candidate may be slightly below the total candidate (or on the same level or above).
				totalCandidate.Top > unitPriceCandidate.Top - allowedNoOfPixelsBelowTotalCandidate &&
				unitPriceCandidate.Left + unitPriceCandidate.Width <= totalCandidate.Left &&
				!pos.IsSamePosition(totalCandidate, unitPriceCandidate, 2) &&
				// exclude unit price candidates which are too far above the total candidate
				unitPriceCandidate.Top > totalCandidate.Top - pixelHeightOfInvoiceLine && 
				// exclude unit price candidates that intersect vertically with the previous line
				(previousLine == null || !previousLine.IntersectsVertically(unitPriceCandidate)));
			// Candidates 10 or more units apart vertically are ordered by vertical distance from
			// the total; nearer pairs are ordered by horizontal distance from the unit price
			// column Position. The loops below return on the first match, so this order sets the
			// preference.
			unitPriceCandidates.Sort((c1, c2) =>
			{
				// Sort by distance to total (Top)
				if (Math.Abs(c1.Top - c2.Top) >= 10)
				{
					return Math.Abs(c1.Top - totalCandidate.Top).CompareTo(Math.Abs(c2.Top - totalCandidate.Top));
				}
				else
				{ // if the line is the same sort by candidate position
					return Math.Abs((c1.Left + c1.Width / 2) - job.UnitPriceCol.Position).CompareTo(Math.Abs((c2.Left + c2.Width / 2) - job.UnitPriceCol.Position));
				}
			});

			// The list is empty when UnitPriceLeftOfQuantity is false; then no pairing below can
			// succeed and the method returns null. Otherwise quantities must start left of the
			// total's right edge and lie within the allowed band above and below it.
			List<ICandidate> quantityCandidates = job.QuantityCandidates.FindAll(
				quantityCandidate => job.UnitPriceLeftOfQuantity && quantityCandidate.Weight == 0 && quantityCandidate.PageIndex == totalCandidate.PageIndex &&
				quantityCandidate.Top < totalCandidate.Top + pixelHeightAllowedBelowTotal &&
				quantityCandidate.Left <= totalCandidate.Left + totalCandidate.Width &&
				quantityCandidate.Top > totalCandidate.Top - pixelHeightOfInvoiceLine &&
				IsNotSameCandidate(pos, quantityCandidate, totalCandidate) &&
				(previousLine == null || !previousLine.IntersectsVertically(quantityCandidate)));

			// Copied once so the sort comparison does not read the column on every call.
			int posQuantity = job.QuantityCol.Position;

			quantityCandidates.Sort((c1, c2) =>
			{
				// Sort by distance to total (Top)
				if (Math.Abs(c1.Top - c2.Top) >= 10)
				{
					return Math.Abs(c1.Top - totalCandidate.Top).CompareTo(Math.Abs(c2.Top - totalCandidate.Top));
				}
				else
				{ // if the line is the same sort by candidate position
					return Math.Abs((c1.Left + c1.Width / 2) - posQuantity).CompareTo(Math.Abs((c2.Left + c2.Width / 2) - posQuantity));
				}
			});
			#endregion

			#region discount candidates
			List<ICandidate> discountCandidates;
			// ChineseClass documents get no discount candidates, so only the plain product and
			// price-unit checks can match there.
			if (job.Document.ChineseClass)
			{
				discountCandidates = new List<ICandidate>();
			}
			else
			{
				// Discounts must lie left of the total, not at the total's position, and not
				// overlap the previous item vertically.
				discountCandidates = job.DiscountCandidates.FindAll(
					discountCandidate => discountCandidate.Weight == 0 &&
					discountCandidate.PageIndex == totalCandidate.PageIndex &&
					discountCandidate.Left < totalCandidate.Left && IsNotSameCandidate(pos, discountCandidate, totalCandidate) &&
					(previousLine == null || !previousLine.IntersectsVertically(discountCandidate)));
			}
			
			discountCandidates.Sort((c1, c2) => {
				// Sort by distance to total (Top)
				if (Math.Abs(c1.Top - c2.Top) >= 10)
				{
					return Math.Abs(c1.Top - totalCandidate.Top).CompareTo(Math.Abs(c2.Top - totalCandidate.Top));
				}
				else
				{ // if the line is the same sort by candidate position
					return Math.Abs((c1.Left + c1.Width / 2) - job.DiscountCol.Position).CompareTo(Math.Abs((c2.Left + c2.Width / 2) - job.DiscountCol.Position));
				}
			});
			#endregion
			// Tries every unit price and quantity pair in preference order and returns the first
			// that works: first without a discount, then with a per-100 or per-1000 price unit,
			// then with a discount. A reversed-order pair is kept as a last fallback.
			foreach (ICandidate unitPriceCandidate in unitPriceCandidates)
			{
				ICandidate otherSolutionQuantity = null;

				foreach (ICandidate quantityCandidate in quantityCandidates)
				{
					// Main branch: the quantity must lie entirely left of the unit price and at a
					// different position from the total and the unit price.
					if (quantityCandidate.Left <= unitPriceCandidate.Left + unitPriceCandidate.Width && quantityCandidate.Left + quantityCandidate.Width < unitPriceCandidate.Left &&
							  IsNotSameCandidate(pos, quantityCandidate, totalCandidate) && IsNotSameCandidate(pos, quantityCandidate, unitPriceCandidate))
					{
						// The quantity is passed as the third candidate, so the wider tolerance
						// applies only when the quantity also sits on the total's line.
						double tolerance = GetTolerance(job, total, totalCandidate, unitPriceCandidate, quantityCandidate);

						// Despite its name, priceunit holds the parsed quantity value.
						double priceunit = AmountUtils.ParseAmount(quantityCandidate.Text);
						double unitPrice = AmountUtils.ParseAmount(unitPriceCandidate.Text);

						// Example: quantity 3 and unit price 12.50 give 37.50, which matches a
						// total of 37.50 within any tolerance.
						if (Math.Abs(priceunit * unitPrice - total) < tolerance)
						{
							// Worked with no Discount
							return CreateLineItem(job, totalCandidate, quantityCandidate, unitPriceCandidate, null);
						}
						// Covers prices given per 1000 kg or per 100 kg (shouldn't be necessary if weight units were extracted properly).
						if (Math.Abs(((priceunit * unitPrice) / 1000) - total) < tolerance || Math.Abs(((priceunit * unitPrice) / 100) - total) < tolerance)
						{
							#region find appropriate price unit
							// Example: quantity 2000 and price 45 give 90000, and 90000 / 1000 =
							// 90 matches a total of 90. The loop then looks for an unused
							// price-unit candidate on the same page. It accepts MIL or MILLE left
							// of the unit price within 20 units vertically, or a candidate from
							// about the unit price's left up to the total's left within the line
							// height.
							foreach (ICandidate psCandi in job.PriceUnitCandidates)
							{
								if (psCandi.PageIndex == unitPriceCandidate.PageIndex && psCandi.Weight == 0)
								{
									if ((psCandi.Text.Equals("MIL", StringComparison.CurrentCultureIgnoreCase) || psCandi.Text.Equals("MILLE", StringComparison.CurrentCultureIgnoreCase)) 
										&& psCandi.Left < unitPriceCandidate.Left && Math.Abs(psCandi.Top - unitPriceCandidate.Top) <= 20
										|| (psCandi.Left > unitPriceCandidate.Left - 10
											|| psCandi.Left > unitPriceCandidate.Left
												&& (psCandi.Left + psCandi.Width) > unitPriceCandidate.Left)
											&& psCandi.Left < totalCandidate.Left
											&& Math.Abs(psCandi.Top - unitPriceCandidate.Top) <= pixelHeightOfInvoiceLine)
									{
										// Text "1.000" is accepted only with German notation, and
										// "1,000" only with English notation.
										if (psCandi.Text != "1.000" || job.Document.DecimalNotation == DecimalNotation.German)
										{
											if (psCandi.Text != "1,000" || job.Document.DecimalNotation == DecimalNotation.English)
											{
												return CreateLineItem(job, totalCandidate, quantityCandidate, unitPriceCandidate, null, psCandi);
											}
										}
									}
								}
							} 
							#endregion

							// With no price-unit candidate found, a quantity of at least 100 on
							// the total's line is remembered. The item is then built from it once
							// the quantity loop for this unit price ends.
							if (priceunit >= 100 && Math.Abs(totalCandidate.Top - quantityCandidate.Top) <= 20 && Math.Abs(totalCandidate.Top - unitPriceCandidate.Top) <= 20)
							{
								otherSolutionQuantity = quantityCandidate;
								foundOtherSolution = true;
							}
						}
						else
						{
							// perhaps not working because of discount....
							// Qty * (UnitPrice - UnitPrice * Discount / 100) = Total
							// Qty * (UnitPrice - Discount) = Total
							foreach (ICandidate discountCandidate in discountCandidates)
							{
								// Tries the discount as a percentage and as an absolute amount.
								// Example: quantity 4, price 25 and discount 10 give 4 × (25 −
								// 2.5) = 90 as a percentage, or 4 × 15 = 60 as an amount.
								double discount = AmountUtils.ParseAmount(discountCandidate.Text);

								if (discount > 0)
								{
									// The discount must be positive and either below 100 or below
									// the unit price.
									if (discount < 100 || discount < unitPrice)
									{
										// The discount must be within 50 units of the unit price
										// vertically, on the same page, and either right of the
										// unit price or below its bottom edge.
										if (Math.Abs(discountCandidate.Top - unitPriceCandidate.Top) <= 50 && discountCandidate.PageIndex == unitPriceCandidate.PageIndex)
										{
											if (discountCandidate.Left > unitPriceCandidate.Left || discountCandidate.Top > unitPriceCandidate.Top + unitPriceCandidate.Height)
											{
												if (IsNotSameCandidate(pos, discountCandidate, unitPriceCandidate) && IsNotSameCandidate(pos, discountCandidate, quantityCandidate))
												{
													// Tolerance is computed with the discount as the
													// third candidate.
													double tol = GetTolerance(job, total, totalCandidate, unitPriceCandidate, discountCandidate);

													if (Math.Abs(priceunit * (unitPrice - (unitPrice * discount / 100)) - total) < tol ||
														Math.Abs(priceunit * (unitPrice - discount) - total) < tol)
													{
														// Worked with Discount
														return CreateLineItem(job, totalCandidate, quantityCandidate, unitPriceCandidate, discountCandidate, null);
													}
												}
											}
										}
									}
								}
							}
						}
					}
					else if (fallbackCandidateQuantity == null && quantityCandidate.Weight == 0 && !pos.IsSamePosition(quantityCandidate, totalCandidate, 2) &&
						totalCandidate.Left > quantityCandidate.Left + quantityCandidate.Width &&
						quantityCandidate.Left > unitPriceCandidate.Left + unitPriceCandidate.Width &&
						Math.Abs(quantityCandidate.Top - unitPriceCandidate.Top) <= 50 &&
						quantityCandidate.PageIndex == unitPriceCandidate.PageIndex)
					{
						// Fallback for a quantity lying between the unit price and the total. Only
						// the first such pair is kept, and its tolerance skips GetTolerance's
						// same-line widening.
						double tolerance;
						if (total < 1) tolerance = 0.005; else tolerance = 0.02;
						if (job.Document.Tolerance.NoDecimalPlaces && total > 100) tolerance = 0.5; // no decimal invoice

						double ul = StringUtils.ToDouble(quantityCandidate.Text);
						double uc = StringUtils.ToDouble(unitPriceCandidate.Text);

						if (Math.Abs(ul * uc - total) < tolerance)
						{
							// The pair is kept unless both CharIs checks find '.' at the given
							// offsets.
							if (!StringUtils.CharIs(quantityCandidate.Text, -3, '.') || !StringUtils.CharIs(unitPriceCandidate.Text, -4, '.'))
							{
								fallbackCandidateQuantity = quantityCandidate;
								fallbackCandidateUnitPrice = unitPriceCandidate;
							}
						}
					}
				}
				// take sometimes mixed tariff and discount candidates
				if (foundOtherSolution)
				{
					// Reached only after a remembered quantity for this unit price; no price unit
					// is attached.
					return CreateLineItem(job, totalCandidate, otherSolutionQuantity, unitPriceCandidate, null);
				}
			}

			// Used only when no unit price produced a direct, price-unit, discount or remembered
			// match.
			if (fallbackCandidateQuantity != null && fallbackCandidateUnitPrice != null)
			{
				return CreateLineItem(job, totalCandidate, fallbackCandidateQuantity, fallbackCandidateUnitPrice, null);
			}

			return null;
		}

		/// <summary>
		/// Builds the item and fills in dependent fields. CheckOrder may swap quantity and unit
		/// price. Material number and UOM are the candidates nearest the quantityCandidate
		/// argument, not the possibly swapped line.Quantity. The VAT rate is resolved before the
		/// VAT amount because ResolveVatAmount reads line.VATRate.
		/// </summary>
		private LineItem CreateLineItem(LineItemsExtractionJob job, ICandidate totalCandidate, ICandidate quantityCandidate, ICandidate unitPriceCandidate, ICandidate discountCandidate, ICandidate priceUnitCandidate = null)
		{
			LineItem line = new LineItem
			{
				Total = totalCandidate,
				Discount = discountCandidate,
				Quantity = quantityCandidate,
				UnitPrice = unitPriceCandidate,
				PriceUnit = priceUnitCandidate
			};

			CheckOrder(job, line);
			line.MaterialNo = GetClosestCandidate(job, job.MaterialNoCandidates, quantityCandidate);
			line.UOM = GetClosestCandidate(job, job.UOMCandidates, quantityCandidate);
			ResolveVatRate(job, line);
			ResolveVatAmount(job, line);

			return line;
		}

		/// <summary>
		/// Returns the unused candidate on the quantity's page whose center is closest to the
		/// quantity's center, or null if none qualifies. Only candidates whose top lies from 10
		/// above to 50 below the quantity's top, converted by ConvertYDistance, count. On equal
		/// distances the earlier one stays, because the test is strict.
		/// </summary>
		private static ICandidate GetClosestCandidate(LineItemsExtractionJob job, List<ICandidate> candidates, ICandidate quantity)
		{
			ICandidate result = null;
			double distance = -1;

			// Reference comparison: UOM rules apply only when the job's own UOM list was passed.
			bool uom = candidates == job.UOMCandidates;

			int quantityWidth = quantity.Left + quantity.Width / 2;
			int quantityHeight = quantity.Top + quantity.Height / 2;
			int mm = job.Document.ConvertYDistance(quantity.PageIndex, 10);
			int mp = job.Document.ConvertYDistance(quantity.PageIndex, 50);

			foreach (ICandidate c in candidates)
			{
				if (c.Weight == 0 && c.Top > quantity.Top - mm && c.Top < quantity.Top + mp && c.PageIndex == quantity.PageIndex)
				{
					// UOM must not be left of quantity (if it is, then the chinese format is used, where e.g. KG standing above the number)
					if (uom && c.Left < quantity.Left && job.Document.ChineseClass)
					{
						continue;
					}

					int cWidth = c.Left + c.Width / 2;
					int cHeight = c.Top + c.Height / 2;

					int x = Math.Abs(cWidth - quantityWidth);
					int y = Math.Abs(cHeight - quantityHeight);
					// Euclidean distance between centers. Example: x 30 and y 40 give 50.
					double tmp = Math.Sqrt(Math.Abs(x * x) + Math.Abs(y * y));

					if (result == null || tmp < distance)
					{
						result = c;
						distance = tmp;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Swaps quantity and unit price when the quantity's first word is followed by USD or EUR
		/// and the unit price's first word by KG, TO, TONNES or TONS.
		/// </summary>
		private void CheckOrder(LineItemsExtractionJob job, LineItem lineItem)
		{
			ICandidate quantity = lineItem.Quantity;
			ICandidate unitPrice = lineItem.UnitPrice;

			// somehow we changed matching UnitPrice with "EUR" candidtes and Quantity with "KG"
			if (quantity.WordCount != 0 && unitPrice.WordCount != 0)
			{
				IWord qw = quantity.GetWord(0);
				OCRWordInfo qword = new OCRWordInfo(qw, qw.Text);
				CandidateContext qcc = new CandidateContext(this.ctx, qword, job.Document.Workdoc);
				if (qcc.WordFollowingCandidate != null && qcc.WordFollowingCandidate.Matches("USD", "EUR"))
				{
					IWord uw = unitPrice.GetWord(0);
					OCRWordInfo uword = new OCRWordInfo(uw, uw.Text);
					CandidateContext ucc = new CandidateContext(this.ctx, uword, job.Document.Workdoc);

					if (ucc.WordFollowingCandidate != null && ucc.WordFollowingCandidate.Matches("KG", "TO", "TONNES", "TONS"))
					{
						// Replacements are taken from the other list at the same position, within
						// 2 units. Both must exist before anything changes, and the replaced
						// candidates get Weight 0.1.
						ICandidate newUnitPriceCandidate = job.UnitPriceCandidates.Find(c => !IsNotSameCandidate(job.Document.PositionComparator, c, quantity));
						if (newUnitPriceCandidate != null)
						{
							ICandidate newQuantityCandidate = job.QuantityCandidates.Find(c => !IsNotSameCandidate(job.Document.PositionComparator, c, unitPrice));
							if (newQuantityCandidate != null)
							{
								quantity.Weight = 0.1;
								unitPrice.Weight = 0.1;
								lineItem.UnitPrice = newUnitPriceCandidate;
								lineItem.Quantity = newQuantityCandidate;
							}
						}
					}
				}
			}
		}

		private void ResolveVatRate(LineItemsExtractionJob job, LineItem lineItem)
		{
			ICandidate total = lineItem.Total;
			ICandidate unitPrice = lineItem.UnitPrice;

			PositionComparator pos = job.Document.PositionComparator;

			// No VAT rate is looked for when the unit price is more than 20 units above or below
			// the total.
			if (Math.Abs(unitPrice.Top - total.Top) > 20)
			{
				return;
			}

			ICandidate fallback = null;
			// This sorts the shared job list in place, so later readers see it in this order.
			job.VATRateCandidates.Sort((c1, c2) =>
			{
				// Sort by distance to total (Top)
				if (Math.Abs(c1.Top - c2.Top) >= 10)
				{
					return Math.Abs(c1.Top - total.Top).CompareTo(Math.Abs(c2.Top - total.Top));
				}
				else
				{ // if the line is the same sort by candidate position
					return Math.Abs((c1.Left + c1.Width / 2) - job.VatRateCol.Position).CompareTo(Math.Abs((c2.Left + c2.Width / 2) - job.VatRateCol.Position));
				}
			});
			foreach (ICandidate vatRateCandidate in job.VATRateCandidates)
			{
				// Qualifying rates are unused, on the total's page within 20 units vertically,
				// start no more than 300 units left of the unit price, and don't coincide with any
				// field already chosen. A null Discount counts as not coinciding.
				if (vatRateCandidate.PageIndex == total.PageIndex && vatRateCandidate.Weight != 0.1 &&
					Math.Abs(total.Top - vatRateCandidate.Top) <= 20 && vatRateCandidate.Left > unitPrice.Left - 300 &&
					IsNotSameCandidate(pos, vatRateCandidate, lineItem.Quantity) && IsNotSameCandidate(pos, vatRateCandidate, unitPrice) &&
					IsNotSameCandidate(pos, vatRateCandidate, total) && IsNotSameCandidate(pos, vatRateCandidate, lineItem.Discount))
				{
					// The last qualifying non-zero rate is kept, but a qualifying rate that
					// converts to zero replaces it after the loop.
					if (AmountUtils.Convert(vatRateCandidate.Text, job.Document.Workdoc.Id) == 0)
					{
						fallback = vatRateCandidate;
					}
					else
					{
						lineItem.VATRate = vatRateCandidate;
					}
				}
			}
			if (fallback != null)
			{
				lineItem.VATRate = fallback;
			}
		}

		/// <summary>
		/// Looks for a VAT amount among the unused line-total candidates on the total's line that
		/// lie right of the unit price. Expected VAT is the total times the rate divided by 100.
		/// Example: total 200 at 19 gives 38. The line's own VAT rate is tried first, then primary
		/// and then secondary rates.
		/// </summary>
		private void ResolveVatAmount(LineItemsExtractionJob job, LineItem lineItem)
		{
			ICandidate total = lineItem.Total;
			PositionComparator pos = job.Document.PositionComparator;

			List<ICandidate> vatAmountCandidates = new List<ICandidate>();
			foreach (ICandidate lineTotalCandidate in job.LineTotalCandidates)
			{
				if (lineTotalCandidate.PageIndex == total.PageIndex && lineTotalCandidate.Weight != 0.1 &&
					Math.Abs(total.Top - lineTotalCandidate.Top) <= 20 && Math.Abs((total.Top + total.Height) - (lineTotalCandidate.Top + lineTotalCandidate.Height)) <= 40 &&
					lineTotalCandidate.Left > lineItem.UnitPrice.Left && IsNotSameCandidate(pos, lineTotalCandidate, lineItem.Quantity) &&
					IsNotSameCandidate(pos, lineTotalCandidate, lineItem.UnitPrice) && IsNotSameCandidate(pos, lineTotalCandidate, total) &&
					IsNotSameCandidate(pos, lineTotalCandidate, lineItem.Discount))
				{
					vatAmountCandidates.Add(lineTotalCandidate);
				}
			}

			// Without candidates no rate is worth trying.
			if (vatAmountCandidates.Count == 0)
			{
				return;
			}

			// getting the assumed VAT amount from vat rates and given tariff
			double disTotal = AmountUtils.Convert(lineItem.Total.Text, job.Document.Workdoc.Id, job.Document.Tolerance.NoDecimalPlaces);
			if (lineItem.VATRate != null)
			{
				double vatAmount = AmountUtils.Convert(lineItem.VATRate.Text, job.Document.Workdoc.Id);
				double disVat = (disTotal * vatAmount) / 100.0;

				if (FindVATAmountCandidate(job, lineItem, vatAmountCandidates, vatAmount, disVat))
				{
					return;
				}
			}

			List<double> allRates = new List<double>();
			allRates.AddRange(job.PrimaryVATRates);
			allRates.AddRange(job.SecondaryVATRates);

			foreach (double rate in allRates)
			{
				double disVat = (disTotal * rate) / 100.0;
				if (FindVATAmountCandidate(job, lineItem, vatAmountCandidates, rate, disVat))
				{
					return;
				}
			}
		}

		private static bool FindVATAmountCandidate(LineItemsExtractionJob job, LineItem lineItem, List<ICandidate> candidates, double vatRate, double expected)
		{
			foreach (ICandidate cand in candidates)
			{
				double converted = AmountUtils.Convert(cand.Text, job.Document.Workdoc.Id, job.Document.Tolerance.NoDecimalPlaces);

				// The first candidate within HeaderTolerance wins. Weight 0.1 keeps it from later
				// being taken as another item's total.
				if (Math.Abs(converted - expected) < job.Document.Tolerance.HeaderTolerance)
				{
					lineItem.VATAmount = cand;
					cand.Weight = 0.1f;
					return true;
				}
			}
			return false;
		}

		private static bool IsNotSameCandidate(PositionComparator pos, ICandidate a, ICandidate b)
		{
			// A null on either side counts as different; otherwise positions equal within 2 units
			// count as the same.
			return a == null || b == null || !pos.IsSamePosition(a, b, 2);
		}
		#endregion

		#region Set line item values

		/// <summary>
		/// Writes the given line item into a new row of the table.
		/// </summary>
		/// <param name="job">The extraction job.</param>
		/// <param name="line">The line.</param>
		internal void WriteLineItemToTable(LineItemsExtractionJob job, LineItem line)
		{
			// Runs before the row is added, so it only selects a field candidate and does not
			// touch the table.
			CheckForDeliveryDate(job, line);

			ITable table = job.Table;
			// The index is read before AddRow, so it is the index of the new row.
			int lineIdx = table.RowCount;
			table.AddRow();

			SetCell(table, LineItemColumnNames.Quantity, lineIdx, line.Quantity);
			SetCell(table, LineItemColumnNames.UnitPrice, lineIdx, line.UnitPrice);
			if (line.PriceUnit != null)
			{
				if (line.PriceUnit.Text.Contains("LBW"))
				{
					// Removes LBW from the candidate itself before its text is written.
					CandidateCleaner.RemoveStringFromCandidate(line.PriceUnit, "LBW");
				}
				SetCell(table, LineItemColumnNames.PriceUnit, lineIdx, line.PriceUnit);
			}
			SetCell(table, LineItemColumnNames.UOM, lineIdx, line.UOM);
			SetCell(table, LineItemColumnNames.Discount, lineIdx, line.Discount);
			SetCell(table, LineItemColumnNames.VATRate, lineIdx, line.VATRate);
			SetCell(table, LineItemColumnNames.VATAmount, lineIdx, line.VATAmount);
			SetCell(table, LineItemColumnNames.Total, lineIdx, line.Total);
			SetCell(table, LineItemColumnNames.MaterialNo, lineIdx, line.MaterialNo);

			// Runs after the cells are set, because it writes into the same row index.
			FindDescription(job, line, lineIdx);

			PositionComparator pos = job.Document.PositionComparator;
			// MarkUsed matches exact positions and sets Weight 0.1, which the Weight == 0 and !=
			// 0.1 filters then skip. Quantity and unit price are also marked in each other's
			// lists, and the VAT rate in the discount list.
			job.LineTotalCandidates.ForEach(c => MarkUsed(pos, c, line.Total));
			job.QuantityCandidates.ForEach(c => MarkUsed(pos, c, line.Quantity));
			job.UOMCandidates.ForEach(c => MarkUsed(pos, c, line.UOM));
			job.UnitPriceCandidates.ForEach(c => MarkUsed(pos, c, line.UnitPrice));
			job.MaterialNoCandidates.ForEach(c => MarkUsed(pos, c, line.MaterialNo));
			job.DiscountCandidates.ForEach(c => MarkUsed(pos, c, line.Discount));
			job.DiscountCandidates.ForEach(c => MarkUsed(pos, c, line.VATRate));
			job.UnitPriceCandidates.ForEach(c => MarkUsed(pos, c, line.Quantity));
			job.QuantityCandidates.ForEach(c => MarkUsed(pos, c, line.UnitPrice));

			// The item becomes the previous line that GetLineItem uses for the next total.
			job.AddLineItems(line);
		}

		private static void CheckForDeliveryDate(LineItemsExtractionJob job, LineItem line)
		{
			IFieldAccessor fd = job.GetField("DeliveryDate");

			// Only when no delivery date has been found yet and the document is not ChineseClass.
			if (!job.Document.ChineseClass && String.IsNullOrEmpty(fd.Text))
			{
				ICandidate total = line.Total;
				ICandidate unitPrice = line.UnitPrice;

				for (int j = 0; j < fd.Candidates.Count; ++j)
				{
					ICandidate cand = fd.Candidates[j];
					if (cand.PageIndex == total.PageIndex && cand.Weight != 0.1)
					{
						// The first unused candidate on the total's page that lies left of the
						// total within the total's height, or left of the unit price within its
						// height, is selected with weight 1.
						if ((cand.Left < total.Left && Math.Abs(cand.Top - total.Top) <= total.Height) ||
							(cand.Left < unitPrice.Left && Math.Abs(cand.Top - unitPrice.Top) <= unitPrice.Height))
						{
							cand.Weight = 1;
							fd.SelectCandidate(cand);
							return;
						}
					}
				}
			}
		}
		#endregion

		#region Find description

		private static bool IsBlockWithPictograms(string text)
		{
			// The length test guarantees both 16-character substrings exist before IsPictogram
			// checks them.
			return text.Length > 2 * 16 &&
							   StringUtils.IsPictogram(text.Substring(0, 16)) &&
							   StringUtils.IsPictogram(text.Substring(16, 16));
		}

		/// <summary>
		/// True when digits form less than 1 − threshold of all letters and digits. Example with
		/// default 0.5: Bolt M8 x 20 has 6 letters and 3 digits, and 3/9 = 0.33 &lt; 0.5 gives
		/// true. Null, empty, or text with neither letters nor digits gives false.
		/// </summary>
		private static bool CheckTextFraction(string text, double threshold = 0.5)
		{
			int numDigits = 0;
			int numChars = 0;
			if (text != null && text.Length > 0)
			{
				for (int i = 0; i < text.Length; i++)
				{
					if (Char.IsDigit(text[i]))
					{
						numDigits++;
					}
					else if (Char.IsLetter(text[i]))
					{
						numChars++;
					}
				}
				if ((numChars + numDigits) > 0)
				{
					double frac = (numDigits * 1.0) / (numChars + numDigits);
					if (frac < (1 - threshold))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Reads text across the block's left and width but only over the unit price's vertical
		/// span, so just the item's line. A positive nRevisedDescriptionRight shortens the width.
		/// Line breaks are removed before the cell is set.
		/// </summary>
		protected virtual void SetDescriptionFromTextBlock(LineItemsExtractionJob job, ITextBlock bestBlock, ICandidate unitPrice, int nRevisedDescriptionRight, int rowIdx)
		{
			int width = bestBlock.Width;
			if (nRevisedDescriptionRight > 0)
			{
				width = nRevisedDescriptionRight - bestBlock.Left;
			}

			string text = job.Document.Workdoc.GetTextForPageArea(
				unitPrice.PageIndex, bestBlock.Left, unitPrice.Top, width, unitPrice.Height);
			text = text.Replace("\n", "");
			job.Table.SetCellText(LineItemColumnNames.Description, rowIdx, text);

			BoundingBox location = new BoundingBox
			{
				PageIndex = unitPrice.PageIndex,
				Top = unitPrice.Top,
				Left = bestBlock.Left,
				Right = bestBlock.Left + width,
				Bottom = unitPrice.Top + unitPrice.Height
			};

			job.Table.SetCellLocation(LineItemColumnNames.Description, rowIdx, location);
		}

		/// <summary>
		/// Three strategies are tried in order until one reports success. The last two need the
		/// total to be no more than 10 units below the unit price, otherwise the description stays
		/// unset.
		/// </summary>
		internal void FindDescription(LineItemsExtractionJob job, LineItem line, int rowIdx)
		{
			bool done = FindDescriptionByTextBlock(job, line, rowIdx);
			if (!done)
			{
				done = FindDescriptionByTextlineWords(job, line, rowIdx);
			}

			if (!done)
			{
				FindDescriptionByTextline(job, line, rowIdx);
			}
		}

		private bool FindDescriptionByTextBlock(LineItemsExtractionJob job, LineItem line, int rowIdx)
		{
			ICandidate unitPrice = line.UnitPrice;

			ITextBlock bestBlock = null;
			int bestBlockWidth = 0;
			for (int i = 0; i < job.Document.Workdoc.TextBlockCount; ++i)
			{
				ITextBlock textBlock = job.Document.Workdoc.GetTextBlock(i);

				// Candidate blocks are on the unit price's page, cover the unit price's top
				// (allowing 10 units above), and end more than 5 units left of it.
				if (textBlock.PageIndex == unitPrice.PageIndex &&
					textBlock.Top <= unitPrice.Top + 10 &&
					unitPrice.Top <= textBlock.Top + textBlock.Height &&
					textBlock.Left + textBlock.Width < unitPrice.Left - 5)
				{
					// A block starting exactly at the quantity's left edge and near its top is the
					// quantity itself and is skipped.
					if (textBlock.Left != line.Quantity.Left ||
						Math.Abs(textBlock.Top - line.Quantity.Top) > 20 ||
						textBlock.PageIndex != line.Quantity.PageIndex)
					{
						string strTextBlock = job.Document.Workdoc.GetTextForPageArea(unitPrice.PageIndex, textBlock.Left, unitPrice.Top, textBlock.Width, unitPrice.Height);
						// A pictogram block is taken at once. Otherwise the widest block with more
						// than 7 characters of mostly non-digit text wins.
						if (IsBlockWithPictograms(strTextBlock))
						{
							bestBlock = textBlock;
							break;
						}

						if (textBlock.Width > bestBlockWidth && (strTextBlock.Length > 7 && CheckTextFraction(strTextBlock)))
						{
							bestBlock = textBlock;
							bestBlockWidth = bestBlock.Width;
						}
					}
				}
			}

			if (bestBlock != null)
			{
				int nRevisedDescriptionRight = -1;


				int leftTextBlock = bestBlock.Left;
				int rightTextBlock = bestBlock.Left + bestBlock.Width;
				int quantityLeft = -1;
				int quantityRight = -1;
				int quantityTop = -1;
				int quantityBottom = -1;
				if (line.Quantity != null && !String.IsNullOrEmpty(line.Quantity.Text))
				{
					quantityLeft = line.Quantity.Left;
					quantityRight = quantityLeft + line.Quantity.Width;
					quantityTop = line.Quantity.Top;
					quantityBottom = quantityTop + line.Quantity.Height;

					// If the quantity lies inside the chosen block on the unit price's line and is
					// nearer the block's right edge, the description stops just before it.
					// Example: block 100 to 600 and quantity 520 to 580 leave a right gap of 20
					// against 420, so the right edge becomes 519.
					if (quantityRight <= rightTextBlock && quantityLeft >= leftTextBlock &&
						quantityBottom > unitPrice.Top && quantityTop < unitPrice.Top + unitPrice.Height &&
						rightTextBlock - quantityRight < quantityLeft - leftTextBlock)
					{
						nRevisedDescriptionRight = quantityLeft - 1;
					}
				}

				SetDescriptionFromTextBlock(job, bestBlock, unitPrice, nRevisedDescriptionRight, rowIdx);
				return true;
			}
			return false;
		}

		private bool FindDescriptionByTextlineWords(LineItemsExtractionJob job, LineItem line, int rowIdx)
		{
			ICandidate unitPrice = line.UnitPrice;

			if (line.Total.Top - unitPrice.Top <= 10)
			{
				ITextBlock textLine = job.Document.GetTextLine(line.Total);

				// Words whose Left matches any word of the item's fields count as used and split
				// the line into groups.
				HashSet<int> usedWordLeftPositions = new HashSet<int>();
				WordUtils.GetCandidateWords(line.Discount).ForEach(w => usedWordLeftPositions.Add(w.Left));
				WordUtils.GetCandidateWords(line.MaterialNo).ForEach(w => usedWordLeftPositions.Add(w.Left));
				WordUtils.GetCandidateWords(line.PriceUnit).ForEach(w => usedWordLeftPositions.Add(w.Left));
				WordUtils.GetCandidateWords(line.Quantity).ForEach(w => usedWordLeftPositions.Add(w.Left));
				WordUtils.GetCandidateWords(line.Total).ForEach(w => usedWordLeftPositions.Add(w.Left));
				WordUtils.GetCandidateWords(line.UnitPrice).ForEach(w => usedWordLeftPositions.Add(w.Left));
				WordUtils.GetCandidateWords(line.UOM).ForEach(w => usedWordLeftPositions.Add(w.Left));
				WordUtils.GetCandidateWords(line.VATRate).ForEach(w => usedWordLeftPositions.Add(w.Left));

				List<List<IWord>> groupList = new List<List<IWord>>();
				List<IWord> group = new List<IWord>();
				for (int i = 0; i < textLine.WordCount; ++i)
				{
					IWord word = textLine.GetWord(i);
					if (!usedWordLeftPositions.Contains(word.Left))
					{
						if (group.Count > 0)
						{
							IWord last = group[group.Count - 1];

							// Average character width of the two neighbors; integer division.
							// Example: widths 40 and 20 with 4 and 2 characters give 10, so a gap
							// over 35 starts a new group.
							int charWidth = (last.Width + word.Width) / (last.Text.Length + word.Text.Length);
							if (word.Left - (last.Left + last.Width) > charWidth * 3.5)
							{
								// It's a new group
								groupList.Add(group);
								group = new List<IWord>();
							}
						}
						group.Add(word);
					}
					else if (group.Count > 0)
					{
						groupList.Add(group);
						group = new List<IWord>();
					}
				}
				if (group.Count > 0)
				{
					groupList.Add(group);
				}

				// A group needs more than 5 characters and a digit share below 0.6. The first such
				// group is taken, then replaced when its text is over 1.5 times longer, or when it
				// starts left of the unit price closer than the current best. Example: best length
				// 10 needs more than 15.
				int bestIdx = -1;
				int dist = -1;
				int bestLen = -1;
				for (int i = 0; i < groupList.Count; ++i)
				{
					List<IWord> groupI = groupList[i];
					string text = WordUtils.GetText(groupI);

					if (text.Length > 5 && CheckTextFraction(text, 0.4))
					{
						int d = unitPrice.Left - groupI[0].Left;
						if (bestIdx == -1 || text.Length > (bestLen + bestLen / 2) || (d > 0 && d < dist))
						{
							bestIdx = i;
							dist = d;
							bestLen = text.Length;
						}
					}
				}

				if (bestIdx > -1)
				{
					List<IWord> li = groupList[bestIdx];

					// The box spans all words of the chosen group; Left comes from its first word.
					BoundingBox desBoundingBox = new BoundingBox();
					desBoundingBox.PageIndex = li[0].PageIndex;
					desBoundingBox.Left = li[0].Left;
					desBoundingBox.Right = li.Max(w => w.Left + w.Width);
					desBoundingBox.Top = li.Min(w => w.Top);
					desBoundingBox.Bottom = li.Max(w => w.Top + w.Height);

					job.Table.SetCellText(LineItemColumnNames.Description, rowIdx, WordUtils.GetText(groupList[bestIdx]).Trim());
					job.Table.SetCellLocation(LineItemColumnNames.Description, rowIdx, desBoundingBox);

					return true;
				}
			}
			return false;
		}

		private bool FindDescriptionByTextline(LineItemsExtractionJob job, LineItem line, int rowIdx)
		{
			ICandidate unitPrice = line.UnitPrice;
			if (line.Total.Top - unitPrice.Top <= 10)
			{
				ITextBlock textline = job.Document.GetTextLine(line.Total);

				string des = textline.Text;

				// ChineseClass documents keep the first word plus following words until one starts
				// in the right two thirds of the page image.
				if (job.Document.ChineseClass)
				{
					des = String.Empty;

					IImage img = job.Document.Workdoc.GetImage(textline.PageIndex);
					for (int k = 0; k < textline.WordCount; ++k)
					{
						IWord word1 = textline.GetWord(k);

						if (k == 0)
						{
							des = word1.Text + " ";
						}
						else
						{
							if (word1.Left >= img.Width / 3) // true when words are located in the right 2/3 of the image
							{
								break;
							}
							des = des + word1.Text + " ";
						}
					}
				}

				// Commas, field texts, dollar signs and dots are stripped from the line. The
				// method still reports success even if nothing is left.
				des = des.Replace(",", "").Trim();
				des = des.Replace(line.Total.Text, "");
				des = des.Replace(line.UnitPrice.Text, "");
				des = des.Replace(line.Quantity.Text, "");
				des = des.Replace("$", "");
				des = des.Replace(".", "");

				if (line.UOM != null)
					des = des.Replace(line.UOM.Text, "");

				// cut off VAT rate for chinese docs
				if (job.Document.ChineseClass && des.IndexOf("17%") > 1)
					des = des = des.Substring(0, des.IndexOf("17%"));

				// For ChineseClass text, anything from a 17% found after position 1 is cut off
				// before this.
				job.Table.SetCellText(LineItemColumnNames.Description, rowIdx, des.Trim());

				return true;
			}
			return false;
		}

		private static void MarkUsed(PositionComparator pos, ICandidate c, ICandidate match)
		{
			// Tolerance 0 requires an exact position match. Weight 0.1 is the marker that every
			// candidate filter in this class treats as used.
			if (match != null && pos.IsSamePosition(c, match, 0))
			{
				c.Weight = 0.1;
			}
		}

		private void SetCell(ITable table, string columnName, int row, ICandidate candidate)
		{
			// A null candidate leaves the cell untouched.
			if (candidate != null)
			{
				table.SetCellTextContainer(columnName, row, candidate);

				table.SetCellLocation(columnName, row, new BoundingBox
				{
					PageIndex = candidate.PageIndex,
					Top = candidate.Top,
					Left = candidate.Left,
					Right = candidate.Left + candidate.Width,
					Bottom = candidate.Top + candidate.Height
				});
			}
		}
		#endregion

		internal bool ExtractSingleLineInvoice(LineItemsExtractionJob job)
		{
			List<ICandidate> list = new List<ICandidate>();
			List<ICandidate> lineTotalCandidates = job.LineTotalCandidates;

			// Subtotal is tried first; CalculatedSubtotal only if no line total equals the
			// subtotal. Zero values are skipped.
			List<double> totals = new List<double>() { job.Subtotal, job.CalculatedSubtotal };
			foreach(double val in totals)
			{
				if (val != 0 && list.Count == 0)
				{
					for (int i = 0; i < lineTotalCandidates.Count; i++)
					{
						if (AmountUtils.AreEqual(AmountUtils.ParseAmount(lineTotalCandidates[i].Text), val))
						{
							list.Add(lineTotalCandidates[i]);
						}
					}
				}
			}
			 
			foreach (ICandidate iCandidate in list)
			{
				// Passes no column, so GetLineItem applies no subtotal height cap and uses the
				// doubled single-line band below the total.
				LineItem lineItem = GetLineItem(job, null, iCandidate, true);
				if (lineItem != null)
				{
					// The first total that yields an item replaces any earlier table content with
					// exactly one row.
					job.ClearTable();
					WriteLineItemToTable(job, lineItem);
					return true;
				}
			}
			return false;
		}

		internal bool ExtractMultilineInvoice(LineItemsExtractionJob job)
		{
			Column bestColumn = null;
			List<Column> allColumns = new List<Column>();
			foreach (ICandidate current in job.LineTotalCandidates)
			{
				// Null means this candidate sits below another in the same column, so it does not
				// start a column of its own.
				List<ICandidate> lineTotalColumn = LineItemsExtractor.GetLineTotalColumn(job, current);
				if (lineTotalColumn != null)
				{
					double num = 0.0;
					Column col = new Column();
					for (int j = 0; j < lineTotalColumn.Count; j++)
					{
						double candiValue = StringUtils.ToDouble(lineTotalColumn[j].Text);
						bool subTotalMatch = AmountUtils.AreEqual(job.Subtotal, col.Total);

						bool concurrentSubTotals = job.Subtotal > 0.0 && subTotalMatch && AmountUtils.AreEqual(candiValue, num);
						// Once the column's Total matches the subtotal, candidates on a later page
						// than the column's last one are left out.
						bool multiColumnSubTotal = subTotalMatch && col.Candidates.Count > 0 && lineTotalColumn[j].PageIndex > col.Candidates[col.Candidates.Count - 1].PageIndex;
						
						if (!concurrentSubTotals && !multiColumnSubTotal)
						{
							col.Add(lineTotalColumn[j]);
						}
					}
					allColumns.Add(col);
					// GetLineItem reads MatchesSubtotal to cap its upward search range.
					col.MatchesSubtotal = AmountUtils.AreEqual(job.Subtotal, col.Total);
					// The preferred column matches the subtotal, has more than one candidate and a
					// positive total, and is the rightmost such column by Left.
					if (col.Total > 0.0 && col.Candidates.Count > 1 && col.MatchesSubtotal && (bestColumn == null || col.Left > bestColumn.Left))
					{
						bestColumn = col;
					}
				}
			}
			job.ClearTable();
			if (bestColumn != null)
			{
				return this.WriteLineItems(job, bestColumn);
			}
			if (allColumns.Count > 0)
			{
				// Without a subtotal match, columns are tried from rightmost to leftmost, at most
				// three, until one writes a row.
				allColumns.Sort((c1, c2) =>
				{
					return -c1.Left.CompareTo(c2.Left);
				});
				for (int m = 0; m < allColumns.Count && m < 3; m++)
				{
					if (this.WriteLineItems(job, allColumns[m]))
					{
						return true;
					}
				}
			}
			return false;
		}

		private static bool IsSameColumn(ICandidate candidate, ICandidate candidate2)
		{
			// Asymmetric test: candidate may start at most 120 units right of candidate2, and
			// candidate2's right edge may reach at most 80 past candidate's. Example: 500..560
			// against 430..530 gives 70 and −30, so they count as one column.
			return candidate.Left - candidate2.Left <= 120 &&
				!(candidate2.Left + candidate2.Width - (candidate.Left + candidate.Width) > CandidateColumnTolerance);
		}

		private static List<ICandidate> GetLineTotalColumn(LineItemsExtractionJob job, ICandidate candidate)
		{
			Column column = new Column();
			column.Add(candidate);
			foreach (ICandidate current in job.LineTotalCandidates)
			{
				if (candidate != current && LineItemsExtractor.IsSameColumn(candidate, current))
				{
					// Candidates at or below the start are added. Once a positive subtotal equals
					// the column's Total, the column is returned at once.
					if (current.Top >= candidate.Top)
					{
						column.Add(current);
						if (job.Subtotal <= 0.0 || !AmountUtils.AreEqual(column.Total, job.Subtotal))
						{
							continue;
						}
						return column.Candidates;
					}
					else if (LineItemsExtractor.IsSameColumn(current, candidate))
					{
						// A same-column candidate above the start, matching both ways, means the
						// start is not the top of its column.
						return null;
					}
				}
			}
			return column.Candidates;
		}

		private bool WriteLineItems(LineItemsExtractionJob job, Column col)
		{
			IFieldAccessor amountTotalIFA = job.GetField("AmountTotal");

			bool wroteLine = false;
			for (int pageIndex = 0; pageIndex < job.Document.Workdoc.PageCount; ++pageIndex)
			{
				foreach (ICandidate lineTotalCandidate in col.Candidates)
				{
					if (lineTotalCandidate.PageIndex == pageIndex)
					{
						// A candidate on the AmountTotal field's exact top and page is the invoice
						// total, not an item.
						bool _isAmountTotal = lineTotalCandidate.Top == amountTotalIFA.Top && lineTotalCandidate.PageIndex == amountTotalIFA.PageIndex;
						if (!_isAmountTotal)
						{
							double number = AmountUtils.Convert(lineTotalCandidate.Text, job.Document.Workdoc.Id, job.Document.Tolerance.NoDecimalPlaces);

							// A value equal to the tax that would push the items' sum past either
							// subtotal ends this page's candidates. The next page is still
							// processed.
							if (AmountUtils.AreEqual(number, job.Tax))
							{
								if (job.Subtotal > 0.0 && job.LineItemsTotal + number > job.Subtotal)
								{
									break;
								}
								if (job.CalculatedSubtotal > 0.0 && job.LineItemsTotal + number > job.CalculatedSubtotal)
								{
									break;
								}
							}

							try
							{
								LineItem lineItem = GetLineItem(job, col, lineTotalCandidate, col.Candidates.Count == 1);
								if (lineItem != null)
								{
									WriteLineItemToTable(job, lineItem);
									wroteLine = true;
								}
								else if (lineTotalCandidate.WordCount > 0)
								{
									// When matching fails, the total's text line is checked as a
									// miscellaneous charge. Unless it mentions SUBTOTAL, a row
									// with only Total and Description is added. That row is not
									// added to job.LineItems and marks no candidates as used.
									string text = job.Document.GetTextLine(lineTotalCandidate).Text;
									MiscCharges misc = GetMiscChargesByDescription(text);
									if (misc != null && !text.ToUpper().Contains("SUBTOTAL"))
									{
										int lineIdx = job.Table.RowCount;
										job.Table.AddRow();
										SetCell(job.Table, LineItemColumnNames.Total, lineIdx, lineTotalCandidate);
										job.Table.SetCellText(LineItemColumnNames.Description, lineIdx, misc.Description);
										wroteLine = true;
									}
								}
							}
							catch (System.Exception e)
							{
								// The message is written to the console and the exception is
								// rethrown unchanged.
								Console.WriteLine(e.Message);
								throw;
							}
						}
					}
				}
			}
			return wroteLine;
		}
	}
}
