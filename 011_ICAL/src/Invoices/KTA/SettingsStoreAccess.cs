/*
 * Reads invoice settings along two routes. The document route borrows a pooled InvoicesClient for
 * the document and reads its project settings. The client-id route goes straight to the manager's
 * settings store, with an empty id meaning client 0. Typed getters turn a missing setting into
 * String.Empty or false rather than null. The partition getters return null unless a document id
 * is given and the matching filtering switch is on.
 */
using ICAL.Framework.Settings;
using ICAL.Invoices.Data;
using ICAL.KTAAccess;
using System;
using System.Collections.Generic;

namespace ICAL.Invoices.KTA
{
    public class SettingsStoreAccess
    {
        /// <summary>
        /// With a document id, the setting comes from the document's project context and the
        /// borrowed client is released in finally. Without one, the manager's basic settings are
        /// used instead.
        /// </summary>
        private ISettingSimple GetSetting(string sessionId, string documentId, string groupName, string keyName)
        {
            if (!String.IsNullOrEmpty(documentId))
            {
                Document doc = new Document(sessionId, documentId);
                InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, "EN");
                try
                {
                    return client.ProjectContext.Settings.GetSetting(groupName, keyName);
                }
                finally
                {
                    InvoicesClientManager.Instance.ReleaseClient(client);
                }
            }

            return InvoicesClientManager.Instance.GetBasicSettings(sessionId).GetSetting(groupName, keyName);
        }

        /// <summary>
        /// An empty client id means client 0; any other value goes through Int32.Parse, so
        /// non-numeric text throws.
        /// </summary>
        private ISettingSimple GetSettingByClientId(string sessionId, string clientId, string groupName, string keyName)
        {
            return InvoicesClientManager.Instance.GetSettingsStore(sessionId, String.IsNullOrEmpty(clientId) ? 0 : Int32.Parse(clientId)).GetSetting(groupName, keyName);
        }

        /// <summary>
        /// Always goes through the document, with no fallback for an empty id as GetSetting has,
        /// and returns the ClientData of the document's project settings.
        /// </summary>
        public ClientData GetClientData(string sessionId, string documentId)
        {
            Document doc = new Document(sessionId, documentId);
            InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, "EN");
            try
            {
                return client.ProjectContext.Settings.ClientData;
            }
            finally
            {
                InvoicesClientManager.Instance.ReleaseClient(client);
            }
        }

        public ClientData GetClientDataForClient(string sessionId, string clientId)
        {
            return InvoicesClientManager.Instance.GetSettingsStore(sessionId, String.IsNullOrEmpty(clientId) ? 0 : Int32.Parse(clientId)).ClientData;
        }

        /// <summary>
        /// A setting that does not exist yields String.Empty, not null.
        /// </summary>
        public string GetStringSetting(string sessionId, string documentId, string groupName, string keyName)
        {
            ISettingSimple setting = GetSetting(sessionId, documentId, groupName, keyName);
            if (setting == null)
            {
                return String.Empty;
            }
            return setting.GetStringValue();
        }

        public string GetStringSettingForClient(string sessionId, string clientId, string groupName, string keyName)
        {
            ISettingSimple setting = GetSettingByClientId(sessionId, clientId, groupName, keyName);
            if (setting == null)
            {
                return String.Empty;
            }
            return setting.GetStringValue();
        }

        /// <summary>
        /// A setting that does not exist yields false.
        /// </summary>
        public bool GetBooleanSetting(string sessionId, string documentId, string groupName, string keyName)
        {
            ISettingSimple setting = GetSetting(sessionId, documentId, groupName, keyName);
            if (setting == null)
            {
                return false;
            }
            return setting.GetBooleanValue();
        }

        public bool GetBooleanSettingForClient(string sessionId, string clientId, string groupName, string keyName)
        {
            ISettingSimple setting = GetSettingByClientId(sessionId, clientId, groupName, keyName);
            if (setting == null)
            {
                return false;
            }
            return setting.GetBooleanValue();
        }

        /// <summary>
        /// Borrows and releases a client on each call through GetClientData, so reading several
        /// flags costs one borrow each.
        /// </summary>
        public bool IsForceVerify(string sessionId, string documentId)
        {
            return GetClientData(sessionId, documentId).ForceVerify;
        }

        public bool BypassValidationEnabled(string sessionId, string documentId)
        {
            return GetClientData(sessionId, documentId).BypassValidationEnabled;
        }

        public List<ClientData> GetClients(string sessionId)
        {
            return InvoicesClientManager.Instance.GetClients(sessionId);
        }

        /// <summary>
        /// Copies the ids in the same order as GetClients; for example clients with ids 3 and 7
        /// give [3, 7].
        /// </summary>
        public Int32[] GetClientIDs(string sessionId)
        {
            List<ClientData> clients = GetClients(sessionId);
            Int32[] ids = new Int32[clients.Count];
            for (int i = 0; i < clients.Count; i++)
            {
                ids[i] = clients[i].ClientID;
            }
            return ids;
        }

        /// <summary>
        /// Returns the vendor partition number as text, for example 5 as "5". Null is returned when
        /// no document id is given or when GRL/ActivateVendorFiltering is off, which is its
        /// default.
        /// </summary>
        public string GetVendorPartition(string sessionId, string documentId)
        {
            if (!String.IsNullOrEmpty(documentId))
            {
                Document doc = new Document(sessionId, documentId);
                InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, "EN");
                try
                {
                    if (client.ProjectContext.Settings.GetBooleanSetting("GRL", "ActivateVendorFiltering", false))
                    {
                        int partition = client.ProjectContext.Settings.ClientData.VendorPartition;
                        return partition.ToString();
                    }
                }
                finally
                {
                    InvoicesClientManager.Instance.ReleaseClient(client);
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetVendorPartition, but governed by GRL/ActivateEmployeeFiltering and
        /// returning the employee partition.
        /// </summary>
        public string GetEmployeePartition(string sessionId, string documentId)
        {
            if (!String.IsNullOrEmpty(documentId))
            {
                Document doc = new Document(sessionId, documentId);
                InvoicesClient client = InvoicesClientManager.Instance.GetClient(sessionId, doc, false, "EN");
                try
                {
                    if (client.ProjectContext.Settings.GetBooleanSetting("GRL", "ActivateEmployeeFiltering", false))
                    {
                        int partition = client.ProjectContext.Settings.ClientData.EmployeePartition;
                        return partition.ToString();
                    }
                }
                finally
                {
                    InvoicesClientManager.Instance.ReleaseClient(client);
                }
            }
            return null;
        }
    }
}
