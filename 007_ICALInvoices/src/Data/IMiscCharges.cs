using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// Provides miscellanous charges data.
	/// </summary>
	[Guid("36CD4230-7ECB-4349-A7CE-9F92F1F8673F")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IMiscCharges
	{
		/// <summary>
		/// <c>code</c> mapping field.
		/// </summary>
		string Code { get; set; }

		/// <summary>
		/// <c>amount</c> mapping field.
		/// </summary>
		float Amount { get; set; }

		/// <summary>
		/// <c>description</c> mapping field.
		/// </summary>
		string Description { get; set; }

		/// <summary>
		/// <para>Gets mapped client code items.</para>
		/// </summary>
		float[] GetItems();
	}
}
