// Stand-in for the workflow server's data: the server can't be had here, so its documents,
// variables, document types, activities, jobs, assets and folders live in this in-memory store,
// which the services in Services.cs read and write. A host program or test fills it from a JSON
// file with ServerStore.Load.
//
// The JSON file (names are matched ignoring case; every part may be left out):
// {
//   "serverId": "S1",                        // the server's id (default "S1")
//   "tenantCode": null,                      // null: a single-tenant server
//   "validationComponent": 1,                // what runs validation: 1 the verifier (default 0)
//   "serverVariables": [ { "id": "IPALOGLEVEL", "name": "IPA log level", "value": "DEBUG" } ],
//   "sessionVariables": [ { "id": "V1", "name": "DatabaseVendor", "categoryId": "C1",
//                           "categoryName": "Settings", "value": "VendorKSMS" } ],
//   "documents": [ {
//     "id": "D1", "fileName": "invoice.pdf", "folderId": null,
//     "documentType": { "id": "T1", "name": "Invoices", "variants": [ "IPAVariant_Credit_7" ] },
//     "fields": [ {
//       "name": "InvoiceNumber", "value": "4711", "valid": true, "errorDescription": "",
//       "left": 100, "top": 50, "width": 80, "height": 20, "pageIndex": 0,  // -1: no position
//       "alternatives": [ { "text": "4711", "confidence": 0.9 } ],
//       "table": null                      // a table field: { "columns": [ "Description", ... ],
//                                          //   "errorDescription": "", "rows": [ [ cell, ... ] ] }
//     } ],                                 // a cell: { "value", "valid", "errorDescription",
//                                          //   "left", "top", "width", "height", "pageIndex" }
//     "pages": [ { "id": "P1", "imageId": "I1", "width": 2480, "height": 3508,
//                  "horizontalResolution": 300, "verticalResolution": 300, "rotation": 0,
//                  "words": [ { "text": "Invoice", "left": 100, "top": 50, "width": 80,
//                               "height": 20, "lineIndex": 0, "confidence": 1 } ] } ],
//     "textExtensions": { "XValue.ClientID": "0" },
//     "sourceFile": { "mimeType": "application/pdf", "path": "invoice.pdf" },
//     "files": { "TIFF": "invoice.tif" }   // renderings by format; paths are relative to the JSON file
//   } ],
//   "activities": [ { "jobId": "J1", "nodeId": 3, "embeddedProcessCount": 0, "activityName": "Correct",
//                     "inputVariables": [ { "id": "DOC1", "name": "DOC1.InstanceID", "value": "D1" } ] } ],
//   "assets": [ { "id": "A1", "name": "VendorASE.csv", "assetType": 5, "categoryId": "C1",
//                 "categoryName": "Settings", "description": "", "data": "<base64>" } ]
// }
// Defaults: a field or cell is invalid, with no position (-1) and no alternatives; a word's
// confidence is 1; a page's id is the document id, "-P" and its index, its image id its id.
// A table row is valid when all its cells are, its error is its first cell error, and its page
// rectangles bound its cells on each page. Jobs, folders and a document's rejection and
// completion are written by the services, and read here by the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace StandIn.WorkflowServer
{
    public class ServerStore
    {
        /// <summary>The store that the services of this server use.</summary>
        public static ServerStore Current { get; set; } = new ServerStore();

        public string ServerId { get; set; } = "S1";
        public string TenantCode { get; set; }
        public int ValidationComponent { get; set; }
        public List<StoredVariable> ServerVariables { get; set; } = new List<StoredVariable>();
        public List<StoredVariable> SessionVariables { get; set; } = new List<StoredVariable>();
        public List<StoredDocument> Documents { get; set; } = new List<StoredDocument>();
        public List<StoredActivity> Activities { get; set; } = new List<StoredActivity>();
        public List<StoredJob> Jobs { get; set; } = new List<StoredJob>();
        public List<StoredAsset> Assets { get; set; } = new List<StoredAsset>();
        public List<StoredFolder> Folders { get; set; } = new List<StoredFolder>();

        /// <summary>
        /// What the server runs when fields of a document are validated (session id, document id,
        /// field names): the project's validation activity, which the host hands in. Unset, a
        /// validation runs nothing.
        /// </summary>
        [JsonIgnore]
        public Action<string, string, List<string>> FieldValidation { get; set; }

        /// <summary>Loads the JSON file described at the top of this file and makes it Current.</summary>
        public static ServerStore Load(string path)
        {
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            ServerStore store = JsonConvert.DeserializeObject<ServerStore>(File.ReadAllText(path), settings);
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            foreach (StoredDocument document in store.Documents)
            {
                for (int i = 0; i < document.Pages.Count; i++)
                {
                    StoredPage page = document.Pages[i];
                    page.Id = page.Id ?? document.Id + "-P" + i;
                    page.ImageId = page.ImageId ?? page.Id;
                }
                if (document.SourceFile != null)
                {
                    document.SourceFile.Path = Path.Combine(folder, document.SourceFile.Path);
                }
                foreach (string format in document.Files.Keys.ToList())
                {
                    document.Files[format] = Path.Combine(folder, document.Files[format]);
                }
            }
            // JSON numbers come as long; the server's whole-number variables are int.
            foreach (StoredVariable variable in store.ServerVariables.Concat(store.Activities.SelectMany(a => a.InputVariables)))
            {
                if (variable.Value is long number && number >= int.MinValue && number <= int.MaxValue)
                {
                    variable.Value = (int)number;
                }
            }
            Current = store;
            return store;
        }

        internal StoredDocument Document(string documentId)
        {
            StoredDocument document = Documents.Find(d => d.Id == documentId);
            if (document == null)
            {
                throw new ArgumentException("DocumentId must be a valid id: " + documentId);
            }
            return document;
        }

        internal static bool Matches(StoredVariable variable, string searchText)
        {
            return string.IsNullOrEmpty(searchText)
                || (variable.Id ?? "").IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
                || (variable.Name ?? "").IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal static string NewId()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }

    public class StoredVariable
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CategoryId { get; set; }
        public string CategoryName { get; set; }
        public object Value { get; set; }
    }

    public class StoredDocumentType
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<string> Variants { get; set; } = new List<string>();
    }

    public class StoredDocument
    {
        public string Id { get; set; }
        public string FileName { get; set; }
        public string FolderId { get; set; }
        public StoredDocumentType DocumentType { get; set; } = new StoredDocumentType();
        public List<StoredField> Fields { get; set; } = new List<StoredField>();
        public List<StoredPage> Pages { get; set; } = new List<StoredPage>();
        public Dictionary<string, string> TextExtensions { get; set; } = new Dictionary<string, string>();
        public StoredFile SourceFile { get; set; }
        public Dictionary<string, string> Files { get; set; } = new Dictionary<string, string>();
        public bool Rejected { get; set; }
        public string RejectionReason { get; set; }
        public bool ProcessingCompleted { get; set; }

        internal StoredField Field(string name)
        {
            return Fields.Find(f => f.Name == name);
        }

        internal StoredField ExistingField(string name)
        {
            StoredField field = Field(name);
            if (field == null)
            {
                throw new ArgumentException("Document " + Id + " has no field " + name);
            }
            return field;
        }
    }

    /// <summary>The properties that a field and a table cell share, read and written by name.</summary>
    public class StoredValue
    {
        public string Value { get; set; }
        public bool Valid { get; set; }
        public string ErrorDescription { get; set; }
        public int Left { get; set; } = -1;
        public int Top { get; set; } = -1;
        public int Width { get; set; } = -1;
        public int Height { get; set; } = -1;
        public int PageIndex { get; set; } = -1;

        internal virtual object Get(string property)
        {
            switch (property)
            {
                case "Value": return Value;
                case "Valid": return Valid;
                case "ErrorDescription": return ErrorDescription;
                case "Left": return Left;
                case "Top": return Top;
                case "Width": return Width;
                case "Height": return Height;
                case "PageIndex": return PageIndex;
                default: throw new ArgumentException("No field property " + property);
            }
        }

        internal virtual void Set(string property, object value)
        {
            switch (property)
            {
                case "Value": Value = (string)value; break;
                case "Valid": Valid = (bool)value; break;
                case "ErrorDescription": ErrorDescription = (string)value; break;
                case "Left": Left = (int)value; break;
                case "Top": Top = (int)value; break;
                case "Width": Width = (int)value; break;
                case "Height": Height = (int)value; break;
                case "PageIndex": PageIndex = (int)value; break;
                default: throw new ArgumentException("No field property " + property);
            }
        }
    }

    public class StoredField : StoredValue
    {
        public string Name { get; set; }
        public bool ManualOverride { get; set; }
        public List<StoredAlternative> Alternatives { get; set; } = new List<StoredAlternative>();
        public StoredTable Table { get; set; }

        internal StoredTable ExistingTable()
        {
            if (Table == null)
            {
                throw new ArgumentException("Field " + Name + " is not a table");
            }
            return Table;
        }

        internal override object Get(string property)
        {
            if (property.StartsWith("Table") && Table == null)
            {
                throw new ArgumentException("Field " + Name + " is not a table");
            }
            switch (property)
            {
                case "TableColumns": return Table.ColumnCollection();
                case "TableRows": return Table.RowCollection();
                case "TableErrorDescription": return Table.ErrorDescription;
                default: return base.Get(property);
            }
        }

        internal override void Set(string property, object value)
        {
            if (property == "TableErrorDescription" && Table != null)
            {
                Table.ErrorDescription = (string)value;
                return;
            }
            base.Set(property, value);
        }
    }

    public class StoredAlternative
    {
        public string Text { get; set; }
        public double Confidence { get; set; }
    }

    public class StoredTable
    {
        public List<string> Columns { get; set; } = new List<string>();
        public List<List<StoredValue>> Rows { get; set; } = new List<List<StoredValue>>();
        public string ErrorDescription { get; set; }

        internal Agility.Sdk.Model.Capture.RuntimeTableColumnCollection ColumnCollection()
        {
            var columns = new Agility.Sdk.Model.Capture.RuntimeTableColumnCollection();
            columns.AddRange(Columns.Select(c => new Agility.Sdk.Model.Capture.RuntimeTableColumn { Name = c }));
            return columns;
        }

        internal Agility.Sdk.Model.Capture.RuntimeTableRowCollection RowCollection()
        {
            var rows = new Agility.Sdk.Model.Capture.RuntimeTableRowCollection();
            foreach (List<StoredValue> cells in Rows)
            {
                var rectangles = cells.Where(c => c.PageIndex >= 0).GroupBy(c => c.PageIndex).Select(page => new Agility.Sdk.Model.Capture.PageRectangle
                {
                    PageIndex = page.Key,
                    Left = page.Min(c => c.Left),
                    Top = page.Min(c => c.Top),
                    Width = page.Max(c => c.Left + c.Width) - page.Min(c => c.Left),
                    Height = page.Max(c => c.Top + c.Height) - page.Min(c => c.Top)
                }).ToList();
                rows.Add(new Agility.Sdk.Model.Capture.RuntimeTableRow
                {
                    Valid = cells.All(c => c.Valid),
                    ErrorDescription = cells.Select(c => c.ErrorDescription).FirstOrDefault(e => !string.IsNullOrEmpty(e)) ?? "",
                    PageIndex = rectangles.Count > 0 ? rectangles[0].PageIndex : -1,
                    PageRectangles = rectangles
                });
            }
            return rows;
        }
    }

    public class StoredPage
    {
        public string Id { get; set; }
        public string ImageId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public double HorizontalResolution { get; set; }
        public double VerticalResolution { get; set; }
        public int Rotation { get; set; }
        public List<StoredWord> Words { get; set; } = new List<StoredWord>();
    }

    public class StoredWord
    {
        public string Text { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int LineIndex { get; set; }
        public double Confidence { get; set; } = 1;
    }

    public class StoredFile
    {
        public string MimeType { get; set; }
        public string Path { get; set; }
    }

    public class StoredActivity
    {
        public string JobId { get; set; }
        public short NodeId { get; set; }
        public short EmbeddedProcessCount { get; set; }
        public string ActivityName { get; set; }
        public List<StoredVariable> InputVariables { get; set; } = new List<StoredVariable>();
        public bool Taken { get; set; }
    }

    public class StoredJob
    {
        public string Id { get; set; }
        public string ProcessId { get; set; }
        public string ProcessName { get; set; }
        public List<StoredVariable> InputVariables { get; set; } = new List<StoredVariable>();
    }

    public class StoredAsset
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public short AssetType { get; set; }
        public string CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string Description { get; set; }
        public byte[] Data { get; set; }
    }

    public class StoredFolder
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
    }
}
