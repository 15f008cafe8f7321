using System;

namespace LORVETRO.TradingBL
{
    public static class NetNetSession
    {
        private const int SESSION_VALID = 0;
        private const int NO_USER_IN_SESSION = 1;
        private const int NO_OC_TOKEN = 2;
        private const int OTHER_USER_IN_SESSION = 3;

        // Whether the user's session is still valid (a user with an OC token where asked, and the one this session holds), and a code for why not.
        public static Tuple<bool, int> ValidateSession(User user, bool checkOCToken)
        {
            if (user == null || string.IsNullOrEmpty(user.UserId))
                return Tuple.Create(false, NO_USER_IN_SESSION);
            if (checkOCToken && string.IsNullOrEmpty(user.OCToken))
                return Tuple.Create(false, NO_OC_TOKEN);
            User sessionUser = SessionManager.GetLoggedinUser;
            if (sessionUser == null || sessionUser.UserId != user.UserId)
                return Tuple.Create(false, OTHER_USER_IN_SESSION);
            return Tuple.Create(true, SESSION_VALID);
        }
    }
}
