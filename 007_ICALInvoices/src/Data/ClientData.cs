/*
 * A COM-visible record of plain get/set properties with no logic of its own, exposed to COM
 * clients through IClientData under a fixed GUID.
 */
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// A client's record of the CLIENT table: its profiles, partitions and verification flags.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IClientData))]
	[Guid("E8B6F0A3-4D17-4C2A-B5E9-3A7C1D9F2E46")]
	public class ClientData : IClientData
	{
		public int ClientID { get; set; }
		public int ProfileID { get; set; }
		public int ExportProfileID { get; set; }
		public bool ForceVerify { get; set; }
		public bool BypassValidationEnabled { get; set; }
		public int ClientGroup { get; set; }
		public string ClientName { get; set; }
		public int InstructionsProfileID { get; set; }
		/// <summary>
		/// The four partition numbers are plain integers with no range check here, and an
		/// unassigned one reads as 0.
		/// </summary>
		public int VendorPartition { get; set; }
		public int EmployeePartition { get; set; }
		public int POPartition { get; set; }
		public int TaxPartition { get; set; }
	}
}
