/*
 * Holds shared constants: the document class name for intercompany documents and two RSA key
 * strings in XML key-value form.
 */
namespace ICAL.Invoices.IPA
{
    public static class IPAConstants
    {
        public const string DocumentClassIntercompany = "Intercompany";
        public const string EncryptionKeyPublic = "<RSAKeyValue><Modulus>1BTi12ouqiSl+gfTsGuCDigHFpZfXeYWxJN8bEzHywAI8fcUHCHDz4Ql10l5Qxm2fGS9cAyjyXwL6KnX8h604WwfGWn0dEYdSHkR+0ePt4Q58zyAd5qT++6N5uEUJNACTONJJy3L58qK4FJRASlIHWwpwHZG25InUP6LlTBMAEE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        internal const string EncryptionKeyPrivate = "<RSAKeyValue>PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
    }
}
