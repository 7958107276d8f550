/*
 * Presents a capture document held by a remote document service through the IWorkdoc interface.
 * Data is loaded lazily and cached, and writes are held back until SubmitChanges. Document wraps a
 * CoreDocument, which owns the service client and the session and document ids, and which fetches
 * pages and words on demand. On top of that, Document caches the document data, the field names,
 * the joined text, field wrappers, and storage (text extension) values keyed by prefix plus name.
 * Field and storage edits stay local until SubmitChanges sends field properties first, then field
 * statuses, then modified storage values; DocWord exposes one SDK word as IWord.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICAL.ComponentAccess;
using System.Diagnostics;
using Agility.Sdk.Model.Capture;

namespace ICAL.KTAAccess
{
    public partial class Document : IWorkdoc, IComponentWrapper
    {
        /// <summary>
        /// Status codes used in the FieldStatus entries built by SubmitChanges. A valid non-table
        /// field gets two entries: a manual-override entry with value true, then a verified entry.
        /// </summary>
        const short StatusFailed = 0;
        const short StatusVerified = 1;
        const short StatusManualOverride = 6;

        /// <summary>
        /// Holds the session, the id, the service client and the lazily loaded pages and words. The
        /// copy constructor passes on the same instance, so both wrappers share those loaded
        /// collections.
        /// </summary>
        CoreDocument document;
        public string Id { get { return document.DocumentID; } }
        public string DocClassName
        {
            get
            {
                return this.DocumentData.DocumentType.Identity.Name;
            }
        }
        public int FieldCount
        {
            get
            {
                return this.FieldNames.Count;
            }
        }
        public int PageCount
        {
            get
            {
                return document.Pages.Count();
            }
        }

        internal TotalAgility.Sdk.CaptureDocumentService DocumentService { get { return document.DocumentService; } }
        public string SessionId { get { return document.SessionId; } }
        /// <summary>
        /// Storage values keyed by prefix plus field name; for example "XValue." and "Filename"
        /// give the key "XValue.Filename". A key mapped to null records a load that threw, so later
        /// reads return null without asking the service again.
        /// </summary>
        Dictionary<string, StorageField> storageFields = new Dictionary<string, StorageField>();

        /// <summary>
        /// Fetched on the first read of DocumentData and then kept for the life of this instance;
        /// it is not refreshed afterwards.
        /// </summary>
        Agility.Sdk.Model.Capture.Document documentData;
        /// <summary>
        /// Set by every SetStorageFieldValue call. SubmitChanges looks at storageFields only when
        /// this is true.
        /// </summary>
        private bool storageFieldsModified;
        List<TextLine> textLines;
        /// <summary>
        /// Field wrappers by name, filled by GetField and PreloadFields. SubmitChanges walks every
        /// entry to collect property and status changes.
        /// </summary>
        Dictionary<string, IField> fieldCache = new Dictionary<string, IField>();
        List<string> fieldNames;
        string text;
        public Document(string sessionId, string documentId)
        {
            document = new CoreDocument(sessionId, documentId);
        }

        public Document(Document doc)
        {
            document = doc.CoreDocument;
        }


        /// <summary>
        /// A non-empty storage value "XValue.Filename" takes priority. When it is null, empty or
        /// failed to load, the file name comes from the service through CoreDocument.
        /// </summary>
        public string FileName
        {
            get
            {
                string fileName = GetStorageFieldValue("Filename");
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = this.CoreDocument.FileName;
                }
                return fileName;
            }
        }

        public CoreDocument CoreDocument
        {
            get { return document; }
            set { document = value; }
        }

        /// <summary>
        /// The first read triggers a GetDocument call on the service, and that result is reused
        /// after that.
        /// </summary>
        internal Agility.Sdk.Model.Capture.Document DocumentData
        {
            get
            {
                if (documentData == null)
                {
                    documentData = DocumentService.GetDocument(SessionId, null, Id);
                }
                return documentData;
            }
        }

        /// <summary>
        /// Built once from DocumentData.Fields, in the order the service returns them, and is an
        /// empty list when Fields is null. FieldCount and GetField(int) both depend on this list
        /// and its order.
        /// </summary>
        public List<string> FieldNames
        {
            get
            {
                if (fieldNames == null)
                {
                    Agility.Sdk.Model.Capture.Document doc = DocumentData;
                    List<string> result = new List<string>();
                    if (doc.Fields != null)
                    {
                        foreach (RuntimeFieldData field in doc.Fields)
                        {
                            result.Add(field.Name);
                        }
                    }
                    fieldNames = result;
                }
                return fieldNames;
            }
        }

        /// <summary>
        /// Each word's text is followed by one space, so the words "a" and "b" give "a b " with a
        /// trailing space. A document with no words gives an empty string. The first read forces
        /// CoreDocument to load every page's words.
        /// </summary>
        public string Text
        {
            get
            {
                if (text == null)
                {
                    StringBuilder textBuilder = new StringBuilder();
                    foreach (Word word in document.Words)
                    {
                        textBuilder.Append(word.Text);
                        textBuilder.Append(' ');
                    }
                    text = textBuilder.ToString();
                }
                return text;
            }
        }
        public int TextBlockCount
        {
            get
            {
                return 0;
            }
        }
        public int TextLineCount
        {
            get
            {
                // textLines must be filled before its count is read.
                ResolveTextLines();
                return textLines.Count;
            }
        }
        public int WordCount
        {
            get
            {
                // Reading Words loads the words of all pages on first use.
                return CoreDocument.Words.Count;
            }
        }
        public void AnalyzeBlocks(double xDist, double yDist)
        {
        }

        public void AnalyzeLines()
        {
        }

        public bool FieldExists(string fieldName)
        {
            return this.FieldNames.Contains(fieldName);
        }

        public ICandidateList GetCandidateList(string name)
        {
            // Goes through the field cache, so the candidates come from the same wrapper that
            // later edits use.
            IField f = GetField(name);
            if (f == null)
            {
                return null;
            }
            else
            {
                return f.Candidates;
            }
        }

        public string GetDocFileName(int docIndex)
        {
            // docIndex is used directly as an index into the page collection, so an out-of-range
            // value throws from that collection.
            return document.Pages[docIndex].ImageId;
        }

        /// <summary>
        /// Accepts either a string name or an int index into FieldNames; for example, GetField(2)
        /// resolves FieldNames[2] and then proceeds as a lookup by name. A null or any other type
        /// throws ArgumentException. A wrapper is created on the first request without a service
        /// call here, then reused, so edits made through it are kept until SubmitChanges.
        /// </summary>
        public IField GetField(object fieldIdentifier)
        {
            string fieldName = fieldIdentifier as string;
            if (fieldName == null && fieldIdentifier is int)
            {
                int index = (int)fieldIdentifier;
                fieldName = FieldNames[index];
            }
            if (fieldName != null)
            {
                IField result = null;
                if (!fieldCache.TryGetValue(fieldName, out result))
                {
                    result = new Field(document, fieldName, false);
                    fieldCache[fieldName] = result;
                }
                return result;
            }
            else
            {
                throw new ArgumentException("Not a valid field identifier", "fieldIdentifier");
            }
        }
        /// <summary>
        /// Loads the system properties of uncached fields and tables in a single
        /// GetDocumentFieldPropertyValues call. Tables also request the table properties. A field
        /// whose properties fail to apply is logged and left out of the cache, so a later GetField
        /// creates a fresh wrapper for it. If nothing needs loading, the method returns before any
        /// service call or performance log.
        /// </summary>
        public void PreloadFields(List<string> fieldNames, List<string> tableNames = null)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            FieldPropertiesIdentityCollection propertyInfos = new FieldPropertiesIdentityCollection();
            Dictionary<string, Field> entriesMap = new Dictionary<string, Field>();
            foreach (string fieldName in fieldNames)
            {
                // Names already cached are skipped, so existing wrappers and any unsaved edits on
                // them are never replaced.
                if (!fieldCache.ContainsKey(fieldName))
                {
                    propertyInfos.Add(new FieldPropertiesIdentity(fieldName, Field.SystemPropertyIdentityCollection));
                    entriesMap[fieldName] = new Field(CoreDocument, fieldName, false);
                }
            }
            if ((tableNames != null) && (tableNames.Count > 0))
            {
                FieldSystemPropertyIdentityCollection tableIdentityCollection = new FieldSystemPropertyIdentityCollection();
                tableIdentityCollection.AddRange(Field.SystemPropertyIdentityCollection);
                tableIdentityCollection.AddRange(FieldTable.TablePropertyIdentityCollection);
                foreach (string tableName in tableNames)
                {
                    if (!fieldCache.ContainsKey(tableName))
                    {
                        propertyInfos.Add(new FieldPropertiesIdentity(tableName, tableIdentityCollection));
                        // The true flag marks this wrapper as a table, unlike the plain fields
                        // above.
                        entriesMap[tableName] = new Field(CoreDocument, tableName, true);
                    }
                }
            }
            if (propertyInfos.Count == 0)
            {
                return;
            }
            FieldPropertiesCollection properties = DocumentService.GetDocumentFieldPropertyValues(document.SessionId, null, document.DocumentID, propertyInfos);
            foreach (FieldProperties fieldProps in properties)
            {
                try
                {
                    // The response identity Id is looked up among the requested names. An id with
                    // no match throws KeyNotFoundException, which the catch below logs, and the
                    // loop carries on.
                    Field field = entriesMap[fieldProps.Identity.Id];
                    field.SetProperties(fieldProps.PropertyCollection);
                    field.MarkPropertiesLoaded();
                    fieldCache[field.Name] = field;
                }
                catch (Exception ex)
                {
                    if (KTAComponent.Logger != null)
                    {
                        KTAComponent.Logger.Error("unable to load properties for " + fieldProps.Identity.Name + ": " + ex.Message);
                    }
                }
            }
            // The logged count is the number of field names passed in, including ones that were
            // already cached and excluding tables.
            KTAComponent.LogPerformance("preloading of " + fieldNames.Count + " fields", watch.ElapsedMilliseconds);
        }
        public IImage GetImage(int pageNo)
        {
            return new Image(document.Pages[pageNo]);
        }
        public IDocPage GetPage(int idx)
        {
            return new DocPage(document.Pages[idx]);
        }

        public string GetStorageFieldValue(string fieldName)
        {
            // Uses the default prefix "XValue.", the same prefix FileName and GetStorageTable read
            // from.
            return GetStorageFieldValue("XValue.", fieldName);
        }

        /// <summary>
        /// Reads the text extension stored under key and caches it with the last flag false, unlike
        /// the true used when SetStorageFieldValue creates an entry. Any exception caches null
        /// under the key instead, and the method returns null.
        /// </summary>
        private StorageField LoadStorageField(string prefix, string fieldName, string key)
        {
            StorageField field = null;
            try
            {
                string data = DocumentService.GetTextExtension(SessionId, null, Id, key);
                field = new StorageField(prefix, fieldName, data, false);
                storageFields[key] = field;
            }
            catch
            {
                storageFields[key] = null;
            }
            return field;
        }

        public string GetStorageFieldValue(string prefix, string fieldName)
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            string key = prefix + fieldName;
            StorageField field = null;
            if (!storageFields.TryGetValue(key, out field))
            {
                field = LoadStorageField(prefix, fieldName, key);
            }
            // The timing is logged on cache hits too, when it is close to zero.
            KTAComponent.LogPerformance("Loading of xvalue " + fieldName, watch.ElapsedMilliseconds);
            return field == null ? null : field.Value;
        }

        /// <summary>
        /// Not cached; each call reads the text extension "XValue." + name from the service again.
        /// Any failure while reading or building the table returns null.
        /// </summary>
        public IStorageTable GetStorageTable(string name)
        {
            try
            {
                return new StorageTable(DocumentService.GetTextExtension(SessionId, null, Id, "XValue." + name), SessionId, Id, name, DocumentService);
            }
            catch
            {
                return null;
            }
        }

        public ITextBlock GetTextBlock(int idx)
        {
            return null;
        }

        public string GetTextForPageArea(int pageNo, int left, int top, int width, int height, bool includePartial)
        {
            return string.Empty;
        }

        public ITextBlock GetTextLine(int lineIndex)
        {
            ResolveTextLines();
            // The as cast gives null when the stored line does not implement ITextBlock.
            return textLines[lineIndex] as ITextBlock;
        }

        public IWord GetWord(int wordID)
        {
            // wordID indexes the loaded word collection directly. The wrapper keeps the default id
            // of -1 because no index is passed to it.
            return new DocWord(document.Words[wordID]);
        }

        public void SetStorageFieldValue(string fieldName, string value)
        {
            SetStorageFieldValue("XValue.", fieldName, value);
        }

        /// <summary>
        /// Loads the current entry first so that an existing value is updated in place. When the
        /// load failed, or the key was cached as null, a new entry is created with its flag set to
        /// true. The service is not written until SubmitChanges.
        /// </summary>
        public void SetStorageFieldValue(string prefix, string fieldName, string value)
        {
            string key = prefix + fieldName;
            if (!storageFields.ContainsKey(key))
            {
                LoadStorageField(prefix, fieldName, key);
            }
            if (storageFields.ContainsKey(key) && storageFields[key] != null)
            {
                storageFields[key].Value = value;
            }
            else
            {
                storageFields[key] = new StorageField(prefix, fieldName, value, true);
            }
            storageFieldsModified = true;
        }

        public ICollection<IField> GetCachedFields()
        {
            return fieldCache.Values;
        }

        /// <summary>
        /// Sends field property changes, then status changes, then storage values, skipping each
        /// service call when there is nothing to send. Every cached field is marked unmodified once
        /// its status has been examined, whether or not it produced an entry.
        /// </summary>
        public void SubmitChanges()
        {
            FieldPropertiesCollection properties = new FieldPropertiesCollection();
            // The cast to Field works because this class only ever puts Field instances into
            // fieldCache.
            foreach (Field field in fieldCache.Values)
            {
                field.AddModifiedProperties(properties);
            }
            Stopwatch watch = new Stopwatch();
            if (properties.Count > 0)
            {
                watch.Start();
                DocumentService.UpdateDocumentFieldPropertyValues(SessionId, null, Id, properties);
                KTAComponent.LogPerformance("UpdateDocumentFieldPropertyValues with " + properties.Count + " entries", watch.ElapsedMilliseconds);
            }
            // The stopwatch is restarted so the status timing does not include the property
            // update.
            watch.Restart();
            FieldStatusCollection statusChanges = new FieldStatusCollection();
            foreach (Field f in fieldCache.Values)
            {
                RuntimeFieldIdentity fieldIdentity = new RuntimeFieldIdentity { Name = f.Name };
                // A changed, valid non-table field sends the override entry and then a verified
                // entry carrying its text. A changed, invalid one sends a single failed entry with
                // its error description. Table fields are reported only when changed and valid,
                // with a verified status and no value.
                if (f.StatusValuesModified && !f.HasTable)
                {
                    bool valid = f.Valid;
                    if (valid)
                    {
                        statusChanges.Add(new FieldStatus { FieldIdentity = fieldIdentity, Status = StatusManualOverride, FieldValue = true });
                    }
                    statusChanges.Add(new FieldStatus { FieldIdentity = fieldIdentity, Status = valid ? StatusVerified : StatusFailed, ErrorMessage = f.ErrorDescription, FieldValue = f.Text });
                }
                else if (f.HasTable && (f.StatusValuesModified && f.Valid))
                {
                    statusChanges.Add(new FieldStatus { FieldIdentity = fieldIdentity, Status = StatusVerified });
                }
                f.MarkUnmodified();
            }
            if (statusChanges.Count > 0)
            {
                DocumentService.SetDocumentFieldsStatus(SessionId, null, Id, statusChanges);
                KTAComponent.LogPerformance("SetDocumentFieldsStatus (" + statusChanges.Count + " entries)", watch.ElapsedMilliseconds);

            }
            if (storageFieldsModified)
            {
                int saveCount = 0;
                watch.Restart();
                foreach (StorageField field in storageFields.Values)
                {
                    if (field != null && field.Modified)
                    {
                        // A null value is saved as an empty string.
                        DocumentService.SaveTextExtension(SessionId, null, Id, field.Prefix + field.Name, field.Value != null ? field.Value : "");
                        saveCount++;
                    }
                }
                if (saveCount > 0)
                {
                    KTAComponent.LogPerformance("SaveTextExtension (" + saveCount + "x)", watch.ElapsedMilliseconds);
                }
            }
        }

        /// <summary>
        /// Always asks the service instead of using the cached DocumentData. An exception whose
        /// message marks the id as invalid means false; any other exception is rethrown.
        /// </summary>
        public bool Exists
        {
            get
            {
                try
                {
                    Agility.Sdk.Model.Capture.Document doc = DocumentService.GetDocument(SessionId, null, Id);
                    return doc != null;
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("DocumentId must be a valid id"))
                    {
                        return false;
                    }
                    throw;
                }
            }
        }

        public void Validate()
        {
            DocumentService.ValidateDocument(SessionId, this.Id);
        }

        /// <summary>
        /// Sends one identity per name. Called with no names, it sends an empty collection.
        /// </summary>
        public void ValidateSingleField(params string[] fieldNames)
        {
            RuntimeFieldIdentityCollection runtimeFieldIdentityCollection = new RuntimeFieldIdentityCollection();
            foreach (string fieldName in fieldNames)
            {
                runtimeFieldIdentityCollection.Add(new RuntimeFieldIdentity { Name = fieldName });
            }
            DocumentService.RunDocumentFieldsValidation(SessionId, Id, runtimeFieldIdentityCollection);
        }

        /// <summary>
        /// Tries the original source file first. On any exception it falls back to the document
        /// rendered as TIFF, with MIME type "image/tiff". Exceptions thrown by that fallback reach
        /// the caller.
        /// </summary>
        public SourceFile GetSourceFile()
        {
            try
            {
                DocumentSourceFile sourceFile = DocumentService.GetSourceFile(SessionId, null, Id);
                return new SourceFile { MimeType = sourceFile.MimeType, Content = sourceFile.SourceFile };
            }
            catch (Exception)
            {
                using (Stream file = DocumentService.GetDocumentFile(SessionId, null, Id, "TIFF"))
                {
                    using (MemoryStream memStr = new MemoryStream())
                    {
                        file.CopyTo(memStr);
                        return new SourceFile { MimeType = "image/tiff", Content = memStr.ToArray() };
                    }
                }
            }
        }

        /// <summary>
        /// Returns default(T): null for reference types and zero for value types.
        /// </summary>
        public T unwrap<T>()
        {
            return default(T);
        }
    }

    /// <summary>
    /// Each instance creates its own CaptureDocumentService, which all Document wrappers sharing
    /// this core then use.
    /// </summary>
    public class CoreDocument
    {
        TotalAgility.Sdk.CaptureDocumentService documentService;
        string sessionId;
        string documentId;
        string fileName;

        PageCollection pages;
        WordCollection words;
        public CoreDocument(string sessionId, string documentId)
        {
            this.sessionId = sessionId;
            this.documentId = documentId;
            this.documentService = new TotalAgility.Sdk.CaptureDocumentService();
        }

        public string SessionId { get { return sessionId; } }
        public string DocumentID { get { return documentId; } }

        public TotalAgility.Sdk.CaptureDocumentService DocumentService { get { return documentService; } }

        /// <summary>
        /// The first read calls LoadCoreData, which fetches the whole document and keeps only its
        /// pages.
        /// </summary>
        public Agility.Sdk.Model.Capture.PageCollection Pages
        {
            get
            {
                if (pages == null)
                {
                    LoadCoreData();
                }
                return pages;
            }
        }

        public WordCollection Words
        {
            get
            {
                if (words == null)
                {
                    LoadWords();
                }
                return words;
            }
        }

        /// <summary>
        /// Cached after the first fetch. A null file name from the service leaves the cache empty,
        /// so the next read asks again.
        /// </summary>
        public string FileName
        {
            get
            {
                if (fileName == null)
                {
                    Agility.Sdk.Model.Capture.Document kdocument = documentService.GetDocument(
                        sessionId,
                        null,
                        documentId);
                    fileName = kdocument.FileName;
                }
                return fileName;
            }
        }

        private void LoadCoreData()
        {
            Agility.Sdk.Model.Capture.Document kdocument = documentService.GetDocument(
                sessionId,
                null,
                documentId);
            pages = kdocument.Pages;
        }

        /// <summary>
        /// Requests the "Words" system property for every page in one GetPagePropertyValues call,
        /// which loads Pages first if needed. Words are appended in the order the response lists
        /// pages and properties, and the resulting positions are the indices GetWord accepts.
        /// </summary>
        private void LoadWords()
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            Agility.Sdk.Model.Capture.WordCollection sdkWords = new Agility.Sdk.Model.Capture.WordCollection();
            PagePropertiesIdentityCollection propIdentities = new PagePropertiesIdentityCollection();
            FieldSystemPropertyIdentityCollection systemIdentity = new FieldSystemPropertyIdentityCollection();
            systemIdentity.Add(new FieldSystemPropertyIdentity { Name = "Words" });
            foreach (Page page in Pages)
            {
                propIdentities.Add(new PagePropertiesIdentity { Id = page.Id, SystemProperties = systemIdentity });
            }
            PagePropertiesCollection properties = documentService.GetPagePropertyValues(sessionId, documentId, propIdentities);
            foreach (PageProperties pageProps in properties)
            {
                foreach (FieldSystemProperty prop in pageProps.PropertyCollection)
                {
                    if (prop.SystemFieldIdentity.Name == "Words")
                    {
                        sdkWords.AddRange(prop.Value as WordCollection);
                    }
                }
            }
            words = sdkWords;
            KTAComponent.LogPerformance("Loading of words", watch.ElapsedMilliseconds);
        }
    }

    /// <summary>
    /// A read-only adapter over one SDK word. ID and Id both return the id given at construction,
    /// which is -1 when none was given.
    /// </summary>
    public class DocWord : IWord, IComponentWrapper, IPageElement
    {
        int id;
        Word word;

        public DocWord(Word word, int id = -1)
        {
            this.word = word;
            this.id = id;
        }

        public int ID { get { return id; } }

        public int Height { get { return word.Height; } }
        public int Left { get { return word.Left; } }
        public int LineIndex { get { return word.LineIndex; } }
        public int PageIndex { get { return word.PageIndex; } }
        public string Text { get { return word.Text; } }
        public int Top { get { return word.Top; } }
        public int Width { get { return word.Width; } }

        internal int Id { get { return id; } }
        public T unwrap<T>()
        {
            return default(T);
        }
    }
}
