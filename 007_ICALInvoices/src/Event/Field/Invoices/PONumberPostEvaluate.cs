/*
 * Re-scores every candidate for a purchase-order number after field evaluation by raising or
 * lowering its Weight with text and layout heuristics. PostEvaluate handles one candidate at a
 * time. It normalises case, applies length, position and year rules, and builds a CandidateContext
 * so CheckWordsBefore and CheckWordsAbove can inspect neighbouring words. It then strips PO
 * prefixes and punctuation and, for candidates not set to exactly 0.1, builds a POKey through
 * POUtils and applies the JDE and PeopleSoft settings. Assigning 0.1 overrides earlier boosts, but
 * later steps can still move the weight again, and the user exit runs once after all candidates.
 */
using System;
using System.Collections.Generic;
using ICAL.Framework.Util;
using ICAL.ComponentAccess;
using System.Linq;
using ICAL.Framework.Event.Field;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using ICAL.Invoices.Util.FieldAccess;

namespace ICAL.Invoices.Event.Field.Invoices
{
    /// <summary>
    /// Wird nach der Auswertung einer POnumber ausgeführt, um diese korrekt zu bewerten.
    /// Denn bei folgenden Entscheidet, haben wir das Problem, dass bei diesen reihenfolgen
    /// viele obligatorische Dialog Fenster auftreten und die Anwender deswegen sehr genervt waren. 
    /// </summary>
    public class PONumberPostEvaluate : FieldPostEvaluateEventHandler, IFieldPostEvaluateEventHandler
    {
        //Poutils zum prüfen von JDE und Peoplesoft
        private POUtils poUtils;
        //array with states and countries 
        private readonly HashSet<string> StatesAndCountries = new HashSet<string>() { "VA", "FL", "CA", "IL", "NY", "NV", "MA", "TX", "OH", "PA", "KY", "TN", "MI", "OR", "WI", "WA", "GA", "NC", "SC", "NJ", "OK", "NM", "IA", "AZ", "IN", "CO", "CT", "MN", "MS", "MD", "WI", "WL", "ML", "CM", "AL", "ALABAMA", "CALIFORNIA", "GEORGIA", "OKLAHOMA", "TEXAS", "VIRGINIA", "YORK", "JERSEY", "MAINE", "CAROLINA", "DAKOTA", "OREGON", "IOWA", "NEBRASKA", "WISCONSIN", "ILLINOIS", "MEXICO", "HAMPSHIRE", "VERMONT", "MARYLAND", "MASSACHUSETTS", "COLORADO", "NEVADA", "ARKANSAS", "KANSAS", "KENTUCKY", "INDIANA", "MISSOURI", "FLORIDA", "OHIO", "MICHIGAN", "MONTANA", "CONNETICUT", "AK", "AR", "ALASKA", "DELAWARE", "DE", "HI", "HAWAII", "LA", "LOUISIANA", "ME", "MS", "MISSISSIPPI", "MINESOTA", "MT", "NE", "NH", "PENNSYLVANIA", "TENNESSEE", "UT", "UTAH", "VT", "WV", "WY", "WYOMING", "ARIZONA", "KS", "ND", "SD", "ISLAND", "RI", "GB", "DE", "FR", "ES", "PT", "IT", "NL", "BE", "SK", "CZ", "PL", "DK", "SE", "CH", "AT", "GO" };

        /// <summary>
        /// Month abbreviations compared with the word just before a short candidate; a match close
        /// to that word on the left marks the candidate as likely part of a date, not a PO number.
        /// </summary>
        private readonly HashSet<string> Months = new HashSet<string>() { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };

        /// <summary>
        /// Initialisiere den PONumberPostEvaluate Event Handler.
        /// </summary>
        /// <param name="ctx">
        /// Der relevante ProjectContext.
        /// </param>
        public PONumberPostEvaluate(ProjectContext ctx) : base(ctx)
        {
            //den POUtils hier initieren
            this.poUtils = new POUtils(this.Settings);
        }

