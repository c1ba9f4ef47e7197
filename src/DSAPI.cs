using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using DocuSign.eSign.Api;
using DocuSign.eSign.Client;
using DocuSign.eSign.Client.Auth;
using static DocuSign.eSign.Client.Auth.OAuth;
using DocuSign.eSign.Model;
using System.Web;
using System.Net;
using System.Security.Cryptography;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// This class implements DocuSign APIs used in the PDF client. 
/// </summary>
public class DSAPI
{
    private const int LogID = 2; // Log category

    public enum ErrorType
    {
        Ok, 
        DocuSignApiException, 
        DocuSignOtherException,
        InternalError
    }

    static private TraceSource Log = new TraceSource("DSApiLog");
    #region Properties

    public ErrorType LastErrorType { get; set; }
    public string LastDSErrorText { get; set; }
    public string LastDSErrorIdText { get; set; }
    public int LastDSErrorId { get; set; }
        
    private DSConfig DSConfig = new DSConfig();
    #endregion

    public DSAPI()
    {
        ClearError();
        DSConfig.ApiClient = new ApiClient(DSConfig.BaseUrl);
    }

    /// <summary>
    /// Sets trace file for DocuSign API
    /// </summary>
    /// <param name="logFile"> Path of trace file</param>
    public void SetLog(string logFile)
    {
        // Close and remove old listeners, so that an earlier log file is released
        foreach (TraceListener listener in Log.Listeners)
            listener.Close();
        Log.Listeners.Clear();

        if (!string.IsNullOrEmpty(logFile))
        {
            // The global Trace.AutoFlush does not govern TraceSource listeners, so writes to this
            // file may still be buffered until the listener is flushed.
            Trace.AutoFlush = true; 
            TextWriterTraceListener listener = new TextWriterTraceListener(logFile);
            listener.TraceOutputOptions = listener.TraceOutputOptions | TraceOptions.DateTime | TraceOptions.ThreadId;

            Log.Listeners.Add(listener);
            Log.Switch = new SourceSwitch("DSApiSwitch");
            Log.Switch.Level = SourceLevels.All;
        }
    }

    private void ClearError()
    {
        LastErrorType = ErrorType.Ok;
        LastDSErrorId = 0;
        LastDSErrorText = string.Empty;
        LastDSErrorIdText = string.Empty;
    }

    /// <summary>
    /// Returns 1 when an account was selected and 0 otherwise; details of a failure are in the
    /// last-error properties.
    /// </summary>
    public int Login()
    {
        ClearError();
        LegacyLogin();
        return DSConfig.LoginAcc != null ? 1 : 0;
    }

    public int Login(string user, string password)        
    {        
        ClearError();
        LegacyLogin(user, password);
        return DSConfig.LoginAcc != null ? 1 : 0;
    }

    /// <summary>
    /// Only forgets the selected account; tokens and headers already set stay in place.
    /// </summary>
    public int Logout()
    {
        ClearError();
        DSConfig.LoginAcc = null;
        return 1;
    }

    public int GetLastErrorType()
    {
        return (int)LastErrorType;
    }

    public int GetLastDSErrorId()
    {
        return LastDSErrorId;
    }

    public string GetLastDSErrorText()
    {
        return LastDSErrorText != null ? LastDSErrorText : string.Empty;
    }

    public string GetLastDSErrorIdText()
    {
        return LastDSErrorIdText != null ? LastDSErrorIdText : string.Empty;
    }

    public string GetLoginAccountId()
    {
        ClearError();
        Log.TraceEvent(TraceEventType.Verbose, LogID, "GetLoginAccountId inout");
        return DSConfig.AccountId != null ? DSConfig.AccountId : string.Empty;
    }

    /// <summary>
    /// Get redirect URL to original login at login DocuSign site. 
    /// </summary>
    /// <returns>URL value</returns>
    public string GetLoginRedirectUrl()
    {
        ClearError();
        return DSConfig.LoginRedirectUrl != null ? DSConfig.LoginRedirectUrl : string.Empty;
    }

