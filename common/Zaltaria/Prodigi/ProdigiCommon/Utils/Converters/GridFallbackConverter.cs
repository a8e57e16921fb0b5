using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Converters;

/// <summary>
/// The bound grid length, or a star length when there is none.
/// </summary>
public sealed class GridFallbackConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value as GridLength? ?? GridLength.Star;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value;
}
