/*
 * Scores the candidate amounts for an invoice's grand total after extraction. PostEvaluate drops
 * candidates from backing sheets and adds label weights for Nota Fiscal and similar documents. It
 * then walks the list from last to first: it may extend a candidate with trailing digit groups,
 * normalizes its text and raises or lowers its weight from the labels, line text, position and
 * number format around it. Each CheckX helper reads the same CandidateContext and changes the
 * candidate's Weight in place. Two best-positioned candidates, one on a preferred page and one on
 * the last page, get a final boost before the base class's AdjustWeights runs. Throughout, a
 * weight of exactly 0.1 acts as the rejection marker that later checks test for.
 */
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Util;
using ICAL.Invoices.Util;
using ICAL.Invoices.Util.FieldAccess;
using System;
using System.Linq;

namespace ICAL.Invoices.Event.Field.Generic
{
	/// <summary>
	/// Post-evaluation handler for the total amount field. It has no state beyond the cleaner and
	/// the yen marker set up in the constructor, so one instance can score any number of candidate
	/// lists.
	/// </summary>
	public class AmountTotalPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
	{
		#region Private Fields

		/// <summary>
		/// Used both for its static RemoveChar helper and for PreCleanAmount, which gives the
		/// normalized text that the numeric tests in PostEvaluate run on.
		/// </summary>
		private CandidateCleaner candidateCleaner;
		/// <summary>
		/// The yen sign as it appears after the context's CJKT language conversion.
		/// CheckForLongAmount searches line text for it.
		/// </summary>
		private string yen;

		#endregion Private Fields

		#region Public Constructors

		/// <summary>
		/// Builds the cleaner from the context's currency lookup. When ComponentUtils is null the
		/// yen marker stays as the raw character, so the lookup still works without a language
		/// converter.
		/// </summary>
		public AmountTotalPostEvaluate(ProjectContext ctx)
			: base(ctx)
		{
			this.candidateCleaner = new CandidateCleaner(ctx.CurrencyLookup);
			this.yen = ctx.ComponentUtils != null ? ctx.ComponentUtils.ApplyLanguageConversion(LanguageTranslationMode.CJKT, "円", true) : "円";
		}

		#endregion Public Constructors

		#region Public Methods

