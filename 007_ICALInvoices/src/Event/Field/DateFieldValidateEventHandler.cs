/*
 * Validates a date field. The text is normalised through DateUtils for the vendor country and
 * checked as a date; an unparsable date marks the field and its workdoc field invalid. In the
 * verifier, a valid date is written back and accepted. Otherwise ValidateModernDate checks it
 * against the current-month, past-days and future-days limits from the field settings. Its
 * message, with %FLD replaced by the external field name, marks the field invalid.
 */
using System;
using System.Globalization;

using ICAL.ComponentAccess;
using ICAL.Invoices.Component;
using ICAL.Invoices.Util;
using ICAL.Framework.Util;
using ICAL.Invoices.Data;

namespace ICAL.Invoices.Event.Field
{
    /// <summary>
    /// Handles the validation of date formatting for date fields that are on workdoc
    /// </summary>
    public class DateFieldValidateEventHandler : FieldValidateEventHandler
    {
        private DateUtils dateUtils;

        public DateFieldValidateEventHandler(ProjectContext ctx) : base(ctx)
        {
            dateUtils = new DateUtils(Settings);
        }

        protected override void ValidateType(IField field, InvoiceDocument invoiceDoc,
            ref bool isValid,
            FieldSettings fs,
            ref string errMessage,
            string fieldName, string vendorCountry)
        {

            // Every later check uses the normalised text, not the raw field text, and that
            // normalised text is what gets written back.
            string dateText = dateUtils.FormatDate(field.Text, vendorCountry, ctx.ProjectData.IsVerifier);

            if (!dateUtils.IsDate(dateText, true, false))
            {
                isValid = false;
                invoiceDoc.Workdoc.GetField(field.Name).Valid = false;
                field.ErrorDescription = GetErrorMessage(ValidationErrorMessage.DateNotValid, null);
                return;
            }

            if (ctx.ProjectData.IsVerifier)
            {
                field.Text = dateText;
                // The verifier path forces isValid true and clears the error, so the range limits
                // are never applied there.
                isValid = true;
                field.ErrorDescription = "";
            }
            else
            {
                // An empty string from ValidateModernDate means the date passed every enabled
                // limit.
                errMessage = ValidateModernDate(dateText, fs.DateOnlyInCurrentMonth, fs.FutureDays, fs.NoDaysInPast).Replace("%FLD", ctx.FieldNameMapping.GetExternalName(fieldName));
                    
                if (!field.Text.Equals(dateText))
                {
                    field.Text = dateText;
                }

                if (!string.IsNullOrEmpty(errMessage))
                {
                    isValid = false;
                    invoiceDoc.Workdoc.GetField(field.Name).Valid = false;
                    field.ErrorDescription = errMessage;
                    return;
                }                

                // There was no range error, but the caller had already set isValid false, so only
                // the generic field-not-valid message is attached.
                if (!isValid)
                {
                    field.ErrorDescription = GetFieldErrorMessage(ValidationErrorMessage.FieldNotValid, fieldName, "%FLD");
                }
            }
        }

