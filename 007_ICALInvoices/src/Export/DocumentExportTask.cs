/*
 * Provides the shared base for tasks run on an exported document, with defaults that subclasses
 * override: invoices only, no PDF, no move, and an Execute that does nothing. ReadPO gathers
 * purchase-order keys from the PO field, and optionally from its candidates and the line-item
 * table. A user exit may adjust these keys, and each one is then looked up through the context's
 * export lookup. Two helpers, driven by REP settings, build an archive link for a document ID and
 * copy the document image into a storage directory.
 */
using System;
using System.Collections.Generic;
using ICAL.ComponentAccess;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Util;
using System.IO;
using ICAL.Framework.Util;

namespace ICAL.Invoices.Export
{
    ///
    /// This class encapsulates the extract functions that can be performed
    /// when the result is exported. For example, delivery notes and audit
    /// notes. This class is intended to be sub-classed to create a
    /// class for each extraction that must be performed.
    ///
    /// Some functions in the class attempt to cache. When objects are cached
    /// the code must ensure that the cache is re-read whenever there is a
    /// chance that the cached objects are no longer valid. The cache is
    /// specifally intended to prevent repeated access to the same objects.
    ///
    public abstract class DocumentExportTask : InvoicesBase
    {
        /// <summary>
        /// GenerateDocLink replaces this text in the REP ArchiveURL setting with the document ID.
        /// The match happens after the whole URL is uppercased, so the placeholder is found in any
        /// letter case.
        /// </summary>
        public const string ArchiveURL_DocID_Placeholder = "XXXXX";

        protected DocumentExportTask(ProjectContext ctx)
            : base(ctx)
        {
        }

        public virtual bool ExecuteForInvoicesOnly
        {
            get
            {
                return true;
            }
        }

        public virtual bool RequiresPDF
        {
            get
            {
                return false;
            }
        }

        public virtual bool RequiresMove
        {
            get
            {
                return false;
            }
        }

        public virtual void Execute(ExportDocument doc, string path)
        {
        }

        /// <summary>
        /// Returns null when the document has no PO field, and otherwise a list that may be empty.
        /// Keys are kept unique by POKey equality, so a PO number that appears in the field, a
        /// candidate and line items is added only once.
        /// </summary>
        public List<PurchaseOrder> ReadPO(ExportDocument doc, VendorAddress address)
        {
            List<PurchaseOrder> pos = new List<PurchaseOrder>();

            POUtils utils = new POUtils(Settings);
            List<POKey> poKeys = new List<POKey>();
            IField field = doc.GetField(FieldNames.PONumber);
            if (field == null)
            {
                return null;
            }

            poKeys.Add(utils.BuildPOKey(field.Text, doc));

            // look for multiple POs in LPR
            if (Settings.GetBooleanSetting("LPR", "CheckForMultiplePOs", false))
            {
                ICandidate candidate;
                bool pairPO;
                POKey poKey;
                for (int i = 0; i < field.Candidates.Count; i++)
                {
                    candidate = field.Candidates[i];
                    if (!string.IsNullOrEmpty(candidate.Text))
                    {
                        poKey = utils.BuildPOKey(candidate.Text, doc);
                        pairPO = poKeys.Contains(poKey);
                        if (!pairPO)
                        {
                            // A candidate at the same page, left and top as the field is treated
                            // as the field's own value and is not added, even if its key differs.
                            pairPO = field.PageIndex == candidate.PageIndex && field.Left == candidate.Left
                                    && field.Top == candidate.Top;
                        }
                        if (!pairPO)
                        {
                            poKeys.Add(poKey);
                        }
                    }
                }

                if (doc.FieldExists(FieldNames.LineItems))
                {
                    ITable table = doc.GetField(FieldNames.LineItems).Table;
                    string linePO;
                    // Line-item PO values come from the column named LineItemColumnNames.PO; when
                    // that column or the table is missing, none are added.
                    int index = FindCellColumnIndex(LineItemColumnNames.PO, table);

                    if (index != -1)
                    {
                        for (int i = 0; i < table.RowCount; i++)
                        {
                            linePO = table.GetCellText(index, i);
                            if (!String.IsNullOrEmpty(linePO))
                            {
                                poKey = utils.BuildPOKey(linePO, doc);
                                if (!poKeys.Contains(poKey))
                                {
                                    poKeys.Add(poKey);
                                }
                            }

                        }
                    }
                }
            }

            IPOKey[] currentPOKeys = poKeys.ToArray();
            // The user exit receives the final key array by ref and may replace or change it; the
            // lookups use whatever array it leaves.
            if (ctx.UserExits.LinePairingPOs != null)
            {
                ctx.UserExits.LinePairingPOs(doc.Workdoc, ref currentPOKeys);
            }

            // A PO that is not found is skipped and the next key is tried. An ICALException stops
            // all remaining lookups, records its message in ExportError and returns the POs found
            // so far; without an export lookup the list comes back empty.
            try
            {
                if (ctx.PurchaseOrderLookupExport != null)
                {
                    foreach (POKey key in currentPOKeys)
                    {
                        try
                        {
                            PurchaseOrder purchaseOrder = ctx.PurchaseOrderLookupExport.GetPurchaseOrder(doc, key, true);
                            if (purchaseOrder != null)
                            {
                                pos.Add(purchaseOrder);
                            }
                        }
                        catch (PONotFoundException)
                        {
                        }
                    }
                }
            }
            catch (Framework.ICALException e)
            {
                doc.ExportError = e.Message;
            }
            return pos;
        }

