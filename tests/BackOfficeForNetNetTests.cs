/*
 * Checks the back-office hand-off page end to end. Each test writes its link's row into
 * SSOConfiguration in MySQL, requests the page with link and sign-in values, reads the hidden
 * fields it renders and decodes them by the link's Encode number. Expected values come from the
 * site's own GenericBL helpers and settings, so tests and site must share one configuration.
 * Database rows and a client's session cookie are the only state carried between requests, so each
 * test writes the row it needs first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using LORVETRO.GenericBL;
using MySqlConnector;
using Xunit;

// Drives BackOfficeForNetNet.aspx over HTTP through the site that start.sh serves; the tests of one class run one after another.
public class BackOfficeForNetNetTests
{
    // Under Mono, System.Web's HttpUtility called outside a web host swaps the process's settings for an empty web configuration:
    // every setting the tests need is read here, before any test runs.
    static BackOfficeForNetNetTests() { }

    private static readonly string Site = Environment.GetEnvironmentVariable("BACKOFFICE_URL") ?? "http://127.0.0.1:8080/";
    /// <summary>
    /// Points at the Error.log LogWriter.Append fills, assuming the site runs from src, four
    /// directories above the test binaries.
    /// </summary>
    private static readonly string ErrorLogPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src", ConfigurationManager.AppSettings["LogFolder"], "Error.log"));
    /// <summary>
    /// Tests only compare this URL with rendered fields and never request it.
    /// </summary>
    private const string BackOffice = "http://127.0.0.1:8090/BackOffice/Login.aspx";
    private const string UserId = "1003", GroupId = "40", Token = "TOKEN123", Alias = "ALIAS1";
    /// <summary>
    /// The id the page should send, built by the same digest of user, group and token.
    /// </summary>
    private static readonly string SessionId = LORVETRO.iNetNet.CommonMethods.GetOCBackOfficeSessionId(UserId, GroupId, Token);
    /// <summary>
    /// The setting names a connection string, the same entry DatabaseFactory.CreateDatabase opens.
    /// </summary>
    private static readonly string ConnectionString = ConfigurationManager.ConnectionStrings[GenericConfigManager.WEBADMIN_CONN_STRING].ConnectionString;
    private static readonly string SignIn = Credentials(Token), SignInWithoutToken = Credentials(null);
    /// <summary>
    /// e.g. "Report=Payout" gives the name and the value; only the first two parts are read.
    /// </summary>
    private static readonly string[] Payout = ConfigManager.PAYOUT_REPORT.Split('=');
    private static readonly string DateFormat = ConfigManager.SSO_BACKOFFICE_DATE_FORMAT;

    // Encrypt=1 credentials as the trading site sends them: cipher text left unescaped, so its '+' arrives as a space.
    private static string Credentials(string token)
    {
        // Each value uses the site's QueryStringKey, so the page decrypts it only with the same
        // key; the leading '&' lets it follow "Link=n".
        string query = "&Encrypt=1&UserID=" + GenericMethods.EncryptQueryString(UserId) + "&GroupId=" + GenericMethods.EncryptQueryString(GroupId)
            + "&UserCode=" + GenericMethods.EncryptQueryString("TRADER1") + "&GroupCode=" + GenericMethods.EncryptQueryString("GROUPA")
            + "&AliasID=" + GenericMethods.EncryptQueryString(Alias);
        return token == null ? query : query + "&OCTokenID=" + GenericMethods.EncryptQueryString(token);
    }

    /// <summary>
    /// REPLACE overwrites a row that clashes on a unique key, so reruns and theory cases can
    /// rewrite one link; the two params become the CallingApp and TargetApp fields.
    /// </summary>
    private static void InsertLink(int link, int encode, int method, string mode, string url, string encryptionKey = null)
    {
        using (MySqlConnection connection = new MySqlConnection(ConnectionString))
        using (MySqlCommand command = new MySqlCommand("REPLACE INTO SSOConfiguration (Link, UID, SessionId, Param1, Param2, Encode, Method, URLParametersIn, SSOLink, EncryptionKey) "
            + "VALUES (@link, 'UID', 'SessionId', 'CallingApp=NetNet', 'TargetApp=BackOffice', @encode, @method, @mode, @url, @key)", connection))
        {
            command.Parameters.AddWithValue("@link", link);
            command.Parameters.AddWithValue("@encode", encode);
            command.Parameters.AddWithValue("@method", method);
            command.Parameters.AddWithValue("@mode", mode);
            command.Parameters.AddWithValue("@url", Uri.EscapeDataString(url));
            command.Parameters.AddWithValue("@key", encryptionKey);
            connection.Open();
            command.ExecuteNonQuery();
        }
    }

    private static HttpClient Browser(string userAgent = null)
    {
        // Each client's own cookie container keeps the site's session between its requests.
        HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Site) };
        if (userAgent != null)
            client.DefaultRequestHeaders.Add("User-Agent", userAgent);
        return client;
    }

    // The page's hidden fields by name (a later field of the same name wins), and its form's method under "method".
    private static Dictionary<string, string> Open(HttpClient client, string query)
    {
        string html = client.GetStringAsync("BackOfficeForNetNet.aspx?" + query).Result;
        Dictionary<string, string> fields = new Dictionary<string, string>();
        // Only inputs with type, id, name and value in that order match; a field without value
        // maps to "".
        foreach (Match input in Regex.Matches(html, "<input type=\"hidden\" id=\"[^\"]*\" name=\"([^\"]*)\"(?: value=\"([^\"]*)\")?"))
            fields[input.Groups[1].Value] = WebUtility.HtmlDecode(input.Groups[2].Value);
        // Empty when no form tag matches.
        fields["method"] = Regex.Match(html, "<form method=\"(\\w+)\"").Groups[1].Value;
        return fields;
    }

    private static string Base64(string text)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    }

    /// <summary>
    /// Reverses each Encode scheme: 2 Base64, 3 the query-string cipher, 5 the shift ("2114" back
    /// to "1003"), 6 AES under the link's key after unescaping; 0, 4 and others pass through.
    /// </summary>
    private static string Decode(int encode, string value, string linkKey)
    {
        switch (encode)
        {
            case 2: return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            case 3: return GenericMethods.DecryptQueryString(value);
            case 5: return new string(value.Select(c => (char)(c - 1)).ToArray());
            case 6: return GenericMethods.AESEncodeDecode(Uri.UnescapeDataString(value), 'D', linkKey);
            default: return value;
        }
    }

    [Fact]
    public void EncryptedSignInPostsBase64FieldsToTheLinksUrl()
    {
        InsertLink(101, 2, 2, "QueryString", BackOffice);

        Dictionary<string, string> page = Open(Browser(), "Link=101" + SignIn);

        Assert.Equal("POST", page["method"]);
        Assert.Equal(BackOffice, page["hidBackOffURL"]);
        Assert.Equal(Base64(UserId), page["UID"]);
        Assert.Equal(Base64(SessionId), page["SessionId"]);
        // Link stays plain, param values are encoded but not their names, and Product falls back
        // to NetNet.
        Assert.Equal("?UID=" + Base64(UserId) + "&SessionId=" + Base64(SessionId) + "&Link=101&CallingApp=" + Base64("NetNet")
            + "&TargetApp=" + Base64("BackOffice") + "&Product=NetNet", page["hidQueryStr"]);
    }

    [Theory]
    [InlineData("")]
    [InlineData("&Encrypt=2")]
    public void SignedInUserIsHandedOnFromTheSession(string encrypt)
    {
        InsertLink(101, 2, 2, "QueryString", BackOffice);
        HttpClient browser = Browser();
        // This first visit signs in and stores the user in this client's session.
        Open(browser, "Link=101" + SignIn);

        // Neither query carries credentials, so the UID can come only from the session.
        Assert.Equal(Base64(UserId), Open(browser, "Link=101" + encrypt)["UID"]);
    }

    [Theory]
    [InlineData(3, 2)]
    [InlineData(4, 1)]
    [InlineData(5, 2)]
    [InlineData(6, 2)]
    [InlineData(0, 2)]
    public void QueryStringModeEncodesEachField(int encode, int method)
    {
        const string linkKey = "LinkOwnKey";
        // The row holds the link's key encrypted under the SSO primary key; Encode 6 decodes with
        // the plain key, so the page must recover it.
        InsertLink(102, encode, method, "QueryString", BackOffice, GenericMethods.AESEncodeDecode(linkKey, 'E', "YOUR_SSO_PRIMARY_KEY"));

        Dictionary<string, string> page = Open(Browser(), "Link=102&Product=Web" + SignIn);

        Assert.Equal(method == 1 ? "GET" : "POST", page["method"]);
        Assert.Equal(UserId, Decode(encode, page["UID"], linkKey));
        // Encode 4 and 5 encode only the user field, leaving the other values plain.
        int valueEncode = encode == 4 || encode == 5 ? 0 : encode;
        Assert.Equal(SessionId, Decode(valueEncode, page["SessionId"], linkKey));
        Assert.Equal("NetNet", Decode(valueEncode, page["CallingApp"], linkKey));
        // Under Encode 4 the query string carries the OC token instead of the session id;
        // Product=Web replaces the default.
        Assert.Equal("?UID=" + page["UID"] + "&SessionId=" + (encode == 4 ? Token : page["SessionId"]) + "&Link=102&CallingApp=" + page["CallingApp"]
            + "&TargetApp=" + page["TargetApp"] + "&Product=Web", page["hidQueryStr"]);
    }

    [Theory]
    [InlineData(2, "")]
    [InlineData(0, "&Key=BackOfficeKey")]
    public void PayoutReportAddsThePayoutPair(int encode, string key)
    {
        InsertLink(3, encode, 2, "QueryString", BackOffice);

        Dictionary<string, string> page = Open(Browser(), "Link=3" + key + (key == "" ? SignIn : SignInWithoutToken));

        // The payout pair sits just before Product, Base64 under Encode 2 and plain under Encode
        // 0.
        Assert.EndsWith("&" + Payout[0] + "=" + (encode == 2 ? Base64(Payout[1]) : Payout[1]) + "&Product=NetNet", page["hidQueryStr"]);
        // A Key in the request becomes the session field as given, in place of the computed id.
        Assert.Equal(encode == 2 ? Base64(SessionId) : "BackOfficeKey", page["SessionId"]);
    }

    [Fact]
    public void DynamicUrlFillsTheUrlAndSplitsItsQueryString()
    {
        InsertLink(104, 2, 2, "DynamicURL", "http://127.0.0.1:8090/bo?u={userId}&s={sessionId}&p={product}&a={aliasId}");

        Dictionary<string, string> page = Open(Browser(), "Link=104" + SignIn);

        // The filled URL is split at '?': the base goes to hidBackOffURL, the rest, with '?', to
        // hidQueryStr.
        Assert.Equal("http://127.0.0.1:8090/bo", page["hidBackOffURL"]);
        Assert.Equal("?u=" + Base64(UserId) + "&s=" + Base64(SessionId) + "&p=NetNet&a=" + Base64(Alias), page["hidQueryStr"]);
        // In DynamicURL mode the CallingApp field carries the encoded alias.
        Assert.Equal(Base64(Alias), page["CallingApp"]);
    }

    [Fact]
    public void InlineUrlCarriesTheUserAndTheDate()
    {
        InsertLink(105, 2, 2, "Inline", "http://127.0.0.1:8090/bo?u={userId}&s={sessionId}&p={product}&d={date}");

        string url = Open(Browser(), "Link=105" + SignIn)["hidBackOffURL"];

        string prefix = "http://127.0.0.1:8090/bo?u=" + Base64(UserId) + "&s=" + Base64(SessionId) + "&p=NetNet&d=";
        Assert.StartsWith(prefix, url);
        // The date is Base64 text in SSO_BACKOFFICE_DATE_FORMAT; the one-minute window assumes the
        // site shares this machine's clock.
        DateTime date = DateTime.ParseExact(Decode(2, url.Substring(prefix.Length), null), DateFormat, CultureInfo.InvariantCulture);
        Assert.InRange(date, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Theory]
    [InlineData("Mozilla/5.0 (iPad; CPU OS 16_0 like Mac OS X)", "../Tablet/BackOfficeClientTablet.aspx")]
    [InlineData("Mozilla/5.0 (X11; Linux x86_64)", "BackOfficeClient.aspx")]
    public void TabletIsSentToTheTabletClient(string userAgent, string expected)
    {
        InsertLink(106, 2, 2, "QueryString", "BackOfficeClient.aspx");

        // An iPad agent gets the tablet client's path; a desktop agent keeps the stored relative
        // URL.
        Assert.Equal(expected, Open(Browser(userAgent), "Link=106" + SignIn)["hidBackOffURL"]);
    }

    [Theory]
    [InlineData(107)] // an AES link without its key
    [InlineData(999)] // no such link
    public async Task LinkWithoutItsSettingsOpensTheErrorPage(int link)
    {
        // Row 107 has Encode 6 and no key, while link 999 has no row at all.
        InsertLink(107, 6, 2, "QueryString", BackOffice);

        HttpResponseMessage response = await Browser().GetAsync("BackOfficeForNetNet.aspx?Link=" + link + SignIn);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // HttpClient follows the redirect, so only the final request's path shows the error page.
        Assert.Equal("/ApplicationError.aspx", response.RequestMessage.RequestUri.AbsolutePath);
    }

    [Fact]
    public void EncryptedQueryStringGivesBackThePairs()
    {
        MethodInfo getEncryptedQueryString = typeof(BackOfficeforNetNet).GetMethod("GetEncryptedQueryString", BindingFlags.NonPublic | BindingFlags.Instance);

        // The page is created without running its constructor or life cycle, so the call works
        // only while the method reads no page state.
        string encrypted = (string)getEncryptedQueryString.Invoke(FormatterServices.GetUninitializedObject(typeof(BackOfficeforNetNet)), new object[] { "UID=" + Base64(UserId) + "&Link=101&Product=Net Net" });

        Assert.StartsWith("enc=", encrypted);
        // Strips the four-character "enc=" marker before decrypting.
        var pairs = HttpUtility.ParseQueryString(GenericMethods.AESEncodeDecode(encrypted.Substring(4), 'D', "YOUR_QUERYSTRING_CRYPTO_KEY"));
        // Pairs must return in their original order, with the space in "Net Net" intact.
        Assert.Equal(new[] { "UID", "Link", "Product" }, pairs.AllKeys);
        Assert.Equal(new[] { Base64(UserId), "101", "Net Net" }, new[] { pairs["UID"], pairs["Link"], pairs["Product"] });
    }

    [Fact]
    public void HandOffWithoutUserIsLoggedAndGoesNowhere()
    {
        // Only lines written after this length are searched; a missing log counts as empty.
        long before = File.Exists(ErrorLogPath) ? new FileInfo(ErrorLogPath).Length : 0;

        Dictionary<string, string> page = Open(Browser(), "Link=101");

        Assert.Equal("", page["hidBackOffURL"]);
        using (FileStream log = File.OpenRead(ErrorLogPath))
        {
            log.Seek(before, SeekOrigin.Begin);
            // The full type name appears only when EXCEPTION_STACKTRACE_STATUS is "ON".
            Assert.Contains("BackOfficeforNetNet.aspx.cs | Page_Load | System.NullReferenceException", new StreamReader(log).ReadToEnd());
        }
    }
}
