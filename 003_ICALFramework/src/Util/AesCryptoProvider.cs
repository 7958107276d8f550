/*
 * Encrypts and decrypts strings with AES using a fixed key and IV that are held as Base64 class
 * fields, and exchanges ciphertext as Base64 text. The public pair decodes those fields on every
 * call and passes the bytes to private overloads that stream the text through a CryptoStream.
 * Decrypt therefore reverses Encrypt only for text produced with the same key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace ICAL.Framework.Util
{
  public class AesCryptoProvider
  {
    private static string key = "<AES_KEY_BASE64>";
    private static string iv = "<AES_IV_BASE64>";

    public static string Encrypt(string data)
    {
      return Encrypt(data, Convert.FromBase64String(key), Convert.FromBase64String(iv));
    }

    public static string Decrypt(string encryptedData)
    {
      return Decrypt(encryptedData, Convert.FromBase64String(key), Convert.FromBase64String(iv));
    }
    #region private methods

    private static string Encrypt(string plainText, byte[] Key, byte[] IV)
    {
      using (var aesAlg = Aes.Create())
      {
        aesAlg.Key = Key;
        aesAlg.IV = IV;

        var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

        using (var memoryStream = new MemoryStream())
        {
          using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
          {
            using (var streamWriter = new StreamWriter(cryptoStream))
            {
              // The writer must be disposed before the buffer is read, because disposing it
              // flushes and closes the CryptoStream, which writes the final padded block.
              streamWriter.Write(plainText);
            }
            // MemoryStream.ToArray still returns the data after the stream has been closed by the
            // writer's disposal.
            return Convert.ToBase64String(memoryStream.ToArray());
          }
        }

      }
    }

    private static string Decrypt(string cipherText, byte[] Key, byte[] IV)
    {
      string plaintext = null;

      using (var aesAlg = Aes.Create())
      {
        aesAlg.Key = Key;
        aesAlg.IV = IV;

        var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
        // Input that is not valid Base64 throws FormatException here, before any decryption.
        using (var memoryStream = new MemoryStream(Convert.FromBase64String(cipherText)))
        {
          using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
          {
            using (var streamReader = new StreamReader(cryptoStream))
            {
              // ReadToEnd decodes the decrypted bytes as text, matching the StreamWriter used on
              // the encrypting side.
              plaintext = streamReader.ReadToEnd();
            }
          }
        }
      }

      return plaintext;
    }

    #endregion
  }
}