        /// <summary>
        /// Returns the index of the first column whose name equals name exactly, or -1 for a null
        /// table or when no column matches.
        /// </summary>
        private int FindCellColumnIndex(string name, ITable table)
        {
            if (table == null)
            {
                return -1;
            }

            for (int i = 0; i < table.ColumnCount; i++)
            {
                if (table.GetColumnName(i) == name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The whole URL is uppercased before the placeholder is replaced, so the document ID keeps
        /// its case: "a/view?id=XXXXX" with ID "ab12" gives "A/VIEW?ID=ab12". A missing ArchiveURL
        /// gives an empty link, which the user exit can still set.
        /// </summary>
        protected string GenerateDocLink(string docId)
        {
            string archiveUrl = Settings.GetStringSetting("REP", "ArchiveURL");
            string docLink = archiveUrl != null ? archiveUrl.ToUpper().Replace(ArchiveURL_DocID_Placeholder, docId) : string.Empty;

            if (ctx.UserExits.EditDocumentWebLink != null)
            {
                ctx.UserExits.EditDocumentWebLink(ref docLink, docId);
            }

            return docLink;
        }

        /// <summary>
        /// Copies the workdoc's first file, GetDocFileName(0), into REP StorageDirectory, adding a
        /// trailing backslash when needed, and returns the stored path. An existing file of that
        /// name is kept rather than overwritten, and its path is still returned. Without the
        /// setting the result is null, and any failure is rethrown as an ExportException with " -
        /// storage directory" appended.
        /// </summary>
        protected string CopyImageToStorageDirectory(ExportDocument doc)
        {
            string storageDirectory = Settings.GetStringSetting("REP", "StorageDirectory");
            if (storageDirectory != null)
            {
                try
                {
                    if (!storageDirectory.EndsWith(@"\"))
                    {
                        storageDirectory += @"\";
                    }
                    String tifffilename = doc.Workdoc.GetDocFileName(0);
                    String originalfilename = Path.GetFileName(tifffilename);
                    if (!File.Exists(storageDirectory + originalfilename))
                    {
                        File.Copy(tifffilename, storageDirectory + originalfilename);
                    }
                    return storageDirectory + originalfilename;
                }
                catch (Exception e)
                {
                    throw new ExportException(e.Message + " - storage directory");
                }
            }
            return null;
        }
    }
}
