using ICAL.ComponentAccess;
using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Framework.Log4net;
using ICAL.Framework.Settings;
using ICAL.Framework.Util;
using ICAL.Framework.Util.Mapping;
using ICAL.Invoices.Component;
using ICAL.Invoices.Data;
using ICAL.Invoices.Custom;
using ICAL.Invoices.KTA.Component;
using ICAL.Invoices.KTA.Data;
using ICAL.Invoices.Util;
using ICAL.KTAAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Agility.Server.Common.Configuration;

namespace ICAL.Invoices.KTA
{
	/// <summary>
	/// Manages client objects
	/// </summary>
	public class InvoicesClientManager
    {
		/// <summary>
		/// Key of the hash value in storage fields written to workdocs.
		/// </summary>
		private const string KeyConfigHash = "tmpSettingsHash";

		/// <summary>
		/// <see cref="tenantInstances"/> Dictionary items will be removed if the process is
		/// inactive for more than the given time. The intention is to cleanup
		/// the cache which may contain outdated data and released resources like files.
		/// (For example data about a tenant might be moved to another database.)
		/// </summary>
		private const int CloseInactiveTenantInstancesAfter = 60; // minutes

		/// <summary>
		/// The singletons to be used for multi-tenant. The scope is used here
		/// because changes of the mechanism to determine the tenant (scope) are
		/// expected.
		/// </summary>
		private static Dictionary<string, InvoicesClientManager> tenantInstances = new Dictionary<string, InvoicesClientManager>();

		/// <summary>
		/// Time of the last sweep over tenantInstances; GetTenantInstance runs
		/// CloseUnusedTenantInstances at most once per 10 minutes, measured from this value.
		/// </summary>
		private static DateTime lastTenantInstanceUsageCheck = DateTime.Now;

		/// <summary>
		/// Whether a tenant is configured.
		/// </summary>
		private static bool? multiTenantEnvironment = null;

		/// <summary>
		/// The singleton to be used for single-tenant.
		/// </summary>
		private static InvoicesClientManager defaultInstance;

		/// <summary>
		/// Key of clientId to a cached setting store.
		/// </summary>
		private Dictionary<int, CachedSettingStore> settingStoreCache = new Dictionary<int, CachedSettingStore>();

		private Dictionary<string, LoggerConfiguration> loggerConfigurations = new Dictionary<string, LoggerConfiguration>();

		private bool initialized = false;

		/// <summary>
		/// The database connection string
		/// </summary>
		private string dataBaseConnectionString = null;

		/// <summary>
		/// The database password
		/// </summary>
		private string dataBasePassword = null;

		/// <summary>
		/// The user exit assembly
		/// </summary>
		private string userExitAssembly = null;

		/// <summary>
		/// The user exit class
		/// </summary>
		private string userExitClassName = null;

		private string logDir = "c:\\InvoiceProcessingAgility\\log";

		private LoggingLevel logLevel = LoggingLevel.Info;

		/// <summary>The maximum count of log files for a log filename pattern.</summary>
		private int maxLogFiles = 10;

		private DateTime lastServerVariableUpdate = DateTime.Now;

		/// <summary>
		/// Time of last method invocation <see cref="GetClient(string, string)"/>,
		/// is used to close old tenant instances
		/// (see <see cref="tenantInstances"/>).
		/// </summary>
		private DateTime lastAccess = DateTime.Now;

        private CedarCryptPasswordDecrypter passwordDecrypter = new CedarCryptPasswordDecrypter( 
            "<RSAKeyValue>RSA_PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>",
            "<RSAKeyValue><Modulus>1BTi12ouqiSl+gfTsGuCDigHFpZfXeYWxJN8bEzHywAI8fcUHCHDz4Ql10l5Qxm2fGS9cAyjyXwL6KnX8h604WwfGWn0dEYdSHkR+0ePt4Q58zyAd5qT++6N5uEUJNACTONJJy3L58qK4FJRASlIHWwpwHZG25InUP6LlTBMAEE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>" );

       	/// <summary>Client pool, key is ClientID</summary>
        private Dictionary<string, Queue<InvoicesClient>> cache = new Dictionary<string, Queue<InvoicesClient>>();

		/// <summary>
		/// ClientID to VendorAddressCache. <see cref="VendorAddressCache"/>
		/// </summary>
		private Dictionary<string, VendorAddressCache> vendorAddressCaches = new Dictionary<string, VendorAddressCache>();

		/// <summary>Project settings store (only used for basic settings)</summary>
		private ProjectSettingStore basicSettings = null;

		/// <summary>
		/// Object which brings in customer specific features.
		/// </summary>
		private CustomInitialization customInitialization = null;

