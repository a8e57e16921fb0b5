using Zaltaria.Prodigi.ProdigiCommon.DataContracts.Tenduke.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Auth;
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Zaltaria.Prodigi.ProdigiCommon.Models.Web.Auth;
using Tenduke.Client;
using Tenduke.Client.Config;
using System.Security.Cryptography;
using System.Windows.Forms;
using Zaltaria.Prodigi.Common.Windows.Utilities;
using Zaltaria.Prodigi.Common.Windows.Wrappers.Authorization;
using Zaltaria.Prodigi.Common.Windows.Wrappers.Auth.WebView2;
using Zaltaria.Prodigi.Common.Windows.Wrappers.Auth.WebView2.Extension;
using Zaltaria.Prodigi.ProdigiCommon.Extensions;
using Zaltaria.Prodigi.ProdigiCommon.Images.Icons;
using Zaltaria.Prodigi.Launcher.Models.LMS;

/// <summary>
/// Drives the 10Duke sign-in and device activation through WebViewAuthClient. Configure must run before
/// Connect or Activate, or they return without doing anything.
/// </summary>
internal sealed class TendukeAuthorizer : ITendukeAuthClient
{
    // The Form instance of the web view wrapper
    WebView2WinFormBrowserWindow _webViewBrowser;

    //The Tenduke config containing details for the authorization request
    AuthorizationCodeGrantConfig _authorizationCodeGrantConfig;

    // The TDU settings
    TendukeConfiguration _tendukeConfiguration;
    
    // The Tenduke Client instance
    private readonly WebViewAuthClient _pkceClient = new();

    public TendukeAuthorizer() { }

    #region ITendukeAuthClient members

        /// <summary>
        /// Gets the ID of this computer
        /// </summary>
        /// <returns>The ID of this computer</returns>
        public string GetSessionToken()
        {
            return _pkceClient.ComputerId;
        }

        /// <summary>
        /// Returns the responses from the TDU service to the Authorization Code Grant flow
        /// </summary>
        public AuthTokenDto? AuthToken
        {
            get
            {
                // Returns null rather than a partly filled DTO while the client holds no
                // authorization.
                if (!_pkceClient.IsAuthorized())
                    return null;

                return new AuthTokenDto
                {
                    ExpiresIn = _pkceClient.Authorization.AccessTokenResponse.ExpiresIn,
                    AccessToken = _pkceClient.Authorization.AccessTokenResponse.AccessToken,
                    RefreshToken = _pkceClient.Authorization.AccessTokenResponse.RefreshToken,
                    IdToken = _pkceClient.Authorization.AccessTokenResponse.IdToken,
                    TokenType = _pkceClient.Authorization.AccessTokenResponse.TokenType,
                    IssuedAt = _pkceClient.Authorization.Received.Value.UtcTimestamp()
                };
            }
        }

        /// <summary>
        /// Begins a request for authentication to Tenduke in the flow of acquiring a general token
        /// </summary>
        /// <param name="signerKeyPublicKey">The public element of the RSA key used to sign the request</param>
        /// <param name="networkStatus">Current connected status to a network</param>
        public void Connect(RSA? signerKeyPublicKey, NetworkQuality networkStatus)
        {
            // Quietly does nothing if there is no signing key or Configure has not run yet. No
            // error reaches the caller.
            if (signerKeyPublicKey == null || _authorizationCodeGrantConfig == null)
                return;
            
            // This is the same config instance that Configure handed to the client, so setting the
            // key here reaches the client without assigning it again.
            _authorizationCodeGrantConfig.SignerKey = signerKeyPublicKey;
            
            //Subscribe to the creation of the browser window and begin the authorization
            _pkceClient.BrowserWindowInitialized -= ClientOnInitializeBrowserWindow;
            _pkceClient.BrowserWindowInitialized += ClientOnInitializeBrowserWindow;

            _pkceClient.Authorize(networkStatus);
        }
        
