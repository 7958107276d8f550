namespace ICAL.Invoices.SAP
{
    /// <summary>
    /// Names of the settings that the SAP components read.
    /// </summary>
    public static class SettingNames
    {
        public const string ActivateLog = "ActivateLog";
        public const string ConvertWBSElements = "ConvertWBSElements";
        public const string EncryptedPassword = "EncryptedPassword";
        public const string Password = "Password";
        public const string RFCReadTableFunction = "RFCReadTableFunction";
    }
}