    /// <summary>
    /// Get a base64 encoded string representing the refresh token.
    /// </summary>
    /// <returns>A base64 encoded string representing the refresh token. If there is no valid token, an empty string is returned</returns>
    public string GetRefreshToken()
    {
        ClearError();
        Log.TraceEvent(TraceEventType.Verbose, LogID, "GetRefreshToken inout");

        return DSConfig?.Token?.refresh_token ?? string.Empty;
    }

    /// <summary>
    /// Generates URL of login page, which redirects to URL with authorization code.
    /// </summary>
    /// <returns>Login URL</returns>
    public string GetLoginUrl(string redirectUrl, string state)
    {
        ClearError();
        Log.TraceEvent(TraceEventType.Verbose, LogID, "GetLoginUrl in");

        List<string> scopes = new List<string>() { OAuth.Scope_SIGNATURE };

        var url = DSConfig.ApiClient.GetAuthorizationUri(DSConfig.IntegratorKey, scopes, redirectUrl, OAuth.TOKEN, state);
        Log.TraceEvent(TraceEventType.Verbose, LogID, "GetLoginUrl out: " + url?.AbsoluteUri);

        return url?.AbsoluteUri ?? string.Empty;
    }

    public string GetLoginUrl2(string redirectURI, string state, bool forceLogin)
    {
        ClearError();
        // The sandbox flag read from the config file selects the demo or production authorization
        // server.
        string authserver = DSConfig.IsDemo ? "account-d.docusign.com" : "account.docusign.com";

        string url_with_login = @"https://{0}/oauth/auth?response_type=code&scope=all&client_id={1}&redirect_uri={2}";

        // make sure the last switch is checked for login !!!!!!!!!!!!
        if (forceLogin)
            url_with_login += "&prompt=login";

        if (state != null)
            url_with_login += "&state={3}";


        // The state placeholder is added only when state is not null, and String.Format ignores
        // unused arguments. No value is URL-encoded, so the redirect URI and state must already be
        // encoded by the caller.
        return String.Format(url_with_login, authserver, DSConfig.IntegratorKey, redirectURI, state);
    }

    /// <summary>
    /// Use an access token to setup the account info for further usage with the SDK
    /// </summary>
    /// <param name="accessToken">The access token</param>
    public void UseAccessToken(string accessToken)
    {
        ClearError();
        Log.TraceEvent(TraceEventType.Verbose, LogID, "UseAccessToken in");

        // The token is stored in the shared default configuration as well as in this instance's
        // ApiClient below.
        Configuration.Default.AccessToken = accessToken;

        var apiClient = DSConfig.ApiClient;
        var info = apiClient.GetUserInfo(accessToken);
        // With no user info or no accounts the method returns quietly, leaving LoginAcc unchanged
        // and no error recorded.
        if (info == null)
        {
            Log.TraceEvent(TraceEventType.Verbose, LogID, "UseAccessToken out");
            return;
        }
        if (info.Accounts == null || info.Accounts.Count == 0)
            return;

        OAuth.UserInfo.Account def_account = null;
        // The first account marked default wins; if none is marked, the first account in the list
        // is used. An empty list returned earlier, so def_account is never null past this loop.
        foreach (OAuth.UserInfo.Account account in info.Accounts)
        {
            if (string.Compare(account.IsDefault, "true", ignoreCase: true) == 0)
            {
                def_account = account;
                break;
            }

            if (def_account == null)
                def_account = account;
        }

        DSConfig.LoginAcc = new LoginAccount()
        {
            AccountId = def_account.AccountId,
            BaseUrl = def_account.BaseUri,
            Name = def_account.AccountName,
            Email = info.Email,
            UserName = info.Name,
            IsDefault = "true",
            UserId = info.Sub
        };

        // Later SDK calls go to the account's own base URI, not to the BaseUrl chosen at
        // construction, so this must run before any envelope call. SetBasePath would not change
        // the URL that the client calls, so a new ApiClient is made on that path.
        string domain = def_account.BaseUri + "/restapi";
        DSConfig.ApiClient = apiClient = new ApiClient(domain);

        // Set the DocuSign platform Authentication information
        apiClient.Configuration.AccessToken = accessToken;

        Log.TraceEvent(TraceEventType.Verbose, LogID, "UseAccessToken out");
    }

