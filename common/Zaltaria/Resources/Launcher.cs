/*
 * English texts for the launcher's licence-terms and beta-disclaimer labels.
 */
using Zaltaria.Prodigi.ProdigiCommon.Models;

namespace Zaltaria.Resources;

public static class Launcher
{
    public static ReadableString license_terms => "License terms";

    public static ReadableString beta_disclaimer => "Beta disclaimer";
}
