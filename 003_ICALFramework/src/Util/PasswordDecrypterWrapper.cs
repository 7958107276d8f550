namespace ICAL.Framework.Util
{
    /// <summary>
    /// Forwards to the wrapped decrypter, which can be swapped at runtime via Decrypter; with none,
    /// the password is returned as given.
    /// </summary>
    public class PasswordDecrypterWrapper : IPasswordDecrypter
    {
        public IPasswordDecrypter Decrypter { get; set; }

        public string DecryptPassword(string password)
        {
            return Decrypter != null ? Decrypter.DecryptPassword(password) : password;
        }
    }
}