    public void UseAccessCode(string ac)
    {
        ClearError();
        Log.TraceEvent(TraceEventType.Verbose, LogID, "UseAccessCode in");

        DSConfig.AccessCode = ac;
        // The code is inserted into the form body without URL encoding, so a code with '&' or '='
        // would split the body.
        string tokenGrantAndCode = string.Format("grant_type=authorization_code&code={0}", ac);

        DSConfig.Token = GetToken(DSConfig.IntegratorKey, DSConfig.ClientSecret, DSConfig.IsDemo, tokenGrantAndCode, Configuration.Default);
        DSConfig.AccessToken = DSConfig.Token?.access_token;
        // setup the account using the access token
        UseAccessToken(DSConfig.AccessToken);

        Log.TraceEvent(TraceEventType.Verbose, LogID, "UseAccessCode out");
    }

    private OAuthToken GetToken(string clientId, string clientSecret, bool isSandbox, string tokenGrantAndCode, Configuration conf)
    {
        ClearError();
        Log.TraceEvent(TraceEventType.Verbose, LogID, "GetToken in");

        WebClient webClient = new WebClient();
        webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
        // HTTP Basic credentials are "clientId:clientSecret" in UTF-8, then Base64.
        string toEncode = clientId + ":" + clientSecret;	// concatenated key
        string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(toEncode));
        webClient.Headers.Add("Authorization", "Basic " + encoded);

        string authserver = isSandbox ? "account-d.docusign.com" : "account.docusign.com";
        string url = string.Format("https://{0}/oauth/token", authserver);
        // UploadString throws a WebException on a non-success status; UseRefreshToken catches it,
        // UseAccessCode lets it reach the caller.
        string response = webClient.UploadString(url, tokenGrantAndCode);

        // The Bearer header is added to the shared default configuration on every call, so each
        // refresh adds another token header there.
        OAuthToken token = JsonConvert.DeserializeObject<OAuthToken>(response);
        conf.AddDefaultHeader("Authorization", "Bearer " + token.access_token);

        Log.TraceEvent(TraceEventType.Verbose, LogID, "GetToken out");

