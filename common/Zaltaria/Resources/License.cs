namespace Zaltaria.Resources;

/// <summary>
/// The agreement documents shown in web views. The real texts are not part of this source; these
/// are placeholder pages.
/// </summary>
public static class License
{
    public static string Prodigi_EULA => "<h1>End user license agreement</h1><p>Placeholder: the agreement text is not part of this source.</p>";

    public static string Beta_Disclaimer => "<h1>Beta disclaimer</h1><p>Placeholder: the disclaimer text is not part of this source.</p>";
}
