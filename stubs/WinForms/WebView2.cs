// Stand-in for the WebView2 WinForms control: a web view with no renderer that fetches pages with HttpClient hop by hop.
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms;

public class WebView2 : Control
{
    private readonly HttpClient http = new(new HttpClientHandler { AllowAutoRedirect = false });
    private int navigation;

    public CoreWebView2? CoreWebView2 { get; private set; }

    public Uri? Source
    {
        get => CoreWebView2 is { } core ? new Uri(core.Source) : null;
        set { if (value != null) StartNavigation(value); }
    }

    public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
    public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;
    public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;
    public event EventHandler<CoreWebView2InitializationCompletedEventArgs>? CoreWebView2InitializationCompleted;

    /// <summary>
    /// This completes at once and raises the initialization event synchronously. The real control
    /// starts a browser process first.
    /// </summary>
    public Task EnsureCoreWebView2Async()
    {
        if (CoreWebView2 != null) return Task.CompletedTask;
        CoreWebView2 = new CoreWebView2(this);
        CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs { IsSuccess = true });
        return Task.CompletedTask;
    }

    /// <summary>
    /// The html is ignored. This stub renders nothing and reports a successful navigation with
    /// status 200, where the real control loads the markup.
    /// </summary>
    public void NavigateToString(string html) => StartNavigation(null);

    // Stand-in only, for tests: raises WebMessageReceived as a page's script would.
    public void RaiseWebMessage(string json) =>
        BeginInvoke(() => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json)));

    internal void StartNavigation(Uri? uri)
    {
        EnsureCoreWebView2Async();
        int id = Interlocked.Increment(ref navigation);
        BeginInvoke(() => _ = NavigateAsync(uri, id));
    }

    protected override void Dispose(bool disposing)
    {
        http.Dispose();
        base.Dispose(disposing);
    }

    private bool Stopped(int id) =>
        IsDisposed || id != Volatile.Read(ref navigation) || TopForm is { } form && (form.IsDisposed || form.IsClosed);

    // Runs on the form's pump while the form is shown, so the awaits resume there too.
    private async Task NavigateAsync(Uri? uri, int id)
    {
        for (int hop = 0; hop < 20; hop++)
        {
            if (Stopped(id)) return;
            if (uri == null)
            {
                Complete(true, 200);
                return;
            }
            var starting = new CoreWebView2NavigationStartingEventArgs { Uri = uri.AbsoluteUri };
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel || Stopped(id)) return;
            if (uri.IsFile)
            {
                bool exists = File.Exists(uri.LocalPath);
                if (exists) CoreWebView2!.Source = uri.AbsoluteUri;
                Complete(exists, exists ? 200 : 404);
                return;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) break;

            var response = new CoreWebView2WebResourceResponseView();
            Uri? location;
            try
            {
                using HttpResponseMessage message = await http.GetAsync(uri);
                response.StatusCode = (int)message.StatusCode;
                response.Content = await message.Content.ReadAsByteArrayAsync();
                location = message.Headers.Location;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ObjectDisposedException)
            {
                if (!Stopped(id)) Complete(false, 0);
                return;
            }
            if (Stopped(id)) return;
            var request = new CoreWebView2WebResourceRequest { Uri = uri.AbsoluteUri };
            CoreWebView2!.RaiseResponseReceived(new CoreWebView2WebResourceResponseReceivedEventArgs { Request = request, Response = response });
            if (Stopped(id)) return;
            if (response.StatusCode is >= 300 and < 400 && location != null)
            {
                uri = new Uri(uri, location);
                continue;
            }
            CoreWebView2.Source = uri.AbsoluteUri;
            Complete(response.StatusCode is >= 200 and < 300, response.StatusCode);
            return;
        }
        Complete(false, 0);
    }

    private void Complete(bool success, int status) =>
        NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs { IsSuccess = success, HttpStatusCode = status });
}
