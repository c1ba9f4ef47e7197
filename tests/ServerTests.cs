/*
 * Tests DSAPI against the StandIn process, which the class fixture starts once for all tests in
 * this class and stops afterwards. xUnit builds a new instance for each test. The constructor
 * resets the SDK's shared Configuration.Default and writes a small PDF under a unique temp name,
 * and Dispose deletes it. The tests cover each way to sign in: password, authorization code,
 * access token and refresh token. They then check the sending, signing and console view URLs and
 * the error state when a call fails.
 */
using System;
using System.IO;
using DocuSign.eSign.Client;
using Xunit;

public class ServerTests : IClassFixture<StandIn>, IDisposable
{
    /// <summary>
    /// The account id the server is expected to report as default for the first user.
    /// </summary>
    private const string DefaultAccount = "22222222-aaaa-4bbb-8ccc-000000000002";
    private readonly string document = Path.Combine(Path.GetTempPath(), "contract-" + Guid.NewGuid().ToString("N") + ".pdf");

    public ServerTests()
    {
        // The SDK keeps its headers and token in the static Configuration.Default: each test starts
        // as a new calling program would.
        Configuration.Default = new Configuration();
        // This file is uploaded by the view calls, and its file name must then appear on the pages
        // those views serve.
        File.WriteAllText(document, "%PDF-1.4 a test document");
    }

    public void Dispose()
    {
        File.Delete(document);
    }

    /// <summary>
    /// Authorization-code sign-in without prompt=login: Get returns the Location of the redirect,
    /// and the code read from it is exchanged for tokens.
    /// </summary>
    private static DSAPI SignInWithCode()
    {
        var api = new DSAPI();
        string redirect = StandIn.Get(api.GetLoginUrl2("https://app.example/cb", "s1", false));
        api.UseAccessCode(api.ParseQueryString(redirect, "code"));
        return api;
    }

    [Fact]
    public void LoginSelectsTheDefaultAccountAgainWithStoredCredentialsUntilLogout()
    {
        var api = new DSAPI();
        // Login returns 1 on success and 0 on failure.
        Assert.Equal(1, api.Login("alex@example.com", "alex-secret"));
        Assert.Equal(DefaultAccount, api.GetLoginAccountId());
        // With no arguments, Login reuses the credentials from the last call and must select the
        // same default account.
        Assert.Equal(1, api.Login());
        Assert.Equal(DefaultAccount, api.GetLoginAccountId());
        Assert.Equal(1, api.Logout());
        Assert.Equal("", api.GetLoginAccountId());
        // After Logout the account id is empty. A password with quotes and a backslash must reach
        // the server intact for this second user to sign in to a different account.
        Assert.Equal(1, api.Login("sam@example.com", "sam \"quoted\" \\ secret"));
        Assert.Equal("11111111-aaaa-4bbb-8ccc-000000000001", api.GetLoginAccountId());
    }

    [Fact]
    public void LoginWithAWrongPasswordGivesTheServersError()
    {
        var api = new DSAPI();
        Assert.Equal(0, api.Login("alex@example.com", "wrong"));
        Assert.Equal((int)DSAPI.ErrorType.DocuSignApiException, api.GetLastErrorType());
        Assert.Equal(401, api.GetLastDSErrorId());
        Assert.Equal("USER_AUTHENTICATION_FAILED", api.GetLastDSErrorIdText());
        Assert.Equal("One or both of Username and Password are invalid.", api.GetLastDSErrorText());
        Assert.Equal("", api.GetLoginAccountId());
    }

    [Fact]
    public void UseAccessCodeSelectsTheDefaultAccount()
    {
        var api = SignInWithCode();
        Assert.Equal(DefaultAccount, api.GetLoginAccountId());
        Assert.NotEqual("", api.GetRefreshToken());
    }

    [Fact]
    public void UseAccessTokenSelectsTheDefaultAccount()
    {
        var api = new DSAPI();
        string redirect = StandIn.Get(api.GetLoginUrl("https://app.example/cb", "s1"));
        // The token arrives in the URL fragment, so '#' is swapped for '?' to let ParseQueryString
        // read it as a query parameter.
        api.UseAccessToken(api.ParseQueryString(redirect.Replace('#', '?'), "access_token"));
        Assert.Equal(DefaultAccount, api.GetLoginAccountId());
    }

    [Fact]
    public void UseRefreshTokenGivesANewTokenOrSetsTheError()
    {
        var api = SignInWithCode();
        string first = api.GetRefreshToken();
        api.UseRefreshToken(first);
        Assert.Equal(DSAPI.ErrorType.Ok, api.LastErrorType);
        // Each refresh must hand back a new refresh token.
        Assert.NotEqual(first, api.GetRefreshToken());
        Assert.Equal(DefaultAccount, api.GetLoginAccountId());

        api.UseRefreshToken("not-a-refresh-token");
        // A rejected refresh token is recorded as DocuSignOtherException, not
        // DocuSignApiException, and its text carries the HTTP status 400.
        Assert.Equal((int)DSAPI.ErrorType.DocuSignOtherException, api.GetLastErrorType());
        Assert.Contains("400", api.GetLastDSErrorText());
    }

    [Fact]
    public void ViewsShowTheDocumentAndReturnUrl()
    {
        var api = new DSAPI();
        Assert.Equal(1, api.Login("alex@example.com", "alex-secret"));
        api.SetReturnUrl("https://app.example/done");
        // The three URLs are all created when the array is built, before the loop runs. Each
        // fetched page must show the document's file name and the return URL.
        foreach (string url in new[] {
            api.CreateEmbeddedSendingViewUrl(document, "Please sign"),
            api.CreateEmbeddedSigningViewUrl(document, "Please sign"),
            api.CreateEmbeddedConsoleViewUrl() })
        {
            Assert.Equal(DSAPI.ErrorType.Ok, api.LastErrorType);
            string page = StandIn.Get(url);
            Assert.Contains(Path.GetFileName(document), page);
            Assert.Contains("https://app.example/done", page);
        }
    }

    [Fact]
    public void ViewsAfterOAuthGoToTheAccountsBaseUri()
    {
        var api = SignInWithCode();
        api.SetReturnUrl("https://app.example/done");
        string page = StandIn.Get(api.CreateEmbeddedSigningViewUrl(document, "Please sign"));
        Assert.Contains(Path.GetFileName(document), page);
        api.UseRefreshToken(api.GetRefreshToken());
        // After OAuth, view requests go to the base URI the server reports for the account. After
        // a refresh, the console view must still point to that host.
        Assert.StartsWith("https://na4.docusign.net/", api.CreateEmbeddedConsoleViewUrl());
    }

    [Fact]
    public void ViewsWithoutALoginGiveNothingAndSetTheError()
    {
        var api = new DSAPI();
        // Without a sign-in, each view call returns an empty string and leaves an error recorded.
        Assert.Equal("", api.CreateEmbeddedSendingViewUrl(document, "Please sign"));
        Assert.NotEqual(DSAPI.ErrorType.Ok, api.LastErrorType);
        Assert.Equal("", api.CreateEmbeddedSigningViewUrl(document, "Please sign"));
        Assert.NotEqual(DSAPI.ErrorType.Ok, api.LastErrorType);
        Assert.Equal("", api.CreateEmbeddedConsoleViewUrl());
        Assert.NotEqual("", api.GetLastDSErrorText());
    }
}
