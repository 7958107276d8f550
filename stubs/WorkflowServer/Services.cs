// Stand-in for the workflow server SDK's services: the server can't be had here. Only the calls
// that part 011 makes; each reads and writes the in-memory store ServerStore.Current
// (ServerStore.cs). Session ids are taken as given: sign-in is not rebuilt.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Agility.Sdk.Model.Activities;
using Agility.Sdk.Model.Assets;
using Agility.Sdk.Model.Capture;
using Agility.Sdk.Model.Capture.Validation;
using Agility.Sdk.Model.Capture.Variant;
using Agility.Sdk.Model.Categories;
using Agility.Sdk.Model.Jobs;
using Agility.Sdk.Model.Processes;
using Agility.Sdk.Model.Server;
using Agility.Sdk.Model.Variables;
using StandIn.WorkflowServer;

namespace TotalAgility.Sdk
{
    /// <summary>
    /// Documents, their fields, tables, pages and text extensions. The reportingData arguments
    /// are taken and not used.
    /// </summary>
    public class CaptureDocumentService
    {
        const short StatusFailed = 0;
        const short StatusVerified = 1;
        const short StatusManualOverride = 6;

        static ServerStore Store { get { return ServerStore.Current; } }

        public Document GetDocument(string sessionId, object reportingData, string documentId)
        {
            StoredDocument stored = Store.Document(documentId);
            var fields = new RuntimeFieldDataCollection();
            // Each field carries only its name and validity here. Value, error text, position and
            // table data come only from GetDocumentFieldPropertyValues.
            fields.AddRange(stored.Fields.Select(f => new RuntimeFieldData { Name = f.Name, Valid = f.Valid }));
            var pages = new PageCollection();
            pages.AddRange(stored.Pages.Select(p => new Page
            {
                Id = p.Id,
                ImageId = p.ImageId,
                Size = new Size(p.Width, p.Height),
                HorizontalResolution = p.HorizontalResolution,
                VerticalResolution = p.VerticalResolution,
                RotationType = p.Rotation
            }));
            return new Document
            {
                FileName = stored.FileName,
                DocumentType = new DocumentTypeSummary { Identity = new DocumentTypeIdentity { Id = stored.DocumentType.Id, Name = stored.DocumentType.Name } },
                Fields = fields,
                Pages = pages
            };
        }

        /// <summary>
        /// One entry for each asked field or cell that exists, in the order asked; a field the
        /// document lacks is left out. An unknown property name throws.
        /// </summary>
        public FieldPropertiesCollection GetDocumentFieldPropertyValues(string sessionId, object reportingData, string documentId, FieldPropertiesIdentityCollection fieldPropertiesIdentities)
        {
            StoredDocument document = Store.Document(documentId);
            var result = new FieldPropertiesCollection();
            foreach (FieldPropertiesIdentity asked in fieldPropertiesIdentities)
            {
                StoredField field = document.Field(asked.Field.Name ?? asked.Field.Id);
                if (field == null)
                {
                    continue;
                }
                StoredValue target = Target(field, asked.Field);
                var properties = new FieldSystemPropertyCollection();
                foreach (FieldSystemPropertyIdentity property in asked.SystemProperties)
                {
                    properties.Add(new FieldSystemProperty(new FieldSystemPropertyIdentity { Id = property.Id, Name = property.Name }, target.Get(property.Name)));
                }
                var identity = new RuntimeFieldIdentity(field.Name, asked.Field.TableRow, asked.Field.TableColumn) { Id = field.Name };
                result.Add(new FieldProperties(identity, properties));
            }
            return result;
        }

        public void UpdateDocumentFieldPropertyValues(string sessionId, object reportingData, string documentId, FieldPropertiesCollection fieldProperties)
        {
            StoredDocument document = Store.Document(documentId);
            foreach (FieldProperties update in fieldProperties)
            {
                StoredValue target = Target(document.ExistingField(update.Identity.Name ?? update.Identity.Id), update.Identity);
                foreach (FieldSystemProperty property in update.PropertyCollection)
                {
                    target.Set(property.SystemFieldIdentity.Name, property.Value);
                }
            }
        }

        /// <summary>The field itself, or the cell that the identity's row and column name.</summary>
        static StoredValue Target(StoredField field, RuntimeFieldIdentity identity)
        {
            if (identity.TableRow < 0 && identity.TableColumn < 0)
            {
                return field;
            }
            return field.ExistingTable().Rows[identity.TableRow][identity.TableColumn];
        }

        public void UpdateDocumentFieldValue(string sessionId, object reportingData, string documentId, RuntimeField field)
        {
            Store.Document(documentId).ExistingField(field.Name).Value = field.Value;
        }

