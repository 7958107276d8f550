using ICAL.Invoices.Data;

namespace ICAL.Invoices.Component
{
	/// <summary>
	/// Defines method to retrieve user data.
	/// </summary>
	public interface IUserDataLookup
	{
		/// <summary>
		/// Returns corresponding user data.
		/// </summary>
		/// <param name="userName">The id of the user to look up.</param>
		/// <returns><see cref="UserData" /> object containing the data corresponding to the user name.</returns>
		UserData GetUserData(string userName);
	}
}
