/*
 * Deletes old log rows from the configuration database and prints the purged row count to the
 * console. The number of days to keep comes from the server variable IPADBLOGMESSAGERETENTION.
 */
using System;
using TotalAgility.Sdk;
using Agility.Sdk.Model.Capture;
using Agility.Sdk.Model.Server;
using ICAL.Invoices.Component;
using ICAL.Framework.Database;
using ICAL.Framework.Util;
using ICAL.Framework.Log4net;

namespace ICAL.Invoices.KTA.Logging {
    public class LogMessagePurge {
        /// <summary>
        /// Looks the variable up on the session's server by search text, then keeps only an exact
        /// id match. When nothing matches, the default of 24 days is returned.
        /// </summary>
        private int ReadRetention(string sessionId) {
            int days = 24;
            ServerService service = new ServerService();

            ServerSettingsSummary ss = service.GetServerSettingsSummary(sessionId);
            ServerVariablesFilter vf = new ServerVariablesFilter();
            vf.ServerIdentity = new ServerIdentity() { Id = ss.ServerId };
            vf.SearchText = "IPADBLOGMESSAGERETENTION";

            var variables = service.GetServerVariables(sessionId, vf);

            foreach (var variable in variables) {
                if (variable.Identity.Id == "IPADBLOGMESSAGERETENTION") {
                    days = (int)variable.Value;
                }
            }
            return days;
        }

        public void PurgeDBLogMessages(string sessionId) {
            int days = ReadRetention(sessionId);
            ProjectSettingStore settingStore = InvoicesClientManager.Instance.GetBasicSettings(sessionId);

            int rowsPurged = new LogMessagePurger(InvoicesClientManager.Instance.DatabaseConnectionFactory, settingStore.ConfigDBConnectionString, days).Purge();
            Console.WriteLine(rowsPurged + " rows older than " + days + " purged");
        }
    }
}
