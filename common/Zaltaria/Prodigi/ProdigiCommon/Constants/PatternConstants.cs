using System.Text.RegularExpressions;

namespace Zaltaria.Prodigi.ProdigiCommon.Constants;

public static partial class PatternConstants
{
    /// <summary>
    /// A locale path segment such as "/en/" or "/fr-ca/".
    /// </summary>
    [GeneratedRegex(@"/[a-z]{2}(-[a-z]{2})?(?=/)", RegexOptions.IgnoreCase)]
    public static partial Regex ExtractLocaleFromUrlPattern();
}
