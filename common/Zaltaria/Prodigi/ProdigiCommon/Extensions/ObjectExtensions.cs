namespace Zaltaria.Prodigi.ProdigiCommon.Extensions;

public static class ObjectExtensions
{
    public static void IfNotNull<T>(this T? value, Action<T> action)
    {
        if (value is not null)
        {
            action(value);
        }
    }
}
