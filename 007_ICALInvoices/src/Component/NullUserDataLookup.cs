/*
 * User data lookup that ignores the user name and always returns null.
 */
namespace ICAL.Invoices.Component
{
    using ICAL.Invoices.Data;

    public class NullUserDataLookup : IUserDataLookup
    {
        public UserData GetUserData(string userName)
        {
            return null;
        }
    }
}
