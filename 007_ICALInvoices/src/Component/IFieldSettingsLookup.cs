using ICAL.Invoices.Data;
using System.Collections.Generic;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Provides field settings (plural) data.
	/// </summary>
	public interface IFieldSettingsLookup
	{
		/// <summary>
		/// <para>Returns all the field settings.</para>
		/// </summary>
		List<FieldSettings> GetAllFieldSettings();

		/// <summary>
		/// <para>Returns the corresponding field settings.</para>
		/// </summary>
		/// <param name="fieldName">The field name of the field settings to return.</param>
		/// <returns> A FieldSettings object containing the field settings information.</returns>
		FieldSettings GetFieldSettings(string fieldName);
	}
}