		/// <summary>
		/// The ID for multi-tenant environment, NULL for single-tenant.
		/// </summary>
		private string tenantCode = null;

		/// <summary>
		/// Gets the singleton to be used.
		/// </summary>
		public static InvoicesClientManager Instance
		{
			get
			{
				// The tenant check runs once per process; the result is cached, so a tenant
				// context appearing or disappearing later does not switch between single-tenant
				// and multi-tenant mode.
				if (!multiTenantEnvironment.HasValue)
				{
					multiTenantEnvironment = !String.IsNullOrEmpty(GetTenant());
				}

				if (multiTenantEnvironment.Value)
				{
					return GetTenantInstance(GetTenant());
				}

				// The lazy creation is not synchronized, so two first callers at the same moment
				// can each build a default instance, and only the last one is kept.
				if (defaultInstance == null)
				{
					defaultInstance = new InvoicesClientManager(null);
				}

				defaultInstance.UpdateLastAccess();
				return defaultInstance;
			}
		}

        internal CedarCryptPasswordDecrypter PasswordDecrypter
        {
            get
            {
                return this.passwordDecrypter;
            }
        }

		/// <summary>Gets the database connection factory.</summary>
        public DatabaseConnectionFactory DatabaseConnectionFactory { get; private set; }

		/// <summary>Gets or sets the logger.</summary>
        public ILogger Logger { get; set; }

		/// <summary>
		/// Synchronized on the type, so creating tenant instances, registering them and sweeping
		/// them never overlap with each other.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private static InvoicesClientManager GetTenantInstance(string tenant)
		{
			InvoicesClientManager tenantInstance;
			if (!tenantInstances.TryGetValue(tenant, out tenantInstance))
			{
				tenantInstance = new InvoicesClientManager(tenant);
				tenantInstances[tenant] = tenantInstance;
			}
			tenantInstance.UpdateLastAccess();

			// The sweep runs only from here, so idle tenants are closed only when some tenant
			// requests an instance, at most once per 10 minutes.
			if ((DateTime.Now - lastTenantInstanceUsageCheck).TotalMinutes > 10)
			{
				lastTenantInstanceUsageCheck = DateTime.Now;
				CloseUnusedTenantInstances();
			}

			return tenantInstance;
		}

		private static void CloseUnusedTenantInstances()
		{
			// Iterates over a copy of the keys because entries are removed from tenantInstances
			// inside the loop.
			foreach (string tenantKey in new List<string>(tenantInstances.Keys))
			{
				InvoicesClientManager tenantInstance = tenantInstances[tenantKey];
				if ((DateTime.Now - tenantInstance.lastAccess).TotalMinutes > CloseInactiveTenantInstancesAfter)
				{
					// The instance is removed before it is closed, so later lookups create a fresh
					// instance instead of returning the closed one.
					tenantInstances.Remove(tenantKey);
					tenantInstance.Close();
				}
			}
		}

		private static string GetTenant()
		{
			try
			{
				// Reading the tenant code can throw when there is no tenant context; that case is
				// treated as single-tenant.
				return ApplicationSettings.TenantCode;
			}
			catch (Exception)
			{
				// No tenant context is allowed (single tenant installations)
				return null; 
			}
		}

		/// <summary>
		/// Private constructor for singleton.
		/// </summary>
		/// <param name="tenant">The tenant code, null for single-tenant.</param>
		private InvoicesClientManager(string tenant)
		{
			this.tenantCode = tenant;

			// The shared factory gets the same decrypter that CreateClient hands to each project
			// context.
			this.DatabaseConnectionFactory = new DatabaseConnectionFactory(null) { PasswordDecrypter = passwordDecrypter };

			// Sets static, process-wide values, so every instance that is constructed writes the
			// same values again.
			DocumentClassNames.InvoicesCN = "InvoicesCN";

			InitializeTableColumNames();

			IntializeLoggerConfiguration();

			this.Logger = new ConsoleLogger();

			// These static ProjectContext flags apply to all project contexts in the process, not
			// only to this instance.
			ProjectContext.UseSAPAssemblyType = SAPAssemblyType.Net40;
			ProjectContext.DeactivateFieldSettingsByConstraints = false;

			ComponentUtils.XValuePDFDetection = "PDFWithTextLayer";
		}

