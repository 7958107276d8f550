using System;
using System.Runtime.InteropServices;

namespace ICAL.Framework.UserInteraction
{
	/// <summary>
	/// Represents user decision response.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IUserDecisionResponse))]
	[Guid("C8B2840A-3DE9-43B5-A588-80249DE5782B")]
	public class UserDecisionResponse : IUserDecisionResponse
	{
		/// <summary>
		/// Key (unique ID) of the response.
		/// </summary>
		public String Key { get; set; }

		/// <summary>
		/// True if request was accepted. False if it was declined.
		/// </summary>
		public Boolean Accepted { get; set; }
	}
}
