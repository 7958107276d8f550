/*
 * Turns a stored password string into its decrypted form.
 */
namespace ICAL.Framework.Util
{
    public interface IPasswordDecrypter
    {
        string DecryptPassword(string password);
    }
}