		/// <summary>
		/// The keys are process names without ".exe". Exclusive locking is turned off only for the
		/// core worker, which logs to one shared file.
		/// </summary>
		private void IntializeLoggerConfiguration()
		{
			// Example: "Agility.Server.Core.WorkerService.exe_Debug.log"
			this.loggerConfigurations["Agility.Server.Core.WorkerService"] =
				new LoggerConfiguration() { FilenameSuffix = "CoreWorker",ExclusiveLocking = false};

			// Example: "Kofax.CEBPM.CPUServer.ServiceHost.exe_Debug.log"
			this.loggerConfigurations["Kofax.CEBPM.CPUServer.ServiceHost"] =
				new LoggerConfiguration() { FilenameSuffix = "TransformationServer", ExclusiveLocking = true };

			// Example: "w3wp.exe_Debug.log"
			this.loggerConfigurations["w3wp"] =
				new LoggerConfiguration() { FilenameSuffix = "Web", ExclusiveLocking = true };
		}

        private void InitializeFieldNameMapping(FieldNameMapping fieldNameMapping)
        {
            fieldNameMapping.Register("AccountNumber", "AccountNumber");
            fieldNameMapping.Register("AlternatePayee", "AlternatePayee");
            fieldNameMapping.Register("AmountDiscount", "Discount");
            fieldNameMapping.Register("AmountFreightPrepaidAndAdded", "Postage");
            fieldNameMapping.Register("AmountMisc", "AmountMiscellaneous");
            fieldNameMapping.Register("AmountSubtotal", "NetAmount1");
            fieldNameMapping.Register("AmountTax", "TaxAmount1");
            fieldNameMapping.Register("AmountTotal", "Total");
            fieldNameMapping.Register("AmountWithholdingTax", "AmountWithholdingTax");
            fieldNameMapping.Register("BankAccount", "BankAccount");
            fieldNameMapping.Register("BankAccountCode", "BankAccountCode");
            fieldNameMapping.Register("BIC", "BIC");
            fieldNameMapping.Register("BillToName", "BillToName");
            fieldNameMapping.Register("BillToVATRegNo", "BillToVATRegNo");
            fieldNameMapping.Register("CompanyCode", "CompanyCode");
            fieldNameMapping.Register("Currency", "Currency");
            fieldNameMapping.Register("DeliveryDate", "DeliveryDate");
            fieldNameMapping.Register("DeliveryNote", "DeliveryNote");
            fieldNameMapping.Register("DocumentType", "DocumentType");
            fieldNameMapping.Register("DueDate", "DueDate");
            fieldNameMapping.Register("EmployeeID", "EmployeeID");
            fieldNameMapping.Register("EmployeeASSA", "EmployeeName");
            fieldNameMapping.Register("ExchangeRate", "ExchangeRate");
            fieldNameMapping.Register("HST", "HarmonisedSalesTax");
            fieldNameMapping.Register("IBAN", "IBAN");
            fieldNameMapping.Register("ICMS", "ICMS");
            fieldNameMapping.Register("InvalidReason", "InvalidReason");
            fieldNameMapping.Register("InvoiceDate", "InvoiceDate");
            fieldNameMapping.Register("InvoiceNumber", "InvoiceNumber");
            fieldNameMapping.Register("InvoiceType", "InvoiceType");
            fieldNameMapping.Register("ISRRetention", "ISRRetention");
            fieldNameMapping.Register("LineItems", "LineItems");
            fieldNameMapping.Register("LocalVATAmount", "LocalVATAmount");
            fieldNameMapping.Register("MexicanUUID", "MexicanUUID");
            fieldNameMapping.Register("PaymentReference", "PaymentReference");
            fieldNameMapping.Register("POExtension", "POExtension");
            fieldNameMapping.Register("PONumber", "PONumber");
            fieldNameMapping.Register("PORNumber", "PORNumber");
            fieldNameMapping.Register("PORSubscriberNo", "PORSubscriberNo");
            fieldNameMapping.Register("POType", "POType");
            fieldNameMapping.Register("PST", "ProvincialSalesTax");
            fieldNameMapping.Register("SiteID", "SiteID");
            fieldNameMapping.Register("VendorID", "VendorID");
            fieldNameMapping.Register("VendorVATRegNo", "VendorVATRegNo");
            fieldNameMapping.Register("YourRef", "YourRef");
            // AmountTax is registered a second time with the same target as above.
            fieldNameMapping.Register("AmountTax", "TaxAmount1");
            fieldNameMapping.Register("TaxAmount2", "TaxAmount2");
            fieldNameMapping.Register("TaxAmount3", "TaxAmount3");
            fieldNameMapping.Register("TaxAmount4", "TaxAmount4");
            fieldNameMapping.Register("TaxRate1", "TaxRate1");
            fieldNameMapping.Register("TaxRate2", "TaxRate2");
            fieldNameMapping.Register("TaxRate3", "TaxRate3");
            fieldNameMapping.Register("TaxRate4", "TaxRate4");
        }

