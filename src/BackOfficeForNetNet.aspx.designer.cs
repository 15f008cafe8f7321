public partial class BackOfficeforNetNet
{
    protected global::System.Web.UI.HtmlControls.HtmlForm frBackOffice;
    protected global::System.Web.UI.WebControls.HiddenField hidLink;
    protected global::System.Web.UI.WebControls.HiddenField hidBackOfficeEncode;
    protected global::System.Web.UI.WebControls.HiddenField hidMethod;
    protected global::System.Web.UI.WebControls.HiddenField hidUserId;
    protected global::System.Web.UI.WebControls.HiddenField hidSessionId;
    protected global::System.Web.UI.WebControls.HiddenField hidCallingApp;
    protected global::System.Web.UI.WebControls.HiddenField hidTargetApp;
    protected global::System.Web.UI.WebControls.HiddenField hidBackOffURL;
    protected global::System.Web.UI.WebControls.HiddenField hidQueryStr;
    protected global::System.Web.UI.WebControls.HiddenField hidAlaisid;
}
