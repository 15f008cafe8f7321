using System;

namespace LORVETRO.TradingBL
{
    public static class NetNetSession
    {
        private const int SESSION_VALID = 0;
        private const int NO_USER_IN_SESSION = 1;
        private const int NO_OC_TOKEN = 2;

        // Whether the user's session is still valid, and a code for why not.
        public static Tuple<bool, int> ValidateSession(User user, bool checkOCToken)
        {
            if (user == null || string.IsNullOrEmpty(user.UserId))
                return Tuple.Create(false, NO_USER_IN_SESSION);
            if (checkOCToken && string.IsNullOrEmpty(user.OCToken))
                return Tuple.Create(false, NO_OC_TOKEN);
            return Tuple.Create(true, SESSION_VALID);
        }
    }
}