        public void SetDocumentFieldsStatus(string sessionId, object reportingData, string documentId, FieldStatusCollection statuses)
        {
            StoredDocument document = Store.Document(documentId);
            foreach (FieldStatus status in statuses)
            {
                StoredField field = document.ExistingField(status.FieldIdentity.Name);
                switch (status.Status)
                {
                    case StatusManualOverride:
                        field.ManualOverride = (bool)status.FieldValue;
                        break;
                    case StatusVerified:
                    case StatusFailed:
                        field.Valid = status.Status == StatusVerified;
                        field.ErrorDescription = status.ErrorMessage ?? "";
                        if (status.FieldValue is string value)
                        {
                            field.Value = value;
                        }
                        break;
                    default:
                        throw new ArgumentException("No field status " + status.Status);
                }
            }
        }

        /// <summary>Inserts an empty row at the position, or at the end for -1.</summary>
        public void InsertTableFieldRow(string sessionId, object reportingData, string documentId, string tableFieldName, int position)
        {
            StoredTable table = Store.Document(documentId).ExistingField(tableFieldName).ExistingTable();
            List<StoredValue> row = table.Columns.Select(c => new StoredValue { Value = "" }).ToList();
            table.Rows.Insert(position < 0 ? table.Rows.Count : position, row);
        }

        public void DeleteTableFieldRow(string sessionId, object reportingData, string documentId, string tableFieldName, RowIndexCollection rows)
        {
            StoredTable table = Store.Document(documentId).ExistingField(tableFieldName).ExistingTable();
            foreach (int index in rows.Select(r => r.Index).Distinct().OrderByDescending(i => i))
            {
                table.Rows.RemoveAt(index);
            }
        }

        /// <summary>The field's first alternatives, at most maxCount; none for a field the document lacks.</summary>
        public FieldAlternative2Collection GetDocumentFieldAlternatives2(string sessionId, string documentId, FieldIdentity field, int maxCount)
        {
            StoredField stored = Store.Document(documentId).Field(field.Name);
            var result = new FieldAlternative2Collection();
            if (stored != null)
            {
                result.AddRange(stored.Alternatives.Take(maxCount).Select(a => new FieldAlternative2 { Text = a.Text, Confidence = a.Confidence }));
            }
            return result;
        }

        /// <summary>Each page asked gets its asked properties; a page has only Words.</summary>
        public PagePropertiesCollection GetPagePropertyValues(string sessionId, string documentId, PagePropertiesIdentityCollection pages)
        {
            StoredDocument document = Store.Document(documentId);
            var result = new PagePropertiesCollection();
            foreach (PagePropertiesIdentity asked in pages)
            {
                int pageIndex = document.Pages.FindIndex(p => p.Id == asked.Id);
                if (pageIndex < 0)
                {
                    throw new ArgumentException("Document " + documentId + " has no page " + asked.Id);
                }
                var properties = new FieldSystemPropertyCollection();
                foreach (FieldSystemPropertyIdentity property in asked.SystemProperties)
                {
                    if (property.Name != "Words")
                    {
                        throw new ArgumentException("No page property " + property.Name);
                    }
                    var words = new WordCollection();
                    words.AddRange(document.Pages[pageIndex].Words.Select(w => new Word
                    {
                        Text = w.Text,
                        Left = w.Left,
                        Top = w.Top,
                        Width = w.Width,
                        Height = w.Height,
                        LineIndex = w.LineIndex,
                        PageIndex = pageIndex,
                        Confidence = w.Confidence
                    }));
                    properties.Add(new FieldSystemProperty(new FieldSystemPropertyIdentity { Id = property.Id, Name = property.Name }, words));
                }
                result.Add(new PageProperties { PropertyCollection = properties });
            }
            return result;
        }

        /// <summary>The text stored under that name, or null when there is none.</summary>
        public string GetTextExtension(string sessionId, object reportingData, string documentId, string name)
        {
            string value;
            return Store.Document(documentId).TextExtensions.TryGetValue(name, out value) ? value : null;
        }

        public void SaveTextExtension(string sessionId, object reportingData, string documentId, string name, string value)
        {
            Store.Document(documentId).TextExtensions[name] = value;
        }

        public void DeleteExtension(string sessionId, object reportingData, string documentId, string name)
        {
            Store.Document(documentId).TextExtensions.Remove(name);
        }

        public DocumentSourceFile GetSourceFile(string sessionId, object reportingData, string documentId)
        {
            StoredDocument document = Store.Document(documentId);
            if (document.SourceFile == null)
            {
                throw new InvalidOperationException("Document " + documentId + " has no source file");
            }
            return new DocumentSourceFile { MimeType = document.SourceFile.MimeType, SourceFile = File.ReadAllBytes(document.SourceFile.Path) };
        }