		/// <summary>
		/// Weights rise and fall by fixed steps for each piece of evidence. Setting Weight = 0.1
		/// outright rejects a candidate, and the helper checks skip any candidate already at
		/// exactly 0.1.
		/// </summary>
		public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
		{
			// Runs before anything else so that the loop below never spends work on candidates
			// taken from backing sheets.
			RemoveCandidatesFromBackingSheets(workdoc, candidateList);
			InvoiceDocument doc = new InvoiceDocument(this.ctx, workdoc);
			// Applied before the per-candidate loop, so the phrase-based weights it adds are
			// already in place when the position and format rules below add, subtract or
			// overwrite.
			this.AddNotaFiscalWeights(doc, candidateList);
			// Bonus for the best candidate on the preferred page. It stays 0.3 unless no tax,
			// subtotal or freight field is set on a multi-page document.
			double preferredPageRange = 0.3;
			var amountTaxNode = GetField(doc, FieldNames.AmountTax);
			var amountSubtotalNode = GetField(doc, FieldNames.AmountSubtotal);
			var amountFreightNode = GetField(doc, FieldNames.AmountFreightPrepaidAndAdded);
			double dblSubtotal = 0, dblTax = 0;
			// Subtotal and tax are parsed only when both fields are set. Otherwise both stay 0,
			// and the sum check near the end of the loop is skipped.
			if (amountTaxNode.IsSet() && amountSubtotalNode.IsSet())
			{
				dblSubtotal = ICAL.Framework.Util.AmountUtils.Parse(amountSubtotalNode.Text, true, workdoc.Id).ValueOrZero;
				dblTax = ICAL.Framework.Util.AmountUtils.Parse(amountTaxNode.Text, true, workdoc.Id).ValueOrZero;
			}

			//if any previous nodes found the "Amount" on a page, then use that page to find the "AmountTotal"
			int preferredPageNumber = -1;

			// The preferred page comes from the first set field, tried in the order tax, subtotal,
			// freight. The total is expected to sit on the same page as those amounts.
			if (amountTaxNode.IsSet())
			{
				preferredPageNumber = amountTaxNode.PageIndex;
			}
			else if (amountSubtotalNode.IsSet())
			{
				preferredPageNumber = amountSubtotalNode.PageIndex;
			}
			else if (amountFreightNode.IsSet())
			{
				preferredPageNumber = amountFreightNode.PageIndex;
			}
			else
			{
				// With no related field set, page 0 is always preferred. Only the size of the
				// bonus shrinks as the document grows: 0.3 for one page, 0.2 for two pages and 0.1
				// for three or more.
				if (workdoc.PageCount == 1)
				{
					preferredPageNumber = 0;
				}
				else
				{
					preferredPageNumber = 0;
					if (workdoc.PageCount == 2)
					{
						preferredPageRange = 0.2;
					}
					else
						preferredPageRange = 0.1;
				}
			}
			int pageLength = workdoc.PageCount;
			// Chinese, Japanese and Korean documents skip the left-side and small-font penalties
			// below, and their text goes through FormatAmountCJK.
			bool bCJK = doc.Japanese || doc.Korean || doc.Chinese;
			ICandidate bestAmount = null;
			ICandidate bestAmount2 = null;

			// Squared-free distances of the current best candidates on the preferred page and on
			// the last page. A value of -1 means no candidate has been picked yet.
			int dist1 = -1, dist2 = -1;

			// Walks from the end of the list to the start. This order decides which candidate the
			// first position comparison sees.
			for (int i = candidateList.Count - 1; i >= 0; i--)
			{
				ICandidate candidate = candidateList[i];
				// Must run before the context and cleaning steps, because it may append the
				// following digit groups to the candidate and so change its Text and words.
				this.CheckForLongAmount(candidate, workdoc);

				CandidateContext cc = new CandidateContext(ctx, candidate, workdoc, new CandidateContextSettings(new PreservingSequenceSettings()
					{
						Pattern = "H.S.T.",
						Result = "HST"
						//fixes issue where the T. is being beheaded in this case.
					}
				));
				// Cleaning runs after the context is built, so the surrounding words were found
				// for the text as it was before this step.
				this.CleanCandidate(workdoc, candidate);

				// A leading yen sign is taken as a small piece of evidence that the candidate is a
				// currency amount.
				if (candidate.Text.StartsWith("¥"))
				{
					candidate.Weight += 0.1;
				}

				//The amount alg will sometimes find the beginning of the amount, such as
				// RM24, where the actual candidate is RM24.90.
				string candidateTxt = candidate.Text;
				// This trimmed copy is used only to compute hasAmountSeparator. The text is
				// overwritten with PreCleanAmount's result on the next step.
				while (candidateTxt.Length > 1 && Char.IsDigit(candidateTxt[candidateTxt.Length - 1]) == false)
				{
					candidateTxt = candidateTxt.Remove(candidateTxt.Length - 1);
				}

				// True when the last '.' or ',' is not four places from the end, meaning it is not
				// a thousands separator. For 1,234.56 the dot is at index 5 and 8-4 is 4, so this
				// is true. For 1.234 the dot is at index 1, which equals 5-4, so the dot test
				// fails.
				bool hasAmountSeparator = StringUtils.LastIndexMatches(candidateTxt, '.', pos => pos != candidateTxt.Length - 4) ||
					StringUtils.LastIndexMatches(candidateTxt, ',', pos => pos != candidateTxt.Length - 4); //last amount separator is not a thousands separator

				candidateTxt = this.candidateCleaner.PreCleanAmount(workdoc, candidate);

				if (bCJK)
					candidateTxt = FormatAmountCJK(doc, candidateTxt);

				// Whether there is a first word on the left and a first word above. These decide
				// whether the label checks that need those words run at all.
				bool hasWordBefore1 = cc.WordBeforeCandidate1 != null;
				bool hasWordAbove1 = cc.WordAboveCandidate1 != null;

				// Width of the image for the candidate's own page, used by every position rule
				// below.
				int pageWidth = workdoc.GetImage(candidate.PageIndex).Width;

				if (hasWordBefore1 == true)
				{
					this.CheckWordsBeforeCandidate(doc, candidate, cc, pageWidth);
				}

				// The regional checks run in a fixed order. Each returns at once when an earlier
				// step has already set the weight to exactly 0.1, so an early rejection stops the
				// later bonuses.
				this.CheckBaltics(candidate, workdoc, cc);
				this.CheckNordics(candidate, workdoc, cc);
				this.CheckHunSlov(candidate, workdoc, cc);
				this.CheckGreek(candidate, workdoc, cc);
				this.CheckTurkish(candidate, workdoc, cc);
				this.CheckRussian(candidate, workdoc, cc);
				this.CheckCJKT(candidate, workdoc, cc, doc.Chinese);

				if (hasWordAbove1 == true)
				{
					this.CheckWordsAfterCandidate(doc, candidate, cc);
				}

				// IBAN two words to the left, or a following word such as EACH, PCS or SKONTO,
				// marks the number as an account number, a unit price or a discount. The candidate
				// is rejected.
				if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("IBAN"))
				{
					candidate.Weight = 0.1;
				}

				if (cc.WordFollowingCandidate != null && cc.WordFollowingCandidate.Matches("IBAN", "SKONTO", "EACH", "BIS", "ZUM", "STUCK", "PCS"))
				{
					candidate.Weight = 0.1;
				}

				// The line is upper-cased with its spaces removed, so a line reading Total Amount
				// Due matches TOTALAMOUNTDUE.
				string candidateLineText = cc.CandidateLineText.ToUpper().Replace(" ", "");

				// This is an else-if chain, so only the first phrase that matches applies. A line
				// holding both TOBEPAID and PAYABLE gets only +0.4. Keep the order in mind when
				// adding phrases.
				if (candidateLineText.Contains("TOTALAMOUNTDUE"))
				{
					candidate.Weight += 0.4;
				}
				else if (candidateLineText.Contains("PAYTHISAMOUNT"))
				{
					candidate.Weight += 0.4;
					// A pay-this-amount line on the first page gets a further +0.2, for +0.6 in
					// total.
					if (candidate.PageIndex == 0) { candidate.Weight += 0.2; }
				}
				else if (candidateLineText.Contains("BETALENBEDRAG"))
				{
					candidate.Weight += 0.4;
				}
				else if (candidateLineText.Contains("PAYFROMTHISINVOICE"))
				{
					candidate.Weight += 0.4;
				}
				else if (candidateLineText.Contains("TOTALAMOUNTOFTHISINVOICE"))
				{
					candidate.Weight += 0.6;
				}
				else if (candidateLineText.Contains("TOTALAMOUNTASPERDETAILSATTACHED"))
				{
					candidate.Weight += 0.6;
				}
				else if (candidateLineText.Contains("TOBEPAID"))
				{
					candidate.Weight += 0.4;
				}
				else if (candidateLineText.Contains("VALORTOTALDA"))
				{
					candidate.Weight += 0.6;
				}
				else if (candidateLineText.Contains("TOTALINVPRICE"))
				{
					candidate.Weight += 0.2; ;
				}
				else if (candidateLineText.Contains("TOTALDUEBY"))
				{
					candidate.Weight += 0.2;
				}
				else if (candidateLineText.Contains("TOTALNETA30JOURS"))
				{
					candidate.Weight += 0.2;
				}
				else if (candidateLineText.Contains("TOTALDUEFORPAYMENT"))
				{
					candidate.Weight += 0.4;
				}
				else if (candidateLineText.Contains("TOTALENNOTREFAVEUR"))
				{
					candidate.Weight += 0.4;
				}
				else if (candidateLineText.Contains("TOTALINOURFAVOUR"))
				{
					candidate.Weight += 0.4;
				}

				else if (candidateLineText.Contains("CASTKAKPLACENI"))
				{
					candidate.Weight += 0.4;
				}
				else if (candidateLineText.Contains("VEGOSSZEG"))
				{
					candidate.Weight += 0.4;
				}
				else if (candidateLineText.Contains("NETTOPAY"))
				{
					candidate.Weight += 0.4;
				}
				else if (candidateLineText.Contains("ARVESUMMAKOOSKM"))
				{
					candidate.Weight += 0.6;
				}
				else if (candidateLineText.Contains("BRUTTOWERTDERRECHNUNG"))
				{
					candidate.Weight += 0.6;
				}
				else if (candidateLineText.Contains("TOTALNETINCLUSTVA"))
				{
					candidate.Weight += 0.6;
				}
				else if (candidateLineText.Contains("DOZAPLA"))
				{
					candidate.Weight += 0.15;
				}

				else if (candidateLineText.Contains("PAYABLE"))
				{
					candidate.Weight += 0.1;
				}
				else if (candidateLineText.Contains("POSTBANK"))
				{
					// POSTBANK on the line, or the candidate text followed directly by UUR or
					// JOUR, rejects the candidate as not an invoice amount.
					candidate.Weight = 0.1;
				}
				else if (candidateLineText.Contains(candidate.Text + "UUR"))
				{
					candidate.Weight = 0.1;
				}
				else if (candidateLineText.Contains(candidate.Text + "JOUR"))
				{
					candidate.Weight = 0.1;
				}

				//this is like a priority date on the invoice
				if (candidateLineText.IndexOf(candidate.Text + "-" + DateTime.Now.ToString("yyyy")) > 0)
				{
					if (candidate.Text.IndexOf('-') > -1)
						candidate.Weight = 0.1;
				}

				// A percent sign directly after the number marks it as a rate, so the weight drops
				// by 0.2.
				if (candidateLineText.IndexOf(candidate.Text + "%") > -1)
				{
					candidate.Weight -= 0.2;
				}

				if (cc.CandidateLineText.Contains("RAZEM"))
				{
					// On a RAZEM line the bonus grows with the distance from the left edge. Left
					// 1500 on a 2000-wide page gives 0.75 × 0.8 = 0.6.
					candidate.Weight += (candidate.Left / (float)pageWidth) * 0.8;
				}

				// Uses the candidate's right edge. On a 2400-wide page, a right edge of 700 is
				// under 800 and the weight is halved. A right edge of 1000 is under 1200 and the
				// weight drops by 0.2. Neither rule applies to CJK documents.
				if ((candidate.Left + candidate.Width < pageWidth / 3f) && !bCJK)
				{
					candidate.Weight *= 0.5;
				}
				else if ((candidate.Left + candidate.Width < pageWidth / 2f) && !bCJK)
				{
					candidate.Weight -= 0.2;
				}

				// Anything in the top tenth of the first page is treated as header content and
				// rejected.
				if (candidate.Top < workdoc.GetImage(candidate.PageIndex).Height / 10f && candidate.PageIndex == 0)
				{
					candidate.Weight = 0.1;
				}

				if (candidate.Text.Length > 1 && cc.CandidateLineText.Length > 1)
				{
					string lineTxtAbv = cc.CandidateLineTextAbove != null ? cc.CandidateLineTextAbove.Replace(" ", "") : null;
					// The candidate must end its line and the line above, with spaces removed,
					// must hold one of these total labels. The length guard avoids matching
					// one-character lines.
					if (lineTxtAbv != null && cc.CandidateLineText.EndsWith(candidate.Text) && lineTxtAbv.ContainsAny("TOTALEDAPAGARE", "TOTALEFATTURA", "TOTALEAPAGARE")) { candidate.Weight += 0.4; }
				}

				// A three-character text made of two digits and a trailing dot, such as 12., is
				// rejected as a list or item number.
				if (candidateTxt.Length == 3
						&& candidateTxt[candidateTxt.Length - 1] == '.'
						&& candidateTxt.Substring(0, 2).IsDigits()
					)
				{
					candidate.Weight = 0.1;
				}

				//Noted a problem with 10000 showing up, but 00000 being weighted ok.
				bool missingDecimalPlaces = candidateTxt.IndexOf('.') > 0 && !hasAmountSeparator && !doc.Tolerance.NoDecimalPlaces;
				IFieldAccessor currency = GetField(doc, "Currency");
				// Japanese and Korean documents skip this step, because FormatAmountCJK has
				// already added .00 where it applies. Chinese documents still go through it.
				if (!doc.Japanese && !doc.Korean)
				{
					//5000 should just be 5000, but 20000 can be interpreted as 20000.00 in some cases
					if (currency != null && (candidate.Weight > 0.8 || currency.Text == "HUF" || currency.Text == "JPY") && (candidateTxt.IsDigits() || (candidateTxt.Replace(".", "").Replace(",", "").IsDigits() && hasAmountSeparator == false)))
					{
						// Separators are dropped and .00 is added. A high-weight 20000 becomes
						// 20000.00, and 1.500 with no decimal separator becomes 1500.00. As a
						// result, the trailing 000 rejection below no longer applies to it.
						candidateTxt = candidateTxt.Replace(".", "").Replace(",", "") + ".00";
					}
					else if (candidateTxt.IsAmount() == false)
					{
						// For texts that fail IsAmount, the flag becomes whatever
						// InsertMissingDecimal returns, which replaces the value computed above.
						missingDecimalPlaces = InsertMissingDecimal(candidate, workdoc);
					}
				}

				// Texts ending in 000, such as a raw 10000 that was not converted above, are
				// rejected along with anything IsNotAmountCandidate refuses.
				if (IsNotAmountCandidate(candidateTxt) || (candidateTxt.Length > 2 && candidateTxt.Substring(candidateTxt.Length - 3) == "000"))
				{
					candidate.Weight = 0.1;
				}
				else if (candidate.Height < doc.AvgFontSize * .9 && !bCJK)
				{
					candidate.Weight -= 0.2;
				}
				else
				{
					// A last dot followed by three or more characters, with no comma or an equally
					// early comma, means there is no two-digit decimal part. For 12.3456 the dot
					// is at 2 and 2 < 7-3, so the candidate is rejected.
					if ((StringUtils.LastIndexMatches(candidateTxt, '.', pos => pos < candidateTxt.Length - 3)) &&
					     (candidateTxt.IndexOf(',') < 0 || StringUtils.LastIndexMatches(candidateTxt, ',', pos => pos < candidateTxt.Length - 3)))
					{
						//assume no zeros
						candidate.Weight = 0.1;
					}

					else if ((cc.WordBeforeCandidate1 != null && cc.WordBeforeCandidate1.Text == "NR") | missingDecimalPlaces) { /*do nothing*/ }
					else if (candidateTxt.IsNumeric() && Math.Abs(candidateTxt.ToDouble()) < 1) { /*do nothing*/ }
					else if (candidate.Left >= pageWidth / 2)
					{
						// On Japanese or Korean (not Chinese) documents, comma-free texts longer
						// than three characters are only rejected when over ten characters long.
						// They are never tracked as a best amount.
						if ((doc.Japanese || doc.Korean) && candidate.Text.Length > 3 && !candidate.Text.Contains(",") && !doc.Chinese)
						{
							if (candidate.Text.Length > 10)
							{
								candidate.Weight = 0.1;
							}
						}
						else if (candidateTxt.IsAmount() && candidateTxt.IsNumeric(true))
						{
							// Zero amounts and candidates already rejected are set to 0.1, so a
							// rejected candidate cannot become a best amount here.
							if (candidateTxt.ToDouble(true) == 0 || candidate.Weight == 0.1)
							{
								candidate.Weight = 0.1;
								//don't allow zero amounts
							}
							else if (SensibleAmountCandidate(candidateTxt) && !missingDecimalPlaces) //don't look at amounts that don't have decimal places, unless they are small, like 10, 15
							{
								//WP 2617: Prefer bottom half of page
								int dist = (int)Math.Sqrt((candidate.Top * candidate.Top) + (candidate.Left * candidate.Left));

								// The distance from the page's top-left corner grows toward the
								// bottom right. A candidate at Left 1800 and Top 2400 has distance
								// 3000.
								if (dist1 == -1 && candidate.PageIndex == preferredPageNumber)
								{
									dist1 = dist;
									bestAmount = candidate;
								}
								else if (dist1 > -1 && dist > dist1 && candidate.PageIndex == preferredPageNumber && candidate.Top >= bestAmount.Top - 10)
								{
									bestAmount = candidate;
									dist1 = dist;
								}

								// The same tracking, kept on its own, for the last page of the
								// document. It feeds the larger-amount comparison after the loop.
								if (dist2 == -1 && candidate.PageIndex == pageLength - 1)
								{
									dist2 = dist;
									bestAmount2 = candidate;
								}
								else if (dist2 > -1 && dist > dist2 && candidate.PageIndex == pageLength - 1 && candidate.Top >= bestAmount2.Top - 10)
								{
									bestAmount2 = candidate;
									dist2 = dist;
								}
							}
						}
					}
				}
				// A tie-breaker that favors amounts further right. Left 2000 adds 0.02. Rejected
				// candidates at 0.1 or below are left as they are.
				if (candidate.Weight > 0.1)
				{
					//the idea here is that currency amounts are more likely to be to the right.
					candidate.Weight += candidate.Left / (float)100000;
				}

				// When a strong candidate equals subtotal plus tax within 0.001, it gets +0.8. For
				// subtotal 100.00 and tax 19.00, a candidate of 119.00 qualifies.
				if (amountSubtotalNode.IsSet() && amountTaxNode.IsSet() && dblSubtotal > 0 && dblTax > 0 && candidate.Weight > 0.8)
				{
					double dblCand = ICAL.Framework.Util.AmountUtils.Convert(candidate.Text, workdoc.Id, true);
					if (dblCand > 0 && Math.Abs(dblCand - dblSubtotal - dblTax) <= 0.001)
					{
						candidate.Weight += 0.8;
					}
				}
			}

			// Runs after every candidate has been weighted, so the boost is added on top of each
			// candidate's final score.
			if (bestAmount != null)
			{
				//WP 2623 prefer a larger amount found on the last page
				bool pageBreaks = false;
				// If the last page holds a different and larger non-zero amount than the preferred
				// page, that amount gets +0.5 and the preferred-page bonus is skipped.
				if (bestAmount != bestAmount2 && bestAmount2 != null)
				{

					double dblAmt1 = ICAL.Framework.Util.AmountUtils.Convert(bestAmount.Text, workdoc.Id, false);
					double dblAmt2 = ICAL.Framework.Util.AmountUtils.Convert(bestAmount2.Text, workdoc.Id, false);
					if (dblAmt1 != 0 && dblAmt2 != 0 && dblAmt2 > dblAmt1)
					{
						bestAmount2.Weight += 0.5;
						pageBreaks = true;
					}
				}

				if (pageBreaks == false)
					bestAmount.Weight += preferredPageRange;
			}