        /// <summary>
        /// Begins an authorization request for a device
        /// </summary>
        /// <param name="signerKeyPublicKey">The public element of the RSA key used to sign the request</param>
        /// <param name="activationInfo">Information about the device</param>
        /// <param name="networkQuality">Current connected status to a network</param>
        public void Activate(RSA? signerKeyPublicKey, ActivationInfo activationInfo, NetworkQuality networkQuality)
        {
            // Activation also needs the 10Duke settings, which Authorize receives directly.
            if (signerKeyPublicKey == null || _authorizationCodeGrantConfig == null || _tendukeConfiguration == null) return;
            
            _authorizationCodeGrantConfig.SignerKey = signerKeyPublicKey;
            
            _pkceClient.BrowserWindowInitialized -= ClientOnInitializeBrowserWindow;
            _pkceClient.BrowserWindowInitialized += ClientOnInitializeBrowserWindow;

            _pkceClient.Activate(activationInfo, networkQuality, _tendukeConfiguration);
        }
        
        /// <summary>
        /// Returns the state of the authorization
        /// </summary>
        /// <returns>The state of the authorization</returns>
        public AuthorizationState GetAuthorizationState()
        {
            // The two activation errors are checked before IsAuthorized so they are reported as
            // their own states and not folded into a generic failure. The error is matched as a
            // string against the enum's description.
            if (_pkceClient.Authorization.Error == AuthorizationError.ActivationRestricted.EnumDescription<AuthorizationError>())
                return AuthorizationState.ActivationRestricted;
            
            if (_pkceClient.Authorization.Error == AuthorizationError.ActivationNotFound.EnumDescription<AuthorizationError>())
                return AuthorizationState.ActivationNotFound;
            
            if(_pkceClient.IsAuthorized())
                return AuthorizationState.Authenticated;
            
            // Any other case falls through to AuthenticationFailed, including when no attempt has
            // been made.
            return AuthorizationState.AuthenticationFailed;
        }

        /// <summary>
        /// Sets the TDU configurations needed for the authorization grants
        /// </summary>
        /// <param name="tenduke">The TDU settings required for the authorization grants</param>
        public void Configure(TendukeConfiguration tenduke)
        {
            _tendukeConfiguration = tenduke;

            // One instance is kept in the field and also given to the client, so later changes to
            // SignerKey apply to the client.
            _pkceClient.OAuthConfig = _authorizationCodeGrantConfig = new AuthorizationCodeGrantConfig
                {
                    AuthzUri = tenduke.LocalisedAuthzUri,
                    TokenUri = tenduke.TokenUri,
                    UserInfoUri = tenduke.UserInfoUri,
                    ClientID = tenduke.ClientId,
                    RedirectUri = tenduke.RedirectUri,
                    Scope = TendukeConfiguration.Scope,
                    UsePkce = true
                };
        }
        
    #endregion

    #region private members

        /// <summary>
        /// Event to subscribe to when initializing the browser window.
        /// </summary>
        /// <param name="sender">The browser window.</param>
        private void ClientOnInitializeBrowserWindow(object? sender, InitializeBrowserWindowEventArgs e)
        {
            _webViewBrowser = e.BrowserWindow;
            _webViewBrowser.Text = Zaltaria.Resources.Common.authentication.DisplayString;
            // TopMost puts the window above other windows when it opens. ClientOnShown clears it
            // so the window does not stay pinned on top.
            _webViewBrowser.TopMost = true;
            _webViewBrowser.WindowState = FormWindowState.Maximized;
            _webViewBrowser.StartPosition = FormStartPosition.CenterParent;
            _webViewBrowser.ShowInTaskbar = true;
            _webViewBrowser.Icon = Icons.prodigi_shortcut;
            _webViewBrowser.Shown += ClientOnShown;
        }

        /// <summary>
        /// Event that is fired after the browser window has been shown.
        /// </summary>
        /// <param name="sender">The Browser window.</param>
        private void ClientOnShown(object? sender, EventArgs e)
        {
            // Uses the stored window rather than sender, and skips it if the field is null.
            _webViewBrowser.IfNotNull(bw => bw.TopMost = false);
        }
        #endregion
}
