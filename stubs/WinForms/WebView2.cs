// Stand-in for the WebView2 WinForms control: a web view with no renderer that fetches pages with HttpClient hop by hop.
using System.Net;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2
    {
        private readonly WinForms.WebView2 owner;
        internal CoreWebView2(WinForms.WebView2 owner) => this.owner = owner;

        public string Source { get; internal set; } = "about:blank";

        public event EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs>? WebResourceResponseReceived;

        /// <summary>There is no script engine: every script yields the JSON "null".</summary>
        public Task<string> ExecuteScriptAsync(string script) => Task.FromResult("null");

        public void Navigate(string uri) => owner.StartNavigation(new Uri(uri));

        internal void RaiseResponseReceived(CoreWebView2WebResourceResponseReceivedEventArgs e) => WebResourceResponseReceived?.Invoke(owner, e);
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; internal set; } = string.Empty;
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
        public CoreWebView2WebResourceRequest Request { get; internal set; } = null!;
        public CoreWebView2WebResourceResponseView Response { get; internal set; } = null!;
    }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; internal set; } = string.Empty;
        public string Method { get; internal set; } = "GET";
    }

    public class CoreWebView2WebResourceResponseView
    {
        internal byte[] Content = [];
        public int StatusCode { get; internal set; }
        public Task<Stream> GetContentAsync() => Task.FromResult<Stream>(new MemoryStream(Content, false));
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private const int MaxHops = 20;
        private readonly HttpClient http = new(new HttpClientHandler { AllowAutoRedirect = false });
        private int navigation;

        public CoreWebView2? CoreWebView2 { get; private set; }

        /// <summary>The current address; setting it navigates there.</summary>
        public Uri? Source
        {
            get => CoreWebView2 == null ? null : new Uri(CoreWebView2.Source);
            set { if (value != null) StartNavigation(value); }
        }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;
        public event EventHandler<CoreWebView2InitializationCompletedEventArgs>? CoreWebView2InitializationCompleted;

        public Task EnsureCoreWebView2Async()
        {
            EnsureCore();
            return Task.CompletedTask;
        }

        public void NavigateToString(string html)
        {
            EnsureCore();
            int id = Interlocked.Increment(ref navigation);
            RunOnPump(() =>
            {
                if (!Stopped(id)) NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs { IsSuccess = true, HttpStatusCode = 200 });
            });
        }

        /// <summary>Stand-in only: raises WebMessageReceived as a page's script would (on the form's pump when it runs).</summary>
        public void RaiseWebMessage(string json) =>
            RunOnPump(() => WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json)));

        internal void StartNavigation(Uri uri)
        {
            EnsureCore();
            int id = Interlocked.Increment(ref navigation);
            RunOnPump(() => _ = NavigateAsync(uri, id));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) http.Dispose();
            base.Dispose(disposing);
        }

        private void EnsureCore()
        {
            if (CoreWebView2 != null) return;
            CoreWebView2 = new CoreWebView2(this);
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs { IsSuccess = true });
        }

        /// <summary>On the form's pump thread while the form is shown (awaits resume there), else on the thread pool.</summary>
        private void RunOnPump(Action action)
        {
            if (TopForm?.Post(action) != true) ThreadPool.QueueUserWorkItem(_ => action());
        }

        /// <summary>True when this view or its form was closed/disposed, or a newer navigation replaced this one.</summary>
        private bool Stopped(int id)
        {
            Form? form = TopForm;
            return IsDisposed || id != Volatile.Read(ref navigation) || (form != null && (form.IsDisposed || form.IsClosed));
        }

        private async Task NavigateAsync(Uri uri, int id)
        {
            for (int hop = 0; hop < MaxHops; hop++)
            {
                if (Stopped(id)) return;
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
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                {
                    Complete(false, 0);
                    return;
                }

                int status;
                byte[] content;
                Uri? location;
                try
                {
                    using HttpResponseMessage response = await http.GetAsync(uri);
                    status = (int)response.StatusCode;
                    content = await response.Content.ReadAsByteArrayAsync();
                    location = response.Headers.Location;
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ObjectDisposedException)
                {
                    if (!Stopped(id)) Complete(false, 0);
                    return;
                }
                if (Stopped(id)) return;

                CoreWebView2!.RaiseResponseReceived(new CoreWebView2WebResourceResponseReceivedEventArgs
                {
                    Request = new CoreWebView2WebResourceRequest { Uri = uri.AbsoluteUri, Method = "GET" },
                    Response = new CoreWebView2WebResourceResponseView { StatusCode = status, Content = content }
                });
                if (Stopped(id)) return;

                if (status is >= 300 and < 400 && location != null)
                {
                    uri = location.IsAbsoluteUri ? location : new Uri(uri, location);
                    continue;
                }
                CoreWebView2.Source = uri.AbsoluteUri;
                Complete(status is >= 200 and < 300, status);
                return;
            }
            Complete(false, 0);
        }

        private void Complete(bool success, int status) =>
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs { IsSuccess = success, HttpStatusCode = status });
    }
}
