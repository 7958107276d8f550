/*
 * Provides a shared base for invoice processing code, reading settings, the project, the logger,
 * user exits and reference data from one ProjectContext passed to the constructor. The error
 * message lookup is built when the object is constructed. The file name extractor is created on
 * its first use. The default invalid reason text is read from the settings each time it is
 * requested. Free-text charge descriptions are matched against the aliases of the misc charges
 * categories to find a charge code.
 */
using System;
using ICAL.Invoices.Util;
using ICAL.Invoices.Component;
using ICAL.ComponentAccess;
using Logging = ICAL.Framework.Logger;
using ICAL.Invoices.Data;

namespace ICAL.Invoices
{
    public class InvoicesBase
    {
        /// <summary>
        /// Context shared with subclasses; each property below reads straight through it, so
        /// changes to the context show up at once.
        /// </summary>
        protected ProjectContext ctx;
        protected UserExitRegistry UserExits { get { return ctx.UserExits; } }
        protected IProjectSettingStore Settings
        {
            get { return ctx.Settings; }
        }
        public IProject Project { get { return ctx.Project; } }
        protected Logging.ILogger Log { get { return ctx.Log; } }

        private FilenamePartExtractor filenamePartExtractor;
        private TextMessageLookup errorMessageLookup;

        private string invalidReasonNone;
        protected string InvalidReasonNone
        {
            get
            {
                // Looked up again on every read, so a changed setting takes effect without
                // rebuilding; "NONE" is used when the setting lookup with a null default gives
                // null.
                if (ctx.Settings.GetStringSetting("IVR", "DEFAULTTETXT", null) != null)
                    invalidReasonNone = ctx.Settings.GetSetting("IVR", "DEFAULTTETXT").GetStringValue();
                else invalidReasonNone = "NONE";

                return invalidReasonNone;
            }
        }

        public InvoicesBase(ProjectContext ctx)
        {
            this.ctx = ctx;
            // Built once, here in the constructor, so GetErrorMessage can rely on it.
            this.errorMessageLookup = new TextMessageLookup(ctx.Settings, "ERR", ctx.ProjectData, true);
        }

        protected string ExtractFromFileName(string fileNamePartIdentifier, string filename)
        {
            // Created on first use and reused for every later call.
            if (filenamePartExtractor == null)
            {
                filenamePartExtractor = new FilenamePartExtractor(ctx.Settings, ctx.Log);
            }

            return filenamePartExtractor.ExtractFromFileName(fileNamePartIdentifier, filename);
        }

        /// <summary>
        /// A null language is passed through unchanged to the lookup.
        /// </summary>
        protected string GetErrorMessage(int errorCode, string language = null)
        {
            return errorMessageLookup.GetText(errorCode, language);
        }

        public void log(string message)
        {
            Log.Info(message);
        }

        /// <summary>
        /// Returns the first category, in lookup order, with an alias found as a whole word; the
        /// result carries the upper-cased alias, not the input text. Null or empty input returns
        /// null without touching the lookup.
        /// </summary>
        protected MiscCharges GetMiscChargesByDescription(string description)
        {
            if (String.IsNullOrEmpty(description)) return null;

            // Only the description has dots and commas stripped; aliases are just upper-cased, so
            // an alias containing a dot or comma can match only through the space-bounded checks.
            description = description.ToUpper();
            description = description.Replace(".", "");
            description = description.Replace(",", "");

            foreach (var miscCharges in ctx.MiscChargesCategoryLookup.GetMiscChargesCategories())
                foreach (var alias in miscCharges.Alias)
                {
                    var alias2 = alias.ToUpper();
                    if (description == alias2 || description.Contains(" " + alias2 + " "))
                    {
                        return new MiscCharges { Code = miscCharges.Code, Description = alias2 };
                    }
                    else if (description.Length > alias.Length )
                    {
                        if (description.StartsWith(alias2 + " ") || description.EndsWith(" " + alias2))
                        {
                            return new MiscCharges { Code = miscCharges.Code, Description = alias2 };
                        }
                    }

                }

            return null;
        }

    }
}