        /// <summary>The document's rendering in that format (such as TIFF), as the store holds it.</summary>
        public Stream GetDocumentFile(string sessionId, object reportingData, string documentId, string format)
        {
            string path;
            if (!Store.Document(documentId).Files.TryGetValue(format, out path))
            {
                throw new InvalidOperationException("Document " + documentId + " has no " + format + " file");
            }
            return new MemoryStream(File.ReadAllBytes(path));
        }

        /// <summary>Runs the server's validation (ServerStore.FieldValidation) on every field.</summary>
        public void ValidateDocument(string sessionId, string documentId)
        {
            Validate(sessionId, documentId, Store.Document(documentId).Fields.Select(f => f.Name).ToList());
        }

        public void RunDocumentFieldsValidation(string sessionId, string documentId, RuntimeFieldIdentityCollection fields)
        {
            Validate(sessionId, Store.Document(documentId).Id, fields.Select(f => f.Name).ToList());
        }

        static void Validate(string sessionId, string documentId, List<string> fieldNames)
        {
            if (Store.FieldValidation != null)
            {
                Store.FieldValidation(sessionId, documentId, fieldNames);
            }
        }

        public ValidationExecutionContext GetValidationExecutionContext(string sessionId)
        {
            return new ValidationExecutionContext { Component = Store.ValidationComponent };
        }

        /// <summary>Creates an empty folder and returns its id.</summary>
        public string CreateFolder(string sessionId, object reportingData, string parentFolderId, object folderType, int position, object fields, object documentIds)
        {
            // folderType, position, fields and documentIds are not read, so the new folder is
            // created empty, with no type, no field values and no documents moved into it,
            // whatever the caller passes.
            var folder = new StoredFolder { Id = ServerStore.NewId(), ParentId = parentFolderId };
            Store.Folders.Add(folder);
            return folder.Id;
        }

        public void MoveDocument(string sessionId, object reportingData, string documentId, string folderId, int position)
        {
            StoredDocument document = Store.Document(documentId);
            if (!Store.Folders.Exists(f => f.Id == folderId))
            {
                throw new ArgumentException("FolderId must be a valid id: " + folderId);
            }
            // The position argument is ignored and only FolderId changes. The document keeps no
            // order within the folder, unlike the server, which places it at the given position.
            document.FolderId = folderId;
        }

        public void RejectDocument(string sessionId, string documentId, string reason)
        {
            StoredDocument document = Store.Document(documentId);
            document.Rejected = true;
            document.RejectionReason = reason;
        }

        public void UpdateDocumentsProcessingCompleted(string sessionId, StringCollection documentIds)
        {
            foreach (string documentId in documentIds)
            {
                Store.Document(documentId).ProcessingCompleted = true;
            }
        }
    }

    public class DocumentTypeVariantService
    {
        /// <summary>The variant of that name of the document type, or null when it has none.</summary>
        public DocumentVariantInfo GetDocumentTypeVariant(string sessionId, string documentTypeId, string variantName)
        {
            // The document type is looked up only among the types of stored documents. A type that
            // no stored document carries throws, even if the caller knows it exists on the server.
            StoredDocumentType type = ServerStore.Current.Documents.Select(d => d.DocumentType).FirstOrDefault(t => t.Id == documentTypeId);
            if (type == null)
            {
                throw new ArgumentException("No document type " + documentTypeId);
            }
            // A variant that exists comes back as a DocumentVariantInfo with no property set, so
            // only its being non-null tells the caller anything.
            return type.Variants.Contains(variantName) ? new DocumentVariantInfo() : null;
        }
    }

    /// <summary>The server's settings, its variables and the session variables.</summary>
    public class ServerService
    {
        static ServerStore Store { get { return ServerStore.Current; } }

        public ServerSettingsSummary GetServerSettingsSummary(string sessionId)
        {
            return new ServerSettingsSummary { ServerId = Store.ServerId };
        }

        public VariableSummaryCollection GetServerVariables(string sessionId, ServerVariablesFilter filter)
        {
            var result = new VariableSummaryCollection();
            if (filter.ServerIdentity == null || filter.ServerIdentity.Id == Store.ServerId)
            {
                result.AddRange(Store.ServerVariables.Where(v => ServerStore.Matches(v, filter.SearchText)).Select(v => new VariableSummary
                {
                    Identity = new VariableIdentity { Id = v.Id, Name = v.Name },
                    Value = v.Value
                }));
            }
            return result;
        }

        /// <summary>Sets each named server variable; one the server lacks throws.</summary>
        public void UpdateServerVariables(string sessionId, VariableValue2Collection variables)
        {
            foreach (VariableValue2 update in variables)
            {
                StoredVariable variable = Store.ServerVariables.Find(v => v.Id == update.Id);
                if (variable == null)
                {
                    throw new ArgumentException("No server variable " + update.Id);
                }
                variable.Value = update.Value;
            }
        }

