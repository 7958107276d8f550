namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Marks a component that the SAP assembly created, so that ProjectContext keeps it instead of
	/// asking the SAP component factory again on every settings load.
	/// </summary>
	public interface ISAPComponent
	{
	}
}
