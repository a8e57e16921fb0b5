/*
 * Runs an OAuth authorization-code sign-in, or an account activation or registration page, inside
 * a modal WebView2 window and turns the redirect into an access token. AuthorizeSync and
 * ActivateAccount each build a localized browser window, show it modally, and map its dialog
 * result to failure, cancellation or a parsed response. ReadAuthorizationResponse then exchanges
 * the returned code for a token. Browser event handlers share the browserWindow field: the
 * navigation handler closes the window with OK once the redirect URI is reached, while the
 * resource-response checks set Error and close it with Abort. The field is disposed and cleared
 * after each flow, so the handlers null-check it before use.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Zaltaria.Prodigi.Common.Windows.Wrappers.Auth.WebView2;
using Zaltaria.Prodigi.Launcher.Models.LMS;
using Zaltaria.Prodigi.Launcher.Models.LMS.Enum;
using Zaltaria.Prodigi.ProdigiCommon.Constants;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Enum;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tenduke.Client.Authorization;
using Tenduke.Client.Config;
using Tenduke.Client.Util;

public sealed class AuthorizationFlow : Authorization<IAuthorizationCodeGrantConfig, NetworkAuthorizationArgs>
{
    /// <summary>
    /// Compared against the two-letter ISO name of the current UI culture in LocalizeUri; a culture
    /// outside this list falls back to the fourth entry.
    /// </summary>
    private static readonly string[] SupportedLanguages = new string[]
    {
        StringLookup.Get(-955575629),
        StringLookup.Get(-955575624),
        StringLookup.Get(-955575679),
        StringLookup.Get(-955575658),
        StringLookup.Get(-955575649),
        StringLookup.Get(-955575580),
        StringLookup.Get(-955575571),
        StringLookup.Get(-955575566),
        StringLookup.Get(-955575557),
        StringLookup.Get(-955575616),
        StringLookup.Get(-955575607),
        StringLookup.Get(-955575586),
        StringLookup.Get(-955577049)
    };

    /// <summary>
    /// Set only by ActivateAccount; while it is null, OnNavigationStarting never appends the email.
    /// </summary>
    private ActivationInfo activationInfo;
    /// <summary>
    /// Set only by ActivateAccount, so during AuthorizeSync it stays null unless an earlier
    /// activation set it, and the resource handler then skips its re-navigation.
    /// </summary>
    private Uri authorizationUri;
    /// <summary>
    /// Guards against a loop: the re-navigation that adds the email also matches the trigger
    /// substring, so without this flag it would be cancelled and repeated forever.
    /// </summary>
    private bool emailAppended;
    protected WebView2WinFormBrowserWindow browserWindow;

    /// <summary>
    /// Holds the code only between reading the response and the token request, and is cleared
    /// afterwards.
    /// </summary>
    protected string AuthorizationCode { get; set; }

    public event EventHandler<InitializeBrowserWindowEventArgs> InitializeBrowserWindow;

    public override string AuthorizeSync(NetworkAuthorizationArgs args)
    {
        string result = string.Empty;
        OnStarted();
        Uri uri = BuildAuthorizationUri(args);
        browserWindow = CreateBrowserWindow(uri, args.GetNetworkQuality());
        OnBeforeAuthorization(args, uri);
        try
        {
            // Blocks until a handler closes the window: OK comes from reaching the redirect URI,
            // and Abort comes from one of the response checks after Error is set.
            DialogResult dialogResult = browserWindow.ShowDialog();
            if (dialogResult == DialogResult.Abort)
            {
                OnFailed();
            }
            else if (dialogResult != DialogResult.OK)
            {
                OnCancelled(args, uri);
            }
            else
            {
                // Reached only after OnNavigationStarting saw the redirect URI, so the response
                // URI is expected to carry the code parameters.
                NameValueCollection responseParameters = ParseResponseParameters(browserWindow.ResponseUri);
                OnAfterAuthorization(args, uri, responseParameters);
                result = ReadAuthorizationResponse(args, responseParameters);
            }
        }
        finally
        {
            // The field is disposed and nulled, also when reading the response throws, so that
            // late browser events stop acting on a closed window.
            browserWindow?.Dispose();
            browserWindow = null;
        }
        return result;
    }

    public string ActivateAccount(NetworkAuthorizationArgs args, ActivationInfo activationInfo)
    {
        this.activationInfo = activationInfo;
        string result = string.Empty;
        authorizationUri = BuildAuthorizationUri(args);
        // A new account opens the registration page and any other type opens the activation page;
        // authorizationUri is kept so that a later successful response can send the browser on to
        // sign-in.
        Uri activationUri = this.activationInfo.AccountActivationType == AccountActivationType.NewAccount
            ? new Uri(args.GetRegisterUrl())
            : new Uri(args.GetActivationUrl());
        browserWindow = CreateBrowserWindow(activationUri, args.GetNetworkQuality());
        try
        {
            DialogResult dialogResult = browserWindow.ShowDialog();
            if (dialogResult == DialogResult.Abort)
            {
                OnFailed();
            }
            else if (dialogResult != DialogResult.OK)
            {
                OnCancelled(args, authorizationUri);
            }
            else
            {
                NameValueCollection responseParameters = ParseResponseParameters(browserWindow.ResponseUri);
                OnAfterAuthorization(args, authorizationUri, responseParameters);
                result = ReadAuthorizationResponse(args, responseParameters);
            }
        }
        finally
        {
            browserWindow?.Dispose();
            browserWindow = null;
        }
        return result;
    }

    protected WebView2WinFormBrowserWindow CreateBrowserWindow(Uri uri, NetworkQuality networkQuality)
    {
        // The URI is localized before the window exists, so the first page already loads in the
        // chosen language.
        uri = LocalizeUri(uri.ToString());
        WebView2WinFormBrowserWindow window = new WebView2WinFormBrowserWindow(uri, new WebViewConfiguration
        {
            ClearCookies = true,
            DisableDefaultContextMenu = true,
            DefaultBackgroundColor = StringLookup.Get(-955577044),
            NetworkQuality = networkQuality
        });
        window.WebBrowser.NavigationStarting += OnNavigationStarting;
        window.WebBrowser.NavigationCompleted += OnNavigationCompleted;
        window.WebBrowser.WebMessageReceived += OnWebMessageReceived;
        // CoreWebView2 is only usable after initialization completes, so the resource-response
        // hook is attached here; if initialization fails, the unauthorized and list checks never
        // run.
        window.WebBrowser.CoreWebView2InitializationCompleted += (sender, e) =>
        {
            if (e.IsSuccess)
            {
                window.WebBrowser.CoreWebView2.WebResourceResponseReceived += OnWebResourceResponseReceived;
            }
        };
        // Lets subscribers adjust the window after the handlers are attached but before ShowDialog
        // is called.
        InitializeBrowserWindow?.Invoke(this, new InitializeBrowserWindowEventArgs(window));
        return window;
    }

    protected override string ReadAuthorizationResponse(NetworkAuthorizationArgs args, NameValueCollection responseParameters)
    {
        // The code is captured before the base call; if that call throws, no token request is
        // made.
        AuthorizationCode = responseParameters[StringLookup.Get(-955577026)];
        string result = base.ReadAuthorizationResponse(args, responseParameters);
        if (AuthorizationCode != null)
        {
            try
            {
                RequestAccessToken(args);
            }
            finally
            {
                // Cleared even when the token request throws, so a stale code is never reused by a
                // later flow.
                AuthorizationCode = null;
            }
        }
        return result;
    }

    private void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
    {
        // The navigation is cancelled and restarted at the same URI with the activation email
        // added to its query string, and this happens at most once per instance.
        if (activationInfo != null && !emailAppended && e.Uri.Contains(StringLookup.Get(-955577083)))
        {
            browserWindow.IfNotNull(window =>
            {
                NameValueCollection query = HttpUtility.ParseQueryString(new Uri(e.Uri).Query);
                query.Add(StringLookup.Get(-955575461), activationInfo.Email);
                UriBuilder builder = new UriBuilder(e.Uri) { Query = query.ToString() };
                e.Cancel = true;
                window.WebBrowser.CoreWebView2.Navigate(builder.ToString());
                emailAppended = true;
            });
        }

        // A prefix match on the configured redirect URI ends the dialog with OK; AuthorizeSync or
        // ActivateAccount then reads the window's response URI.
        if (e.Uri.StartsWith(OAuthConfig.RedirectUri))
        {
            browserWindow.IfNotNull(window =>
            {
                window.DialogResult = DialogResult.OK;
                window.Close();
            });
        }
    }

    /// <summary>
    /// Async void because it is an event handler. It returns early after a failed navigation or
    /// once a web message has already disposed the window, and the second script runs only after
    /// the first finishes.
    /// </summary>
    private async void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        if (!e.IsSuccess)
        {
            return;
        }

        WebView2 webBrowser = browserWindow?.WebBrowser;
        if (webBrowser == null)
        {
            return;
        }

        await webBrowser.CoreWebView2.ExecuteScriptAsync(LocalizedStrings.PrimaryScript());
        await webBrowser.CoreWebView2.ExecuteScriptAsync(LocalizedStrings.SecondaryScript());
    }

    private void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        WebMessage message = JsonConvert.DeserializeObject<WebMessage>(e.WebMessageAsJson);
        switch (message)
        {
            case WebMessage.Close:
            case WebMessage.Cancel:
            case WebMessage.Complete:
                // Any of these three messages brings the main window to the front and tears down
                // the browser window without setting a DialogResult.
                ProdigiFocusDispatcher.MainWindow.IfNotNull(window => window.Topmost = true);
                browserWindow?.Dispose();
                browserWindow = null;
                break;
        }
    }

    private void OnWebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
    {
        if (e.Request.Uri.Contains(StringLookup.Get(-955577070)))
        {
            // A 200 for either matched method on this URL sends the browser on to the stored
            // authorization URI.
            if (e.Response.StatusCode == 200
                && (e.Request.Method == StringLookup.Get(-955577019) || e.Request.Method == StringLookup.Get(-955577013)))
            {
                string uri = authorizationUri?.ToString();
                if (uri != null)
                {
                    browserWindow?.WebBrowser.CoreWebView2.Navigate(uri);
                }
            }

            if (e.Response.StatusCode == 401 && e.Request.Method == StringLookup.Get(-955577013))
            {
                // Fire-and-forget; CheckUnauthorizedResponse catches and logs its own exceptions,
                // so the discarded task does not fault unobserved.
                _ = CheckUnauthorizedResponse(e.Response);
            }
        }

        if (e.Request.Uri.Contains(StringLookup.Get(-955576994))
            && e.Request.Method == StringLookup.Get(-955577019)
            && e.Response.StatusCode == 200)
        {
            _ = CheckListResponse(e.Response);
        }
    }

    /// <summary>
    /// If the JSON field equals the expected value, Error is set before the window is closed with
    /// Abort, so the caller's Abort branch calls OnFailed with Error already filled in.
    /// </summary>
    private async Task CheckUnauthorizedResponse(CoreWebView2WebResourceResponseView response)
    {
        try
        {
            string content = await ReadResponseContent(response);
            if (content == null)
            {
                return;
            }

            JObject json = JObject.Parse(content);
            if (json[StringLookup.Get(-955575694)]?.Value<string>() == StringLookup.Get(-955575738))
            {
                Error = StringLookup.Get(-955575449);
                browserWindow.IfNotNull(window =>
                {
                    window.DialogResult = DialogResult.Abort;
                    window.Close();
                });
            }
        }
        catch (Exception ex)
        {
            NLogger.Warn(StringLookup.Get(-955575424), ex);
        }
    }

    private async Task CheckListResponse(CoreWebView2WebResourceResponseView response)
    {
        try
        {
            string content = await ReadResponseContent(response);
            if (content == null)
            {
                return;
            }

            JArray json = JArray.Parse(content);
            // Only the first array element is checked: an empty array yields null and leaves the
            // window open, and a flag that is missing or false does the same.
            if (json.FirstOrDefault()?[StringLookup.Get(-955575377)]?.Value<bool>() == true)
            {
                Error = StringLookup.Get(-955575432);
                browserWindow.IfNotNull(window =>
                {
                    window.DialogResult = DialogResult.Abort;
                    window.Close();
                });
            }
        }
        catch (Exception ex)
        {
            NLogger.Warn(StringLookup.Get(-955575424), ex);
        }
    }

    /// <summary>
    /// Drops keys that also appear in the redirect URI's own query, so fixed redirect parameters
    /// are not read as response values. For example, with a redirect query of a=1 and a response
    /// query of a=1&amp;code=xyz, only code remains.
    /// </summary>
    private NameValueCollection ParseResponseParameters(string responseUri)
    {
        NameValueCollection parameters = HttpUtility.ParseQueryString(new Uri(responseUri).Query);
        NameValueCollection redirectParameters = HttpUtility.ParseQueryString(new Uri(OAuthConfig.RedirectUri).Query);
        foreach (string key in redirectParameters.AllKeys)
        {
            parameters.Remove(key);
        }
        return parameters;
    }

    private void RequestAccessToken(AuthorizationCodeGrantArgs args)
    {
        string response = OAuthUtil.RequestAccessToken(AuthorizationCode, OAuthConfig, args.CodeVerifier);
        ReadAccessTokenResponse(response, OAuthConfig.SignerKey);
    }

    private Uri BuildAuthorizationUri(AuthorizationCodeGrantArgs args)
    {
        return AuthorizationUri.BuildAuthorizationUri(OAuthConfig, OAuthUtil.RESPONSE_TYPE_CODE, args);
    }

    /// <summary>
    /// Returns null instead of throwing when the body cannot be read, and both callers treat null
    /// as nothing to check.
    /// </summary>
    private async Task<string> ReadResponseContent(CoreWebView2WebResourceResponseView response)
    {
        try
        {
            using (Stream stream = await response.GetContentAsync())
            using (StreamReader reader = new StreamReader(stream))
            {
                return await reader.ReadToEndAsync();
            }
        }
        catch (Exception ex)
        {
            NLogger.Warn(StringLookup.Get(-955575723), ex);
            return null;
        }
    }

    private static Uri LocalizeUri(string uri)
    {
        string language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
        if (!SupportedLanguages.Contains(language))
        {
            language = StringLookup.Get(-955575658);
        }

        // When the locale pattern matches, every match is replaced with the token followed by the
        // language.
        Regex localePattern = PatternConstants.ExtractLocaleFromUrlPattern();
        Match match = localePattern.Match(uri);
        if (match.Success)
        {
            uri = localePattern.Replace(uri, StringLookup.Get(-955576947) + language);
        }
        else
        {
            // The language is inserted five characters past the first occurrence of the token, and
            // only when that token is found after position 0. For example, IndexOf returning 10
            // gives 15 and an insert; IndexOf returning -1 gives 4, and returning 0 gives 5, so
            // both skip and leave the URI unchanged.
            int index = uri.IndexOf(StringLookup.Get(-955576947)) + 5;
            if (index > 5)
            {
                uri = uri.Insert(index, language + StringLookup.Get(-955576943));
            }
        }
        return new Uri(uri);
    }
}
