using System.Collections.Specialized;
using System.Text;

namespace LORVETRO.GenericBL
{
    public static class CryptoQueryStringHandler
    {
        #region EncryptQueryStrings
        // The pairs joined as a query string and encrypted with the key, behind the marker "enc=".
        public static string EncryptQueryStrings(NameValueCollection queryStrings, string key)
        {
            StringBuilder query = new StringBuilder();
            foreach (string name in queryStrings)
            {
                if (query.Length > 0)
                    query.Append('&');
                query.Append(name).Append('=').Append(queryStrings[name]);
            }
            return "enc=" + GenericMethods.AESEncodeDecode(query.ToString(), 'E', key);
        }
        #endregion
    }
}
