using ICAL.Framework.SAP;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Component;

namespace ICAL.Invoices.SAP
{
    /// <summary>
    /// Connection factory for the SAP connection. Provides access to SAP and RFC destinations at either system level or within SAP.
    /// </summary>
    public class SAPUserExitConnectionFactory : SAPConnectionFactory
    {
        private UserExitRegistry userExitRegistry;
        private IProjectSettingStore settings;

        /// <summary>
        /// Constructor for SAPConnectionFactory
        /// </summary>
        /// <param name="settings">Settings for the project</param>
        public SAPUserExitConnectionFactory(IProjectSettingStore settings, IPasswordDecrypter passwordDecrypter, UserExitRegistry userExitRegistry)
            : base(settings, passwordDecrypter)
        {

            this.userExitRegistry = userExitRegistry;
            this.settings = settings;
        }

        /// <summary>
        /// Retrieve the unencrypted SAP password based on parameters in IProjectSettingStore.
        /// </summary>
        /// <returns>The SAP password</returns>
        public override string GetPassword()
        {
            // Order of precedence: a non-empty user-exit password, then a non-empty decrypted
            // encrypted password, then the plain password setting, which may be null.
            string sapPassword = settings.GetStringSetting(CategoryNames.SAP, SettingNames.Password, null);

            string userExitedPassword = string.Empty;

            (userExitRegistry.SetSAPPassword)?.Invoke(ref userExitedPassword);
            {
                if (!string.IsNullOrEmpty(userExitedPassword))
                {
                    return userExitedPassword;
                }
            }


            // A non-empty encrypted password setting always replaces the plain one, even when both
            // are set.
            if (!string.IsNullOrEmpty(settings.GetStringSetting(CategoryNames.SAP, SettingNames.EncryptedPassword, null)))
            {
                sapPassword = settings.GetStringSetting(CategoryNames.SAP, SettingNames.EncryptedPassword, null);
                sapPassword = DecryptPassword(sapPassword);
            }

            return sapPassword;
        }
    }
}
