/*
 * Encodes text as Base64 of its UTF-8 bytes, e.g. "Hi" becomes "SGk=".
 */
using System;
using System.Text;

namespace LORVETRO
{
    public static class CommonMethods
    {
        public static string EncodeToBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