        return token;
    }

    /// <summary>
    /// Use refresh token to get a new access token and setup com platform.
    /// </summary>
    /// <param name="refreshToken">Refresh token</param>
    public void UseRefreshToken(string refreshToken)
    {
        ClearError();
        Log.TraceEvent(TraceEventType.Verbose, LogID, "UseRefreshToken in");

        // The refresh token is placed in the form body unencoded, like the access code.
        string tokenGrantAndCode = string.Format("grant_type=refresh_token&refresh_token={0}", refreshToken);
        try
        {
            DSConfig.Token = GetToken(DSConfig.IntegratorKey, DSConfig.ClientSecret, DSConfig.IsDemo, tokenGrantAndCode, Configuration.Default);
            // Token is assigned before UseAccessToken, so a failure there still leaves the new
            // token available through GetRefreshToken.
            UseAccessToken(DSConfig.Token.access_token);
            Log.TraceEvent(TraceEventType.Verbose, LogID, "UseRefreshToken out");
        }
        catch (Exception ex)
        {
            Log.TraceEvent(TraceEventType.Error, LogID, ex?.Message ?? "no exception message");
            SetLastError(ex);
        }
    }
    private void SetLastError(Exception ex)
    {
        // There is no other simple way to extract JSON error details from the exception text.
        if (!string.IsNullOrEmpty(ex.Message))
        {
            int start = ex.Message.IndexOf('{');
            int end = ex.Message.LastIndexOf('}');
            if (start >= 0 && end > start)
            {
                // The extracted span is wrapped in brackets so JArray.Parse accepts it, and the
                // loop below treats every element as a JObject. Text with no braces, or with a
                // closing brace only before the first opening one, is skipped. A parse failure is
                // swallowed so the plain message is used instead.
                string json = "[" + ex.Message.Substring(start, end - start + 1) + "]";
                try
                {
                    var data = JArray.Parse(json);
                    foreach (JObject j in data)
                    {
                        foreach (var prop in j)
                        {
                            if (string.Compare(prop.Key, "message", ignoreCase: true) == 0)
                            {
                                LastDSErrorText = prop.Value.ToString();
                            }

                            if (string.Compare(prop.Key, "errorCode", ignoreCase: true) == 0)
                            {
                                LastDSErrorIdText = prop.Value.ToString();
                            }
                        }
                    }
                }
                catch
                { }
            }
        }

        // Falls back to the raw exception message when no "message" property was found, so callers
        // always get some text after a failure.
        if (string.IsNullOrEmpty(LastDSErrorText))
        {
            LastDSErrorText = ex.Message;
        }

        // ApiException supplies the HTTP status as the id; other exceptions report their HResult,
        // so the meaning of LastDSErrorId depends on LastErrorType.
        if (ex is ApiException)
        {
            LastErrorType = ErrorType.DocuSignApiException;
            LastDSErrorId = (ex as ApiException).ErrorCode;
        }
        else
        {
            LastErrorType = ErrorType.DocuSignOtherException;
            LastDSErrorId = ex.HResult;
        }
    }

    /// <summary>
    /// Protects text with DPAPI for the current Windows user, stored as Base64 of the UTF-16 bytes.
    /// Empty or null input gives "", any failure gives null.
    /// </summary>
    public string Encode(string text)
    {
        ClearError();
        try
        {
            if (string.IsNullOrEmpty(text))
                return "";
            else
                return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(text), null, DataProtectionScope.CurrentUser));
        }
        catch
        { }

        return null;
    }

    /// <summary>
    /// Reverses Encode; it only succeeds for the same Windows user. Empty input gives "", bad
    /// Base64 or data protected for another user gives null.
    /// </summary>
    public string Decode(string protectedText)
    {
        ClearError();
        try
        {
            if (string.IsNullOrEmpty(protectedText))
                return "";
            else
            {
                byte[] b = ProtectedData.Unprotect(Convert.FromBase64String(protectedText), null, DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(b);
            }
        }
        catch
        { }


        return null;
    }

    /// <summary>
    /// Get the value for parameter "param" from URL. 
    /// </summary>
    /// <param name="url">URL with parameters</param>
    /// <param name="param">Parameter name</param>
    /// <returns>Parameter value</returns>
    public string ParseQueryString(string url, string param)
    {
        ClearError();
        try
        {
            Uri uri = new Uri(url);
            var query = HttpUtility.ParseQueryString(uri.Query);
            // Returns null when the parameter is missing, but "" when the URL cannot be parsed.
            return query[param];
        }
        catch
        {
        }

        return "";
    }

    /// <summary>
    /// Request signing operation on the document with sending option to show embedded Send UI and returns URL
    /// </summary>
    /// <param name="docPath">Path to the document for signing</param>
    /// <param name="emailSubject">Signing email subject</param>
    /// <returns>URL for embedded signing UI</returns>
    public string CreateEmbeddedSendingViewUrl(string docPath, string emailSubject)
    {
        ClearError();
        Log.TraceEvent(TraceEventType.Verbose, LogID, "CreateEmbeddedSendingViewUrl in");

        try
        {
            var ret = CreateEmbeddedSendingView(docPath, emailSubject);
            Log.TraceEvent(TraceEventType.Verbose, LogID, "CreateEmbeddedSendingViewUrl out: " + ret);
            return ret;
        }
        catch (Exception e)
        {
            Log.TraceEvent(TraceEventType.Error, LogID, e?.Message ?? "no exception message");
            Log.TraceEvent(TraceEventType.Verbose, LogID, "CreateEmbeddedSendingViewUrl out: failed");
            SetLastError(e);
            return string.Empty;
        }
    }

    /// <summary>
    /// Request signing operation on the document with embedded signing UI and returns URL
    /// </summary>
    /// <param name="docPath">Path to the document for signing</param>
    /// <param name="emailSubject">Signing email subject</param>
    /// <returns>URL for embedded signing UI</returns>
    public string CreateEmbeddedSigningViewUrl(string docPath, string emailSubject)
    {
        ClearError();
        Log.TraceEvent(TraceEventType.Verbose, LogID, "CreateEmbeddedSigningViewUrl in");

        try
        {
            var ret = CreateEmbeddedSigningView(docPath, emailSubject);
            Log.TraceEvent(TraceEventType.Verbose, LogID, "CreateEmbeddedSigningViewUrl out: " + ret);
            return ret;
        }
        catch (Exception e)
        {
            Log.TraceEvent(TraceEventType.Error, LogID, e?.Message ?? "no exception message");
            Log.TraceEvent(TraceEventType.Verbose, LogID, "CreateEmbeddedSigningViewUrl out: failed");
            SetLastError(e);
        }
        return string.Empty;
    }

    /// <summary>
    /// Creates console for embedded signing in DocuSign
    /// </summary>
    /// <returns></returns>
    public string CreateEmbeddedConsoleViewUrl()
    {
        ClearError();
        Log.TraceEvent(TraceEventType.Verbose, LogID, "CreateEmbeddedConsoleViewUrl in");

        try
        {
            return CreateEmbeddedConsoleView();
        }
        catch (Exception e)
        {
            Log.TraceEvent(TraceEventType.Error, LogID, e?.Message ?? "no exception message");
            SetLastError(e);
            return string.Empty;
        }
        finally
        {
            Log.TraceEvent(TraceEventType.Verbose, LogID, "CreateEmbeddedConsoleViewUrl out");
        }
    }

    #region Private methods

    private void LegacyLogin()
    {
        LegacyLogin(DSConfig.Username, DSConfig.Password);
    }

    private void LegacyLogin(string userName, string password)
    {
        DSConfig.Username = userName;
        DSConfig.Password = password;
        // Cleared first so that Login reports 0 whenever authentication fails or no account
        // matches.
        DSConfig.LoginAcc = null;

        // Serialized so that a quote or backslash in the user name or password is escaped.
        string authHeader = JsonConvert.SerializeObject(new { Username = userName, Password = password, IntegratorKey = DSConfig.IntegratorKey });

        // The header is removed first so that repeated logins replace the old credentials instead
        // of adding a second value.
        if (DSConfig.ApiClient.Configuration.DefaultHeader.ContainsKey("X-DocuSign-Authentication"))
        {
            DSConfig.ApiClient.Configuration.DefaultHeader.Remove("X-DocuSign-Authentication");
        }
        DSConfig.ApiClient.Configuration.AddDefaultHeader("X-DocuSign-Authentication", authHeader);

        AuthenticationApi authApi = new AuthenticationApi(DSConfig.ApiClient.Configuration);

        LoginInformation loginInfo;
        try
        {
            loginInfo = authApi.Login();
        }
        catch (Exception ex)
        {
            SetLastError(ex);
            return;
        }

        // Here we quietly iterate all login accounts and try to get information about default. 
        foreach( var acc in loginInfo.LoginAccounts )
        {
            // Takes the first account while no account is selected yet (AccountId is derived from
            // LoginAcc, which was cleared above), and stops at the first account marked default.
            if (acc.IsDefault == "true" || DSConfig.AccountId == null)
            {
                string basePath = acc.BaseUrl.Split(new string[] { "/v2" }, StringSplitOptions.RemoveEmptyEntries)[0];
                DSConfig.ApiClient = new ApiClient(basePath);

                DSConfig.LoginAcc = acc;
                if (acc.IsDefault == "true")
                    break;
            }
        }
    }

    private EnvelopeSummary RequestSignatureOnDocumentForSend(string filePath, string emailSubject, string status = "created")
    {
        byte[] fileBytes = File.ReadAllBytes(filePath);
        EnvelopeDefinition envDef = new EnvelopeDefinition();
        envDef.EmailSubject = emailSubject;

        Document doc = new Document();
        doc.DocumentBase64 = Convert.ToBase64String(fileBytes);
        doc.Name = Path.GetFileName(filePath);
        // One document with a fixed id; the sender view adds recipients and tabs.
        doc.DocumentId = "1";

        // The order in the docs array determines the order in the env
        envDef.Documents = new List<Document>();
        envDef.Documents.Add(doc);

        envDef.Status = status;

        // create the envelope
        EnvelopeSummary envelopeSummary = new EnvelopesApi(DSConfig.ApiClient.Configuration).CreateEnvelope(DSConfig.AccountId, envDef);
        // The envelope id is remembered so that CreateEmbeddedConsoleView can open this envelope
        // later.
        DSConfig.EnvelopeId = envelopeSummary.EnvelopeId;

        return envelopeSummary;
    }

    private string CreateEmbeddedSendingView(string docPath, string emailSubject)
    {
        // Make a draft envelope for the embedded sending UI
        var envelopeSummary = RequestSignatureOnDocumentForSend(docPath, emailSubject, status: "created");
        ReturnUrlRequest viewRequest = new ReturnUrlRequest();

        viewRequest.ReturnUrl = DSConfig.ReturnUrl;

        var senderView = new EnvelopesApi(DSConfig.ApiClient.Configuration).CreateSenderView(DSConfig.AccountId, envelopeSummary.EnvelopeId, viewRequest);

        return senderView.Url;
    }

    private EnvelopeSummary RequestSignatureOnDocumentForSign(string filePath, LoginAccount login, string emailSubject, string status = "sent")
    {
        Log.TraceEvent(TraceEventType.Verbose, LogID, "RequestSignatureOnDocumentForSign in");

        // Read the file
        byte[] fileBytes = File.ReadAllBytes(filePath);
        EnvelopeDefinition envDef = new EnvelopeDefinition();
        Log.TraceEvent(TraceEventType.Verbose, LogID, " EnvelopeDefinition created");
        envDef.EmailSubject = emailSubject;

        // Add a document to the envelope
        Document doc = new Document();
        doc.DocumentBase64 = Convert.ToBase64String(fileBytes);
        doc.Name = Path.GetFileName(filePath);
        doc.DocumentId = "1";
        Log.TraceEvent(TraceEventType.Verbose, LogID, " Document created");

        // The order in the docs array determines the order in the env
        envDef.Documents = new List<Document>();
        envDef.Documents.Add(doc);
        Log.TraceEvent(TraceEventType.Verbose, LogID, " Document added");

        // Add a recipient to sign the document
        Signer signer = new Signer();
        // The signer places their own fields, since the envelope defines no tabs.
        signer.RecipientSuppliesTabs = "true";
        signer.Email = login.Email;
        signer.Name = login.UserName;
        signer.RecipientId = "1";
        // A UserId marks the signer as an embedded recipient. The same id, name, e-mail and
        // recipient id must be given in the view request, or the recipient view is refused.
        signer.UserId = login.UserId;
        signer.AutoNavigation = "true";
        Log.TraceEvent(TraceEventType.Verbose, LogID, " Signer created");

        // Add the recipient to the envelope object
        envDef.Recipients = new Recipients();
        envDef.Recipients.Signers = new List<Signer>();
        envDef.Recipients.Signers.Add(signer);
        Log.TraceEvent(TraceEventType.Verbose, LogID, " Signer added");

        // Request that the envelope be sent by setting |status| to "sent".
        envDef.Status = status;

        // Send the signature request
        EnvelopeSummary envelopeSummary = new EnvelopesApi(DSConfig.ApiClient.Configuration).CreateEnvelope(DSConfig.AccountId, envDef);
        Log.TraceEvent(TraceEventType.Verbose, LogID, " EnvelopeSummary created, id: " + envelopeSummary?.EnvelopeId);

        DSConfig.EnvelopeId = envelopeSummary.EnvelopeId;
        return envelopeSummary;
    }

    private string CreateEmbeddedSigningView(string docPath, string emailSubject)
    {
        // Make an envelope that is sent to the user for signing
        Log.TraceEvent(TraceEventType.Verbose, LogID, "CreateEmbeddedSigningView in");

        // Requires a prior successful login; LoginAcc is dereferenced without a null check, so
        // otherwise a NullReferenceException is caught by the public wrapper.
        var envelopeSummary = RequestSignatureOnDocumentForSign(docPath, DSConfig.LoginAcc, emailSubject, status: "sent");
        Log.TraceEvent(TraceEventType.Verbose, LogID, "EnvelopeSummary created");

        // Obtain the URL of the UI to embed:
        var envelopesApi = new EnvelopesApi(DSConfig.ApiClient.Configuration);
        Log.TraceEvent(TraceEventType.Verbose, LogID, "EnvelopesApi created");

        RecipientViewRequest viewOptions = new RecipientViewRequest()
        {
            ReturnUrl = DSConfig.ReturnUrl,
            AuthenticationMethod = "password",
            UserName = DSConfig.LoginAcc.UserName,
            Email = DSConfig.LoginAcc.Email,
            UserId = DSConfig.LoginAcc.UserId,
            RecipientId = "1"
        };
        Log.TraceEvent(TraceEventType.Verbose, LogID, "RecipientViewRequest created");

        var viewUrl = envelopesApi.CreateRecipientView(DSConfig.AccountId, envelopeSummary.EnvelopeId,
            viewOptions);
        Log.TraceEvent(TraceEventType.Verbose, LogID, "RecipientView created");

        Log.TraceEvent(TraceEventType.Verbose, LogID, "CreateEmbeddedSigningView out: " + viewUrl.Url);

        return viewUrl.Url;
    }

    private string CreateEmbeddedConsoleView()
    {
        var envelopesApi = new EnvelopesApi(DSConfig.ApiClient.Configuration);

        ConsoleViewRequest consoleViewRequest = new ConsoleViewRequest();
        // Uses the envelope created most recently by this instance; if none was created,
        // EnvelopeId is null.
        consoleViewRequest.EnvelopeId = DSConfig.EnvelopeId;
        consoleViewRequest.ReturnUrl = DSConfig.ReturnUrl;
        var consoleView = envelopesApi.CreateConsoleView(DSConfig.AccountId, consoleViewRequest);
        return consoleView.Url;
    }
    #endregion

    public void SetReturnUrl(string returnUrl)
    {
        ClearError();
        Log.TraceEvent(TraceEventType.Verbose, LogID, "SetReturnUrl(): {0}", returnUrl ?? "null");
        DSConfig.ReturnUrl = returnUrl;
    }
    

    public class account
    {
        public string account_id { get; set; }
        public string is_default { get; set; }
        public string account_name { get; set; }
        public string base_uri { get; set; }
    }

    public class OAuthUserInformation
    {
        public string sub { get; set; }
        public string name { get; set; }
        public string given_name { get; set; }
        public string family_name { get; set; }
        public string created { get; set; }
        public string desc { get; set; }
        public string email { get; set; }
        public List<account> accounts { get; set; }
    }
}
