/*
 * Provides document-status, archive, delete and folder-structure operations that all have fixed
 * results and read none of their arguments. The status updates and both Delete overloads return
 * true, EarlyArchive returns null, IsCodeActivated returns false, and the two folder-structure
 * methods do nothing.
 */
using ICAL.Invoices.Connector;

namespace ICAL.Invoices.KTA.Connector
{
    public class PerceptiveContent
    {
        public bool UpdateStatus(string sessionId, string documentId, int status, string jobId)
        {
            return true;
        }

        public bool UpdateStatusOfFolder(string sessionId, string folderId, int status, string jobId)
        {
            return true;
        }

        public string EarlyArchive(string sessionId, string documentId, string jobId)
        {
            return null;
        }

        public bool Delete(string sessionId, string documentId)
        {
            return true;
        }

        public bool Delete(string sessionId, string contentDocId, string documentClass, string clientId)
        {
            return true;
        }


        public void RecordFolderStructure(string sessionId, string folderId)
        {
        }

        public void UpdateFolderStructure(string sessionId, string folderId, string jobId)
        {
        }

        /// <summary>
        /// Callers therefore see every code as not activated, whatever folder or code they pass.
        /// </summary>
        public bool IsCodeActivated(string sessionId, string folderId, string code)
        {
            return false;
        }
    }
}
