using System;
using System.Security.Cryptography;
using System.Text;
using ICAL.Framework.Util;

namespace ICAL.Invoices.Util
{
	/// <summary>
	/// Encrypts passwords with an RSA public key and decrypts them with the private key, both given
	/// as RSA key XML. A key that can't be read makes the call throw, so DatabaseProvider falls back
	/// to the password as given.
	/// </summary>
	public class CedarCryptPasswordDecrypter : IPasswordDecrypter
	{
		private readonly string privateKey;
		private readonly string publicKey;

		public CedarCryptPasswordDecrypter(string privateKey, string publicKey)
		{
			this.privateKey = privateKey;
			this.publicKey = publicKey;
		}

		/// <summary>
		/// Decrypts a Base64 cipher text made by Encrypt.
		/// </summary>
		public string DecryptPassword(string password)
		{
			using (RSA rsa = RSA.Create())
			{
				rsa.FromXmlString(privateKey);
				return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(password), RSAEncryptionPadding.Pkcs1));
			}
		}

		/// <summary>
		/// Returns the text encrypted with the public key as Base64; fOAEP selects OAEP padding
		/// instead of PKCS#1 v1.5.
		/// </summary>
		public string Encrypt(string text, bool fOAEP)
		{
			using (RSA rsa = RSA.Create())
			{
				rsa.FromXmlString(publicKey);
				return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(text), fOAEP ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1));
			}
		}
	}
}
