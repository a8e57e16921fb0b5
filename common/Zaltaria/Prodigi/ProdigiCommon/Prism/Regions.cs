/*
 * Names of the two Prism regions that views are placed in.
 */
namespace Zaltaria.Prodigi.ProdigiCommon.Prism;

public static class Regions
{
    public const string MAIN_REGION = "MainRegion";
    public const string BANNER_REGION = "BannerRegion";
}
