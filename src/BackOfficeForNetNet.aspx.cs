/*
 * Builds the single sign-on hand-off from this site to a back-office application chosen by the
 * Link query value. On the first request it works out the current user, loads the configuration
 * row for that Link, and fills hidden form fields and a target URL with the user id, a session id
 * and fixed name=value parameters. The user is either rebuilt from encrypted query-string values
 * (Encrypt=1) and stored in the session, or taken from the session as it stands. The configuration
 * row decides how values are encoded (Encode), whether the form uses GET or POST (Method), and
 * where values go (URLParametersIn): into a built query string, into placeholders of a URL
 * template, or into an inline URL. When a configuration switch is on, the built query string is
 * passed through GetEncryptedQueryString before it is stored. Errors are logged, and the fields
 * stay as far as they had been filled.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using LORVETRO.GenericBL;
using LORVETRO.TradingBL;
using System.Text;
using System.Collections.Specialized;
using LORVETRO;

using Microsoft.Practices.EnterpriseLibrary.Data;



public partial class BackOfficeforNetNet : LORVETRO.BasePage
{
    protected string _strBOFlag = "";
    protected string _strBOEHDetails = "";
    protected string _strBOURL = "";
    protected string _strUserID = "";
    protected string _strSessionID = "";
    protected string _strGroupID = "";
    protected string _strProductID = "";
    protected string strCSS = "";

    #region Page_Load
    /// <summary>
    /// Postbacks skip the whole body, so the hand-off fields are only computed on the first request
    /// to the page.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // The outer catch logs anything the two inner blocks do not handle, such as a non-numeric
        // Link or a user that is null, and the page then renders with whatever fields were already
        // set.
        try
        {

            if (!Page.IsPostBack)
            {
                // The tablet flag is read again after the configuration row is loaded, where it
                // can swap the target page for a tablet version.
                IsTabletRequest = Utility.IsTabletDevice();

                // Gets the style-sheet include text for this page and keeps it in a protected
                // field.
                strCSS = Utility.IncludeCSS("NetNet");

                // Convert.ToString on a missing query value gives an empty string, so a request
                // without Product falls back to the fixed default below.
                string product = Convert.ToString(Request.QueryString["Product"]);
                if (string.IsNullOrEmpty(product))
                    product = "NetNet";

                // qsEncrypt stays empty when Encrypt is absent, and that sends control to the
                // session branch further down.
                string qsEncrypt = "";
                if ((Request.QueryString["Encrypt"]) != null)
                {
                    qsEncrypt = Request.QueryString["Encrypt"].ToString();
                }
                User objuser = null;

                if (qsEncrypt == "2")
                {
                    string strUserID = string.Empty;
                    string strGroupID = string.Empty;
                    string strOCTokenID = string.Empty;
                    string strUserCode = string.Empty;
                    string strGroupCode = string.Empty;
                    string aliasId = string.Empty;

                    if ((Request.QueryString["UserID"]) != null)
                    {
                        strUserID = Request.QueryString["UserID"].ToString();
                    }
                    if ((Request.QueryString["GroupId"]) != null)
                    {
                        strGroupID = Request.QueryString["GroupId"].ToString().Trim();
                    }
                    if ((Request.QueryString["OCTokenID"]) != null)
                    {
                        strOCTokenID = Request.QueryString["OCTokenID"].ToString();
                    }
                    if ((Request.QueryString["UserCode"]) != null)
                    {
                        strUserCode = Request.QueryString["UserCode"].ToString();
                    }
                    if ((Request.QueryString["GroupCode"]) != null)
                    {
                        strGroupCode = Request.QueryString["GroupCode"].ToString();
                    }
                    if ((Request.QueryString["AliasID"]) != null)
                    {
                        aliasId = Request.QueryString["AliasID"].ToString();
                    }

                    strUserID = strUserID.Replace(" ", "+");
                    strUserCode = strUserCode.Replace(" ", "+");
                    strGroupID = strGroupID.Replace(" ", "+");
                    strGroupCode = strGroupCode.Replace(" ", "+");
                    strOCTokenID = strOCTokenID.Replace(" ", "+");
                    aliasId = aliasId.Replace(" ", "+");
                }

                // Encrypt=1 means the identity values arrive encrypted in the query string and
                // must be decrypted before a user object is built from them.
                if (qsEncrypt == "1")
                {
                    string strUserID = string.Empty;
                    string strGroupID = string.Empty;
                    string strOCTokenID = string.Empty;
                    string strUserCode = string.Empty;
                    string strGroupCode = string.Empty;
                    string aliasId = string.Empty;

                    // Each value is read only when present, so a missing parameter stays an empty
                    // string and is not decrypted below.
                    if ((Request.QueryString["UserID"]) != null)
                    {
                        strUserID = Request.QueryString["UserID"].ToString();
                    }
                    if ((Request.QueryString["GroupId"]) != null)
                    {
                        strGroupID = Request.QueryString["GroupId"].ToString().Trim();
                    }
                    if ((Request.QueryString["OCTokenID"]) != null)
                    {
                        strOCTokenID = Request.QueryString["OCTokenID"].ToString();
                    }
                    if ((Request.QueryString["UserCode"]) != null)
                    {
                        strUserCode = Request.QueryString["UserCode"].ToString();
                    }
                    if ((Request.QueryString["GroupCode"]) != null)
                    {
                        strGroupCode = Request.QueryString["GroupCode"].ToString();
                    }
                    if ((Request.QueryString["AliasID"]) != null)
                    {
                        aliasId = Request.QueryString["AliasID"].ToString();
                    }

                    // Query-string decoding turns a literal '+' into a space, so spaces are turned
                    // back into '+' before decryption; without this, an encrypted value containing
                    // '+' would arrive altered.
                    strUserID = strUserID.Replace(" ", "+");
                    strUserCode = strUserCode.Replace(" ", "+");
                    strGroupID = strGroupID.Replace(" ", "+");
                    strGroupCode = strGroupCode.Replace(" ", "+");
                    strOCTokenID = strOCTokenID.Replace(" ", "+");
                    aliasId = aliasId.Replace(" ", "+");

                    // Empty values are left empty rather than passed to the decrypt call.
                    if (strUserID != "")
                        strUserID = GenericMethods.DecryptQueryString(strUserID);

                    if (strUserCode != "")
                        strUserCode = GenericMethods.DecryptQueryString(strUserCode);

                    if (strGroupID != "")
                        strGroupID = GenericMethods.DecryptQueryString(strGroupID);

                    if (strGroupCode != "")
                        strGroupCode = GenericMethods.DecryptQueryString(strGroupCode);

                    if (strOCTokenID != "")
                        strOCTokenID = GenericMethods.DecryptQueryString(strOCTokenID);

                    if (aliasId != "")
                        aliasId = GenericMethods.DecryptQueryString(aliasId);

                    // Logs the decrypted ids before the user object is created.
                    LogWriter.WriteLog("BackOfficeForNetNet.aspx", "Page_Load ", "Befor Add Session sUserId: " + strUserID + " sGroupId :" + strGroupID + " sUserCode :" + strUserCode + " sGroupCode :" + strGroupCode);

                    // Builds the user from the decrypted values; AliasId is not a constructor
                    // argument, so it is assigned on the next lines.
                    objuser = new User(strUserID,
                                strGroupID,
                                strUserCode,
                                strGroupCode,
                                strOCTokenID,
                                "Net.NetHT",
                                false);
                    if (objuser != null)
                        objuser.AliasId = aliasId;
                    if (objuser == null)
                        LogWriter.WriteLog("BackOfficeForNetNet.aspx", "Page_Load ", "After Add Session ");

                    // Stores the new user under a fixed session key, so later requests that arrive
                    // without Encrypt=1 pick it up through the session branch.
                    SessionManager.AddSession("NetNetUser", objuser);

                    // Session validation only runs for users whose LoginThroughOdin flag is set;
                    // other users go straight on to the configuration lookup.
                    if (objuser.LoginThroughOdin && objuser != null)
                    {
                        bool isSessionExpired = false;

                        // ValidateSession returns a pair: Item1 true means the session is still
                        // valid, and Item2 is a code that is copied onto the user.
                        Tuple<bool, int> sessValidateRes = NetNetSession.ValidateSession(SessionManager.GetLoggedinUser, true);
                        isSessionExpired = !sessValidateRes.Item1;
                        objuser.SessionExpiryCode = sessValidateRes.Item2;

                        LogWriter.WriteLog("NetNetAlliedProduct.aspx", "Page_Load ", " IsSessionExpired " + isSessionExpired);

                        // An expired session hands the request to the expiry page with
                        // SessionExpired=1, and the rest of this method does not run.
                        if (isSessionExpired)
                        {
                            ErrorLog.WriteLog("NetNetAlliedProduct", "Page_Load", "Session Expires");
                            Server.Transfer("~/SessionExpire.aspx?SessionExpired=1");
                        }
                    }
                }
                else
                {
                    // Any Encrypt value other than "1", including none at all, reuses the user
                    // already held in the session.
                    objuser = SessionManager.GetLoggedinUser;
                }

                // These arrays and names are filled from the configuration row; Param1 and Param2
                // become name/value pairs split on '='.
                string[] sPayOutEncode = null;
                string[] sBackOfficeEncode = null;
                string _strBackOfficeConstants = null;
                string _strBackOfficeSessionConstants = null;
                string[] sQueryStrings = null;
                string _inlinestr = string.Empty;
                // The link field gets the fixed name Link; the other hidden fields are renamed
                // once the configuration row is known.
                hidLink.ID = "Link";
                // QueryString is the default parameter mode, used when the row leaves
                // URLParametersIn empty.
                string _URLParametersInType = "QueryString";

                ErrorLog.WriteLog("BackofficeNetNet.aspx", "Page_Load", "UserId, GroupId" + objuser.UserId + "," + objuser.GroupId + "alias:" + objuser.AliasId);

                // Each way of passing the user and back-office session ids is prepared up front:
                // Base64 here for Encode 2, query-string encryption for Encode 3, and
                // next-character encoding for Encode 5.
                string _sSESSION_USER_ID = CommonMethods.EncodeToBase64(objuser.UserId);
                string _sSESSION_BACKOFFICE_ID = CommonMethods.EncodeToBase64(LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken));

                string _sSESSION_USER_ID_ENCRYPT = GenericMethods.EncryptQueryString(objuser.UserId);
                string _sSESSION_BACKOFFICE_ID_ENCRYPT = GenericMethods.EncryptQueryString(LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken));

                string _sSESSION_USER_ID_APPNET = GenericMethods.EncodeToNextChar(objuser.UserId);

                // Link selects the configuration row. If it is missing, Convert.ToInt32(null)
                // gives 0 and row 0 is requested; a value such as "abc" throws a FormatException,
                // which the outer catch logs.
                int nLink = Convert.ToInt32(Request.QueryString["Link"]);
                hidLink.Value = nLink.ToString();
                DataSet ds = new DataSet();
                // Stays empty unless the row uses Encode 6, which is the only mode that reads and
                // decrypts a key.
                string encryptionKey = "";

                try
                {
                    ErrorLog.WriteLog("BackofficeNetNet.aspx", "Page_Load", " stp_GetSSOConfiguration" + nLink);
                    LogWriter.WriteLog("BackOfficeForNetNet.aspx", "Page_Load ", " SSO Configuration ");


                    // Opens the web-admin database and runs stp_GetSSOConfiguration with the link
                    // number as its only parameter value.
                    Database sDatabase = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
                    ds = sDatabase.ExecuteDataSet("stp_GetSSOConfiguration", nLink);

                    // Only the first row of the first table is used; when no row comes back, the
                    // request goes to the error page.
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        _strBackOfficeConstants = Convert.ToString(ds.Tables[0].Rows[0]["UID"]);
                        _strBackOfficeSessionConstants = Convert.ToString(ds.Tables[0].Rows[0]["SessionId"]);
                        // Param1 and Param2 are split on '=': "Name=Value" gives ["Name",
                        // "Value"], where [0] becomes a field or parameter name and [1] its value.
                        // A value such as "A=B=C" yields only "B" as the value.
                        sQueryStrings = Convert.ToString(ds.Tables[0].Rows[0]["Param1"]).Split(new char[] { '=' });
                        sBackOfficeEncode = Convert.ToString(ds.Tables[0].Rows[0]["Param2"]).Split(new char[] { '=' });
                        // The Encode text picks the encoding used later: "2", "3", "4", "5" and
                        // "6" each have a branch, and any other text sends values as plain text.
                        hidBackOfficeEncode.Value = Convert.ToString(ds.Tables[0].Rows[0]["Encode"]);
                        hidMethod.Value = Convert.ToString(ds.Tables[0].Rows[0]["Method"]);
                        _URLParametersInType = Convert.ToString(ds.Tables[0].Rows[0]["URLParametersIn"]);
                        ErrorLog.WriteLog("BackofficeNetNet.aspx", "Page_Load", " URLParametersIn :" + _URLParametersInType);
                        // The key is read only for Encode 6, and only when the result set has an
                        // EncryptionKey column.
                        if (ds.Tables[0].Columns.Contains("EncryptionKey") && hidBackOfficeEncode.Value == "6")
                        {
                            encryptionKey = Convert.ToString(ds.Tables[0].Rows[0]["EncryptionKey"]);

                            if (string.IsNullOrWhiteSpace(encryptionKey))
                            {
                                LogWriter.WriteLog("BackOfficeForNetNet.aspx", "Page_Load ", "AES encryption key is not configured for SSO Link " + nLink + " ");
                                // Redirect with false does not end the request, so the return is
                                // what stops Page_Load from going on without a key.
                                Response.Redirect("ApplicationError.aspx", false);
                                return;
                            }

                            //decrypt keys
                            encryptionKey = LORVETRO.GenericBL.GenericMethods.AESEncodeDecode(encryptionKey, 'D', "YOUR_SSO_PRIMARY_KEY");
                        }
                    }
                    else
                    {
                        // A missing configuration row also ends the method here, after queuing a
                        // redirect to the error page.
                        LogWriter.WriteLog("BackOfficeForNetNet.aspx", "Page_Load ", "SSO configuration is not found for SSO Link " + nLink + " ");
                        Response.Redirect("ApplicationError.aspx", false);
                        return;
                    }

                    // Renames the hidden fields to the parameter names from the configuration row,
                    // so the values placed in them below are keyed by those names.
                    hidUserId.ID = _strBackOfficeConstants;
                    hidSessionId.ID = _strBackOfficeSessionConstants;
                    hidCallingApp.ID = sQueryStrings[0];
                    hidTargetApp.ID = sBackOfficeEncode[0];
                    // Method "1" selects GET and every other value selects POST; hidMethod is then
                    // overwritten with the verb itself.
                    if (hidMethod.Value == "1")
                    {
                        frBackOffice.Method = "GET";
                        hidMethod.Value = "GET";
                    }
                    else
                    {
                        frBackOffice.Method = "POST";
                        hidMethod.Value = "POST";
                    }
                    // The stored link is URL-decoded, so "%7BuserId%7D" becomes "{userId}", which
                    // the template modes below can replace.
                    hidBackOffURL.Value = HttpUtility.UrlDecode(ds.Tables[0].Rows[0]["SSOLink"].ToString());
                    ErrorLog.WriteLog("BackofficeNetNet.aspx", "Page_Load", " hidBackOffURL.Value :" + hidBackOffURL.Value + "," + hidMethod.Value + "," + _URLParametersInType);
                    _inlinestr = hidBackOffURL.Value;

                    // Only an exact match of BackOfficeClient.aspx, after trimming, is swapped for
                    // the tablet page.
                    if (IsTabletRequest && hidBackOffURL.Value.Trim() == "BackOfficeClient.aspx")
                    {
                        hidBackOffURL.Value = "../Tablet/BackOfficeClientTablet.aspx";
                    }
                }
                catch (Exception ex)
                {
                    // A failure in this block is logged and does not stop the next block. If the
                    // row was never read, sQueryStrings is still null there, and that block's own
                    // catch logs the resulting exception.
                    LORVETRO.GenericBL.ErrorLog.WriteLog("SSOLink", "Page_Load", LORVETRO.GenericBL.GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                }

                try
                {
                    // Blank, including a DBNull read through Convert.ToString, is treated as
                    // QueryString. Any text other than QueryString or DynamicURL falls through to
                    // the inline-URL branch.
                    _URLParametersInType = _URLParametersInType != "" ? _URLParametersInType : "QueryString";
                    if (_URLParametersInType == "QueryString")
                    {
                        // Link 3 follows the same encodings as every other link but adds one more
                        // parameter taken from the PAYOUT_REPORT setting.
                        if (nLink != 3)
                        {
                            // Encode 2: user id, session id and both configured values are
                            // Base64-encoded, and the Link and Product values are sent as they
                            // are.
                            if (hidBackOfficeEncode.Value == "2")
                            {
                                hidUserId.Value = _sSESSION_USER_ID;
                                hidSessionId.Value = _sSESSION_BACKOFFICE_ID;
                                hidCallingApp.Value = CommonMethods.EncodeToBase64(sQueryStrings[1]);
                                hidTargetApp.Value = CommonMethods.EncodeToBase64(sBackOfficeEncode[1]);
                                // Query layout:
                                // ?UIDname=id&SessionIdName=sid&Link=n&Param1Name=value&Param2Name=value&Product=p.
                                // For example, Link 5 with a Param1 of "A=B" contributes
                                // "&Link=5&A=" followed by the Base64 of "B".
                                hidQueryStr.Value = "?" + _strBackOfficeConstants + "=" + _sSESSION_USER_ID + "&" + _strBackOfficeSessionConstants + "=" + _sSESSION_BACKOFFICE_ID + "&Link=" + nLink + "&" + sQueryStrings[0] + "=" + CommonMethods.EncodeToBase64(sQueryStrings[1]) + "&" + sBackOfficeEncode[0] + "=" + CommonMethods.EncodeToBase64(sBackOfficeEncode[1]) + "&Product=" + product;
                            }
                            else if (hidBackOfficeEncode.Value == "3")
                            {
                                // Encode 3 uses the same layout, with each value passed through
                                // EncryptQueryString.
                                hidUserId.Value = _sSESSION_USER_ID_ENCRYPT;
                                hidSessionId.Value = _sSESSION_BACKOFFICE_ID_ENCRYPT;
                                hidCallingApp.Value = GenericMethods.EncryptQueryString(sQueryStrings[1]);
                                hidTargetApp.Value = GenericMethods.EncryptQueryString(sBackOfficeEncode[1]);
                                hidQueryStr.Value = "?" + _strBackOfficeConstants + "=" + _sSESSION_USER_ID_ENCRYPT + "&" + _strBackOfficeSessionConstants + "=" + _sSESSION_BACKOFFICE_ID_ENCRYPT + "&Link=" + nLink + "&" + sQueryStrings[0] + "=" + GenericMethods.EncryptQueryString(sQueryStrings[1]) + "&" + sBackOfficeEncode[0] + "=" + GenericMethods.EncryptQueryString(sBackOfficeEncode[1]) + "&Product=" + product;
                            }
                            else if (hidBackOfficeEncode.Value == "4")
                            {
                                // In Encode 4 the hidden session field holds the computed
                                // back-office session id, while the query string carries the raw
                                // OCToken under the session parameter name.
                                hidUserId.Value = objuser.UserId;
                                hidSessionId.Value = LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken);
                                hidCallingApp.ID = sQueryStrings[0];
                                hidCallingApp.Value = sQueryStrings[1];
                                hidTargetApp.Value = sBackOfficeEncode[1];
                                hidQueryStr.Value = "?" + _strBackOfficeConstants + "=" + objuser.UserId + "&" + _strBackOfficeSessionConstants + "=" + objuser.OCToken + "&Link=" + nLink + "&" + sQueryStrings[0] + "=" + sQueryStrings[1] + "&" + sBackOfficeEncode[0] + "=" + sBackOfficeEncode[1] + "&Product=" + product;
                            }
                            else if (hidBackOfficeEncode.Value == "5")
                            {
                                // Encode 5 sends the next-character form of the user id, with the
                                // computed session id and the configured values unencoded.
                                hidUserId.Value = _sSESSION_USER_ID_APPNET;
                                hidSessionId.Value = LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken);
                                hidCallingApp.ID = sQueryStrings[0];
                                hidCallingApp.Value = sQueryStrings[1];
                                hidTargetApp.Value = sBackOfficeEncode[1];
                                hidQueryStr.Value = "?" + _strBackOfficeConstants + "=" + _sSESSION_USER_ID_APPNET + "&" + _strBackOfficeSessionConstants + "=" + LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken) + "&Link=" + nLink + "&" + sQueryStrings[0] + "=" + sQueryStrings[1] + "&" + sBackOfficeEncode[0] + "=" + sBackOfficeEncode[1] + "&Product=" + product;
                            }
                            else if (hidBackOfficeEncode.Value == "6")
                            {
                                // Encode 6 AES-encrypts each value with the key decrypted earlier
                                // and then escapes the result, so any '+', '/' or '=' in it is
                                // percent-encoded.
                                hidUserId.Value = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(objuser.UserId, 'E', encryptionKey));
                                hidSessionId.Value = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken), 'E', encryptionKey));
                                hidCallingApp.Value = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(sQueryStrings[1], 'E', encryptionKey));
                                hidTargetApp.Value = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(sBackOfficeEncode[1], 'E', encryptionKey));
                                // The query string reuses the already escaped hidden values.
                                // Unlike in the other modes, Product is escaped here as well.
                                hidQueryStr.Value = $"?{_strBackOfficeConstants}={hidUserId.Value}&{_strBackOfficeSessionConstants}={hidSessionId.Value}&Link={nLink}&{sQueryStrings[0]}={hidCallingApp.Value}&{sBackOfficeEncode[0]}={hidTargetApp.Value}&Product={Uri.EscapeDataString(product)}";
                            }
                            else
                            {
                                // Any other Encode value, including empty, sends the user id,
                                // session id and configured values in plain text.
                                hidUserId.Value = objuser.UserId;
                                hidSessionId.Value = LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken);
                                hidCallingApp.ID = sQueryStrings[0];
                                hidCallingApp.Value = sQueryStrings[1];
                                hidTargetApp.Value = sBackOfficeEncode[1];
                                hidQueryStr.Value = "?" + _strBackOfficeConstants + "=" + objuser.UserId + "&" + _strBackOfficeSessionConstants + "=" + LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken) + "&Link=" + nLink + "&" + sQueryStrings[0] + "=" + sQueryStrings[1] + "&" + sBackOfficeEncode[0] + "=" + sBackOfficeEncode[1] + "&Product=" + product;
                            }

                            LogWriter.WriteLog("BackOfficeForNetNet.aspx", "Page_Load ", "BackOfficeURLParametersIn QS Not IN " + nLink + " " + hidQueryStr.Value);
                            ErrorLog.WriteLog("BackOfficeForNetNet.aspx", "Page_Load ", "BackOfficeURLParametersIn QS Not IN " + nLink + " " + hidQueryStr.Value);
                        }
                        else if (nLink == 3)
                        {

                            // The PAYOUT_REPORT setting must hold a name=value pair for Link 3;
                            // when it is empty, sPayOutEncode stays null and building the query
                            // string throws, which the catch below logs.
                            if (LORVETRO.GenericBL.ConfigManager.PAYOUT_REPORT != "")
                            {
                                sPayOutEncode = LORVETRO.GenericBL.ConfigManager.PAYOUT_REPORT.Split(new char[] { '=' });
                            }

                            hidLink.Value = nLink.ToString();

                            if (hidBackOfficeEncode.Value == "2")
                            {
                                hidUserId.Value = _sSESSION_USER_ID;
                                hidSessionId.Value = _sSESSION_BACKOFFICE_ID;
                                hidCallingApp.Value = CommonMethods.EncodeToBase64(sQueryStrings[1]);
                                hidTargetApp.Value = CommonMethods.EncodeToBase64(sBackOfficeEncode[1]);
                                // Same layout as the other links, with the payout name=value pair
                                // added just before Product and encoded the same way as the other
                                // values.
                                hidQueryStr.Value = "?" + _strBackOfficeConstants + "=" + _sSESSION_USER_ID + "&" + _strBackOfficeSessionConstants + "=" + _sSESSION_BACKOFFICE_ID + "&Link=" + nLink + "&" + sQueryStrings[0] + "=" + CommonMethods.EncodeToBase64(sQueryStrings[1]) + "&" + sBackOfficeEncode[0] + "=" + CommonMethods.EncodeToBase64(sBackOfficeEncode[1]) + "&" + sPayOutEncode[0] + "=" + CommonMethods.EncodeToBase64(sPayOutEncode[1]) + "&Product=" + product;
                            }
                            else if (hidBackOfficeEncode.Value == "3")
                            {
                                hidUserId.Value = _sSESSION_USER_ID_ENCRYPT;
                                hidSessionId.Value = _sSESSION_BACKOFFICE_ID_ENCRYPT;
                                hidCallingApp.Value = GenericMethods.EncryptQueryString(sQueryStrings[1]);
                                hidTargetApp.Value = GenericMethods.EncryptQueryString(sBackOfficeEncode[1]);
                                hidQueryStr.Value = "?" + _strBackOfficeConstants + "=" + _sSESSION_USER_ID_ENCRYPT + "&" + _strBackOfficeSessionConstants + "=" + _sSESSION_BACKOFFICE_ID_ENCRYPT + "&Link=" + nLink + "&" + sQueryStrings[0] + "=" + GenericMethods.EncryptQueryString(sQueryStrings[1]) + "&" + sBackOfficeEncode[0] + "=" + GenericMethods.EncryptQueryString(sBackOfficeEncode[1]) + "&" + sPayOutEncode[0] + "=" + GenericMethods.EncryptQueryString(sPayOutEncode[1]) + "&Product=" + product;
                            }
                            else if (hidBackOfficeEncode.Value == "4")
                            {
                                hidUserId.Value = objuser.UserId;
                                hidSessionId.Value = LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken);
                                hidCallingApp.Value = sQueryStrings[1];
                                hidTargetApp.Value = sBackOfficeEncode[1];
                                // As with the other links, Encode 4 puts the raw OCToken in the
                                // query string while the hidden field holds the computed session
                                // id.
                                hidQueryStr.Value = "?" + _strBackOfficeConstants + "=" + objuser.UserId + "&" + _strBackOfficeSessionConstants + "=" + objuser.OCToken + "&Link=" + nLink + "&" + sQueryStrings[0] + "=" + sQueryStrings[1] + "&" + sBackOfficeEncode[0] + "=" + sBackOfficeEncode[1] + "&" + sPayOutEncode[0] + "=" + sPayOutEncode[1] + "&Product=" + product;
                            }
                            else if (hidBackOfficeEncode.Value == "5")
                            {
                                hidUserId.Value = _sSESSION_USER_ID_APPNET;
                                hidSessionId.Value = LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken);
                                hidCallingApp.Value = sQueryStrings[1];
                                hidTargetApp.Value = sBackOfficeEncode[1];
                                hidQueryStr.Value = "?" + _strBackOfficeConstants + "=" + _sSESSION_USER_ID_APPNET + "&" + _strBackOfficeSessionConstants + "=" + LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken) + "&Link=" + nLink + "&" + sQueryStrings[0] + "=" + sQueryStrings[1] + "&" + sBackOfficeEncode[0] + "=" + sBackOfficeEncode[1] + "&" + sPayOutEncode[0] + "=" + sPayOutEncode[1] + "&Product=" + product;
                            }
                            else if (hidBackOfficeEncode.Value == "6")
                            {
                                hidUserId.Value = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(objuser.UserId, 'E', encryptionKey));
                                hidSessionId.Value = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken), 'E', encryptionKey));
                                hidCallingApp.Value = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(sQueryStrings[1], 'E', encryptionKey));
                                hidTargetApp.Value = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(sBackOfficeEncode[1], 'E', encryptionKey));
                                // The payout value is AES-encrypted and escaped like the other
                                // values; the payout name is left as it is.
                                hidQueryStr.Value = $"?{_strBackOfficeConstants}={hidUserId.Value}&{_strBackOfficeSessionConstants}={hidSessionId.Value}&Link={nLink}&{sQueryStrings[0]}={hidCallingApp.Value}&{sBackOfficeEncode[0]}={hidTargetApp.Value}&{sPayOutEncode[0]}={Uri.EscapeDataString(GenericMethods.AESEncodeDecode(sPayOutEncode[1], 'E', encryptionKey))}&Product={Uri.EscapeDataString(product)}";
                            }
                            else
                            {
                                hidUserId.Value = objuser.UserId;

                                // Without an OCToken, the session id is taken from the incoming
                                // Key parameter. Request.QueryString lookups ignore case, so the
                                // check and the read find the same value.
                                if (!string.IsNullOrEmpty(objuser.OCToken))
                                {
                                    hidSessionId.Value = LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken);
                                }
                                else if ((Request.QueryString["Key"]) != null)
                                {
                                    hidSessionId.Value = Request.QueryString["key"].ToString();
                                }

                                hidCallingApp.Value = sQueryStrings[1];
                                hidTargetApp.Value = sBackOfficeEncode[1];

                                // An empty session id is logged, but the query string is still
                                // built with an empty value.
                                if (string.IsNullOrEmpty(hidSessionId.Value))
                                {
                                    ErrorLog.WriteLog("BackofficeforNetNet.aspx", "Session Id is Empty for", objuser.UserId);
                                }

                                hidQueryStr.Value = "?" + _strBackOfficeConstants + "=" + objuser.UserId + "&" + _strBackOfficeSessionConstants + "=" + hidSessionId.Value + "&Link=" + nLink + "&" + sQueryStrings[0] + "=" + sQueryStrings[1] + "&" + sBackOfficeEncode[0] + "=" + sBackOfficeEncode[1] + "&" + sPayOutEncode[0] + "=" + sPayOutEncode[1] + "&Product=" + product;
                            }
                            ErrorLog.WriteLog("BackofficeNetNet.aspx", "Page_Load", " BackOfficeURLParametersIn.Value" + nLink + " " + hidQueryStr.Value);
                            LogWriter.WriteLog("BackOfficeForNetNet.aspx", "Page_Load ", "BackOfficeURLParametersIn QS IN " + nLink + " " + hidQueryStr.Value);
                        }
                    }
                    else if (_URLParametersInType == "DynamicURL")
                    {
                        // DynamicURL fills placeholders in the SSOLink template. The plain user
                        // id, computed session id and alias are the starting values, which the
                        // Encode branches below replace.
                        string _UserId = objuser.UserId;
                        string sessionId = LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken);
                        string aliasId = objuser.AliasId;

                        // Only Encode 2 and 3 also encode the alias. Encode 4 and 5 change the
                        // user id only, and Encode 6 encrypts the user and session ids but leaves
                        // the alias plain.
                        if (hidBackOfficeEncode.Value == "2")
                        {
                            _UserId = _sSESSION_USER_ID;
                            sessionId = _sSESSION_BACKOFFICE_ID;
                            aliasId = CommonMethods.EncodeToBase64(objuser.AliasId);
                        }
                        else if (hidBackOfficeEncode.Value == "3")
                        {
                            _UserId = _sSESSION_USER_ID_ENCRYPT;
                            sessionId = _sSESSION_BACKOFFICE_ID_ENCRYPT;
                            aliasId = GenericMethods.EncryptQueryString(objuser.AliasId);
                        }
                        else if (hidBackOfficeEncode.Value == "4")
                        {
                            _UserId = objuser.UserId;
                        }
                        else if (hidBackOfficeEncode.Value == "5")
                        {
                            _UserId = _sSESSION_USER_ID_APPNET;
                        }
                        else if (hidBackOfficeEncode.Value == "6")
                        {
                            _UserId = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(objuser.UserId, 'E', encryptionKey));
                            sessionId = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken), 'E', encryptionKey));
                        }

                        // String.Replace is case-sensitive and leaves the template unchanged when
                        // a placeholder is absent. For example, "T.aspx?u={userId}&p={product}"
                        // with product P becomes "T.aspx?u=" followed by the id and "&p=P".
                        _inlinestr = _inlinestr.Replace("{userId}", _UserId);
                        _inlinestr = _inlinestr.Replace("{sessionId}", sessionId);
                        _inlinestr = _inlinestr.Replace("{product}", product);
                        _inlinestr = _inlinestr.Replace("{aliasId}", aliasId);

                        // The fields are renamed again for this mode: the alias field takes the
                        // Param1 name and the target field the Param2 name. The calling-app field
                        // gets no new value here.
                        hidUserId.ID = _strBackOfficeConstants;
                        hidSessionId.ID = _strBackOfficeSessionConstants;
                        hidTargetApp.ID = sBackOfficeEncode[0];
                        hidLink.ID = "Link";
                        hidAlaisid.ID = sQueryStrings[0];

                        hidUserId.Value = _UserId;
                        hidSessionId.Value = sessionId;
                        hidTargetApp.Value = sBackOfficeEncode[1];
                        hidLink.Value = nLink.ToString();
                        hidAlaisid.Value = aliasId;

                        // The filled template is split at its first '?': the part before it
                        // becomes the form target and the rest, '?' included, becomes the query
                        // string.
                        if (_inlinestr.IndexOf("?") != -1)
                        {
                            hidBackOffURL.Value = _inlinestr.Substring(0, _inlinestr.IndexOf("?"));
                            hidQueryStr.Value = _inlinestr.Substring(_inlinestr.IndexOf("?"));
                        }
                        else
                        {
                            // A template without '?' is used whole as the target, and hidQueryStr
                            // is not set in this branch.
                            hidBackOffURL.Value = _inlinestr;
                        }
                        ErrorLog.WriteLog("BackofficeNetNet.aspx", "Page_Load", " DynamicURL.Value" + nLink + " " + _inlinestr);
                        ErrorLog.WriteLog("BackofficeforNetNet.aspx", "Page_Load", "DynamicURL params: " + hidUserId.ID + ':' + hidUserId.Value + "," + hidSessionId.ID + ':' + hidSessionId.Value + "," + hidTargetApp.ID + ':' + hidTargetApp.Value + "," + hidLink.ID + ':' + hidLink.Value + ",," + hidAlaisid.ID + ':' + hidAlaisid.Value);
                    }
                    else
                    {
                        // The inline mode puts the values straight into the configured URL; here
                        // hidBackOffURL ends up holding the whole URL, query included.
                        string _time = string.Empty;
                        string _loginUserId = objuser.UserId;
                        string _sessionId = LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken);

                        if (hidBackOfficeEncode.Value == "2")
                        {
                            _loginUserId = _sSESSION_USER_ID;
                            _sessionId = _sSESSION_BACKOFFICE_ID;
                            // Only Encode 2 produces a time value, which is the current local time
                            // in the configured SSO date format, Base64-encoded.
                            _time = CommonMethods.EncodeToBase64(System.DateTime.Now.ToString(ConfigManager.SSO_BACKOFFICE_DATE_FORMAT));
                        }
                        else if (hidBackOfficeEncode.Value == "3")
                        {
                            _loginUserId = _sSESSION_USER_ID_ENCRYPT;
                            _sessionId = _sSESSION_BACKOFFICE_ID_ENCRYPT;
                        }
                        else if (hidBackOfficeEncode.Value == "4")
                        {
                            _loginUserId = objuser.UserId;
                        }
                        else if (hidBackOfficeEncode.Value == "5")
                        {
                            _loginUserId = _sSESSION_USER_ID_APPNET;
                        }
                        else if (hidBackOfficeEncode.Value == "6")
                        {
                            _loginUserId = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(objuser.UserId, 'E', encryptionKey));
                            _sessionId = Uri.EscapeDataString(GenericMethods.AESEncodeDecode(LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(objuser.UserId, objuser.GroupId, objuser.OCToken), 'E', encryptionKey));
                        }

                        _inlinestr = _inlinestr.Replace("{userId}", _loginUserId);
                        _inlinestr = _inlinestr.Replace("{sessionId}", _sessionId);
                        _inlinestr = _inlinestr.Replace("{product}", product);

                        // With any other Encode value, _time is empty, so a {date} placeholder is
                        // removed rather than filled.
                        if (_inlinestr.Contains("{date}"))
                        {
                            _inlinestr = _inlinestr.Replace("{date}", _time);
                        }

                        // This branch does not write hidQueryStr, so the two log lines print
                        // whatever value it already holds.
                        hidBackOffURL.Value = _inlinestr;
                        ErrorLog.WriteLog("BackofficeNetNet.aspx", "Page_Load", "inline" + nLink + " " + hidQueryStr.Value);
                        LogWriter.WriteLog("BackOfficeForNetNet.aspx", "Page_Load ", "inline: " + hidQueryStr.Value);
                    }
                    // Encrypted redirection runs only when the switch is ON and a query string has
                    // been built; the DynamicURL branch sets one only when its template contains
                    // '?'.
                    if (LORVETRO.GenericBL.ConfigManager.BACKOFFICE_REDIRECTION_ENCRYPTED == "ON" && !string.IsNullOrEmpty(hidQueryStr.Value))
                    {
                        string sQueryString1 = hidQueryStr.Value;
                        if (sQueryString1.IndexOf("?") != -1)
                        {
                            // The leading '?' is removed so that only name=value pairs are passed
                            // for encryption.
                            sQueryString1 = sQueryString1.Substring(sQueryString1.IndexOf("?") + 1);
                        }
                        sQueryString1 = GetEncryptedQueryString(sQueryString1);
                        // The first four characters of the encrypted result are kept as they are
                        // and the rest is URL-encoded. A result shorter than four characters, such
                        // as the empty string returned on failure, makes Substring throw, and the
                        // catch below leaves the plain query string in place.
                        string queryStringPrefix = sQueryString1.Substring(0, 4);
                        string sQueryString = sQueryString1.Substring(4);
                        hidQueryStr.Value = "?" + queryStringPrefix + HttpUtility.UrlEncode(sQueryString);
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the parameter-building block are logged here, and the hidden
                    // fields keep the values set before the failure.
                    LORVETRO.GenericBL.ErrorLog.WriteLog("BackOfficeforNetNet.aspx.cs", "Page_Load", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
                }
            }
        }
        catch (Exception ex)
        {
            LORVETRO.GenericBL.ErrorLog.WriteLog("BackOfficeforNetNet.aspx.cs", "Page_Load", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
    }
    #endregion
    #region GetEncryptedQueryStringPGkey
    /// <summary>
    /// Encrypts a query string given without its leading '?': each name=value pair goes into a
    /// NameValueCollection with its value URL-encoded, and the whole collection is encrypted with a
    /// fixed key. Returns an empty string when anything throws.
    /// </summary>
    private string GetEncryptedQueryString(string strNormalPGURL)
    {
        string strEncryptedGatewayQueryString = string.Empty;
        string[] sQueryString;
        NameValueCollection queryCollection;
        string[] querysubstring;

        try
        {
            // Splitting on '&' turns "uid=abc&Link=3&flag" into three pieces, and "flag" is then
            // dropped because it has no '='.
            sQueryString = strNormalPGURL.Split(new char[] { '&' });
            queryCollection = new NameValueCollection();

            for (int i = 0; i < sQueryString.Length; i++)
            {
                querysubstring = null;
                // Empty pieces, such as those left by "a=1&&b=2", and pieces without '=' are
                // skipped.
                if (sQueryString[i] != string.Empty && sQueryString[i].Contains("="))
                {
                    // Splitting with a limit of two keeps everything after the first '=' as the
                    // value, so "t=a=b" gives name "t" and value "a=b".
                    querysubstring = sQueryString[i].Split(new char[] { '=' }, 2);
                    // Values are URL-encoded with Encoding.Default before encryption. When a name
                    // repeats, NameValueCollection.Add adds the new value to the existing entry
                    // for that name instead of creating a second entry.
                    queryCollection.Add(querysubstring[0], HttpUtility.UrlEncode(querysubstring[1], System.Text.Encoding.Default));
                }
            }
            // The whole collection is encrypted in one call with a fixed key string.
            strEncryptedGatewayQueryString = CryptoQueryStringHandler.EncryptQueryStrings(queryCollection, "YOUR_QUERYSTRING_CRYPTO_KEY");
        }
        catch (Exception ex)
        {
            // The error is logged under a different method name, and the empty default is
            // returned, which the caller's Substring(0, 4) then rejects.
            LORVETRO.GenericBL.ErrorLog.WriteLog("BackOfficeforNetNet.aspx.cs", "GetEncryptedPGQueryString", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
        return strEncryptedGatewayQueryString;
    }
    #endregion
}
