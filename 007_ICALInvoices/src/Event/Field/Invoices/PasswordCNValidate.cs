/*
 * Validates a Chinese tax password field. The field-settings check runs first. If the PasswordCN
 * settings are active and the text has non-space characters, the length without spaces must appear
 * in a configured list. Each character must then be a digit, a space or one of the configured
 * special characters. Each failing check sets its own error message.
 */
namespace ICAL.Invoices.Event.Field.Invoices
{
    using System;
    using Framework.Event.Field;
    using Framework.Util;
    using ICAL.ComponentAccess;
    using ICAL.Framework.UserInteraction;

    public class PasswordCNValidate : TextFieldValidateEventHandler, IFieldValidateEventHandler
    {
        public PasswordCNValidate(ProjectContext ctx) : base(ctx)
        {
        }

        public override void PreValidate(IWorkdoc workdoc, IField field, ref bool valid)
        {
            PreValidate(workdoc, field, ref valid,
                true, false, null);
        }

        public void Validate(IWorkdoc workdoc, IField field, ref bool valid, IUIContext uiContext = null)
        {
            var doc = new InvoiceDocument(ctx, workdoc);
            ValidateWithFieldSettings(field, doc, ref valid);

            var passwordCNSettings = ctx.FieldSettingsLookup.GetFieldSettings("PasswordCN");
            // Spaces are ignored when counting length. Null text counts as 0, and 0 skips the
            // extra checks.
            var length = field.Text?.Replace(" ", "").Length ?? 0;

            if (passwordCNSettings == null || !passwordCNSettings.Active || length <= 0) return;

            var entered = false;
            var len = 0;

            // The allowed lengths are a comma-separated setting, for example "16,20". Entries that
            // are not integers are skipped. An empty setting allows no length, so any non-empty
            // password then fails.
            foreach (var l in
                StringUtils.Split(Settings.GetStringSetting("TAX", "CNPasswordValidLengths", ""), ',', false))
            {
                if (int.TryParse(l, out len) && int.Parse(l) == length)
                {
                    entered = true;
                    break;
                }
            }

            if (!entered)
            {
                // Error 215, with %LNG replaced by the raw list of allowed lengths.
                valid = false;
                field.ErrorDescription = GetFieldErrorMessage(215, field.Name, "%FLD")
                    .Replace("%LNG", Settings.GetStringSetting("TAX", "CNPasswordValidLengths", ""));
                return;
            }

            // Spaces are allowed anywhere in the text. Every character that is not allowed marks
            // the field invalid and sets error 216, with %CHR replaced by the allowed special
            // characters.
            for (var i = 0; i < field.Text.Length; i++)
            {
                var specials = Settings.GetStringSetting("TAX", "CNPasswordSpecials", "");
                var c = field.Text[i];
                if (char.IsDigit(c) == false && c != ' ' && specials.IndexOf(c) < 0)
                {
                    valid = false;
                    field.ErrorDescription = GetFieldErrorMessage(216, field.Name, "%FLD")
                        .Replace("%CHR", Settings.GetStringSetting("TAX", "CNPasswordSpecials", ""));
                }
            }
        }
    }
}
