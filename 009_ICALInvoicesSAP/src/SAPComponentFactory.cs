/*
 * Singleton factory that creates the SAP-backed lookups, utilities and exporters, all sharing one
 * connection factory that is created on first use. ProjectContext must be set before
 * SAPConnectionFactory or any Create method is used, because each of them reads from it. The
 * connection factory is built on first access from the context's settings, password decrypter and
 * user exits, then reused for every component.
 */
using ICAL.Framework.SAP;
using ICAL.Invoices.Export;
using ICAL.Invoices.Component;
using System.Runtime.CompilerServices;


namespace ICAL.Invoices.SAP
{
	public sealed class SAPComponentFactory : ISAPComponentFactory
	{
		/// <summary>
		/// Built once in the static constructor. The constructor is public, so a separately created
		/// factory keeps its own context and connection factory.
		/// </summary>
		private static readonly SAPComponentFactory instance;

		private ICAL.Framework.SAP.SAPConnectionFactory sapConnectionFactory;

		public static SAPComponentFactory Instance
		{
			get
			{
				return SAPComponentFactory.instance;
			}
		}

		public ProjectContext ProjectContext
		{
			get;
			set;
		}

		public ICAL.Framework.SAP.SAPConnectionFactory SAPConnectionFactory
		{
			// Synchronized locks on the instance, so concurrent first calls cannot build two
			// connection factories.
			[MethodImpl(MethodImplOptions.Synchronized)]
			get
			{
				// If ProjectContext has not been set, this first access throws
				// NullReferenceException.
				if (this.sapConnectionFactory == null)
				{
					this.sapConnectionFactory = new SAPUserExitConnectionFactory(this.ProjectContext.Settings, this.ProjectContext.PasswordDecrypter, this.ProjectContext.UserExits);
					return this.sapConnectionFactory;
				}
				return this.sapConnectionFactory;
			}
		}

		static SAPComponentFactory()
		{
			SAPComponentFactory.instance = new SAPComponentFactory();
		}

		public SAPComponentFactory()
		{
		}

		public ICompanyDataLookup CreateCompanyDataLookup()
		{
			// Every call creates a new lookup with its own cache and its own SettingsLoaded
			// subscription, which stays in place until that lookup is disposed.
			return new SAPCompanyDataLookup(this.ProjectContext.Settings, this.SAPConnectionFactory, this.ProjectContext.ProjectData, this.ProjectContext.Log);
		}

		public IERPUtils CreateERPUtils()
		{
			return new SAPUtils(this.ProjectContext.Settings, this.SAPConnectionFactory, this.ProjectContext.ProjectData, this.ProjectContext.Log);
		}

		public IPlantDataLookup CreatePlantDataLookup()
		{
			return new SAPPlantDataLookup(this.ProjectContext.Settings, this.SAPConnectionFactory, this.ProjectContext.ProjectData, this.ProjectContext.Log);
		}

		public DocumentExporter CreateProcessDirectorExporter()
		{
			return new ProcessDirectorExporter(this.ProjectContext, this.SAPConnectionFactory);
		}

		public IPurchaseOrderLookup CreatePurchaseOrderLookup(bool exporting)
		{
			// The exporting flag is passed through unchanged, and the lookup also receives the
			// context's company data lookup and field name mapping.
			return new SAPPurchaseOrderLookup(this.ProjectContext.Settings, this.ProjectContext.UserExits, this.ProjectContext.CompanyDataLookup, this.SAPConnectionFactory, this.ProjectContext.ProjectData, this.ProjectContext.MiscChargesCategoryLookup, this.ProjectContext.Log, exporting, this.ProjectContext.FieldNameMapping);
		}

		public IUOMConversionRulesSet CreateUOMConversionRuleSet(IISOCodeLookup isoCodeLookup)
		{
			return new SAPUOMConversionRulesSet(this.ProjectContext.Settings, this.SAPConnectionFactory, this.ProjectContext.ProjectData, this.ProjectContext.Log, isoCodeLookup);
		}

		public IValueChecker CreateValueChecker(string category, string sapTable, string sapField)
		{
			return new SAPValueChecker(this.ProjectContext.Settings, this.SAPConnectionFactory, this.ProjectContext.ProjectData, this.ProjectContext.Log, category, sapTable, sapField);
		}

		public DocumentExporter CreateLinkImageToDoc()
		{
			return new SAPLinkImageToDoc(this.ProjectContext, this.SAPConnectionFactory);
		}

		public DocumentExporter CreateSAPDocumentExporter()
		{
			return new SAPDocumentExporter(this.ProjectContext, this.SAPConnectionFactory);
		}

		public DocumentExporter CreateSAPArchiver()
		{
			return new SAPArchiver(this.ProjectContext, this.SAPConnectionFactory);
		}
	}
}
