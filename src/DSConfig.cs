/*
 * Holds the settings and session state shared by the DocuSign calls: login name, password, chosen
 * account, envelope id, tokens and endpoints. The constructor first reads an optional XML file
 * beside the assembly to decide between the sandbox and production endpoint sets.
 */
using DocuSign.eSign.Client;
using static DocuSign.eSign.Client.Auth.OAuth;
using DocuSign.eSign.Model;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security;
using System.Xml.Serialization;

public class DSConfig
{
    public class Config
    {
        public bool IsSandbox { set; get; }
    };


    #region Properties
    public string Username { get; set; }

    private SecureString password = new SecureString();
    public string Password
    {
        // Each get turns the SecureString back into a new plain string through NetworkCredential.
        get { return new NetworkCredential(string.Empty, this.password).Password; }
        set 
        {
            // Clearing first makes a second set replace the old password instead of appending to
            // it.
            this.password.Clear();
            foreach (char c in value)
                this.password.AppendChar(c);
        }
    }
    public string IntegratorKey { get; set; }
    public string BaseUrl { get; set; }
    public ApiClient ApiClient { get; set; }
    /// <summary>
    /// Derived from LoginAcc, so it is null until a login or access token selects an account, and
    /// clearing LoginAcc clears it too.
    /// </summary>
    public string AccountId { get { return LoginAcc?.AccountId; } }
    public string EnvelopeId { get; set; }
    public string ReturnUrl { get; set; }
    public LoginAccount LoginAcc { get; set; }
    public string AccessCode { get; set; }
    public string AccessToken { get; set; }
    public OAuthToken Token { get; set; }
    public string ClientSecret { get; set; }

    public string LoginRedirectUrl { get { return "https://www.pdf-vendor.example/products/help/PdfApp/DocuSign"; } }
    public bool IsDemo = false;

    #endregion

    public DSConfig()
    {
        // Must run before the branch below, since IsDemo picks which endpoint set is used.
        Config conf = ReadConfigFile();
        if (conf != null)
        {
            IsDemo = conf.IsSandbox;
        }

        if (!IsDemo)
        {
            IntegratorKey = "YOUR_INTEGRATOR_KEY";
            ClientSecret = "YOUR_CLIENT_SECRET";
            BaseUrl = "https://www.docusign.net/restapi";
            ReturnUrl = "https://www.docusign.net";
        }
        else
        {
            IntegratorKey = "YOUR_DEMO_INTEGRATOR_KEY";
            ClientSecret = "YOUR_DEMO_CLIENT_SECRET";
            BaseUrl = "https://demo.docusign.net/restapi";
            ReturnUrl = "https://demo.docusign.net";
        }
    }

    private Config ReadConfigFile()
    {
        // If the file is absent or reading fails, this default with IsSandbox false is returned,
        // so production settings apply.
        Config conf = new Config();
        try
        {
            var loc = Assembly.GetExecutingAssembly().Location;
            var configFile = Path.Combine(Path.GetDirectoryName(loc), "dsapi.config.xml");
            if (File.Exists(configFile))
            {
                using (StreamReader sr = new StreamReader(configFile))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(Config));
                    conf = serializer.Deserialize(sr) as Config;
                }
            }
        }
        catch
        {
        }

        return conf;
    }
}