		private static void InitializeTableColumNames()
		{
			LineItemColumnNames.PO = "PONumber";
			LineItemColumnNames.Line = "Line";
			LineItemColumnNames.MaterialNo = "MaterialNo";
			LineItemColumnNames.UnitPrice = "UnitPrice";
			LineItemColumnNames.Quantity = "Qty";
			LineItemColumnNames.PriceUnit = "UofQ";
			LineItemColumnNames.UOM = "UofM";
			LineItemColumnNames.Discount = "Discount";
			LineItemColumnNames.Total = "Total";
			LineItemColumnNames.VATRate = "VATRate";
			LineItemColumnNames.Description = "Description";
			LineItemColumnNames.VATAmount = "VATAmount";
			LineItemColumnNames.Category = "Category";
		}

		/// <summary>
		/// Updates a timestamp which is used to determine whether this instance
		/// is still in use and can be closed.
		/// </summary>
		private void UpdateLastAccess()
		{
			this.lastAccess = DateTime.Now;
		}

		/// <summary>
		/// Initializes all IPA system settings.
		/// </summary>
		/// <param name="sessionId">The session identifier.</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		internal void Initialize(string sessionId, bool validation = false)
		{
			if (initialized)
			{
				return;
			}

			ReadServerVariables(sessionId);

			// TE.ProcessHost.Managed keeps the ConsoleLogger set in the constructor.
			if (Process.GetCurrentProcess().ProcessName != "TE.ProcessHost.Managed")
			{
				InitializeLogging();
			}

			// A user exit is loaded only when both an assembly and a class name are configured;
			// one without the other is ignored.
			if (!string.IsNullOrEmpty(userExitAssembly) && !string.IsNullOrEmpty(userExitClassName))
			{
				this.customInitialization = new CustomInitialization(userExitAssembly, userExitClassName, this.Logger);
			}

			// The flag is set last, so if reading the server variables throws, the next call tries
			// to initialize again.
			initialized = true;
		}

		public bool Azure
		{
			get { return EnvironmentUtils.IsAzure; }
		}

		private void InitializeLogging()
		{
			// Level NONE swaps in a NullLogger; CheckLogLevelUpdate rebuilds the real logger if a
			// different level is set later.
			if (logLevel == LoggingLevel.None)
			{
				this.Logger = new NullLogger();
				return;
			}

			if (Azure)
			{
				// On Azure the log goes to the database under the component name, for example
				// "IPA.T1" for tenant code T1.
				string logComponentName = "IPA";
				if (tenantCode != null)
				{
					logComponentName = "IPA." + tenantCode;
				}
				this.Logger = new Log4netLogger(dataBaseConnectionString, logLevel, logComponentName);

				if (tenantCode == null)
				{
					this.Logger.Warn("Detected Azure connection string, but no tenant available");
				}
			}
			else
			{
				Process currentProcess = Process.GetCurrentProcess();
				LoggerConfiguration loggerConfig;
				// An unknown process gets exclusive locking and a suffix equal to its process
				// name, for example "IPA_MyHost".
				if (!this.loggerConfigurations.TryGetValue(currentProcess.ProcessName, out loggerConfig))
				{
					loggerConfig = new LoggerConfiguration() { FilenameSuffix = currentProcess.ProcessName, ExclusiveLocking = true };
				}

				string logFilenamePrefix = "IPA_" + loggerConfig.FilenameSuffix;

				// If the log directory check fails, or no exclusive filename is available, the
				// previous logger is kept.
				if (LogDirChecker.Check(logDir))
				{
					// Avoid that lock contention prevents logging
					if (loggerConfig.ExclusiveLocking)
					{
						// The returned path holds both the directory and the filename prefix, so
						// each process gets its own file and exclusive locks are not blocked by
						// another process.
						string logDirPath = LogDirChecker.GetExclusiveFilename(logDir, logFilenamePrefix, true);
						if (logDirPath != null)
						{
							// logDirPath contains the correct directory and the filename prefix
							this.Logger = new Log4netLogger(logDirPath, logLevel, maxLogFiles, exclusiveLock: true, loggerName: "IPA");
						}
					}
					else
					{
						this.Logger = new Log4netLogger(Path.Combine(logDir, logFilenamePrefix + ".log"), logLevel, maxLogFiles, exclusiveLock: false, loggerName: "IPA");
					}
				}
			}
			this.Logger.Debug("IPA version = " + Assembly.GetExecutingAssembly().GetName().Version);

			if (this.tenantCode != null)
			{
				this.Logger.Debug("Tenant = " + this.tenantCode);
			}
		}

