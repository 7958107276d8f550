using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ICAL.Invoices.Data
{
	/// <summary>
	/// The miscellaneous charges of one category found on an invoice: each amount, and their sum.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IMiscCharges))]
	[Guid("4F6A1B83-7D2C-4E09-B1A5-8C3E0D6F2A71")]
	public class MiscCharges : IMiscCharges
	{
		public MiscCharges()
		{
		}

		public MiscCharges(string code)
		{
			Code = code;
		}

		public string Code { get; set; }
		public float Amount { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// The single amounts in the order they were added.
		/// </summary>
		public List<float> Items { get; } = new List<float>();

		/// <summary>
		/// Adds one charge to the items and to the amount.
		/// </summary>
		public void Add(float amount)
		{
			Items.Add(amount);
			Amount += amount;
		}

		public float[] GetItems() => Items.ToArray();
	}
}
