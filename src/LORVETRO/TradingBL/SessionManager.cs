using System.Web;

namespace LORVETRO.TradingBL
{
    public static class SessionManager
    {
        // The session key that the sign-on pages keep the user under.
        private const string LoggedinUserKey = "NetNetUser";

        public static void AddSession(string key, object value)
        {
            HttpContext.Current.Session[key] = value;
        }

        // The user kept in this session; null when nobody is signed in.
        public static User GetLoggedinUser
        {
            get { return HttpContext.Current.Session[LoggedinUserKey] as User; }
        }
    }
}