		/// <summary>
		/// Synchronized on the instance, so the variables are read at most once per 60 seconds and
		/// cache clearing does not overlap with pool access.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void CheckServerVariableUpdate(string sessionId)
		{
			if ((DateTime.Now - lastServerVariableUpdate).TotalSeconds >= 60)
			{
				TotalAgility.Sdk.ServerService serverService = new TotalAgility.Sdk.ServerService();

				Agility.Sdk.Model.Server.ServerSettingsSummary serverConfig = serverService.GetServerSettingsSummary(sessionId);
				Agility.Sdk.Model.Server.ServerVariablesFilter variablesFilter = new Agility.Sdk.Model.Server.ServerVariablesFilter();
				variablesFilter.SearchText = "IPA";
				variablesFilter.ServerIdentity = new Agility.Sdk.Model.Server.ServerIdentity() { Id = serverConfig.ServerId };
				Agility.Sdk.Model.Variables.VariableSummaryCollection vars = serverService.GetServerVariables(sessionId, variablesFilter);
				string connectionString = null;
				string password = null;
				// An IPALOGLEVEL variable that is not present resets the level to INFO, unlike
				// ReadServerVariables, which keeps the previous value.
				LoggingLevel level = LoggingLevel.Info;
				foreach (Agility.Sdk.Model.Variables.VariableSummary vs in vars)
				{
					switch (vs.Identity.Id)
					{
						case "IPADATABASECONNECTIONSTRING":
							connectionString = vs.Value as string;
							if (!string.IsNullOrEmpty(connectionString))
							{
								if (DBUtils.IsConnectionStringEncrypted(connectionString))
								{
									connectionString = AesCryptoProvider.Decrypt(connectionString);
								}
							}
							break;
						case "IPADATABASEPASSWORD":
							password = vs.Value as string;
							break;
						case "IPALOGLEVEL":
							string levelString = vs.Value as string;
							level = LogUtils.ToLoggingLevel(levelString);
							break;
					}
				}

				// Only the connection string, the log level and a cleared password are refreshed;
				// the user exit, log directory and file count are read once at initialization.
				CheckDatabaseUpdate(connectionString);
				if (this.dataBasePassword == null)
				{
					this.dataBasePassword = password;
				}
				CheckLogLevelUpdate(level);
				lastServerVariableUpdate = DateTime.Now;
			}
		}

		private void CheckDatabaseUpdate(string connectionString)
		{
			if (this.dataBaseConnectionString != connectionString)
			{
				// The pooled clients and vendor caches are tied to the old database, so they are
				// dropped. Clients currently handed out still hold the old settings and are not
				// taken back into the pool by ReleaseClient.
				this.cache.Clear();
				this.vendorAddressCaches.Clear();
				this.dataBaseConnectionString = connectionString;
				// The password is cleared here and read again by CheckServerVariableUpdate right
				// after this call.
				this.dataBasePassword = null;
				this.basicSettings = null; // Re-read settings

				Log4netLogger logger = this.Logger as Log4netLogger;
				// Only a database-backed log4net logger depends on the connection string, so only
				// that kind of logger is rebuilt.
				if (logger != null && logger.AdoNetAppender)
				{
					try
					{
						logger.Close();
					}
					catch (Exception)
					{
					}
					this.InitializeLogging();
				}
				this.Logger.Info("Database connection string changed");
			}
		}

		private void CheckLogLevelUpdate(LoggingLevel level)
		{
			if (level != logLevel)
			{
				this.logLevel = level;
				// A NullLogger cannot simply have its level raised, so leaving NONE builds a real
				// logger again.
				if (this.Logger is NullLogger && level != LoggingLevel.None)
				{
					this.InitializeLogging();
				}
				else
				{
					this.Logger.LoggingLevel = this.logLevel;
				}
			}
		}

		/// <summary>
		/// Gets client instance (subset version) from pool or creates a new instance.
		/// Makes the instance ready to use if it is not used.
		/// </summary>
		/// <param name="sessionId">Session id for calling TotalAgility web service.</param>
		/// <param name="clientId">Client identifier.</param>
		/// <returns></returns>
		public InvoicesClient GetClient(string sessionId, string clientId)
		{
			// Initialize must run first so that the connection string and logger exist before the
			// refresh check and before any client is created.
			Initialize(sessionId);

			CheckServerVariableUpdate(sessionId);

			InvoicesClient client = GetOrCreateClient(clientId);

			// Keep client instance usable
			client.LastUsage = DateTime.Now;

			// A client ID that is not an integer, or is null, falls back to 0, so such IDs load
			// the settings of client 0 while still having their own pool entry under the original
			// string.
			int clientIdNumber = 0;
			if (!int.TryParse(clientId, out clientIdNumber))
			{
				clientIdNumber = 0;
			}

			// Settings are reloaded at most once per 30 seconds for a pooled instance; a freshly
			// created instance is reloaded when its ConfigTimestamp lies more than 30 seconds in
			// the past.
			if ((DateTime.Now - client.ConfigTimestamp).TotalSeconds > 30)
			{
				client.ProjectContext.Settings.LoadSettings(clientIdNumber);
				client.ConfigTimestamp = DateTime.Now;
			}

			// Clearing the hash makes the next document-based GetClient for this pooled instance
			// take the settings branch, because this overload loaded settings by client number and
			// not from a document.
			client.ConfigHash = null;

			return client;
		}

