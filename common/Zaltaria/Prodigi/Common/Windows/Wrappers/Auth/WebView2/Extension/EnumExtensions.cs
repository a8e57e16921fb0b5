using System.ComponentModel;
using System.Reflection;

namespace Zaltaria.Prodigi.Common.Windows.Wrappers.Auth.WebView2.Extension;

public static class EnumExtensions
{
    /// <summary>
    /// The value's DescriptionAttribute text, or its name when it has none.
    /// </summary>
    public static string EnumDescription<T>(this T value) where T : Enum
    {
        var name = value.ToString();
        return typeof(T).GetField(name)?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? name;
    }
}
