/*
 * Scores invoice candidates as delivery dates after field evaluation. PostEvaluate walks the
 * candidate list and completes seven-character month-and-year texts to a full date. It then checks
 * a cleaned working copy with DateUtils: texts that fail get weight 0.1, and real dates go on to
 * CheckDeliveryDate. That method reads the words before, after and above each candidate through
 * CandidateContext, adds fixed bonuses for delivery, service and period labels in several
 * languages, and flags shipping labels. It then strips lead-in words from the candidate's text and
 * applies the ship-date and delivery-note rules; AdjustWeights runs once over the whole list at
 * the end.
 */
using System.Text.RegularExpressions;
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using ICAL.Invoices.Util.FieldAccess;

namespace ICAL.Invoices.Event.Field.Generic
{
    /// <summary>
    /// Hooks into the field post-evaluation step through IFieldPostEvaluateEventHandler; the
    /// project context passed to the constructor is held by the base class and reached in this
    /// class as ctx.
    /// </summary>
    public class DeliveryDatePostEvaluate : FieldPostEvaluateEventHandler,
        IFieldPostEvaluateEventHandler
    {
        /// <summary>
        /// Matches two digits, a separator and four digits, as in 03/2024; group 1 is the month,
        /// group 2 the separator and group 3 the year, and the separator is reused for the inserted
        /// day. Inside the brackets ,-/ is a range, so a comma, hyphen, period or slash all count
        /// as separators.
        /// </summary>
        private readonly Regex monthYear = new Regex(@"(\d{2})([,-/])(\d{4})");
        /// <summary>
        /// Same parts in the other order for year-first texts such as 2024-03: group 1 is the year,
        /// group 2 the separator and group 3 the month.
        /// </summary>
        private readonly Regex yearMonth = new Regex(@"(\d{4})([,-/])(\d{2})");

        public DeliveryDatePostEvaluate(ProjectContext ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// Scores every candidate in place and returns nothing: the list keeps its order and count,
        /// and only candidate texts and weights change. Each candidate is handled on its own, and
        /// the neighbour-based scoring in CheckDeliveryDate runs only for texts that DateUtils
        /// accepts as dates.
        /// </summary>
        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // The DeliveryNote field is read once, before the loop, and reused for every
            // candidate's position check at the end of CheckDeliveryDate; it may be null, which
            // that check guards against.
            var deliveryNote = GetField(new InvoiceDocument(ctx, workdoc), "DeliveryNote");
            // Years come from the local clock, so a month-and-year text is completed only when its
            // year is this year or last year; in January 2025, 12/2024 still qualifies but 12/2023
            // does not.
            var year = System.DateTime.Now.Year;
            var prevYear = year - 1;

            // A separate InvoiceDocument wrapper over the same workdoc is handed to
            // CheckForLongDate for every candidate.
            var document = new InvoiceDocument(ctx, workdoc);

            for (int i = 0; i < candidateList.Count; i++)
            {
                var candidate = candidateList[i];

                // CheckForLongDate runs before candidate.Text is read, so whatever it leaves in
                // the candidate is what the date handling below sees.
                CheckForLongDate(document, candidate);

                // candidateText is a working copy used only to decide whether the candidate is a
                // date. The clean-up below changes the copy but not the candidate; the candidate's
                // own text is edited only by Insert here and by Remove in CheckDeliveryDate.
                string candidateText = candidate.Text;
                // Two digits, a separator and four digits make exactly seven characters, so when
                // one of the unanchored patterns matches here, the match spans the whole text.
                if (candidateText.Length == 7)
                {
                    var match = monthYear.Match(candidateText);
                    if (match.Success)
                    {
                        int month = int.Parse(match.Groups[1].Value);
                        string sign = match.Groups[2].Value;
                        int inputYear = int.Parse(match.Groups[3].Value);
                        // Months 13 and above are rejected. Example: with the current year 2024,
                        // 03/2024 becomes 01/03/2024, both in the working copy and in the
                        // candidate through Insert at position 0, and the matched separator is
                        // reused for the new day.
                        if (month < 13 && (inputYear == year || inputYear == prevYear))
                        {
                            candidateText = @"01" + sign + candidateText;
                            candidate.Insert(0, @"01" + sign);
                        }
                    }
                    else
                    {
                        match = yearMonth.Match(candidateText);
                        if (match.Success)
                        {
                            int month = int.Parse(match.Groups[3].Value);
                            string sign = match.Groups[2].Value;
                            int inputYear = int.Parse(match.Groups[1].Value);
                            if ((month < 13))
                            {
                                // Example: in 2024, 2024-03 gets -01 appended, giving 2024-03-01;
                                // the day goes after the candidate's current last character.
                                if ((inputYear == year || inputYear == prevYear))
                                {
                                    candidateText = candidateText + sign + @"01";
                                    candidate.Insert(candidate.Text.Length, sign + @"01");
                                }
                            }
                        }
                    }
                }

                // StringUtils.RemoveLeading is given the uppercased copy and a list of lead-in
                // words such as VOM, BIS, AM and MONAT before the date test. The candidate itself
                // keeps these words until the end of CheckDeliveryDate, so the prefix tests there
                // can still see them.
                candidateText = StringUtils.RemoveLeading(candidateText.ToUpper(), true,
                    new[] { "VOM", "BIS", "AM", "MONAT", "ERFOLGTEAM", "ERFOLGTAM", "FUR", "FÜR" });

                // A single trailing hyphen or comma is dropped from the copy, but only when it has
                // more than two characters; for example 01.03.2024- is tested as 01.03.2024.
                if (candidateText.Length > 2 && "-,".Contains(StringUtils.Right(candidateText, 1)))
                {
                    candidateText = StringUtils.Left(candidateText, candidateText.Length - 1);
                }

                // A new DateUtils is built for each candidate from ctx.Settings. FormatDate
                // rewrites the copy using the SE format key and the verifier flag, and IsDate then
                // judges the rewritten text, not the raw one.
                var dateUtils = new DateUtils(ctx.Settings);
                candidateText = dateUtils.FormatDate(candidateText, "SE", ctx.ProjectData.IsVerifier);

                // A text that fails the date test gets weight 0.1 and skips all context scoring,
                // so no label bonus can raise it; the ship-date and delivery-note rules are
                // skipped as well.
                if (!dateUtils.IsDate(candidateText, false, true))
                {
                    candidate.Weight = 0.1;
                }
                else
                {
                    // The working copy is discarded here; CheckDeliveryDate reads and edits
                    // candidate.Text directly.
                    CheckDeliveryDate(workdoc, candidate, deliveryNote);
                }
            }

            // Runs once, after every candidate has been scored, so it sees the final weights of
            // the whole list; the three numbers are passed to the base class as given.
            AdjustWeights(candidateList, 0.7, 0.8, 0.1);
        }

        /// <summary>
        /// Adds bonuses to candidate.Weight from neighbouring labels, cleans the candidate's own
        /// text and applies overrides, in a fixed order: words before the candidate, words above
        /// it, text clean-up, then the ship-date and delivery-note rules. Bonuses from the before
        /// and above stages add up. For example, LIEFERDATUM before and LIEFERDATUM above each give
        /// +0.7, 1.4 more than the incoming weight. A weight set to 0.1 marks a rejected candidate.
        /// </summary>
        private void CheckDeliveryDate(IWorkdoc workdoc, ICandidate candidate, IFieldAccessor deliveryNote)
        {
            var candidateContext = new CandidateContext(ctx, candidate, workdoc);
            // Set by shipping or dispatch labels in either stage but acted on only at the end,
            // where it can cancel every bonus.
            bool shipDateReferenced = false;

            // AdjustForDate is called before any neighbour word is read, so every lookup below
            // uses the adjusted context.
            candidateContext.AdjustForDate();

            // When the nearest word before is EINTREFFEND, ShiftWordsBefore is called first; the
            // presence flags below are taken after that call, so they describe the shifted words.
            if (candidateContext.WordBeforeCandidate1 != null && candidateContext.WordBeforeCandidate1.Text == "EINTREFFEND")
                candidateContext.ShiftWordsBefore();

            // These flags are read once, and they guard each later read of a neighbour's Text,
            // since a missing neighbour is null; the second and third words are read only after
            // their flag is tested.
            bool word1BeforeResult = candidateContext.WordBeforeCandidate1 != null;
            bool word2BeforeResult = candidateContext.WordBeforeCandidate2 != null;
            bool word3BeforeResult = candidateContext.WordBeforeCandidate3 != null;
            bool word1FollowingResult = candidateContext.WordFollowingCandidate != null;
            bool word1AboveResult = candidateContext.WordAboveCandidate1 != null;
            bool word2AboveResult = candidateContext.WordAboveCandidate2 != null;
            bool word3AboveResult = candidateContext.WordAboveCandidate3 != null;


            // The before-word chain is an else-if ladder. The first matching pattern decides, and
            // later patterns are never tried, even if they would give a larger bonus. Most
            // branches key on WordBeforeCandidate1, the label nearest the date, and some refine it
            // with the second and third words.
            if (word1BeforeResult)
            {
                // An order-date or net label rejects the date: the weight is set to 0.1 rather
                // than added to.
                if (candidateContext.WordBeforeCandidate1.Matches("BESTELLDATUM", "NETTO"))
                {
                    candidate.Weight = 0.1;

                }
                else if (candidateContext.WordBeforeCandidate1.Text == "AM" && word2BeforeResult)
                {
                    // After AM, the word before it tells what happened on the date: delivery and
                    // service verbs add 0.7, BESTELLT rejects with 0.1, and an unknown word falls
                    // back to keywords in the candidate's line.
                    if (candidateContext.WordBeforeCandidate2.Matches("AUSLIEFERUNG", "LIEFERTERMINE"))
                    {
                        candidate.Weight += 0.7;
                        shipDateReferenced = true;
                    }
                    else if (candidateContext.WordBeforeCandidate2.Text == "BESTELLT")
                    {
                        candidate.Weight = 0.1;
                    }
                    else if (candidateContext.WordBeforeCandidate2.Matches("GELIEFERT", "BELIEFERT", "LIEFERUNG", "LEISTUNG", "AUSGEFUEHRT", "AUSGEFUHRT", "SPEDITION", "GELEISTET"))
                    {
                        candidate.Weight += 0.7;
                    }
                    else if (candidateContext.WordBeforeCandidate2.Text == "VERSAND")
                    {
                        candidate.Weight += 0.7;
                        // VERSAND adds 0.7 either way, but it sets the ship flag only when the
                        // third word is missing or is not LIEFERUNG.
                        if (!word3BeforeResult || candidateContext.WordBeforeCandidate3.Text != "LIEFERUNG")
                            shipDateReferenced = true;
                    }
                    else if (candidateContext.WordBeforeCandidate2.Text == "ERFOLGTE")
                    {
                        // ERFOLGTE needs LIEFERUNG as the third word for the full 0.7; otherwise a
                        // LIEFER substring anywhere in the uppercased line gives 0.5.
                        if (word3BeforeResult && candidateContext.WordBeforeCandidate3.Text == "LIEFERUNG")
                            candidate.Weight += 0.7;
                        else if (candidateContext.CandidateLineText.ToUpper().Contains("LIEFER"))
                            candidate.Weight += 0.5;
                    }
                    else
                    {
                        // The line text is uppercased once, and all eight keyword tests run
                        // against that copy.
                        var text = candidateContext.CandidateLineText.ToUpper();
                        if (text.Contains("LIEFER") || text.Contains("EINSATZ") ||
                            text.Contains("WARTUNG") || text.Contains("TRAINING") || text.Contains("SPEDITION")
                            || text.Contains("SEMINAR") || text.Contains("MEETING") || text.Contains("SERVICE"))
                        {
                            candidate.Weight += 0.5;
                        }
                    }

                    // This following-word bonus sits outside the inner ladder, so it is added on
                    // top of whatever the second word gave, including after BESTELLT has set 0.1.
                    if (word1FollowingResult && candidateContext.WordFollowingCandidate.Matches("GELIEFERT", "ABGESCHLOSSEN", "FERTIG", "ERBRACHT", "VORGELEGT"))
                        candidate.Weight += 0.5;

                }
                else if (word2BeforeResult &&
                                candidateContext.WordBeforeCandidate1.Matches("DATE", "PVM", "DATO", "DATUM", "DATA", "DAT"))
                {
                    // Here the nearest word is a generic date word, so the qualifier before it
                    // decides: delivery and service qualifiers add 0.7, shipping ones add 0.6 and
                    // set the ship flag.
                    if (candidateContext.WordBeforeCandidate2.Matches("DELIVERY", "DELIVERED", "DEL", "TOIM", "LEV", "SERVICE", "LIEF", "LS", "LIEFER", "LFR", "LEISTUNGS", "LST", "SUPPLY", "LIEFERSCH", "COMPLETION", "JOB", "BEGIN"))
                    {
                        candidate.Weight += 0.7;
                    }
                    else if (candidateContext.WordBeforeCandidate2.Matches("SHIP", "SHIPPING", "DESPATCH", "DISPATCH", "SHIPMENT"))
                    {
                        candidate.Weight += 0.6;
                        shipDateReferenced = true;
                    }
                    else if (candidateContext.WordBeforeCandidate2.Text == "FAHRZEUG")
                    {
                        candidate.Weight += 0.5;
                    }
                    else if (word3BeforeResult && candidateContext.WordBeforeCandidate2.Text == "DATE" && candidateContext.WordBeforeCandidate3.Text == "DELIVERY")
                    {
                        candidate.Weight += 0.7;
                    }
                    else if (word3BeforeResult && candidateContext.WordBeforeCandidate2.Text == "NR" && candidateContext.WordBeforeCandidate3.Text == "SENDUNG")
                    {
                        candidate.Weight += 0.6;
                    }
                    else
                    {
                        // With no known qualifier, a second context is built around the date label
                        // to look above it. A LIEFERSCHEIN heading counts when the label's left
                        // edge is within 5 units of the heading's and the label's top is within 40
                        // units of the heading's bottom (Top plus Height). Example: heading Top
                        // 100, Height 20, label Top 150 gives 30, which qualifies.
                        var candidateContext2 = new CandidateContext(ctx, candidateContext.WordBeforeCandidate1, workdoc);
                        var wordAbove = candidateContext2.WordAboveCandidate1;
                        if (wordAbove != null && wordAbove.Text == "LIEFERSCHEIN" && System.Math.Abs(candidateContext.WordBeforeCandidate1.Left - wordAbove.Left) < 5 && System.Math.Abs(candidateContext.WordBeforeCandidate1.Top - (wordAbove.Top + wordAbove.Height)) <= 40)
                            candidate.Weight += 0.6;
                    }
                }
                else if (word2BeforeResult && candidateContext.WordBeforeCandidate1.Text == "ENDE" && candidateContext.WordBeforeCandidate2.Text == "EINSATZ")
                {
                    candidate.Weight += 0.6;
                }
                else if (word2BeforeResult && word3BeforeResult && candidateContext.WordBeforeCandidate1.Text == "WERK" && candidateContext.WordBeforeCandidate2.Text == "AB" && candidateContext.WordBeforeCandidate3.Text == "LIEFERDATUM")
                {
                    candidate.Weight += 0.7;
                }
                else if (word2BeforeResult && word3BeforeResult && candidateContext.WordBeforeCandidate1.Text == "SUPPLY" && candidateContext.WordBeforeCandidate2.Text == "OF" && candidateContext.WordBeforeCandidate3.Matches("DATE", "TIME"))
                {
                    candidate.Weight += 0.7;
                }
                else if (word2BeforeResult && candidateContext.WordBeforeCandidate1.Text == "ZUM" && candidateContext.WordBeforeCandidate2.Matches("LIEFERTERMINE", "LIEFERUNG"))
                {
                    candidate.Weight += 0.7;
                }
                else if (candidateContext.WordBeforeCandidate1.Text == "RECHNUNG" && StringUtils.Left(candidate.Text, 3).ToUpper() == "FUR")
                {
                    // RECHNUNG counts only when the candidate's own text still starts with FUR;
                    // the lead-in is still present because candidate.Text loses such words only
                    // near the end of this method.
                    candidate.Weight += 0.5;
                }
                else if (word2BeforeResult && candidateContext.WordBeforeCandidate1.Matches("FECHA", "FCH", "FEC") && candidateContext.WordBeforeCandidate2.Text == "ALBARAN")
                {
                    candidate.Weight += 0.7;
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("ABREISE", "ABREISEDATUM"))
                {
                    candidate.Weight += 0.7;
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("REISETERMIN", "ETA"))
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("SHIPPED", "SHIPPING", "SHIPMENT", "EXP", "EXPEDITION"))
                {
                    shipDateReferenced = true;
                    candidate.Weight += 0.5;
                    // && binds tighter than ||, so the extra 0.1 comes either from DATE as the
                    // second word or from OF then DATE as the second and third words.
                    if (word2BeforeResult && candidateContext.WordBeforeCandidate2.Text == "DATE" || (word2BeforeResult && word3BeforeResult && candidateContext.WordBeforeCandidate2.Text == "OF" && candidateContext.WordBeforeCandidate3.Text == "DATE"))
                    {
                        candidate.Weight += 0.1;
                    }
                }
                else if (word2BeforeResult && candidateContext.WordBeforeCandidate1.Matches("FROM", "INICIO") && candidateContext.WordBeforeCandidate2.Matches("PERIOD", "SERVICO", "SERVIGO"))
                {
                    candidate.Weight += 0.6;
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("DELIVERED", "DOSTAWY", "DELIVERY", "LIEFERUNG", "ALBARAN", "GELIEFERT", "GELEISTERT", "GELEISTETAM", "GELIEFERTAM", "DELIV"))

                {
                    candidate.Weight += 0.6;
                    // A candidate text that still starts with VOM gets another 0.1, and a DATE or
                    // DATA second word adds a further 0.1.
                    if (StringUtils.Left(candidate.Text, 3).ToUpper() == "VOM")
                        candidate.Weight += 0.1;

                    if (word2BeforeResult && candidateContext.WordBeforeCandidate2.Matches("DATE", "DATA"))
                        candidate.Weight += 0.1;
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("TOIMITUSPVM", "LIEFERDATUM", "TOIMPVM", "TOIMITUSPAIVA", "AVSDATO", "LEVDATO",
                    "LEVERANSDATUM", "LEVERINGSDATO", "SERVICEDATO", "TOIMPV", "IDOPONTJA", "HATARIDO",
                    "LEVERINGSDAT", "LIEFERUNGVOM", "LEVERDATUM", "LIEFERTERMIN", "TOIMITUSAIKA",
                    "TOIMITUSPAIVAMAARA", "LIEFERSCHEINDATUM", "LIEFERTAG", "LIEFERMONAT", "LIEFERNDATUM",
                    "ANLIEFERTERMIN", "LIEFERGVOM", "GELIEFERTAM", "LDATUM", "LIEFDATUM", "LIEFERZEIT"))
                {
                    candidate.Weight += 0.7;
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("UEFERDATUM", "LIEFERDATURN"))
                {
                    // These two spellings get the same 0.7 as LIEFERDATUM in the branch above.
                    candidate.Weight += 0.7;
                }
                else if (candidateContext.WordBeforeCandidate1.Text == "ABHOLUNG")
                {
                    candidate.Weight += 0.6;
                }
                else if (word2BeforeResult && candidateContext.WordBeforeCandidate1.Text == "DEL" && candidateContext.WordBeforeCandidate2.Matches("BOLLA", "DDT"))
                {
                    candidate.Weight += 0.7;
                }
                else if (word2BeforeResult && candidateContext.WordBeforeCandidate1.Matches("ON", "DU", "VOM"))
                {
                    // After ON, DU or VOM, the word before them names what the date belongs to. A
                    // delivery-note number is recognised as NR preceded by a note type, and with
                    // no known word, the candidate's line is searched for service and delivery
                    // keywords.
                    if (candidateContext.WordBeforeCandidate2.Matches("DELIVERY", "LIVRAISON", "LIEFERUNG", "LIEFSCHEINNR", "LEISTUNG", "LIEFERSCHEIN", "LIEFERZEITPUNKT", "LEISTUNGEN", "LIEFERDATUM", "LIEFERDATURN"))
                    {
                        candidate.Weight += 0.7;
                    }
                    else if (word3BeforeResult && candidateContext.WordBeforeCandidate2.Text == "NO" && candidateContext.WordBeforeCandidate3.Text == "BL")
                    {
                        candidate.Weight += 0.7;
                    }
                    else if (word3BeforeResult && candidateContext.WordBeforeCandidate2.Text == "NR")
                    {
                        if (candidateContext.WordBeforeCandidate3.Matches("LIEFERSCHEIN", "ARBEITSBELEG", "LIEFERUNG", "ARBEITSNACHWEIS"))
                        {
                            candidate.Weight += 0.7;
                        }
                        else if (candidateContext.WordBeforeCandidate3.Text.Contains("MONTAGE"))
                        {
                            candidate.Weight += 0.5;
                        }
                    }

                    else if (candidateContext.WordBeforeCandidate2.Text == "ZEITRAUM")
                    {
                        candidate.Weight += 0.55;
                    }
                    else if (candidateContext.WordBeforeCandidate2.Matches("MIETE", "ABNAHME"))
                    {
                        candidate.Weight += 0.5;
                    }
                    else if (candidateContext.CandidateLineText.Contains("DURCHFUHRUNG") || candidateContext.CandidateLineText.Contains("EINSATZ") ||
                        candidateContext.CandidateLineText.Contains("WARTUNG") || candidateContext.CandidateLineText.Contains("TRAINING") ||
                        candidateContext.CandidateLineText.Contains("SERVICE") || candidateContext.CandidateLineText.Contains("LIEFER") ||
                        candidateContext.CandidateLineText.Contains("MEETING") || candidateContext.CandidateLineText.Contains("SEMINAR")
                        || candidateContext.CandidateLineText.Contains("BERICHT") || candidateContext.CandidateLineText.Contains("DURCHFIIHRUNG"))
                    {
                        candidate.Weight += 0.5;
                    }
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("DISPATCH", "DESPATCH"))
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("VERZENDDATUM", "VERSANDDATUM", "VERSANDTAG", "WARENAUSGANGSDATUM"))
                {
                    candidate.Weight += 0.6;
                    shipDateReferenced = true;
                }
                else if (candidateContext.WordBeforeCandidate1.Text == "VERSAND")
                {
                    candidate.Weight += 0.6;
                    shipDateReferenced = true;
                }
                else if (word2BeforeResult && candidateContext.WordBeforeCandidate1.Text == "RECHNUNGSDATUM" && candidateContext.WordBeforeCandidate2.Text == "LEISTUNGSDATUM")
                {
                    candidate.Weight += 0.5;
                }
                else if (word2BeforeResult && candidateContext.WordBeforeCandidate1.Text == "TERMIN")
                {
                    candidate.Weight += 0.5;
                    if (word2BeforeResult && candidateContext.WordBeforeCandidate2.Text == "LIEFERUNG")
                    {
                        candidate.Weight += 0.2;
                    }
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("LEISTUNG", "AUSFUHRUNG", "LOGISTIKABWICKLUNG", "DIENSTLEISTUNGEN"))
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("COMPLETE", "COMPLETED"))
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordBeforeCandidate1.Text == "ZEITRAUM" && candidate.Left < (candidateContext.WordBeforeCandidate1.Left
                                    + candidateContext.WordBeforeCandidate1.Width + 500))
                {
                    // ZEITRAUM counts only when the candidate starts less than 500 units to the
                    // right of the label's right edge; e.g. label Left 1000 and Width 200 allow a
                    // candidate Left below 1700.
                    candidate.Weight += 0.5;
                }
                else if (word2BeforeResult &&
                    candidateContext.WordBeforeCandidate1.Matches("JANUAR", "FEBRUAR", "MARZ", "APRIL", "MAI", "JUNI",
                                        "JULI", "AUGUST", "OKTOBER", "NOVEMBER", "SEPTEMBER", "DEZEMBER") &&
                    candidateContext.WordBeforeCandidate2.Text.Contains("ZEITRAUM"))
                {
                    // A month name before the date gives 0.5 only when the word before it contains
                    // ZEITRAUM; the month is tested with Matches, the period word by substring.
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordBeforeCandidate1.Text == "TEILLIFERUNG")
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("LEISTUNGSDATUM", "LEISTUNGSZEITRAUM", "EINSATZDATUM",
                                                        "LEISTEDATUM", "LEISTUNGSERSTELLUNGSDATUM", "LEISTUNGSTAG",
                                                        "LEISTUNGSDATU", "BEARBEITUNGSZEITRAUM", "LEISTUNGSERBRINGUNG",
                                                        "MONTAGEDATUM", "LEISTUNGSERSTELLDATUM", "REALISIERUNGSZEITRAUM",
                                                        "LEISTUNGSZEITR", "LEISTUNGSERBRINGUNGSDATUM", "LEISTUNGSERSTELLUNG"))
                {
                    candidate.Weight += 0.6;
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("LEISTUNGSMONAT", "ABRECHNUNGSZEITRAUM", "AUSFUEHRUNGSZEITRAUM", "AUSFUHRUNGSZEITRAUM", "ERZEUGUNGSDATUM", "EINTREFFDATUM", "VERANSTALTUNGSDATUM", "ABRECHNUNGSMONAT"))
                {
                    candidate.Weight += 0.55;
                }
                else if (candidateContext.WordBeforeCandidate1.Text == "MONAT")
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordBeforeCandidate1.Matches("TRAININGSDATUM", "FERTIGSTELLUNG", "FERTIGSTELLUNGSDATUM"))
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordBeforeCandidate1.Text == "LT")
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordBeforeCandidate1.Text == "BIS")
                {
                    // BIS marks the end of a range. A period word anywhere in the line gives 0.7
                    // outright; otherwise the word before BIS is tested, and a following
                    // DURCHGEFUHRT can add 0.5 on top.
                    if (candidateContext.CandidateLineText.Contains("LEISTUNGSZEITRAUM") || candidateContext.CandidateLineText.Contains("ABRECHNUNGSZEITRAUM"))
                        candidate.Weight += 0.7;
                    else
                    {
                        if (word2BeforeResult)
                        {
                            if (candidateContext.WordBeforeCandidate2.Matches("LEISTUNGSDATUM", "AUSFUHRUNGSDATUM", "AUSFUEHRUNGSDATUM",
                                                    "AUSFUHRUNGSTERMIN", "AUSFUEHRUNGSTERMIN", "AUSFUHRUNGSZEITRAUM",
                                                    "AUSFUEHRUNGSZEITRAUM",
                                                    "AUSFIIHRUNGSTERMIN", "VERANSTALTUNGSDATUM"))
                            {
                                candidate.Weight += 0.7;
                            }
                            else if (candidateContext.WordBeforeCandidate2.Matches("ZEITRAUM", "TERMIN", "PERIODE", "PERLODE", "MIETE"))
                            {
                                candidate.Weight += 0.6;
                            }
                            else if (word3BeforeResult && candidateContext.WordBeforeCandidate2.Text == "VOM" && candidateContext.WordBeforeCandidate3.Text == "ZEITRAUM")
                            {
                                candidate.Weight += 0.6;
                            }
                        }

                        if (word1FollowingResult && candidateContext.WordFollowingCandidate.Text == "DURCHGEFUHRT")
                            candidate.Weight += 0.5;
                    }
                }
                else if (candidateContext.CandidateLineText.ToUpper().Contains("LIEFERUNG") || candidateContext.CandidateLineText.ToUpper().Contains("LIEFERSCH") || candidateContext.CandidateLineText.ToUpper().Contains("VERSAND"))
                {
                    // Last rung of the ladder, reached when a preceding word exists but matched no
                    // pattern: delivery or shipping words in the uppercased line give 0.5, and
                    // VERSAND here does not set the ship flag.
                    candidate.Weight += 0.5;
                }
            }

            // The above-word chain is skipped only when the weight is exactly 0.1, the rejection
            // value; it runs whether or not the before-word chain added a bonus, so the two stages
            // stack. As in the first chain, only the first matching pattern applies.
            if (candidate.Weight != 0.1 && word1AboveResult)
            {
                if (candidateContext.WordAboveCandidate1.Matches("TOIMITUSPVM", "AVSDATO", "LEVDATO", "LEVERANSDATUM", "LEVERINGSDATO", "LIEFERDATUM",
                    "LEVERANSDATUH", "LIEFERTERMIN", "LEISTUNGSDAT", "LIEFERSCHEINDAT", "LIEFDAT", "LIEFDATU", "LIEFDATUM", "LIEFERSCHEINDATUM"))
                {
                    candidate.Weight += 0.7;
                }
                else if (candidateContext.WordAboveCandidate1.Matches("UEFERDATUM", "LIEFERDATURN"))
                {
                    candidate.Weight += 0.7;
                }
                else if (candidateContext.WordAboveCandidate1.Matches("ARBEITSAUSFUHRUNG", "ARBEITSAUSFUEHRUNG", "LEISTUNGSDATUM", "LEISTUNGSERSTELLUNGSDATUM"))
                {
                    candidate.Weight += 0.6;
                }
                else if (candidateContext.WordAboveCandidate1.Matches("ZEITRAUM", "LEISTUNG", "ERZEUGUNGSDATUM", "LIEFERZEITRAUM"))
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordAboveCandidate1.Text == "LIEFERDATEN")
                {
                    candidate.Weight += 0.6;
                }
                else if (word2AboveResult && candidateContext.WordAboveCandidate1.Text == "LEISTUNGSERBRING" && candidateContext.WordAboveCandidate2.Text == "LIEFERDATUM")
                {
                    candidate.Weight += 0.7;
                }
                else if (word2AboveResult && candidateContext.WordAboveCandidate1.Matches("DELIVERY", "DEL") && candidateContext.WordAboveCandidate2.Text == "DATE")
                {
                    candidate.Weight += 0.7;
                }
                else if (candidateContext.WordAboveCandidate1.Text == "GELIEFERT")
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordAboveCandidate1.Matches("SHIP", "SHIPMENT", "SHP", "SHIPPED", "DESPATCH", "DISPATCH", "SKEPPN", "SHIPPING"))
                {
                    // A shipping heading sets the ship flag even when it adds nothing; the 0.7 is
                    // added only when DATE or DATUM is the second word above.
                    shipDateReferenced = true;
                    if (word2AboveResult && candidateContext.WordAboveCandidate2.Matches("DATE", "DATUM"))
                        candidate.Weight += 0.7;
                }
                else if (word2AboveResult && candidateContext.WordAboveCandidate1.Matches("LIEFER", "LEISTUNGS", "LEIST") && candidateContext.WordAboveCandidate2.Matches("DATUM", "LEISTUNGSDATUM", "DAT"))
                {
                    candidate.Weight += 0.7;
                }
                else if (candidateContext.WordAboveCandidate1.Matches("DATE", "DATA"))
                {
                    if (word2AboveResult && candidateContext.WordAboveCandidate2.Text == "DOSTAWY")
                    {
                        candidate.Weight += 0.6;
                    }
                    else if (word2AboveResult && candidateContext.WordAboveCandidate2.Matches("SHIPPED", "SPEDIZIONE"))
                    {
                        candidate.Weight += 0.6;
                        shipDateReferenced = true;
                    }
                    else if (word2AboveResult && word3AboveResult && candidateContext.WordAboveCandidate2.Text == "DI" && candidateContext.WordAboveCandidate3.Text == "SPEDIZIONE")
                    {
                        candidate.Weight += 0.6;
                        shipDateReferenced = true;
                    }
                    else
                    {
                        // With DATE or DATA above and no known word next to it, a second context
                        // finds the word above that heading; SHIPPED there counts as a ship date
                        // and adds 0.6.
                        var context2 = new CandidateContext(ctx, candidateContext.WordAboveCandidate1, workdoc);
                        if (context2.WordAboveCandidate1 != null && context2.WordAboveCandidate1.Text == "SHIPPED")
                        {
                            shipDateReferenced = true;
                            candidate.Weight += 0.6;
                        }
                    }
                }
                else if (candidateContext.WordAboveCandidate1.Text == "DATUM")
                {
                    // For a DATUM heading, the word above it decides; only the listed delivery or
                    // service words there add 0.6.
                    var context2 = new CandidateContext(ctx, candidateContext.WordAboveCandidate1, workdoc);
                    if (context2.WordAboveCandidate1 != null && context2.WordAboveCandidate1.Matches("LEITUNGS", "LIEFERUNGS", "LIEFER", "LIEFERUNG", "LEISTUNG"))
                    {
                        candidate.Weight += 0.6;
                    }
                }
                else if (word2AboveResult && candidateContext.WordAboveCandidate1.Text == "LIEF" && candidateContext.WordAboveCandidate2.Text == "DATUM")
                {
                    candidate.Weight += 0.6;
                }
                else if (candidateContext.WordAboveCandidate1.Text == "TEILLIEFERUNG")
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordAboveCandidate1.Matches("SHIPPED", "SHIP", "CARGA"))
                {
                    candidate.Weight += 0.5;
                    shipDateReferenced = true;
                }
                else if (candidateContext.WordAboveCandidate1.Matches("VERSANDTAG", "VERSDATUM", "VERSANDDATUM", "VERSANDPATUM"))
                {
                    shipDateReferenced = true;
                    candidate.Weight += 0.7;
                }
                else if (candidateContext.WordAboveCandidate1.Text == "VERSAND")
                {
                    shipDateReferenced = true;
                    candidate.Weight += 0.5;
                }
                else if (word2AboveResult && candidateContext.WordAboveCandidate1.Text == "LIEFERUNG" && candidateContext.WordAboveCandidate2.Text == "VOM")
                {
                    candidate.Weight += 0.55;
                }
                else if (candidateContext.WordAboveCandidate1.Text == "ZEITRAUM")
                {
                    candidate.Weight += 0.5;
                }
                else if (candidateContext.WordAboveCandidate1.Text == "LIVRAISON")
                {
                    candidate.Weight += 0.5;
                }
                else if (word2AboveResult && candidateContext.WordAboveCandidate1.Text == "TATS" && candidateContext.WordAboveCandidate2.Text == "LIEFDATUM")
                {
                    candidate.Weight += 0.5;
                }
                else if (word2AboveResult && candidateContext.WordAboveCandidate1.Text == "RECHNUNGSDATUM" && candidateContext.WordAboveCandidate2.Text != "LEISTUNGSDATUM")
                {
                    // An invoice-date heading adds only 0.1, and nothing at all when the second
                    // word above is LEISTUNGSDATUM.
                    candidate.Weight += 0.1;
                }
            }

            // Lead-in words are stripped from the candidate's own text only now, after both
            // chains, so the FUR and VOM prefix tests above still saw them. tempText is uppercased
            // once, and at most one prefix is removed; e.g. VOM01.03.2024 loses its first three
            // characters.
            var tempText = candidate.Text.ToUpper();
            if (StringUtils.Left(tempText, 3) == "VOM" || StringUtils.Left(tempText, 3) == "BIS")
            {
                candidate.Remove(0, 3);
            }
            else if (StringUtils.Left(tempText, 2) == "AM")
            {
                candidate.Remove(0, 2);
            }
            else if (StringUtils.Left(tempText, 5) == "MONAT")
            {
                candidate.Remove(0, 5);
                // MONAT is the only prefix that also raises the weight, by 0.5.
                candidate.Weight += 0.5;
            }
            else if (StringUtils.Left(tempText, 10) == "ERFOLGTEAM")
            {
                candidate.Remove(0, 10);
            }
            else if (StringUtils.Left(tempText, 9) == "ERFOLGTAM")
            {
                candidate.Remove(0, 9);
            }

            // A trailing hyphen or comma is then removed from the candidate itself, as
            // PostEvaluate did for its working copy.
            if ("-,".Contains(StringUtils.Right(candidate.Text, 1)))
            {
                candidate.Remove(candidate.Text.Length - 1, 1);
            }

            // Ship dates count as delivery dates only when DeliveryDateIncludesShipDate in the DAT
            // section is true. It defaults to false, and then any ship label resets the weight to
            // 0.1, whatever bonuses were added.
            if (shipDateReferenced && !Settings.GetBooleanSetting("DAT", "DeliveryDateIncludesShipDate", false))
            {
                candidate.Weight = 0.1;
            }


            // Only a candidate still at weight 0 qualifies: it must have come in at 0, with no
            // step above adding to it or setting 0.1. It then gets 0.5 when DeliveryNote has text
            // on the same page, their Top values differ by at most 20, and the candidate starts
            // right of the field's right edge; e.g. field Left 300, Width 150 requires candidate
            // Left above 450.
            if (candidate.Weight == 0 && deliveryNote != null && !string.IsNullOrEmpty(deliveryNote.Text) &&
                      candidate.PageIndex == deliveryNote.PageIndex && System.Math.Abs(deliveryNote.Top - candidate.Top) <= 20
                      && candidate.Left > (deliveryNote.Left + deliveryNote.Width))
            {
                candidate.Weight += 0.5;
            }
        }
    }
}
