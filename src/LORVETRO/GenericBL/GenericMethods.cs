/*
 * Provides an AES text cipher and a one-character shift for encoding values. The query-string
 * helpers call the AES routine with the QueryStringKey setting, read once. Key and IV both come
 * from the key text, so a given text and key always give the same cipher text, and any caller with
 * that key can decrypt it.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace LORVETRO.GenericBL
{
    public static class GenericMethods
    {
        private static readonly string _queryStringKey = ConfigurationManager.AppSettings["QueryStringKey"];

        #region Query string cipher
        public static string EncryptQueryString(string text)
        {
            return AESEncodeDecode(text, 'E', _queryStringKey);
        }

        public static string DecryptQueryString(string text)
        {
            return AESEncodeDecode(text, 'D', _queryStringKey);
        }
        #endregion

        #region AESEncodeDecode
        // 'E' encrypts text into Base64 cipher text, 'D' turns such cipher text back into text; the AES key and IV are drawn from the key text.
        public static string AESEncodeDecode(string text, char mode, string key)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            using (MD5 md5 = MD5.Create())
            {
                // SHA-256 gives the 32 bytes of an AES-256 key and MD5 the 16-byte IV, whatever
                // the key text's length.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                if (mode == 'E')
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
                    }
                }
                // Any mode other than 'E' decrypts; text that is not Base64 throws
                // FormatException.
                byte[] cipher = Convert.FromBase64String(text);
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
        }
        #endregion

        #region EncodeToNextChar
        public static string EncodeToNextChar(string text)
        {
            StringBuilder encoded = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                encoded.Append((char)(c + 1));
            }
            return encoded.ToString();
        }
        #endregion
    }
}
