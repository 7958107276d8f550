using ICAL.Framework.Database;
using ICAL.Framework.Logger;
using ICAL.Invoices.Component;

namespace ICAL.Invoices.Connector
{
	/// <summary>
	/// Defines methods required to implement a MarkView employee importer.
	/// </summary>
	public interface IMarkViewEmployeeImport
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
		/// Executes the employee import.
		/// </summary>
		void UpdateEmployees();
	}
}
