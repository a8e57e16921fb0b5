namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Auth.WebView2;

public sealed class InitializeBrowserWindowEventArgs(WebView2WinFormBrowserWindow browserWindow) : EventArgs
{
    public WebView2WinFormBrowserWindow BrowserWindow { get; } = browserWindow;
}