        /// <summary>
        /// Bewertet die Kandidaten der PO-Nummer neu.
        /// </summary>
        /// <param name="workdoc">
        /// Die relevante workdoc.
        /// </param>
        /// <param name="candidateList">
        /// Die candidate Liste, die gerade evaluiert wird.
        /// </param>
        public void PostEvaluate(IWorkdoc workdoc, ICandidateList candidateList)
        {
            // Used only to look up the InvoiceNumber field, whose position later penalises
            // candidates lying inside its horizontal span on the same line.
            var inv_doc = new InvoiceDocument(this.ctx, workdoc);

            //Den InvoiceNumber-Field-Accessor ermitteln
            var invNumberField = GetField(inv_doc, "InvoiceNumber");


            //PO Type ermitteln, um die Typen auszugrenzen
            string poType;

            //Wenn JDE aktiv, dann die kandidaten Typen ermitteln
            if (Settings.GetBooleanSetting("PON", "JDEPO", false))
            {
                poType = Settings.GetSetting("PON", "JDEPOTypes").GetStringValue();
            }
            else
            {
                poType = "";
            }

            string psPOType;

            //Peoplesoft aktiv?, Peoplesoft Typen möglicherweise ermitteln
            if (Settings.GetBooleanSetting("PON", "PeoplesoftPO", false))
            {
                psPOType = Settings.GetSetting("PON", "PeoplesoftBusinessUnits").GetStringValue();
            }
            else
            {
                psPOType = "";
            }

            //Zuerst alle Wörter analysieren, 
            workdoc.AnalyzeLines();

            // With a null list nothing is scored and the user exit below is not called either.
            if (candidateList != null)
            {
                //den container durchlaufen
                for (var index = 0; index < candidateList.Count; index++)
                {
                    var candidate = candidateList[index];

                    // Read on every iteration. It only affects the steps up to the unconditional
                    // upper-casing further down, which includes the CandidateContext built from
                    // this candidate.
                    bool keepCaseSensitive = Settings.GetBooleanSetting("PON", "KeepCaseSensitive", false);

                    if (!keepCaseSensitive)
                    {
                        candidate.ConvertToUpperCase();
                    }

                    //Zwischenspeichern
                    bool isCandidateNumeric = StringUtils.IsNumeric(candidate.Text, false);

                    //PO-Nummern sind 5 oder 6 stellige Nummern. Wenn diese Einschränkung nicht erfüllt wird, dann wird dieser Kandidat vernachlässigt
                    if (!isCandidateNumeric || candidate.Text.Length >= 5)
                    {
                        // PageIndex is zero-based here, so any page after the first takes this
                        // branch before the vertical-position test is tried.
                        if (isCandidateNumeric && candidate.Text.Length <= 6 && candidate.PageIndex > 0)
                        {
                            //Die PO Nummer steht eher "untern" normale Seite
                            candidate.Weight -= 0.2;
                        }
                        else if (isCandidateNumeric && candidate.Text.Length <= 6 &&
                                 candidate.Top > workdoc.GetImage(candidate.PageIndex).Height * 0.6)
                        {
                            //Die PO Nummer steht eher "untern" der normalen Seite
                            candidate.Weight += 0.1;
                        }
                        else
                        {
                            //PO-Nummern sind 5 oder 6 stellige Nummern
                            candidate.Weight += 0.3;
                        }
                    }
                    if (isCandidateNumeric)
                    {
                        // A four-digit number near the current year is probably a year. With
                        // current year Y, texts from Y-6 through Y+1 (eight values) lose 0.3.
                        // TryParse also guards against text that IsNumeric accepts but int cannot
                        // hold.
                        if (candidate.Text.Length == 4)
                        {
                            int currentYear = DateTime.Now.Year;
                            int selectedYear;
                            if (int.TryParse(candidate.Text, out selectedYear) && selectedYear <= currentYear + 1 && selectedYear >= currentYear - 6) { candidate.Weight -= 0.3; }
                        }
                    }

                    //Context des aktuellen Kandidaten ermitteln, 
                    var cc = new CandidateContext(
                        this.ctx,
                        candidate,
                        workdoc,
                        new CandidateContextSettings(
                            new PreservingSequenceSettings()
                            {
                                Pattern = "PO",
                                EliminatePunctuation = true,
                            })
                        { KeepAllWords = true });

                    // eins vor dem Kandidaten
                    if (cc.WordBeforeCandidate1 != null)
                    {
                        //POnumer new weight: starting with only 4 digits or 5 digits
                        if ((candidate.Text.Length == 5) || (candidate.Text.Length == 4) & isCandidateNumeric)
                        {

                            //Die PO Nummer soll man fast immer festgehalten werden
                            //Zunächst wird der Wert des Kandidaten davor überprüft
                            //(ex. for test PO002:
                            // word before candidate: 194295003E
                            // prefered candidate: 003E
                            string word_before = cc.WordBeforeCandidate1.Text; //set the default word_before 
                                                                                //check for exceptional words like 194295003E and modify the word_before to be wo thereyear digits at the beginning
                            if ((cc.WordBeforeCandidate1.Text.Length > 3) && (cc.WordBeforeCandidate1.WordID > -1))
                            {
                                string word_before_word = workdoc.GetWord(cc.WordBeforeCandidate1.WordID).Text;
                                if ((word_before_word.Substring(word_before_word.Length - 2).ToUpper() == word_before_word.Substring(word_before_word.Length - 2)) && word_before_word != word_before_word.ToUpper() || StringUtils.CharIs(word_before_word, -3, ',', '.'))
                                {
                                    word_before = cc.WordBeforeCandidate1.Text.Substring(cc.WordBeforeCandidate1.Text.Length - 2);
                                }
                            }
                            // A state or country code directly left of the candidate suggests an
                            // address line. The candidate is penalised only if it starts within
                            // 300 units past the right edge of that word. Example: word Left 1000,
                            // Width 40 penalises a candidate whose Left is below 1340.
                            if (StatesAndCountries.Contains(word_before))
                            {
                                if (candidate.Left < (cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 300))
                                {
                                    candidate.Weight -= 0.3;
                                }
                            }
                            else if (Months.Contains(word_before) && candidate.Left < (cc.WordBeforeCandidate1.Left + cc.WordBeforeCandidate1.Width + 50))
                            {
                                candidate.Weight -=0.3;
                            }

                        }
                    }
                    // The order of these two calls matters. A 0.1 assigned in CheckWordsBefore can
                    // still be changed by CheckWordsAbove, and later additive steps can move the
                    // weight away from exactly 0.1.
                    this.CheckWordsBefore(candidate, cc, isCandidateNumeric);
                    this.CheckWordsAbove(candidate, cc, workdoc);

                    // Always upper-cased here, whatever KeepCaseSensitive says, so the prefix
                    // tests below match case-insensitively.
                    candidate.ConvertToUpperCase();
                    //Prüfen, ob POs sind enthalten, da diese geben eine Idee, dass der Potentielle Kandidat dies auch ist
                    if (candidate.Text.StartsWith("PONO"))
                    {
                        candidate.Weight += 0.3;
                        // The prefix is removed after the boost, so every later check (street
                        // suffixes, date form, A/P, PO key) works on the remaining number.
                        CandidateCleaner.RemoveStringFromCandidate(candidate, "PONO");
                    }
                    else if (candidate.Text.StartsWith("P.O.NO"))
                    {
                        candidate.Weight += 0.3;
                        CandidateCleaner.RemoveStringFromCandidate(candidate, "P.O.NO");
                    }
                    else if (candidate.Text.StartsWith("P.0.NO"))
                    {
                        candidate.Weight += 0.3;
                        CandidateCleaner.RemoveStringFromCandidate(candidate, "P.0.NO");
                    }
                    else if (candidate.Text.StartsWith("P.0.BOX"))
                    {
                        // The PO box forms are set to 0.1 rather than reduced, which overrides
                        // everything added so far. Their text is kept and no key lookup follows at
                        // this point.
                        candidate.Weight = 0.1;
                    }
                    else if (candidate.Text.StartsWith("P.O.BOX"))
                    {
                        candidate.Weight = 0.1;
                    }
                    else if (candidate.Text.StartsWith("POBOX"))
                    {
                        candidate.Weight = 0.1;

                    }
                    else if (candidate.Text.StartsWith("P0BOX"))
                    {
                        candidate.Weight = 0.1;

                    }
                    else if (candidate.Text.StartsWith("PO"))
                    {
                        candidate.Weight += 0.3;
                        CandidateCleaner.RemoveStringFromCandidate(candidate, "PO");
                    }
                    else if (candidate.Text.StartsWith("P0"))
                    {
                        candidate.Weight += 0.3;
                        CandidateCleaner.RemoveStringFromCandidate(candidate, "P0");

                    }
                    else if (candidate.Text.StartsWith("P.0."))
                    {
                        candidate.Weight += 0.3;
                        CandidateCleaner.RemoveStringFromCandidate(candidate, "P.0.");

                    }
                    else if (candidate.Text.StartsWith("P.O."))
                    {
                        candidate.Weight += 0.3;
                        CandidateCleaner.RemoveStringFromCandidate(candidate, "P.O.");

                    }

                    // entferne "NO" bei "PONO"
                    if (candidate.Text.StartsWith("NO"))
                    {
                        CandidateCleaner.RemoveStringFromCandidate(candidate, "NO");
                    }

                    // A short number followed by a street-type word is taken as a house number.
                    // Example: candidate "1200", following word "MAIN", line "1200 MAIN STREET".
                    // "MAIN STREET" is found at index 5, so the weight becomes 0.1. A match at
                    // index 0 is not counted.
                    if (candidate.Text.Length < 6 && cc.WordFollowingCandidate != null)
                    {
                        if (cc.CandidateLineText.IndexOf(cc.WordFollowingCandidate.Text + " ROAD") > 0 ||
                            cc.CandidateLineText.IndexOf(cc.WordFollowingCandidate.Text + " RD") > 0 ||
                            cc.CandidateLineText.IndexOf(cc.WordFollowingCandidate.Text + " BLVD") > 0 ||
                             cc.CandidateLineText.IndexOf(cc.WordFollowingCandidate.Text + " DRIVE") > 0 ||
                            cc.CandidateLineText.IndexOf(cc.WordFollowingCandidate.Text + " DRV") > 0 ||
                            cc.CandidateLineText.IndexOf(cc.WordFollowingCandidate.Text + " AVENUE") > 0 ||
                            cc.CandidateLineText.IndexOf(cc.WordFollowingCandidate.Text + " AVE") > 0 ||
                            cc.CandidateLineText.IndexOf(cc.WordFollowingCandidate.Text + " COURT") > 0 ||
                            cc.CandidateLineText.IndexOf(cc.WordFollowingCandidate.Text + " STREET") > 0 ||
                            cc.CandidateLineText.IndexOf(cc.WordFollowingCandidate.Text + " GMBH") > 0
                            )
                        {
                            candidate.Weight = 0.1;
                        }
                    }

                    //  frankreich: e.g. dd.mm
                    if (candidate.Text.Length == 5 && StringUtils.IsNumeric(candidate.Text.Substring(candidate.Text.Length - 2), false) && (candidate.Text[2] == '.' || candidate.Text[2] == ',') && StringUtils.IsNumeric(candidate.Text.Substring(0, 2), false))
                    {
                        candidate.Weight -= 0.3;
                    }
                    else if (candidate.Text.Length == 6 && StringUtils.IsNumeric(candidate.Text.Substring(candidate.Text.Length - 2), false) && candidate.Text[2] == '.' && candidate.Text[2] == ',' && StringUtils.IsNumeric(candidate.Text.Substring(0, 3), false))
                    {
                        candidate.Weight -= 0.3;
                    }

                    //beim letztenmal war das Zeug von A/R-Nummer PO012 gesetzt
                    if (cc.CandidateLineText.ToUpperInvariant().Replace(" ", "").IndexOf("A/P" + candidate.Text) > 0)
                    {
                        candidate.Weight -= 0.3;
                    }

                    //wenn es nebendran von der InvoiceNumber liegt, wird auch eine Querprüfung durchgeführt, dann wird die Gewichtung heruntergesetzt
                    if (invNumberField != null)
                    {
                        if (!string.IsNullOrEmpty(invNumberField.Text))
                        {
                            //Nun überprüfen wir, ob die InvoiceNumber auf gleichem Posten steht und die Breite gering ist
                            if (invNumberField.PageIndex == candidate.PageIndex)
                            {
                                if (Math.Abs(invNumberField.Top - candidate.Top) <= 5)
                                {
                                    if (candidate.Left >= invNumberField.Left && candidate.Left <= invNumberField.Left + invNumberField.Width)
                                    {
                                        candidate.Weight -= 0.3;
                                    }
                                }
                            }
                        }
                    }

                    //At the end, we replace Backslahes, hyphen and other punctuation to the exit
                    //remove "+"
                    CandidateCleaner.RemoveStringFromCandidate(candidate, "+");
                    //remove "."
                    CandidateCleaner.RemoveStringFromCandidate(candidate, ".");
                    //remove Comma
                    CandidateCleaner.RemoveStringFromCandidate(candidate, ",");

                    // Candidates whose weight is exactly the 0.1 assigned by the rejection rules
                    // skip the PO key step. Any other weight, including one that reached a low
                    // value by subtraction, is checked.
                    if (candidate.Weight != 0.1)
                    {
                        // A fresh invoice document wrapper is created for each candidate and
                        // passed to BuildPOKey together with the cleaned text.
                        InvoiceDocument invDoc = new InvoiceDocument(this.ctx, workdoc);
                        //den PO Key bilden, um eine bessere Überprüfung des Kandidaten
                        //möglich zu machen
                        POKey poKey = poUtils.BuildPOKey(candidate.Text, invDoc);
                        //wenn nicht null, d.h. valid, dann Rückstellen
                        if (poKey != null)
                        {
                            //wenn PO key validiert und oben überprüft, dass die PO-Nummer valid
                            //ist, haben wir eine bessere gewichtung
                            if (!String.IsNullOrEmpty(poKey.POExtension) && StringUtils.IsNumeric(poKey.PONumber, false))
                            {
                                candidate.Weight += 0.3;
                            }
                            else if (String.IsNullOrEmpty(poKey.POExtension) && !String.IsNullOrEmpty(poType)
                                     && Settings.GetBooleanSetting("PON", "JDEPO", false))
                            {
                                candidate.Weight -= 0.5;
                            }
                            //wenn PeopleSoft
                            else if (String.IsNullOrEmpty(poKey.POExtension) && !String.IsNullOrEmpty(psPOType) &&
                                     Settings.GetBooleanSetting("PON", "PeoplesoftPO", false))
                            {
                                candidate.Weight -= 0.5;
                            }
                        }
                    }
                }
                // The user exit receives the whole list once, after every candidate has been
                // re-weighted and cleaned. It therefore sees the final weights and texts.
                if (this.ctx.UserExits.PONumberPostEvaluate != null)
                {
                    this.ctx.UserExits.PONumberPostEvaluate(candidateList, workdoc);
                }
            }

        }

