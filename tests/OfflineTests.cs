/*
 * Tests the parts of DSAPI that work without a server: the Encode/Decode round trip, reading one
 * parameter from a redirect URL, building the two sign-in URLs, error text for a missing document
 * and logging to a file. One test rewrites dsapi.config.xml beside the library's assembly to reach
 * the sandbox account server and restores it afterwards. Each test makes its own DSAPI.
 */
using System;
using System.IO;
using Xunit;

public class OfflineTests
{
    [Fact]
    public void EncodeThenDecodeGivesTheSecretBack()
    {
        var api = new DSAPI();
        string secret = api.Encode("pässword");
        Assert.False(string.IsNullOrEmpty(secret));
        Assert.NotEqual("pässword", secret);
        Assert.Equal("pässword", api.Decode(secret));
        // An empty secret encodes to an empty string, and a null secret decodes to an empty string
        // rather than throwing.
        Assert.Equal("", api.Encode(""));
        Assert.Equal("", api.Decode(null));
    }

    [Fact]
    public void ParseQueryStringReadsARedirectParameter()
    {
        var api = new DSAPI();
        Assert.Equal("abc", api.ParseQueryString("https://app.example/cb?code=abc&state=s1", "code"));
        // A parameter that is absent gives null, not an empty string.
        Assert.Null(api.ParseQueryString("https://app.example/cb?state=s1", "code"));
    }

    [Fact]
    public void LoginUrlsNameTheProductionAccountServerOrTheDemoOneInSandbox()
    {
        var api = new DSAPI();
        Assert.StartsWith("https://account.docusign.com/oauth/auth?response_type=token&", api.GetLoginUrl("https://app.example/cb", "s1"));
        string url = api.GetLoginUrl2("https://app.example/cb", "s1", true);
        Assert.StartsWith("https://account.docusign.com/oauth/auth?response_type=code&", url);
        // When the third argument is true, prompt=login goes just before the state, which stays
        // last; with false and a null state, no prompt is added.
        Assert.EndsWith("&prompt=login&state=s1", url);
        Assert.DoesNotContain("prompt=login", api.GetLoginUrl2("https://app.example/cb", null, false));

        string config = Path.Combine(Path.GetDirectoryName(typeof(DSAPI).Assembly.Location), "dsapi.config.xml");
        string original = File.ReadAllText(config);
        try
        {
            // A DSAPI made after this write is expected to see the sandbox setting. The finally
            // block puts the old text back so the other tests see the normal configuration.
            File.WriteAllText(config, "<Config><IsSandbox>true</IsSandbox></Config>");
            var sandbox = new DSAPI();
            Assert.StartsWith("https://account-d.docusign.com/oauth/auth?", sandbox.GetLoginUrl("https://app.example/cb", "s1"));
            Assert.StartsWith("https://account-d.docusign.com/oauth/auth?", sandbox.GetLoginUrl2("https://app.example/cb", "s1", false));
        }
        finally
        {
            File.WriteAllText(config, original);
        }
    }

    [Fact]
    public void LoginRedirectUrlIsGiven()
    {
        Assert.StartsWith("https://", new DSAPI().GetLoginRedirectUrl());
    }

    [Fact]
    public void AnErrorTextWithAClosingBraceFirstIsGivenAsItIs()
    {
        var api = new DSAPI();
        // The path has a closing brace before an opening one, and the file does not exist. The
        // call returns an empty URL, and the recorded error text must contain the path exactly,
        // braces included.
        string missing = Path.Combine(Path.GetTempPath(), "a}b{c.pdf");
        Assert.Equal("", api.CreateEmbeddedSendingViewUrl(missing, "Please sign"));
        Assert.Equal((int)DSAPI.ErrorType.DocuSignOtherException, api.GetLastErrorType());
        Assert.Contains(missing, api.GetLastDSErrorText());
    }

    [Fact]
    public void SetLogWritesTheFollowingCallsToTheFile()
    {
        var api = new DSAPI();
        string log = Path.GetTempFileName();
        api.SetLog(log);
        // This is called with no sign-in, yet it must still be written to the log.
        api.GetLoginAccountId();
        api.SetReturnUrl("https://app.example/done");
        string text;
        // The log file is still open for writing in api, so it is read with FileShare.ReadWrite;
        // SetLog(null) is called only after the text has been read.
        using (var s = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            text = new StreamReader(s).ReadToEnd();
        api.SetLog(null);
        Assert.Contains("GetLoginAccountId inout", text);
        Assert.Contains("SetReturnUrl(): https://app.example/done", text);
    }
}
