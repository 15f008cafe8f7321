/*
 * Carries the identifiers that NetNetSession.ValidateSession compares for a signed-in user.
 */
namespace LORVETRO.TradingBL
{
    // The signed-in trading user, kept in the session.
    public class User
    {
        public User(string userId, string groupId, string userCode, string groupCode, string ocToken, string application, bool loginThroughOdin)
        {
            UserId = userId;
            GroupId = groupId;
            OCToken = ocToken;
            LoginThroughOdin = loginThroughOdin;
        }

        public string UserId { get; private set; }
        public string GroupId { get; private set; }
        public string OCToken { get; private set; }
        /// <summary>
        /// AliasId and SessionExpiryCode stay settable after construction; the other properties
        /// only the constructor sets.
        /// </summary>
        public string AliasId { get; set; }
        public bool LoginThroughOdin { get; private set; }
        public int SessionExpiryCode { get; set; }
    }
}
