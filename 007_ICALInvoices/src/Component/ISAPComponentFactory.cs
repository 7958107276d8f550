using ICAL.Invoices.Export;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Defines a factory that creates SAP-related components.
	/// </summary>
	public interface ISAPComponentFactory
	{
		/// <summary>
		/// Gets the project context for this component fact.
		/// </summary>
		ProjectContext ProjectContext { get; set; }

		/// <summary>
		/// Creates an object that looks up company data.
		/// </summary>
		ICompanyDataLookup CreateCompanyDataLookup();

		/// <summary>
		/// Creates an object that looks up plant data.
		/// </summary>
		IPlantDataLookup CreatePlantDataLookup();

		/// <summary>
		/// Creates an object that looks up purchase orders.
		/// </summary>
		/// <param name="exporting">Whether the call is made during exporting.</param>
		IPurchaseOrderLookup CreatePurchaseOrderLookup(bool exporting);

		/// <summary>
		/// Creates an object that determines rule conversions for specific materials.
		/// </summary>
		/// <param name="isoCodeLookup">Object that returns the appropriate ISO codes.</param>
		IUOMConversionRulesSet CreateUOMConversionRuleSet(IISOCodeLookup isoCodeLookup);

		/// <summary>
		/// Creates an object that handles ERP functions.
		/// </summary>
		IERPUtils CreateERPUtils();

		/// <summary>
		/// Creates an object that determines whether a SAP value exists.
		/// </summary>
		/// <param name="category">The category of the target variable.</param>
		/// <param name="sapTable">The SAP table to be compared against.</param>
		/// <param name="sapField">The SAP field to be compared against.</param>
		IValueChecker CreateValueChecker(string category, string sapTable, string sapField);

		/// <summary>
		/// <para>Creates a single instance of a ProcessDoc exporter and caches it in the <see cref="ProjectContext"/> object for
		/// subsequent use.</para>
		/// </summary>
		DocumentExporter CreateProcessDirectorExporter();

		/// <summary>
		/// <para>Creates a single instance of the document exporter that links images to invoices and caches it in the <see cref="ProjectContext"/> object for
		/// subsequent use.</para>
		/// </summary>
		DocumentExporter CreateLinkImageToDoc();

		/// <summary>
		/// <para>Creates a single instance of a document exporter and caches it in the <see cref="ProjectContext"/> object for
		/// subsequent use.</para>
		/// </summary>
		DocumentExporter CreateSAPDocumentExporter();

		/// <summary>
		/// <para>Creates a single instance of a document archiver and caches it in the <see cref="ProjectContext"/> object for
		/// subsequent use.</para>
		/// </summary>
		DocumentExporter CreateSAPArchiver();
	}
}