			// Called last so that it works on the final weights of the whole list.
			this.AdjustWeights(candidateList, 0.4, 0.8, 0.1);
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// The two Nota Fiscal labels apply only when the document meets that condition. The other
		/// three labels are tried on every document.
		/// </summary>
		private void AddNotaFiscalWeights(InvoiceDocument doc, ICandidateList candidateList)
		{
			if (doc.Conditions.NotaFiscal)
			{
				NotaFiscal(candidateList, doc, "VALOR TOTAL DA NOTA", 4, 0.15, 80);
				NotaFiscal(candidateList, doc, "VALOR A RECEBER", 4, 0.15, 80);
			}

			NotaFiscal(candidateList, doc, "NET A PAYER", 3, 0.1, 120);
			NotaFiscal(candidateList, doc, "TOTAL DE PLATA", 3, 0.1, 120);
			NotaFiscal(candidateList, doc, "ATT BETALA", 2, 0.1, 120);
		}

		/// <summary>
		/// Repairs common text errors in the candidate in place: a doubled dot, a stray trailing 6
		/// word, and a misread $1 prefix.
		/// </summary>
		private void CleanCandidate(IWorkdoc workdoc, ICandidate candidate)
		{
			int firstDot = candidate.Text.IndexOf('.');
			if (firstDot > -1)
			{
				int lastDot = candidate.Text.LastIndexOf('.');
				// Only acts when there are two or more dots and the last one has at least two
				// characters after it. For 1.234.56, firstDot is 1, lastDot is 5 and 5 <= 8-3.
				if (firstDot != lastDot && lastDot > -1 && lastDot <= candidate.Text.Length - 3) //Valid amount char wouldn't have the last dot at end.
				{
					//clean up two dots in the same amount
					if (lastDot > (firstDot + 2) || candidate.Weight > 0.3)
					{
						CandidateCleaner.RemoveChar(candidate, '.', lastDot - 1);
					}
				}
			}

			// If a two-word candidate's second word is 6 and the first word is an amount, the last
			// character of the text is removed.
			if (candidate.WordCount == 2 && candidate.GetWord(1).Text == "6")
			{
				//this shows up in Sweedish as a divider.
				if (candidate.GetWord(0).Text.IsAmount())
				{
					candidate.Remove(candidate.Text.Length - 1, 1);
				}
			}

			// A text such as SI,234.00 has its first two characters replaced with $ and 1.
			if (candidate.Text.Length > 4 && candidate.Text.StartsWith("SI") && candidate.Text[2] == ',')
			{
				candidate.Substitute(0, 1, "$");
				candidate.Substitute(1, 1, "1");
			}
		}

		/// <summary>
		/// Returns normalized text for the numeric tests on CJK documents and leaves the candidate
		/// itself unchanged.
		/// </summary>
		private static string FormatAmountCJK(InvoiceDocument doc, string candidateTxt)
		{
			// For Korean, a leading W is dropped. When the last dot is four places from the end,
			// every dot becomes a comma, so W2.500 becomes 2,500.
			if (doc.Korean && candidateTxt.Length > 1)
			{
				// clean out Korean Won marker, treating a dot as thousands separator
				if (candidateTxt.StartsWith("W"))
				{
					candidateTxt = candidateTxt.Substring(1);
					if (StringUtils.LastIndexMatches(candidateTxt, '.', pos => pos == candidateTxt.Length - 4))
					{
						candidateTxt = candidateTxt.Replace(".", ",");
					}
				}
			}
			else if (doc.Japanese || doc.Chinese)
			{
				// clean out Japanese Yen marker, treating a dot as thousands separator
				if (candidateTxt.Length > 1 && candidateTxt.StartsWith("Y"))
				{
					candidateTxt = candidateTxt.Substring(1);
					if (StringUtils.LastIndexMatches(candidateTxt, '.', pos => pos == candidateTxt.Length - 4))
					{
						candidateTxt = candidateTxt.Replace(".", ",");
					}
				}
			}

			// A plain number with no separators gets .00 once it is longer than three characters,
			// so 12345 becomes 12345.00 while 500 stays as it is.
			if (candidateTxt.IndexOf('.') < 0 && candidateTxt.IndexOf(',') < 0 && candidateTxt.IsNumeric())
			{
				if (candidateTxt.Length > 3)
				{
					//append 00 for JPY or KRW if it's the right size
					candidateTxt += ".00";
				}
			}
			else if (candidateTxt.Length > 4 && candidateTxt.IndexOf('.') > -1)
			{
				//2.500.000 = 2500000.00
				if (candidateTxt.LastIndexOf('.') == candidateTxt.Length - 4)
				{
					candidateTxt = candidateTxt.Replace(".", "");
					candidateTxt += ".00";
				}
			}
			else if (candidateTxt.Length > 4 && candidateTxt.IndexOf(',') > -1 && candidateTxt.LastIndexOf(',') == candidateTxt.Length - 4)
			{
				//same as above
				candidateTxt = candidateTxt.Replace(",", "");
				candidateTxt += ".00";
			}
			return candidateTxt;
		}

		/// <summary>
		/// Scores the label words found above the candidate. It is called only when a first word
		/// above exists, so WordAboveCandidate1 is never null here. The second word is always
		/// checked through hasWord2.
		/// </summary>
		private void CheckWordsAfterCandidate(InvoiceDocument doc, ICandidate candidate, CandidateContext cc)
		{
			bool hasWord2 = cc.WordAboveCandidate2 != null;
			// AMOUNT, AMT or BALANCE gives +0.2 only with DUE as the second word above, or on any
			// document where ChineseClass is set.
			if (cc.WordAboveCandidate1.Matches("AMOUNT", "AMT", "BALANCE"))
			{
				if (hasWord2 && cc.WordAboveCandidate2.Matches("DUE"))
				{
					candidate.Weight += 0.2;
				}
				else if (doc.ChineseClass) 
				{ 
					candidate.Weight += 0.2; 
				}
			}
			else if (cc.WordAboveCandidate1.Matches("RECHNUNGSENDSUMME", "RECHNUNGSBETRAG", "FAKTURABELOB", "FAKTURABELEB", "SLUTBELB", "FAKTURABELB", "GESAMTSUMME"))
			{
				candidate.Weight += 0.5;
			}
			else if (cc.WordAboveCandidate1.Matches("BRUTTO"))
			{
				candidate.Weight += 0.15;
			}
			else if (cc.WordAboveCandidate1.Matches("CURRENT"))
			{
				// CURRENT gives +2.0, and ENDBETRAG or GESAMTBETRAG gives +0.8. Both are skipped
				// when the candidate already sits at exactly 0.1, so a rejection is not undone.
				if (candidate.Weight != 0.1)
				{
					candidate.Weight += 2.0;
				}
			}
			else if (cc.WordAboveCandidate1.Matches("ENDBETRAG", "GESAMTBETRAG"))
			{
				if (candidate.Weight != 0.1)
				{
					candidate.Weight += 0.8;
				}
			}
			else if (cc.WordAboveCandidate1.Matches("FAKTURA"))
			{
				if (hasWord2 && cc.WordAboveCandidate2.Matches("BELOB", "BELB"))
				{
					candidate.Weight += 0.3;
				}
			}
			else if (cc.WordAboveCandidate1.Matches("TOTAL", "TOTAAL", "IMPORT"))
			{
				// A total label alone gives +0.05. AMOUNT, DUE or similar words raise it further,
				// while HT or TVA mark a net or tax total and reject the candidate.
				candidate.Weight += 0.05;
				if (hasWord2 && cc.WordAboveCandidate2.Matches("AMOUNT", "DUE", "BEDRAG", "PLATA", "FACTURA"))
				{
					candidate.Weight += 0.2;
				}
				else if (hasWord2 && cc.WordAboveCandidate2.Matches("HT", "TVA"))
				{
					candidate.Weight = 0.1;
				}
				else if (hasWord2 == false || cc.WordAboveCandidate2.Matches("US", "USD")) //prefer US dollars.
				{
					// A line above that lists subtotal and tax, or tax and freight, points to a
					// totals table, and the candidate gets +0.15.
					if ((cc.CandidateLineTextAbove.ToUpper().Contains("SUBTOTAL") && cc.CandidateLineTextAbove.ToUpper().Contains("TAX")) ||
						(cc.CandidateLineTextAbove.ToUpper().Contains("TAX") && cc.CandidateLineTextAbove.ToUpper().Contains("FREIGHT")))
					{
						candidate.Weight += 0.15;
					}

					// TOTALUSD in the line above always gives +0.5. TOTALUS$ gives it only when
					// the candidate lies in the rightmost quarter of the page.
					if (cc.CandidateLineTextAbove.Replace(" ", "").ToUpper().Contains("TOTALUSD") || (cc.CandidateLineTextAbove.Replace(" ", "").ToUpper().Contains("TOTALUS$") &&
						candidate.Left > doc.Workdoc.GetImage(candidate.PageIndex).Width / 4f * 3f))
					{
						candidate.Weight += 0.5;
					}

					// Builds a second context around the TOTAL label itself, to see whether
					// INVOICE comes just before that label.
					CandidateContext ccTotalInvoice = new CandidateContext(ctx, cc.WordAboveCandidate1, doc.Workdoc,
						new CandidateContextSettings(new PreservingSequenceSettings()
						{
							Pattern = "H.S.T.",
							Result = "HST"
							//fixes issue where the T. is being beheaded in this case.
						}
					));
					if (ccTotalInvoice.WordBeforeCandidate1 != null && ccTotalInvoice.WordBeforeCandidate1.Matches("INVOICE"))
					{
						candidate.Weight += 0.2;
					}
				}
			}

			else if (cc.WordAboveCandidate1.Matches("MONTANT"))
			{
				if (hasWord2 && cc.WordAboveCandidate2.Matches("TTC"))
				{
					candidate.Weight += 0.2;
				}
			}
			else if (cc.WordAboveCandidate1.Matches("TOTALE"))
			{
				if (hasWord2 && cc.WordAboveCandidate2.Matches("FATTURA"))
				{
					candidate.Weight += 0.2;
				}
			}
			else if (cc.WordAboveCandidate1.Matches("AT"))
			{
				if (hasWord2 && cc.WordAboveCandidate2.Matches("BETALE"))
				{
					candidate.Weight += 0.2;
				}
			}
		}

