/*
 * Encrypts a string into a Base64 token and decrypts such a token back. The two methods share only
 * the key from GetKey, so a token decrypts only while the appSetting holds the value it had when
 * the token was made.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CommonDLL
{
    /// <summary>
    /// Reversible encryption of the tokens handed to the front end: AES-256-CBC, the key being the
    /// SHA-256 of the "AngularEncryptionKey" appSetting; a fresh IV leads the cipher text, Base64.
    /// </summary>
    public static class Security
    {
        /// <summary>
        /// The key is rebuilt on every call rather than cached, so a changed appSetting takes
        /// effect at once.
        /// </summary>
        private static byte[] GetKey()
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["AngularEncryptionKey"]));
            }
        }

        public static string EncryptForAngular(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = GetKey();
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    // The IV goes in front of the cipher text, unencrypted, because
                    // DecryptForAngular reads it back from the first block.
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(data, 0, data.Length);
                    }
                    // The array is read only after the CryptoStream is disposed, because disposing
                    // writes the final padded block; MemoryStream.ToArray still works after the
                    // stream is closed.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string DecryptForAngular(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = GetKey();
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // The cipher text starts after the 16-byte IV. For example, 3 bytes of text
                    // pad to one 16-byte block, so the token holds 32 bytes and is 44 Base64
                    // characters long.
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