		/// <summary>
		/// Gets client instance from pool, including factors like validation.
		/// Makes the instance ready to use if it is not used.
		/// </summary>
		/// <param name="sessionId">Session id for calling TotalAgility web service.</param>
		/// <param name="workdoc">The document data.</param>
		/// <param name="validation">true for the validation service.</param>
		/// <param name="language">Language is used for error messages returned by the system. The default is 'EN'.</param>
		/// <returns>Project context client</returns>
		public InvoicesClient GetClient(string sessionId, Document workdoc, bool validation = false, string language = "EN")
		{
			Initialize(sessionId, validation);

			CheckServerVariableUpdate(sessionId);

			// Value is not available in validation service but in other scenarios
			string workflowClientId = workdoc.GetStorageFieldValue("ClientID");
			// A missing ClientID storage field maps to the "0" pool, so documents without a client
			// share pooled instances and vendor address caches with client "0".
			if (workflowClientId == null)
			{
				workflowClientId = "0";
			}
			InvoicesClient client = GetOrCreateClient(workflowClientId);
			if (validation)
			{
				Agility.Sdk.Model.Capture.Validation.ValidationExecutionContext context = new TotalAgility.Sdk.CaptureDocumentService().GetValidationExecutionContext(sessionId);
				// Component value 1 marks the verifier; any other value sets IsVerifier to false,
				// so the flag is rewritten every time this pooled instance is used for validation.
				client.ProjectContext.ProjectData.IsVerifier = context.Component == 1;
			}

			// Keep client instance usable
			client.LastUsage = DateTime.Now;

			string configHash = workdoc.GetStorageFieldValue(KeyConfigHash);
			// A null ConfigHash never matches, so the settings branch runs on every call once a
			// document without a hash has been handled, or after the subset GetClient has cleared
			// it.
			if (client.ConfigHash == null || client.ConfigHash != configHash)
			{
				if (configHash != null)
				{
					this.Logger.Debug("Client.ConfigHash = " + client.ConfigHash + ", doc.ConfigHash = " + configHash);
					((ISettingStore)client.ProjectContext.Settings).PopulateExistingSettings(workdoc);
					client.ConfigHash = configHash;
					client.UnsetConfigTimestamp();
				}
				else
				{
					// Without a hash, settings are loaded from the document at most once per 30
					// seconds per pooled instance; for example, a call 20 seconds after the last
					// load reuses the settings already held.
					if ((DateTime.Now - client.ConfigTimestamp).TotalSeconds > 30)
					{
						client.ProjectContext.Settings.LoadSettings(workdoc);
						client.ConfigTimestamp = DateTime.Now;
					}
					// When new value is received from document, it must
					// update client instance even in short interval
					client.ConfigHash = null;
				}
			}

			client.Language = language;

			client.AttachDocument(workdoc);

			return client;
		}

