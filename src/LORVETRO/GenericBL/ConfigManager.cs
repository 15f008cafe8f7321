using System.Configuration;

namespace LORVETRO.GenericBL
{
    public static class GenericConfigManager
    {
        // The name of the connection string in Web.config.
        public static readonly string WEBADMIN_CONN_STRING = ConfigurationManager.AppSettings["WEBADMIN_CONN_STRING"];
        // "ON" writes an exception's stack trace into the error log.
        public static readonly string EXCEPTION_STACKTRACE_STATUS = ConfigurationManager.AppSettings["EXCEPTION_STACKTRACE_STATUS"];
    }

    public static class ConfigManager
    {
        // "name=value" added to the payout report's hand-off.
        public static readonly string PAYOUT_REPORT = ConfigurationManager.AppSettings["PAYOUT_REPORT"] ?? "";
        // "ON" or "OFF".
        public static readonly string BACKOFFICE_REDIRECTION_ENCRYPTED = ConfigurationManager.AppSettings["BACKOFFICE_REDIRECTION_ENCRYPTED"];
        public static readonly string SSO_BACKOFFICE_DATE_FORMAT = ConfigurationManager.AppSettings["SSO_BACKOFFICE_DATE_FORMAT"];
    }
}
