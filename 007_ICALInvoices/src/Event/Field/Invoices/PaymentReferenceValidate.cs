/*
 * Validates invoice payment reference fields. Validate sends the field through the base class's
 * field-settings check. FieldTextFormatting runs the base formatting first, then adds a
 * country-specific check on the entered text. ValidatePaymentReference removes spaces and rejects
 * text that StringUtils.IsNumeric refuses. For DK, FI, NO and SE it runs a modulus 10 check digit
 * through PmtRefCheckDigit on references inside each country's length range. A null or empty
 * country fails with its own message, and any other country passes.
 */
using System;
using System.Linq;
using ICAL.ComponentAccess;
using ICAL.Framework.Event.Field;
using ICAL.Framework.UserInteraction;
using ICAL.Invoices.Data;
using ICAL.Framework.Util;

namespace ICAL.Invoices.Event.Field.Invoices
{
    public class PaymentReferenceValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
    {
        public PaymentReferenceValidate(ProjectContext ctx) : base(ctx) 
        {
        }
        
        public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
        {
            // Hands the fixed arguments true, false and null to the base overload, which carries
            // out the pre-check.
            PreValidate(workdoc, field, ref valid, true, false, null);
        }

        public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
        {
            ICAL.Invoices.InvoiceDocument idoc = new ICAL.Invoices.InvoiceDocument(ctx, workdoc);
            ValidateWithFieldSettings(field, idoc, ref valid); // this may set valid = false
        }

        public override FieldState FieldTextFormatting(ITextContainer textContainer, string fieldName, FieldSettings fs, string country)
        {
            // The base result is kept, so this method can only add a failure and never clears one
            // found by the base formatting.
            FieldState fieldState = base.FieldTextFormatting(textContainer, fieldName, fs, country);
            
            string tcText = textContainer.Text;
            string payRefError = "";
            if (!ValidatePaymentReference(tcText, country, ref payRefError, fieldName))
            {
                fieldState.Valid = false;

                // Only the unset-country case fills payRefError. A failed check digit or
                // non-numeric text gets the generic message instead.
                if (payRefError.Length > 0)
                {
                    fieldState.Message = payRefError;
                }
                else
                {
                    fieldState.Message = GetFieldErrorMessage(174, fieldName, "%FLD"); //"{0} is not valid. Please enter the correct reference number."
                }
            }
            return fieldState;
        }

        private bool ValidatePaymentReference(string payRef, string country, ref string payRefError,string fieldName)
        {
            //Return true = valid, false = invalid

            int refLength = 0;
            
            try
            {
                // References are often written in spaced groups, so spaces are removed before the
                // digit test and the length count.
                payRef = payRef.Replace(" ", "");
                    if (!StringUtils.IsNumeric(payRef, false))
                    {
                        return false;
                    }
                refLength = payRef.Length;

                switch (country)
                {
                    // Only lengths 15 to 16 are checked. Any other length is accepted unchanged,
                    // and the same pattern holds for the other countries' ranges.
                    case "DK":
                        //15 or 16 digits with no space.
                        if (refLength > 14 && refLength < 17)
                        {
                            // A failed check digit breaks out of the switch to the final return
                            // false.
                            if (PmtRefCheckDigit(payRef, "212"))
                                return true;
                        }
                        else
                            return true;
                        break;
                    // Finnish references of 5 to 20 digits use the 7-3-1 weighting.
                    case "FI":
                        if (refLength > 4 && refLength < 21)
                        {
                            if (PmtRefCheckDigit(payRef, "731"))
                                return true;
                        }
                        else
                            return true;
                        break;
                    // Norway and Sweden share the same 2 to 25 digit range and the same 2-1-2
                    // weighting.
                    case "NO":
                        if (refLength > 1 && refLength < 26)
                        {
                            if (PmtRefCheckDigit(payRef, "212"))
                                return true;
                        }
                        else
                            return true;
                        break;
                    case "SE":
                        if (refLength > 1 && refLength < 26)
                        {
                            if (PmtRefCheckDigit(payRef, "212"))
                                return true;
                        }
                        else
                            return true;
                        break;
                    default:
                        //If no country then invalid, other countries are not validated.
                        if (string.IsNullOrEmpty(country))
                        {
                            payRefError = GetFieldErrorMessage(175, fieldName, "%FLD"); //Country not configured. Could not validate {0}.
                            return false;
                        }
                        return true;
                }
                // Reached only when a country check digit fails.
                return false;
            }
            catch(Exception)
            {
                // Any exception counts as invalid, for example a null payRef throwing on Replace.
                return false;
            }
        }

        private bool PmtRefCheckDigit(string payRef, string payMethod)
        {
            //modulus 10 (Payment method 212 and 731)

            //Compute check digit using the Luhn Algorithm
            //    Weighting pattern 212 for Norwegian and Sweedish check digit.
            //Values
            //For 0-4, multiply with 2;
            //For 5 - 9, multiply with 2 and then – 9

            //Weighting pattern 731 for Finnish check digit.
            int[] payRefNums = null;
            int payRefNumsCnt = 0;
            int checkSum = 0;
            int i = 0;
            int calcStep = 0;
            int calcNextStep = 0;
            
            try
            {
                payRefNumsCnt = payRef.Length;
                // Each character becomes its digit value. A non-digit makes int.Parse throw, which
                // the catch below turns into false.
                payRefNums = payRef.ToCharArray().Select(o => int.Parse(o.ToString())).ToArray();

                switch (payMethod)
                {
                    case "212":
                        // Weights are applied from the rightmost digit. calcNextStep holds the
                        // weight for the next digit to the left, giving 1, 2, 1, 2 and so on.
                        calcStep = 1;
                        calcNextStep = calcStep;
                        for (i = payRefNumsCnt - 1; i >= 0; i--)
                        {
                            if (calcStep == 1)
                            {
                                checkSum = checkSum + payRefNums[i];
                                calcNextStep = 2;
                            }
                            else if (calcStep == 2)
                            {
                                // A doubled digit of 5 or more drops 9, which equals the sum of
                                // its two digits. Example: "18" gives 8×1 + 1×2 = 10, which is
                                // valid.
                                if (payRefNums[i] < 5)
                                    checkSum = checkSum + (payRefNums[i] * 2);
                                else
                                    checkSum = checkSum + (payRefNums[i] * 2 - 9);

                                calcNextStep = 1;
                            }
                            calcStep = calcNextStep;
                        }
                        break;
                    case "731":
                        calcStep = 1;
                        calcNextStep = calcStep;
                        for (i = payRefNumsCnt - 1;i >=0;i--)
                        {
                            if (calcStep == 1)
                            {
                                checkSum = checkSum + payRefNums[i];
                                // The cycle from the right is 1, 7, 3 and repeats. Example: "1232"
                                // gives 2×1 + 3×7 + 2×3 + 1×1 = 30, which is valid.
                                calcNextStep = 7;
                            }
                            else if (calcStep == 3)
                            {
                                checkSum = checkSum + (payRefNums[i] * 3);
                                calcNextStep = 1;
                            }
                            else if (calcStep == 7)
                            {
                                checkSum = checkSum + (payRefNums[i] * 7);
                                calcNextStep = 3;
                            }
                            calcStep = calcNextStep;
                        }
                        break;                       
                } //end switch

                // The reference passes when the weighted sum, which includes the last digit as its
                // check digit, is a multiple of 10.
                if (checkSum % 10 == 0)
                    return true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

    } 
}