		private void ReadServerVariables(string sessionId)
		{
			TotalAgility.Sdk.ServerService serverService = new TotalAgility.Sdk.ServerService();

			Agility.Sdk.Model.Server.ServerSettingsSummary serverConfig = serverService.GetServerSettingsSummary(sessionId);
			Agility.Sdk.Model.Server.ServerVariablesFilter variablesFilter = new Agility.Sdk.Model.Server.ServerVariablesFilter();
			variablesFilter.SearchText = "IPA";
			variablesFilter.ServerIdentity = new Agility.Sdk.Model.Server.ServerIdentity() { Id = serverConfig.ServerId };
			Agility.Sdk.Model.Variables.VariableSummaryCollection vars = serverService.GetServerVariables(sessionId, variablesFilter);

			foreach (Agility.Sdk.Model.Variables.VariableSummary vs in vars)
			{
				switch (vs.Identity.Id)
				{
					case "IPADATABASECONNECTIONSTRING":
						// Any variable that is not present keeps its field default: for example,
						// the log directory stays "c:\\InvoiceProcessingAgility\\log" and the file
						// count stays 10.
						this.dataBaseConnectionString = vs.Value as string;
						if (!string.IsNullOrEmpty(this.dataBaseConnectionString))
						{
							if (DBUtils.IsConnectionStringEncrypted(this.dataBaseConnectionString))
							{
								this.dataBaseConnectionString = AesCryptoProvider.Decrypt(this.dataBaseConnectionString);
							}
						}
						break;
					case "IPADATABASEPASSWORD":
						this.dataBasePassword = vs.Value as string;
						break;
					// Both the old and the IPA-prefixed variable names are accepted; when both are
					// present, the one returned later wins.
					case "USEREXITASSEMBLYVALIDATION":
					case "IPAUSEREXITVALIDATIONASSEMBLY":
						this.userExitAssembly = vs.Value as string;
						break;
					case "USEREXITCLASSVALIDATION":
					case "IPAUSEREXITVALIDATIONCLASS":
						this.userExitClassName = vs.Value as string;
						break;
					case "IPALOGDIR":
						this.logDir = vs.Value as string;
						break;
					case "IPALOGLEVEL":
						string levelString = vs.Value as string;
						this.logLevel = LogUtils.ToLoggingLevel(levelString);
						break;
					case "IPALOGFILESCOUNT":
						// The file count is used only when it is a positive integer; zero,
						// negative values and non-integer values keep 10.
						int? maxFilesCount = vs.Value as int?;
						if (maxFilesCount.HasValue && maxFilesCount.Value > 0)
						{
							this.maxLogFiles = maxFilesCount.Value;
						}
						break;
				}
			}
			// Resetting the timer here means the first refresh check runs 60 seconds after
			// initialization.
			lastServerVariableUpdate = DateTime.Now;
		}

        /// <summary>
        /// Releases the client.
        /// </summary>
        /// <param name="client">The client.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ReleaseClient(InvoicesClient client)
        {
            // A client is filed under its own ClientID, which is the pool key GetOrCreateClient
            // uses; releasing the same instance twice would queue it twice.
            if (!string.IsNullOrEmpty(this.dataBaseConnectionString) && client.ProjectContext.Settings.ConfigDBConnectionString != this.dataBaseConnectionString)
            {
                return;
            }
            if (!this.cache.ContainsKey(client.ClientID))
            {
                this.cache[client.ClientID] = new Queue<InvoicesClient>();
            }
            this.cache[client.ClientID].Enqueue(client);
        }

        /// <summary>
        /// Gets a cached client or creates a new one if no cached instance exists.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private InvoicesClient GetOrCreateClient(string clientId)
        {
            // Pooled clients are reused first-in, first-out; an empty or missing queue leads to a
            // new client being built.
            if (this.cache.ContainsKey(clientId))
            {
                Queue<InvoicesClient> queue = this.cache[clientId];
                if (queue.Count > 0)
                {
                    return queue.Dequeue();
                }
            }

			return CreateClient(clientId);
        }

		/// <summary>
		/// Runs under the GetOrCreateClient lock, so the vendor address cache for a client ID is
		/// created only once and shared by all of that client's contexts.
		/// </summary>
		private InvoicesClient CreateClient(string clientId)
		{
			this.Logger.Debug("Create new client instance for client id " + clientId);

			// Per ClientID singletons for VendorAddress lists
			VendorAddressCache vendorAddressCache = null;
			if (!this.vendorAddressCaches.TryGetValue(clientId, out vendorAddressCache))
			{
				vendorAddressCache = new VendorAddressCache();
				this.vendorAddressCaches[clientId] = vendorAddressCache;
			}

			ProjectContext projectContext = new ProjectContext();
            // The context captures the current connection string and password; CheckDatabaseUpdate
            // clears the pool so that contexts holding old values are not handed out from the
            // pool.
            projectContext.Settings.ConfigDBConnectionString = this.dataBaseConnectionString;
			projectContext.Settings.ConfigDBEncryptedPassword = this.dataBasePassword;
			projectContext.Settings.ReadClientIDFromStorageField = true;
			projectContext.Settings.ReloadBasicSettingsPeriodically = true;

            // Component access
            projectContext.ComponentUtils = new ComponentUtils();
            projectContext.DatabaseConnectionFactory = this.DatabaseConnectionFactory;
			InitializeFieldNameMapping(projectContext.FieldNameMapping);
			projectContext.VendorAddressCache = vendorAddressCache;

			if (this.Logger != null)
			{
				projectContext.ReplaceLogger(this.Logger);
			}
			projectContext.ReplacePasswordDecrypter(passwordDecrypter);

            projectContext.VATTableFactory = new VATFieldsFactory();

			projectContext.VendorAddressFieldFactory = new AddressSearchFieldFactory(
				projectContext.Log,
				projectContext.Settings,
				projectContext.DatabaseConnectionFactory,
				projectContext.FieldNameMapping,
				false,
				projectContext.VendorAddressCache,
				projectContext.UserExits);

			// The employee factory gets no vendor cache and no user exits, unlike the vendor
			// factory.
			projectContext.EmployeeAddressFieldFactory = new AddressSearchFieldFactory(
				projectContext.Log,
				projectContext.Settings,
				projectContext.DatabaseConnectionFactory,
				projectContext.FieldNameMapping,
				true);

			projectContext.UsePersistentDocumentData = true;

			// The custom initialization runs last, so it can override anything configured above.
			if (this.customInitialization != null)
			{
				this.customInitialization.Initialize(projectContext);
			}

			return new InvoicesClient(projectContext, clientId);
		}

