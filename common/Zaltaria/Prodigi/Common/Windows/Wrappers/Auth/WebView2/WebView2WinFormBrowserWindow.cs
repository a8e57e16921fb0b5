using System.Windows.Forms;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web;

namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Auth.WebView2;

/// <summary>
/// Sign-in window: a form holding a web view that opens the start address when the form is shown.
/// ResponseUri is the last address a navigation started at, so it holds the redirect that ended
/// the dialog.
/// </summary>
public sealed class WebView2WinFormBrowserWindow : Form
{
    private readonly Uri _startUri;

    public WebView2WinFormBrowserWindow(Uri startUri, WebViewConfiguration configuration)
    {
        _startUri = startUri;
        Configuration = configuration;
        Controls.Add(WebBrowser);
        WebBrowser.NavigationStarting += (_, e) => ResponseUri = e.Uri;
        Shown += (_, _) => WebBrowser.Source = _startUri;
    }

    public Microsoft.Web.WebView2.WinForms.WebView2 WebBrowser { get; } = new();

    public WebViewConfiguration Configuration { get; }

    public string ResponseUri { get; private set; } = string.Empty;
}
