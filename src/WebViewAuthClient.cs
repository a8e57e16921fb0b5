/*
 * Drives a 10Duke authorization-code login, either as a plain sign-in or as an account activation
 * that first builds register and activation URLs from the configuration. Each call creates a new
 * AuthorizationFlow from OAuthConfig, relays its browser-window event through
 * BrowserWindowInitialized, runs the flow with the network quality attached, and then stores it as
 * Authorization. OAuthConfig must be set before either call, or flow creation throws.
 */
using System;
using Zaltaria.Prodigi.Common.Windows.Wrappers.Auth.WebView2;
using Zaltaria.Prodigi.Launcher.Models.LMS;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Tenduke.Client;
using Tenduke.Client.Authorization;
using Tenduke.Client.Config;
using Tenduke.Client.WinBase;
using Uri = System.Uri;

public sealed class WebViewAuthClient : BaseWinClient<IAuthorizationCodeGrantConfig>
{
    /// <summary>
    /// Raised with this client as the sender, so subscribers can set up the browser window for each
    /// new flow.
    /// </summary>
    public event EventHandler<InitializeBrowserWindowEventArgs>? BrowserWindowInitialized;

    public void Authorize(NetworkQuality networkQuality)
    {
        var flow = CreateAuthorizationFlow();
        var args = new NetworkAuthorizationArgs();
        args.SetNetworkQuality(networkQuality);

        // With PKCE on, a fresh code verifier is generated for each call and kept on the args.
        if (OAuthConfig.UsePkce)
            args.CodeVerifier = args.WithNewCodeVerifier().CodeVerifier;

        flow.AuthorizeSync(args);
        // Set only after AuthorizeSync returns, so if it throws, the previous Authorization stays
        // in place.
        Authorization = flow;
    }

    public void Activate(ActivationInfo activationInfo, NetworkQuality networkQuality, TendukeConfiguration tendukeConfiguration)
    {
        var flow = CreateAuthorizationFlow();
        var email = Uri.EscapeDataString(activationInfo.Email);
        
        var args = new NetworkAuthorizationArgs();
        args.SetNetworkQuality(networkQuality);
        args.SetRegisterUrl(string.Format(tendukeConfiguration.InvitationUri, activationInfo.ActivationCode, email));
        args.SetActivationUrl(string.Format(tendukeConfiguration.ActivationUri, activationInfo.ActivationCode, email));

        if (OAuthConfig.UsePkce)
            args.CodeVerifier = args.WithNewCodeVerifier().CodeVerifier;

        flow.ActivateAccount(args, activationInfo);
        Authorization = flow;
    }

    protected AuthorizationFlow CreateAuthorizationFlow()
    {
        if (OAuthConfig == null)
            throw new InvalidOperationException("OAuthConfig is not set.");

        var flow = new AuthorizationFlow
        {
            OAuthConfig = OAuthConfig
        };
        // Each new flow gets its own subscription, and this is how its event reaches
        // BrowserWindowInitialized.
        flow.InitializeBrowserWindow += AuthorizationFlowOnBrowserWindowInitialized;

        return flow;
    }

    private void AuthorizationFlowOnBrowserWindowInitialized(object? sender, InitializeBrowserWindowEventArgs e)
    {
        BrowserWindowInitialized?.Invoke(this, e);
    }
}
