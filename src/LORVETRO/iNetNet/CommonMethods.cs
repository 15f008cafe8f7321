using System;
using System.Security.Cryptography;
using System.Text;

namespace LORVETRO.iNetNet
{
    public static class CommonMethods
    {
        #region GetOCBackOfficeSessionId
        // The back office's session id: a digest of the user, the group and the OC token, so the same sign-in gives the same id.
        public static string GetOCBackOfficeSessionId(string userId, string groupId, string ocToken)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(userId + "|" + groupId + "|" + ocToken));
                return BitConverter.ToString(hash, 0, 16).Replace("-", "");
            }
        }
        #endregion
    }
}