        /// <summary>
        /// Gets the basic settings.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
		/// <returns>Cached instance for client specific settings</returns>
		public ProjectSettingStore GetBasicSettings(string sessionId)
		{
			// Running the refresh first lets a connection string change clear basicSettings, so
			// they are rebuilt below.
			this.CheckServerVariableUpdate(sessionId);

			if (this.basicSettings == null)
			{
				this.Initialize(sessionId);
				ProjectSettingStore settingStore = new ProjectSettingStore(this.DatabaseConnectionFactory);
				settingStore.ConfigDBConnectionString = this.dataBaseConnectionString;
				settingStore.ConfigDBEncryptedPassword = this.dataBasePassword;
				settingStore.ReloadBasicSettingsPeriodically = true;
				settingStore.LoadSettings((IWorkdoc)null);
				this.basicSettings = settingStore;
			}
			else if (this.basicSettings.IsReloadDue())
			{
				this.basicSettings.LoadSettings((IWorkdoc)null);
			}
			return this.basicSettings;
		}

		/// <summary>
		/// Gets a list containing client specific information for all clients.
		/// </summary>
		/// <param name="sessionId">The session identifier.</param>
		/// <returns></returns>
		public List<ClientData> GetClients(string sessionId)
		{
			return GetBasicSettings(sessionId).GetClients();
		}

		/// <summary>
		/// Gets or creates a instance of setting store.
		/// </summary>
		/// <param name="sessionId">The session ID for querying server variables.</param>
		/// <param name="clientId">The client ID.</param>
		/// <returns>Client specifiic store which contains client or workflow specific settings</returns>
		[MethodImpl(MethodImplOptions.Synchronized)]
		internal ProjectSettingStore GetSettingsStore(string sessionId, int clientId)
		{
			CachedSettingStore cache = null;
			if (settingStoreCache.TryGetValue(clientId, out cache))
			{
				// Cached stores older than 60000 ms (one minute) are rebuilt from scratch, not
				// just reloaded.
				if ((DateTime.Now - cache.Timestamp).TotalMilliseconds > 60000)
				{
					cache = null;
				}
			}
			if (cache == null)
			{
				// Initialize runs only when a new store is built, because the store needs the
				// connection string and password it reads.
				this.Initialize(sessionId);
				ProjectSettingStore settingStore = new ProjectSettingStore(this.DatabaseConnectionFactory, this.Logger);
				settingStore.ReloadBasicSettingsPeriodically = true;
				settingStore.ConfigDBConnectionString = this.dataBaseConnectionString;
				settingStore.ConfigDBEncryptedPassword = this.dataBasePassword;
				settingStore.LoadSettings(clientId);
				cache = new CachedSettingStore() { Settings = settingStore };
				settingStoreCache[clientId] = cache;
			}
			else if (cache.Settings.IsReloadDue())
			{
				cache.Settings.LoadSettings(clientId);
			}
			return cache.Settings;
		}

		/// <summary>
		/// The caches are cleared and a log4net logger is closed; failures while closing are
		/// ignored so removing the tenant always completes.
		/// </summary>
		private void Close()
		{
			this.cache.Clear();
			this.vendorAddressCaches.Clear();
			
			Log4netLogger l4net = this.Logger as Log4netLogger;
			if (l4net != null)
			{
				try
				{
					l4net.Close();
				}
				catch (Exception)
				{
				}
			}
		}
	}

	/// <summary>
	/// The timestamp is set when the store is created and never refreshed, so GetSettingsStore
	/// rebuilds each store one minute after creation.
	/// </summary>
	internal class CachedSettingStore
	{
		internal ProjectSettingStore Settings { get; set; }
		internal DateTime Timestamp { get; set; } = DateTime.Now;
	}

	internal class LoggerConfiguration
	{
		internal string FilenameSuffix { get; set; }
		internal bool ExclusiveLocking { get; set; }
	}
}
