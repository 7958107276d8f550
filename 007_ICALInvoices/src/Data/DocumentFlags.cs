using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Health flags of a document that decide which verification steps it skips.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IDocumentFlags))]
	[Guid("B2E4C7A1-0F38-4D95-8E6B-4C1A9D7F3E28")]
	public class DocumentFlags : IDocumentFlags
	{
		public bool MIRA { get; set; }
		public bool Invalid { get; set; }
		public bool PONotReleased { get; set; }
		public bool NoVendor { get; set; }
		public bool NoPO { get; set; }
		public bool Credit { get; set; }
		public bool Service { get; set; }
		public bool FI { get; set; }
		public bool ThirdPartyFreight { get; set; }
		public bool NoLineItems { get; set; }
	}
}
