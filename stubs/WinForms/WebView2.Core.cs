// Stand-in for the WebView2 core types (CoreWebView2 and the event args the WinForms control raises).
namespace Microsoft.Web.WebView2.Core;

public class CoreWebView2
{
    private readonly WinForms.WebView2 owner;
    internal CoreWebView2(WinForms.WebView2 owner) => this.owner = owner;

    public string Source { get; internal set; } = "about:blank";

    public event EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs>? WebResourceResponseReceived;

    // There is no script engine.
    public Task<string> ExecuteScriptAsync(string script) => Task.FromResult("null");

    public void Navigate(string uri) => owner.StartNavigation(new Uri(uri));

    internal void RaiseResponseReceived(CoreWebView2WebResourceResponseReceivedEventArgs e) => WebResourceResponseReceived?.Invoke(owner, e);
}

public class CoreWebView2NavigationStartingEventArgs : EventArgs
{
    public string Uri { get; internal set; }
    public bool Cancel { get; set; }
}

public class CoreWebView2NavigationCompletedEventArgs : EventArgs
{
    public bool IsSuccess { get; internal set; }
    public int HttpStatusCode { get; internal set; }
}

public class CoreWebView2WebMessageReceivedEventArgs(string webMessageAsJson) : EventArgs
{
    public string WebMessageAsJson { get; } = webMessageAsJson;
}

public class CoreWebView2InitializationCompletedEventArgs : EventArgs
{
    public bool IsSuccess { get; internal set; }
}

public class CoreWebView2WebResourceResponseReceivedEventArgs : EventArgs
{
    public CoreWebView2WebResourceRequest Request { get; internal set; }
    public CoreWebView2WebResourceResponseView Response { get; internal set; }
}

public class CoreWebView2WebResourceRequest
{
    public string Uri { get; internal set; }
    public string Method { get; internal set; } = "GET";
}

public class CoreWebView2WebResourceResponseView
{
    internal byte[] Content = [];
    public int StatusCode { get; internal set; }
    public Task<Stream> GetContentAsync() => Task.FromResult<Stream>(new MemoryStream(Content, false));
}
