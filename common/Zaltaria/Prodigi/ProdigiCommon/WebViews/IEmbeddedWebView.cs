using Microsoft.Web.WebView2.Core;

namespace Zaltaria.Prodigi.ProdigiCommon.WebViews;

/// <summary>
/// A web page shown inside a view; its events come on the UI thread.
/// </summary>
public interface IEmbeddedWebView : ICleanup
{
    event EventHandler<CoreWebView2NavigationCompletedEventArgs>? OnNavigationCompleted;

    event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? OnWebMessageReceived;
}
