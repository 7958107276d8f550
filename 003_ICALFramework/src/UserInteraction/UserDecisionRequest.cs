using System;
using System.Runtime.InteropServices;

namespace ICAL.Framework.UserInteraction
{
	/// <summary>
	/// Represents user decision request (a request made for the user to confirm some formating, disambiguate parsing, etc.).
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[ComDefaultInterface(typeof(IUserDecisionRequest))]
	[Guid("8FEBEBFA-25F5-411C-9280-06B763C06A77")]
	public class UserDecisionRequest : IUserDecisionRequest
	{
		/// <summary>
		/// Field name that is an object of the decision.
		/// </summary>
		public String FieldName { get; set; }

		/// <summary>
		/// Key (unique ID) of the decision request.
		/// </summary>
		public String Key { get; set; }

		/// <summary>
		/// Type of the decision.
		/// </summary>
		public DecisionType Type { get; set; }

		/// <summary>
		/// Text to display to the end-user component.
		/// </summary>
		public String MessageText { get; set; }
	}
}
