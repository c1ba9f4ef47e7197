using System;
using System.Net;

/// <summary>
/// The calling program's part: signs in through OAuth, then opens the sending, signing and console
/// views for a document. Usage: Example.exe DOCUMENT SUBJECT
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: Example.exe DOCUMENT SUBJECT");
            return 2;
        }
        var api = new DSAPI();
        api.SetLog("dsapi.log");

        // The browser opens the sign-in page and is sent back to the redirect URL with a code.
        var request = (HttpWebRequest)WebRequest.Create(api.GetLoginUrl2("https://localhost/callback", "example", true));
        request.AllowAutoRedirect = false;
        string redirect;
        using (var response = request.GetResponse())
            redirect = response.Headers["Location"];

        api.UseAccessCode(api.ParseQueryString(redirect, "code"));
        Console.WriteLine("account: " + api.GetLoginAccountId());

        api.SetReturnUrl("https://localhost/done");
        Console.WriteLine("sending view: " + Show(api, api.CreateEmbeddedSendingViewUrl(args[0], args[1])));
        Console.WriteLine("signing view: " + Show(api, api.CreateEmbeddedSigningViewUrl(args[0], args[1])));
        Console.WriteLine("console view: " + Show(api, api.CreateEmbeddedConsoleViewUrl()));
        return 0;
    }

    private static string Show(DSAPI api, string url)
    {
        return url != "" ? url : "failed: " + api.GetLastDSErrorText();
    }
}
