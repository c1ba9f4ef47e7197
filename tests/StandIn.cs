using System;
using System.Diagnostics;
using System.IO;
using System.Net;

/// <summary>
/// Starts the stand-in for DocuSign's servers (stubs/docusign.py) on a free port and makes it the
/// web proxy of this process, so that the library's fixed DocuSign URLs reach it.
/// </summary>
public sealed class StandIn : IDisposable
{
    private readonly Process process;

    public StandIn()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "stubs", "docusign.py")))
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(dir, "stubs", "docusign.py") + "\" 0")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        string line = process.StandardOutput.ReadLine(); // listening on 127.0.0.1:PORT
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", int.Parse(line.Substring(line.LastIndexOf(':') + 1)));
    }

    /// <summary>
    /// One GET as a browser makes it, without following a redirect: the Location header of a
    /// redirect, else the page.
    /// </summary>
    public static string Get(string url)
    {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.AllowAutoRedirect = false;
        using (var response = request.GetResponse())
            return response.Headers["Location"] ?? new StreamReader(response.GetResponseStream()).ReadToEnd();
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}
