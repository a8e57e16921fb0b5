namespace Zaltaria.Prodigi.ProdigiCommon.Images.Icons;

/// <summary>
/// The product's images; the art is not part of this source, so they are blank placeholders.
/// </summary>
public static class Icons
{
    public static string logo_prodigi => "avares://Prodigi.Common/Assets/logo_prodigi.svg";

    public static System.Drawing.Icon prodigi_shortcut =>
        new(typeof(Icons).Assembly.GetManifestResourceStream("Zaltaria.Prodigi.ProdigiCommon.Assets.prodigi_shortcut.ico")!);
}
