/*
 * Extends the authorization code grant arguments with a network quality, a browser window title, a
 * register URL and an activation URL. Each value sits in a private field behind a get/set method
 * pair. The string fields start empty, so a getter returns null only if null was set. Network
 * quality starts at its enum default.
 */
using Zaltaria.Prodigi.ProdigiCommon.Models.Networking.Enums;
using Tenduke.Client.Authorization;

public sealed class NetworkAuthorizationArgs : AuthorizationCodeGrantArgs
{
    NetworkQuality _networkQuality;
    string _browserWindowTitle = string.Empty;
    string _registerUrl = string.Empty;
    string _activationUrl = string.Empty;
    
    public NetworkQuality GetNetworkQuality()
    {
        return _networkQuality;
    }

    public void SetNetworkQuality(NetworkQuality networkQuality)
    {
        _networkQuality = networkQuality;
    }

    public string GetBrowserWindowTitle()
    {
        return _browserWindowTitle;
    }

    public void SetBrowserWindowTitle(string browserWindowTitle)
    {
        _browserWindowTitle = browserWindowTitle;
    }

    public string GetRegisterUrl()
    {
        return _registerUrl;
    }

    public void SetRegisterUrl(string registerUrl)
    {
        _registerUrl = registerUrl;
    }

    public string GetActivationUrl()
    {
        return _activationUrl;
    }

    public void SetActivationUrl(string activationUrl)
    {
        _activationUrl = activationUrl;
    }
}
