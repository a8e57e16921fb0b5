using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Converters;

/// <summary>
/// A height times the factor given as parameter, as a grid length in pixels.
/// </summary>
public sealed class HeightToGridLengthConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        new GridLength(System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * System.Convert.ToDouble(parameter ?? 1d, CultureInfo.InvariantCulture));

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