		/// <summary>
		/// Scores the words to the left of the candidate. It is called only when
		/// WordBeforeCandidate1 exists. The checks form one else-if chain on the first word, so
		/// only the first branch that matches applies.
		/// </summary>
		private void CheckWordsBeforeCandidate(InvoiceDocument doc, ICandidate candidate, CandidateContext cc, int pageWidth)
		{
			// The horizontal gap, from ConvertXDistance for this page and a value of 1000, that
			// counts as directly next to a label in the proximity tests below.
			int distanceBetweenWords = doc.ConvertXDistance(candidate.PageIndex, 1000);
			// DOLLARS is a currency word, not a label. It gives +0.2 and the context is shifted
			// past it. The method returns if no word is left.
			if (cc.WordBeforeCandidate1.Text == "DOLLARS")
			{
				candidate.Weight += 0.2;
				cc.ShiftWordsBefore();
				if (cc.WordBeforeCandidate1 == null) { return; }
			}

			bool hasWord2 = cc.WordBeforeCandidate2 != null;
			bool hasWord3 = cc.WordBeforeCandidate3 != null;
			// Subtotal, freight, reference and similar labels reject the candidate outright,
			// whatever the distance.
			if (cc.WordBeforeCandidate1.Matches("SUBTOTAL", "CHANGE", "FREIGHT", "SHIPPING", "RATE", "RATE", "ROOM", "HANDLING", "PACKING", "CARRIAGE", "DEXIA", "NO", "REF", "BRANCH", "FRAKT", "VARUVARDE", "ZUM"))
			{
				candidate.Weight = 0.1;
			}
			else if (cc.WordBeforeCandidate1.Matches("DISCOUNT", "RETENTION", "FRACHT", "VERPACKUNG", "PER", "FAX", "TEL", "FACSMILIE", "TELEPHONE", "TELEFON", "PAGE", "NWBK", "WEIGHT", "LIEFERTERMIN", "KTONR"))
			{
				// These labels reject only when the candidate starts within distanceBetweenWords
				// of the label's right edge. A number further along the line is left alone.
				if (candidate.Left < (cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + distanceBetweenWords))
				{
					candidate.Weight = 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("DEDUCT", "GRONDSLAG", "BOX", "PHONE", "TOTALHT", "TELEFAX", "COMPTE", "DECOMPTE", "FAN", "KONTONR", "FAT", "FTX", "BRUXELLES", "BLZ", "TLF", "UBERTRAG", "UEBERTRAG"))
			{
				candidate.Weight = 0.1;
			}
			else if (cc.WordBeforeCandidate1.Matches("INGB", "DELFT", "POLIS", "NUMBER", "HT", "LS", "MOBILE", "APPROX", "APPROXIMATELY", "SOCIALE", "ISSQN", "RETENCAO", "RETENGAO", "RETENQAO", "JJJJBBBBNNNNBBBB", "FROM"))
			{
				candidate.Weight = 0.1;
			}
			else if (cc.WordBeforeCandidate1.Matches("RETER", "ISSQNARETER", "INDEN", "CODE", "FORWARD", "AND", "IBAN", "SWIFT", "BIS", "THIS", "BY", "SURCHARGE", "DEL", "TOMO", "TOO", "EACH", "SKONTO", "LABOR"))
			{
				candidate.Weight = 0.1;
			}
			else if (cc.WordBeforeCandidate1.Matches("PCS"))
			{
				// PCS rejects unless TOTAL is the second word before it.
				if (!(hasWord2 && cc.WordBeforeCandidate2.Matches("TOTAL")))
				{
					candidate.Weight = 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("KONTO")) //bank account
			{
				// A KONTO label preceded by DEBITERT DERES raises the weight. Otherwise KONTO
				// rejects the candidate only when the candidate sits right next to the label.
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("DERES")) //Norway
				{
					if (hasWord3 && cc.WordBeforeCandidate3.Matches("DEBITERT"))
					{
						candidate.Weight += 0.3;
					}
				}
				else if (candidate.Left < (cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + distanceBetweenWords))
				{
					candidate.Weight = 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("SIGUE", "HOJA", "LIBRA", "LIBRO", "TONO", "VENCIMIENTO", "ENTSPRICHT", "PARI", "ZWISCHENSUMME", "REPORTER",
																																																					"KTO" //NETHERLANDS - BANK
																																																					, "FAKTURADATO" //Sweden - date preceeding amount
																																																					, "WITHIN" // exclude the "payable within days" amount
				)) { candidate.Weight = 0.1; }
			else if (cc.WordBeforeCandidate1.Matches("REPORT", "TELNR", "EA",
					"LIRE" //Italian
				)) { candidate.Weight = 0.1; }
			else if (cc.WordBeforeCandidate1.Matches(
							"GESAMTBETRAG" //DE
							, "ENDSUMME" //DE
							, "RECHNUNGSBETRAG", "RECHNUNGSTOTAL", "RECHNUNGSSUMME" //SK
							, "FAKTURABETRAG", "BRUTTOWARENWERT" //SK?
							, "GESAMTTOTAL", "BRUTTOBETRAG", "RECHNUNGSBRUTTOBETRAG" //Liechtenstein
							)) { candidate.Weight += 0.8; }
			else if (cc.WordBeforeCandidate1.Matches(
							"GESAMTSUMME" //SK
							, "RECHNUNGSENDBETRAG", "BRUTTOSUMME", "ENDBETRAG", "GESAMTAUFTRAGSSUMME"
							, "TTC" //FR
							, "EURTTC" //FR AMBIGUOUS
							, "MONTANTTTC" //FR 
							, "TOTALTTC", "ITOTALTTC" //FR
							, "GESAMTSUIMME", "GESAMTSUIMNE"
							, "GESAMTZAHLBETRAG" //NL?
							)) { candidate.Weight += 0.8; }
			else if (cc.WordBeforeCandidate1.Matches("INVOICETOTAL" //EN
							, "FACTUURTOTAAL", "FAKTUURTOTAAL", "TEBETALEN", "TOTAALBEDRAG", "FACTUURBEDRAG" //NEDERLANDS
							, "TOTALAPAGAR" //ES
							, "NETAPAYER" //FR
							, "MONTANTNET" //FR
							)) { candidate.Weight += 0.8; }
			else if (cc.WordBeforeCandidate1.Matches("VAT", "TAX", "MWST", "MWSL", "TVA", "IVA", "IMPOSTA", "GST", "PST", "BTW", "MEHRWERTSTEUER", "DPH", "PVN", "PVM", "MOMS", "ΦΠΑ", "ISS", "HST", "TPS", "TVH", "PST", "QST", "TVP", "TVQ", "DDV", "MVA", "STEUER", "UMSATZSTEUER"
							))
			{ //IF IT'S INSIDE THE TAX, THEN THIS IS PROBABLY A TAXABLE AMOUNT

				// A tax label preceded by an including-word such as INKL or INCL marks a gross
				// amount and gives +0.5. A third word decides a further boost or a rejection.
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("INC", "INCL", "INCLUDING", "MIT", "INKLUSIV", "INK", "INKL" //DUTCH/DE
					, "AVEC", "NACH", "INCLUS" //FR
					, "INCLUDED", "INCLUSIEF" //EN/NL
					, "VCETNE", "VTETNE" //CZ
					, "SU", "AR", "INKLUSIVE" //SWEDISH
					, "CU", "INCLUDE", "INCI" //Portuguese
					, "NOKINKL", "INKLUSIVE" //NORWEGIAN
					, "AFTER" //uncertain??? SWEDISH
					))
				{
					candidate.Weight += 0.5;
					if (hasWord3 && cc.WordBeforeCandidate3.Matches("FORBRUKSAVGIFT"))
					{
						candidate.Weight = 0.1;
					}
					else if (hasWord3 && cc.WordBeforeCandidate3.Matches("GESAMTBETRAG", "TOTAL"))
					{
						candidate.Weight += 0.3;
					}
				}
				else if (hasWord2 && cc.WordBeforeCandidate2.Matches("STAWEK", "CODE", "TOTAL", "TOTALE", "TOTAAL", "CELKEM")) //Bulgarian STAWEK = rate
				{
					// After a rate or total word, a tax label still rejects the candidate unless
					// the space-free line contains C/, S or W/ directly followed by that label.
					if (cc.CandidateLineText.Replace(" ", "").ToUpper().ContainsAny("C/" + cc.WordBeforeCandidate1.Text, "S" + cc.WordBeforeCandidate1.Text, "W/" + cc.WordBeforeCandidate1.Text) == false)
					{
						candidate.Weight = 0.1;
					}
				}
				else if (candidate.Left < (cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + distanceBetweenWords))
				{
					candidate.Weight = 0.1;
				}
			}

			//The primary "gross" labels are handled a priority here
			else if (cc.WordBeforeCandidate1.Matches("BRUTO", "GROSS", "GESAMTWERT")) //INCLUDING TAXES
			{
				candidate.Weight += 0.4;
				// BRUTO gives +0.4, but with VALOR as the second word the bonus is taken back, for
				// a net change of zero.
				if (cc.WordBeforeCandidate1.Matches("BRUTO"))
				{
					if (hasWord2 && cc.WordBeforeCandidate2.Matches("VALOR")) //Portuguese
					{
						candidate.Weight -= 0.4;
					}
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("BRUTTO")) //GROSS
			{
				candidate.Weight += 0.4;
				// BRUTTO with KG before it is a gross weight, so the candidate is rejected.
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("KG")) //German -- total weight in kilos
				{
					candidate.Weight = 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("NO", "NR", "NUMBER", "NUMMER"))
			{
				// NO, NR or NUMBER after VAT, phone, fax or account words rejects the candidate.
				// Any other second word just lowers it by 0.1.
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("VAT", "KONTO", "PHONE", "FAX", "TEL", "TELEPHONE", "TELEFAX", "TELF", "TELEFON", "STEUER"))
				{
					candidate.Weight = 0.1;
				}
				else
				{
					candidate.Weight -= 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("TOTAL", "TOTAI", "GESAMT", "TOTALE", "TOTAAL", "TOVAL"))
			{
				if (hasWord2)
				{
					if (cc.WordBeforeCandidate2.Matches("CREDIT"))
					{
						// As well as weighting, this sets the DocumentType field's text to CREDIT,
						// a side effect outside the candidate list.
						candidate.Weight += 0.8;
						doc.GetFieldAccessor("DocumentType", false).AssignText("CREDIT");
					}
					else if (cc.WordBeforeCandidate2.Matches("INVOICE", "GRAND", "FINAL" //EN
							, "MONTANT", "IMPORTE"
							))
					{
						candidate.Weight += 0.8;
					}
					else if (cc.WordBeforeCandidate2.Matches("SUB", "TAX", "VAT" //EN
							, "TVA", "IVA", "IMPOSTA"
							, "GST", "PST" //CANADA
							, "BTW" //NEDERLANDS
							, "SOUS" //FRENCH
							, "DPH" //CZECH,
							, "HST", "TPS", "TVH", "QST", "TVP", "TVQ" //CANADA
							, "MVA"
							))
					{
						// A subtotal or tax total rejects the candidate, as does an order total.
						candidate.Weight = 0.1;
					}
					else if (cc.WordBeforeCandidate2.Matches("ORDER"))
					{
						candidate.Weight = 0.1;
					}
					else if (cc.WordBeforeCandidate2.Matches("VALOR", "WERT", "VALORE"))
					{
						candidate.Weight += 0.3;
					}
					else
					{
						if (cc.WordBeforeCandidate2.Matches("SUMME"))
						{
							candidate.Weight += 0.3;
						}
						else if (cc.WordBeforeCandidate2.Matches("DUE"))
						{
							// NET DUE TOTAL is the strongest combination here, at +1.0.
							if (hasWord3 && cc.WordBeforeCandidate3.Matches("NET"))
							{
								candidate.Weight += 1.0;
							}
						}
					}
				}
				else //the term TOTAL by itself
				{
					// TOTAL on its own gives +0.3, plus 0.2 when the candidate is on the
					// document's last page.
					candidate.Weight += 0.3;
					if (candidate.PageIndex == doc.Workdoc.PageCount - 1) { candidate.Weight += 0.2; }
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("CELKEM")) //CZ
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("FAKTURACE", "PLATBE", "UHRADE") == true)
				{
					candidate.Weight += 0.6;
				}
				else if (hasWord2 && cc.WordBeforeCandidate2.Matches("STRAN"))
				{
					candidate.Weight = 0.1;
				}
				else if (hasWord2 && cc.WordBeforeCandidate2.Text.StartsWith("UHRA"))
				{
					candidate.Weight += 0.6;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("LIQUIDO"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("PESO"))
				{
					candidate.Weight = 0.1;
				}
				else if (hasWord2 && cc.WordBeforeCandidate2.Matches("VALOR"))
				{
					candidate.Weight += 0.3;
				}
			}

			else if (cc.WordBeforeCandidate1.Matches("NOTA"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("TOTAL", "VALOR"))
				{
					candidate.Weight += 0.1;
				}
				else if (hasWord2 && cc.WordBeforeCandidate2.Matches("DESTA"))
				{
					if (hasWord3 && cc.WordBeforeCandidate3.Matches("TOTAL", "VALOR"))
					{
						candidate.Weight += 0.1;
					}
				}
			}

			else if (cc.WordBeforeCandidate1.Matches("VALUE"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("TOTAL"))
				{
					candidate.Weight += 0.3;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("PAY"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("PLEASE"))
				{
					//exclusion weight reduction -- AFTER 30 DAYS
					candidate.Weight += 0.6;
					// PLEASE PAY gives +0.6. When the line mentions AFTER 30 DAYS, 0.7 is taken
					// off, leaving a net of -0.1.
					if (cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("AFTER30DAYS"))
					{
						candidate.Weight -= 0.7;
					}
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("CASTKA")) //CZ
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("CELKOVA"))
				{
					candidate.Weight += 0.6;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("GENERALE", "GENERAL"))
			{ //Italy
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("TOTALE", "TOTAL", "TOTAAL"))
				{
					candidate.Weight += 0.5;
					// TOTALE GENERALE gives +0.5, and another +0.5 when the candidate is in the
					// rightmost sixth of the page. Without such a total word the weight drops by
					// 0.2.
					if (candidate.Left > pageWidth / 6f * 5f)
					{
						candidate.Weight += 0.5;
					}
				}
				else
				{
					candidate.Weight -= 0.2;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("PLATA"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("TOTAL"))
				{
					candidate.Weight += 0.8;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("FINAL"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("IMPORTE"))
				{
					candidate.Weight += 0.8;
				}
			}

			else if (cc.WordBeforeCandidate1.Matches("NET"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("TOTAL", "MONTANT"))
				{
					candidate.Weight += 0.15;
				}
				else if (hasWord2 && cc.WordBeforeCandidate2.Matches("PRIX"))
				{
					candidate.Weight = 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("NETO"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("TOTAL"))
				{
					candidate.Weight += 0.8;
				}
			}

			else if (cc.WordBeforeCandidate1.Matches("BEDRAG"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("BETALEN", "TOTAAL", "GESAMT", "FACTUUR"))
				{
					candidate.Weight += 0.5;

					if (hasWord3 && cc.WordBeforeCandidate3.Matches("NETTO"))
					{
						candidate.Weight -= 0.3;
					}
				}
				else if (hasWord2 && cc.WordBeforeCandidate2.Matches("BTW"))
				{
					candidate.Weight = 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("BETRAG"))
			{
				// These two tests on the second word are separate if statements, not else-if. MWST
				// rejects the candidate even if an earlier test matched.
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("END", "ZAHLENDER"))
				{
					candidate.Weight += 0.8;
				}
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("MWST"))
				{
					candidate.Weight = 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("BETALEN", "VOLDOEN"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("TE"))
				{
					candidate.Weight += 0.6;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("OGOLEN", "OGDIEM"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("BRUTTO"))
				{
					candidate.Weight += 0.4;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("AMOUNT"))
			{
				if (hasWord2)
				{
					if (cc.WordBeforeCandidate2.Matches("INVOICE", "DUE", "FINAL"))
					{
						candidate.Weight += 0.5;
					}
					else if (cc.WordBeforeCandidate2.Matches("GROSS"))
					{
						candidate.Weight += 0.8;
					}
					else if (cc.WordBeforeCandidate2.Matches("NET"))
					{
						candidate.Weight += 0.3;
					}
					else if (cc.WordBeforeCandidate2.Matches("TOTAL"))
					{
						candidate.Weight += 0.5;
						if (hasWord3 && cc.WordBeforeCandidate3.Matches("INVOICE"))
						{
							candidate.Weight += 0.8;
						}
					}
					else if (cc.WordBeforeCandidate2.Matches("VAT", "TAX", "TVA", "IVA", "IMPOSTA", "GST", "PST", "BTW", "DPH", "HST", "TPS", "TVH", "TVQ", "QST", "TVP", "MVA"))
					{
						candidate.Weight = 0.1;
					}
					else if (cc.WordBeforeCandidate2.Matches("INVOICED"))
					{
						if (hasWord3 && cc.WordBeforeCandidate3.Matches("TOTAL") == true)
						{
							candidate.Weight += 0.5;
						}
					}
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("PAYER", "PAGARE", "PAGAR"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("NET", "NETTO", "TOTAL", "TOTALE", "IMPORTE", "VALOR", "NETO") == true)
				{
					candidate.Weight += 0.8;
				}
				// A line holding A PAYER gives a further +0.8, which can stack with the +0.8 from
				// the test above.
				if (cc.WordBeforeCandidate1.Text == "PAYER" && cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("APAYER") == true) // => "A PAYER"
				{
					candidate.Weight += 0.8;
				}

			}
			else if (cc.WordBeforeCandidate1.Matches("CREDIT"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("TOTAL", "TOTAAL"))
				{
					candidate.Weight += 0.2;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("DUE"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("AMOUNT", "TOTAL", "NET", "BALANCE", "INVOICE"))
				{
					candidate.Weight += 0.3;
				}
				// After DUE, a candidate with no separators that follows a slash in the line, such
				// as 30 in 12/30, is rejected.
				if (!candidate.Text.Contains(',') && !candidate.Text.Contains('.') && cc.CandidateLineText.Replace(" ", "").Contains("/" + candidate.Text))
				{
					candidate.Weight = 0.1;
				}
			}

			else if (cc.WordBeforeCandidate1.Matches("SALE"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("CHARGE"))
				{
					candidate.Weight += 0.2;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("IDAG")) //Sweden
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("SALDO"))
				{
					candidate.Weight += 0.2;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("AMT"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("ORDER"))
				{
					if (hasWord3 && cc.WordBeforeCandidate3.Matches("TOTAL"))
					{
						candidate.Weight += 1.0;
					}
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("PAYABLE"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("TOTAL", "AMOUNT"))
				{
					candidate.Weight += 0.4;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("CHARGES"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("CURRENT"))
				{
					candidate.Weight += 1.0;
					if (hasWord3 && cc.WordBeforeCandidate3.Matches("TOTAL"))
					{
						candidate.Weight += 0.6;
					}
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("FATTURA", "FACTURA", "FACTURE", "FACTUUR", "DOCUMENTO", "DOCUMENT", "FACTURE", "FAKTURA", "INVOICE")) // many IT, FR, DE
			{
				if (hasWord2)
				{
					if (cc.WordBeforeCandidate2.Matches("ORIGINAL"))
					{
						candidate.Weight = 0.1;
					}
					else if (cc.WordBeforeCandidate2.Matches("TOTALE", "TOTALS", "TOTAL", "TOT", "TOTAAL", "MONTANT", "IMPORTO"))
					{
						candidate.Weight += 0.7;
					}
					else if (cc.WordBeforeCandidate2.Matches("DO"))
					{
						if (hasWord3 && cc.WordBeforeCandidate3.Matches("TOTALE", "TOTAL", "TOTALS", "TOT", "TOTAAL", "MONTANT"))
						{
							candidate.Weight += 0.7;
						}
					}
					else if (cc.WordBeforeCandidate2.Matches("THIS"))
					{
						if (hasWord3 && cc.WordBeforeCandidate3.Matches("CHARGES", "TOTAL"))
						{
							candidate.Weight += 0.7;
						}
					}
				}
				// A TOTAAL VAN DEZE line ending in the matched invoice word adds +0.5 on top of
				// any second-word bonus above.
				if (cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("TOTAALVANDEZE" + cc.WordBeforeCandidate1.Text) == true) // => "TOTAAL VAN DEZE " + Fattura
				{
					candidate.Weight += 0.5;
				}

			}
			else if (cc.WordBeforeCandidate1.Matches("ZAPTATY", "ZAPLATY")) //PL
			{ //RAZEM DO ZAPŁATY
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("RAZEM", "DO"))
				{
					candidate.Weight += 0.2;
					// Beside the fixed +0.2, the bonus grows with the horizontal position. Left
					// 1600 on a 2000-wide page adds 0.48.
					candidate.Weight += (candidate.Left / (float)pageWidth) * 0.6;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("GLOBAL", "FACTURE"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("MONTANT"))
				{
					candidate.Weight += 0.8;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("INCLUSE", "COMPRISE"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("TVA"))
				{
					if (hasWord3 && cc.WordBeforeCandidate3.Matches("TOTAL"))
					{
						candidate.Weight += 0.4;
					}
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("COMPLESSIVO"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("IMPORTO"))
				{
					candidate.Weight += 0.6;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("ZAHLEN"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("ZU"))
				{
					if (hasWord3 && cc.WordBeforeCandidate3.Matches("SUMME"))
					{
						candidate.Weight += 0.8;
					}
					else if (hasWord3 && cc.WordBeforeCandidate3.Matches("SKONTO"))
					{
						candidate.Weight = 0.1;
					}
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("INCL"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("IVARE", "IVA"))
				{
					candidate.Weight += 0.4;
					if (hasWord3 && cc.WordBeforeCandidate3.Matches("TOTAL"))
					{
						candidate.Weight += 0.2;
					}
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("DEBIT"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("VOTRE") && cc.CandidateLineText.Replace(" ", "").Contains("AVOTRE"))
				{
					candidate.Weight += 0.4;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("CORRISPONDERE")) //Italian
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("NETTO"))
				{
					candidate.Weight += 0.4;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("ORDER"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("TOTAL"))
				{
					candidate.Weight += 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("UHRADE"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("CELKEM"))
				{
					candidate.Weight += 0.6;
				}
				if (cc.CandidateLineText.ToUpper().Replace(" ", "").Contains("KUHRADE")) //CZECH
				{
					candidate.Weight += 0.4;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("PREMIUM")) //insurance
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("INS", "INSURANCE"))
				{
					candidate.Weight = 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("PLACILO")) //SLOVENE
			{
				candidate.Weight += 0.3;
				if (cc.CandidateLineText.Replace(" ", "").Contains("ZAPLACILO"))
				{
					candidate.Weight += 0.3;
				}
				// A SKLIC word two or three places before the candidate marks it as a reference
				// number and rejects it, undoing the bonuses above.
				if (hasWord2 && cc.WordBeforeCandidate2.Text == "SKLIC" || hasWord3 && cc.WordBeforeCandidate3.Text == "SKLIC")
				{
					candidate.Weight = 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Matches("KUHRADE")) //CZECH BALANCE DUE
			{
				candidate.Weight = 0.1;
			}
			else if (cc.WordBeforeCandidate1.Matches("ZACKROUHLENO", "ZAOKROUHLENO", "ZAOKROUHLENI")) //CZECH ROUND TO?
			{
				candidate.Weight = 0.1;
			}
			else if (cc.WordBeforeCandidate1.Matches("TO"))
			{
				if (hasWord2 && cc.WordBeforeCandidate2.Matches("EQUAL"))
				{
					candidate.Weight = 0.1;
				}
			}
			else if (cc.WordBeforeCandidate1.Text.StartsWith("UHRA")
					&& StringUtils.FormatTextToAZ09(cc.CandidateLineText, null).ToUpper().Contains("KUHRA")) //CZECH
			{
				candidate.Weight += 0.4;
			}
		}

		/// <summary>
		/// Any text whose value exceeds 99,999,999 is treated as not sensible, so an amount of more
		/// than eight whole digits is never tracked as a best amount.
		/// </summary>
		private bool  SensibleAmountCandidate(string strCandidate)
		{
			return (strCandidate.ToDouble() <= 99999999); //do not allow more than 8 digits
		}

		/// <summary>
		/// Extends numeric candidates on lines that hold the yen marker or the other marker with
		/// the digit groups that follow them, changing the candidate in place.
		/// </summary>
		private void CheckForLongAmount(ICandidate oCandidate, IWorkdoc pWorkdoc)
		{
			if (oCandidate.WordCount <= 0 || !StringUtils.IsNumeric(oCandidate.Text)) { return; }

			IWord w = oCandidate.GetWord(0);
			// Only words that belong to a text line are handled.
			if (w.LineIndex > -1)
			{
				ITextBlock tb = pWorkdoc.GetTextLine(w.LineIndex);
				int targetWord = -1;
				if (tb.Text.ToUpper().ContainsAny(this.yen, "JJJJGGGGAAAAAAAA")) //full-width yen or Japanse Year
				{
					//find the word position our candidate is in
					for (int wordPos = 0; wordPos < tb.WordCount && targetWord == -1; wordPos++)
					{
						if (tb.GetWordID(wordPos) == oCandidate.GetWordID(0))
						{
							targetWord = wordPos + oCandidate.WordCount;
						}
					}

					if (targetWord > -1 && targetWord < tb.WordCount)
					{
						//append the following short digit groups to the candidate
						for (int j = targetWord; j < tb.WordCount; j++)
						{
							IWord wLineWord = tb.GetWord(j);
							// Commas and digit-only words shorter than four characters are
							// appended as words and as text. With candidate 1 followed by 234 and
							// 567, the text grows to 1234567.
							if (wLineWord.Text == "," || wLineWord.Text.IsDigits() && wLineWord.Text.Length < 4)
							{
								oCandidate.AppendWord(wLineWord);
								oCandidate.Insert(oCandidate.Text.Length, wLineWord.Text);
							}
							else if(j > targetWord)
							{
								oCandidate.Weight += 0.1;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Scores Lithuanian, Latvian and Estonian total labels to the left of and above the
		/// candidate. It returns at once for candidates already rejected.
		/// </summary>
		private void CheckBaltics(ICandidate oCandidate, IWorkdoc pworkdoc, CandidateContext cc)
		{
			if (oCandidate.Weight == 0.1) { return; }

			bool hasWordBefore1 = cc.WordBeforeCandidate1 != null;
			string candTxt;
			bool hasWordBefore2 = cc.WordBeforeCandidate2 != null;
			bool hasWordAbove1 = cc.WordAboveCandidate1 != null;
			bool hasWordAbove2 = cc.WordAboveCandidate2 != null;
			// The line text without spaces or hyphens, used for the currency and phrase tests
			// below.
			candTxt = cc.CandidateLineText.Replace(" ", "").Replace("-", "");
			if (hasWordBefore1)
			{
				if (cc.WordBeforeCandidate1.Matches("SUMASUPVM", "ISVISO", "VISO", "VISOMOKETI", "GALUTINESUMA", "SUMAAPMOKEJIMUI", "APMOKEJIMUI", "BENDRASUMA", "PAVISAM"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordBeforeCandidate1.Matches("SUMA"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("PVM", "PVN"))
					{ //Lithuania - exclude!
						oCandidate.Weight = 0.1;
					}
					else if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("MOKEJIMO", "BENDRA"))
					{
						oCandidate.Weight += 0.6;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("KOPAMAKSAJAMASUMMA", "KOPA", "KOPEJASUMMA", "IESKAITOTPVN", "IESKPVN", "REKINSKOPA", "MAKSAJAMS", "LUDZUSAMAKSAT", "KOPAMAKSAJAMS"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordBeforeCandidate1.Matches("TASUDA"))
				{ //ESTONIA
					oCandidate.Weight += 0.7;
				}
				else if (cc.WordBeforeCandidate1.Matches("KOKKU"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("ARVE"))
					{
						oCandidate.Weight += 0.5;
						// ARVE KOKKU on a line that also holds EEK doubles the bonus to +1.0.
						if (candTxt.Contains("EEK"))
						{
							oCandidate.Weight += 0.5;
						}
					}
				}
			}
			// These phrases are tested on the whole stripped line, whether or not a word before
			// was found.
			if (candTxt.Contains("SUMMAKMGA") || candTxt.Contains("SUMMAEEKKMGA") || candTxt.Contains("KOKKUKMGA") || candTxt.Contains("KOKKUEEKKMGA"))
			{
				oCandidate.Weight += 0.5;
			}

			// The same label lists checked on the word above, without the two-word variants of
			// KOKKU.
			if (hasWordAbove1)
			{
				if (cc.WordAboveCandidate1.Matches("SUMASUPVM", "ISVISO", "VISO", "VISOMOKETI", "GALUTINESUMA", "SUMAAPMOKEJIMUI", "APMOKEJIMUI", "BENDRASUMA", "PAVISAM"))
				{
					oCandidate.Weight += 0.5;					
				}
				else if (cc.WordAboveCandidate1.Matches("SUMA"))
				{
					if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("PVM", "PVN"))
					{
						oCandidate.Weight = 0.1;
					}
					else if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("MOKEJIMO", "BENDRA"))
					{
						oCandidate.Weight += 0.6;
					}
				}
				else if (cc.WordAboveCandidate1.Matches("KOPAMAKSAJAMASUMMA", "KOPA", "KOPEJASUMMA", "IESKAITOTPVN", "IESKPVN", "REKINSKOPA", "MAKSAJAMS", "LUDZUSAMAKSAT", "KOPAMAKSAJAMS"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordAboveCandidate1.Matches("TASUDA"))
				{ //ESTONIA
					oCandidate.Weight += 0.7;
				}
			}
		}

		/// <summary>
		/// Scores Finnish, Swedish, Danish and Norwegian labels before and above the candidate, and
		/// rejects due dates, discounts and fees.
		/// </summary>
		private void CheckNordics(ICandidate oCandidate, IWorkdoc pworkdoc, CandidateContext cc)
		{
			if (oCandidate.Weight == 0.1) { return; }

			bool hasWordBefore1 = cc.WordBeforeCandidate1 != null;
			bool hasWordBefore2 = cc.WordBeforeCandidate2 != null;
			bool hasWordAbove1 = cc.WordAboveCandidate1 != null;
			if (hasWordBefore1)
			{
				if (cc.WordBeforeCandidate1.Matches("SUMMAERAANTYY", "HYVITYKSENLOPPUSUMMA", "LOPPUSUMMA", "BRUTTOSUMMA", "SISALTAAALVIN", "LASKUNLOPPUSUMMA", "NYTERAANTYY", "OLKAAHYVAJAMAKSAKAA", "KOKONAISSUMMA", "KOKONAISSUMMAERAANTYY", "ERAANTYVASUMMA", "MAKSETTAVA", "MAKSETTAVAA"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordBeforeCandidate1.Matches("YHTEENSA"))
				{//FINLAND
					oCandidate.Weight += 0.2;
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("LASKU", "MAKSETTAVAA"))
					{
						oCandidate.Weight += 0.3;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("SUMMA"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("LASKUN"))
					{
						oCandidate.Weight += 0.5;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("ALV"))
				{
					// ALV on its own, or after any word but SIS, marks a tax amount and rejects
					// the candidate. Only SIS ALV, meaning VAT included, gives +0.5.
					if (hasWordBefore2 == false)
						oCandidate.Weight = 0.1;
					else if (cc.WordBeforeCandidate2.Matches("SIS"))
					{
						oCandidate.Weight += 0.5;
					}
					else
						oCandidate.Weight = 0.1;
				}
				else if (cc.WordBeforeCandidate1.Matches("TOTALT"))
				{
					// TOTALT gives +0.5 unless MVA comes before it. That case is rejected as a tax
					// total.
					oCandidate.Weight += 0.5;
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("MVA"))
					{
						oCandidate.Weight = 0.1;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("KATELSALENNUS", "KATEISALENNUS", "PERIMISMAKSU", "LAHTOPVM", "TULOPVM", "ERAPAIVA", "Maksumuistutusmaksu".ToUpper()))
				{
					oCandidate.Weight = 0.1;
				}
				else if (cc.WordBeforeCandidate1.Matches("TOTALTATTBETALA", "ATTBETALA", "OSSTILLHANDA", "TOTALTOYOURDEBET", "ATTBETALAERHALLA", "TOTALT"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordBeforeCandidate1.Matches("ALTDKKINLMOMS", "BETALINGIALT", "FAKTURABELOBIALT", "FAKTURABELOPP", "FAKTURATOTAL", "IALT", "IALTINKLUSIVMOMS", "IALTATBETALE", "IALTINKLMOMS", "IALREUR", "SUMNOK", "FAKTURABELEBIALT", "TOTALTATBETALE", "SKYLDIGTBELOB", "IALTINCLMOMS", "TILBETALING", "FAKTURABELOBINKLMOMS", "SLUTBELP", "FAKTURABELOP", "FAKTURABELP"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordBeforeCandidate1.Matches("ABETALENOK", "ABETALE", "FAKTURASUM", "TOTALDENNEFAKTURA", "FAKTURABELOP", "FAKTBELOP", "FAKTBELP", "FAKTBETEP"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordBeforeCandidate1.Matches("SENAST"))
				{
					oCandidate.Weight = 0.1;
				}
				else if (cc.WordBeforeCandidate1.Matches("BETALE", "BETALA"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("SUM", "ATT", "AT"))
					{
						oCandidate.Weight += 0.8;
					}
					else if (cc.CandidateLineText.Replace(" ", "").Contains("ABETALE"))
					{
						oCandidate.Weight += 0.8;
					}
				}
			}
			// The above-word lists are shorter than the before-word lists. For example, MAKSETTAVA
			// only counts when it is to the left of the candidate.
			if (hasWordAbove1)
			{
				if (cc.WordAboveCandidate1.Matches("SUMMAERAANTYY", "HYVITYKSENLOPPUSUMMA", "LOPPUSUMMA", "BRUTTOSUMMA", "SISALTAAALVIN", "LASKUNLOPPUSUMMA", "NYTERAANTYY", "OLKAAHYVAJAMAKSAKAA", "KOKONAISSUMMA", "KOKONAISSUMMAERAANTYY", "ERAANTYVASUMMA"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordAboveCandidate1.Matches("TOTALTATTBETALA", "ATTBETALA", "OSSTILLHANDA", "TOTALTOYOURDEBET", "ATTBETALAERHALLA", "TOTALT"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordAboveCandidate1.Matches("ALTDKKINLMOMS", "BETALINGIALT", "FAKTURABELOBIALT", "FAKTURABELOPP", "FAKTURATOTAL", "IALT", "IALTINKLUSIVMOMS", "IALTATBETALE", "IALTINKLMOMS", "IALREUR", "SUMNOK", "FAKTURABELEBIALT", "TOTALTATBETALE", "SKYLDIGTBELOB", "IALTINCLMOMS", "TILBETALING", "FAKTURABELOBINKLMOMS"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordAboveCandidate1.Matches("ABETALENOK", "ABETALE", "FAKTURASUM", "TOTALDENNEFAKTURA", "FAKTURABELOP"))
				{
					oCandidate.Weight += 0.5;
				}
			}
		}

		/// <summary>
		/// Scores Hungarian and Slovak total labels, normalizes damaged Hungarian label words and
		/// may set the Currency field to HUF.
		/// </summary>
		private void CheckHunSlov(ICandidate oCandidate, IWorkdoc pworkdoc, CandidateContext cc)
		{
			InvoiceDocument doc = new InvoiceDocument(this.ctx, pworkdoc);
			if (oCandidate.Weight == 0.1) { return; }

			bool hasWordBefore1 = cc.WordBeforeCandidate1 != null;
			bool hasWordBefore2 = cc.WordBeforeCandidate2 != null;
			bool hasWordAbove1 = cc.WordAboveCandidate1 != null;
			bool hasFtBefore = hasWordBefore1 && cc.WordBeforeCandidate1.Text == "FT";
			// A currency word FT just before the amount is skipped, so the label before it is
			// checked instead. The before-word flags are read again after the shift.
			if (hasFtBefore)
			{
				cc.ShiftWordsBefore();
				hasWordBefore1 = cc.WordBeforeCandidate1 != null;
				hasWordBefore2 = cc.WordBeforeCandidate2 != null;
			}
			if (hasWordBefore1)
			{
				// Text-recognition variants that start with V and end in one of these five-letter
				// endings are rewritten to the full label. This sets the Text of the word the
				// context returned, so the Matches call below sees the repaired label.
				if (cc.WordBeforeCandidate1.Text.StartsWith("V") && cc.WordBeforeCandidate1.Text.Right(5) == "ZESEN")
				{
					cc.WordBeforeCandidate1.Text = "VEGOSSZESEN";
				}
				if (cc.WordBeforeCandidate1.Text.StartsWith("V") && cc.WordBeforeCandidate1.Text.Right(5) == "SZEGE")
				{
					cc.WordBeforeCandidate1.Text = "VEGOSSZEGE";
				}
				if (cc.WordBeforeCandidate1.Text.StartsWith("V") && cc.WordBeforeCandidate1.Text.Right(5) == "SSZEG")
				{
					cc.WordBeforeCandidate1.Text = "VEGOSSZEG";
				}
				if (hasWordBefore1)
				{
					if (cc.WordBeforeCandidate1.Matches("VEGOSSZEG", "VEGOSSZEGE", "VEGOSSZESEN", "OSSZESEN", "OSSZEG", "MINDOSSZESEN", "ASZAMLAERTEKEAFAVAL", "SZAMLAERTEKEAFAVAL", "ASZAMLAVEGOSSZEGE", "BRUTTOERTEK", "ERTEKAFAVAL", "VEGSSZESEN", "VGOSSZEG", "FIZETENDO"))
					{
						oCandidate.Weight += 0.5;
						// The bonus grows with the horizontal position on the page. A candidate at
						// three quarters of the width adds 0.525.
						oCandidate.Weight += (oCandidate.Left / (float)pworkdoc.GetImage(oCandidate.PageIndex).Width) * 0.7f;
						// FT before the amount, or FT or HUF after it, sets the Currency field to
						// HUF through a fresh InvoiceDocument.
						if (hasFtBefore == true
								|| cc.WordFollowingCandidate != null && cc.WordFollowingCandidate.Text == "FT"
								|| cc.WordFollowingCandidate != null && cc.WordFollowingCandidate.Text == "HUF")
						{
							GetField(doc, "Currency").AssignText("HUF");
						}
						if (hasWordBefore1 && cc.WordBeforeCandidate1.Matches("FIZETENDO"))
						{
							oCandidate.Weight += 0.3;
						}
						if (oCandidate.PageIndex == 0)
						{
							oCandidate.Weight += 0.3;
						}
						if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("BRUTTO", "BRUTTB"))
						{
							oCandidate.Weight += 0.5;
						}
						// A NETTO, AFA or fee word before the label rejects the candidate, even
						// after the bonuses above.
						if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("NETTO", "AFA", "DIJAK", "NETTB"))
						{
							oCandidate.Weight = 0.1;
						}
					}
					else if (cc.WordBeforeCandidate1.Matches("BAN"))
					{
						if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("VEGOSSZEG"))
						{
							oCandidate.Weight += 0.5;
							oCandidate.Weight += (oCandidate.Left / (float)pworkdoc.GetImage(oCandidate.PageIndex).Width) * 0.7;
						}
					}
					else if (cc.WordBeforeCandidate1.Matches("KOZOTT"))
					{
						oCandidate.Weight = 0.1;
					}
					else if (cc.WordBeforeCandidate1.Matches("CELKOVAFAKTUROVANASUMA", "CELKOVASUMAKUHRADE", "CELKOM", "CELKOMKUHRADE"))
					{ //Slovenske
						oCandidate.Weight += 0.5;
					}
				}
			}

			// Labels above the candidate give a flat +0.5 with no position or currency handling.
			if (hasWordAbove1)
			{
				if (cc.WordAboveCandidate1.Matches("VEGOSSZEG", "VEGOSSZEGE", "VEGOSSZESEN", "OSSZESEN", "OSSZEG", "MINDOSSZESEN", "ASZAMLAERTEKEAFAVAL", "SZAMLAERTEKEAFAVAL", "ASZAMLAVEGOSSZEGE", "BRUTTOERTEK", "ERTEKAFAVAL", "VEGSSZESEN"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordAboveCandidate1.Matches("CELKOVAFAKTUROVANASUMA", "CELKOVASUMAKUHRADE", "CELKOM", "CELKOMKUHRADE")) //Slovenske
				{
					oCandidate.Weight += 0.5;
				}
			}
		}

		/// <summary>
		/// Scores Greek total labels written in Latin letters. Greek VAT rejects the candidate.
		/// </summary>
		private void CheckGreek(ICandidate oCandidate, IWorkdoc pworkdoc, CandidateContext cc)
		{
			if (oCandidate.Weight == 0.1) { return; }

			bool hasWordBefore1 = cc.WordBeforeCandidate1 != null;
			bool hasWordBefore2 = cc.WordBeforeCandidate2 != null;

			if (hasWordBefore1)
			{
				if (cc.WordBeforeCandidate1.Matches("SUNOLO","EYNOAO")) //"TOTAL" in Greek
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("EENIKO", "TELIKO"))
					{
						oCandidate.Weight += 0.5;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("PLEROTEO"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordBeforeCandidate1.Matches("AXIA")) // "VALUE"
				{
					oCandidate.Weight += 0.2;
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("TELIKE", "APOSTOLEA"))
					{
						oCandidate.Weight += 0.5;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("FPA")) //Greek VAT
				{
					oCandidate.Weight = 0.1;
				}
				else if (cc.WordBeforeCandidate1.Matches("POSO"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("PLEROTEO"))
					{
						oCandidate.Weight += 0.5;
					}
				}
			}
		}

		/// <summary>
		/// Scores Turkish grand-total labels. A VAT word before TOPLAM rejects the candidate.
		/// </summary>
		private void CheckTurkish(ICandidate oCandidate, IWorkdoc pworkdoc, CandidateContext cc)
		{
			if (oCandidate.Weight == 0.1) { return; }

			bool hasWordBefore1 = cc.WordBeforeCandidate1 != null;
			bool hasWordBefore2 = cc.WordBeforeCandidate2 != null;
			if (hasWordBefore1)
			{
				if (cc.WordBeforeCandidate1.Matches("TOPLAM", "TOPLUM", "TOPLAMI", "TUTARI", "SONUCU", "TPLAM"))
				{
					// A GENEL TOPLAM on the line adds +0.5, which can stack with the second-word
					// bonus below for +1.0.
					if (StringUtils.FormatTextToAZ09(cc.CandidateLineText, null).Contains("GTOPLAM") || StringUtils.FormatTextToAZ09(cc.CandidateLineText, null).Contains("GTOPLUM")) //GENEL TOPLAM
					{
						oCandidate.Weight += 0.5;
					}
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("GENEL", "FATURA"))
					{
						oCandidate.Weight += 0.5;
					}
					else if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("KDV"))
					{
						oCandidate.Weight = 0.1;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("GENELTOPLAM", "GTOPLAM", "YEKUN"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordBeforeCandidate1.Matches("TUTAR"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("TOPLAM"))
					{
						oCandidate.Weight += 0.5;
					}
				}
			}
		}

		/// <summary>
		/// Scores Russian and Bulgarian labels written in Latin letters, boosting total labels and
		/// rejecting tax and written-out labels.
		/// </summary>
		private void CheckRussian(ICandidate oCandidate, IWorkdoc pworkdoc, CandidateContext cc)
		{
			if (oCandidate.Weight == 0.1) { return; }

			bool hasWordBefore1 = cc.WordBeforeCandidate1 != null;
			bool hasWordBefore2 = cc.WordBeforeCandidate2 != null;
			bool hasWordBefore3 = cc.WordBeforeCandidate3 != null;
			if (hasWordBefore1)
			{
				if (cc.WordBeforeCandidate1.Matches("OPLATE"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("VSEGO")) // Russia
					{
						oCandidate.Weight += 0.3;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("VALUTE"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("ITOGO"))
					{
						oCandidate.Weight += 0.8;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("ITOGO")) //Russia
				{
					oCandidate.Weight += 0.2;
				}
				else if (cc.WordBeforeCandidate1.Matches("OBSO"))
				{
					oCandidate.Weight += 0.25;
				}
				else if (cc.WordBeforeCandidate1.Matches("DDS"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("VKL"))
					{
						oCandidate.Weight += 0.8;
					}
					else if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("", "STAVKA"))
					{ //exclude tax amounts
						oCandidate.Weight = 0.1;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("PLASANE"))
				{
					oCandidate.Weight += 0.3;
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("ZA"))
					{
						if (hasWordBefore3 && cc.WordBeforeCandidate3.Matches("SUMA"))
						{
							oCandidate.Weight += 0.5;
						}
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("SEDEMLV", "SEDEM", "DVA", "PECATI"))
				{
					oCandidate.Weight = 0.1;
				}
				else if (cc.WordBeforeCandidate1.Matches("NDS"))
				{ //Russia
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("CISLE", ""))
					{
						oCandidate.Weight = 0.1;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("PL"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("ZA") && cc.CandidateLineText.ToUpper().Replace(" ", "").Contains("SUMA"))
					{
						oCandidate.Weight += 0.8;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("FAKTURATA"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("NA"))
					{
						if (hasWordBefore3 && cc.WordBeforeCandidate3.Matches("STOJNOST"))
						{
							oCandidate.Weight += 0.8;
						}
					}
				}
			}
		}

		/// <summary>
		/// Scores Chinese, Japanese and Korean labels, using words before and up to three words
		/// above the candidate. The isChinese flag limits one boost.
		/// </summary>
		private void CheckCJKT(ICandidate oCandidate, IWorkdoc pworkdoc, CandidateContext cc, bool isChinese)
		{
			InvoiceDocument doc = new InvoiceDocument(this.ctx, pworkdoc);

			if (oCandidate.Weight == 0.1) { return; }

			bool hasWordBefore1 = cc.WordBeforeCandidate1 != null;
			bool hasWordBefore2 = cc.WordBeforeCandidate2 != null;
			bool hasWordBefore3 = cc.WordBeforeCandidate3 != null;
			bool hasWordBefore4 = cc.WordBeforeCandidate4 != null;
			bool hasWordAbove1 = cc.WordAboveCandidate1 != null;
			bool hasWordAbove2 = cc.WordAboveCandidate2 != null;
			bool hasWordAbove3 = cc.WordAboveCandidate3 != null;

			if (hasWordBefore1)
			{
				if (cc.WordBeforeCandidate1.Matches("LLLLXXXXEEEEBBBB"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("LLLLWWWWIIIIBBBB")) //China
					{
						if (isChinese)
							oCandidate.Weight += 0.8;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("RRRRUUUUFFFFCCCC"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("TTTTFFFFDDDDCCCC"))
					{
						if (hasWordBefore3 && cc.WordBeforeCandidate3.Matches("LLLLXXXXEEEEBBBB"))
						{
							oCandidate.Weight += 0.5;
						}
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("YYYYKKKKMMMMBBBB"))
				{
					oCandidate.Weight += 0.5;
				}
				else if (cc.WordBeforeCandidate1.Matches("CCCCHHHHAAAACCCC"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("KKKKVVVVFFFFBBBB"))
					{
						oCandidate.Weight += 0.5;
						//prefer the right part of the page
						if (oCandidate.Left > (pworkdoc.GetImage(oCandidate.PageIndex).Width * 0.75))
						{
							oCandidate.Weight += 0.3;
						}

						if (hasWordBefore3 && cc.WordBeforeCandidate3.Matches("PPPPRRRRFFFFCCCC"))
						{
							if (hasWordBefore4 && cc.WordBeforeCandidate4.Matches("TTTTFFFFDDDDCCCC"))
							{
								// If the tax field holds a positive amount that is 5% of this
								// candidate within 0.01, the candidate is rejected. For tax 50 and
								// candidate 1000, 50/1000 × 100 = 5.
								IFieldAccessor taxField = GetField(doc, FieldNames.AmountTax);
								if (taxField != null && !string.IsNullOrEmpty(taxField.Text))
								{
									ICAL.Framework.Util.Numbers.Amount taxAmount = ICAL.Framework.Util.AmountUtils.Parse(taxField.Text, true, pworkdoc.Id);
									if (taxAmount.ValueOrZero > 0)
									{
										ICAL.Framework.Util.Numbers.Amount candidateAmount = ICAL.Framework.Util.AmountUtils.Parse(oCandidate.Text, true, pworkdoc.Id);
										if (candidateAmount.ValueOrZero > 0 && Math.Abs(taxAmount.Value/candidateAmount.Value * 100 - 5) <= 0.01)
										{
											oCandidate.Weight = 0.1;
										}
									}
								}
							}
						}
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("NNNNGGGGBBBBCCCC"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("GGGGSSSSIIIIBBBB"))
					{
						if (hasWordBefore3 && cc.WordBeforeCandidate3.Matches("YYYYZZZZOOOOBBBB"))
						{
							oCandidate.Weight += 0.7;
						}
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("TTTTQQQQFFFFCCCC"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("YYYYZZZZOOOOBBBB"))
					{
						oCandidate.Weight += 0.7;
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("PPPPRRRRFFFFCCCC"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("UUUUFFFFUUUUBBBB"))
					{
						oCandidate.Weight = 0.1;
					}
					else if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("TTTTQQQQVVVVBBBB"))
					{
						oCandidate.Weight += 0.7;
					}
					else if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("YYYYZZZZOOOOBBBB"))
					{
						oCandidate.Weight += 0.5;
						if (hasWordBefore3 && cc.WordBeforeCandidate3.Matches("PPPPOOOOAAAACCCC"))
						{
							oCandidate.Weight += 0.2;
						}
					}
					else if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("TTTTFFFFDDDDCCCC"))
					{
						if (hasWordBefore3 && cc.WordBeforeCandidate3.Matches("YYYYZZZZOOOOBBBB", "ZZZZUUUUVVVVBBBB"))
						{
							oCandidate.Weight += 0.8;
						}
						else if (hasWordBefore3 && cc.WordBeforeCandidate3.Matches("CCCCHHHHAAAACCCC"))
						{
							if (hasWordBefore4 && cc.WordBeforeCandidate4.Matches("KKKKVVVVFFFFBBBB"))
							{
								oCandidate.Weight += 0.7;
							}
						}
						else if (hasWordBefore3 && cc.WordBeforeCandidate3.Matches(""))
						{
							oCandidate.Weight += 0.5;
						}
					}
				}
				else if (cc.WordBeforeCandidate1.Matches("LLLLSSSSCCCCCCCC", "OOOOUUUUMMMMBBBB", "WWWWOOOOCCCCCCCC", "ZZZZVVVVJJJJBBBB"))
				{
					oCandidate.Weight = 0.1;
				}
				else if (cc.WordBeforeCandidate1.Matches("DDDDPPPPSSSSDDDD"))
				{
					// Only on document classes whose name lacks _CN, and only when the candidate
					// starts within 200 units of the label's right edge.
					if (pworkdoc.DocClassName.IndexOf("_CN") < 0 && Math.Abs(oCandidate.Left - (cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width)) <= 200)
						oCandidate.Weight = 0.1;
				}
				else if (cc.WordBeforeCandidate1.Matches("UUUUFFFFUUUUBBBB"))
				{
					if (pworkdoc.DocClassName.IndexOf("_CN") < 0)
						oCandidate.Weight = 0.1;
				}
				else if (cc.WordBeforeCandidate1.Matches("VVVVWWWWAAAACCCC"))
				{
					if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("KKKKVVVVFFFFBBBB"))
					{
						if (hasWordBefore3 && cc.WordBeforeCandidate3.Matches("LLLLXXXXEEEEBBBB"))
						{
							oCandidate.Weight += 0.8;
						}
						else if (pworkdoc.Text.Contains("hhhhttttffffbbbbkkkkzzzzttttbbbb") && pworkdoc.DocClassName.IndexOf("_CN") < 0)
						{
							oCandidate.Weight += 0.5;
						}
					}
				}
			}

			if (hasWordAbove1 && cc.WordAboveCandidate1.Matches("PPPPFFFFKKKKBBBB"))
			{
				if (hasWordAbove2 && cc.WordAboveCandidate2.Matches("PPPPOOOOAAAACCCC"))
				{
					oCandidate.Weight += 0.7;
				}
			}

			if (hasWordBefore1 && cc.WordBeforeCandidate1.Matches("RWMEPUNECHN"))
			{
				oCandidate.Weight += 0.5;
			}

			// cc2 is a context built around a label found above the candidate, used to check the
			// words before that label.
			CandidateContext cc2 = null;
			// A matching word in any of the first three positions above gives +0.7.
			if (hasWordAbove1 && cc.WordAboveCandidate1.Text == "OOOOXXXXNNNNCCCC"
				|| hasWordAbove2 && cc.WordAboveCandidate2.Text == "OOOOXXXXNNNNCCCC"
				|| hasWordAbove3 && cc.WordAboveCandidate3.Text == "OOOOXXXXNNNNCCCC")
				oCandidate.Weight += 0.7;

			// Only the nearest of the three above-words that matches is used to build the second
			// context.
			if (hasWordAbove1 && cc.WordAboveCandidate1.Text == "PPPPRRRRFFFFCCCC")
			{
				cc2 = new CandidateContext(this.ctx, cc.WordAboveCandidate1, pworkdoc);
			}
				
			else if (hasWordAbove2 && cc.WordAboveCandidate2.Text == "PPPPRRRRFFFFCCCC")
			{
				cc2 = new CandidateContext(this.ctx, cc.WordAboveCandidate2, pworkdoc);
			}
			else if (hasWordAbove3 && cc.WordAboveCandidate3.Text == "PPPPRRRRFFFFCCCC")
			{
				cc2 = new CandidateContext(this.ctx, cc.WordAboveCandidate3, pworkdoc);
			}
			if (cc2 != null)
			{
				if (
					(cc2.WordBeforeCandidate1 != null && cc2.WordBeforeCandidate1.Text == "TTTTFFFFDDDDCCCC" &&
						cc2.WordBeforeCandidate2 != null && cc2.WordBeforeCandidate2.Text == "YYYYZZZZOOOOBBBB") ||
					(cc2.WordBeforeCandidate1 != null && cc2.WordBeforeCandidate1.Text == "YYYYZZZZOOOOBBBB" &&
						cc2.WordBeforeCandidate2 != null && cc2.WordBeforeCandidate2.Text == "PPPPOOOOAAAACCCC"))
				{
					oCandidate.Weight += 0.7;
				}
			}

			if (hasWordBefore1 && cc.WordBeforeCandidate1.Matches("BBBBUUUUXXXXCCCC"))
			{
				if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("OOOOHHHHXXXXCCCC"))
				{
					oCandidate.Weight += 0.7;
					// Within this label pair, text starting with W gets a further +0.5.
					if (oCandidate.Text.StartsWith("W"))
					{
						oCandidate.Weight += 0.5;
					}
				}
			}
			else if (hasWordBefore1 && cc.WordBeforeCandidate1.Matches("LLLLTTTTWWWWCCCC"))
			{
				if (hasWordBefore2 && cc.WordBeforeCandidate2.Matches("OOOOXXXXNNNNCCCC", "PPPPRRRRZZZZCCCC"))
				{
					oCandidate.Weight += 0.7;
				}
			}
			else if (hasWordBefore1 && cc.WordBeforeCandidate1.Matches("NNNNQQQQSSSSCCCC", "GGGGDDDDDDDDDDDD"))
			{
				oCandidate.Weight = 0.1;
			}
			else if (hasWordBefore1 && cc.WordBeforeCandidate1.Matches("CCCCLLLLNNNNCCCC"))
			{
				oCandidate.Weight += 0.2;
			}

			// A full phrase across the space-free line gives +0.5 on top of any word-level bonus
			// above.
			if (cc.CandidateLineText.Replace(" ", "").ToUpper().Contains("PPPPOOOOAAAACCCCYYYYZZZZOOOOBBBBTTTTFFFFDDDDCCCCPPPPRRRRFFFFCCCCAAAAPPPPFFFFBBBB"))
			{
				oCandidate.Weight += 0.5;
			}
		}

		#endregion Private Methods
	}
}
