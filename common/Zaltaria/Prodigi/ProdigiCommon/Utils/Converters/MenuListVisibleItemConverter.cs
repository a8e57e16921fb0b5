using System.Globalization;
using Avalonia.Data.Converters;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Converters;

/// <summary>
/// Visible when a menu list has an item to show.
/// </summary>
public sealed class MenuListVisibleItemConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is System.Collections.IEnumerable items && items.Cast<object?>().Any(item => item is not null);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