        /// <summary>
        /// Adjusts the weight from the one to four words left of the candidate. The first chain
        /// looks at the nearest word and applies at most one branch, which may test the second and
        /// third words. The second block independently tests the second to fourth words, so both
        /// can apply to the same candidate. Assignments of 0.1 replace the weight; everything else
        /// is added or subtracted.
        /// </summary>
        private void CheckWordsBefore(ICandidate candidate, CandidateContext cc, bool isCandidateNumeric)
        {
            if (cc.WordBeforeCandidate1 != null)

            {
                // These fixed pattern strings are passed to Matches as they stand. The +0.3 is
                // applied only when the second and third words also match their patterns.
                if (cc.WordBeforeCandidate1.Matches("TTTTUUUUFFFFBBBB"))
                {
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("CCCCMMMMSSSSBBBB")
                        && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("RRRRLLLLMMMMBBBB"))
                    {
                        candidate.Weight += 0.3;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("AIBSMFNGSUELOELKH", "AIBSCNGSUELOELKHTIIF"))
                {
                    candidate.Weight += 0.5;
                }
                else if (cc.WordBeforeCandidate1.Matches("FAX", "TEL", "TELF", "TLF", "TELEFON", "TELEFOON",
                                                         "TELEPHONE", "BOX", "FACSIMILE", "REGISTRATION", "POBOX",
                                                         "TELNO", "FAXNO", "INVOICE", "INVOICENO", "INVNO",
                                                         "INVOICENUMBER", "INVOICENUM", "INVNUM", "DEPT", "DEPARTMENT",
                                                         "SHIPMENT", "SHIP", "FEDEX", "FEGC", "FXIC", "PHONE"))
                {
                    candidate.Weight = 0.1;
                }
                else if (cc.WordBeforeCandidate1.Matches("NUMBER", "NO", "NR", "NUM"))
                {
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("PO", "CUSTPO"))
                    {
                        candidate.Weight += 0.5;
                    }
                    else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("PURCHASE"))
                    {
                        candidate.Weight += 0.2;
                    }
                    else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("ASI"))
                    {
                        candidate.Weight -= 0.3;
                    }
                    else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("ACCOUNT", "REGISTRATION", "CUSTOMER", "CUST", "CLIENT", "VAT",
                                                        "DEPARTMENT", "INVOICE", "INV", "LOT", "PACKING",
                                                        "SITE", "SLIP", "DELIVERY", "DEL", "SHIP",
                                                        "SHIPMENT", "SHPMNT", "SHIPPING", "EDI", "PH",
                                                        "SALES", "TICKET", "MATTER", "REG", "MWST", "BTW", "IVA", "TVA",
                                                        "PVN", "MOMS", "BILL", "DOCUMENT", "DOC", "BELEG", "RECHNUNG", "RECH",
                                                        "FAKTURA", "FACTURE", "FACTURA", "BOL", "LADING", "PHONE", "TEL", "FAX",
                                                        "TELEPHONE", "CONTAINER", "BATCH", "CNUI", "ITEM", "CONTRACT", "BL",
                                                        "PRO", "SZ", "LOCKBOX", "FOLIO", "RELEASE", "SHIPPER"))
                    {
                        candidate.Weight = 0.1;
                    }
                    else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("ID"))
                    {
                        if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("TAX"))
                        {
                            candidate.Weight = 0.1;
                        }
                    }
                    else if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("ORDER", "ORDINE", "PEDIDO", "ORD"))
                    {
                        if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("YOUR", "CUSTOMER", "CUST", "YR", "PURCHASE", "PUR", "PURCH"))
                        {
                            candidate.Weight += 0.6;
                        }
                        if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("OUR", "SALES", "WORK", "FOLEY"))
                        {
                            candidate.Weight = 0.1;
                        }
                    }
                    else if (cc.CandidateLineText.Replace(" ", "").Replace(".", "").ToUpper().Contains("PONUMBER") || cc.CandidateLineText.Replace(" ", "").Replace(".", "").ToUpper().Contains("P0NUMBER"))
                    {
                        candidate.Weight += 0.3;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("PO"))
                {
                    candidate.Weight += 0.3;
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("CLIENT", "CUSTOMER", "CUST"))
                    {
                        candidate.Weight += 0.3;
                    }
                   
                }
                else if (cc.WordBeforeCandidate1.Matches("NO"))
                {
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("PO") && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("CLIENT", "CUSTOMER", "CUST"))
                    {
                        candidate.Weight += 0.3;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("ID"))
                {
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("LOT", "PRODUCT", "MATERIAL", "DEPT", "DEPARTMENT", "DEALER", "REP"))
                    {
                        candidate.Weight = 0.1;
                    }
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("ORDER") && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("SALES", "OUR", "WORK"))
                    {
                        candidate.Weight -= 0.3;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("ORDER", "COMMANDE", "CDE"))
                {
                    candidate.Weight += 0.1;
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("EDI", "OUR", "SALES"))
                    {
                        candidate.Weight -= 0.6;
                    }
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("YOUR", "CUSTOMER", "CUST", "PURCHASE", "PURCH", "CUS"))
                    {
                        candidate.Weight += 0.5;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("DATE"))
                {
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("NO") && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("PO"))
                    {
                        candidate.Weight += 0.3;
                    }
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("INVOICE", "DUE", "INV", "DOCUMENT"))
                    {
                        candidate.Weight = 0.1;
                    }
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("ORDER") && candidate.Text.Length ==4 & isCandidateNumeric)
                    {
                        candidate.Weight -= 0.2;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("BESTELLNR", "BESTELLUNG", "BESTELLNUMMER", "BESTNR", "CUSTPO", "CUSTPONO"))
                {
                    candidate.Weight += 0.5;
                }
                else if (cc.WordBeforeCandidate1.Matches("REFERENCE", "REF", "REFERE", "REFER"))
                {
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("CUSTOMER", "CUST", "YOUR"))
                    {
                        candidate.Weight += 0.3;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("NR"))
                {
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("BESTELL", "BEST", "BESTELLUNG", "REFERENZ"))
                    {
                        candidate.Weight += 0.3;
                    }
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("BZ") && cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("SAP"))
                    {
                        candidate.Weight += 0.3;
                    }
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("KUNDEN", "RECHNUNGS"))
                    {
                        candidate.Weight = 0.1;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("ON"))
                {
                    if (cc.WordBeforeCandidate2 != null && cc.WordBeforeCandidate2.Matches("PRINTED"))
                    {
                        candidate.Weight -= 0.3;
                    }
                }
                else if (cc.WordBeforeCandidate1.Matches("BLZ", "KTO", "IBAN", "STEUERNUMMER", "PHONE", "ACCOUNT", "ACCT", "CALL", "UNTIL", "DUE", "SITE", "ADDRESS", "THISMTH", "MTH", "THLSMTH", "WEIGHT", "CNUI", "LOCKBOX", "APROBACION", "VAT", "TAX"))
                {
                    //Words .ndicating that pobably ist's not a PO-NUmmer
                    candidate.Weight = 0.1;
                }
                else if (cc.WordBeforeCandidate1.Matches("NSN", "ABA", "TO", "CPO", "ITEM", "ATTN", "LOT", "TICKET", "SLIP", "FOLIO", "CODE", "NOTE", "LADING"))
                {
                    candidate.Weight -= 0.3;
                }
            }

           

            //Table in Table: 2 words before anaylsis
            if (cc.WordBeforeCandidate2 != null)
            {
                if (cc.WordBeforeCandidate2.Matches("BY"))
                {
                    if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("PACKED"))
                    {
                        candidate.Weight -= 0.3;
                        // Leaving here skips the NO/NUMBER tests below; nothing else follows in
                        // this method.
                        return;
                    }
                }
                else if (cc.WordBeforeCandidate2.Matches("NO", "NUMBER", "NUM", "NR"))
                {
                    if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("VAT", "REGIS", "REG", "REGISTRATION", "TAX", "MWST", "TVA", "BTW", "IVA", "MOMS", "PVN", "MEHRWERTSTEUER"))
                    {
                        candidate.Weight -= 0.4;
                    }
                    // Covers labels such as "VAT ID NO" with an extra word in between. It can
                    // stack with the previous test, giving -0.8 when both match.
                    if (cc.WordBeforeCandidate3 != null && cc.WordBeforeCandidate3.Matches("ID") && (cc.WordBeforeCandidate4 != null && cc.WordBeforeCandidate4.Matches("VAT", "REGIS", "REG", "REGISTRATION", "TAX", "MWST", "TVA", "BTW", "IVA", "MOMS", "PVN","MEHRWERTSTEUER")))
                    {
                        candidate.Weight -= 0.4;
                    }
                }
                
            }
        }

        /// <summary>
        /// Adjusts the weight from the nearest word above the candidate. For several labels it
        /// builds a second CandidateContext around that word to read its own neighbours, so a
        /// two-word header such as "CUSTOMER ORDER" above a column can be recognised. The first
        /// three tests return, and a later else-if chain applies at most one branch. Nothing
        /// happens when no word is above.
        /// </summary>
        private void CheckWordsAbove(ICandidate candidate, CandidateContext cc, IWorkdoc workdoc)
        {
            if (cc.WordAboveCandidate1 == null)
            {
                return;
            }
            if (cc.WordAboveCandidate1.Matches("CUSTOMER", "CUST", "COBTOMER"))
            {
                //Können wir unsere Ordervermutung belegen?
                var wordAbv1Above1Context = new CandidateContext(this.ctx, cc.WordAboveCandidate1, workdoc,
                    new CandidateContextSettings(new PreservingSequenceSettings[]
                        {
                        })
                        { KeepAllWords = true});
                // "CUSTOMER NUMBER" or "CUSTOMER NO" above the candidate points to a customer
                // number column, so 0.2 is subtracted.
                if (wordAbv1Above1Context.WordFollowingCandidate != null &&
                    wordAbv1Above1Context.WordFollowingCandidate.Matches("NUMBER", "NO"))
                {
                    candidate.Weight -= 0.2 ;

                    return;
                }
                // A customer purchase-order header gains 0.3, plus 0.2 more if the candidate's Top
                // is less than 100 units below that word's bottom. Example: following word Top
                // 400, Height 20, candidate Top 480 gives a gap of 60, so +0.5. This else also
                // covers a null following word.
                if (wordAbv1Above1Context.WordFollowingCandidate != null &&
                    wordAbv1Above1Context.WordFollowingCandidate.Matches("PO", "PURCHASE", "ORDER", "ORDERNO", "PIO"))
                {
                    candidate.Weight += 0.3;
                    if ((candidate.Top) - (wordAbv1Above1Context.WordFollowingCandidate.Top + wordAbv1Above1Context.WordFollowingCandidate.Height) < 100)
                    {
                        candidate.Weight += 0.2;
                        return;
                    }
                }

                else
                {
                    candidate.Weight -=  0.1;

                    return;
                }

                return;
            }

            // PURCHASE above gives +0.2, and +0.5 in total when the word after it is ORDER.
            if (cc.WordAboveCandidate1.Matches("PURCHASE"))
            {
                candidate.Weight += 0.2;
                var wordAbv1Above1Context = new CandidateContext(this.ctx, cc.WordAboveCandidate1, workdoc,
                    new CandidateContextSettings(new PreservingSequenceSettings[]
                        {
                        })
                        { KeepAllWords = true });
                if (wordAbv1Above1Context.WordFollowingCandidate != null &&
                    wordAbv1Above1Context.WordFollowingCandidate.Matches("ORDER"))
                {
                    candidate.Weight += 0.3;
                    return;
                }
                return;
            }

            if (cc.WordAboveCandidate1.Matches("CUSTNO", "LOCATION", "SALES"))
            {
                candidate.Weight -= 0.3;
                return;
            }
            // REFERENCE alone changes nothing. Only "REFERENCE PO" above gives +0.3.
            if (cc.WordAboveCandidate1.Matches("REFERENCE"))
            {
                var wordAbv1Above1Context = new CandidateContext(this.ctx, cc.WordAboveCandidate1, workdoc,
                    new CandidateContextSettings(new PreservingSequenceSettings[]
                        {
                        }) { KeepAllWords = true });

                if (wordAbv1Above1Context.WordFollowingCandidate != null && wordAbv1Above1Context.WordFollowingCandidate.Matches("PO"))
                {
                    candidate.Weight += 0.3;
                    return;

                }
            }
            else if (cc.WordAboveCandidate1.Matches("NUMBER"))
            {
                var wordAbv1Above1Context = new CandidateContext(this.ctx, cc.WordAboveCandidate1, workdoc,
                    new CandidateContextSettings(new PreservingSequenceSettings[]
                        {
                        })  { KeepAllWords = true });

                if (wordAbv1Above1Context.WordBeforeCandidate1 != null && wordAbv1Above1Context.WordBeforeCandidate1.Matches("TO", "PHONE", "ACCOUNT"))
                {
                    candidate.Weight -= 0.3;

                }
                if (wordAbv1Above1Context.WordBeforeCandidate1 != null && wordAbv1Above1Context.WordBeforeCandidate1.Matches("PO"))
                {
                    candidate.Weight += 0.3;
                }

                if (wordAbv1Above1Context.WordBeforeCandidate1 != null && wordAbv1Above1Context.WordBeforeCandidate1.Matches("ORDER") &&
                   wordAbv1Above1Context.WordBeforeCandidate2 != null && wordAbv1Above1Context.WordBeforeCandidate2.Matches("CUSTOMER", "CUST"))
                {
                    candidate.Weight += 0.3;

                }
                if (wordAbv1Above1Context.WordAboveCandidate1 != null && wordAbv1Above1Context.WordAboveCandidate1.Matches("PACKING", "PACKSLIP", "ACCOUNT", "SALES", "NUMBER"))
                {
                    candidate.Weight -= 0.3;
                    return;
                }
            }
            
            else if (cc.WordAboveCandidate1.Matches("ORDER"))
            {
                var wordAbv1Above1Context = new CandidateContext(this.ctx, cc.WordAboveCandidate1, workdoc,
                    new CandidateContextSettings(new PreservingSequenceSettings[]
                        {
                        })
                        { KeepAllWords = true });
                
                if (wordAbv1Above1Context.WordAboveCandidate1 != null && wordAbv1Above1Context.WordAboveCandidate1.Matches("SALES"))
                {
                    candidate.Weight -= 0.3;
                    }
                if (wordAbv1Above1Context.WordAboveCandidate1 != null && wordAbv1Above1Context.WordAboveCandidate1.Matches("CUSTOMER", "PURCHASE"))
                {
                    candidate.Weight += 0.3;
                }

                if (wordAbv1Above1Context.WordBeforeCandidate1 != null &&
                    wordAbv1Above1Context.WordBeforeCandidate1.Matches("YOUR", "CUSTOMER", "CUST", "PURCHASE"))
                {
                    candidate.Weight += 0.3;
                    return;
                }
            }
            else if (cc.WordAboveCandidate1.Matches("PO"))
            {
                candidate.Weight += 0.2;
                var wordAbv1Above1Context = new CandidateContext(this.ctx, cc.WordAboveCandidate1, workdoc,
                    new CandidateContextSettings(new PreservingSequenceSettings[]
                        { })
                        { KeepAllWords = true });
                if (wordAbv1Above1Context.WordFollowingCandidate != null && wordAbv1Above1Context.WordFollowingCandidate.Matches("BOX"))
                {
                    candidate.Weight -= 0.4;
                    return;
                }

            }
            else if (cc.WordAboveCandidate1.Matches("YOUR", "PURCHASEORDER"))
            {
                candidate.Weight += 0.3;
                return;
                }

            else if (cc.WordAboveCandidate1.Matches("INVOICE", "DATE", "LOT", "OUR", "ACCT", "GROUND", "SLS", "PART", "SHIPMENT", "DELIVERY", "SHIP", "WORK","PHONE","FAX", "ACCOUNT","BOL", "LADING", "BILL", "CHARGE", "CHG", "CHARLOTTE", "DESCRIPTION"))
            {
                candidate.Weight -= 0.1;
                if ((candidate.Top) - (cc.WordAboveCandidate1.Top + cc.WordAboveCandidate1.Height) <= 50)
                {
                    candidate.Weight -= 0.4;
                    return;
                }
            }
            else if (cc.WordAboveCandidate1.Matches("SUPPLIER"))
            {
                var wordAbv1Above1Context = new CandidateContext(this.ctx, cc.WordAboveCandidate1, workdoc,
                    new CandidateContextSettings(new PreservingSequenceSettings[]
                        { })
                        { KeepAllWords = true });
                if (wordAbv1Above1Context.WordFollowingCandidate != null && wordAbv1Above1Context.WordFollowingCandidate.Matches("ORDER"))
                {
                    candidate.Weight -= 0.5;

                }
            }

            }
        }
    }
