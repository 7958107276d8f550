using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Defines methods required to retrieve client data.
	/// </summary>
	[Guid("DEC7512C-DCC9-4CA5-9E07-C7CD209B3EB5")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IClientData
	{
		/// <summary>
		/// Returns this client's internal identifier.
		/// </summary>
		int ClientID { get; }

		/// <summary>
		/// Returns the RTS profile associated with this client. This profile contains the RTS DLL information.
		/// </summary>
		int ProfileID { get; }

		/// <summary>
		/// Returns the export profile associated with this client. This profile is not currently used, as all the client
		/// basis destinations information in the export profile are also available in the client profile.
		/// </summary>
		int ExportProfileID { get; }

		/// <summary>
		/// <b>True</b> if the client always needs to verify documents that are extracted in the RTS,
		/// <b>false</b> if the invoice can be forwarded to the Touchless queue if no errors are detected during extraction.
		/// </summary>
		bool ForceVerify { get; }

		/// <summary>
		/// <b>True</b> if the client wants the operator to be able to bypass fields that have not been filled in or are improperly
		/// filled in during the verification process, <b>false</b> if the client wants all the fields to be filled in and error-free
		/// before a document can move to the next step in the process.
		/// </summary>
		bool BypassValidationEnabled { get; }

		/// <summary>
		/// MKViewClientGroup associated with this client - commonly the same value as ClientID.
		/// </summary>
		int ClientGroup { get; }

		/// <summary>
		/// The name of this client.
		/// </summary>
		string ClientName { get; }

		/// <summary>
		/// Clients Instructions profile ID.
		/// </summary>
		int InstructionsProfileID { get; }

		/// <summary>
		/// Client's vendor DLL partition ID.
		/// </summary>
		int VendorPartition { get; }

		/// <summary>
		/// Client's employee DLL Partition ID.
		/// </summary>
		int EmployeePartition { get; }

		/// <summary>
		/// Client's purchase order DLL Partition ID.
		/// </summary>
		int POPartition { get; }

		/// <summary>
		/// Client's tax DLL Partition ID.
		/// </summary>
		int TaxPartition { get; }
	}
}