        private string ValidateModernDate(string dateText, bool dateOnlyInCurrentMonth, int futureDays, int noDaysInPast)
        {
            string tmp1 = string.Empty;//string formatted in project
            string tmp2 = string.Empty;//string formatted in project from convertion to internal format
            string tmp3 = string.Empty;//string that represents today formatted in internal format
            string errMessage = string.Empty;

            try
            {
                string dateFormat = Settings.GetStringSetting("DAT", "VERIFIERFORMAT");

                if (string.IsNullOrEmpty(dateFormat))
                {
                    dateFormat = "DDMMYYYY";
                }

                if (dateUtils.IsDate(dateText, true, false))
                {
                    // The internal form is read as day in characters 0-1, month in 3-4 and year in
                    // the last four. So DD/MM/YYYY becomes YYYYMMDD in tmp2, which compares
                    // directly with today's yyyyMMdd text in tmp3.
                    tmp1 = DateUtils.ConvertToInternalFormat(dateText, dateFormat, '/');
                    tmp2 = StringUtils.Right(tmp1, 4) + tmp1.Substring(3, 2) + tmp1.Substring(0, 2);
                    tmp3 = DateTime.Now.ToString("yyyyMMdd");

                    // Only the two month digits are compared, not the year.
                    if (dateOnlyInCurrentMonth && !tmp3.Substring(4, 2).Equals(tmp2.Substring(4, 2)))
                    {
                        errMessage = GetErrorMessage(ValidationErrorMessage.DateNotInCurrentMonth, null);
                        return errMessage;
                    }

                    int noDaysTempValue = 0;

                    // A negative setting disables the past-days limit; 0 makes today the earliest
                    // allowed date.
                    if (noDaysInPast >= 0)
                    {
                        noDaysTempValue = noDaysInPast;
                    }
                    else
                    {
                        noDaysTempValue = -1;
                    }

                    DateTime dtFirstValidDate;
                    DateTime dtReceived = DateTime.ParseExact(tmp2, "yyyyMMdd", CultureInfo.InvariantCulture);

                    if (noDaysTempValue > -1)
                    {
                        // Today is parsed from yyyyMMdd, so it is midnight. With noDaysInPast 30,
                        // the earliest allowed date is midnight 30 days ago, and anything before
                        // it fails.
                        dtFirstValidDate = AddDays(DateTime.ParseExact(tmp3, "yyyyMMdd", CultureInfo.InvariantCulture), -noDaysTempValue);
                        
                        if (dtReceived < dtFirstValidDate)
                        {
                            errMessage = GetErrorMessage(ValidationErrorMessage.DateOutsideOfRange, null);
                            return errMessage;
                        }
                    }

                    int futureDaysTempValue = 0;

                    // A negative futureDays disables the limit; 0 rejects any date after today.
                    if (futureDays >= 0)
                    {
                        futureDaysTempValue = futureDays;
                    }
                    else
                    {
                        futureDaysTempValue = -1;
                    }

                    if (futureDaysTempValue > -1)
                    {
                        dtFirstValidDate = AddDays(DateTime.ParseExact(tmp3, "yyyyMMdd", CultureInfo.InvariantCulture), futureDaysTempValue);
                        
                        if (dtReceived > dtFirstValidDate)
                        {
                            errMessage = GetErrorMessage(ValidationErrorMessage.DateTooFarInFuture, null);
                            return errMessage;
                        }
                        
                    }

                    return errMessage;
                }

                errMessage = GetErrorMessage(ValidationErrorMessage.DateNotValid, null);

                return errMessage;
            }
            catch (Exception ex)
            {
                // errMessage is set only just before each return, so an exception yields the empty
                // string, which the caller treats as no error.
                return errMessage;
            }
        }

        /// <summary>
        /// returns new date with existing date added by days parameter.
        /// if the specified dateTime object ticks is already the max, we return MaxValue instead  
        /// </summary>
        private DateTime AddDays(DateTime dateTime, int days)
        {
            // Keeps the result within DateTime's tick range. If adding the days would fall below
            // tick 0 or above MaxValue, the input date is returned unchanged instead of letting
            // DateTime.AddDays throw.
            long daysToAddTicks = new TimeSpan(days, 0, 0, 0).Ticks;

            // dont allow underflow of date.
            if (days < 0)
            {
                if (dateTime.Ticks + daysToAddTicks >= 0L)
                {
                    return dateTime.AddDays(days);
                }
                return dateTime;  
            }

            DateTime maxDateValue = DateTime.MaxValue;

            if (maxDateValue.Ticks >= dateTime.Ticks + daysToAddTicks)
            {
                return dateTime.AddDays(days);
            }

            return dateTime;
        }
    }
}