        public List<SessionVariable> GetSessionVariables(string sessionId, SessionVariableFilter filter)
        {
            return Store.SessionVariables.Where(v => ServerStore.Matches(v, filter.SearchText)).Select(v => new SessionVariable
            {
                Identity = new VariableIdentity { Id = v.Id, Name = v.Name },
                Category = new CategoryIdentity { Id = v.CategoryId, Name = v.CategoryName },
                Value = Convert.ToString(v.Value, CultureInfo.InvariantCulture)
            }).ToList();
        }
    }

    /// <summary>Assets (resources and the like) by category and type.</summary>
    public class AssetService
    {
        static ServerStore Store { get { return ServerStore.Current; } }

        public AssetSummaryCollection GetAssetSummaries(string sessionId, CategoryIdentity category, short assetType)
        {
            var result = new AssetSummaryCollection();
            result.AddRange(Store.Assets.Where(a => a.AssetType == assetType && InCategory(a, category)).Select(a => new AssetSummary
            {
                Identity = new AssetIdentity { Id = a.Id, Name = a.Name, AssetType = a.AssetType },
                Description = a.Description
            }));
            return result;
        }

        static bool InCategory(StoredAsset asset, CategoryIdentity category)
        {
            return category.Id != null ? asset.CategoryId == category.Id : asset.CategoryName == category.Name;
        }

        public Asset GetAsset(string sessionId, AssetIdentity identity)
        {
            StoredAsset asset = Existing(identity.Id);
            return new Asset
            {
                Identity = new AssetIdentity { Id = asset.Id, Name = asset.Name, AssetType = asset.AssetType },
                Category = new CategoryIdentity { Id = asset.CategoryId, Name = asset.CategoryName },
                Description = asset.Description,
                AssetData = asset.Data
            };
        }

        /// <summary>Adds the asset under a new id and returns that id.</summary>
        public string AddAsset(string sessionId, Asset asset)
        {
            var stored = new StoredAsset { Id = ServerStore.NewId() };
            Store.Assets.Add(stored);
            Fill(stored, asset);
            return stored.Id;
        }

        public void UpdateAsset(string sessionId, Asset asset)
        {
            Fill(Existing(asset.Identity.Id), asset);
        }

        StoredAsset Existing(string assetId)
        {
            StoredAsset asset = Store.Assets.Find(a => a.Id == assetId);
            if (asset == null)
            {
                throw new ArgumentException("No asset " + assetId);
            }
            return asset;
        }

        static void Fill(StoredAsset stored, Asset asset)
        {
            stored.Name = asset.Identity.Name;
            stored.AssetType = asset.Identity.AssetType;
            stored.CategoryId = asset.Category.Id;
            stored.CategoryName = asset.Category.Name;
            stored.Description = asset.Description;
            stored.Data = asset.AssetData;
        }
    }

    public class JobService
    {
        /// <summary>Starts a job of the process with its input variables and returns the job's id.</summary>
        public string CreateJob(string sessionId, ProcessIdentity process, JobInitialization initialization)
        {
            var job = new StoredJob { Id = ServerStore.NewId(), ProcessId = process.Id, ProcessName = process.Name };
            if (initialization.InputVariables != null)
            {
                job.InputVariables.AddRange(initialization.InputVariables.Select(v => new StoredVariable { Id = v.Id, Name = v.DisplayName, Value = v.Value }));
            }
            ServerStore.Current.Jobs.Add(job);
            return job.Id;
        }
    }

    public class ActivityService
    {
        /// <summary>Takes the waiting activity of that job, node and embedded process count.</summary>
        public JobActivity TakeActivity(string sessionId, JobActivityIdentity identity)
        {
            StoredActivity activity = ServerStore.Current.Activities.Find(a => a.JobId == identity.JobId && a.NodeId == identity.NodeId
                && a.EmbeddedProcessCount == identity.EmbeddedProcessCount && (identity.ActivityName == null || a.ActivityName == identity.ActivityName));
            if (activity == null)
            {
                throw new ArgumentException("No activity " + identity.ActivityName + " at node " + identity.NodeId + " of job " + identity.JobId);
            }
            // Taken is set but never checked by the Find above, so the same activity can be taken
            // again. Its input variables are returned as loaded, not as any job has changed them.
            activity.Taken = true;
            var variables = new InputVariableCollection();
            variables.AddRange(activity.InputVariables.Select(v => new InputVariable { Id = v.Id, DisplayName = v.Name, Value = v.Value }));
            return new JobActivity { InputOutputVariables = new ActivityVariables { InputVariables = variables } };
        }
    }
}
