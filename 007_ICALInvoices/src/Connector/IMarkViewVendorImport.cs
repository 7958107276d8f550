using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Invoices.Component;

namespace ICAL.Invoices.Connector
{
	/// <summary>
	/// Defines methods required to implement a MarkView vendor importer.
	/// </summary>
	public interface IMarkViewVendorImport
	{
		/// <summary>
		/// The ProjectSettingStore instance.
		/// </summary>
		ProjectSettingStore Settings { get; set; }

		/// <summary>
		/// The Logger instance.
		/// </summary>
		ILogger Logger { get; set; }

		/// <summary>
		/// The DatabaseConnectionFactory instance.
		/// </summary>
		DatabaseConnectionFactory DatabaseConnectionFactory { get; set; }

		/// <summary>
		/// Executes the vendor import.
		/// </summary>
		void UpdateVendors();
	}
}
