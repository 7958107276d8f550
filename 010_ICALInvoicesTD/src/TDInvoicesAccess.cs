/*
 * Gives COM script hosts a single entry point into TDInvoicesSolution for document and field
 * events. Most event methods turn the Cascade XDocument into an IWorkdoc through the solution's
 * component factory and pass it to the matching solution handler. The solution instance is the
 * shared state: its Settings, Project, FieldNameMapping and ComponentFactory are read by nearly
 * every member. Initialize passes the project and configuration connection to it, and
 * ReclassifyToInvoices reads solution.Project. ReclassifyToInvoices, PreserveFields and
 * DocumentAfterExtract work as a sequence: the first records the original class and field list in
 * XValues, the second re-marks those fields as preserved, and the third removes the two transient
 * markers once extraction for Invoices finishes.
 */
using ICAL.CascadeAccess;
using ICAL.ComponentAccess;
using ICAL.Framework;
using ICAL.Framework.Database;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Invoices.Util;
using Kofax.Cascade.Project;
using Kofax.Cascade.XDoc;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ICAL.Invoices.TD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ITDInvoicesAccess))]
    [Guid("B3F3500D-F24B-4476-961A-DA50D8204206")]
    public class TDInvoicesAccess : ITDInvoicesAccess
    {
        /// <summary>
        /// COM activation uses this parameterless constructor, so each COM-created object builds
        /// its own solution.
        /// </summary>
        public TDInvoicesAccess()
        {
            solution = new TDInvoicesSolution();
        }

        /// <summary>
        /// Lets .NET callers supply an existing solution instead of creating a new one.
        /// </summary>
        public TDInvoicesAccess(TDInvoicesSolution solution)
        {
            this.solution = solution;
        }

        private const string ModuleName = "Transformation Designer";

        private TDInvoicesSolution solution;

        /// <summary>
        /// One instance serves both the FieldNames property and the XValue key names used below.
        /// </summary>
        private TDFieldNames fieldNames = new TDFieldNames();
        public IFieldNames FieldNames { get => fieldNames; }

        public void DocumentBeforeExtract(ICscXDocument xdoc)
        {
            // The workdoc comes from the factory, which holds a cache that DocumentAfterExtract
            // and DocumentAfterClassify clear.
            IWorkdoc workdoc = solution.ComponentFactory.GetWorkdoc(xdoc);
            solution.Document_PreExtract(workdoc);
        }

        public string GetDictionarySetting(string group, string dictionaryKey, string key)
        {
            // Returns null when the dictionary is missing or lacks the key, so callers get null
            // instead of an exception.
            var dict = solution.Settings.GetDictionarySetting(group, dictionaryKey);
            if (dict == null || !dict.ContainsKey(key))
            {
                return null;
            }
            return dict[key].GetStringValue();
        }

        public string GetSetting(string group, string key)
        {
            return solution.Settings.GetStringSetting(group, key);
        }

        public void Initialize(CscProject project, string configConnectionString, string configPassword, bool isVerifier = false)
        {
            IProject wrappedProject = new Project()
            {
                CscProject = project
            };
            // An encrypted connection string is decrypted with AES before the solution sees it. A
            // plain one passes through unchanged.
            if (DBUtils.IsConnectionStringEncrypted(configConnectionString))
            {
                configConnectionString = AesCryptoProvider.Decrypt(configConnectionString);
            }
            solution.Initialize(wrappedProject, configConnectionString, configPassword, isVerifier);
        }

        /// <summary>
        /// Because we must use a changing, forward-thinking approach to location of alternatives, we
        /// need to track this and be able to adjust later.
        /// </summary>
        private void UpdateLocatorName(string fieldName, string locatorName)
        {
            // Keeps the field's current external name and registers it again with the locator now
            // in use, so later mapping lookups follow this locator.
            string externalName = solution.FieldNameMapping.GetExternalName(fieldName, false);
            solution.FieldNameMapping.Register(fieldName, externalName, locatorName);
        }

        public void PostAnalysis(ICscXDocument xdoc, string fieldName, string locatorName)
        {
            UpdateLocatorName(fieldName, locatorName);

            // The locator is looked up by name. The field name is used only for the mapping update
            // above.
            CscXDocFieldAlternatives alternatives = xdoc.Locators.get_ItemByName(locatorName).Alternatives;

            // Every alternative of the locator is set to zero confidence before the solution's
            // post-analysis handler runs on the candidate list.
            ResetConfidences(alternatives);

            IWorkdoc workdoc = solution.ComponentFactory.GetWorkdoc(xdoc);
            ICandidateList list = workdoc.GetCandidateList(locatorName);
            solution.Field_PostAnalysis(list, workdoc);
        }

        private void ResetConfidences(CscXDocFieldAlternatives alternatives)
        {
            for (int i = 0; i < alternatives.Count; i++)
            {
                alternatives[i].Confidence = 0;
            }
        }

        /// <summary>
        /// Same flow as PostAnalysis, but confidences are left as they are.
        /// </summary>
        public void PostEvaluate(ICscXDocument xdoc, string fieldName, string locatorName)
        {
            UpdateLocatorName(fieldName, locatorName);

            IWorkdoc workdoc = solution.ComponentFactory.GetWorkdoc(xdoc);
            ICandidateList list = workdoc.GetCandidateList(locatorName);
            solution.Field_PostEvaluate(list, workdoc);
        }

        /// <summary>
        /// Appends copies of every source alternative to the destination without clearing it. For
        /// example, 3 source alternatives added to a destination that already holds 2 leave it with
        /// 5, and a repeated call adds 3 more.
        /// </summary>
        public void CopyLocator(ICscXDocument xdoc, string source, string destination)
        {
            CscXDocFieldAlternatives sourceList = xdoc.Locators.get_ItemByName(source).Alternatives;
            CscXDocFieldAlternatives destinationList = xdoc.Locators.get_ItemByName(destination).Alternatives;
            for (int i = 0; i < sourceList.Count; i++)
            {
                CscXDocFieldAlternative sourceAlternative = sourceList[i];
                CscXDocFieldAlternative destinationAlternative = destinationList.Create();
                Alternatives.CopySubField(sourceAlternative, destinationAlternative);
            }
        }

        /// <summary>
        /// Unlike UpdateLocatorName, the external name registered here is the internal name itself.
        /// </summary>
        public void RegisterFieldNameMapping(string internalFieldName, string locatorName)
        {
            solution.FieldNameMapping.Register(internalFieldName, internalFieldName, locatorName);
        }

        /// <summary>
        /// Does nothing on script start.
        /// </summary>
        public void InitializeScript()
        {
        }

        /// <summary>
        /// Does nothing on script stop.
        /// </summary>
        public void DeinitializeScript()
        {
        }

        public void DocumentAfterExtract(ICscXDocument xdoc)
        {
            IWorkdoc workdoc = solution.ComponentFactory.GetWorkdoc(xdoc);
            solution.Document_PostExtract(workdoc);
            // The transient markers written by ReclassifyToInvoices are removed only for documents
            // whose extraction class is Invoices. Documents in other classes keep them.
            if (xdoc.ExtractionClass == DocumentClassNames.Invoices)
            {
                if (xdoc.XValues.get_ItemExists(fieldNames.ClassExtracted))
                {
                    xdoc.XValues.Delete(fieldNames.ClassExtracted);
                }
                if (xdoc.XValues.get_ItemExists(fieldNames.PreservedFields))
                {
                    xdoc.XValues.Delete(fieldNames.PreservedFields);
                }
            }
            (solution.ComponentFactory as ComponentFactory).ClearCache();
            // Forces a collection and waits for finalizers so that objects dropped by the cleared
            // cache are finalized before the call returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void DocumentAfterClassify(ICscXDocument xdoc)
        {
            (solution.ComponentFactory as ComponentFactory).ClearCache();
            // The cache is cleared first, so this workdoc is built fresh for the newly classified
            // document.
            IWorkdoc workdoc = solution.ComponentFactory.GetWorkdoc(xdoc);
            solution.DocumentAfterClassify(workdoc);
        }

        public void ConfigureLogging(string logDir, string logLevel, int numLogFiles = 10)
        {
            solution.ConfigureLogging(logDir, logLevel, numLogFiles);
        }

        public void ConfigureSQLLogging(string connectionString, string logLevel)
        {
            solution.ConfigureSQLLogging(connectionString, logLevel);
        }

        public void CustomInitialize(string assemblyName, string className)
        {
            // If either name is null or empty, nothing is initialized.
            if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(className))
            {
                solution.CustomInitialize(assemblyName, className);
            }
        }

        public string AdjustVendorID(string id, bool addPartition)
        {
            // A new VendorUtils is built from the current settings on each call. The third
            // argument is fixed to false.
            return new VendorUtils(solution.Settings)
                .AdjustVendorID(id, addPartition, false);
        }

        public string AdjustEmployeeID(string id, bool addPartition)
        {
            return new VendorUtils(solution.Settings)
                .AdjustEmployeeID(id, addPartition);
        }

        public bool IsMMDDVendor(ICscXDocument xdoc)
        {
            IWorkdoc workdoc = solution.ComponentFactory.GetWorkdoc(xdoc);
            return solution.IsMMDDVendor(workdoc);
        }

        public void Log(string message)
        {
            solution.Log.Info(message);
        }

        /// <summary>
        /// True when the connection string names an Azure SQL database (database.windows.net).
        /// </summary>
        public bool IsAzure(string connectionString)
        {
            return SqlDatabaseConnection.IsAzureDatabase(connectionString);
        }

        /// <summary>
        /// Updates the value when the key exists and adds it otherwise. When persist is true,
        /// MustSynchronize is set on an existing item as well as on a new one.
        /// </summary>
        private void SetXValue(ICscXDocument xdoc, string key, string value, bool persist)
        {
            if (xdoc.XValues.get_ItemExists(key))
            {
                xdoc.XValues.get_ItemByName(key).Value = value;
            }
            else
            {
                xdoc.XValues.Add(key, value, persist);
            }
            if (persist)
            {
                xdoc.XValues.get_ItemByName(key).MustSynchronize = true;
            }
        }

        public void ReclassifyToInvoices(ICscXDocument xdoc)
        {
            // The source class name is stored with persist true, while the two markers below are
            // stored with persist false.
            string docClassName = xdoc.ExtractionClass;
            SetXValue(xdoc, "OriginalClass", docClassName, true);

            // Walks up the parent chain until it reaches Invoices or runs out of parents. For
            // example, with class A whose parent is B and B's parent is Invoices, invSub is true
            // and ClassExtracted becomes "InvoicesSub". A class with no Invoices ancestor stores
            // its own name.
            string parentName = solution.Project.GetDocClassByName(docClassName).Parent;
            while (!string.IsNullOrEmpty(parentName) && parentName != DocumentClassNames.Invoices)
            {
                parentName = solution.Project.GetDocClassByName(parentName).Parent;
            }
            bool invSub = parentName == DocumentClassNames.Invoices;
            SetXValue(xdoc, fieldNames.ClassExtracted, invSub ? "InvoicesSub" : docClassName, false);

            // Builds a newline-separated list of every field name while marking each field as
            // preserved. For example, fields InvoiceNumber and AmountTotal give
            // "InvoiceNumber\nAmountTotal", and a class with no fields stores an empty string.
            StringBuilder preserveList = new StringBuilder();
            for (int i = 0; i < xdoc.Fields.Count; i++)
            {
                xdoc.Fields[i].Preserve = true;
                if (preserveList.Length > 0)
                {
                    preserveList.Append("\n");
                }
                preserveList.Append(xdoc.Fields[i].Name);
            }
            SetXValue(xdoc, fieldNames.PreservedFields, preserveList.ToString(), false);

            xdoc.Reclassify(DocumentClassNames.Invoices, 0); // No confidence
        }

        /// <summary>
        /// Reads the stored list and marks preserved only those names that exist as fields in the
        /// document's current class. Other names are skipped.
        /// </summary>
        public void PreserveFields(ICscXDocument xdoc)
        {
            if (xdoc.XValues.get_ItemExists(fieldNames.PreservedFields))
            {
                // The local array shadows the fieldNames member, so the key has to be read through
                // this.fieldNames.
                string[] fieldNames = xdoc.XValues.get_ItemByName(this.fieldNames.PreservedFields).Value.Split('\n');
                foreach (string fieldName in fieldNames)
                {
                    if (xdoc.Fields.get_Exists(fieldName))
                    {
                        xdoc.Fields.get_ItemByName(fieldName).Preserve = true;
                    }
                }
            }
        }
    }
}
